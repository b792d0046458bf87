/*
 * Lists activity event identifiers; the reject-task screen is launched with rejectTask cast to int
 * (1) as its request code.
 */
namespace DorlaFen.Droid
{
    public enum ActivityEventIDs { login, rejectTask, viewTask, textNote, audioNote, pictureNote, videoNote, feedback, rejectCompletionStatus, gallaryNote, about, reminderSet, alexaSettings, apiSettings, genericNote, gallaryVideoNote, dueDateSet, blockedTask, settings };
}
