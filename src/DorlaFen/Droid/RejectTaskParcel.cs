/*
 * Keeps the state of one rejected task in static fields shared across the process; the private
 * constructor means only the static members are used.
 */
using Android.Views;
using FFNHRLayer;
using Android.Widget;

namespace DorlaFen.Droid
{
    public class RejectTaskParcel
    {
        public static View view;
        public static BaseAdapter<Note> baseAdapter;
        public static string reason;
        public static Note note;
        public static string audioFilePath;
        public static ActivityEventIDs activityEventID;
        public static UserStatus userStatus;
        public static FootNoteSubType subType;

        private RejectTaskParcel() { }

        /// <summary>
        /// Clears reason to empty but leaves audioFilePath and subType untouched, so they keep
        /// whatever was last assigned to them.
        /// </summary>
        public static void rejectTaskFactory(
            View view,
            BaseAdapter<Note> baseAdapter,
            Note note,
            ActivityEventIDs activityEventID,
            UserStatus userStatus
        )
        {
            RejectTaskParcel.view = view;
            RejectTaskParcel.baseAdapter = baseAdapter;
            RejectTaskParcel.reason = string.Empty;
            RejectTaskParcel.note = note;
            RejectTaskParcel.activityEventID = activityEventID;
            RejectTaskParcel.userStatus = userStatus;
        }
    }
}
