/*
 * Shows one footnote held in the static ViewTaskParcel (text, image or video) in its own portrait
 * screen, and adds accept and reject buttons when ViewTaskParcel carries a pending adapter.
 * OnCreate picks the layout from footNoteFileType. An image is decoded only after its ImageView
 * has been laid out, and is downloaded first under a cancellable progress HUD if the file is not
 * on disk. Closing goes through finishViewTaskActivity, which hands the saved context, view,
 * layout and adapter fields back to viewTaskFactory, recycles the decoded bitmap and finishes.
 * ViewTaskParcel must be filled before this activity starts, because OnCreate reads its note at
 * once.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using AndroidHUD;
using FFNHRLayer;
using DorraVio;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;

namespace DorlaFen.Droid {
    [Activity(Label = "ViewImageTaskActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Theme = "@style/rejectTask")]
    public class ViewImageTaskActivity : Activity {

        /// <summary>
        /// Kept in a field so layoutChangeEventHandler can detach the same delegate after the first
        /// decode. It is then set to null, so the decode happens once per activity.
        /// </summary>
        private EventHandler<View.LayoutChangeEventArgs> imageLayoutChangeHandler;
        private VideoView mVideoView;
        /// <summary>
        /// Holds the last result of decodeSampledBitmapFromResource, so finishViewTaskActivity can
        /// recycle it when the screen closes.
        /// </summary>
        private Bitmap bitmap;
        /// <summary>
        /// The caption limit passed to Utils.truncateText for both image and video captions.
        /// </summary>
        int captionLength = 135;
        /// <summary>
        /// This and the next three fields copy ViewTaskParcel's context, adapter, view and layout.
        /// finishViewTaskActivity passes them back to viewTaskFactory. Only the accept handler and
        /// viewSelected fill them, so on other exits they are passed as null.
        /// </summary>
        private Activity savedViewTaskContext;
        private PendingFootnoteAdapter savedPendingFootnoteAdapter;
        private View savedView;
        private LinearLayout savedLinearLayout;
        /// <summary>
        /// A new source is created for each downloadTask call. ReportProgress and cancelDownload
        /// read whichever source is current.
        /// </summary>
        private CancellationTokenSource cancelationTokenSource;
        /// <summary>
        /// The percentage passed to the HUD. It starts at -1, downloadTask resets it to 0, and
        /// ReportProgress updates it.
        /// </summary>
        int progressUpdate = -1;

        protected override void OnCreate(Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_image_task);

            // This code is here to make an accepted footnote look like its home page image.
            // We do not want any action buttons
            if (ViewTaskParcel.pendingFootnoteAdapter == null) {
                FindViewById<ImageView>(Resource.Id.actionHolderImageView).Visibility = Android.Views.ViewStates.Gone;
                FindViewById<ImageView>(Resource.Id.rejectButtonHolderImageView).Visibility = Android.Views.ViewStates.Gone;
                FindViewById<TextView>(Resource.Id.actionTextView).Visibility = Android.Views.ViewStates.Gone;
                FindViewById<TextView>(Resource.Id.rejectTextView).Visibility = Android.Views.ViewStates.Gone;
                // With the action buttons hidden, the view-task label is centred and stretched to
                // fill the whole row.
                FindViewById<TextView>(Resource.Id.viewTaskTextView).Gravity = GravityFlags.Center;
                FindViewById<TextView>(Resource.Id.viewTaskTextView).LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);
            }

            // A text footnote is read from its local file on the UI thread. It takes the image
            // view's place, and the image view is collapsed.
            if (ViewTaskParcel.note.footNoteFileType == (int)NoteFileTypes.text) {
                TextView textView = this.FindViewById<TextView>(Resource.Id.textViewWidget);
                Utils.setTextSize(textView);
                textView.Text = Utils.readTextFile(Utils.GetFileDataSource(ViewTaskParcel.note));
                textView.Visibility = Android.Views.ViewStates.Visible;
                textView.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent, .2f);
                FindViewById<ImageView>(Resource.Id.noteImageView).Visibility = Android.Views.ViewStates.Gone;
            }

            if (ViewTaskParcel.note.footNoteFileType == (int)NoteFileTypes.image) {
                ImageView mImageView = FindViewById<ImageView>(Resource.Id.noteImageView);
                // The lambda captures mImageView. Decoding waits for a layout pass because the
                // view's Width and Height become the target size for sampling.
                imageLayoutChangeHandler = (sender, e) => { layoutChangeEventHandler(mImageView); };
                mImageView.LayoutChange += imageLayoutChangeHandler;
                if (!string.IsNullOrWhiteSpace(ViewTaskParcel.note.caption)) {
                    TextView mTextView = FindViewById<TextView>(Resource.Id.captionTextView);
                    Utils.setTextSize(mTextView);
                    mTextView.SetText(Html.FromHtml(Utils.truncateText(ViewTaskParcel.note.caption, captionLength)), TextView.BufferType.Spannable);
                    mTextView.Visibility = Android.Views.ViewStates.Visible;
                    // The image's layout weight is lowered so the caption below gets room.
                    LinearLayout.LayoutParams lp = (LinearLayout.LayoutParams)mImageView.LayoutParameters;
                    lp.Weight = .29f;
                    mImageView.LayoutParameters = lp;
                    // Tapping the caption opens the full ViewTaskActivity through viewSelected.
                    mTextView.Click += (sender, e) => {
                            this.RunOnUiThread(() => {
                                viewSelected();
                            });
                        };
                }
            }

            // For a video footnote the image view is collapsed, the player controls are shown, and
            // playback starts immediately. When a clip finishes, the button shows the play icon
            // again.
            if (ViewTaskParcel.note.footNoteFileType == (int)NoteFileTypes.video) {
                FindViewById<ImageView>(Resource.Id.noteImageView).Visibility = Android.Views.ViewStates.Gone;
                FindViewById<LinearLayout>(Resource.Id.videoButtonHolderLayout).Visibility = Android.Views.ViewStates.Visible;
                mVideoView = FindViewById<VideoView>(Resource.Id.videoView);
                mVideoView.Visibility = Android.Views.ViewStates.Visible;
                FindViewById<ImageView>(Resource.Id.mediaPlayEmbeddedButton).Click += (sender, e) => { startStopVideo(); };
                mVideoView.Completion += (d, e) => {
                        FindViewById<ImageView>(Resource.Id.mediaPlayEmbeddedButton).SetImageResource(Resource.Drawable.playbutton);
                    };
                // mVideoView must be assigned before this call, because startStopVideo reads its
                // IsPlaying state.
                startStopVideo();

                if (!string.IsNullOrWhiteSpace(ViewTaskParcel.note.caption)) {
                    TextView mTextView = FindViewById<TextView>(Resource.Id.captionTextView);
                    Utils.setTextSize(mTextView);
                    mTextView.SetText(Html.FromHtml(Utils.truncateText(ViewTaskParcel.note.caption, captionLength)), TextView.BufferType.Spannable);
                    mTextView.Visibility = Android.Views.ViewStates.Visible;
                    LinearLayout.LayoutParams lp = (LinearLayout.LayoutParams)mVideoView.LayoutParameters;
                    // The video gets a larger weight than an image (.42 against .29) when a
                    // caption shares the space.
                    lp.Weight = .42f;
                    mVideoView.LayoutParameters = lp;
                    mTextView.Click += (sender, e) => {
                        this.RunOnUiThread(() => {
                            viewSelected();
                        });
                    };
                }
            }

            if (ViewTaskParcel.pendingFootnoteAdapter != null) {
                View actionHolderImageView = FindViewById<ImageView>(Resource.Id.actionHolderImageView);
                actionHolderImageView.Visibility = Android.Views.ViewStates.Visible;
                actionHolderImageView.Click += (d, e) => {
                    // These values are copied before finishViewTaskActivity runs, so
                    // viewTaskFactory gets the caller's context, view, layout and adapter back.
                    savedViewTaskContext = ViewTaskParcel.context;
                    savedPendingFootnoteAdapter = ViewTaskParcel.pendingFootnoteAdapter;
                    savedView = ViewTaskParcel.view;
                    savedLinearLayout = ViewTaskParcel.linearLayout;
                    // The HUD is shown on the main activity's UI thread, because this activity
                    // finishes a few lines later.
                    MyPagerAdapterDRADERIO.mainActivity.RunOnUiThread(() =>
                    {
                        AndHUD.Shared.Show(savedViewTaskContext, Application.Context.Resources.GetString(Resource.String.acceptRequest), -1, MaskType.Black);
                    });
                    // The accept request runs on a thread-pool thread and is not awaited. The
                    // local status change, finish and row animation go ahead without waiting for
                    // the server, and exceptions from the request are caught and dropped.
                    Task.Run(() => {
                        try {
                            API.acceptNoteConversationKey(ViewTaskParcel.note.conversationKey);
                        } catch (Exception) {
                        }
                    });
                    ViewTaskParcel.note.statusType = StatusTypes.Accepted;
                    finishViewTaskActivity();
                    // This animates the list row for the accepted state over 650, using the layout
                    // and adapter still held by ViewTaskParcel.
                    PendingFootnoteAdapter.transitionTaskHeight(ViewTaskParcel.linearLayout, ViewTaskParcel.pendingFootnoteAdapter, 650, StatusTypes.Accepted);
                };

                View rejectButtonHolderImageView = FindViewById<ImageView>(Resource.Id.rejectButtonHolderImageView);
                rejectButtonHolderImageView.Visibility = Android.Views.ViewStates.Visible;
                rejectButtonHolderImageView.Click += (d, e) => {
                    // Users cannot reject a footnote whose userPrimaryKey matches their own. They
                    // get a message dialog, and the screen stays open.
                    if (ViewTaskParcel.note.userPrimaryKey == Utils.currentUser.userPrimaryKey) {
                        Utils.generalMessageDialog(this, Resources.GetString(Resource.String.rejectionNotAllowed), "TaskMessenger");
                    } else {
                        // RejectTaskParcel is primed first. RejectTaskActivity is then started
                        // from ViewTaskParcel.context with the rejectTask request code, so the
                        // result goes to that activity and not to this one, which closes.
                        RejectTaskParcel.rejectTaskFactory(ViewTaskParcel.linearLayout, ViewTaskParcel.pendingFootnoteAdapter, ViewTaskParcel.note, ActivityEventIDs.rejectTask, null);
                        Intent intent = new Intent(this, typeof(RejectTaskActivity));
                        ViewTaskParcel.context.StartActivityForResult(intent, (int)ActivityEventIDs.rejectTask);
                        ViewTaskParcel.context.OverridePendingTransition(Android.Resource.Animation.FadeIn, Android.Resource.Animation.FadeOut);
                        finishViewTaskActivity();
                    }
                };
            }

            // Tapping the label only closes the screen.
            FindViewById<TextView>(Resource.Id.viewTaskTextView).Click += (d, e) => {
                finishViewTaskActivity();
            };
            // The conversation screen is opened first, and then this one closes.
            FindViewById<TextView>(Resource.Id.messengerTextView).Click += (d, e) => {
                chatSelected();
                finishViewTaskActivity();
            };

            Anlaytics.screenTracker("View Image Task Screen");
        }

        void invalidVideo()
        {
            // Shown when starting playback throws. The Close button has an empty handler, so the
            // dialog is simply dismissed.
            Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this, Resource.Style.MyDialogTheme);
            builder.SetTitle("Invalid Video Format");
            builder.SetMessage("This video cannot be played. The format is not compatable with this device.");
            builder.SetNegativeButton("Close", (object senderAlert, Android.Content.DialogClickEventArgs args) => {
            });
            builder.Show();
        }

        public void chatSelected() {
            Intent intent = new Intent(this, typeof(TaskConversationActivity));
            // TaskConversationActivity receives the note's conversationKey under the
            // "ConversationKey" extra.
            intent.PutExtra("ConversationKey", ViewTaskParcel.note.conversationKey);
            this.StartActivity(intent);
            OverridePendingTransition(Android.Resource.Animation.FadeIn, Android.Resource.Animation.FadeOut);
        }

        /// <summary>
        /// Re-primes ViewTaskParcel with this activity as context and with no view or adapter, then
        /// opens ViewTaskActivity over this screen. The previous parcel values are first saved for
        /// finishViewTaskActivity.
        /// </summary>
        private void viewSelected() {
            savedViewTaskContext = ViewTaskParcel.context;
            savedPendingFootnoteAdapter = ViewTaskParcel.pendingFootnoteAdapter;
            savedView = ViewTaskParcel.view;
            savedLinearLayout = ViewTaskParcel.linearLayout;
            ViewTaskParcel.viewTaskFactory(ViewTaskParcel.note, ViewTaskParcel.linearLayout, null, this, null);
            this.StartActivity(new Intent(this, typeof(ViewTaskActivity)));
            OverridePendingTransition(Android.Resource.Animation.FadeIn, Android.Resource.Animation.FadeOut);
        }

        private void startStopVideo() {
            ImageButton playButton = FindViewById<ImageButton>(Resource.Id.mediaPlayEmbeddedButton);
            // Stopping uses StopPlayback, so the data source is set again on the next start and
            // the video plays from the beginning.
            if (mVideoView.IsPlaying) {
                playButton.SetImageResource(Resource.Drawable.playbutton);
                mVideoView.StopPlayback();
            } else {
                // The pause icon is set before the attempt. If setting the source or starting
                // throws, the icon goes back to play and the invalid-format dialog appears.
                try {
                    playButton.SetImageResource(Resource.Drawable.ic_pause_circle_filled_black_24dp);
                    Utils.SetVideoPlayerDataSource(ViewTaskParcel.note, mVideoView);
                    mVideoView.Start();
                } catch (Exception) {
                    playButton.SetImageResource(Resource.Drawable.playbutton);
                    invalidVideo();
                }
            }
        }

        /// <summary>
        /// This is async void and runs from the layout-change event. If the file is missing, the
        /// note is fetched again by footNotePrimaryKey and its file is downloaded to the path
        /// computed above. The image is then decoded at the view's current size, and the handler is
        /// detached.
        /// </summary>
        private async void layoutChangeEventHandler(ImageView imageView) {
            string fileName = Utils.GetFileDataSource(ViewTaskParcel.note);
            if (!File.Exists(fileName)) {
                Note response = await API.getFootNoteByPK(ViewTaskParcel.note.footNotePrimaryKey);
                await downloadTask(response);
            }
            imageView.SetImageBitmap(decodeSampledBitmapFromResource(fileName, imageView.Width, imageView.Height, WindowManager.DefaultDisplay.Rotation));
            if (imageLayoutChangeHandler != null) {
                imageView.LayoutChange -= imageLayoutChangeHandler;
                imageLayoutChangeHandler = null;
            }
        }

        void ShowHUD() {
            // The HUD shows progressUpdate with a clear mask. Its cancel callback calls
            // cancelDownload, which stops the transfer through the token.
            AndHUD.Shared.Show(this, "Downloading...", progressUpdate, MaskType.Clear,null,null,true,() => cancelDownload());
        }

        void DismissHUD() {
            AndHUD.Shared.Dismiss();
        }

        /// <summary>
        /// Only non-text downloads show the HUD and report progress. The HUD is dismissed in the
        /// finally block on success, failure or cancel. If the download throws, the method returns
        /// null.
        /// </summary>
        async Task<HRResponse> downloadTask(Note ev) {
            Progress<HTTPProgress> progress = null;
            cancelationTokenSource = new CancellationTokenSource();
            progressUpdate = 0;
            HRResponse hrResponse = null;
            try {
                if (ev.footNoteFileType != (int)NoteFileTypes.text) {
                    this.RunOnUiThread(() => {
                        ShowHUD();
                    });
                    progress = new Progress<HTTPProgress>(ReportProgress);
                }
                hrResponse = await API.downloadNoteToFile(ev, progress, cancelationTokenSource.Token);
            }
            catch (Exception e) {
            }
            finally {
                if (ev.footNoteFileType != (int)NoteFileTypes.text) {
                    this.RunOnUiThread(() => {
                        DismissHUD();
                    });
                }
            }
            return hrResponse;
        }

        void ReportProgress(HTTPProgress httpProgress) {
            if (!cancelationTokenSource.IsCancellationRequested) {
                // Converts bytes to a whole percentage. For example, 512 of 2048 bytes gives 0.25
                // * 100 = 25.
                progressUpdate = (int)(((double)httpProgress.TotalBytesProcessed / (double)httpProgress.TotalBytesToProcess) * 100);
                // At 100 the HUD is not shown again, and downloadTask's finally block dismisses
                // it.
                if (progressUpdate != 100) {
                    {
                        this.RunOnUiThread(() => {
                            ShowHUD();
                        });
                    }
                }
            }
        }

        void cancelDownload() {
            // Cancelling the token ends the awaited download in downloadTask, and the HUD is
            // dismissed here without waiting for that to happen.
            cancelationTokenSource.Cancel();
            
            this.RunOnUiThread(() => {
                DismissHUD();
            });
        }

        public override void OnBackPressed() {
            base.OnBackPressed();
            // The helper restores ViewTaskParcel and frees the bitmap, which base.OnBackPressed
            // alone would not do.
            finishViewTaskActivity();
        }

        void finishViewTaskActivity() {
            // ViewTaskParcel is restored with the saved fields, which stay null unless the accept
            // handler or viewSelected copied them.
            ViewTaskParcel.viewTaskFactory(ViewTaskParcel.note, savedLinearLayout, savedView, savedViewTaskContext, savedPendingFootnoteAdapter);
            try {
                if (bitmap != null)
                {
                    bitmap.Recycle();
                    bitmap.Dispose();
                }
            } catch (Exception e) {

            }
            Finish();
        }

        protected override void OnPause() {
            base.OnPause();
        }

        protected override void OnStop() {
            base.OnStop();
        }

        /// <summary>
        /// Returns a power of two by which to divide the image's size. Example: a 4000x3000 image
        /// with a requested 1000x750 gives halves of 2000x1500. The size goes 1→2 (2000≥1000,
        /// 1500≥750) and 2→4 (1000≥1000, 750≥750), then stops at 500&lt;1000, so the image decodes
        /// at 1000x750. An image no larger than the request gets 1.
        /// </summary>
        static int calculateInSampleSize(BitmapFactory.Options options, int reqWidth, int reqHeight, SurfaceOrientation ScreenOrientation) {
            // Raw height and width of image
            int height = options.OutHeight;
            int width = options.OutWidth;
            int inSampleSize = 1;

             if (height > reqHeight || width > reqWidth) {
                 int halfHeight = height / 2;
                 int halfWidth = width / 2;

                 // Calculate the largest inSampleSize value that is a power of 2 and keeps both
                 // height and width larger than the requested height and width.
                 while ((halfHeight / inSampleSize) >= reqHeight
                         && (halfWidth / inSampleSize) >= reqWidth) {
                     inSampleSize *= 2;
                 }
             }

             return inSampleSize;
        }

        /// <summary>
        /// Decodes in two passes. The first pass reads only the dimensions, and the second decodes
        /// with the computed sample size in RGB_565, which uses 2 bytes per pixel. The result goes
        /// into the bitmap field. If decoding throws, the field's earlier value is returned.
        /// </summary>
        Bitmap decodeSampledBitmapFromResource(string imageFilePath, int reqWidth, int reqHeight, SurfaceOrientation ScreenOrientation) {

            // First decode with inJustDecodeBounds=true to check dimensions
            try
            {
                BitmapFactory.Options options = new BitmapFactory.Options();
                options.InJustDecodeBounds = true;
                // With InJustDecodeBounds set, this call allocates no pixels and only fills
                // OutWidth and OutHeight for calculateInSampleSize.
                BitmapFactory.DecodeFile(imageFilePath, options);

                // Calculate inSampleSize
                options.InSampleSize = calculateInSampleSize(options, reqWidth, reqHeight, ScreenOrientation);
                options.InJustDecodeBounds = false;
                options.InPreferredConfig = Bitmap.Config.Rgb565;

                bitmap = BitmapFactory.DecodeFile(imageFilePath, options);
            } catch (Exception e) {

            }
            return bitmap;
        }
    }
}
