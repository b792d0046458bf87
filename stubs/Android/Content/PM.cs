// Stand-in for Mono.Android's Android.Content.PM (PackageManager, ResolveInfo, ActivityInfo, Permission and the manifest enums).
using System.Collections.Generic;
using Android.Stub;

namespace Android.Content.PM
{
    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager App = new PackageManager();
        // The phone's own camera and file picker (played by the Host) are the only other apps.
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
        {
            var pkg = intent.Action switch
            {
                Android.Provider.MediaStore.ActionImageCapture or Android.Provider.MediaStore.ActionVideoCapture => "com.android.camera",
                Intent.ActionGetContent or Intent.ActionPick => "com.android.documentsui",
                _ => null
            };
            var list = new List<ResolveInfo>();
            if (pkg != null) list.Add(new ResolveInfo { ActivityInfo = new ActivityInfo { PackageName = pkg } });
            return list;
        }
        /// <summary>
        /// Any package name gives version 1.0, code 1 here, where Android throws
        /// NameNotFoundException for a package that is not installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => new PackageInfo { PackageName = packageName, VersionName = "1.0", VersionCode = 1 };
        /// <summary>
        /// Every feature is reported present, where Android answers per device.
        /// </summary>
        public bool HasSystemFeature(string name) => true;
        public const string FeatureCamera = "android.hardware.camera";
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
    }

    public class ResolveInfo : Java.Lang.Object { public ActivityInfo ActivityInfo { get; set; } }
    public class ActivityInfo : Java.Lang.Object { public string PackageName { get; set; } public string Name { get; set; } }

    [System.Flags]
    public enum PackageInfoFlags { MatchDefaultOnly = 65536, Activities = 1, MetaData = 128 }
    public enum Permission { Denied = -1, Granted = 0 }
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, User = 2, Behind = 3, Sensor = 4, Nosensor = 5 }
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
    [System.Flags]
    public enum ConfigChanges { Orientation = 128, ScreenSize = 1024, Keyboard = 16, KeyboardHidden = 32 }
}
