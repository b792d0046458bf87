/*
 * Runs the voice footer from its own clicks. A begin tap stops any playback, deletes the earlier
 * file, and starts a recorder on a fresh file with a level timer. A finish tap stops both and
 * offers playback of that file. audioFilePath is the shared state: when it is non-null a recording
 * exists and the play button may show, and the owning screen reads it after calling cleanUp. Play
 * and stop swap their two buttons, and the end or failure of playback brings the play button back.
 */
using System;
using System.IO;
using Android.App;
using Android.Media;
using Android.Text;
using Android.Views;
using Android.Widget;
using FFNHRLayer;

namespace DorlaFen.Droid
{
    /// <summary>
    /// The voice footer of the new-task and reject screens (beginRecord, finishRecord, beginRecordText, playAudio,
    /// stopAudio, visualizerLayout): records one note file with a level trace, plays it back and deletes it.
    /// </summary>
    public class AudioNoteRecorder
    {
        /// <summary>
        /// Recording limit in milliseconds (2.5 minutes), as in the conversation screen.
        /// </summary>
        private static readonly int recordingTimeLimit = 150000;
        private Activity activity;
        private MediaRecorder audioRecorder;
        private MediaPlayer mediaPlayer;
        private VisualizerView visualizerView;
        private System.Timers.Timer visualizerTimer;
        public string audioFilePath;

        /// <summary>
        /// Must run after the activity's content view is set, because every button used here is
        /// looked up and wired in this constructor.
        /// </summary>
        public AudioNoteRecorder(Activity activity)
        {
            this.activity = activity;
            activity.FindViewById<ImageView>(Resource.Id.beginRecord).Click += delegate { beginRecordTask(); };
            activity.FindViewById<ImageView>(Resource.Id.finishRecord).Click += delegate { finishRecordTask(); };
            activity.FindViewById<TextView>(Resource.Id.beginRecordText).Click += delegate
            {
                // The finish icon is hidden while idle and shown while recording, so this text
                // starts a recording when idle and finishes it while one runs.
                if (activity.FindViewById<ImageView>(Resource.Id.finishRecord).Visibility == ViewStates.Gone)
                    beginRecordTask();
                else
                    finishRecordTask();
            };
            setRecordText(Resource.String.begin_record_audio_message);
            activity.FindViewById<ImageView>(Resource.Id.playAudio).Click += delegate { playAudio(); };
            activity.FindViewById<ImageView>(Resource.Id.stopAudio).Click += delegate { cleanUpMediaPlayer(); };
            // VisualizerView has only a (Context) constructor, so it is added here rather than in the layout.
            visualizerView = new VisualizerView(activity);
            activity.FindViewById<LinearLayout>(Resource.Id.visualizerLayout).AddView(visualizerView);
        }

        private void setRecordText(int stringId)
        {
            activity.FindViewById<TextView>(Resource.Id.beginRecordText).SetText(Html.FromHtml(activity.Resources.GetString(stringId)), TextView.BufferType.Spannable);
        }

        private void beginRecordTask()
        {
            activity.FindViewById<ImageView>(Resource.Id.beginRecord).Visibility = ViewStates.Gone;
            activity.FindViewById<ImageView>(Resource.Id.finishRecord).Visibility = ViewStates.Visible;
            setRecordText(Resource.String.stop_record_audio_message);
            activity.FindViewById<ImageView>(Resource.Id.playAudio).Visibility = ViewStates.Gone;
            activity.FindViewById<ImageView>(Resource.Id.stopAudio).Visibility = ViewStates.Gone;
            try
            {
                // Any playback is stopped and the previous recording is deleted before a new path
                // is made, so only one note file exists at a time.
                cleanUpMediaPlayer();
                deleteAudioFile();
                audioFilePath = Utils.generateRandomNoteFilename(FootNoteFileType.Audio);
                audioRecorder = Utils.setupAudioRecorder(audioFilePath, recordingTimeLimit);
                audioRecorder.Start();
                startVisualizer();
            }
            catch (Exception)
            {
            }
        }

        private void finishRecordTask()
        {
            cleanUpRecorder();
            activity.FindViewById<ImageView>(Resource.Id.beginRecord).Visibility = ViewStates.Visible;
            activity.FindViewById<ImageView>(Resource.Id.finishRecord).Visibility = ViewStates.Gone;
            setRecordText(Resource.String.begin_record_audio_message);
            activity.FindViewById<ImageView>(Resource.Id.playAudio).Visibility = audioFilePath != null ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// Draws the recording level: every 100 ms the recorder's loudest sample (0..32767) enters at the right
        /// of a 64-point trace scaled to 0..255. cleanUpRecorder stops the timer before releasing the recorder.
        /// </summary>
        private void startVisualizer()
        {
            // The recorder is captured here so each tick keeps reading the one it was started for,
            // even after the field is cleared.
            MediaRecorder recorder = audioRecorder;
            byte[] levels = new byte[64];
            visualizerTimer = new System.Timers.Timer(100);
            visualizerTimer.Elapsed += delegate
            {
                // Shifts the trace one slot left and drops the oldest level. If the read below
                // fails, the last slot keeps its old value, so the previous level repeats.
                Array.Copy(levels, 1, levels, 0, levels.Length - 1);
                try
                {
                    // Example: an amplitude of 16384 gives 16384 * 255 / 32767 = 127 in integer
                    // arithmetic.
                    levels[levels.Length - 1] = (byte)(recorder.MaxAmplitude * 255 / 32767);
                }
                catch (Exception)
                {
                }
                // The timer fires on a pool thread, so the UI thread is given a copy that the next
                // tick cannot change while it is being drawn.
                byte[] trace = (byte[])levels.Clone();
                activity.RunOnUiThread(() => visualizerView.updateVisualizer(trace));
            };
            visualizerTimer.Start();
        }

        /// <summary>
        /// Stops recording and playback; the recording is kept.
        /// </summary>
        public void cleanUp()
        {
            // The owning screen calls this before reading audioFilePath, so the recording is
            // complete by then.
            cleanUpRecorder();
            cleanUpMediaPlayer();
        }

        private void cleanUpRecorder()
        {
            visualizerTimer?.Stop();
            visualizerTimer = null;
            try
            {
                if (audioRecorder != null)
                {
                    audioRecorder.Stop();
                    audioRecorder.Release();
                }
            }
            catch (Exception)
            {
            }
            audioRecorder = null;
        }

        private void playAudio()
        {
            try
            {
                // While a player exists, a second tap on play does nothing.
                if (audioFilePath != null && mediaPlayer == null)
                {
                    activity.FindViewById<ImageView>(Resource.Id.stopAudio).Visibility = ViewStates.Visible;
                    activity.FindViewById<ImageView>(Resource.Id.playAudio).Visibility = ViewStates.Gone;
                    mediaPlayer = new MediaPlayer();
                    mediaPlayer.SetDataSource(audioFilePath);
                    // When playback ends the player is released and the play button shows again.
                    mediaPlayer.Completion += delegate { cleanUpMediaPlayer(); };
                    mediaPlayer.Prepare();
                    mediaPlayer.Start();
                }
            }
            catch (Exception)
            {
                // Any failure to open, prepare or start releases the player and restores the
                // buttons.
                cleanUpMediaPlayer();
            }
        }

        private void cleanUpMediaPlayer()
        {
            if (mediaPlayer != null)
            {
                mediaPlayer.Stop();
                mediaPlayer.Release();
                mediaPlayer = null;
            }
            // The buttons are reset even when no player existed; play shows only while a recording
            // path is set.
            activity.FindViewById<ImageView>(Resource.Id.stopAudio).Visibility = ViewStates.Gone;
            activity.FindViewById<ImageView>(Resource.Id.playAudio).Visibility = audioFilePath != null ? ViewStates.Visible : ViewStates.Gone;
        }

        public void deleteAudioFile()
        {
            try
            {
                if (audioFilePath != null) File.Delete(audioFilePath);
            }
            catch (Exception)
            {
            }
            // Cleared even when the delete failed, so afterwards the recording is treated as gone.
            audioFilePath = null;
        }
    }
}
