// Stand-in helper (no Android counterpart): maps the app's generated DorlaFen.Droid.Resource ids to names and resource files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Android.Stub
{
    public static class ResourceNames
    {
        // Framework ids a layout may name as @android:id/x (values of Android.R.id).
        public const int AndroidIdContent = 16908290, AndroidIdEmpty = 16908292, AndroidIdList = 16908298;
        static readonly Dictionary<string, int> androidIds = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        { ["content"] = AndroidIdContent, ["empty"] = AndroidIdEmpty, ["list"] = AndroidIdList };

        static readonly object sync = new object();
        static Dictionary<int, (string kind, string name)> byId;
        static Dictionary<(string, string), int> byName;
        static readonly Dictionary<string, int> extraIds = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        public static Type ResourceClass
        {
            get
            {
                foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (a.IsDynamic || a == typeof(ResourceNames).Assembly) continue;
                    var t = a.GetType("DorlaFen.Droid.Resource", false);
                    if (t != null) return t;
                }
                return null;
            }
        }

        static void Load()
        {
            if (byId != null) return;
            var t = ResourceClass;
            if (t == null) return;
            var ids = new Dictionary<int, (string, string)>();
            var names = new Dictionary<(string, string), int>();
            foreach (var nested in t.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic))
                foreach (var f in nested.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    if (f.FieldType != typeof(int)) continue;
                    var v = (int)f.GetValue(null);
                    ids.TryAdd(v, (nested.Name, f.Name));
                    names[(nested.Name.ToLowerInvariant(), f.Name.ToLowerInvariant())] = v;
                }
            byName = names;
            byId = ids;
        }

        // kind is the nested class name: Id, Layout, String, Color, Drawable, Mipmap, Style, Menu.
        public static int? Lookup(string kind, string name)
        {
            if (name == null) return null;
            lock (sync)
            {
                Load();
                if (byName != null && byName.TryGetValue((kind.ToLowerInvariant(), name.ToLowerInvariant()), out var v)) return v;
                return null;
            }
        }

        public static (string kind, string name)? Name(int id)
        {
            lock (sync)
            {
                Load();
                if (byId != null && byId.TryGetValue(id, out var kn)) return kn;
                foreach (var kv in androidIds) if (kv.Value == id) return ("Id", "android:" + kv.Key);
                foreach (var kv in extraIds) if (kv.Value == id) return ("Id", kv.Key);
                return null;
            }
        }

        // The id name of a view id, or null.
        public static string IdName(int id) => id <= 0 ? null : (Name(id) is var n && n != null && n.Value.kind == "Id" ? n.Value.name : null);

        public static string Describe(int id) => Name(id) is var n && n != null ? "Resource." + n.Value.kind + "." + n.Value.name : "0x" + id.ToString("x8");

        // "@+id/x", "@id/x" or "@android:id/x" to its int; an id the app's Resource class lacks gets a generated one.
        public static int IdFor(string reference)
        {
            var name = reference.Substring(reference.IndexOf('/') + 1);
            if (reference.StartsWith("@android:id/") && androidIds.TryGetValue(name, out var a)) return a;
            var v = Lookup("Id", name);
            if (v != null) return v.Value;
            lock (sync)
            {
                if (!extraIds.TryGetValue(name, out var g)) extraIds[name] = g = Android.Views.View.GenerateViewId();
                return g;
            }
        }

        // The file Resources/<folder>/<name>.* for a resource id (names match case-insensitively), or null.
        public static string FindFile(int id, string folder)
        {
            var n = Name(id);
            if (n == null) return null;
            return FindFile(folder, n.Value.name);
        }

        public static string FindFile(string folder, string name)
        {
            var dir = Path.Combine(AppContext.BaseDirectory, "Resources", folder);
            if (!Directory.Exists(dir)) return null;
            return Directory.EnumerateFiles(dir).FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
