// Stand-in for Mono.Android's Android.Content.ISharedPreferences / ISharedPreferencesEditor, kept as a file per name under the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Stub;

namespace Android.Content
{
    public interface ISharedPreferences : IDisposable
    {
        bool Contains(string key);
        ISharedPreferencesEditor Edit();
        IDictionary<string, object> All { get; }
        bool GetBoolean(string key, bool defValue);
        float GetFloat(string key, float defValue);
        int GetInt(string key, int defValue);
        long GetLong(string key, long defValue);
        string GetString(string key, string defValue);
    }

    public interface ISharedPreferencesEditor : IDisposable
    {
        void Apply();
        ISharedPreferencesEditor Clear();
        bool Commit();
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutFloat(string key, float value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Remove(string key);
    }

    sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> open = new Dictionary<string, SharedPreferences>();
        readonly string path;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal static SharedPreferences Get(string name)
        {
            lock (open)
            {
                var path = Path.Combine(Host.DataDir, "shared_prefs", name + ".txt");
                if (!open.TryGetValue(path, out var p)) open[path] = p = new SharedPreferences(path);
                return p;
            }
        }

        SharedPreferences(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            foreach (var line in File.ReadAllLines(path))
            {
                var parts = line.Split('\t');
                if (parts.Length < 3) continue;
                var v = Uri.UnescapeDataString(parts[2]);
                values[Uri.UnescapeDataString(parts[1])] = parts[0] switch
                {
                    "b" => bool.Parse(v), "i" => int.Parse(v), "l" => long.Parse(v),
                    "f" => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture), _ => (object)v
                };
            }
        }

        /// <summary>
        /// A value kept under another type gives defValue here, where Android throws
        /// ClassCastException.
        /// </summary>
        T Read<T>(string key, T defValue) { lock (values) return values.TryGetValue(key, out var v) && v is T t ? t : defValue; }
        public bool Contains(string key) { lock (values) return values.ContainsKey(key); }
        public IDictionary<string, object> All { get { lock (values) return new Dictionary<string, object>(values); } }
        public bool GetBoolean(string key, bool defValue) => Read(key, defValue);
        public float GetFloat(string key, float defValue) => Read(key, defValue);
        public int GetInt(string key, int defValue) => Read(key, defValue);
        public long GetLong(string key, long defValue) => Read(key, defValue);
        public string GetString(string key, string defValue) => Read(key, defValue);
        public ISharedPreferencesEditor Edit() => new Editor(this);

        void Save(Dictionary<string, object> changes, HashSet<string> removed, bool clear)
        {
            lock (values)
            {
                if (clear) values.Clear();
                foreach (var k in removed) values.Remove(k);
                foreach (var kv in changes) values[kv.Key] = kv.Value;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // Stored as tab-separated escaped lines with a type letter rather than Android's
                // XML file; any value not bool, int, long or float is written as s and read back
                // as a string.
                File.WriteAllLines(path, values.Select(kv => (kv.Value switch { bool => "b", int => "i", long => "l", float => "f", _ => "s" })
                    + "\t" + Uri.EscapeDataString(kv.Key) + "\t" + Uri.EscapeDataString(kv.Value is float f ? f.ToString(System.Globalization.CultureInfo.InvariantCulture) : kv.Value.ToString())));
            }
        }

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences prefs;
            readonly Dictionary<string, object> changes = new Dictionary<string, object>();
            readonly HashSet<string> removed = new HashSet<string>();
            bool clear;
            public Editor(SharedPreferences prefs) { this.prefs = prefs; }
            ISharedPreferencesEditor Put(string key, object value)
            {
                if (value == null) { removed.Add(key); changes.Remove(key); } else { changes[key] = value; removed.Remove(key); }
                return this;
            }
            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            public ISharedPreferencesEditor Remove(string key) => Put(key, null);
            public ISharedPreferencesEditor Clear() { clear = true; return this; }
            /// <summary>
            /// Always returns true; a failed write surfaces as an exception from File.WriteAllLines
            /// rather than Android's false result.
            /// </summary>
            public bool Commit() { prefs.Save(changes, removed, clear); return true; }
            /// <summary>
            /// Writes the file at once here; Android's Apply updates memory at once and writes to
            /// disk in the background.
            /// </summary>
            public void Apply() => Commit();
        }
    }
}
