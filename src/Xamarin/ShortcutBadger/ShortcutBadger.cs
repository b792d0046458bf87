using Android.Content;
using Xamarin.ShortcutBadger.Impl;
using Xamarin.ShortcutBadger.Infrastructure;

namespace Xamarin.ShortcutBadger
{
    /// <summary>
    /// Shows the number of tasks not yet viewed on the launcher icon.
    /// </summary>
    public static class ShortcutBadger
    {
        private static readonly object badgeLock = new object();
        private static IShortcutBadger shortcutBadger;

        /// <summary>
        /// The count last set on the launcher icon.
        /// </summary>
        public static int BadgeCount { get; private set; }

        public static void SetBadge(Context context)
        {
            int badgeCount = DorlaFen.Droid.DataManager.getNumberOfUnviewedNotes();
            lock (badgeLock)
            {
                if (shortcutBadger == null)
                    shortcutBadger = new DefaultBadger(context.ApplicationContext ?? context);
                shortcutBadger.ExecuteBadge(badgeCount);
                BadgeCount = badgeCount;
            }
        }
    }
}
