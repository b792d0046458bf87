// Stand-in for Mono.Android's Java.Lang.Reflect (Field, Method): looks the named member up on the .NET type.
using System.Linq;
using System.Reflection;

namespace Java.Lang.Reflect
{
    public sealed class Field : Java.Lang.Object
    {
        readonly FieldInfo field;
        readonly PropertyInfo property;
        internal Field(System.Type type, string name)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreCase;
            for (var t = type; t != null && field == null && property == null; t = t.BaseType)
            {
                // Unlike Java's getDeclaredField, the search also walks base types, ignores case,
                // retries without leading 'm' characters and falls back to properties.
                field = t.GetField(name, all) ?? t.GetField(name.TrimStart('m'), all);
                property = field == null ? t.GetProperty(name, all) ?? t.GetProperty(name.TrimStart('m'), all) : null;
            }
            if (field == null && property == null) throw new NoSuchFieldException(name);
        }
        /// <summary>
        /// Ignored, since private members are read without it, where Java throws
        /// IllegalAccessException.
        /// </summary>
        public bool Accessible { get; set; }
        public Java.Lang.Object Get(Java.Lang.Object obj)
        {
            var value = field != null ? field.GetValue(obj) : property.GetValue(obj);
            return value as Java.Lang.Object ?? (value is string s ? s : null);
        }
    }

    public sealed class Method : Java.Lang.Object
    {
        readonly MethodInfo method;
        internal Method(System.Type type, string name, Class[] parameterTypes)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreCase;
            for (var t = type; t != null && method == null; t = t.BaseType)
                method = t.GetMethods(all).FirstOrDefault(m => string.Equals(m.Name, name, System.StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == (parameterTypes?.Length ?? 0));
            if (method == null) throw new NoSuchMethodException(name);
        }
        public Java.Lang.Object Invoke(Java.Lang.Object obj, params Java.Lang.Object[] args)
        {
            var ps = method.GetParameters();
            var values = (args ?? new Java.Lang.Object[0]).Select((a, i) => System.Convert.ChangeType(a?.Value, ps[i].ParameterType)).ToArray();
            return method.Invoke(obj, values) as Java.Lang.Object;
        }
    }
}

namespace Java.Lang
{
    public class NoSuchFieldException : Exception { public NoSuchFieldException(string message) : base(message) { } }
    public class NoSuchMethodException : Exception { public NoSuchMethodException(string message) : base(message) { } }
}
