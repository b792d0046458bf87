using System.Threading.Tasks;

namespace FFNHRLayer
{
    /// <summary>
    /// Reads the backend's current copy of a task.
    /// </summary>
    public static class EventsWebService
    {
        public static Note getNewUpdatedTaskInternet(Note note)
        {
            return Task.Run(() => getNewUpdatedTaskWeb(note)).GetAwaiter().GetResult();
        }

        public static Task<Note> getNewUpdatedTaskWeb(Note note)
        {
            return API.getFootNoteByPK(note.footNotePrimaryKey);
        }
    }
}
