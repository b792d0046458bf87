// Stand-in for Xamarin.Android.Support.v7 (AppCompatActivity, ActionBar, Toolbar) and Support.Design (FloatingActionButton).
using Android.Content;
using Android.Util;

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
        public AppCompatActivity() { }
        public ActionBar SupportActionBar { get; private set; }
        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar) => SupportActionBar = toolbar == null ? null : new ActionBar(toolbar);
    }

    public class ActionBar : Java.Lang.Object
    {
        internal ActionBar(Android.Support.V7.Widget.Toolbar toolbar) { Toolbar = toolbar; }
        internal Android.Support.V7.Widget.Toolbar Toolbar { get; }
        public bool DisplayHomeAsUpEnabled { get; private set; }
        public bool HomeButtonEnabled { get; private set; }
        public string Title { get => Toolbar.Title; set => Toolbar.Title = value; }
        /// <summary>
        /// Only records the flag; AppCompat also puts the up arrow on the toolbar, which this stub
        /// never does.
        /// </summary>
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => DisplayHomeAsUpEnabled = showHomeAsUp;
        public void SetHomeButtonEnabled(bool enabled) => HomeButtonEnabled = enabled;
        public void Show() => Toolbar.Visibility = Android.Views.ViewStates.Visible;
        public void Hide() => Toolbar.Visibility = Android.Views.ViewStates.Gone;
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : Android.Views.ViewGroup
    {
        public Toolbar(Context context) : base(context) { }
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Toolbar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public string Title { get; set; }
        public int NavigationIcon { get; private set; }
        public void SetNavigationIcon(int resId) => NavigationIcon = resId;
    }
}

namespace Android.Support.Design.Widget
{
    public class FloatingActionButton : Android.Widget.ImageButton
    {
        public FloatingActionButton(Context context) : base(context) { }
        public FloatingActionButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public FloatingActionButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        /// <summary>
        /// Takes effect at once, without the scale animation the design library's button runs.
        /// </summary>
        public void Show() => Visibility = Android.Views.ViewStates.Visible;
        public void Hide() => Visibility = Android.Views.ViewStates.Gone;
    }
}
