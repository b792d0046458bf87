// Stand-in for Mono.Android's Android.Content.Context and ContextWrapper: system services, preferences, resources and assets come from Android.Stub.Host.
using System;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Stub;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        protected Context() { }
        protected Context(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public const string AlarmService = "alarm";
        public const string InputMethodService = "input_method";
        public const string NotificationService = "notification";
        public const string DownloadService = "download";
        public const string ConnectivityService = "connectivity";
        public const string PowerService = "power";
        public const string ActivityService = "activity";
        public const string WindowService = "window";
        public const string LayoutInflaterService = "layout_inflater";
        public const string AudioService = "audio";
        public const string VibratorService = "vibrator";

        public virtual Java.Lang.Object GetSystemService(string name) => Host.GetSystemService(this, name);
        /// <summary>
        /// The mode is ignored here, and preferences are looked up by name only.
        /// </summary>
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);
        public virtual Resources Resources => Resources.App;
        public virtual AssetManager Assets => AssetManager.App;
        public virtual PackageManager PackageManager => PackageManager.App;
        public virtual ContentResolver ContentResolver => ContentResolver.App;
        public virtual Context ApplicationContext => Android.App.Application.Context;
        public virtual string PackageName => Host.PackageName;
        public virtual Java.IO.File FilesDir => new Java.IO.File(Host.DataDir);
        public virtual Java.IO.File CacheDir => new Java.IO.File(System.IO.Path.Combine(Host.DataDir, "cache"));
        public virtual Java.IO.File GetExternalFilesDir(string type) => new Java.IO.File(System.IO.Path.Combine(Host.DataDir, "external", type ?? ""));
        public virtual void GrantUriPermission(string toPackage, Android.Net.Uri uri, ActivityFlags modeFlags) { }
        public virtual void StartActivity(Intent intent) => Host.StartActivity(this, intent, -1);
        public virtual ComponentName StartService(Intent service) => Host.StartService(intent: service);
        /// <summary>
        /// Always returns true and stops nothing here; on Android it stops the matching service and
        /// returns whether one was running.
        /// </summary>
        public virtual bool StopService(Intent service) => true;
        public virtual void SendBroadcast(Intent intent) => Host.SendBroadcast(intent);
        /// <summary>
        /// Always returns null here; on Android it returns the current sticky broadcast that
        /// matches the filter, if there is one.
        /// </summary>
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) { Host.RegisterReceiver(this, receiver, filter); return null; }
        public virtual void UnregisterReceiver(BroadcastReceiver receiver) => Host.UnregisterReceiver(receiver);
        public virtual string GetString(int resId) => Resources.GetString(resId);
        public virtual void SetTheme(int resid) { }
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
        public ContextWrapper(Context @base) { BaseContext = @base; }
        protected ContextWrapper(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public Context BaseContext { get; private set; }
        protected virtual void AttachBaseContext(Context @base) { BaseContext = @base; }
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context pkg, Type cls) { PackageName = Host.PackageName; Type = cls; }
        public string PackageName { get; }
        public Type Type { get; }
        public string ClassName => Type?.FullName;
    }

    public enum FileCreationMode { Private = 0, WorldReadable = 1, WorldWriteable = 2, Append = 32768, MultiProcess = 4 }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 1, GrantWriteUriPermission = 2, NoHistory = 1073741824, SingleTop = 536870912,
        NewTask = 268435456, ClearTop = 67108864, ClearTask = 32768, ReorderToFront = 131072, NoAnimation = 65536
    }

    public interface IDialogInterface { void Cancel(); void Dismiss(); }
    public interface IDialogInterfaceOnDismissListener { void OnDismiss(IDialogInterface dialog); }
    public interface IDialogInterfaceOnCancelListener { void OnCancel(IDialogInterface dialog); }
    public interface IDialogInterfaceOnClickListener { void OnClick(IDialogInterface dialog, int which); }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public enum DialogButtonType { Negative = -2, Neutral = -3, Positive = -1 }
}
