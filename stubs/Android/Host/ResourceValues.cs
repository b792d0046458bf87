// Stand-in helper (no Android counterpart): values (strings, colours, dimens) from the app's Resources/values/*.xml, by resource id.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Android.Stub
{
    public static class ResourceValues
    {
        static Dictionary<(string, string), string> values;

        static Dictionary<(string, string), string> Values
        {
            get
            {
                if (values != null) return values;
                var vals = new Dictionary<(string, string), string>();
                var dir = Path.Combine(AppContext.BaseDirectory, "Resources", "values");
                if (Directory.Exists(dir))
                    foreach (var file in Directory.GetFiles(dir, "*.xml"))
                        foreach (var e in XDocument.Load(file).Root.Elements())
                            if ((string)e.Attribute("name") is string n) vals[(e.Name.LocalName.ToLowerInvariant(), n.ToLowerInvariant())] = e.Value;
                return values = vals;
            }
        }

        // The value of a string or color id (references such as @color/x followed), or null.
        public static string Get(int id) => ResourceNames.Name(id) is var n && n != null ? Get(n.Value.kind, n.Value.name) : null;

        public static string Get(string kind, string name)
        {
            for (var i = 0; i < 10 && Values.TryGetValue((kind.ToLowerInvariant(), name.ToLowerInvariant()), out var v); i++)
            {
                if (!v.StartsWith("@") || !v.Contains('/')) return kind.ToLowerInvariant() == "string" ? Unescape(v) : v.Trim();
                kind = v.Substring(1, v.IndexOf('/') - 1); name = v.Substring(v.IndexOf('/') + 1);
            }
            return null;
        }

        static string Unescape(string s) => s.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n");

        // A file in a folder by name, matched case-insensitively (Xamarin allows mixed case).
        public static string FindFile(string dir, string fileName)
        {
            var exact = Path.Combine(dir, fileName);
            if (File.Exists(exact)) return exact;
            return Directory.Exists(dir) ? Directory.GetFiles(dir).FirstOrDefault(f => string.Equals(Path.GetFileName(f), fileName, StringComparison.OrdinalIgnoreCase)) : null;
        }
    }
}
