// Stand-in for Mono.Android's Android.App.Activity: lifecycle driven by Android.Stub.Host, content view kept in its Window.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Stub;
using Android.Views;

namespace Android.App
{
    public enum Result { Canceled = 0, FirstUser = 1, Ok = -1 }

    public class Activity : ContextThemeWrapper
    {
        Window window;
        Intent intent;
        internal Activity caller;
        internal int requestCode = -1;
        internal Result resultCode = Result.Canceled;
        internal Intent resultData;
        internal ActivityState state;

        public Activity() { }
        protected Activity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual Intent Intent { get => intent; set => intent = value; }
        public Window Window => window ??= new Window(this);
        public IWindowManager WindowManager => Window.WindowManager;
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);
        public virtual MenuInflater MenuInflater => new MenuInflater(this);
        public FragmentManager FragmentManager => fragmentManager ??= new FragmentManager(this);
        FragmentManager fragmentManager;
        public Application Application => Host.Application;
        public bool IsFinishing { get; internal set; }
        public bool IsDestroyed => state == ActivityState.Destroyed;
        public Activity Parent => null;
        public ComponentName CallingActivity => caller == null ? null : new ComponentName(caller, caller.GetType());
        public override Context ApplicationContext => Android.App.Application.Context;

        protected virtual void OnCreate(Bundle savedInstanceState) => Host.Lifecycle(c => c.OnActivityCreated(this, savedInstanceState));
        protected virtual void OnStart() => Host.Lifecycle(c => c.OnActivityStarted(this));
        protected virtual void OnRestart() { }
        protected virtual void OnResume() => Host.Lifecycle(c => c.OnActivityResumed(this));
        protected virtual void OnPostResume() { }
        protected virtual void OnPause() => Host.Lifecycle(c => c.OnActivityPaused(this));
        protected virtual void OnStop() => Host.Lifecycle(c => c.OnActivityStopped(this));
        protected virtual void OnDestroy() => Host.Lifecycle(c => c.OnActivityDestroyed(this));
        protected virtual void OnUserLeaveHint() { }
        protected virtual void OnSaveInstanceState(Bundle outState) => Host.Lifecycle(c => c.OnActivitySaveInstanceState(this, outState));
        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
        protected virtual void OnNewIntent(Intent intent) { }
        public virtual void OnBackPressed() => Finish();
        public virtual bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
=> keyCode == Keycode.Back;
        /// <summary>
        /// Back is handled on every key-up here, without Android's check that the key-down was
        /// tracked and the event was not canceled.
        /// </summary>
        public virtual bool OnKeyUp([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            if (keyCode != Keycode.Back) return false;
            OnBackPressed();
            return true;
        }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnWindowFocusChanged(bool hasFocus) { }

        public virtual void SetContentView(int layoutResID) => Window.SetContentView(layoutResID);
        public virtual void SetContentView(View view) => Window.SetContentView(view);
        public virtual View FindViewById(int id) => Window.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        /// <summary>
        /// Always null in this stub, whereas Android returns the view that holds focus in the
        /// window.
        /// </summary>
        public View CurrentFocus => null;

        public void RunOnUiThread(Action action) { if (Host.IsUiThread) action(); else Host.Post(action); }
        public virtual void Finish() => Host.Finish(this);
        public void SetResult([GeneratedEnum] Result resultCode) { this.resultCode = resultCode; resultData = null; }
        public void SetResult([GeneratedEnum] Result resultCode, Intent data) { this.resultCode = resultCode; resultData = data; }
        public override void StartActivity(Intent intent) => Host.StartActivity(this, intent, -1);
        public void StartActivity(Type type) => StartActivity(new Intent(this, type));
        public virtual void StartActivityForResult(Intent intent, int requestCode) => Host.StartActivity(this, intent, requestCode);
        public void StartActivityForResult(Type activityType, int requestCode) => StartActivityForResult(new Intent(this, activityType), requestCode);
        public void OverridePendingTransition(int enterAnim, int exitAnim) { }
        public override void SetTheme(int resid) => ThemeResId = resid;
        /// <summary>
        /// Every requested permission is reported as granted, in a later posted call and with no
        /// prompt; on Android the user decides, and some may be denied.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode) =>
            Host.Post(() => OnRequestPermissionsResult(requestCode, permissions, Array.ConvertAll(permissions, p => Permission.Granted)));
        /// <summary>
        /// Does nothing here; on Android it makes the menu be rebuilt through OnCreateOptionsMenu
        /// and OnPrepareOptionsMenu.
        /// </summary>
        public virtual void InvalidateOptionsMenu() { }
        public ScreenOrientation RequestedOrientation { get; set; }
        public string Title { get; set; }

        // Steps the Host drives, in Android's order.
        internal void PerformCreate(Bundle b) { state = ActivityState.Created; OnCreate(b); }
        internal void PerformStart() { state = ActivityState.Started; OnStart(); }
        internal void PerformRestart() { OnRestart(); }
        internal void PerformResume() { state = ActivityState.Resumed; OnResume(); OnPostResume(); }
        internal void PerformPause() { state = ActivityState.Paused; OnPause(); }
        internal void PerformStop() { state = ActivityState.Stopped; OnStop(); }
        internal void PerformDestroy() { state = ActivityState.Destroyed; OnDestroy(); }
        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
    }

    enum ActivityState { Initial, Created, Started, Resumed, Paused, Stopped, Destroyed }

    // Android.App.FragmentManager: the framework fragment manager, which only DialogFragment.Show uses here.
    public class FragmentManager : Java.Lang.Object
    {
        internal FragmentManager(Activity activity) { Activity = activity; }
        internal Activity Activity { get; }
        /// <summary>
        /// Returns true without running anything; on Android the result tells whether any pending
        /// transaction was executed.
        /// </summary>
        public bool ExecutePendingTransactions() => true;
    }
}

namespace Android.Views
{
    // Android.Views.ContextThemeWrapper: a context with its own theme (Activity's base class).
    public class ContextThemeWrapper : Android.Content.ContextWrapper
    {
        public ContextThemeWrapper() { }
        public ContextThemeWrapper(Android.Content.Context @base, int themeResId) : base(@base) { ThemeResId = themeResId; }
        protected ContextThemeWrapper(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public int ThemeResId { get; protected set; }
        public override void SetTheme(int resid) => ThemeResId = resid;
    }
}
