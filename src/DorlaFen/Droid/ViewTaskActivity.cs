/*
 * Shows one note handed over through the static ViewTaskParcel: text notes load their content from
 * a file, picture and video notes show their caption, and audio notes get a play/stop control that
 * starts playback as soon as the screen opens. When ViewTaskParcel.pendingFootnoteAdapter is set,
 * accept and reject buttons appear. Accept posts to the API in the background and animates the
 * adapter row; reject hands the note to RejectTaskActivity through the parcel's context. One
 * static MediaPlayer is shared by startStopAudio, startPlaying and cleanUpMediaPlayer.
 * finishViewTaskActivity, OnPause and OnStop each release that player.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using static Android.App.TimePickerDialog;
using FFNHRLayer;
using Android.Views;
using Android.Content;
using Android.Speech;
using Android.Media;
using Android.App.Job;
using System.Threading.Tasks;
using AndroidHUD;
using Android.Webkit;
using Java.Util;

namespace DorlaFen.Droid
{
     [Activity(Label = "ViewTaskActivity", Theme = "@style/Translucent")]
    public class ViewTaskActivity : Activity
    {

        /// <summary>
        /// Static, so it is shared across instances; null means nothing is playing, and
        /// startStopAudio uses that null check as its whole toggle state.
        /// </summary>
        static MediaPlayer mediaPlayer;
        protected override void OnCreate(Bundle savedInstanceState)
        {

            base.OnCreate(savedInstanceState);
            Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
           
            SetContentView(Resource.Layout.view_task);

            // With no adapter the note is read-only: the sender name, subject and accept/reject
            // controls are hidden, and Cancel is centred and stretched to fill its parent.
            if (ViewTaskParcel.pendingFootnoteAdapter == null)
            {
                this.FindViewById<ImageView>(Resource.Id.btnAcceptSender).Visibility = ViewStates.Gone;
                this.FindViewById<ImageView>(Resource.Id.btnRejectSender).Visibility = ViewStates.Gone;
                this.FindViewById<TextView>(Resource.Id.myTaskSenderName).Visibility = ViewStates.Gone;
                this.FindViewById<TextView>(Resource.Id.myTaskSubject).Visibility = ViewStates.Gone;
                this.FindViewById<TextView>(Resource.Id.btCancel).Gravity = GravityFlags.Center;
                this.FindViewById<TextView>(Resource.Id.btCancel).LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
               
            }

           
            // footNoteFileType is a long compared with the enum's int value (Text 0, Picture 1,
            // Audio 2, Video 3), so at most one of the three type branches runs.
            if (ViewTaskParcel.note.footNoteFileType == (int)FootNoteFileType.Text)
            {
                TextView textView = this.FindViewById<TextView>(Resource.Id.txtNote);
                Utils.setTextSize(textView);
                textView.Text = Utils.readTextFile(Utils.GetFileDataSource(ViewTaskParcel.note));
               
                // The chained assignment makes both the scroll container and the text view visible
                // in one statement.
                FindViewById<ScrollView>(Resource.Id.textScrollView).Visibility = textView.Visibility = ViewStates.Visible;
                FindViewById<ImageView>(Resource.Id.btnStartAudio).Visibility = ViewStates.Gone;
                FindViewById<ImageView>(Resource.Id.btnStopAudio).Visibility = ViewStates.Gone;
            }

            if(ViewTaskParcel.note.footNoteFileType == (int)FootNoteFileType.Picture || ViewTaskParcel.note.footNoteFileType == (int)FootNoteFileType.Video)
            {
                TextView textView = this.FindViewById<TextView>(Resource.Id.txtNote);
                Utils.setTextSize(textView);
                textView.Text = ViewTaskParcel.note.caption;

                FindViewById<ScrollView>(Resource.Id.textScrollView).Visibility = textView.Visibility = ViewStates.Visible;
                FindViewById<ImageView>(Resource.Id.btnStartAudio).Visibility = ViewStates.Gone;
                FindViewById<ImageView>(Resource.Id.btnStopAudio).Visibility = ViewStates.Gone;
            }

            if (ViewTaskParcel.note.footNoteFileType == (int)FootNoteFileType.Audio)
            {
               
                // One handler serves both buttons, because startStopAudio decides what to do from
                // mediaPlayer rather than from which button was tapped.
                EventHandler eventHandler = delegate
                {
                    startStopAudio();
                };

                FindViewById<ScrollView>(Resource.Id.textScrollView).Visibility = this.FindViewById<TextView>(Resource.Id.txtNote).Visibility = ViewStates.Gone;
                View startAudioButton = FindViewById<ImageView>(Resource.Id.btnStartAudio);
                startAudioButton.Visibility = ViewStates.Visible;
                startAudioButton.Click += eventHandler;

                View stopAudioButton = FindViewById<ImageView>(Resource.Id.btnStopAudio);
                stopAudioButton.Visibility = ViewStates.Visible;
                stopAudioButton.Click += eventHandler;

                // The caption header appears only when the caption has a visible character; null,
                // empty or blank captions leave it hidden.
                if (!String.IsNullOrEmpty(ViewTaskParcel.note.caption) && !String.IsNullOrWhiteSpace(ViewTaskParcel.note.caption))
                {
                    FindViewById<LinearLayout>(Resource.Id.voiceNoteHeader).Visibility = ViewStates.Visible;
                    TextView textView = this.FindViewById<TextView>(Resource.Id.playBackNoteText);
                   
                    Utils.setTextSize(textView);
                    textView.Text = ViewTaskParcel.note.caption;
                }

              // Plays on open: with no player held, the toggle takes the play branch and swaps the
              // icon to stop.
              startStopAudio();
            }

            if (ViewTaskParcel.pendingFootnoteAdapter != null)
            {
                View acceptButton = FindViewById<ImageView>(Resource.Id.btnAcceptSender);
                acceptButton.Visibility = ViewStates.Visible;
                acceptButton.Click += delegate (object d, EventArgs e)
                {
                    // The accept call runs on a worker thread and its exceptions are swallowed, so
                    // the local status change, finish and animation below neither wait for the
                    // server nor depend on its outcome.
                    Task.Run(() =>
                    {
                        try
                        {
                            API.acceptNoteConversationKey(ViewTaskParcel.note.conversationKey);
                        }
                        catch (Exception exception)
                        {

                            //ignored
                        }
                       
                    });
                    ViewTaskParcel.note.statusType = StatusTypes.Accepted;
                    finishViewTaskActivity();
                    // Animates the note's row in the adapter's layout toward Accepted, with 650L
                    // as the duration argument; this runs after Finish has been requested.
                    PendingFootnoteAdapter.transitionTaskHeight(ViewTaskParcel.linearLayout, ViewTaskParcel.pendingFootnoteAdapter, 650L, StatusTypes.Accepted);
                };

                View rejectButton = FindViewById<ImageView>(Resource.Id.btnRejectSender);
                rejectButton.Visibility = ViewStates.Visible;
                rejectButton.Click += delegate (object d, EventArgs e)
                {

                    // A note whose userPrimaryKey is the current user's own cannot be rejected; a
                    // message is shown and this screen stays open.
                    if (ViewTaskParcel.note.userPrimaryKey == Utils.currentUser.userPrimaryKey)
                    {
                        Utils.generalMessageDialog(this,Resources.GetString(Resource.String.rejectionMessageMemberOfGroup) , "TaskMessenger");
                        return;
                    }

                   // The reject screen's data is set through RejectTaskParcel before the activity
                   // starts. The launch goes through the parcel's context rather than this
                   // activity, so the result for request code rejectTask (1) goes back to that
                   // caller even after this screen finishes.
                   RejectTaskParcel.rejectTaskFactory(ViewTaskParcel.linearLayout, ViewTaskParcel.pendingFootnoteAdapter, ViewTaskParcel.note, ActivityEventIDs.rejectTask, null);
                    Intent rejectTaskIntent = new Intent(this, typeof(RejectTaskActivity));
                    ViewTaskParcel.context.StartActivityForResult(rejectTaskIntent, (int)ActivityEventIDs.rejectTask);
                    ViewTaskParcel.context.OverridePendingTransition(Android.Resource.Animation.FadeIn, Android.Resource.Animation.FadeOut);
                    finishViewTaskActivity();
                };
            }

            this.FindViewById<TextView>(Resource.Id.btCancel).Click += delegate (object d, EventArgs e) {
                finishViewTaskActivity();
            };

            // Opens the note's conversation first, then closes this view.
            this.FindViewById<TextView>(Resource.Id.txtChat).Click += delegate (object d, EventArgs e)
            {
                chatSelected();
                finishViewTaskActivity();
            };

            // Records a screen view under the label "View Task Screen".
            Anlaytics.screenTracker("View Task Screen");

        }
        public void chatSelected()
        {
            Intent taskConversationIntent = new Intent(this, typeof(TaskConversationActivity));
            // The conversation screen reads the key from the "ConversationKey" extra.
            taskConversationIntent.PutExtra("ConversationKey", ViewTaskParcel.note.conversationKey);
            this.StartActivity(taskConversationIntent);
            this.OverridePendingTransition(Android.Resource.Animation.FadeIn, Android.Resource.Animation.FadeOut);
        }

        /// <summary>
        /// Keys that Utils.processKeyEvent claims re-apply the text size to the note text and are
        /// consumed; any other key falls through to the default handling.
        /// </summary>
        public override bool OnKeyUp([GeneratedEnum] Keycode kc, KeyEvent ke)
        {

            if (Utils.processKeyEvent(kc))
            {
                Utils.setTextSize(FindViewById<TextView>(Resource.Id.txtNote));
                return true;
            }

            else
                return base.OnKeyUp(kc, ke);

        }

        /// <summary>
        /// Both volume keys are consumed on key-down, so the default key-down handling never sees
        /// them; their key-up still reaches OnKeyUp.
        /// </summary>
        public override bool OnKeyDown(Keycode kc, KeyEvent ke)
        {

            if (kc == Keycode.VolumeDown)
            {
                return true;
            }
            else
            if (kc == Keycode.VolumeUp)
            {

                return true;
            }

            return base.OnKeyDown(kc, ke);

        }

        /// <summary>
        /// Releases the player before Finish so that audio stops along with the screen.
        /// </summary>
        void finishViewTaskActivity()
        {

         

            cleanUpMediaPlayer();
            Finish();
        }

        /// <summary>
        /// If a player exists, it is stopped and the play icon is shown; otherwise the stop icon is
        /// shown and playback starts. Exceptions from either path are swallowed.
        /// </summary>
        void startStopAudio()
        {

            ImageView stopStartAudioView = FindViewById<ImageView>(Resource.Id.btnStopAudio);

            try
            {

                if (mediaPlayer != null)
                {

                    stopStartAudioView.SetImageResource(Resource.Drawable.playSmallMoreWhiteShadow);
                    cleanUpMediaPlayer();
                }
                else
                {
                    stopStartAudioView.SetImageResource(Resource.Drawable.stop_64);
                    playAudio();
                }
            }
            catch (Exception exception)
            {

            }

        }

        /// <summary>
        /// A failure in startPlaying, for example from Prepare, shows an error HUD for 2.5 seconds,
        /// resets the icon to play and releases any half-built player, all on the UI thread.
        /// </summary>
        private void playAudio()
        {


            try
            {
                startPlaying();
            }
            catch (Exception exception)
            {
                RunOnUiThread(() =>
                {
                    AndHUD.Shared.ShowErrorWithStatus(this, Application.Context.Resources.GetString(Resource.String.errorMp3), MaskType.Black, TimeSpan.FromSeconds(2.5));
                    ImageView stopStartAudioView = FindViewById<ImageView>(Resource.Id.btnStopAudio);

                    if (stopStartAudioView != null)
                    {
                        stopStartAudioView.SetImageResource(Resource.Drawable.playSmallMoreWhiteShadow);
                    }

                    cleanUpMediaPlayer();
                });

            }
        }
        private void startPlaying()
        {

            ImageView stopStartAudioView = FindViewById<ImageView>(Resource.Id.btnStopAudio);
            stopStartAudioView.SetImageResource(Resource.Drawable.stop_64);

            // The new player goes into the static field before Prepare, so if a later step throws,
            // the field is non-null and playAudio's handler can release it.
            mediaPlayer = new MediaPlayer();


            Utils.SetMediaPlayerDataSource(ViewTaskParcel.note, mediaPlayer);

            // On natural completion the icon reverts and the player is released, so the next tap
            // starts a fresh player.
            mediaPlayer.Completion += delegate (object d, EventArgs e)
             {
                 stopStartAudioView.SetImageResource(Resource.Drawable.playSmallMoreWhiteShadow);
                 cleanUpMediaPlayer();
             };

            // Prepare is synchronous, so it blocks the calling thread until the data source is
            // ready.
            mediaPlayer.Prepare();
            mediaPlayer.Start();
        }

        /// <summary>
        /// Does nothing once mediaPlayer is null, so repeat calls from several exit paths cost
        /// nothing. Clearing the field is what resets the toggle to "play next".
        /// </summary>
        private void cleanUpMediaPlayer()
        {
            if (mediaPlayer != null)
            {
                mediaPlayer.Stop();
                mediaPlayer.Release();
                mediaPlayer = null;
            }
        }
        protected override void OnPause()
        {
            base.OnPause();

            cleanUpMediaPlayer();
            // The null-conditional call skips the icon reset if the view is not found; otherwise
            // the button shows play after the pause has stopped audio.
            FindViewById<ImageView>(Resource.Id.btnStopAudio)?.SetImageResource(Resource.Drawable.playSmallMoreWhiteShadow);

        }

       
        protected override void OnStop()
        {
            base.OnStop();
            cleanUpMediaPlayer();
        }

    }
}
