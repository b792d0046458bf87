// Stand-in for Mono.Android's Android.Util (DisplayMetrics, IAttributeSet, Log, TypedValue).
using System;

namespace Android.Util
{
    /// <summary>
    /// Display metrics, logging and unit conversion. Unlike Android, ApplyDimension returns pt, in
    /// and mm values unchanged, and Log returns 0 rather than the number of bytes written.
    /// </summary>
    public interface IAttributeSet { }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
        public float ScaledDensity { get => Density; set => Density = value; }
        public DisplayMetricsDensity DensityDpi => (DisplayMetricsDensity)(int)(Density * 160);
        public float Xdpi => Density * 160;
        public float Ydpi => Density * 160;
    }

    public enum DisplayMetricsDensity { Low = 120, Medium = 160, Tv = 213, High = 240, Xhigh = 320, Xxhigh = 480, Xxxhigh = 640 }

    public static class Log
    {
        public static int Debug(string tag, string msg) => Write("D", tag, msg);
        public static int Info(string tag, string msg) => Write("I", tag, msg);
        public static int Warn(string tag, string msg) => Write("W", tag, msg);
        public static int Error(string tag, string msg) => Write("E", tag, msg);
        public static int Verbose(string tag, string msg) => Write("V", tag, msg);
        static int Write(string level, string tag, string msg) { System.Diagnostics.Debug.WriteLine(level + "/" + tag + ": " + msg); return 0; }
    }

    public class AndroidException : System.Exception { }

    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2, Pt = 3, In = 4, Mm = 5 }

    public class TypedValue : Java.Lang.Object
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) =>
            unit == ComplexUnitType.Dip || unit == ComplexUnitType.Sp ? value * metrics.Density : value;
    }
}
