using Android.App;
using Android.Preferences;

namespace DorlaFen.Droid
{
    /// <summary>
    /// The list sort settings, kept in the default shared preferences as the ints of
    /// DataManager.SortBy and DataManager.SortOrder.
    /// </summary>
    static class KeyValuePreferences
    {
        public static int SortBy
        {
            get { return PreferenceManager.GetDefaultSharedPreferences(Application.Context).GetInt("SortBy", 0); }
            set { PreferenceManager.GetDefaultSharedPreferences(Application.Context).Edit().PutInt("SortBy", value).Commit(); }
        }

        public static int SortOrder
        {
            get { return PreferenceManager.GetDefaultSharedPreferences(Application.Context).GetInt("SortOrder", 0); }
            set { PreferenceManager.GetDefaultSharedPreferences(Application.Context).Edit().PutInt("SortOrder", value).Commit(); }
        }
    }
}
