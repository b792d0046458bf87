// Stand-in for Mono.Android's Android.Content.ContentResolver: content and file Uris are files on this machine.
using System.IO;

namespace Android.Content
{
    public class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver App = new ContentResolver();
        public Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(uri.Path);
        public Stream OpenOutputStream(Android.Net.Uri uri) => File.Create(uri.Path);
        public string GetType(Android.Net.Uri uri) => null;
    }
}
