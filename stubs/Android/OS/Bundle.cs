// Stand-in for Mono.Android's Android.OS.Bundle and IParcelable: typed values by key (a value put as one type is not read back as another).
using System.Collections.Generic;

namespace Android.OS
{
    /// <summary>
    /// Bundles keep values in a dictionary by key, and a getter reads back its default when the
    /// stored type differs. Unlike Android, Get returns null for double, float and array values
    /// instead of their boxed Java forms.
    /// </summary>
    public interface IParcelable { }

    public sealed class Bundle : Java.Lang.Object, IParcelable
    {
        readonly Dictionary<string, object> map = new Dictionary<string, object>();
        public Bundle() { }
        public Bundle(Bundle b) { if (b != null) foreach (var kv in b.map) map[kv.Key] = kv.Value; }

        T Get<T>(string key, T def) => map.TryGetValue(key, out var v) && v is T t ? t : def;
        public int Size() => map.Count;
        public bool IsEmpty => map.Count == 0;
        public ICollection<string> KeySet() => map.Keys;
        public bool ContainsKey(string key) => map.ContainsKey(key);
        public void Remove(string key) => map.Remove(key);
        public void Clear() => map.Clear();
        public void PutAll(Bundle b) { if (b != null) foreach (var kv in b.map) map[kv.Key] = kv.Value; }
        public Java.Lang.Object Get(string key) => map.TryGetValue(key, out var v) ? v switch
        {
            Java.Lang.Object o => o, string s => s, int i => i, long l => l, bool b => b, _ => null
        } : null;

        public void PutString(string key, string value) => map[key] = value;
        public void PutInt(string key, int value) => map[key] = value;
        public void PutLong(string key, long value) => map[key] = value;
        public void PutBoolean(string key, bool value) => map[key] = value;
        public void PutDouble(string key, double value) => map[key] = value;
        public void PutFloat(string key, float value) => map[key] = value;
        public void PutStringArray(string key, string[] value) => map[key] = value;
        public void PutParcelable(string key, IParcelable value) => map[key] = value;
        public void PutBundle(string key, Bundle value) => map[key] = value;

        public string GetString(string key) => Get<string>(key, null);
        public string GetString(string key, string defaultValue) => Get(key, defaultValue);
        public int GetInt(string key) => Get(key, 0);
        public int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public long GetLong(string key) => Get(key, 0L);
        public long GetLong(string key, long defaultValue) => Get(key, defaultValue);
        public bool GetBoolean(string key) => Get(key, false);
        public bool GetBoolean(string key, bool defaultValue) => Get(key, defaultValue);
        public double GetDouble(string key) => Get(key, 0d);
        public double GetDouble(string key, double defaultValue) => Get(key, defaultValue);
        public float GetFloat(string key) => Get(key, 0f);
        public float GetFloat(string key, float defaultValue) => Get(key, defaultValue);
        public string[] GetStringArray(string key) => Get<string[]>(key, null);
        public Java.Lang.Object GetParcelable(string key) => Get<IParcelable>(key, null) as Java.Lang.Object;
        public Bundle GetBundle(string key) => Get<Bundle>(key, null);
    }
}
