/*
 * Reads everything it needs from the static RejectTaskParcel, which must be filled before the
 * activity starts, and writes the typed reason, the recording path and the sub-type back into it.
 * OnCreate resets the recording path, picks Blocked or Rejected as the sub-type and labels the
 * screen for the request. Send runs sendReason, which starts the server calls on a background
 * task, updates the note, row or user status at once, then finishes with Ok. Cancel and back run
 * OnBackPressed, which deletes the recording and finishes with Canceled.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using FFNHRLayer;

namespace DorlaFen.Droid
{
    /// <summary>
    /// Takes a typed or recorded reason for what RejectTaskParcel asks: reject a task (request 1), report it
    /// blocked (request 17) or send a recipient's completion back (rejectCompletionStatus). The reason is sent in
    /// the background, then the row that started it collapses or relabels.
    /// </summary>
    [Activity(Label = "RejectTaskActivity", Theme = "@style/rejectTask", ScreenOrientation = ScreenOrientation.Portrait)]
    public class RejectTaskActivity : baseActivityPreview
    {
        private AudioNoteRecorder audioNoteRecorder;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.RejectTaskLayout);

            // Cleared so that a path left from an earlier use of the parcel is not sent with this
            // reason.
            RejectTaskParcel.audioFilePath = null;
            RejectTaskParcel.subType = RejectTaskParcel.activityEventID == ActivityEventIDs.blockedTask ? FootNoteSubType.Blocked : FootNoteSubType.Rejected;

            TextView title = FindViewById<TextView>(Resource.Id.rejectTaskTitle);
            switch (RejectTaskParcel.activityEventID)
            {
                case ActivityEventIDs.rejectTask:
                    title.Text = "Reject task";
                    // Only a rejection offers the always-reject choice, and sendReason reads the
                    // box only for that request.
                    FindViewById<CheckBox>(Resource.Id.rejectAlwaysCheckBox).Visibility = ViewStates.Visible;
                    break;
                case ActivityEventIDs.blockedTask:
                    title.Text = "Task blocked";
                    break;
                case ActivityEventIDs.rejectCompletionStatus:
                    // Falls back to the user name when the display name is null or empty.
                    title.Text = "Send back to " + (string.IsNullOrEmpty(RejectTaskParcel.userStatus.name) ? RejectTaskParcel.userStatus.userName : RejectTaskParcel.userStatus.name);
                    break;
            }
            createDeleteFeature(title.Text, "Send");
            FindViewById<TextView>(Resource.Id.rejectTaskCaption).Text = RejectTaskParcel.note?.caption;

            FindViewById<TextView>(Resource.Id.rejectCancel).Click += delegate { OnBackPressed(); };
            FindViewById<TextView>(Resource.Id.rejectSend).Click += delegate { sendReason(); };
            audioNoteRecorder = new AudioNoteRecorder(this);
        }

        private void sendReason()
        {
            audioNoteRecorder.cleanUp();
            // cleanUp runs before the path is read, so the recording is finished by the time its
            // file is handed on.
            RejectTaskParcel.audioFilePath = audioNoteRecorder.audioFilePath;
            RejectTaskParcel.reason = FindViewById<EditText>(Resource.Id.rejectReasonEditText).Text.Trim();
            if (RejectTaskParcel.activityEventID == ActivityEventIDs.rejectTask && FindViewById<CheckBox>(Resource.Id.rejectAlwaysCheckBox).Checked)
            {
                RejectTaskParcel.subType = FootNoteSubType.rejectAlways;
            }

            // The parcel's values are copied to locals so the background calls and the
            // continuation below use this send's values. This holds even if the parcel is filled
            // again for another row before they run.
            Note note = RejectTaskParcel.note;
            string reason = RejectTaskParcel.reason;
            string audioFilePath = RejectTaskParcel.audioFilePath;
            FootNoteSubType subType = RejectTaskParcel.subType;
            View view = RejectTaskParcel.view;
            BaseAdapter<Note> baseAdapter = RejectTaskParcel.baseAdapter;
            UserStatus userStatus = RejectTaskParcel.userStatus;
            Task sendTask = null;

            switch (RejectTaskParcel.activityEventID)
            {
                case ActivityEventIDs.rejectTask:
                    // Any exception is caught inside, so this task always completes normally. The
                    // continuation therefore runs whether or not the rejection reached the server.
                    sendTask = Task.Run(() =>
                    {
                        try
                        {
                            API.rejectNoteConversationKey(note.conversationKey, reason, audioFilePath, subType);
                        }
                        catch (Exception)
                        {
                        }
                    });
                    // The row collapses once the rejection is stored, so the reloaded To-Do list no longer holds it.
                    if (view is LinearLayout && baseAdapter is PendingFootnoteAdapter)
                    {
                        // FromCurrentSynchronizationContext is taken here, on the UI thread, so
                        // the row's height change runs back on that thread.
                        sendTask.ContinueWith(task =>
                        {
                            PendingFootnoteAdapter.transitionTaskHeight((LinearLayout)view, (PendingFootnoteAdapter)baseAdapter, 0, StatusTypes.Rejected);
                        }, TaskScheduler.FromCurrentSynchronizationContext());
                    }
                    break;
                case ActivityEventIDs.blockedTask:
                    Task.Run(() =>
                    {
                        try
                        {
                            // The block is recorded before the reason is posted; both calls run in
                            // the background in this order.
                            API.blockNoteConversationKey(note.conversationKey);
                            API.taskBlockedConversationKey(note.conversationKey, reason, audioFilePath, subType);
                        }
                        catch (Exception)
                        {
                        }
                    });
                    // The status and the row label change right away, without waiting for the
                    // server. MainActivity then redraws the Doing list on the Ok result.
                    note.statusType = StatusTypes.Blocked;
                    // A null view leaves only the note's status changed.
                    TextView taskStatus = view?.FindViewById<TextView>(Resource.Id.taskStatus);
                    if (taskStatus != null)
                    {
                        taskStatus.Text = Resources.GetString(Resource.String.accept_status_blocked);
                    }
                    break;
                case ActivityEventIDs.rejectCompletionStatus:
                    Task.Run(() =>
                    {
                        try
                        {
                            // The completion is sent back first, then the reason and any recording
                            // are posted on the task.
                            API.rejectCompletion(note.footNotePrimaryKey, userStatus.userName, userStatus.draderioUserFK, reason);
                            API.createRejectCompletionReply(note.footNotePrimaryKey, reason, audioFilePath);
                        }
                        catch (Exception)
                        {
                        }
                    });
                    // The user shows as reopening at once, before the background calls finish.
                    userStatus.status = UserStatusTypes.Reopening_Status;
                    break;
            }

            // Ok goes back to the opening activity's OnActivityResult, and the fade replaces the
            // default closing animation.
            SetResult(Result.Ok);
            Finish();
            OverridePendingTransition(Android.Resource.Animation.FadeIn, Android.Resource.Animation.FadeOut);
        }

        /// <summary>
        /// Leaving without sending drops the recording.
        /// </summary>
        public override void OnBackPressed()
        {
            // Once Send has called Finish, the recording has already been handed on. A back press
            // after that must not delete it or turn the result into Canceled.
            if (!IsFinishing)
            {
                audioNoteRecorder.cleanUp();
                audioNoteRecorder.deleteAudioFile();
                SetResult(Result.Canceled);
            }
            base.OnBackPressed();
        }
    }
}
