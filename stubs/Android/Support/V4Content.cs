// Stand-in for Xamarin.Android.Support.v4 Android.Support.V4.Content (FileProvider, ContextCompat), .V4.Widget and .V4.Graphics.
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Support.V4.Content
{
    public class FileProvider : Java.Lang.Object
    {
        // A content:// uri for a file under the app's data: content://<authority>/<path>. The manifest's provider must name the authority.
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            if (string.IsNullOrEmpty(authority)) throw new ArgumentException("authority");
            var path = System.IO.Path.GetFullPath(file.Path);
            return Android.Net.Uri.Parse("content://" + authority + "/" + Uri.EscapeUriString(path.TrimStart('/').Replace('\\', '/')));
        }
    }

    public class ContextCompat : Java.Lang.Object
    {
        public static Color GetColor(Context context, int id) => context.Resources.GetColor(id);
        public static Drawable GetDrawable(Context context, int id)
        {
            var d = new Drawable();
            d.ResourceId = id;
            return d;
        }
        public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission) => Android.Content.PM.Permission.Granted;
    }
}

namespace Android.Support.V4.Widget
{
    // Placeholder of the namespace (imported by the app, none of its types used).
    public class SwipeRefreshLayout : Android.Views.ViewGroup
    {
        public SwipeRefreshLayout(Context context) : base(context) { }
        public bool Refreshing { get; set; }
    }
}

namespace Android.Support.V4.Graphics
{
    // Placeholder of the namespace (imported by the app, none of its types used).
    public sealed class ColorUtils : Java.Lang.Object
    {
        ColorUtils() { }
    }
}
