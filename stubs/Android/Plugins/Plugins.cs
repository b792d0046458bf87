// Stand-in for the Plugin.CurrentActivity, Plugin.Permissions and Xamarin.Essentials packages (the members the app calls).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.OS;

namespace Plugin.CurrentActivity
{
    /// <summary>
    /// Tracks the current activity through a weak reference and provides the plugin entry points.
    /// Unlike the packages, OpenAppSettings opens nothing and returns false, and
    /// OnRequestPermissionsResult ignores its arguments. Platform.Init with an application records
    /// nothing, so only the activity overload sets CurrentActivity.
    /// </summary>
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
    }

    public static class CrossCurrentActivity
    {
        static readonly ICurrentActivity current = new CurrentActivityImplementation();
        public static ICurrentActivity Current => current;
    }

    public class CurrentActivityImplementation : ICurrentActivity
    {
        WeakReference<Activity> activity = new WeakReference<Activity>(null);
        public Activity Activity
        {
            get => activity.TryGetTarget(out var a) ? a : null;
            set => activity.SetTarget(value);
        }
    }
}

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Unknown = 0, Calendar = 1, Camera = 2, Contacts = 3, Location = 4, Microphone = 5, Phone = 6, Photos = 7, Reminders = 8,
        Sensors = 9, Sms = 10, Storage = 11, Speech = 12, LocationAlways = 13, LocationWhenInUse = 14, MediaLibrary = 15
    }

    public enum PermissionStatus { Denied = 0, Disabled = 1, Granted = 2, Restricted = 3, Unknown = 4 }

    public interface IPermissions
    {
        Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission);
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
        bool OpenAppSettings();
    }
}

namespace Plugin.Permissions
{
    using Plugin.Permissions.Abstractions;

    public static class CrossPermissions
    {
        public static IPermissions Current => PermissionsImplementation.Current;
        public static bool IsSupported => true;
    }

    // The stand-in phone grants every permission the manifest asks for.
    public class PermissionsImplementation : IPermissions
    {
        static readonly PermissionsImplementation current = new PermissionsImplementation();
        public static PermissionsImplementation Current => current;

        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) => Task.FromResult(false);
        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) => Task.FromResult(PermissionStatus.Granted);
        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions) =>
            Task.FromResult(permissions.Distinct().ToDictionary(p => p, p => PermissionStatus.Granted));
        public bool OpenAppSettings() => false;
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Activity CurrentActivity { get; private set; }
        public static void Init(Activity activity, Bundle bundle) => CurrentActivity = activity;
        public static void Init(Application application) { }
    }
}
