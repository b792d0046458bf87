using System.Threading.Tasks;
using FFNHRLayer;

namespace DorlaFen.Droid
{
    /// <summary>
    /// Sends again, off the calling thread, what could not be sent: queued notes, status changes,
    /// terminations and completion rejections, in that order; then recovers the notes the server
    /// still holds as in transit for this user.
    /// </summary>
    class TaskResendNoteAlarm
    {
        public void ResendNote()
        {
            Task.Run(async () =>
            {
                await API.processPendingNotesAsync(FFNDB.getUserEmail(), null);
                API.processIncompleteNoteStatusChange();
                await API.updateTerminationStatusAsync();
                API.processIncompleteCompletionRejectionStatus();
                API.getMyWaitingInTransitNotes();
            });
        }
    }
}
