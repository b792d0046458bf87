// Stand-in for Mono.Android's Java.Lang (Object, String, Boolean, Integer, Long, ICharSequence, Exception, JavaSystem, Class).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Object() { }
        /// <summary>
        /// The transfer mode is ignored and the handle is only stored.
        /// </summary>
        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { Handle = handle; }
        public IntPtr Handle { get; protected set; }
        public Class Class => new Class(GetType());
        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        /// <summary>
        /// Releases nothing in this stub, while Mono.Android's Object frees its Java peer reference
        /// on dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing) { }

        internal virtual object Value => this;

        public static implicit operator Object(string value) => value == null ? null : new String(value);
        public static implicit operator Object(bool value) => new Boolean(value);
        public static implicit operator Object(int value) => new Integer(value);
        public static implicit operator Object(long value) => new Long(value);
        public static explicit operator string(Object value) => value?.ToString();
        public static explicit operator bool(Object value) => Convert.ToBoolean(value.Value);
        public static explicit operator int(Object value) => Convert.ToInt32(value.Value);
        public static explicit operator long(Object value) => Convert.ToInt64(value.Value);
    }

    public interface ICharSequence : IEnumerable<char>
    {
        char CharAt(int index);
        int Length();
        string ToString();
    }

    public sealed class String : Object, ICharSequence
    {
        readonly string value;
        public String(string value) { this.value = value ?? ""; }
        internal override object Value => value;
        public char CharAt(int index) => value[index];
        public int Length() => value.Length;
        public override string ToString() => value;
        public override bool Equals(object obj) => obj is String s ? s.value == value : obj is string t && t == value;
        public override int GetHashCode() => value.GetHashCode();
        public IEnumerator<char> GetEnumerator() => value.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => value.GetEnumerator();
    }

    public sealed class Boolean : Object
    {
        readonly bool value;
        public Boolean(bool value) { this.value = value; }
        public static Class Type => new Class(typeof(bool));
        internal override object Value => value;
        public override string ToString() => value ? "true" : "false";
        public override bool Equals(object obj) => obj is Boolean b ? b.value == value : obj is bool v && v == value;
        public override int GetHashCode() => value.GetHashCode();
    }

    public sealed class Integer : Object
    {
        readonly int value;
        public Integer(int value) { this.value = value; }
        internal override object Value => value;
        public override string ToString() => value.ToString();
        public override bool Equals(object obj) => obj is Integer i ? i.value == value : obj is int v && v == value;
        public override int GetHashCode() => value;
    }

    public sealed class Long : Object
    {
        readonly long value;
        public Long(long value) { this.value = value; }
        internal override object Value => value;
        public override string ToString() => value.ToString();
        public override bool Equals(object obj) => obj is Long l ? l.value == value : obj is long v && v == value;
        public override int GetHashCode() => value.GetHashCode();
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
        public Throwable(string message, System.Exception inner) : base(message, inner) { }
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
        public Exception(string message, System.Exception inner) : base(message, inner) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
    }

    public class IllegalStateException : RuntimeException { public IllegalStateException(string message) : base(message) { } }

    public static class JavaSystem
    {
        public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }

    public sealed class Class : Object
    {
        internal readonly System.Type type;
        internal Class(System.Type type) { this.type = type; }
        /// <summary>
        /// Gives the .NET full type name, such as "System.Boolean" for Boolean.Type, where Java's
        /// getName gives names such as "boolean" or "java.lang.String".
        /// </summary>
        public string Name => type.FullName;
        public Reflect.Field GetDeclaredField(string name) => new Reflect.Field(type, name);
        public Reflect.Method GetDeclaredMethod(string name, params Class[] parameterTypes) => new Reflect.Method(type, name, parameterTypes);
    }
}
