// Stand-in for Mono.Android Android.Views Window, IWindowManager, Display, keys, ViewConfiguration: an activity's or dialog's window holding its content view.
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Views
{
    /// <summary>
    /// A Window stores only what it is given: the content view, flags, attributes and colours. Its
    /// window manager reports the one shared default display.
    /// </summary>
    public class Window : Java.Lang.Object
    {
        public Window(Context context) { Context = context; }
        public Context Context { get; }
        // The content view (what SetContentView put up); null until then.
        public View DecorView { get; private set; }
        public WindowManagerLayoutParams Attributes { get; } = new WindowManagerLayoutParams();
        public WindowManagerFlags Flags { get; private set; }
        public Color StatusBarColor { get; set; }
        public Drawable BackgroundDrawable { get; private set; }
        public IWindowManager WindowManager { get; } = new PhoneWindowManager();
        class PhoneWindowManager : Java.Lang.Object, IWindowManager { public Display DefaultDisplay => Display.Default; }

        public void SetContentView(int layoutResID) => SetContentView(LayoutInflater.From(Context).Inflate(layoutResID, null));
        public void SetContentView(View view)
        {
            if (view != null && view.LayoutParameters == null) view.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            DecorView = view;
        }
        public View FindViewById(int id) => DecorView?.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);
        public void SetStatusBarColor(Color color) => StatusBarColor = color;
        public void SetBackgroundDrawable(Drawable drawable) => BackgroundDrawable = drawable;
        public void SetLayout(int width, int height) { Attributes.Width = width; Attributes.Height = height; }
        public void SetSoftInputMode(SoftInput mode) => Attributes.SoftInputMode = mode;
        public void SetGravity(GravityFlags gravity) => Attributes.Gravity = gravity;
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(MatchParent, MatchParent) { }
        public GravityFlags Gravity { get; set; }
        public SoftInput SoftInputMode { get; set; }
        public float DimAmount { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
    }

    [Flags]
    public enum WindowManagerFlags
    {
        DimBehind = 2, NotFocusable = 8, Fullscreen = 1024, LayoutNoLimits = 512, KeepScreenOn = 128,
        TranslucentStatus = 67108864, TranslucentNavigation = 134217728, DrawsSystemBarBackgrounds = -2147483648
    }

    [Flags]
    public enum SoftInput
    {
        StateUnspecified = 0, StateUnchanged = 1, StateHidden = 2, StateAlwaysHidden = 3, StateVisible = 4, StateAlwaysVisible = 5,
        AdjustResize = 16, AdjustPan = 32, AdjustNothing = 48
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    public enum SurfaceOrientation { Rotation0 = 0, Rotation90 = 1, Rotation180 = 2, Rotation270 = 3 }

    // One portrait phone screen, 1080x1920 at density 3.
    public class Display : Java.Lang.Object
    {
        internal static readonly Display Default = new Display();
        public SurfaceOrientation Rotation { get; set; } = SurfaceOrientation.Rotation0;
        public int Width { get; set; } = 1080;
        public int Height { get; set; } = 1920;
        public float Density { get; set; } = 3f;
        /// <summary>
        /// Fills only width, height and density, where Android also fills the dpi and
        /// scaled-density fields.
        /// </summary>
        public void GetMetrics(DisplayMetrics outMetrics)
        {
            outMetrics.WidthPixels = Width;
            outMetrics.HeightPixels = Height;
            outMetrics.Density = Density;
        }
    }

    public enum Keycode
    {
        Unknown = 0, Home = 3, Back = 4, Call = 5, Endcall = 6, DpadUp = 19, DpadDown = 20, DpadLeft = 21, DpadRight = 22, DpadCenter = 23,
        VolumeUp = 24, VolumeDown = 25, Power = 26, Camera = 27, Enter = 66, Del = 67, Menu = 82, Search = 84
    }

    public enum KeyEventActions { Down = 0, Up = 1, Multiple = 2 }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; }
        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
        public int RepeatCount { get; set; }
    }

    public class KeyCharacterMap : Java.Lang.Object
    {
        // The stand-in phone has no hardware keys: it shows an on-screen navigation bar.
        public static bool DeviceHasKey(Keycode keyCode) => false;
    }

    public class ViewConfiguration : Java.Lang.Object
    {
        static readonly ViewConfiguration instance = new ViewConfiguration();
        public static ViewConfiguration Get(Context context) => instance;
        /// <summary>
        /// Always false here; on Android it depends on the device.
        /// </summary>
        public bool HasPermanentMenuKey => false;
    }
}
