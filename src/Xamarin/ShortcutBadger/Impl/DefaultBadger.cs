/*
 * Each ExecuteBadge call builds a fresh broadcast from the count and the package name of the
 * context kept at construction, so the class keeps no other state between calls.
 */
using System.Collections.Generic;
using Android.Content;
using Xamarin.ShortcutBadger.Infrastructure;

namespace Xamarin.ShortcutBadger.Impl
{
    /// <summary>
    /// Broadcasts the count with the badge intent that launchers without a badge API of their own
    /// listen for.
    /// </summary>
    public class DefaultBadger : IShortcutBadger
    {
        private const string IntentActionBadgeCountUpdate = "android.intent.action.BADGE_COUNT_UPDATE";
        private readonly Context context;

        public DefaultBadger(Context context)
        {
            this.context = context;
        }

        public IEnumerable<string> SupportLaunchers
        {
            // Each read returns a new array of launcher package names, and ExecuteBadge never
            // consults it, so it broadcasts whatever launcher is installed.
            get { return new[] { "fr.neamar.kiss", "com.quaap.launchtime", "com.quaap.launchtime_official" }; }
        }

        public void ExecuteBadge(int badgeCount)
        {
            Intent intent = new Intent(IntentActionBadgeCountUpdate);
            intent.PutExtra("badge_count", badgeCount);
            // The package name identifies whose icon the count is for.
            intent.PutExtra("badge_count_package_name", context.PackageName);
            context.SendBroadcast(intent);
        }
    }
}
