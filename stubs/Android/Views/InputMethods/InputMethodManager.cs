// Stand-in for Mono.Android Android.Views.InputMethods: the soft keyboard (state only).
using System;
using Android.OS;

namespace Android.Views.InputMethods
{
    [Flags] public enum ShowFlags { Implicit = 1, Forced = 2 }
    [Flags] public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }
    public enum ImeAction { Unspecified = 0, None = 1, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6 }

    public class InputMethodManager : Java.Lang.Object
    {
        public View ServedView { get; private set; }
        public bool IsAcceptingText => ServedView != null;
        public bool ShowSoftInput(View view, ShowFlags flags) { ServedView = view; return view != null; }
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) { var had = ServedView != null; ServedView = null; return had; }
        /// <summary>
        /// Does nothing here, unlike Android, which shows or hides the soft keyboard.
        /// </summary>
        public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags) { }
    }
}
