using System.Collections.Generic;
using Android.Content;
using FFNHRLayer;

namespace DorlaFen.Droid
{
    /// <summary>
    /// Keeps the screens shown and the tasks sent, in memory, in the order given; nothing is sent
    /// to an analytics service.
    /// </summary>
    public class Anlaytics
    {
        public static readonly List<string> screens = new List<string>();
        public static readonly List<(Note note, string fromUserEmail, List<string> toUserEmails)> taskEvents = new List<(Note, string, List<string>)>();

        public Anlaytics(Context context)
        {
        }

        public static void screenTracker(string screenName)
        {
            lock (screens)
                screens.Add(screenName);
        }

        /// <summary>
        /// A reply is recorded with null recipients.
        /// </summary>
        public static void CreateTaskEventTracker(Note note, string fromUserEmail, List<string> toUserEmails)
        {
            lock (taskEvents)
                taskEvents.Add((note, fromUserEmail, toUserEmails == null ? null : new List<string>(toUserEmails)));
        }
    }
}
