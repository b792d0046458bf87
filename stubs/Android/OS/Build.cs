// Stand-in for Mono.Android's Android.OS (Build, BuildVersionCodes, PowerManager, IBinder, Environment, Vibrator).
using System;
using Android.Stub;

namespace Android.OS
{
    /// <summary>
    /// Build facts are fixed at API 23 (Android 6.0), the power manager always reports interactive,
    /// and storage paths lie under the host's data folder. Unlike Android, a wake lock acquired
    /// with a timeout stays held until Release.
    /// </summary>
    public static class Build
    {
        public static string Serial => Host.Serial;
        public static string Model => "Device";
        public static string Manufacturer => "Stand-in";
        public static string Brand => "Stand-in";
        public static string Device => "device";
        public static string Product => "device";
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.M;
            public static string Release => "6.0";
            public static string Sdk => "23";
        }
    }

    public enum BuildVersionCodes
    {
        Base = 1, Cupcake = 3, Donut = 4, Eclair = 5, Froyo = 8, Gingerbread = 9, Honeycomb = 11, HoneycombMr2 = 13,
        IceCreamSandwich = 14, JellyBean = 16, JellyBeanMr1 = 17, JellyBeanMr2 = 18, Kitkat = 19, Lollipop = 21,
        LollipopMr1 = 22, M = 23, N = 24, NMr1 = 25, O = 26, OMr1 = 27, P = 28
    }

    public interface IBinder { }
    sealed class Binder : Java.Lang.Object, IBinder { }

    public class PowerManager : Java.Lang.Object
    {
        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock();
        public bool IsInteractive => true;
        public class WakeLock : Java.Lang.Object
        {
            public bool IsHeld { get; private set; }
            public void Acquire() => IsHeld = true;
            public void Acquire(long timeout) => IsHeld = true;
            public void Release() => IsHeld = false;
        }
    }

    [Flags]
    public enum WakeLockFlags { Partial = 1, ScreenDim = 6, ScreenBright = 10, Full = 26, AcquireCausesWakeup = 268435456, OnAfterRelease = 536870912 }

    public class Environment : Java.Lang.Object
    {
        public const string MediaMounted = "mounted";
        public static string DirectoryPictures => "Pictures";
        public static string DirectoryMusic => "Music";
        public static string DirectoryMovies => "Movies";
        public static string DirectoryDownloads => "Download";
        public static string ExternalStorageState => MediaMounted;
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(System.IO.Path.Combine(Host.DataDir, "sdcard"));
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(System.IO.Path.Combine(Host.DataDir, "sdcard", type ?? ""));
    }
}

namespace Android.OS.Storage
{
    public class StorageManager : Java.Lang.Object { }
}
