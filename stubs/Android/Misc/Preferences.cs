// Stand-in for Mono.Android's Android.Preferences.PreferenceManager: the default preferences file of the package.
using Android.Content;
using Android.Stub;

namespace Android.Preferences
{
    public class PreferenceManager : Java.Lang.Object
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) =>
            context.GetSharedPreferences(Host.PackageName + "_preferences", FileCreationMode.Private);
    }
}
