/*
 * Shows the recipients of the task held in TaskInfoParcel, so that parcel must be filled before
 * this activity starts. OnCreate writes the caption and the assignment line from the parcel's
 * note, then showUserStatusList builds one row per entry of TaskInfoParcel.userStatusList. When
 * the task's author views it, rows at Done or DoneReplied get a send-back link. That link fills
 * RejectTaskParcel and opens RejectTaskActivity, and an Ok result for that request code redraws
 * the rows from the parcel's list.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using FFNHRLayer;

namespace DorlaFen.Droid
{
    /// <summary>
    /// Shows who the task in TaskInfoParcel went to, with each one's status and its date. The task's author can
    /// send a recipient's Done back to them.
    /// </summary>
    [Activity(Label = "TaskInfoActivity", Theme = "@style/Translucent", ScreenOrientation = ScreenOrientation.Portrait)]
    public class TaskInfoActivity : baseActivityPreview
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.TaskInfoLayout);
            createDeleteFeature("Task Info", "Close");

            Note note = TaskInfoParcel.note;
            FindViewById<TextView>(Resource.Id.taskInfoCaption).Text = note.caption;
            FindViewById<TextView>(Resource.Id.taskInfoAssigned).Text = "Task assigned: " + Utils.getCustomFormattedDate(note.datePosted, true) + " @ " +
                note.datePosted.ToLocalTime().ToString(Utils.timeFormat, Utils.dateTimeCultureInfo) + " by " + Utils.getNoteAuthorName(note);
            FindViewById<TextView>(Resource.Id.taskInfoClose).Click += delegate { OnBackPressed(); };
            showUserStatusList();
        }

        private void showUserStatusList()
        {
            LinearLayout statusList = FindViewById<LinearLayout>(Resource.Id.taskInfoStatusList);
            // Clearing first matters because this method runs again after a send-back; without it,
            // every row would appear twice.
            statusList.RemoveAllViews();
            // With nobody signed in, isAuthor is false and no row gets a send-back link.
            bool isAuthor = Utils.currentUser != null && TaskInfoParcel.note.userPrimaryKey == Utils.currentUser.userPrimaryKey;
            foreach (UserStatus userStatus in TaskInfoParcel.userStatusList)
            {
                View row = LayoutInflater.Inflate(Resource.Layout.taskInfoRow, null);
                statusList.AddView(row);
                // An empty or null name falls back to userName, which the next row also shows as
                // the email.
                row.FindViewById<TextView>(Resource.Id.taskInfoName).Text = string.IsNullOrEmpty(userStatus.name) ? userStatus.userName : userStatus.name;
                row.FindViewById<TextView>(Resource.Id.taskInfoEmail).Text = userStatus.userName;
                row.FindViewById<TextView>(Resource.Id.textViewStatus).Text = ManagingFootnoteAdapter.getStatusText(userStatus.status) + ": " +
                    Utils.getCustomFormattedDate(userStatus.updateDate, true) + " @ " + userStatus.updateDate.ToLocalTime().ToString(Utils.timeFormat, Utils.dateTimeCultureInfo);
                // Only the author can send back a completion, and only for a recipient whose
                // status is Done or DoneReplied.
                if (isAuthor && (userStatus.status == UserStatusTypes.Done_Status || userStatus.status == UserStatusTypes.DoneReplied_Status))
                {
                    TextView sendBack = row.FindViewById<TextView>(Resource.Id.taskInfoSendBack);
                    sendBack.Visibility = ViewStates.Visible;
                    // The handler uses this iteration's row and userStatus, so each link sends
                    // back its own recipient.
                    sendBack.Click += delegate { rejectCompletion(row, userStatus); };
                }
            }
        }

        private void rejectCompletion(View row, UserStatus userStatus)
        {
            // The same request code is passed to StartActivityForResult below, and
            // OnActivityResult matches on it.
            RejectTaskParcel.rejectTaskFactory(row, null, TaskInfoParcel.note, ActivityEventIDs.rejectCompletionStatus, userStatus);
            StartActivityForResult(new Intent(this, typeof(RejectTaskActivity)), (int)ActivityEventIDs.rejectCompletionStatus);
            OverridePendingTransition(Android.Resource.Animation.FadeIn, Android.Resource.Animation.FadeOut);
        }

        /// <summary>
        /// A completion sent back shows the recipient as reopening.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Other request codes and cancelled results leave the rows as they are.
            if (requestCode == (int)ActivityEventIDs.rejectCompletionStatus && resultCode == Result.Ok)
            {
                showUserStatusList();
            }
        }
    }
}
