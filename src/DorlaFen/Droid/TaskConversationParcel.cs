using System.Collections.Generic;
using FFNHRLayer;

namespace DorlaFen.Droid
{
    /// <summary>
    /// The conversation on screen: its notes and its activity; both are null while no conversation
    /// screen is open.
    /// </summary>
    public class TaskConversationParcel
    {
        public static List<NoteDetails> noteDetailsList;
        public static TaskConversationActivity taskConversationActivity;

        private TaskConversationParcel() { }

        public static void TaskConversationFactory(List<NoteDetails> noteList)
        {
            noteDetailsList = noteList;
        }
    }
}
