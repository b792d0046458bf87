using Android.App;
using Android.Views;
using Android.Widget;
using FFNHRLayer;

namespace DorlaFen.Droid
{
    /// <summary>
    /// Hands the note to be viewed to ViewTaskActivity and ViewImageTaskActivity through static
    /// fields. A null adapter means view only: no accept or reject.
    /// </summary>
    public class ViewTaskParcel
    {
        public static Note note;
        public static LinearLayout linearLayout;
        public static View view;
        public static Activity context;
        public static PendingFootnoteAdapter pendingFootnoteAdapter;

        private ViewTaskParcel() { }

        public static void viewTaskFactory(Note note, LinearLayout linearLayout, View view, Activity context, PendingFootnoteAdapter pendingFootnoteAdapter = null)
        {
            ViewTaskParcel.note = note;
            ViewTaskParcel.linearLayout = linearLayout;
            ViewTaskParcel.view = view;
            ViewTaskParcel.context = context;
            ViewTaskParcel.pendingFootnoteAdapter = pendingFootnoteAdapter;
        }
    }
}
