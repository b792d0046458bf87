/*
 * Holds, in static fields, the state of one audio/text note as it is put together, so any code in
 * the process can read or fill it in between steps. The private constructor leaves the static
 * members as the only way in. Calling rejectTaskFactory starts a new note by setting the layout,
 * adapter and note and resetting every other field.
 */
using Android.Views;
using FFNHRLayer;
using Android.Widget;
using System.Collections.Generic;

namespace DorlaFen.Droid
{
    public class CreateAudioTextNoteParcel
    {
        public static LinearLayout linearLayout;
        public static PendingFootnoteAdapter pendingFootnoteAdapter;
        public static string reason;
        public static Note note;
        public static string audioFilePath;
        public static string imageFilePath;
        public static long numberOfMillisecondsTillExpiration;
        public static List<string> toUserEmails;
        /// <summary>
        /// Holds a TaskHandling value cast to int, reset to TaskHandling.None.
        /// </summary>
        public static int extras;
        public static string taskCategory;

        private CreateAudioTextNoteParcel() { }

        /// <summary>
        /// Sets the layout, adapter and note and clears everything else (reason, file paths,
        /// expiration, recipients, extras and category), so nothing of the last note carries over.
        /// </summary>
        public static void rejectTaskFactory(
            LinearLayout linearLayout,
            PendingFootnoteAdapter pendingFootnoteAdapter,
            Note note
        )
        {
            CreateAudioTextNoteParcel.linearLayout = linearLayout;
            CreateAudioTextNoteParcel.pendingFootnoteAdapter = pendingFootnoteAdapter;
            CreateAudioTextNoteParcel.reason = string.Empty;
            CreateAudioTextNoteParcel.note = note;
            CreateAudioTextNoteParcel.audioFilePath = null;
            CreateAudioTextNoteParcel.imageFilePath = null;
            CreateAudioTextNoteParcel.numberOfMillisecondsTillExpiration = 0;
            // A fresh empty list rather than null, so recipients can be added right away.
            CreateAudioTextNoteParcel.toUserEmails = new List<string>();
            CreateAudioTextNoteParcel.extras = (int)TaskHandling.None;
            CreateAudioTextNoteParcel.taskCategory = string.Empty;
        }
    }
}
