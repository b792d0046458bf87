/*
 * Builds and posts the app's notifications. Each public method turns its arguments into a title, a
 * line of text and a screen to open, then hands them to notify, which posts the notification under
 * the given id. Posting again under an id replaces what is shown there, so a second reply or
 * reminder for the same conversation overwrites the first instead of adding another.
 * clearNotification removes one by that same id.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using FFNHRLayer;

namespace DorlaFen.Droid
{
    /// <summary>
    /// The app's notifications. Ids: "TasksDue" and "TaskAssignment" hashes for the two summary
    /// notifications, the conversation key's hash for a task's reminder, reply and completion, so
    /// opening the conversation clears them. Tapping one of those opens the conversation.
    /// </summary>
    public static class Notifications
    {
        public static void createTaskDueNotification(Context context, int itemCount)
        {
            // Only exactly one task gets the singular wording; 0 gives "You have 0 tasks due
            // today." and 3 gives "You have 3 tasks due today."
            string text = itemCount == 1 ? "You have 1 task due today." : "You have " + itemCount + " tasks due today.";
            notify(context, "TasksDue".GetHashCode(), "Tasks due today", text, new Intent(context, typeof(LoginActivity)));
        }

        public static void createReminderNotification(Note note)
        {
            // No context is passed in, so the application context posts this one.
            Context context = Application.Context;
            // FromHtml turns the caption's markup into plain text, and a null caption shows as
            // empty.
            notify(context, note.conversationKey.GetHashCode(), "Task reminder", Android.Text.Html.FromHtml(note.caption ?? string.Empty).ToString(), conversationIntent(context, note.conversationKey));
        }

        public static void createCompletedNotification(Context context, string conversationKey, string fromUserName)
        {
            notify(context, conversationKey.GetHashCode(), "Task completed", fromUserName + " has completed a task.", conversationIntent(context, conversationKey));
        }

        public static void createConversationReplyNotification(Context context, string conversationKey)
        {
            Note note = FFNDB.getOriginalNote(conversationKey);
            // A conversation with no stored original note gets an empty text.
            string caption = note == null ? string.Empty : Android.Text.Html.FromHtml(note.caption ?? string.Empty).ToString();
            notify(context, conversationKey.GetHashCode(), "New message", caption, conversationIntent(context, conversationKey));
        }

        public static void createAssignmentNotification(Context context, List<string> footNotePrimaryKeys)
        {
            // One key gives "You have a new task.", three keys give "You have 3 new tasks."
            string text = footNotePrimaryKeys.Count == 1 ? "You have a new task." : "You have " + footNotePrimaryKeys.Count + " new tasks.";
            notify(context, "TaskAssignment".GetHashCode(), "New task", text, new Intent(context, typeof(LoginActivity)));
        }

        public static void clearNotification(int notificationID)
        {
            ((NotificationManager)Application.Context.GetSystemService(Context.NotificationService)).Cancel(notificationID);
        }

        static Intent conversationIntent(Context context, string conversationKey)
        {
            Intent intent = new Intent(context, typeof(TaskConversationActivity));
            intent.PutExtra("ConversationKey", conversationKey);
            return intent;
        }

        static void notify(Context context, int notificationID, string title, string text, Intent intent)
        {
            // The notification id is also the request code, so each id keeps its own
            // PendingIntent. UpdateCurrent puts the newest intent's extras into that PendingIntent
            // when one already exists.
            PendingIntent pendingIntent = PendingIntent.GetActivity(context, notificationID, intent, PendingIntentFlags.UpdateCurrent);
            // Auto-cancel removes the notification once it is tapped.
            Notification notification = new Notification.Builder(context)
                .SetSmallIcon(Resource.Drawable.ic_launcher)
                .SetContentTitle(title)
                .SetContentText(text)
                .SetAutoCancel(true)
                .SetContentIntent(pendingIntent)
                .Build();
            ((NotificationManager)context.GetSystemService(Context.NotificationService)).Notify(notificationID, notification);
        }
    }
}
