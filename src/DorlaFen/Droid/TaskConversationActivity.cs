/*
 * Shows one conversation's notes in a list and lets the user reply with text, a photo or video
 * from the camera or gallery, or a recorded audio clip. The static currentlyViewingConversationKey
 * tracks which conversation is open, and OnCreate finishes at once when launched fresh for that
 * same conversation. Every reply is built as a Note, appended through DataManager, shown by
 * notifying the adapter and then sent with API.postReply. The pending attachment lives in
 * imageFilePath and the recording in audioFilePath. Playback, recording and a shared wake lock
 * hang off the mediaPlayer and audioRecorder fields, and recorder start and stop are serialized by
 * a static lock. Received audio, picture and video files are downloaded on demand behind a
 * cancellable progress HUD before they are played or opened in a viewer.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Android.App;
using FFNHRLayer;
using Android.Content;
using Android.Content.PM;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Runtime;
using Android.Graphics;
using Android.Graphics.Drawables;
using AndroidHUD;
using System.IO;
using Android.Media;
using Android.Provider;
using Android.Text;
using Android.Text.Method;
using Android.Support.Design.Widget;
using Android.Net;
using Android.OS.Storage;
using Android.Support.V4.App;
using Plugin.Permissions;

namespace DorlaFen.Droid {
	[Activity (Label = "TaskConversationActivity", Theme = "@style/taskConversation", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]			
	public class TaskConversationActivity : Activity {
		/// <summary>
		/// audioFilePath is the latest local recording, or null when there is none. imageFilePath
		/// is the pending photo or video attachment in the note folder. imageFilePath is saved in
		/// the instance state so that a camera result can still reach its file after the activity
		/// is recreated.
		/// </summary>
		String audioFilePath = null, imageFilePath = null;
		/// <summary>
		/// Non-null only while something is playing, and isMediaPlayerActive relies on that. Both
		/// the footer preview and list-row playback use this single field.
		/// </summary>
		MediaPlayer mediaPlayer = null;
		MediaRecorder audioRecorder = null;
		/// <summary>
		/// Back-press budget read by OnKeyUp. Each Back decrements it, and the screen closes when
		/// it reaches 0. Starting at 1, one Back closes the screen. After showTaskConversationText
		/// sets it to 2, the first Back only returns true and the second one closes.
		/// </summary>
		private int footerShowing = 1;

		/// <summary>
		/// Passed to Utils.setupAudioRecorder as the recording limit for every new recorder.
		/// </summary>
		private static readonly int recordingTimeLimit = 150000;
		internal static float textSize = Utils.pxFromDP (14);
		/// <summary>
		/// Static so it is shared across instances. It is set in OnCreate, OnRestart and
		/// resetStatus, and reset to empty by performCleanup and OnBackPressed. OnCreate compares
		/// against it to detect a duplicate launch.
		/// </summary>
		private static String currentlyViewingConversationKey = String.Empty;
		/// <summary>
		/// Shared by cleanUpRecorder and beginRejectTaskAudioRecording, so that starting and
		/// stopping the recorder never interleave.
		/// </summary>
		static readonly object audioStartStopLock = new object ();
		private string conversationKey;
		/// <summary>
		/// Percentage shown in the download HUD. It is -1 until the first download and is reset to
		/// 0 at the start of each one.
		/// </summary>
		private int progressUpdate = -1;
		private TaskConversationAdapter taskConversationAdapter;
		private ListView taskConversationListView;
		private PowerManager.WakeLock wakeLock = null;
		private ImageButton icCamera;
		private ImageView addNoteWhite;
		private ImageView addNoteGreen;
		/// <summary>
		/// Replaced for every downloadTask call. cancelDownload and ReportProgress always act on
		/// the most recent one.
		/// </summary>
		private CancellationTokenSource cancelationTokenSource;

		/// <summary>
		/// Forwards the result to the Plugin.Permissions implementation so that the
		/// grantPermissions awaits in launchPictureMenu can complete.
		/// </summary>
		public override void OnRequestPermissionsResult (int requestCode, string [] permissions, [GeneratedEnum] Android.Content.PM.Permission [] grantResults) {
			PermissionsImplementation.Current.OnRequestPermissionsResult (requestCode, permissions, grantResults);
			base.OnRequestPermissionsResult (requestCode, permissions, grantResults);
		}

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			Xamarin.Essentials.Platform.Init(this, savedInstanceState);

			// On recreation, the key and the pending image path come from the saved bundle. On a
			// first launch, only the key is read, from the intent extra.
			if (savedInstanceState != null) {
				conversationKey = savedInstanceState.GetString ("ConversationKey");
				imageFilePath = savedInstanceState.GetString ("ImageFilePath");
			} else {
				conversationKey = Intent.GetStringExtra ("ConversationKey") ?? null;
			}

			// With no key, none of the layout or handlers are set up, and only the analytics call
			// at the end runs.
			if (conversationKey != null) {
				// A fresh launch for the conversation already on screen only clears its
				// notification and finishes, so no second copy opens. A restored instance is
				// rebuilt even when the key matches.
				if (savedInstanceState == null && getCurrentlyViewingConversationKey () == conversationKey) {
					Notifications.clearNotification (conversationKey.GetHashCode ());
					Finish ();
				} else {
					// Registers this instance in TaskConversationParcel and loads the
					// conversation's notes there, before the adapter that displays them is
					// created.
					currentlyViewingConversationKey = conversationKey;
					TaskConversationParcel.taskConversationActivity = this;
					Intent.RemoveExtra ("ConversationKey");
					var noteList = API.getNoteDetailsForConversation (conversationKey);
					TaskConversationParcel.TaskConversationFactory (noteList);

					// The post methods read Utils.currentUser.userName, so the user is loaded from
					// the local database if it is not set yet.
					if (Utils.currentUser == null) {
						Utils.currentUser = FFNDB.getUser ();
					}

					// The notification id is the key's GetHashCode, the same id cleared on the
					// duplicate-launch path.
					clearNotificationsForThisConversation (conversationKey);
					SetContentView (Resource.Layout.TaskConversationLayout);
					taskConversationListView = (ListView)FindViewById (Resource.Id.taskConversationListView);
					// Any change in scroll state stops row playback and resets the audio icons of
					// the visible rows through resetAudioMediaPlayer.
					taskConversationListView.ScrollStateChanged += ScrollStateChanged;
					addNoteGreen = FindViewById<ImageView> (Resource.Id.addNoteGreen);
					addNoteWhite = FindViewById<ImageView> (Resource.Id.addNoteWhite);
					taskConversationAdapter = new TaskConversationAdapter (this, taskConversationListView);
					taskConversationListView.Adapter = taskConversationAdapter;
					FloatingActionButton fab = FindViewById<FloatingActionButton> (Resource.Id.fab);

					// Each handler in this block that is guarded by HasOnClickListeners is
					// attached only when the view has no click listener yet.
					if (!fab.HasOnClickListeners)
						fab.Click += delegate (object o, EventArgs e) {
							showTaskConversationText ();
						};

					FindViewById<ImageView> (Resource.Id.icCamera).Click += delegate (object o, EventArgs e) {
						launchPictureMenu ();
					};

					FindViewById<ImageView> (Resource.Id.icMicrophone).Click += delegate (object o, EventArgs e) {
						showTaskConversationAudio ();
					};

					FindViewById<ImageView> (Resource.Id.deleteAttachment).Click += delegate (object o, EventArgs e) {
						deleteAttachment ();
					};

					FindViewById<ImageView> (Resource.Id.beginRecord).Click += delegate (object o, EventArgs e) {
						beginRecordTask ();
					};

					FindViewById<ImageView> (Resource.Id.finishRecord).Click += delegate (object o, EventArgs e) {
						finishRecordTask ();
					};

					// Play and stop swap visibility before playback starts. If playAudio fails,
					// its catch swaps them back.
					FindViewById<ImageView> (Resource.Id.playAudio).Click += delegate (object o, EventArgs e) {
						FindViewById<ImageView> (Resource.Id.stopAudio).Visibility = ViewStates.Visible;
						FindViewById<ImageView> (Resource.Id.playAudio).Visibility = ViewStates.Gone;
						playAudio ();
					};

					FindViewById<ImageView> (Resource.Id.stopAudio).Click += delegate (object o, EventArgs e) {
						FindViewById<ImageView> (Resource.Id.stopAudio).Visibility = ViewStates.Gone;
						FindViewById<ImageView> (Resource.Id.playAudio).Visibility = ViewStates.Visible;
						cleanUpMediaPlayer ();
					};

					TextView beginRecordText = FindViewById<TextView> (Resource.Id.beginRecordText);
					// The text acts as a toggle. finishRecord being Gone means no recording is
					// running, so a tap starts one. Otherwise the tap stops it.
					beginRecordText.Click += delegate (object o, EventArgs e) {
						if (FindViewById<ImageView> (Resource.Id.finishRecord).Visibility == ViewStates.Gone) {
							beginRecordTask ();
						} else {
							finishRecordTask ();
						}
					};

					var footerText = FindViewById<TextView> (Resource.Id.messageText);
					footerText.Text = Resources.GetString (Resource.String.message_text);
		
					// When an attachment preview is visible, the reply is sent as a video if the
					// pending file ends in .mp4, otherwise as a picture, with the edit text as the
					// caption. When no preview is visible, the edit text is sent alone. Either way
					// the preview is hidden afterwards.
					if (!addNoteGreen.HasOnClickListeners)
						addNoteGreen.Click += delegate (object o, EventArgs e) {
							if (FindViewById<ImageView> (Resource.Id.deleteAttachment).Visibility == ViewStates.Visible) {
								string ext = System.IO.Path.GetExtension (imageFilePath).ToLower ();
								if (!string.IsNullOrWhiteSpace (ext)) {
									if (ext.Equals (".mp4")) {
										postPictureReply ((int)notedetailRequest.CAMERA_VIDEO);
									} else {
										postPictureReply ((int)notedetailRequest.CAMERA_PICTURE);
									}
								}
							} else {
								postTextReply ();
							}
							FindViewById<RelativeLayout> (Resource.Id.editAttachmentLayout).Visibility = 
								FindViewById<ImageView> (Resource.Id.deleteAttachment).Visibility = ViewStates.Gone;
						};
					
					// Sends the recording at audioFilePath as an audio reply.
					var sendAudio = FindViewById<ImageView> (Resource.Id.sendAudioButton);

					if (!sendAudio.HasOnClickListeners)
						sendAudio.Click += delegate (object o, EventArgs e) {
							postAudioReply ();
						};


					EditText taskConversationEditText = (EditText)FindViewById (Resource.Id.taskConversationEditText);
					Utils.setTextSize (taskConversationEditText);
					// Every edit recomputes whether the send button shows white or green.
					taskConversationEditText.TextChanged += delegate(object o, TextChangedEventArgs e) {
						textChangedEvent (taskConversationEditText);
					};

					ImageView backButton = (ImageView)FindViewById (Resource.Id.toolbar).FindViewById (Resource.Id.backButtonImageView);
					backButton.Visibility = Android.Views.ViewStates.Visible;

					if (!backButton.HasOnClickListeners) {
						// performCleanup runs before Finish, so the conversation is marked viewed,
						// media is released and the unsent recording is deleted.
						backButton.Click += delegate (object o, EventArgs e) {
							performCleanup ();
							Finish ();
						};
					}

					// Scrolls to the newest note, the last adapter position.
					taskConversationListView.SetSelection (taskConversationAdapter.Count - 1);
				}
			}
			// Runs on every create, including the duplicate-launch and no-key paths.
			Anlaytics.screenTracker ("Task Coversation Screen");
		}

		/// <summary>
		/// Asks for confirmation first. Yes deletes the pending file, recycles the preview bitmap,
		/// clears CreateAudioTextNoteParcel.imageFilePath, hides the preview and recomputes the
		/// send button color. No does nothing.
		/// </summary>
		private void deleteAttachment () {
			AlertDialog.Builder alert = new AlertDialog.Builder (this, Resource.Style.AlertDialogTheme);
			alert.SetTitle (Resources.GetString (Resource.String.delete_attachment));
			alert.SetMessage (Resources.GetString (Resource.String.delete_attachment_message));
			alert.SetPositiveButton (Resource.String.confirm_yes, delegate(object senderAlert, DialogClickEventArgs args) {
				deleteImageFile ();
				ImageView image = FindViewById<ImageView> (Resource.Id.deleteAttachment);
				Bitmap imageBitmap = ((BitmapDrawable)image?.Drawable)?.Bitmap;
				if (imageBitmap != null) imageBitmap.Recycle ();

				CreateAudioTextNoteParcel.imageFilePath = null;
				FindViewById<RelativeLayout> (Resource.Id.editAttachmentLayout).Visibility = image.Visibility = ViewStates.Gone;
				textChangedEvent (FindViewById<EditText> (Resource.Id.taskConversationEditText));
			});

			alert.SetNegativeButton (Resource.String.confirm_no, delegate(object senderAlert, DialogClickEventArgs args) { 
			});

			// The dialog is widened to the screen width minus 5 dp while keeping its height.
			Dialog dialog = alert.Create ();
			dialog.Show ();

			// This has to go after dialog show
			dialog.Window.SetLayout (Android.App.Application.Context.Resources.DisplayMetrics.WidthPixels - Utils.pxFromDP (5), dialog.Window.Attributes.Height);
		}

		/// <summary>
		/// Delete errors are ignored. The path is cleared in finally even when the delete fails, so
		/// a later send cannot pick up the old file.
		/// </summary>
		private void deleteImageFile () {
			try {
				if (imageFilePath != null) File.Delete (imageFilePath);
			} catch (Exception) {
			} finally {
				imageFilePath = null;
			}
		}


		/// <summary>
		/// Each menu item first requests its permission: camera for capturing, storage for the
		/// gallery. It continues only when the permission is granted. Gallery video is limited to
		/// the video/mp4 type.
		/// </summary>
		private void launchPictureMenu () {
			PopupMenu menu = new PopupMenu (MainActivity.ctw, FindViewById (Resource.Id.icCamera));
			menu.Inflate (Resource.Menu.PictureMenu);
			menu.MenuItemClick += async (sender, e) => {
				switch (e.Item.ItemId) {
				case Resource.Id.cameraPhoto:
					if (await Permissions.grantPermissions (Android.App.Application.Context, Plugin.Permissions.Abstractions.Permission.Camera)) showTaskConversationPicture ();
					break;
				case Resource.Id.galleryPhoto:
					if (await Permissions.grantPermissions (Android.App.Application.Context, Plugin.Permissions.Abstractions.Permission.Storage)) getGallaryImage ("image/*", (int)notedetailRequest.GALLERY_PICTURE);
					break;
				case Resource.Id.cameraVideo:
					if (await Permissions.grantPermissions (Android.App.Application.Context, Plugin.Permissions.Abstractions.Permission.Camera)) showTaskConversationVideo ();
					break;
				case Resource.Id.galleryVideo:
					if (await Permissions.grantPermissions (Android.App.Application.Context, Plugin.Permissions.Abstractions.Permission.Storage)) getGallaryImage ("video/mp4", (int)notedetailRequest.GALLERY_VIDEO);
					break;
				}
			};
			menu.DismissEvent += (sender, e) => {
			};
			menu.Show ();
		}

		/// <summary>
		/// Stores the same two values that OnCreate reads back from a non-null bundle.
		/// </summary>
		protected override void OnSaveInstanceState (Bundle outState)
		{
			outState.PutString ("ConversationKey", conversationKey);
			outState.PutString ("ImageFilePath", imageFilePath);
			base.OnSaveInstanceState (outState);
		}

		public static String getCurrentlyViewingConversationKey () {
			return currentlyViewingConversationKey;
		}

		/// <summary>
		/// Marks the conversation viewed, stops playback and recording, deletes any unsent
		/// recording and clears both keys. The parcel is cleared only while it still points at this
		/// instance, so another registered instance is left alone.
		/// </summary>
		private void performCleanup () {
			FFNDB.setNoteViewStatusToViewed (conversationKey);
			cleanUpMediaPlayer ();
			cleanUpRecorder ();
			deleteAudioFile ();
			currentlyViewingConversationKey = conversationKey = String.Empty;
			if (TaskConversationParcel.taskConversationActivity == this) {
				TaskConversationParcel.taskConversationActivity = null;
				TaskConversationParcel.noteDetailsList = null;
			}
		}

		private void clearNotificationsForThisConversation (string conversationKey) {
			Notifications.clearNotification (conversationKey.GetHashCode ());
		}

		private void ScrollStateChanged(object sender, AbsListView.ScrollStateChangedEventArgs e)
		{
			resetAudioMediaPlayer ();
		}

		/// <summary>
		/// Only acts when a player exists. It stops the player, then walks the visible rows.
		/// GetChildAt takes an index relative to the first visible row: with rows 5 to 8 visible, i
		/// = 5 maps to child 0 and i = 8 maps to child 3. Rows holding FromLoop audio notes get the
		/// idle icon and the tag "sound_icon_live", which startPlaying reads to choose between play
		/// and stop.
		/// </summary>
		internal void resetAudioMediaPlayer () {
			if (mediaPlayer != null) {
				cleanUpMediaPlayer ();
				int firstPosition = taskConversationListView.FirstVisiblePosition;
				int lastPosition = taskConversationListView.LastVisiblePosition;

				for (int i = firstPosition; i <= lastPosition; i++) {
					var note = DataManager.getTaskConversationNoteDetail (i).note;
					var view = taskConversationListView.GetChildAt (i - firstPosition);

					if (note.footNoteType == (int) FootNoteType.FromLoop && note.footNoteFileType == (int) FootNoteFileType.Audio) {
						ImageView audioImageView = view.FindViewById<ImageView> (Resource.Id.image_sound_icon);
						audioImageView.SetImageResource (Resource.Mipmap.sound_icon_live);
						audioImageView.Tag = "sound_icon_live";
					}
				}
			}
		}

		/// <summary>
		/// Plays the local recording only when one exists and no player is already running. Prepare
		/// is synchronous, and the wake lock is taken before Start and released in
		/// cleanUpMediaPlayer. On completion, the buttons are restored and the player freed.
		/// </summary>
		private void playAudio () {
			try {
				if (audioFilePath != null && mediaPlayer == null) {
					mediaPlayer = new MediaPlayer ();
					mediaPlayer.SetDataSource (audioFilePath);
					mediaPlayer.Completion += delegate (object sender, EventArgs e) {
						FindViewById<ImageView> (Resource.Id.stopAudio).Visibility = ViewStates.Gone;
						FindViewById<ImageView> (Resource.Id.playAudio).Visibility = ViewStates.Visible;
						cleanUpMediaPlayer ();
					};
					mediaPlayer.Prepare ();
					wakeLock = Utils.acquireWakeLock (wakeLock);
					mediaPlayer.Start ();
				}
			} catch (Exception) {
				// Any failure restores the play button, shows a 2.5 second error HUD and frees the
				// partly built player.
				RunOnUiThread (() => {
					ImageView img = FindViewById<ImageView> (Resource.Id.stopAudio);
					if(img != null) img.Visibility = ViewStates.Gone;

					img = FindViewById<ImageView> (Resource.Id.playAudio);
					if(img != null) img.Visibility = ViewStates.Visible;

					AndHUD.Shared.ShowErrorWithStatus (this, Application.Context.Resources.GetString (Resource.String.hud_playback_error), MaskType.Black, TimeSpan.FromSeconds (2.5));
					cleanUpMediaPlayer ();
				});
			}
		}

		/// <summary>
		/// Entry point for playing a received audio note from a list row. downloadTaskFile is
		/// awaited, so this catch also sees errors raised after the download.
		/// </summary>
		internal async void playAudio (Note ev, View view) {
			try {
				await downloadTaskFile (ev, view);
			} catch (Exception) {
				// The row's icon returns to idle so the next tap tries playback again.
				this.RunOnUiThread (() => {
					ImageView imgAudio = view.FindViewById<ImageView> (Resource.Id.image_sound_icon);
					if(imgAudio != null) {
						imgAudio.SetImageResource (Resource.Mipmap.sound_icon_live);
						imgAudio.Tag = "sound_icon_live";
					}
					AndHUD.Shared.ShowErrorWithStatus (this, Application.Context.Resources.GetString (Resource.String.hud_playback_error), MaskType.Black, TimeSpan.FromSeconds (2.5));
				});
			}
		}

		/// <summary>
		/// Same download path as audio playback, but a failure reports a download error rather than
		/// a playback error.
		/// </summary>
		internal async void playReplyVideoPicture (Note ev, View view) {
			try {
				await downloadTaskFile (ev, view);
			} catch (Exception) {
				this.RunOnUiThread (() => {
					AndHUD.Shared.ShowErrorWithStatus (this, Application.Context.Resources.GetString (Resource.String.hud_download_error), MaskType.Black, TimeSpan.FromSeconds (2.5));
				});
			}
		}

		private async Task downloadTaskFile (Note ev, View view) {
			bool success = true;
			if (!File.Exists (API.noteFilePath + ev.fileNameFull)) {
				var hrResponse = await downloadTask (ev);
				if (hrResponse == null || hrResponse.processingCode != ProcessingCode.Success || hrResponse.hex != null) {
					// A user cancel, marked by the exceptionType OperationCanceledException, shows
					// nothing. A 403 in the message shows the expired dialog. Every other failure
					// shows a 2 second caution HUD with the hex message, which is null when there
					// is no hex.
					if (hrResponse?.hex == null || !hrResponse.hex.Data ["exceptionType"].ToString ().Equals ("OperationCanceledException")) {
						if (hrResponse?.hex != null && hrResponse.hex.Message.Contains ("(403)")) {
							this.RunOnUiThread (() => 
								Utils.generalMessageDialog (this, "Access to this message has expired.", "TaskMessenger"));
						} else {
							this.RunOnUiThread (() => 
								AndHUD.Shared.ShowImage (this, Resource.Mipmap.button_caution, hrResponse?.hex?.Message, MaskType.Black, TimeSpan.FromSeconds (2)));
						}
					}
					success = false;
				}
			}
				
			if (success && ev.footNoteFileType == (int)FootNoteFileType.Audio) {
				this.RunOnUiThread (() => 
					startPlaying (ev, view));
			}

			if (success && ev.footNoteFileType == (int)FootNoteFileType.Picture || success && ev.footNoteFileType == (int)FootNoteFileType.Video) {
				showReplyVideoPicture (ev, view);
			}
		}

		/// <summary>
		/// Hands the note and the row's picture layout to ViewTaskParcel before starting
		/// ViewImageTaskActivity, so the viewer finds them there.
		/// </summary>
		private void showReplyVideoPicture (Note ev, View view) {
			ViewTaskParcel.viewTaskFactory (ev, view.FindViewById<LinearLayout> (Resource.Id.taskPictureLayout), view, this);
			StartActivity (new Intent (this, typeof (ViewImageTaskActivity)));
			OverridePendingTransition (Android.Resource.Animation.FadeIn, Android.Resource.Animation.FadeOut);
		}

		/// <summary>
		/// The row icon's Tag holds the toggle state. "sound_icon_live" means idle: any other
		/// playback is stopped, and then, if the note has a file and no player exists, the icon
		/// switches to "sound_icon_live_b" and playback starts. Any other tag means this row is
		/// playing, so the tap stops it and resets the icon.
		/// </summary>
		private void startPlaying (Note ev, View view) {
			ImageView imgAudio = view.FindViewById<ImageView> (Resource.Id.image_sound_icon);

			if (imgAudio.Tag.Equals ("sound_icon_live")) {
				resetAudioMediaPlayer ();

				if (ev.footNoteFile != null && mediaPlayer == null) {
					imgAudio = view.FindViewById<ImageView> (Resource.Id.image_sound_icon);
					imgAudio.SetImageResource (Resource.Mipmap.sound_icon_live_b);
					imgAudio.Tag = "sound_icon_live_b";

					mediaPlayer = new MediaPlayer ();
					Utils.SetMediaPlayerDataSource (ev, mediaPlayer);
					// On completion, the same row view captured here returns to the idle icon and
					// the player is released.
					mediaPlayer.Completion += delegate (object sender, EventArgs e) {
						imgAudio = view.FindViewById<ImageView> (Resource.Id.image_sound_icon);
						imgAudio.SetImageResource (Resource.Mipmap.sound_icon_live);
						imgAudio.Tag = "sound_icon_live";
						cleanUpMediaPlayer ();
					};
					mediaPlayer.Prepare ();
					wakeLock = Utils.acquireWakeLock (wakeLock);
					mediaPlayer.Start ();
				}
			} else {
				imgAudio = view.FindViewById<ImageView> (Resource.Id.image_sound_icon);
				imgAudio.SetImageResource (Resource.Mipmap.sound_icon_live);
				imgAudio.Tag = "sound_icon_live";
				cleanUpMediaPlayer ();
			}
		}

		/// <summary>
		/// Called again for each progress report to update the percentage. The HUD's cancel action
		/// cancels the download.
		/// </summary>
		private void ShowHUD () {
			AndHUD.Shared.Show (this, "Downloading...", progressUpdate, MaskType.Clear,
				cancelCallback: () => cancelDownload ());
		}

		private void DismissHUD () {
			AndHUD.Shared.Dismiss ();
		}

		/// <summary>
		/// A new token source is made per call. The HUD and progress reporting apply only to
		/// non-text notes, so text downloads run with a null progress. Exceptions are swallowed and
		/// leave hrResponse null, which downloadTaskFile treats as a failure. The HUD is dismissed
		/// in finally on both paths.
		/// </summary>
		private async Task<HRResponse> downloadTask (Note ev) {
			Progress<DorraVio.HTTPProgress> progress = null;

			cancelationTokenSource = new CancellationTokenSource ();
			progressUpdate = 0;
			HRResponse hrResponse = null;
			try {
				if (ev.footNoteFileType != (int)FootNoteFileType.Text) {
					this.RunOnUiThread (() => ShowHUD ());
					progress = new Progress<DorraVio.HTTPProgress> (ReportProgress);
				}
				hrResponse = await API.downloadNoteToFile (ev, progress, cancelationTokenSource.Token);
			} catch (Exception) {
			} finally {
				if (ev.footNoteFileType != (int)FootNoteFileType.Text) {
					this.RunOnUiThread (() => DismissHUD ());
				}
			}
			return hrResponse;
		}

		/// <summary>
		/// The percentage is truncated, so 512 of 2048 bytes gives 25. Each report below 100
		/// redraws the HUD, and at 100 it is left for downloadTask's finally to dismiss. Reports
		/// after a cancel are ignored, so the HUD is not reopened.
		/// </summary>
		private void ReportProgress (DorraVio.HTTPProgress httpProgress) {
			if (!cancelationTokenSource.IsCancellationRequested) {
				progressUpdate = (int)((double)httpProgress.TotalBytesProcessed / (double)httpProgress.TotalBytesToProcess * 100);
				if (progressUpdate != 100) {
					this.RunOnUiThread (() => ShowHUD ());
				}
			}
		}

		/// <summary>
		/// Cancels the token passed to API.downloadNoteToFile and dismisses the HUD right away,
		/// without waiting for the download to stop.
		/// </summary>
		private void cancelDownload () {
			cancelationTokenSource.Cancel ();
			this.RunOnUiThread (() => DismissHUD ());
		}

		/// <summary>
		/// Marks the conversation viewed and clears both keys after the base handling.
		/// </summary>
		public override void OnBackPressed ()
		{
			base.OnBackPressed ();
			FFNDB.setNoteViewStatusToViewed (conversationKey);
			currentlyViewingConversationKey = conversationKey = String.Empty;
		}

		/// <summary>
		/// Stops playback and the adapter's update timer, and unregisters from the parcel if this
		/// instance is still the one registered. OnRestart and resetStatus restore the
		/// registration. The currently-viewing key is left as it is.
		/// </summary>
		protected override void OnStop ()
		{
			base.OnStop ();
			cleanUpMediaPlayer ();
			taskConversationAdapter?.stopUpdateTimer ();
			if (TaskConversationParcel.taskConversationActivity == this) {
				TaskConversationParcel.taskConversationActivity = null;
				TaskConversationParcel.noteDetailsList = null;
			}
		}

		/// <summary>
		/// A recording still running when the screen is destroyed is stopped and its recorder
		/// and wake lock released.
		/// </summary>
		protected override void OnDestroy ()
		{
			cleanUpRecorder ();
			base.OnDestroy ();
		}

		/// <summary>
		/// Restarts the timer, re-registers this instance, makes its key current and reloads the
		/// latest notes. Load errors are ignored.
		/// </summary>
		protected override void OnRestart ()
		{
			base.OnRestart ();
			taskConversationAdapter?.startUpdateTimer ();
			try {
				currentlyViewingConversationKey = conversationKey;
				TaskConversationParcel.taskConversationActivity = this;
				DataManager.loadLatestConversationList (conversationKey);
			} catch (Exception) {
			}
		}

		/// <summary>
		/// The button is white only when the text is blank and no attachment preview is showing,
		/// and green otherwise. Each branch changes views only when its target is currently Gone,
		/// so repeated calls change nothing.
		/// </summary>
		private void textChangedEvent (EditText taskConversationEditText) 
		{
			// Determine which color to show on the send
			if ((string.IsNullOrEmpty (taskConversationEditText.Text) || 
			    string.IsNullOrWhiteSpace(taskConversationEditText.Text)) &&  
				FindViewById<ImageView>(Resource.Id.deleteAttachment).Visibility != ViewStates.Visible) {
				// Show send white
				if (addNoteWhite.Visibility == ViewStates.Gone) {
					FindViewById<ImageView> (Resource.Id.addNoteGreen).Visibility = ViewStates.Gone;
					addNoteWhite.Visibility = ViewStates.Visible;
				}
			} else {
				// Show send green
				if (addNoteGreen.Visibility == ViewStates.Gone) {
					FindViewById<ImageView> (Resource.Id.addNoteWhite).Visibility = ViewStates.Gone;
					addNoteGreen.Visibility = ViewStates.Visible;
				}
			}
		}

		/// <summary>
		/// The reply is added locally and shown before it is posted, then the list scrolls to it.
		/// The adapter's first item is passed to Utilities.createTextNote.
		/// </summary>
		private void postTextReply () {
			EditText taskConversationEditText = FindViewById<EditText> (Resource.Id.taskConversationEditText);
			Note noteToSend = Utilities.createTextNote (taskConversationEditText.Text, taskConversationAdapter [0], 
				(uint) Utilities.oneDayInMillies, FootNoteSubType.Default, (int) TaskHandling.None, string.Empty);

			DataManager.addTaskConversationNoteDetail (new NoteDetails (noteToSend, NoteDirection.Outbound));
			taskConversationAdapter.NotifyDataSetChanged ();
			API.postReply (Utils.currentUser.userName, noteToSend);
			taskConversationListView.SetSelection (taskConversationAdapter.Count - 1);
		
			// Clears the edit text on the UI thread after a 25 ms sleep there. The resulting text
			// change turns the send button white.
			Task.Run (() => RunOnUiThread (() => {
				Thread.Sleep (25);
				taskConversationEditText.Text = string.Empty;
			}));
		}

		/// <summary>
		/// After posting, the player and recorder are released and the path is forgotten without
		/// deleting the file, which the sent note refers to. The footer then returns to its
		/// pre-recording state.
		/// </summary>
		private void postAudioReply () {
			FindViewById<EditText> (Resource.Id.taskConversationEditText);
			Note noteToSend = Utilities.createAudioNote (audioFilePath, string.Empty, taskConversationAdapter [0],
				(uint) Utilities.oneDayInMillies, FootNoteSubType.Default, (int) TaskHandling.None, string.Empty);

			DataManager.addTaskConversationNoteDetail (new NoteDetails (noteToSend, NoteDirection.Outbound));
			taskConversationAdapter.NotifyDataSetChanged ();
			API.postReply (Utils.currentUser.userName, noteToSend);
			taskConversationListView.SetSelection (taskConversationAdapter.Count - 1);

			cleanUpMediaPlayer ();
			cleanUpRecorder ();

			audioFilePath = null;
			Task.Run (() => RunOnUiThread (() => {
				Thread.Sleep (25);
				showTaskConversationAudio ();
			}));
		}

		/// <summary>
		/// While a player is active, every key goes to the base class. Back releases media, deletes
		/// any unsent recording, hides the audio footer and spends one unit of footerShowing,
		/// closing the screen at 0. A key accepted by Utils.processKeyEvent is consumed, and the
		/// text size and list are refreshed only when the audio footer is hidden.
		/// </summary>
		public override bool OnKeyUp (Android.Views.Keycode kc, KeyEvent ke) {
			if (!isMediaPlayerActive ()) {
				if (kc == Keycode.Back) {
					cleanUpMediaPlayer ();
					cleanUpRecorder ();
					deleteAudioFile ();

					hideTaskConversationAudio ();
					showTaskConversationFooter ();
				
					if (--footerShowing == 0) {
						performCleanup ();
						return base.OnKeyUp (kc, ke);
					}
					return true;
				}
			
				if (Utils.processKeyEvent (kc)) {
					if (FindViewById<View> (Resource.Id.taskAudioFooter).Visibility == ViewStates.Gone) {
						Utils.setTextSize (FindViewById<EditText> (Resource.Id.taskConversationEditText));
						taskConversationAdapter.NotifyDataSetChanged ();
						return true; 
					}
					return true; 
				}
			}
			return base.OnKeyUp (kc, ke);
		}

		/// <summary>
		/// With nothing playing and the audio footer hidden, volume up and down presses are
		/// consumed, so their key-up reaches OnKeyUp's processKeyEvent path.
		/// </summary>
		public override bool OnKeyDown (Keycode kc, KeyEvent ke) {
			if (!isMediaPlayerActive ()) {
				if (FindViewById<View> (Resource.Id.taskAudioFooter).Visibility == ViewStates.Gone) {
					if (kc == Keycode.VolumeDown)
						return true;
				
					if (kc == Keycode.VolumeUp)
						return true;
				}
			}
			return base.OnKeyDown (kc, ke);
		}

		private void showTaskConversationFooter () {
		}

		/// <summary>
		/// Sets the Back budget to 2, replaces the attachment buttons with the text footer and
		/// opens the soft keyboard on the edit text.
		/// </summary>
		private void showTaskConversationText () {
			footerShowing = 2;
			FindViewById<LinearLayout> (Resource.Id.addTextImageAudioLinearLayout).Visibility = ViewStates.Gone;
			FindViewById<View> (Resource.Id.taskConversationTextFooter).Visibility = ViewStates.Visible;
			FindViewById<EditText> (Resource.Id.taskConversationEditText).RequestFocus ();
			var inputMethodService = (InputMethodManager)GetSystemService (Context.InputMethodService);
			inputMethodService.ShowSoftInput (FindViewById<EditText> (Resource.Id.taskConversationEditText), ShowFlags.Implicit);
		}

		/// <summary>
		/// The file name is made unique with the current ticks. The camera writes through a
		/// FileProvider URI, and read/write access is granted to every activity that can handle the
		/// capture intent. The result arrives in OnActivityResult under CAMERA_VIDEO, with the file
		/// at imageFilePath.
		/// </summary>
		private void showTaskConversationVideo () {
			imageFilePath = API.getNotePath () + "video_" + DateTime.Now.Ticks.ToString () + ".mp4";
			Intent takeVideoIntent = new Intent (MediaStore.ActionVideoCapture);
			var file = new Java.IO.File (imageFilePath);
			var uri = Android.Support.V4.Content.FileProvider.GetUriForFile (this, "com.taskmessenger.fileprovider", file);
			takeVideoIntent.PutExtra (MediaStore.ExtraOutput, uri);
			takeVideoIntent.PutExtra ("android.intent.extra.videoQuality", 0);

			foreach (var resolveInfo in PackageManager.QueryIntentActivities (takeVideoIntent, PackageInfoFlags.MatchDefaultOnly)) {
				GrantUriPermission (resolveInfo.ActivityInfo.PackageName, uri, ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);
			}

			takeVideoIntent.SetFlags (ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);
			StartActivityForResult (takeVideoIntent, (int) notedetailRequest.CAMERA_VIDEO);
		}

		/// <summary>
		/// Same flow as video capture, but with a .jpg name and a result under CAMERA_PICTURE.
		/// </summary>
		private void showTaskConversationPicture () {
			imageFilePath = API.getNotePath () + "photo_" + DateTime.Now.Ticks.ToString () + ".jpg";
			Intent takePictureIntent = new Intent (MediaStore.ActionImageCapture);
			var file = new Java.IO.File (imageFilePath);
			var uri = Android.Support.V4.Content.FileProvider.GetUriForFile (this, "com.taskmessenger.fileprovider", file);
			takePictureIntent.PutExtra (MediaStore.ExtraOutput, uri);

			foreach (var resolveInfo in PackageManager.QueryIntentActivities (takePictureIntent, PackageInfoFlags.MatchDefaultOnly)) {
				GrantUriPermission (resolveInfo.ActivityInfo.PackageName, uri, ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);
			}
			takePictureIntent.SetFlags (ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);
			StartActivityForResult (takePictureIntent, (int) notedetailRequest.CAMERA_PICTURE);
		}


		private void getGallaryImage () {
			Intent intent = new Intent (Intent.ActionGetContent);
			intent.SetType ("image/*");
			intent.AddCategory (Intent.CategoryOpenable);
			StartActivityForResult (Intent.CreateChooser (intent, "Select a Photo"), (int) notedetailRequest.GALLERY_PICTURE);
		}

		/// <summary>
		/// Opens a chooser filtered to the given MIME type, with the result returned under
		/// requestCode.
		/// </summary>
		private void getGallaryImage (string type, int requestCode) {
			Intent intent = new Intent (Intent.ActionGetContent);
			intent.SetType (type);
			intent.AddCategory (Intent.CategoryOpenable);
			StartActivityForResult (Intent.CreateChooser (intent, "Select a Photo"), requestCode);
		}

		/// <summary>
		/// Each branch runs only for its own request code and Result.Ok. resetStatus re-registers
		/// this screen first, the way OnRestart does. For gallery picks, the preview is shown only
		/// when processing returned true. Every branch ends by recomputing the send button color.
		/// </summary>
		protected override void OnActivityResult (int requestCode, Result resultCode, Intent data) {
			base.OnActivityResult (requestCode, resultCode, data);

			if (requestCode == (int)notedetailRequest.GALLERY_PICTURE && resultCode == Result.Ok) {
				resetStatus ();
				if (processGalleryPicture (data.Data))
					FindViewById<RelativeLayout> (Resource.Id.editAttachmentLayout).Visibility = FindViewById<ImageView> (Resource.Id.deleteAttachment).Visibility = ViewStates.Visible;
				textChangedEvent (FindViewById<EditText> (Resource.Id.taskConversationEditText));
			}

			if (requestCode == (int)notedetailRequest.CAMERA_PICTURE && resultCode == Result.Ok) {
				// The captured photo is re-encoded in place as a JPEG capped at fullImageSize.
				// OpenOrCreate does not truncate, so the file is cut at the new end.
				using (var fs = new FileStream (imageFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite)) {
					Bitmap bitmap = API.generateBitmapFromFile (imageFilePath, Utilities.fullImageSize);
					bitmap.Compress (Bitmap.CompressFormat.Jpeg, Utilities.jpgEncoderQualityLevel, fs);
					fs.SetLength (fs.Position);
					bitmap.Recycle ();
				}
				resetStatus ();
				processPicture ();
				FindViewById<RelativeLayout> (Resource.Id.editAttachmentLayout).Visibility = FindViewById<ImageView> (Resource.Id.deleteAttachment).Visibility = ViewStates.Visible;
				textChangedEvent (FindViewById<EditText> (Resource.Id.taskConversationEditText));
			}

			if (requestCode == (int)notedetailRequest.CAMERA_VIDEO && resultCode == Result.Ok) {
				resetStatus ();
				processVideo ();
				FindViewById<RelativeLayout> (Resource.Id.editAttachmentLayout).Visibility = FindViewById<ImageView> (Resource.Id.deleteAttachment).Visibility = ViewStates.Visible;
				textChangedEvent (FindViewById<EditText> (Resource.Id.taskConversationEditText));
			}

			if (requestCode == (int)notedetailRequest.GALLERY_VIDEO && resultCode == Result.Ok) {
				resetStatus ();
				if (processGalleryVideo (data.Data))
					FindViewById<RelativeLayout> (Resource.Id.editAttachmentLayout).Visibility = FindViewById<ImageView> (Resource.Id.deleteAttachment).Visibility = ViewStates.Visible;
				textChangedEvent (FindViewById<EditText> (Resource.Id.taskConversationEditText));
			}
		}

		/// <summary>
		/// Same steps as OnRestart, for returns from another activity.
		/// </summary>
		private void resetStatus () {
			taskConversationAdapter?.startUpdateTimer ();
			try {
				currentlyViewingConversationKey = conversationKey;
				TaskConversationParcel.taskConversationActivity = this;
				DataManager.loadLatestConversationList (conversationKey);
			} catch (Exception) {
			}
		}

		private bool processGalleryVideo (Android.Net.Uri uri) {
			try {
				// Each call makes a new file name, so File.Copy below never finds an existing
				// target.
				imageFilePath = API.getNotePath () + "video_" + DateTime.Now.Ticks.ToString () + ".mp4";
				ImageView image = FindViewById<ImageView> (Resource.Id.deleteAttachment);
				// When no file path can be resolved, the content is streamed through the resolver
				// in 16 KB chunks. A resolved path is accepted only if it ends in .mp4. Any
				// exception is swallowed and, like a refused type, returns false so no preview
				// is shown.
				String path = Utils.GetPathToImage (this, uri);
				if (path == null) {
					using (var inputStream = ContentResolver.OpenInputStream (uri))
					using (var outputStream = new FileStream (imageFilePath, FileMode.OpenOrCreate, FileAccess.Write))
					{
						int length;
						byte[] buffer = new byte[16384];

						while ((length = inputStream.Read(buffer, 0, buffer.Length)) > 0)
						{
							outputStream.Write(buffer, 0, length);
						}
					}

					// The old preview bitmap is recycled before the new thumbnail replaces it.
					Bitmap imageBitmap = ((BitmapDrawable)image?.Drawable)?.Bitmap;
					if (imageBitmap != null) imageBitmap.Recycle ();
					image.SetImageBitmap (ThumbnailUtils.CreateVideoThumbnail (imageFilePath, ThumbnailKind.MiniKind));
				} else {
					string ext = System.IO.Path.GetExtension (path).ToLower ();
					if (!string.IsNullOrWhiteSpace (ext) && ext.Equals (".mp4")) {
						File.Copy (path, imageFilePath);
						Bitmap imageBitmap = ((BitmapDrawable)image?.Drawable)?.Bitmap;
						if (imageBitmap != null) imageBitmap.Recycle ();
						image.SetImageBitmap (ThumbnailUtils.CreateVideoThumbnail (imageFilePath, ThumbnailKind.MiniKind));
					} else {
						selectionErrorDialog (Resources.GetString (Resource.String.invalid_file_type));
						return false;
					}
				}
				return true;
			} catch (Exception) {
			}
			return false;
		}

		/// <summary>
		/// Without a resolved path, the content is copied into the new file, decoded scaled to
		/// fullImageSize and rewritten in place as JPEG, with FileMode.Create truncating the file.
		/// With a path, only png, jpg, jpeg or jpe is accepted, and it is decoded from the source
		/// into a new JPEG, leaving the source untouched. Any other or missing extension shows the
		/// error dialog and returns false. Exceptions return false.
		/// </summary>
		private bool processGalleryPicture (Android.Net.Uri uri) {
			try {
				imageFilePath = API.getNotePath () + "photo_" + DateTime.Now.Ticks.ToString () + ".jpg";
				String path = Utils.GetPathToImage (this, uri);
				if (path == null) {
					using (var inputStream = ContentResolver.OpenInputStream (uri))
					using (var outputStream = new FileStream (imageFilePath, FileMode.OpenOrCreate, FileAccess.Write))
					{
						int length;
						byte[] buffer = new byte[16384];

						while ((length = inputStream.Read(buffer, 0, buffer.Length)) > 0)
						{
							outputStream.Write(buffer, 0, length);
						}
					}

					Bitmap bitmap = API.generateBitmapFromFile (imageFilePath, Utilities.fullImageSize);
					using (var fs = new FileStream (imageFilePath, FileMode.Create, FileAccess.Write)) 
					{
						bitmap.Compress (Bitmap.CompressFormat.Jpeg, Utilities.jpgEncoderQualityLevel, fs);
						bitmap.Recycle ();
					}
					processPicture ();
				} else {
					string ext = System.IO.Path.GetExtension (path).ToLower ();
					if (!string.IsNullOrWhiteSpace (ext)) {
						if (ext.Equals (".png") || ext.Equals (".jpg") || ext.Equals (".jpeg") || ext.Equals (".jpe")) {
							using (var fs = new FileStream (imageFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite)) {
								Bitmap bitmap = API.generateBitmapFromFile (path, Utilities.fullImageSize);
								bitmap.Compress (Bitmap.CompressFormat.Jpeg, Utilities.jpgEncoderQualityLevel, fs);
								bitmap.Recycle ();
							}
							processPicture ();
						} else {
							selectionErrorDialog (Resources.GetString (Resource.String.invalid_file_type));
							return false;
						}
					} else {
						selectionErrorDialog (Resources.GetString (Resource.String.invalid_file_type));
						return false;
					}
				}
				return true;
			} catch (Exception) {
			}
			return false;
		}

		/// <summary>
		/// Replaces the preview with a mini thumbnail of the video at imageFilePath, after
		/// recycling the old bitmap.
		/// </summary>
		private void processVideo () {
			ImageView image = FindViewById<ImageView> (Resource.Id.deleteAttachment);
			Bitmap bm = ((BitmapDrawable)image?.Drawable)?.Bitmap;
			if (bm != null) bm.Recycle ();
			image.SetImageBitmap (ThumbnailUtils.CreateVideoThumbnail (imageFilePath, ThumbnailKind.MiniKind));
		}

		/// <summary>
		/// EXIF orientation "6" rotates the preview view by 90 and "3" by 180. Any other value
		/// leaves the current Rotation as it is. Only the preview rotates: the file itself is not
		/// changed.
		/// </summary>
		private void processPicture () {
			ImageView image = FindViewById<ImageView> (Resource.Id.deleteAttachment);
			var attr = new ExifInterface (imageFilePath);
			var orientation = attr.GetAttribute (ExifInterface.TagOrientation);
			if ("6".Equals (orientation)) {
				image.Rotation = 90;
			}
			if ("3".Equals (orientation)) {
				image.Rotation = 180;
			}

			Bitmap bm = ((BitmapDrawable)image?.Drawable)?.Bitmap;
			if (bm != null) bm.Recycle ();
			image.SetImageBitmap (API.createThumbnailFromFile (imageFilePath));
		}

		/// <summary>
		/// A dialog with only a Close button, which does nothing beyond closing.
		/// </summary>
		private void selectionErrorDialog (string message) {
			AlertDialog.Builder alert = new AlertDialog.Builder (this, Resource.Style.AlertDialogTheme);
			alert.SetTitle (Resources.GetString (Resource.String.selection_error));
			alert.SetMessage (message);
			alert.SetNegativeButton ("Close", delegate(object senderAlert, DialogClickEventArgs args) { 
			});
			Dialog dialog = alert.Create ();
			dialog.Show ();
		}

		/// <summary>
		/// The request code picks a picture or video note, with the edit text as the caption. After
		/// posting, imageFilePath is cleared but the file is kept, since the sent note refers to
		/// it.
		/// </summary>
		private void postPictureReply (int requestCode) {
			Note noteToSend = null;
			EditText taskConversationEditText = FindViewById<EditText> (Resource.Id.taskConversationEditText);

			if (requestCode == (int) notedetailRequest.CAMERA_PICTURE) {
				noteToSend = Utilities.createPictureNote (imageFilePath, taskConversationEditText.Text, taskConversationAdapter [0],
					(uint) Utilities.oneDayInMillies, FootNoteSubType.Default, (int) TaskHandling.None, string.Empty);
			}

			if (requestCode == (int) notedetailRequest.CAMERA_VIDEO) {
				noteToSend = Utilities.createVideoNote (imageFilePath, taskConversationEditText.Text, taskConversationAdapter [0],
					(uint) Utilities.oneDayInMillies, FootNoteSubType.Default, (int) TaskHandling.None, string.Empty);
			}

			DataManager.addTaskConversationNoteDetail (new NoteDetails (noteToSend, NoteDirection.Outbound));
			taskConversationAdapter.NotifyDataSetChanged ();
			API.postReply (Utils.currentUser.userName, noteToSend);
			taskConversationListView.SetSelection (taskConversationAdapter.Count - 1);

			imageFilePath = null;
			Task.Run (() => RunOnUiThread (() => {
				Thread.Sleep (25);
				taskConversationEditText.Text = string.Empty;
			}));
		}

		/// <summary>
		/// Puts the audio footer into its pre-recording state: stop invisible, play and send gone,
		/// disabled-record indicator visible, and the begin-record message shown.
		/// </summary>
		private void showTaskConversationAudio () {
			FindViewById<View> (Resource.Id.taskAudioFooter).Visibility = ViewStates.Visible;
			FindViewById<ImageView> (Resource.Id.stopAudio).Visibility = ViewStates.Invisible;
			FindViewById<ImageView> (Resource.Id.playAudio).Visibility = ViewStates.Gone;
			FindViewById<ImageView> (Resource.Id.sendAudioButton).Visibility = ViewStates.Gone;
			FindViewById<ImageView> (Resource.Id.disableRecord).Visibility = ViewStates.Visible;
			FindViewById<TextView> (Resource.Id.beginRecordText).SetText (Html.FromHtml (Application.Context.Resources.GetString (Resource.String.begin_record_audio_message)), TextView.BufferType.Spannable);
		}

		private void hideTaskConversationAudio () {
			FindViewById<View> (Resource.Id.taskAudioFooter).Visibility = ViewStates.Gone;
		}

		/// <summary>
		/// Can be called from any thread, because the refresh and the scroll to the newest note run
		/// on the UI thread.
		/// </summary>
		public void refreshTaskConversation () {
			RunOnUiThread (() => {
				taskConversationAdapter.NotifyDataSetChanged ();
				taskConversationListView.SetSelection (taskConversationAdapter.Count - 1);
			});
		}

		/// <summary>
		/// Switches the footer to the recording layout before starting the recorder.
		/// </summary>
		private void beginRecordTask () {
			FindViewById<ImageView> (Resource.Id.beginRecord).Visibility = ViewStates.Gone;
			FindViewById<ImageView> (Resource.Id.finishRecord).Visibility = ViewStates.Visible;
			FindViewById<TextView> (Resource.Id.beginRecordText).SetText (Html.FromHtml (Application.Context.Resources.GetString (Resource.String.stop_record_audio_message)), TextView.BufferType.Spannable);
			FindViewById<ImageView> (Resource.Id.playAudio).Visibility = ViewStates.Invisible;
			FindViewById<ImageView> (Resource.Id.stopAudio).Visibility = ViewStates.Gone;
			FindViewById<ImageView> (Resource.Id.sendAudioButton).Visibility = ViewStates.Gone;
			FindViewById<ImageView> (Resource.Id.disableRecord).Visibility = ViewStates.Visible;
			beginRejectTaskAudioRecording ();
		}

		/// <summary>
		/// Shows play and send for the finished clip, then stops and releases the recorder.
		/// </summary>
		private void finishRecordTask () {
			FindViewById<ImageView> (Resource.Id.beginRecord).Visibility = ViewStates.Visible;
			FindViewById<ImageView> (Resource.Id.finishRecord).Visibility = ViewStates.Gone;
			FindViewById<TextView> (Resource.Id.beginRecordText).SetText (Html.FromHtml (Application.Context.Resources.GetString (Resource.String.begin_record_audio_message)), TextView.BufferType.Spannable);
			FindViewById<ImageView> (Resource.Id.playAudio).Visibility = ViewStates.Visible;
			FindViewById<ImageView> (Resource.Id.stopAudio).Visibility = ViewStates.Gone;
			FindViewById<ImageView> (Resource.Id.sendAudioButton).Visibility = ViewStates.Visible;
			FindViewById<ImageView> (Resource.Id.disableRecord).Visibility = ViewStates.Gone;
			cleanUpRecorder ();
		}

		/// <summary>
		/// Spins on TryEnter until the lock is held. The UI resets only when a recorder existed,
		/// and play becomes visible only when a recorded file path exists. The wake lock is
		/// released even when there was no recorder. In finally, the lock is exited only if this
		/// thread holds it.
		/// </summary>
		private void cleanUpRecorder () {
			try {
				while (!System.Threading.Monitor.TryEnter (audioStartStopLock));
				if (audioRecorder != null) {
					// Stop throws if the recording captured nothing; the recorder is still
					// released, the UI reset and the wake lock released.
					try {
						audioRecorder.Stop ();
					} catch (Exception) {
					}
					audioRecorder.Release ();
					audioRecorder = null;

					FindViewById<ImageView> (Resource.Id.beginRecord).Visibility = ViewStates.Visible;
					FindViewById<ImageView> (Resource.Id.finishRecord).Visibility = ViewStates.Gone;
					FindViewById<TextView> (Resource.Id.beginRecordText).SetText (Html.FromHtml (Application.Context.Resources.GetString (Resource.String.begin_record_audio_message)), TextView.BufferType.Spannable);

					if (audioFilePath != null) {
						FindViewById<ImageView> (Resource.Id.playAudio).Visibility = ViewStates.Visible;
					} else {
						FindViewById<ImageView> (Resource.Id.playAudio).Visibility = ViewStates.Invisible;
					}

					FindViewById<ImageView> (Resource.Id.stopAudio).Visibility = ViewStates.Gone;
				}
				wakeLock = Utils.releaseWakeLock (wakeLock);
			} catch (Exception) {
			} finally {
				if (System.Threading.Monitor.IsEntered (audioStartStopLock)) {
					System.Threading.Monitor.Exit (audioStartStopLock);
				}
			}
		}

		/// <summary>
		/// Under the recorder lock, it stops playback, deletes the previous unsent recording and
		/// picks a new file name. Any old recorder is released without Stop, and a new one is set
		/// up with recordingTimeLimit. The wake lock is taken before Start. If any step throws, the
		/// exception is swallowed and the footer keeps its recording layout.
		/// </summary>
		private void beginRejectTaskAudioRecording ()
		{
			try {
				while (!System.Threading.Monitor.TryEnter (audioStartStopLock));

				cleanUpMediaPlayer ();
				deleteAudioFile ();
				audioFilePath = Utils.generateRandomNoteFilename (FootNoteFileType.Audio);

				if (audioRecorder != null) {
					audioRecorder.Release ();
					audioRecorder = null;
				}

				audioRecorder = Utils.setupAudioRecorder (audioFilePath, recordingTimeLimit);
				wakeLock = Utils.acquireWakeLock (wakeLock);
				audioRecorder.Start ();
			} catch (Exception) {
			} finally {
				if (System.Threading.Monitor.IsEntered (audioStartStopLock)) {
					System.Threading.Monitor.Exit (audioStartStopLock);
				}
			}
		}

		/// <summary>
		/// The path is cleared only when the delete succeeds or there was no file. If File.Delete
		/// throws, the path is kept.
		/// </summary>
		private void deleteAudioFile () {
			try {
				if (audioFilePath != null) File.Delete (audioFilePath);
				audioFilePath = null;
			} catch (Exception) {
			}
		}

		/// <summary>
		/// Does nothing without a player. The wake lock is released only together with a player,
		/// and the same wakeLock field is shared with recording.
		/// </summary>
		internal void cleanUpMediaPlayer () {
			if (mediaPlayer != null) {
				mediaPlayer.Stop ();
				mediaPlayer.Release ();
				mediaPlayer = null;
				wakeLock =  Utils.releaseWakeLock (wakeLock);
			}
		}

		/// <summary>
		/// Playback counts as active exactly while the mediaPlayer field is non-null.
		/// </summary>
		private bool isMediaPlayerActive () {
			return mediaPlayer != null;
		}
	}
}
