// Stand-in for Mono.Android namespaces the app only imports: Android.Webkit, Android.Speech, Android.App.Job.
namespace Android.Webkit
{
    public class MimeTypeMap : Java.Lang.Object
    {
        static readonly MimeTypeMap single = new MimeTypeMap();
        public static MimeTypeMap Singleton => single;
        /// <summary>
        /// Keeps any query or fragment after the extension, unlike Android.
        /// </summary>
        public static string GetFileExtensionFromUrl(string url) => System.IO.Path.GetExtension(url ?? "").TrimStart('.');
    }
}

namespace Android.Speech
{
    public class RecognizerIntent : Java.Lang.Object
    {
        public const string ActionRecognizeSpeech = "android.speech.action.RECOGNIZE_SPEECH";
    }
}

namespace Android.App.Job
{
    public class JobScheduler : Java.Lang.Object { }
}
