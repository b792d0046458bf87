// Stand-in for Mono.Android Android.Widget PopupWindow, PopupMenu and Toast: they register with Android.Stub.Screen while shown.
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Stub;
using Android.Views;

namespace Android.Widget
{
    public enum InputMethod { FromFocusable = 0, Needed = 1, NotNeeded = 2 }

    public class PopupWindow : Java.Lang.Object
    {
        public PopupWindow() { }
        public PopupWindow(Context context) { Context = context; }
        public PopupWindow(View contentView) { ContentView = contentView; }
        public PopupWindow(View contentView, int width, int height) : this(contentView, width, height, false) { }
        public PopupWindow(View contentView, int width, int height, bool focusable) { ContentView = contentView; Width = width; Height = height; Focusable = focusable; }
        internal Context Context { get; }
        public View ContentView { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool Focusable { get; set; }
        public bool OutsideTouchable { get; set; }
        public float Elevation { get; set; }
        public InputMethod InputMethodMode { get; set; }
        public int AnimationStyle { get; set; }
        public Drawable Background { get; private set; }
        public bool IsShowing { get; private set; }
        public View Anchor { get; private set; }
        public Android.Transitions.Transition EnterTransition { get; private set; }
        public Android.Transitions.Transition ExitTransition { get; private set; }
        public event EventHandler DismissEvent;

        public void SetEnterTransition(Android.Transitions.Transition enterTransition) => EnterTransition = enterTransition;
        public void SetExitTransition(Android.Transitions.Transition exitTransition) => ExitTransition = exitTransition;
        public void SetBackgroundDrawable(Drawable background) => Background = background;
        /// <summary>
        /// Gravity, position and offsets are ignored in this stub, so every show call only
        /// registers the popup, whereas Android places it by them.
        /// </summary>
        public void ShowAtLocation(View parent, GravityFlags gravity, int x, int y) => Show(parent);
        public void ShowAsDropDown(View anchor) => Show(anchor);
        public void ShowAsDropDown(View anchor, int xoff, int yoff) => Show(anchor);
        /// <summary>
        /// Does nothing in this stub; Android applies a changed size and flags to a popup that is
        /// showing.
        /// </summary>
        public void Update() { }
        void Show(View anchor)
        {
            if (IsShowing) return;
            Anchor = anchor;
            IsShowing = true;
            Attach(ContentView, true);
            Screen.Add(this);
        }
        public void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            Screen.Remove(this);
            Attach(ContentView, false);
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }
        // The content view joins the window when shown and leaves it when dismissed, and with it the lists it holds.
        static void Attach(View view, bool attached)
        {
            if (view is AbsListView list) list.SetAttachedToWindow(attached);
            if (view is ViewGroup g) for (int i = 0; i < g.ChildCount; i++) Attach(g.GetChildAt(i), attached);
        }
    }

    public class PopupMenu : Java.Lang.Object
    {
        // Android keeps its MenuPopupHelper here; apps reach it by reflection to force icons.
        private Java.Lang.Object mPopup = new MenuPopupHelper();

        public PopupMenu(Context context, View anchor) : this(context, anchor, GravityFlags.NoGravity) { }
        public PopupMenu(Context context, View anchor, GravityFlags gravity) { Context = context; Anchor = anchor; Gravity = gravity; }
        internal Context Context { get; }
        public View Anchor { get; }
        public GravityFlags Gravity { get; set; }
        public IMenu Menu { get; } = new Android.Stub.Menu();
        public MenuInflater MenuInflater => new MenuInflater(Context);
        public bool IsShowing { get; private set; }
        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;
        public event EventHandler<DismissEventArgs> DismissEvent;

        public void Inflate(int menuRes) => MenuInflater.Inflate(menuRes, Menu);
        public void Show()
        {
            if (IsShowing) return;
            IsShowing = true;
            Screen.Add(this);
        }
        public void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            Screen.Remove(this);
            DismissEvent?.Invoke(this, new DismissEventArgs(Menu));
        }

        // A choice closes the menu and then tells the listener, as Android does.
        internal bool Choose(IMenuItem item)
        {
            Dismiss();
            var h = MenuItemClick;
            if (h == null) return false;
            var e = new MenuItemClickEventArgs(true, item);
            h(this, e);
            return e.Handled;
        }

        sealed class MenuPopupHelper : Java.Lang.Object
        {
            public bool ForceShowIcon { get; private set; }
            public void SetForceShowIcon(bool forceShowIcon) => ForceShowIcon = forceShowIcon;
        }

        public class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(bool handled, IMenuItem item) { Handled = handled; Item = item; }
            public bool Handled { get; set; }
            public IMenuItem Item { get; }
        }
        public class DismissEventArgs : EventArgs
        {
            public DismissEventArgs(IMenu menu) { Menu = menu; }
            public IMenu Menu { get; }
        }
    }

    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        public Toast(Context context) { Context = context; }
        internal Context Context { get; }
        public string Text { get; private set; }
        public ToastLength Duration { get; set; }
        public View View { get; set; }
        public GravityFlags Gravity { get; private set; }
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(context) { Text = text, Duration = duration };
        public static Toast MakeText(Context context, Java.Lang.ICharSequence text, ToastLength duration) => MakeText(context, text?.ToString(), duration);
        public static Toast MakeText(Context context, int resId, ToastLength duration) => MakeText(context, context.Resources.GetString(resId), duration);
        public void SetText(string s) => Text = s;
        public void SetGravity(GravityFlags gravity, int xOffset, int yOffset) => Gravity = gravity;
        public void Show() => Screen.Add(this);
        public void Cancel() => Screen.Remove(this);
    }
}
