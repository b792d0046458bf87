/*
 * Binds the rows of one task list, chosen by statusType and read from DataManager, and turns taps
 * on a row into status changes, priority and category edits, due-date and reminder screens, chat
 * and task information. GetView fills a recycled row and attaches click delegates. It keeps most
 * of them in the row's ViewTagHolder so that removeDownloadTaskFileEventHandlers can detach them
 * when the row is reused. Most handlers read the row's position from that tag at click time.
 * Completing or reopening a task collapses the row with an animation and reloads the data only
 * after it ends. A one-minute timer redraws the list, and the ITaskCategoriesManager members edit
 * the shared Utils.taskCategoriesList for the category popup.
 */
using System;
using System.Timers;
using Android.Animation;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Transitions;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using FFNHRLayer;
using Java.Lang;
using Java.Lang.Reflect;
using static Android.App.AlertDialog;
using Environment = Android.OS.Environment;
using Math = System.Math;
using AndroidHUD;
using WebUtility = System.Net.WebUtility;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DorlaFen.Droid
{
	/// <summary>
	/// Adapter over the notes DataManager returns for statusType. It also implements
	/// ITaskCategoriesManager, and it passes itself to the category popup, which reads and changes
	/// the category list through it.
	/// </summary>
	public class MyTasksAdapter : BaseAdapter<Note>, ITaskCategoriesManager
    {
        /// <summary>
        /// Activity used to inflate rows, post work to the UI thread and start the task screens.
        /// </summary>
        internal Activity context;
		/// <summary>
		/// Null while stopped. startUpdateTimer creates it only when it is null, and
		/// stopUpdateTimer disposes it and sets it back to null so it can be started again.
		/// </summary>
		private System.Timers.Timer listViewUpdatetimer = null;
		/// <summary>
		/// Decides which list this adapter shows and how clicks behave: Completed means the done
		/// list and any other value the doing list. It is set once, in the constructor.
		/// </summary>
		private StatusTypes statusType = StatusTypes.Accepting;
		/// <summary>
		/// These three fields hold the priority icons of the row GetView bound last and are
		/// overwritten on every GetView call, so between binds they refer to one row only.
		/// </summary>
		private ImageView priorityTextTaskID;
		private ImageView priorityAudioTaskID;
		private ImageView priorityImageTaskID;
		/// <summary>
		/// Replaced on each informationSelected call. cancelDownload, run from the HUD's cancel
		/// callback, cancels whichever source is current, and informationSelected checks it after
		/// its fetch and delay.
		/// </summary>
		private CancellationTokenSource cancelationTokenSource = null;
		/// <summary>
		/// One CategoryUI is reused for every category popup, and the add and delete paths call
		/// categoryListUpdated on it to refresh the open list.
		/// </summary>
		private CategoryUI categoryUI = new CategoryUI();
		/// <summary>
		/// Passed to AndHUD as the progress value while task information loads.
		/// </summary>
		private int progressUpdate = -1;
        
        /// <summary>
        /// Only stores the activity and the list mode and reports the screen to analytics; no data
        /// is loaded here, because Count and the indexer read DataManager on every call.
        /// </summary>
        public MyTasksAdapter(Activity context, StatusTypes statusType): base()
        {
            this.context = context;
            this.statusType = statusType;
			Anlaytics.screenTracker("Doing/Done Task Screen");
        }

		/// <summary>
		/// Stops and disposes the refresh timer; calling it while stopped does nothing.
		/// </summary>
		public void stopUpdateTimer()
		{
			if (listViewUpdatetimer != null)
			{
				listViewUpdatetimer.Stop();
				listViewUpdatetimer.Close();
				listViewUpdatetimer = null;
			}
		}

		/// <summary>
		/// Starts a timer that fires every 60000 ms, that is once a minute, to redraw the list.
		/// Calling it again while the timer exists does nothing, so timeElapsed is never subscribed
		/// twice.
		/// </summary>
		public void startUpdateTimer()
		{
			if (listViewUpdatetimer == null)
			{
				listViewUpdatetimer = new System.Timers.Timer(60000);
				listViewUpdatetimer.Elapsed += timeElapsed;
				listViewUpdatetimer.Stop();
				listViewUpdatetimer.Start();
			}
		}

		/// <summary>
		/// System.Timers.Timer raises Elapsed on a thread-pool thread, so the redraw is posted to
		/// the UI thread. NotifyDataSetChanged reruns GetView for the visible rows, which refreshes
		/// the relative post time and the due-date countdown.
		/// </summary>
		void timeElapsed(object sender, ElapsedEventArgs e)
		{
			context.RunOnUiThread(() =>
			{
				NotifyDataSetChanged();
			});
		}

        /// <summary>
        /// The id is the row position, so an id does not follow a note across reloads or resorting.
        /// </summary>
        public override long GetItemId (int position)
        {
            return position;
        }

		/// <summary>
		/// Reads the note from DataManager on each access. position must be below Count for the
		/// same statusType.
		/// </summary>
		public override Note this[int position]
		{
			get
			{
				return DataManager.getMyData(statusType, position);
			}
		}

		/// <summary>
		/// Asked from DataManager on each read, so it follows whatever the last reload produced.
		/// </summary>
		public override int Count
        {
			get
			{
				return DataManager.getMyDataCount(statusType);
			}
        }

        /// <summary>
        /// Binds the note at position into a row. A recycled row first has its stored delegates
        /// detached, then each view is reset for the note's media type, status, dates, reply state,
        /// priority and category. Click delegates are attached only to views that have no listener
        /// yet, and those that must be detached later are kept in the ViewTagHolder. Any exception
        /// leaves the row partly bound, and the row is still returned.
        /// </summary>
        public override View GetView (int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            ImageView imgStatus = null;
            TextView noteTitle = null;
            TextView pendingExpirationDate = null;
            LinearLayout pendingTextLL = null;
            LinearLayout taskFileLL = null;
            TextView taskDate = null;
            ImageView iconWaitingTaskCreated = null;
            LinearLayout pendingRelativeLL = null;
            ImageView imgRecordingStatusItem = null;
            TextView fromName = null;
            ImageView iconTaskHambugerMenu = null;
            ImageView iconChat = null;
            ImageView iconEmail = null;
            ImageView chatIV = null;
            ImageView iconTaskReminderHambugerMenu = null;
			LinearLayout reminderMenuLL = null;
			ImageView iconReminder = null;
			ImageView pendIconForScratch = null;
			TextView taskCategory = null;
			ImageView iconTaskCategory = null;
			ImageView iconAddTaskCategory = null;

			try
			{
				// Rows are inflated without a parent. On phones the row's main layout is widened
				// to fill the list, while tablets keep the layout's own width.
				if (view == null)
                {
                    view = context.LayoutInflater.Inflate(Resource.Layout.task_list_layout, null);
                    if (!Utils.isTablet(context))
                        view.FindViewById<LinearLayout>(Resource.Id.taskListLayoutLL).LayoutParameters.Width = LinearLayout.LayoutParams.MatchParent;
                }

				// A fresh row gets a holder carrying its position. A recycled row has its stale
				// delegates removed before the new position is stored, since the handlers read the
				// position from this holder when clicked.
				if (view.Tag == null)
				{
					view.Tag = new ViewTagHolder(position);
				}
                else
                {
                    // When view is reused, need to remove any event handers attached to UI elements
                    removeDownloadTaskFileEventHandlers(view);
                    // A row collapsed by a status change is shown again at its layout height.
                    view.FindViewById<LinearLayout>(Resource.Id.taskListLayoutLL).LayoutParameters.Height = LinearLayout.LayoutParams.WrapContent;
					((ViewTagHolder)view.Tag).listItemPosition = position;
				}

				// Every row needs display properties. A note without any gets a default entry
				// inserted now, and formatDateView reads that entry back below.
				Note ev = DataManager.getMyData(statusType, position);
				NoteDisplayProperties ndp = FFNDB.getNoteDisplayProperties(ev.footNotePrimaryKey);
				if (ndp == null)
				{
					ndp = new NoteDisplayProperties();
					FFNDB.insertNoteDisplayProperties(ev.footNotePrimaryKey, ndp);
				}

                // The ids are swapped for two fields: taskDate is the view with the userName id
                // and fromName the view with the taskDate id. removeDownloadTaskFileEventHandlers
                // uses the same ids.
                imgStatus = view.FindViewById<ImageView>(Resource.Id.imgStatus);
                noteTitle = view.FindViewById<TextView>(Resource.Id.noteTitle);
                pendingExpirationDate = view.FindViewById<TextView>(Resource.Id.pendingTaskExpirationDate);
                pendingTextLL = view.FindViewById<LinearLayout>(Resource.Id.pendingTextLL);
                taskFileLL = view.FindViewById<LinearLayout>(Resource.Id.taskFileLL);
                taskDate = view.FindViewById<TextView>(Resource.Id.userName);
                iconWaitingTaskCreated = view.FindViewById<ImageView>(Resource.Id.iconWaitingTaskCreated);
                pendingRelativeLL = view.FindViewById<LinearLayout>(Resource.Id.pendingRelativeLL);
                imgRecordingStatusItem = view.FindViewById<ImageView>(Resource.Id.imgRecording);
                fromName = view.FindViewById<TextView>(Resource.Id.taskDate);
				iconTaskHambugerMenu = view.FindViewById<ImageView>(Resource.Id.iconTaskHambugerMenu);
				iconChat = view.FindViewById<ImageView>(Resource.Id.iconChat);
                iconEmail = view.FindViewById<ImageView>(Resource.Id.iconEmail);
				chatIV = view.FindViewById<ImageView>(Resource.Id.chatIV);
				iconTaskReminderHambugerMenu = view.FindViewById<ImageView>(Resource.Id.iconTaskReminderHambugerMenu);
				reminderMenuLL = view.FindViewById<LinearLayout>(Resource.Id.reminderMenuLL);
				iconReminder = view.FindViewById<ImageView>(Resource.Id.iconReminder);
				pendIconForScratch = view.FindViewById<ImageView>(Resource.Id.pendIconForScratch);
				taskCategory = view.FindViewById<TextView>(Resource.Id.doingTaskCategory);
				iconTaskCategory = view.FindViewById<ImageView>(Resource.Id.iconTaskCategory);
				iconAddTaskCategory = view.FindViewById<ImageView>(Resource.Id.iconAddTaskCategory);
				priorityTextTaskID = view.FindViewById<ImageView>(Resource.Id.priorityTextTaskID);
				priorityAudioTaskID = view.FindViewById<ImageView>(Resource.Id.priorityAudioTaskID);
				priorityImageTaskID = view.FindViewById<ImageView>(Resource.Id.priorityImageTaskID);

				iconChat.SetColorFilter(Color.Black);
				view.FindViewById<LinearLayout>(Resource.Id.bottomLayout).Visibility = ViewStates.Visible;
				// In the done list the row shows the done arrow and a status button labelled with
				// the doing string, which moves the task back. Otherwise the hamburger menu is
				// shown and the label follows the note's own status, with each pending state and
				// its settled state sharing one label.
				if (statusType == StatusTypes.Completed)
				{
					view.FindViewById<ImageView>(Resource.Id.imageAcceptArrowDoing).Visibility = ViewStates.Gone;
					view.FindViewById<ImageView>(Resource.Id.imageAcceptArrowDone).Visibility = ViewStates.Visible;
					view.FindViewById<TextView>(Resource.Id.taskStatus).Text = Android.App.Application.Context.Resources.GetString(Resource.String.accept_status_doing);
					view.FindViewById<TextView>(Resource.Id.taskStatus).SetPadding(0, 0, Utils.pxFromDP(10), 0);
				}
				else
				{
					iconTaskHambugerMenu.Visibility = ViewStates.Visible;
					if(ev.statusType == StatusTypes.Accepting || ev.statusType == StatusTypes.Accepted)
					{
						view.FindViewById<TextView>(Resource.Id.taskStatus).Text = "Doing";
					}
					if (ev.statusType == StatusTypes.Blocking || ev.statusType == StatusTypes.Blocked)
					{
						view.FindViewById<TextView>(Resource.Id.taskStatus).Text = "Blocked";
					}
					if (ev.statusType == StatusTypes.Pausing || ev.statusType == StatusTypes.Paused)
					{
						view.FindViewById<TextView>(Resource.Id.taskStatus).Text = "Paused";
					}
				}

				// The attachment arrow and the status text both get a 31 dp right margin on every
				// bind, set through freshly copied LinearLayout params.
				ImageView attachmentArrow = view.FindViewById<ImageView>(Resource.Id.attachmentArrowRight);
				LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams(attachmentArrow.LayoutParameters);
				layoutParams.RightMargin = Utils.pxFromDP(31);
				attachmentArrow.LayoutParameters = layoutParams;

				View taskStatusView = view.FindViewById<TextView>(Resource.Id.taskStatus);
				layoutParams = new LinearLayout.LayoutParams(taskStatusView.LayoutParameters);
				layoutParams.RightMargin = Utils.pxFromDP(31);
				taskStatusView.LayoutParameters = layoutParams;

				attachmentArrow.Visibility = ViewStates.Visible;

				// The conversation's reply state picks the arrow image: any unviewed reply wins
				// over viewed ones, and no replies at all gives the inactive image.
				if (FFNDB.anyUnviewedReplyNotes(ev.conversationKey))
                    attachmentArrow.SetImageResource(Resource.Drawable.roll_orange_active_clip);
                else if (FFNDB.anyViewedReplyNotes(ev.conversationKey))
                    attachmentArrow.SetImageResource(Resource.Drawable.roll_gray_active_clip);
                else
                    attachmentArrow.SetImageResource(Resource.Drawable.roll_orange_inactive_clip);
                attachmentArrow.Invalidate();

				// The accept, reject and waiting controls in the row layout are hidden for these
				// lists.
				hideAcceptRejectButtons(view);
				// The color resource reads as #AARRGGBB. Substring(3) drops the '#' and the alpha
				// pair so the font tag gets six hex digits; for example '#ff112233' becomes
				// '112233'.
				string color = context.Resources.GetString(Resource.Color.draderio_green);
				fromName.SetText(Html.FromHtml("<font color='#000000'>From: </font><font color='#" + color.Substring(3) + "'>" + Utils.getNoteAuthorName(ev) + "</font>"), TextView.BufferType.Spannable);

                formatDateView(ev, view);
				// A stored reminder for the conversation turns the hamburger icon red.
				if(FFNDB.getReminder(ev.conversationKey) != null)
				{
					iconTaskHambugerMenu.SetImageResource(Resource.Drawable.icon_menu_reminder_red);
				}
				else
				{
					iconTaskHambugerMenu.SetImageResource(Resource.Drawable.icon_menu_reminder);
				}

				// Posts newer than Utils.justNowET minutes show a relative time from
				// Utils.getNoteET, and older ones show the custom date and local clock time.
				// datePosted is compared with UtcNow and converted with ToLocalTime, so it is held
				// in UTC.
				DateTime now = DateTime.UtcNow;
                if (ev.datePosted.AddMinutes(Utils.justNowET) > now)
                    taskDate.Text = Utils.getNoteET(ev.datePosted, now);
                else
                    taskDate.Text = string.Format("{0} {1}", Utils.getCustomFormattedDate(ev.datePosted, true), ev.datePosted.ToLocalTime().ToString(Utils.timeFormat, Utils.dateTimeCultureInfo));

				// A null or empty category shows the default category label.
				if (!string.IsNullOrEmpty(ev.taskCategory))
				{
					taskCategory.Text = ev.taskCategory;
				}
				else
				{
					taskCategory.Text = context.Resources.GetString(Resource.String.category_default);
				}

				// The caption line is hidden first, and only the image, audio and video cases
				// below show it again, and only when the note has a non-blank caption.
				view.FindViewById<TextView>(Resource.Id.pendingTaskCaption).Visibility = ViewStates.Gone;

				// Each media type shows one of three areas: text, waveform or thumbnail.
				// HideShowTextView clears noteTitle, so the text case may set the caption only
				// after that call.
				switch (ev.footNoteFileType)
                {
                    case FootNote.FileTypeText:

                        HideShowTextView(ViewStates.Visible, noteTitle, pendingTextLL);
                        HideShowWaveformView(ViewStates.Gone, imgRecordingStatusItem, pendingRelativeLL);
                        HideShowImageView(ViewStates.Gone, imgStatus, taskFileLL);
						noteTitle.Text = ev.caption;
						setPriorityIcon(view.FindViewById<ImageView>(Resource.Id.priorityTextTaskID), ev.rotation);
                        break;

                    case FootNote.FileTypeImage:
						HideShowTextView(ViewStates.Gone, noteTitle, pendingTextLL);
						HideShowWaveformView(ViewStates.Gone, imgRecordingStatusItem, pendingRelativeLL);
						HideShowImageView(ViewStates.Visible, imgStatus, taskFileLL);
						pendIconForScratch.Visibility = ViewStates.Gone;
						// With a thumbnail path the bitmap is loaded from that file; without one a
						// placeholder picture is shown.
						if (!string.IsNullOrEmpty(ev.tNailPath))
						{
							imgStatus.Rotation = 0;

                            Bitmap bm = Utils.decodeBitmapFileDescriptor(ev.tNailPath);
							imgStatus.SetImageBitmap(bm);
						}
						else
						{
							imgStatus.SetImageResource(Resource.Drawable.task_picture);
						}
						// The caption is treated as HTML and truncated to Utils.captionLength
						// before display.
						if (!string.IsNullOrWhiteSpace(ev.caption))
						{
							TextView titleTextView = view.FindViewById<TextView>(Resource.Id.pendingTaskCaption);
							Utils.setTextSize(titleTextView);
							titleTextView.SetText(Html.FromHtml(Utils.truncateText(ev.caption, Utils.captionLength)), TextView.BufferType.Spannable);
							titleTextView.Visibility = ViewStates.Visible;
						}
						setPriorityIcon(view.FindViewById<ImageView>(Resource.Id.priorityImageTaskID), ev.rotation);
						break;

                    case FootNote.FileTypeAudio:
                        HideShowTextView(ViewStates.Gone, noteTitle, pendingTextLL);
                        HideShowWaveformView(ViewStates.Visible, imgRecordingStatusItem, pendingRelativeLL);
                        HideShowImageView(ViewStates.Gone, imgStatus, taskFileLL);
                        imgRecordingStatusItem.SetImageResource(Resource.Drawable.task_recording);
						if (!string.IsNullOrWhiteSpace(ev.caption))
						{
							TextView titleTextView = view.FindViewById<TextView>(Resource.Id.pendingTaskCaption);
							Utils.setTextSize(titleTextView);
							titleTextView.SetText(Html.FromHtml(Utils.truncateText(ev.caption, Utils.captionLength)), TextView.BufferType.Spannable);
							titleTextView.Visibility = ViewStates.Visible;
						}
                        setPriorityIcon(view.FindViewById<ImageView>(Resource.Id.priorityAudioTaskID), ev.rotation);
                        break;

                    // Video is shown like an image, but pendIconForScratch stays visible over the
                    // thumbnail, while the image case hides it.
                    case FootNote.FileTypeVideo:
                        HideShowTextView(ViewStates.Gone, noteTitle, pendingTextLL);
                        HideShowWaveformView(ViewStates.Gone, imgRecordingStatusItem, pendingRelativeLL);
                        HideShowImageView(ViewStates.Visible, imgStatus, taskFileLL);

						if (!string.IsNullOrEmpty(ev.tNailPath))
						{
                            Bitmap bm = Utils.decodeBitmapFileDescriptor(ev.tNailPath);
							imgStatus.SetImageBitmap(bm);
						}
						else
						{
							imgStatus.SetImageResource(Resource.Drawable.task_picture);
						}
						if (!string.IsNullOrWhiteSpace(ev.caption))
						{
							TextView titleTextView = view.FindViewById<TextView>(Resource.Id.pendingTaskCaption);
							Utils.setTextSize(titleTextView);
							titleTextView.SetText(Html.FromHtml(Utils.truncateText(ev.caption, Utils.captionLength)), TextView.BufferType.Spannable);
							titleTextView.Visibility = ViewStates.Visible;
						}
						pendIconForScratch.Visibility = ViewStates.Visible;
						setPriorityIcon(view.FindViewById<ImageView>(Resource.Id.priorityImageTaskID), ev.rotation);
						break;
                }
                
                // One delegate serves all three priority icons. The popup is placed from the
                // screen position of the taskImageLL layout.
                EventHandler downloadPriorityEventHandler = (sender, e) =>
                {
					showPriorityOptionsDialog(view, view.FindViewById<RelativeLayout>(Resource.Id.taskImageLL));
                };

				// Priority can be changed only outside the done list; in the done list the icons
				// are hidden. Each icon is shown and wired only if it has no listener yet, and the
				// tag keeps the delegate for removal on reuse.
				if (statusType != StatusTypes.Completed)
				{
					if (!priorityTextTaskID.HasOnClickListeners)
					{
						priorityTextTaskID.Visibility = ViewStates.Visible;
						priorityTextTaskID.Click += downloadPriorityEventHandler;
						((ViewTagHolder) view.Tag).downloadPriorityEventHandler = downloadPriorityEventHandler;
					}
					if (!priorityAudioTaskID.HasOnClickListeners)
					{
						priorityAudioTaskID.Visibility = ViewStates.Visible;
						priorityAudioTaskID.Click += downloadPriorityEventHandler;
						((ViewTagHolder) view.Tag).downloadPriorityEventHandler = downloadPriorityEventHandler;
					}
					if (!priorityImageTaskID.HasOnClickListeners)
					{
						priorityImageTaskID.Visibility = ViewStates.Visible;
						priorityImageTaskID.Click += downloadPriorityEventHandler;
						((ViewTagHolder) view.Tag).downloadPriorityEventHandler = downloadPriorityEventHandler;
					}
				}
				else
				{
					priorityTextTaskID.Visibility = ViewStates.Gone;
					priorityAudioTaskID.Visibility = ViewStates.Gone;
					priorityImageTaskID.Visibility = ViewStates.Gone;
				}

				// Tapping the due-date icon or text opens the due-date screen through
				// swapDateFormat. This delegate is not stored in the tag; it reads the row's
				// position from the tag when clicked.
				EventHandler swapDateFormatEventHandler = (sender, e) =>
                {
					swapDateFormat(view);
                };

                ImageView iconDueDate = view.FindViewById<ImageView>(Resource.Id.iconDueDate);
                if (iconDueDate.HasOnClickListeners == false)
                {
                    iconDueDate.Click += swapDateFormatEventHandler;
                }
                if (pendingExpirationDate.HasOnClickListeners == false)
                {
                    pendingExpirationDate.Click += swapDateFormatEventHandler;
                }

                // Taps on the thumbnail, title, caption or waveform all open the task viewer. The
                // check looks at imgStatus alone, and the same delegate goes onto all four views
                // and into the tag.
                if (imgStatus.HasOnClickListeners == false)
                {
                    EventHandler downloadTaskFileEventHandler = (sender, e) =>
                    {
                        context.RunOnUiThread(() => viewSelected(view));
                    };
                    imgStatus.Click += downloadTaskFileEventHandler;
                    noteTitle.Click += downloadTaskFileEventHandler;
                    view.FindViewById<TextView>(Resource.Id.pendingTaskCaption).Click += downloadTaskFileEventHandler;
                    imgRecordingStatusItem.Click += downloadTaskFileEventHandler;
                    ((ViewTagHolder)view.Tag).downloadTaskFileEventHandler = downloadTaskFileEventHandler;
                }

                // The status button acts only when the reminder menu is slid away (its left margin
                // is not 0) and no slide animation is running. A tap while the menu is open or
                // moving does nothing.
                TextView taskDone = view.FindViewById<TextView>(Resource.Id.taskStatus);
                if (taskDone.HasOnClickListeners == false)
                {
                    EventHandler completedTaskFileEventHandler = (sender, e) =>
                    {
						if (((RelativeLayout.LayoutParams)reminderMenuLL.LayoutParameters).LeftMargin != 0 && ((ViewTagHolder)view.Tag).animatingReminderMenu == false)
						{
							context.RunOnUiThread(() => completedSelected(view, taskDone));
						}
					};
                    taskDone.Click += completedTaskFileEventHandler;
                    ((ViewTagHolder)view.Tag).completedTaskFileEventHandler = completedTaskFileEventHandler;
                }

				// chatIV slides the reminder menu and fetches information after the slide ends,
				// while iconEmail and the From line fetch information at once on a pool thread.
				// The chat case uses the ev captured at this bind.
				if (iconEmail.HasOnClickListeners == false)
				{
					EventHandler getInformationEventHandler = (sender, e) =>
					{
						if (((View)sender).Id == Resource.Id.chatIV)
						{
							context.RunOnUiThread(() => transitionHambugerMenuWidth(view, (View)sender, ev));
						}
						else
						{
							// Runs on a pool thread, because informationSelected blocks. The catch
							// keeps an exception on that thread from taking down the process, and
							// takes down the HUD it left up.
							ThreadPool.QueueUserWorkItem(state =>
							{
								try
								{
									informationSelected(view);
								}
								catch (System.Exception)
								{
									cancelInfoError();
								}
							});
						}
                    };
                    iconEmail.Click += getInformationEventHandler;
                    fromName.Click += getInformationEventHandler;
					chatIV.Click += getInformationEventHandler;
                    ((ViewTagHolder)view.Tag).getInformationEventHandler = getInformationEventHandler;
                }

				// Due-date editing is ignored in the done list. This delegate is not kept in the
				// tag.
				if (iconReminder.HasOnClickListeners == false)
				{
					EventHandler getDueDateEventHandler = (sender, e) =>
					{
						if (statusType != StatusTypes.Completed)
						{
							setDueDateSelected(view);
						}
					};
					iconReminder.Click += getDueDateEventHandler;
				}

				// The attachment arrow opens the conversation under the same menu-closed rule as
				// the status button.
				if (attachmentArrow.HasOnClickListeners == false)
				{
					EventHandler getChatEventHandler = (sender, e) =>
					{
						if (((RelativeLayout.LayoutParams)reminderMenuLL.LayoutParameters).LeftMargin != 0 && ((ViewTagHolder)view.Tag).animatingReminderMenu == false)
						{
							chatSelected(view);
						}
					};
					attachmentArrow.Click += getChatEventHandler;
					((ViewTagHolder)view.Tag).getChatEventHandler = getChatEventHandler;
				}

				// The hamburger, the chat icon and the reminder icon inside the slid menu all open
				// the reminder screen. The hamburger is set visible above only outside the done
				// list.
				if (iconTaskHambugerMenu.Visibility == ViewStates.Visible && iconTaskHambugerMenu.HasOnClickListeners == false)
				{
					EventHandler getReminderMenuEventHandler = (sender, e) =>
					{
						context.RunOnUiThread(() => setReminderSelected(view));
					};
					iconTaskHambugerMenu.Click += getReminderMenuEventHandler;
					iconChat.Click += getReminderMenuEventHandler;
					iconTaskReminderHambugerMenu.Click += getReminderMenuEventHandler;
					((ViewTagHolder)view.Tag).getMyTaskHambugerMenuEventHandler = getReminderMenuEventHandler;
				}

				// Both the posted-time text and the waiting icon show who assigned the task and
				// when.
				if (taskDate.HasOnClickListeners == false)
				{
					EventHandler getTaskCreatedEventHandler = (sender, e) =>
					{
						getTaskCreatedDetails(view);
					};
					taskDate.Click += getTaskCreatedEventHandler;
					((ViewTagHolder)view.Tag).waitingTaskCreated = getTaskCreatedEventHandler;
				}

				if (iconWaitingTaskCreated.HasOnClickListeners == false)
				{
					EventHandler iconWaitingTaskCreatedEventHandler = (sender, e) =>
					{
						getTaskCreatedDetails(view);
					};
					iconWaitingTaskCreated.Click += iconWaitingTaskCreatedEventHandler;
					((ViewTagHolder)view.Tag).iconWaitingTaskCreated = iconWaitingTaskCreatedEventHandler;
				}

				// Computed once per bind and captured by the category delegate. A category missing
				// from the user's list leads to the add-or-change question, while an empty or
				// listed category goes straight to the picker.
				bool isInCategoriesList = MyPagerAdapterDRADERIO.mainActivity.isCategoryInCategoryList(ev.taskCategory);

				EventHandler iconAddTaskCategoryEventHandler = (sender, e) =>
				{
					if (isInCategoriesList == true || string.IsNullOrEmpty(ev.taskCategory))
					{
						showCategoriesDialog(ev);
					}
					else
					{
						addTaskcategoryQuestion(view, isInCategoriesList, iconAddTaskCategory);
					}
				};
				// The same delegate is wired to the add icon, the category text and the category
				// icon, and each is stored in its own tag field.
				if(iconAddTaskCategory.HasOnClickListeners == false)
				{
					iconAddTaskCategory.Click += iconAddTaskCategoryEventHandler;
					((ViewTagHolder)view.Tag).iconAddTaskCategory = iconAddTaskCategoryEventHandler;
				}

				// The add icon shows only for a set category that is not in the user's list. For
				// example, 'Work' with the list [Home] shows it, while 'Home' or an empty category
				// hides it.
				if (!string.IsNullOrEmpty(ev.taskCategory))
				{
					if (!isInCategoriesList)
					{
						iconAddTaskCategory.Visibility = ViewStates.Visible;
					}
					else
					{
						iconAddTaskCategory.Visibility = ViewStates.Gone;
					}
				}
				else
				{
					iconAddTaskCategory.Visibility = ViewStates.Gone;
				}

				if (taskCategory.HasOnClickListeners == false)
				{
					taskCategory.Click += iconAddTaskCategoryEventHandler;
					((ViewTagHolder)view.Tag).taskCategory = iconAddTaskCategoryEventHandler;
				}

				if (iconTaskCategory.HasOnClickListeners == false)
				{
					iconTaskCategory.Click += iconAddTaskCategoryEventHandler;
					((ViewTagHolder)view.Tag).iconTaskCategory = iconAddTaskCategoryEventHandler;
				}
				iconTaskCategory.SetColorFilter(context.Resources.GetColor(Resource.Color.draderio_green));
			}
			catch(System.Exception)
			{
				// App was somehow moved to the background and the inflate failed, just need to recover and exit immediately
			}
			return view;
        }

		/// <summary>
		/// Asks whether to add the task's category to the user's list or to choose another. The
		/// radios set addCategory. OK adds the category when add is chosen and opens the category
		/// picker when change is chosen or the add row was hidden. Utils.selectedTaskcategory is
		/// reset to 0, and showCategoriesDialog falls back to it when the category is not found.
		/// </summary>
		private void addTaskcategoryQuestion(View view, bool isInCategoriesList, ImageView iconAddTaskCategory)
		{
			bool addCategory = true;
			Utils.selectedTaskcategory = 0;

			int listItemPosition = ((ViewTagHolder)view.Tag).listItemPosition;
			Note ev = DataManager.getMyData(statusType, listItemPosition);

			View categoryDoYouWantTo = context.LayoutInflater.Inflate(Resource.Layout.share_task_video_options, null);
			TextView categoryQuestion = categoryDoYouWantTo.FindViewById<TextView>(Resource.Id.captionTitle);
			// The question names the current category; with no category the remove wording is
			// shown instead.
			if (!string.IsNullOrEmpty(ev.taskCategory))
			{
				categoryQuestion.SetText(Html.FromHtml(string.Format(Android.App.Application.Context.Resources.GetString(Resource.String.task_category_question), ev.taskCategory)), TextView.BufferType.Spannable);
			}
			else
			{
				categoryQuestion.SetText(Html.FromHtml(Android.App.Application.Context.Resources.GetString(Resource.String.task_category_question_remove)), TextView.BufferType.Spannable);
			}

			ImageView taskAddCategoryRadio = categoryDoYouWantTo.FindViewById<ImageView>(Resource.Id.taskAddCategoryRadio);
			TextView taskAddCategoryText = categoryDoYouWantTo.FindViewById<TextView>(Resource.Id.taskAddCategoryText);

			ImageView taskChangeCategoryRadio = categoryDoYouWantTo.FindViewById<ImageView>(Resource.Id.taskChangeCategoryRadio);
			TextView taskChangeCategoryText = categoryDoYouWantTo.FindViewById<TextView>(Resource.Id.taskChangeCategoryText);

			LinearLayout changeCategoryTopLL = categoryDoYouWantTo.FindViewById<LinearLayout>(Resource.Id.changeCategoryLL);
			LinearLayout addCategoryTopLL = categoryDoYouWantTo.FindViewById<LinearLayout>(Resource.Id.addCategoryLL);

			// When the add row is hidden, change is preselected and addCategory starts false, so
			// OK opens the picker.
			showHideAddChangeCategoryRadios(ev, isInCategoriesList, addCategoryTopLL, changeCategoryTopLL, taskChangeCategoryRadio, taskChangeCategoryText);
			if (addCategoryTopLL.Visibility == ViewStates.Gone)
			{
				changeCategoryRadioSelected(taskAddCategoryRadio, taskChangeCategoryRadio);
				addCategory = false;
			}

			// These delegates write the addCategory local captured from this method, and the OK
			// button reads it only when pressed, so the last radio tapped wins.
			EventHandler addCatSelectEvent = null; 
			addCatSelectEvent = (sender, e) =>
			{
				taskAddCategoryRadio.SetImageResource(Resource.Drawable.feedback_checkbox_on);
				taskChangeCategoryRadio.SetImageResource(Resource.Drawable.feedback_checkbox_off);
				addCategory = true;
			};
			taskAddCategoryRadio.Click += addCatSelectEvent;
			taskAddCategoryText.Click += addCatSelectEvent;

			EventHandler changeCatSelectEvent = null; 
			changeCatSelectEvent = (sender, e) =>
			{
				changeCategoryRadioSelected(taskAddCategoryRadio, taskChangeCategoryRadio);
				addCategory = false;
			};
			taskChangeCategoryRadio.Click += changeCatSelectEvent;
			taskChangeCategoryText.Click += changeCatSelectEvent;

			AlertDialog.Builder builder = new AlertDialog.Builder(context, Resource.Style.DRADERIOAlert);
			builder
					.SetPositiveButton("OK", (senderAlert, args) =>
					{
						// Adding goes through the interface member, which skips a name already
						// present ignoring case. The main activity's category names are then
						// reloaded and this tab is redrawn.
						if (addCategory == true)
						{
							((ITaskCategoriesManager)this).addTaskCategory(ev.taskCategory, string.Empty);
							MyPagerAdapterDRADERIO.mainActivity.loadCategoryNames();
							((ITaskCategoriesManager)this).categoryUpdated();
							iconAddTaskCategory.Visibility = ViewStates.Gone;
							Utils.generalMessageDialog(context, "The category has been added to your categories list.", "TaskMessenger");
						}
						if (addCategory == false || addCategoryTopLL.Visibility == ViewStates.Gone)
						{
							showCategoriesDialog(ev);
						}
					});

			// Cancel does nothing beyond closing the dialog.
			builder.SetNegativeButton(context.Resources.GetString(Resource.String.cancel), (senderAlert, args) =>
			{
			});

			AlertDialog dialog = builder.Create();
			dialog.SetView(categoryDoYouWantTo);
			dialog.Show();
			// After Show the window is set to the screen width minus 5 dp and keeps its height.
			dialog.Window.SetLayout(Application.Context.Resources.DisplayMetrics.WidthPixels - Utils.pxFromDP(5), dialog.Window.Attributes.Height);
		}

		/// <summary>
		/// Opens the category picker with the task's current category selected. The lookup ignores
		/// case: with the list [Home, Work] and category 'work' the loop stops at 1 and stores 1 in
		/// Utils.selectedTaskcategory. With no match, position reaches Count and the selection
		/// stored earlier is used instead.
		/// </summary>
		private void showCategoriesDialog(Note ev)
		{
			int position = 0;
			// A null or empty category is the "No Category" entry.
			string taskCategoryName = (string.IsNullOrEmpty(ev.taskCategory) ? context.Resources.GetString(Resource.String.label_no_task_category) : ev.taskCategory).ToLower();
			foreach (TaskCategoriesDetails tcd in Utils.taskCategoriesList)
			{
				if (tcd.categoryName.ToLower().Equals(taskCategoryName))
				{
					Utils.selectedTaskcategory = position;
					break;
				}
				position++;
			}
			if(position == Utils.taskCategoriesList.Count)
			{
				position = Utils.selectedTaskcategory;
			}
			categoryUI.ShowCatagoriesPopup(null, context, this, position, ev);
		}

		private void changeCategoryRadioSelected(ImageView taskAddCategoryRadio, ImageView taskChangeCategoryRadio)
		{
			taskAddCategoryRadio.SetImageResource(Resource.Drawable.feedback_checkbox_off);
			taskChangeCategoryRadio.SetImageResource(Resource.Drawable.feedback_checkbox_on);
		}

		private void showHideAddChangeCategoryRadios(Note ev, bool isInCategoriesList, LinearLayout addCategoryTopLL, LinearLayout changeCategoryTopLL, ImageView taskChangeCategoryRadio, TextView changeTextView)
		{
			if (string.IsNullOrEmpty(ev.taskCategory))
			{
				addCategoryTopLL.Visibility = ViewStates.Gone;
				changeTextView.Text = context.Resources.GetString(Resource.String.category_remove);
			}
			if (isInCategoriesList)
			{
				addCategoryTopLL.Visibility = ViewStates.Gone;
			}
		}

		private void getTaskCreatedDetails(View view)
		{
			int ListItemPosition = ((ViewTagHolder)view.Tag).listItemPosition;
			Note ev = DataManager.getMyData(statusType, ListItemPosition);
			var statusText = string.Format("Task assigned: \n\r\n{0} @ {1} by {2}.",
					Utils.getCustomFormattedDate(ev.datePosted, true),
					ev.datePosted.ToLocalTime().ToString(Utils.timeFormat, Utils.dateTimeCultureInfo),
					Utils.getNoteAuthorName(ev));

			Utils.generalMessageDialog(context, statusText, null);
		}

		/// <summary>
		/// The priority sits in the low two bits of rotation. For example, rotation 0x16 gives 0x16
		/// &amp; 3 = 2. A value matching none of the three constants leaves the icon as it was.
		/// </summary>
		private void setPriorityIcon(ImageView iv, int priority)
		{
			int p = priority & 0x3;
			if ((priority & 0x3) == NoteRotation.Normal)
			{
				iv.SetImageResource(Resource.Drawable.normal_priority_icon);
			}
			if (p == NoteRotation.Low)
			{
				iv.SetImageResource(Resource.Drawable.low_priority_icon);
			}
			if (p == NoteRotation.High)
			{
				iv.SetImageResource(Resource.Drawable.high_priority_icon);
			}
		}

		/// <summary>
		/// Opens the due-date screen with the row's position and the page it came from, done or my
		/// tasks. The result comes back to the activity under ActivityEventIDs.dueDateSet.
		/// </summary>
		public void setDueDateSelected(View view)
		{
			int ListItemPosition = ((ViewTagHolder)view.Tag).listItemPosition;
			Intent intent = null;
            intent = new Intent(context, typeof(SetDueDateActivity));
            intent.PutExtra("notePosition", ListItemPosition);

			if (statusType == StatusTypes.Completed)
				intent.PutExtra("pageSliderPosition", (int)PageSliderPosition.doneTasks);
			else
				intent.PutExtra("pageSliderPosition", (int)PageSliderPosition.MyTasks);

			context.StartActivityForResult(intent, (int)ActivityEventIDs.dueDateSet);
			context.OverridePendingTransition(Android.Resource.Animation.FadeIn, Android.Resource.Animation.FadeOut);
		}

		/// <summary>
		/// These controls belong to the shared row layout and have no use in these lists.
		/// </summary>
		private void hideAcceptRejectButtons(View view)
		{
			view.FindViewById<LinearLayout>(Resource.Id.imageAcceptLL).Visibility = ViewStates.Gone;
			view.FindViewById<LinearLayout>(Resource.Id.imageRejectLL).Visibility = ViewStates.Gone;
			view.FindViewById<ImageView>(Resource.Id.imageWaiting).Visibility = ViewStates.Gone;
		}

		/// <summary>
		/// Detaches the delegates stored in the tag from the same views GetView added them to, so a
		/// recycled row does not run actions for the note it showed before.
		/// </summary>
		private void removeDownloadTaskFileEventHandlers(View view)
        {
            EventHandler eventHandler = ((ViewTagHolder)view.Tag).downloadTaskFileEventHandler;
            if (eventHandler != null)
            {
                view.FindViewById<ImageView>(Resource.Id.imgStatus).Click -= eventHandler;
                view.FindViewById<TextView>(Resource.Id.noteTitle).Click -= eventHandler;
                view.FindViewById<TextView>(Resource.Id.pendingTaskCaption).Click -= eventHandler;
                view.FindViewById<ImageView>(Resource.Id.imgRecording).Click -= eventHandler;
                ((ViewTagHolder)view.Tag).downloadTaskFileEventHandler = null;
            }

            ImageView iv = view.FindViewById<ImageView>(Resource.Id.imgStatus);
            if (iv.Drawable != null)
            {
                Bitmap bm = ((BitmapDrawable)iv.Drawable).Bitmap;
            }

            eventHandler = ((ViewTagHolder)view.Tag).downloadPriorityEventHandler;
            if (eventHandler != null)
            {
                view.FindViewById<ImageView>(Resource.Id.priorityTextTaskID).Click -= eventHandler;
                view.FindViewById<ImageView>(Resource.Id.priorityImageTaskID).Click -= eventHandler;
                view.FindViewById<ImageView>(Resource.Id.priorityAudioTaskID).Click -= eventHandler;
            }

            eventHandler = ((ViewTagHolder)view.Tag).completedTaskFileEventHandler;
			if (eventHandler != null)
			{
				view.FindViewById<TextView>(Resource.Id.taskStatus).Click -= eventHandler;
                ((ViewTagHolder)view.Tag).completedTaskFileEventHandler = null;
            }

            eventHandler = ((ViewTagHolder)view.Tag).getInformationEventHandler;
            if (eventHandler != null)
            {
                view.FindViewById<ImageView>(Resource.Id.iconEmail).Click -= eventHandler;
				// getInformationEventHandler was added to fromName, which is the view found by the
				// taskDate id.
				view.FindViewById<TextView>(Resource.Id.taskDate).Click -= eventHandler;
				view.FindViewById<ImageView>(Resource.Id.chatIV).Click -= eventHandler;
                ((ViewTagHolder)view.Tag).getInformationEventHandler = null;
            }

            eventHandler = ((ViewTagHolder)view.Tag).getChatEventHandler;
			if (eventHandler != null)
			{
				view.FindViewById<ImageView>(Resource.Id.attachmentArrowRight).Click -= eventHandler;
				((ViewTagHolder)view.Tag).getChatEventHandler = null;
			}

			eventHandler = ((ViewTagHolder)view.Tag).getMyTaskHambugerMenuEventHandler;
			if (eventHandler != null)
			{
				view.FindViewById<ImageView>(Resource.Id.iconTaskHambugerMenu).Click -= eventHandler;
				view.FindViewById<ImageView>(Resource.Id.iconChat).Click -= eventHandler;
				view.FindViewById<ImageView>(Resource.Id.iconTaskReminderHambugerMenu).Click -= eventHandler;
				((ViewTagHolder)view.Tag).getMyTaskHambugerMenuEventHandler = null;
			}

			eventHandler = ((ViewTagHolder)view.Tag).waitingTaskCreated;
            if (eventHandler != null)
            {
                // waitingTaskCreated was added to taskDate, which is the view found by the
                // userName id.
                view.FindViewById<TextView>(Resource.Id.userName).Click -= eventHandler;
                ((ViewTagHolder)view.Tag).waitingTaskCreated = null;
            }

            eventHandler = ((ViewTagHolder)view.Tag).iconWaitingTaskCreated;
            if (eventHandler != null)
            {
                view.FindViewById<ImageView>(Resource.Id.iconWaitingTaskCreated).Click -= eventHandler;
                ((ViewTagHolder)view.Tag).iconWaitingTaskCreated = null;
            }

			eventHandler = ((ViewTagHolder)view.Tag).taskCategory;
			if (eventHandler != null)
			{
				view.FindViewById<TextView>(Resource.Id.doingTaskCategory).Click -= eventHandler;
				((ViewTagHolder)view.Tag).taskCategory = null;
			}

			eventHandler = ((ViewTagHolder)view.Tag).iconTaskCategory;
			if (eventHandler != null)
			{
				view.FindViewById<ImageView>(Resource.Id.iconTaskCategory).Click -= eventHandler;
				((ViewTagHolder)view.Tag).iconTaskCategory = null;
			}

			eventHandler = ((ViewTagHolder)view.Tag).iconAddTaskCategory;
			if (eventHandler != null)
			{
				view.FindViewById<ImageView>(Resource.Id.iconAddTaskCategory).Click -= eventHandler;
				((ViewTagHolder)view.Tag).iconAddTaskCategory = null;
			}
		}

        /// <summary>
        /// Opens the due-date screen for the note at the row's current position.
        /// </summary>
        public void swapDateFormat(View view)
        {
			int listItemPosition = ((ViewTagHolder)view.Tag).listItemPosition;
			Note ev = DataManager.getMyData(statusType, listItemPosition);

            int daysToExpiration = (ev.expirationDate - DateTime.UtcNow).Days;

            setDueDateSelected(view);
		}

		/// <summary>
		/// Fills the due-date area from expirationDate and the format stored for the note. ts.Days
		/// below 17885 counts as a set due date. A past date is shown as its absolute distance in
		/// red with the overdue title, and a future one in dark green with the time-remaining
		/// title. The Date format hides the title and shows the date and local time. CountDown
		/// shows the title, and 1 day 3 h 20 min left prints as ' 1d 3h 20m  ', or ' 3h 20m  ' when
		/// less than a day is left.
		/// </summary>
		private void formatDateView(Note ev, View view)
		{
			TextView pendingTitle = view.FindViewById<TextView>(Resource.Id.pendingTaskTitle);
            NoteDisplayProperties ndp = FFNDB.getNoteDisplayProperties(ev.footNotePrimaryKey);
			TextView pendingExpirationDate = view.FindViewById<TextView>(Resource.Id.pendingTaskExpirationDate);

			// TimeSpan.Days truncates toward zero, so a date 10 hours past gives Days 0 and still
			// passes this check; the sign of Ticks decides overdue.
			TimeSpan ts = ev.expirationDate - DateTime.UtcNow;
            if (ts.Days < 17885)
            {
                view.FindViewById<ImageView>(Resource.Id.iconDueDate).Visibility = ViewStates.Visible;
                if (ts.Ticks < 0)
                {
                    ts = ts.Duration();
                    pendingExpirationDate.SetTextColor(context.Resources.GetColor(Resource.Color.app_red_color));
                    pendingTitle.Text = context.Resources.GetString(Resource.String.task_overdue);
                }
                else
                {
                    pendingExpirationDate.SetTextColor(context.Resources.GetColor(Resource.Color.draderio_dark_green_color));
                    pendingTitle.Text = context.Resources.GetString(Resource.String.task_time_remaining);
                }

				if (ndp.dueDateFormat == DueDateFormat.Date)
                {
					pendingTitle.Visibility = ViewStates.Gone;
                    string customFormattedDueDate = Utils.getCustomFormattedDueDate(ev.expirationDate, true);
                    pendingExpirationDate.Text = string.Format("{0} {1}  ", customFormattedDueDate, ev.expirationDate.ToLocalTime().ToString(Utils.timeFormat, Utils.dateTimeCultureInfo));
                }
				else if (ndp.dueDateFormat == DueDateFormat.CountDown)
				{
					pendingTitle.Visibility = ViewStates.Visible;
					if (ts.Days > 0)
                        pendingExpirationDate.Text = string.Format(" {0}d {1}h {2}m  ", ts.Days, ts.Hours, ts.Minutes);
					else
                        pendingExpirationDate.Text = string.Format(" {0}h {1}m  ", ts.Hours, ts.Minutes);
				}
			}
			else
			{
                view.FindViewById<ImageView>(Resource.Id.iconDueDate).Visibility = pendingTitle.Visibility = ViewStates.Gone;
				pendingExpirationDate.SetTextColor(Color.Black);
				pendingExpirationDate.Text = "Due date not set";
    		}

            // The reminder icon is tinted green only outside the done list.
            if (statusType != StatusTypes.Completed)
				view.FindViewById<ImageView>(Resource.Id.iconReminder).SetColorFilter(context.Resources.GetColor(Resource.Color.draderio_green));
		}


		private NoteDisplayProperties swapDateView(Note ev, View view)
		{
			TextView pendingTitle = view.FindViewById<TextView>(Resource.Id.pendingTaskTitle);
			NoteDisplayProperties ndp = FFNDB.getNoteDisplayProperties(ev.footNotePrimaryKey);
			TextView pendingExpirationDate = view.FindViewById<TextView>(Resource.Id.pendingTaskExpirationDate);

			TimeSpan ts = ev.expirationDate - DateTime.UtcNow;
            if (ts.Ticks < 0)
			{
                ts = ts.Duration();
				pendingExpirationDate.SetTextColor(context.Resources.GetColor(Resource.Color.app_red_color));
				pendingTitle.Text = context.Resources.GetString(Resource.String.task_overdue);
			}
			else
			{
				pendingExpirationDate.SetTextColor(context.Resources.GetColor(Resource.Color.draderio_dark_green_color));
				pendingTitle.Text = context.Resources.GetString(Resource.String.task_time_remaining);
			}

			if (ndp.dueDateFormat == DueDateFormat.CountDown)
            {
				ndp.dueDateFormat = DueDateFormat.Date;
				pendingTitle.Visibility = ViewStates.Gone;
				string customFormattedDueDate = Utils.getCustomFormattedDueDate(ev.expirationDate, true);
				pendingExpirationDate.Text = string.Format("{0} {1}  ", customFormattedDueDate, ev.expirationDate.ToLocalTime().ToString(Utils.timeFormat, Utils.dateTimeCultureInfo));
			}
			else if (ndp.dueDateFormat == DueDateFormat.Date)
			{
				ndp.dueDateFormat = DueDateFormat.CountDown;
				pendingTitle.Visibility = ViewStates.Visible;
				if (ts.Days > 0)
					pendingExpirationDate.Text = string.Format(" {0}d {1}h {2}m  ", ts.Days, ts.Hours, ts.Minutes);
				else
					pendingExpirationDate.Text = string.Format(" {0}h {1}m  ", ts.Hours, ts.Minutes);
			}

            return ndp;
		}

        /// <summary>
        /// Puts the note and the row's views into ViewTaskParcel for the viewer, then opens
        /// ViewTaskActivity for audio or ViewImageTaskActivity for image, video and text.
        /// </summary>
        public void viewSelected(View view)
        {
            int position = ((ViewTagHolder)view.Tag).listItemPosition;
            Note ev = DataManager.getMyData(statusType, position);

			ViewTaskParcel.viewTaskFactory(ev, view.FindViewById<LinearLayout>(Resource.Id.taskListLayoutLL), view, context, null);

            Intent intent = null;
            if (ev.footNoteFileType == FootNote.FileTypeAudio)
                intent = new Intent(context, typeof(ViewTaskActivity));
            if (ev.footNoteFileType == FootNote.FileTypeImage || ev.footNoteFileType == FootNote.FileTypeVideo || ev.footNoteFileType == FootNote.FileTypeText)
                intent = new Intent(context, typeof(ViewImageTaskActivity));

            context.StartActivity(intent);
            context.OverridePendingTransition(Android.Resource.Animation.FadeIn, Android.Resource.Animation.FadeOut);
        }

		public void chatSelected(View view)
		{
			int position = ((ViewTagHolder)view.Tag).listItemPosition;
			Note ev = DataManager.getMyData(statusType, position);

			Intent intent = null;
			intent = new Intent(context, typeof(TaskConversationActivity));
			intent.PutExtra("ConversationKey", ev.conversationKey);

			context.StartActivity(intent);
			context.OverridePendingTransition(Android.Resource.Animation.FadeIn, Android.Resource.Animation.FadeOut);
		}

        /// <summary>
        /// Blocks its thread, so it is run off the UI thread. It shows the HUD, waits for the
        /// server's status list and then Utils.mainUIActivityDelay more, and stops if the HUD was
        /// cancelled. Server results are normalized and saved, and an empty server result falls
        /// back to the locally stored statuses. With statuses it opens TaskInfoActivity; without
        /// any it shows an error HUD for 2.5 s.
        /// </summary>
        public void informationSelected(View view)
        {
            // A new source for each call, which ShowHUD's cancel callback reaches through the
            // field.
            cancelationTokenSource = new CancellationTokenSource();
            context.RunOnUiThread(() => 
            {
			    ShowHUD();
            });

			int listItemPosition = ((ViewTagHolder)view.Tag).listItemPosition;
			Note ev = DataManager.getMyData(statusType, listItemPosition);

			List <UserStatus> userStatusList = null;
			
			// GetAwaiter().GetResult() waits synchronously and rethrows the task's own exception
			// rather than an AggregateException.
			userStatusList = API.getAllStatusForNote(ev).GetAwaiter().GetResult();

			System.Threading.Thread.Sleep(Utils.mainUIActivityDelay);

            if (!cancelationTokenSource.IsCancellationRequested)
            {
				if (userStatusList.Count > 0)
				{
					Utils.normalizeStatusValues(userStatusList);
					saveDeliveryStatus(userStatusList, ev);
				}
				else
				{
					userStatusList = Utils.getDeliveryStatusLocal(ev);
				}

				if (userStatusList.Count > 0)
				{
					// Unless the current user takes part as sender or the task was reassigned, the
					// owner's entry and entries without a user name are dropped. TaskInfoParcel
					// receives the data on this thread before TaskInfoActivity is started.
					if (FFNDB.isParticipatingSender(ev.footNotePrimaryKey) == false && ev.footNoteSubType != (int)FootNoteSubType.Reassigned)
					{
						removeTaskOwnerFromList(ev, userStatusList);
					}
					Android.Content.Intent intent = null;
					TaskInfoParcel.taskInfoParcelFactory(ev, view, context, userStatusList);

					context.RunOnUiThread(() =>
					{
						DismissHUD();
					});

					intent = new Android.Content.Intent(context, typeof(TaskInfoActivity));
					context.StartActivity(intent);
					context.OverridePendingTransition(Android.Resource.Animation.FadeIn, Android.Resource.Animation.FadeOut);
				}
				else
				{
					context.RunOnUiThread(() =>
					{
						// Both callbacks passed to the error HUD dismiss it through
						// cancelInfoError.
						AndHUD.Shared.ShowErrorWithStatus(context, Android.App.Application.Context.Resources.GetString(Resource.String.info_service_data_error), MaskType.Black, TimeSpan.FromSeconds(2.5), () =>
						{
							cancelInfoError();
						}, () =>
						{
							cancelInfoError();
						});
					});
				}
            }
        }

		/// <summary>
		/// Walks the list in place. An entry with a null userName is removed and i steps back so
		/// the shifted entry is checked too. The first entry whose user key matches the note's user
		/// key is removed and the walk stops. For example, [null, owner, B] loses index 0, then the
		/// owner now at 0, and ends as [B].
		/// </summary>
		private void removeTaskOwnerFromList(Note ev, List<UserStatus> userStatusList)
		{
			for (int i = 0; i < userStatusList.Count; i++)
			{
				UserStatus us = userStatusList[i];
				if (us.userName == null)
				{
					userStatusList.RemoveAt(i);
					i--;
				}
				else if (us.draderioUserFK.Equals(ev.userPrimaryKey))
				{
					userStatusList.RemoveAt(i);
					break;
				}
			}
		}

		private void cancelInfoError()
		{
			context.RunOnUiThread(() =>
			{
				DismissHUD();
			});
		}

        /// <summary>
        /// The branch depends only on whether the current user authored the note, so every entry
        /// takes the same path. For someone else's note each status is stored as a delivery row;
        /// for the user's own note the active note's status is updated per recipient.
        /// </summary>
        private void saveDeliveryStatus(List<UserStatus> userStatusList, Note ev)
        {
            foreach (UserStatus us in userStatusList)
            {
                if (Utils.currentUser.userPrimaryKey != ev.userPrimaryKey)
                    FFNDB.insertDeliveryStatus(us);
                else
                    FFNDB.updateActiveNoteStatusPK(us.status, us.footNotePrimaryKey, us.draderioUserFK, us.updateDate);
            }
        }

        /// <summary>
        /// Sets the title and its container together and clears the title text, so a recycled row
        /// never shows the previous note's text.
        /// </summary>
        private void HideShowTextView(ViewStates viewStates, TextView noteTitle, LinearLayout pendingTextLL)
        {
            pendingTextLL.Visibility = noteTitle.Visibility = viewStates;
            noteTitle.Text = string.Empty;
        }

        private void HideShowWaveformView(ViewStates viewStates, ImageView imgAudioWaveform, LinearLayout pendingRelativeLL)
        {
            imgAudioWaveform.Visibility = pendingRelativeLL.Visibility = viewStates;
        }

        /// <summary>
        /// Also resets the rotation so no earlier rotation carries over to this row.
        /// </summary>
        private void HideShowImageView(ViewStates viewStates, ImageView imgStatus, LinearLayout pendingNoImageLL)
        {
            imgStatus.Visibility = pendingNoImageLL.Visibility = viewStates;
            imgStatus.Rotation = 0;
        }

		/// <summary>
		/// Handles the status button. In the done list the task is set back to accepted locally and
		/// on the server in the background, and then, because the mode is not Accepted, the row
		/// collapses and its reminder is cancelled. In Accepted mode the status menu opens instead.
		/// Any other mode collapses the row directly.
		/// </summary>
		public void completedSelected(View view, TextView taskDone)
		{
			int listItemPosition = ((ViewTagHolder)view.Tag).listItemPosition;
			Note ev = DataManager.getMyData(statusType, listItemPosition);

            if (statusType == StatusTypes.Completed)
            {
                FFNDB.updateActiveNoteAcceptStatus(StatusTypes.Accepted, ev.footNotePrimaryKey);
                ev.statusType = StatusTypes.Accepted;

				// Server errors are discarded, and the local change stays either way.
				Task.Run(() =>
                {
                    try
                    {
                        API.acceptNoteConversationKey(ev.conversationKey);
                    }
                    catch (System.Exception)
                    {
                    }
                });
            }

            if (statusType == StatusTypes.Accepted)
            {
                launchTaskStatusMenu(taskDone, ev, view);
			}
			else
            {
                transitionTaskHeight(view.FindViewById<LinearLayout>(Resource.Id.taskListLayoutLL), 0);

				SetReminderActivity.removeFromAlarmManager(Android.App.Application.Context, ev.conversationKey);
                FFNDB.deleteReminder(ev.conversationKey);
			}
		}


		/// <summary>
		/// Collapses a row. It shows a HUD naming the new state, then after startDelay animates the
		/// height from its current value to 1 px with a decelerating curve. At the end it sets the
		/// height to 0, reloads the lists and the badge, and dismisses the HUD. The tab the task
		/// moves to blinks as the animation starts.
		/// </summary>
		private void transitionTaskHeight(LinearLayout taskMainWindow, long startDelay)
		{
			int taskMainWindowHeight = taskMainWindow.Height;
			int finalHeight = 1;
			int[] pos = new int[2];
			taskMainWindow.GetLocationInWindow(pos);

			if (statusType == StatusTypes.Accepted)
			{
                MyPagerAdapterDRADERIO.mainActivity.RunOnUiThread(() =>
                {
                    AndHUD.Shared.Show(taskMainWindow.Context, Android.App.Application.Context.Resources.GetString(Resource.String.accept_status_accepted), -1, MaskType.Black);
                });
			}
			if (statusType == StatusTypes.Completed)
			{
                MyPagerAdapterDRADERIO.mainActivity.RunOnUiThread(() =>
                {
                    AndHUD.Shared.Show(taskMainWindow.Context, Android.App.Application.Context.Resources.GetString(Resource.String.accept_status_done), -1, MaskType.Black);
                });
			}

			ValueAnimator animator = ValueAnimator.OfInt(taskMainWindowHeight, finalHeight);
			animator.SetDuration((long)Utils.rollupAdapterFadeDuration);
			animator.StartDelay = startDelay;
			animator.SetInterpolator(new DecelerateInterpolator(Utils.rollupAdapterDecelerateInterpolator));
			animator.Update += (sender, e) =>
			{
				ViewGroup.LayoutParams layoutParams = taskMainWindow.LayoutParameters;
				layoutParams.Height = (int)animator.AnimatedValue;
				taskMainWindow.LayoutParameters = layoutParams;
			};
			// The data is reloaded only after the row has collapsed; GetView restores the
			// WrapContent height when the row is reused.
			animator.AnimationEnd += (d, e) =>
			{
				taskMainWindow.LayoutParameters.Height = 0;
                animCompleted();
                if (statusType == StatusTypes.Accepted || statusType == StatusTypes.Completed)
				{
					AndHUD.Shared.Dismiss(taskMainWindow.Context);
				}
			};

			animator.Start();
			if (statusType == StatusTypes.Accepted)
			{
				MyPagerAdapterDRADERIO.blinkTabText((int)PageSliderPosition.doneTasks);
			}
			if (statusType == StatusTypes.Completed)
			{
				MyPagerAdapterDRADERIO.blinkTabText((int)PageSliderPosition.MyTasks);
			}
		}

        /// <summary>
        /// Reloads both DataManager lists and refreshes the launcher badge count.
        /// </summary>
        private void animCompleted()
        {
            DataManager.LoadMyTaskAndMyCompletedData();
            Xamarin.ShortcutBadger.ShortcutBadger.SetBadge(context);
        }

        /// <summary>
        /// Shows a HUD with a cancel callback. Cancelling calls cancelDownload, which cancels the
        /// current source so informationSelected skips its result.
        /// </summary>
        private void ShowHUD()
        {
            AndHUD.Shared.Show(context, Android.App.Application.Context.Resources.GetString(Resource.String.info_info_fetch_data), progressUpdate, MaskType.Clear, null, null, true, () =>
            {
                cancelDownload();
            });
        }

        private void DismissHUD()
        {
            AndHUD.Shared.Dismiss();
        }

        private void cancelDownload()
        {
            cancelationTokenSource.Cancel();
            context.RunOnUiThread(() =>
            {
                DismissHUD();
            });
        }

		/// <summary>
		/// Slides the reminder menu by animating its left margin. A nonzero margin means the menu
		/// is off screen, and it slides in from the screen width + 1 (1081 on a 1080 px screen) to
		/// 0 over 0.8 of rollupAdapterFadeDuration. A zero margin slides it out to that width over
		/// half the duration. Taps during an animation are ignored through animatingReminderMenu.
		/// </summary>
		private void transitionHambugerMenuWidth(View view, View imageViewSender, Note ev)
		{
			ValueAnimator animator = null;
			DisplayMetrics displaymetrics = new DisplayMetrics();
			context.WindowManager.DefaultDisplay.GetMetrics(displaymetrics);
			int fullWidth = displaymetrics.WidthPixels + 1;
			int finalWidth = 0;
			long startDelay = 0;

			LinearLayout reminderMenueLL = view.FindViewById<LinearLayout>(Resource.Id.reminderMenuLL);
			if (((ViewTagHolder)view.Tag).animatingReminderMenu == true)
			{
				return;
			}

			if (FFNDB.getReminder(ev.conversationKey) != null)
			{
				view.FindViewById<ImageView>(Resource.Id.iconTaskReminderHambugerMenu).SetImageResource(Resource.Drawable.icon_menu_reminder_red);
			}
			else
			{
				view.FindViewById<ImageView>(Resource.Id.iconTaskReminderHambugerMenu).SetImageResource(Resource.Drawable.icon_menu_reminder);
			}

			((ViewTagHolder)view.Tag).animatingReminderMenu = true;

			RelativeLayout.LayoutParams llParams = (RelativeLayout.LayoutParams)reminderMenueLL.LayoutParameters;
			if (llParams.LeftMargin != 0)
			{
				animator = ValueAnimator.OfInt(fullWidth, finalWidth);
			}
			else
			{
				animator = ValueAnimator.OfInt(finalWidth, fullWidth);
			}
			animator.SetDuration((long)(Utils.rollupAdapterFadeDuration * 0.8));
			animator.StartDelay = startDelay;
			if (llParams.LeftMargin != 0)
			{
				animator.SetInterpolator(new DecelerateInterpolator(Utils.rollupAdapterDecelerateInterpolator));
			}
			else
			{
				// When sliding out, a sender other than chatIV acts at once, while chatIV acts
				// only after the slide ends.
				if (imageViewSender.Id != Resource.Id.chatIV)
				{
					menuRolloutCompleted(view, imageViewSender);
				}
				animator.SetDuration((long)(Utils.rollupAdapterFadeDuration * 0.5));
			}
			animator.Update += (sender, e) =>
			{
				llParams = (RelativeLayout.LayoutParams)reminderMenueLL.LayoutParameters;
				llParams.LeftMargin = (int)animator.AnimatedValue;
				reminderMenueLL.LayoutParameters = llParams;
			};
			animator.AnimationEnd += (d, e) =>
			{
				((ViewTagHolder)view.Tag).animatingReminderMenu = false;
				if (imageViewSender.Id == Resource.Id.chatIV)
				{
					menuRolloutCompleted(view, imageViewSender);
				}
			};

			animator.Start();
		}

		/// <summary>
		/// Clears the animation flag and runs the sender's action: the reminder icon opens the
		/// reminder screen, and chatIV fetches task information on a pool thread, where any
		/// exception is discarded.
		/// </summary>
		private void menuRolloutCompleted(View view, View imageViewSender)
		{
			((ViewTagHolder)view.Tag).animatingReminderMenu = false;
			if (imageViewSender.Id == Resource.Id.iconTaskReminderHambugerMenu)
			{
				setReminderSelected(view);
			}
			if (imageViewSender.Id == Resource.Id.chatIV)
			{
                ThreadPool.QueueUserWorkItem(state =>
	               {
		               try
		               {
			               informationSelected(view);
		               }
		               catch (System.Exception)
		               {
		               }
	               });
			}
		}

		/// <summary>
		/// Opens the reminder screen for the row's note with the MyTasks page. The result comes
		/// back under ActivityEventIDs.reminderSet.
		/// </summary>
		public void setReminderSelected(View view)
		{
			int listItemPosition = ((ViewTagHolder)view.Tag).listItemPosition;
			Note ev = DataManager.getMyData(statusType, listItemPosition);

            Android.Content.Intent intent = null;
            intent = new Android.Content.Intent(context, typeof(SetReminderActivity));
            intent.PutExtra("notePosition", listItemPosition);

			intent.PutExtra("pageSliderPosition", (int)PageSliderPosition.MyTasks);

			context.StartActivityForResult(intent, (int)ActivityEventIDs.reminderSet);
			context.OverridePendingTransition(Android.Resource.Animation.FadeIn, Android.Resource.Animation.FadeOut);
        }

		public void showPriorityOptionsDialog(View view, View anchorView)
        {
            int[] viewLocation = new int[2];
            anchorView.GetLocationOnScreen(viewLocation);
            System.Drawing.Point viewLocationPoint = new System.Drawing.Point(viewLocation[0], viewLocation[1]);
            ShowPriorityPopup(viewLocationPoint, view);
        }

		/// <summary>
		/// Builds a popup with low, normal and high choices and highlights the note's current
		/// priority. On a choice it writes the bits, updates the row's icons, saves locally, and
		/// posts the change in the background when the current user authored the original note. The
		/// popup sits 10 dp from the left and 25 dp below the anchor's top.
		/// </summary>
		void ShowPriorityPopup(System.Drawing.Point p, View view)
		{
			View layout = context.LayoutInflater.Inflate(Resource.Layout.change_priority_menu, null);

            int listItemPosition = ((ViewTagHolder)view.Tag).listItemPosition;
            // Reads from the my-tasks list; GetView wires this popup only outside the done list.
            Note ev = DataManager.getMyTasksData(listItemPosition);

			PopupWindow priorityPopup = new PopupWindow(context);
            priorityPopup.ContentView = layout;

            priorityPopup.Width = ViewGroup.LayoutParams.WrapContent;
            priorityPopup.Height = ViewGroup.LayoutParams.WrapContent;
            priorityPopup.Focusable = true;
            // Slide and fade transitions and the elevation are set only on API 23 and later.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
            {
                priorityPopup.SetEnterTransition(new Slide());
                priorityPopup.SetExitTransition(new Android.Transitions.Fade());
            }
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
            {
                priorityPopup.Elevation = 40;
            }
            
            priorityPopup.InputMethodMode = InputMethod.NotNeeded;
            TextView lowPriorityID = layout.FindViewById<TextView>(Resource.Id.lowPriorityID);
            ImageView lowPriorityImageID = layout.FindViewById<ImageView>(Resource.Id.lowPriorityImageID);
            LinearLayout lowPriorityLL = layout.FindViewById<LinearLayout>(Resource.Id.lowPriorityLL);
			TextView normalPriorityID = layout.FindViewById<TextView>(Resource.Id.normalPriorityID);
            ImageView normalPriorityImageID = layout.FindViewById<ImageView>(Resource.Id.normalPriorityImageID);
            LinearLayout normalPriorityLL = layout.FindViewById<LinearLayout>(Resource.Id.normalPriorityLL);
            TextView highPriorityID = layout.FindViewById<TextView>(Resource.Id.highPriorityID);
            ImageView highPriorityImageID = layout.FindViewById<ImageView>(Resource.Id.highPriorityImageID);
            LinearLayout highPriorityLL = layout.FindViewById<LinearLayout>(Resource.Id.highPriorityLL);

			if ((ev.rotation & 0x03) == NoteRotation.Normal)
            {
                normalPriorityLL.SetBackgroundResource(Resource.Drawable.collect_circle_mid);
            }
            if ((ev.rotation & 0x03) == NoteRotation.Low)
            {
                lowPriorityLL.SetBackgroundResource(Resource.Drawable.pink_left_click);
            }
            if ((ev.rotation & 0x03) == NoteRotation.High)
            {
                highPriorityLL.SetBackgroundResource(Resource.Drawable.orange_right_click);
            }

            EventHandler prioritySelectEvent = (sender, e) =>
            {
                int priority = 0;
                priority = prioritySelected((View)sender, lowPriorityID, lowPriorityImageID, lowPriorityLL,
                    normalPriorityID, normalPriorityImageID, normalPriorityLL, highPriorityID, highPriorityImageID, highPriorityLL);
                // Writes the chosen priority into the low two bits of rotation and keeps every
                // higher bit. OR-ing with 3 sets both bits, then the mask clears them and puts
                // back priority. For example, rotation 0x15 with high (2) selected gives 0x15 | 3 =
                // 0x17, then 0x17 & 0xFFFFFFFE = 0x16.
                ev.rotation = (ev.rotation | 0x00000003) & (int)(0xFFFFFFFC | priority);
                setTaskPriorityUI(ev, view);
                FFNDB.updateActiveNotePriority(ev.rotation, ev.footNotePrimaryKey);
                if (Utils.currentUser.userPrimaryKey == FFNDB.getOriginalNoteUserPK(ev.conversationKey))
                {
                    Task.Run(() =>
                    {
                        API.postTaskPriorityChangeFromTaskAuthor(ev);
                    });
                }
                priorityPopup.Dismiss();
				// With priority sorting active, the user is asked whether to resort the list.
				if (DataManager.sortBy == DataManager.SortBy.Priority)
				{
					Utils.askResortTasks(context);
				}
			};

            lowPriorityID.Click += prioritySelectEvent;
            lowPriorityImageID.Click += prioritySelectEvent;
            normalPriorityID.Click += prioritySelectEvent;
            normalPriorityImageID.Click += prioritySelectEvent;
            highPriorityID.Click += prioritySelectEvent;
            highPriorityImageID.Click += prioritySelectEvent;

            lowPriorityImageID.SetImageResource(Resource.Drawable.low_priority_icon);
            normalPriorityImageID.SetImageResource(Resource.Drawable.normal_priority_icon);
            highPriorityImageID.SetImageResource(Resource.Drawable.high_priority_icon);

            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
            {
				priorityPopup.SetBackgroundDrawable(new ColorDrawable(Color.White));
            }
			else
				priorityPopup.SetBackgroundDrawable(new ColorDrawable(Color.Rgb(238,238,238)));
			priorityPopup.ShowAtLocation(layout, GravityFlags.Left | GravityFlags.Top, Utils.pxFromDP(10), p.Y + Utils.pxFromDP(25));
		}

		/// <summary>
		/// Matches the tapped view's id against each choice's text and icon, highlights the match
		/// and clears the other two backgrounds. An id that matches no choice returns Normal and
		/// changes nothing.
		/// </summary>
		private int prioritySelected(View sender, TextView lowPriorityID, ImageView lowPriorityImageID, LinearLayout lowPriorityLL, TextView normalPriorityID, ImageView normalPriorityImageID, LinearLayout normalPriorityLL, TextView highPriorityID, ImageView highPriorityImageID, LinearLayout highPriorityLL)
		{
			if (sender.Id == lowPriorityID.Id || sender.Id == lowPriorityImageID.Id)
			{

				lowPriorityLL.SetBackgroundResource(Resource.Drawable.pink_left_click);
                normalPriorityLL.SetBackgroundColor(Color.Transparent);
                highPriorityLL.SetBackgroundColor(Color.Transparent);
                return NoteRotation.Low;
			}
			if (sender.Id == normalPriorityID.Id || sender.Id == normalPriorityImageID.Id)
			{
				normalPriorityLL.SetBackgroundResource(Resource.Drawable.collect_circle_mid);
				lowPriorityLL.SetBackgroundColor(Color.Transparent);
				highPriorityLL.SetBackgroundColor(Color.Transparent);
				return NoteRotation.Normal;
			}
			if (sender.Id == highPriorityID.Id || sender.Id == highPriorityImageID.Id)
			{
				highPriorityLL.SetBackgroundResource(Resource.Drawable.orange_right_click);
				normalPriorityLL.SetBackgroundColor(Color.Transparent);
				lowPriorityLL.SetBackgroundColor(Color.Transparent);
				return NoteRotation.High;
			}
			return NoteRotation.Normal;
		}

		/// <summary>
		/// Sets all three priority icons, so whichever one the note's media type shows is up to
		/// date.
		/// </summary>
		private void setTaskPriorityUI(Note ev, View view)
		{
			if ((ev.rotation & 0x03) == NoteRotation.Normal)
			{
				view.FindViewById<ImageView>(Resource.Id.priorityTextTaskID).SetImageResource(Resource.Drawable.normal_priority_icon);
				view.FindViewById<ImageView>(Resource.Id.priorityAudioTaskID).SetImageResource(Resource.Drawable.normal_priority_icon);
				view.FindViewById<ImageView>(Resource.Id.priorityImageTaskID).SetImageResource(Resource.Drawable.normal_priority_icon);
			}
			if ((ev.rotation & 0x03) == NoteRotation.Low)
			{
				view.FindViewById<ImageView>(Resource.Id.priorityTextTaskID).SetImageResource(Resource.Drawable.low_priority_icon);
				view.FindViewById<ImageView>(Resource.Id.priorityAudioTaskID).SetImageResource(Resource.Drawable.low_priority_icon);
				view.FindViewById<ImageView>(Resource.Id.priorityImageTaskID).SetImageResource(Resource.Drawable.low_priority_icon);
			}
			if ((ev.rotation & 0x03) == NoteRotation.High)
			{
				view.FindViewById<ImageView>(Resource.Id.priorityTextTaskID).SetImageResource(Resource.Drawable.high_priority_icon);
				view.FindViewById<ImageView>(Resource.Id.priorityAudioTaskID).SetImageResource(Resource.Drawable.high_priority_icon);
				view.FindViewById<ImageView>(Resource.Id.priorityImageTaskID).SetImageResource(Resource.Drawable.high_priority_icon);
			}
		}

		int ITaskCategoriesManager.getTaskCategoryCount()
		{
			return Utils.taskCategoriesList.Count;
		}

		/// <summary>
		/// position must be within Utils.taskCategoriesList.
		/// </summary>
		TaskCategoriesDetails ITaskCategoriesManager.getTaskCategory(int position)
		{
			return Utils.taskCategoriesList[position];
		}

		/// <summary>
		/// Asks for confirmation. On delete, the category is removed by name from the database and
		/// at position from the shared list, then the main activity's names reload and the popup
		/// refreshes. position must still point at the same entry when the button is pressed.
		/// </summary>
		void ITaskCategoriesManager.deleteTaskCategory(int position, string categoryName)
		{
			AlertDialog.Builder builder = new AlertDialog.Builder(context, Resource.Style.DRADERIOAlert);
			builder.SetTitle(Application.Context.Resources.GetString(Resource.String.delete_category_dialog_title));
			builder.SetMessage(Html.FromHtml(string.Format(Application.Context.Resources.GetString(Resource.String.delete_category_dialog_messages), categoryName)));

			builder.SetPositiveButton(Resource.String.delete_category, (senderAlert, args) =>
			{
				FFNDB.deleteTaskCategory(Utils.taskCategoriesList[position].categoryName);
				Utils.taskCategoriesList.RemoveAt(position);
				MyPagerAdapterDRADERIO.mainActivity.loadCategoryNames();
				categoryUI.categoryListUpdated();
			});

			builder.SetNegativeButton(Resource.String.dialog_cancel, (senderAlert, args) =>
			{
			});

			Dialog dialog = builder.Create();
			dialog.Show();
			dialog.Window.SetLayout(Application.Context.Resources.DisplayMetrics.WidthPixels - Utils.pxFromDP(5), dialog.Window.Attributes.Height);
		}

		/// <summary>
		/// Adds a category unless one with the same name, ignoring case, exists; in that case it
		/// returns before touching the UI or the database. The list is then sorted and each item's
		/// position set to its index, 0 to n-1.
		/// </summary>
		void ITaskCategoriesManager.addTaskCategory(string taskCategoryName, string taskCategorydescription)
		{
			TaskCategoriesDetails tcd = new TaskCategoriesDetails { categoryName = taskCategoryName, categoryDescription = taskCategorydescription };
			if (taskCategoryName != null)
			{
				string taskCategoryNameLowerCase = taskCategoryName.ToLower();
				foreach (TaskCategoriesDetails item in Utils.taskCategoriesList)
				{
					if (item.categoryName.ToLower().Equals(taskCategoryNameLowerCase))
					{
						return;
					}
				}

				Utils.taskCategoriesList.Add(tcd);

				Utils.sortTaskCategories(Utils.taskCategoriesList);
				int i = 0;
				foreach(TaskCategoriesDetails item in Utils.taskCategoriesList)
				{
					item.position = i;
					i++;
				}
			}

			categoryUI.categoryListUpdated();

			FFNDB.insertTaskCategory(tcd);
		}

		/// <summary>
		/// Stores the chosen index and sets the note's category. Choosing the default category
		/// stores an empty string, which GetView shows as the default label. When the current user
		/// authored the note, the managing copy gets the same category. The database is then
		/// updated and the tab redrawn.
		/// </summary>
		void ITaskCategoriesManager.setSelectedTaskCategory(int position, Note ev)
		{
			Utils.selectedTaskcategory = position;

			TaskCategoriesDetails tcd = ((ITaskCategoriesManager)this).getTaskCategory(Utils.selectedTaskcategory);
			if (tcd.categoryName.ToLower().Equals(context.Resources.GetString(Resource.String.category_default).ToLower()))
			{
				ev.taskCategory = string.Empty;
			}
			else
			{
				ev.taskCategory = tcd.categoryName;
			}

			if(Utils.currentUser.userPrimaryKey == ev.userPrimaryKey)
			{
				Note managingNote = DataManager.getManagingNoteFromPrimaryKey(ev.footNotePrimaryKey);
				if (managingNote != null)
				{
					managingNote.taskCategory = ev.taskCategory;
				}
			}

			FFNDB.updateActiveNoteTaskCategory(ev.taskCategory, ev.footNotePrimaryKey);
			((ITaskCategoriesManager)this).categoryUpdated();
		}

		/// <summary>
		/// Redraws the tab that matches this adapter's list mode.
		/// </summary>
		void ITaskCategoriesManager.categoryUpdated()
		{
			if (statusType == StatusTypes.Completed)
			{
				MyPagerAdapterDRADERIO.redrawDoneView();
			}
			else
			{
				MyPagerAdapterDRADERIO.redrawMyTasksView();
			}
		}

		/// <summary>
		/// Shows the doing, paused, blocked and done menu at the status text. PopupMenu hides item
		/// icons by default, so reflection reads its private mPopup field and calls
		/// setForceShowIcon(true) on it; this depends on that private field and method being
		/// present.
		/// </summary>
		private void launchTaskStatusMenu(TextView statusTextView, Note ev, View view)
		{
			PopupMenu menu = new PopupMenu(MainActivity.ctw, statusTextView, GravityFlags.Right);
			Java.Lang.Reflect.Field popupField = menu.Class.GetDeclaredField("mPopup");
			popupField.Accessible = true;
			Java.Lang.Object popup = popupField.Get(menu);
			popup.Class.GetDeclaredMethod("setForceShowIcon", new Java.Lang.Class[] { Java.Lang.Boolean.Type }).Invoke(popup, new Java.Lang.Object[] { true });
			menu.Inflate(Resource.Menu.task_status_menu);

			menu.MenuItemClick += async delegate (object sender, PopupMenu.MenuItemClickEventArgs e)
			{
				int itemId = e.Item.ItemId;
				// Doing and paused update the note object and the label at once and notify the
				// server in the background, discarding any errors.
				if (itemId == Resource.Id.acceptedTaskID)
				{
					Task.Run(() =>
					{
						try
						{
							API.acceptNoteConversationKey(ev.conversationKey);
						}
						catch (System.Exception)
						{
						}
					});
					ev.statusType = StatusTypes.Accepted;
					view.FindViewById<TextView>(Resource.Id.taskStatus).Text = Android.App.Application.Context.Resources.GetString(Resource.String.accept_status_doing);
				}

				if (itemId == Resource.Id.pausedTaskID)
				{
					Task.Run(() =>
					{
						try
						{
							API.pauseNoteConversationKey(ev.conversationKey);
						}
						catch (System.Exception)
						{
						}
					});
					ev.statusType = StatusTypes.Paused;
					view.FindViewById<TextView>(Resource.Id.taskStatus).Text = Android.App.Application.Context.Resources.GetString(Resource.String.accept_status_paused);
				}

				if (itemId == Resource.Id.blockedTaskID)
				{
					blockedTaskSelected(view);
				}

				// Done is saved locally first and sent to the server in the background. The row
				// then collapses, and any reminder is removed from AlarmManager and the database.
				if (itemId == Resource.Id.completedTaskID)
				{
					FFNDB.updateActiveNoteAcceptStatus(StatusTypes.Completed, ev.footNotePrimaryKey);
					ev.statusType = StatusTypes.Completed;
					Task.Run(() =>
					{
						try
						{
							API.completedConversationKey(ev.conversationKey, "");
						}
						catch (System.Exception)
						{
                        }
                    });
					transitionTaskHeight(view.FindViewById<LinearLayout>(Resource.Id.taskListLayoutLL), 0);

					SetReminderActivity.removeFromAlarmManager(Android.App.Application.Context, ev.conversationKey);
					FFNDB.deleteReminder(ev.conversationKey);
				}
			};


			// The current status gets a dot prefix on its menu item; items 0, 1 and 2 are the
			// doing, paused and blocked entries.
			if (ev.statusType == StatusTypes.Accepting || ev.statusType == StatusTypes.Accepted)
			{
				menu.Menu.GetItem(0).SetTitle(WebUtility.HtmlDecode(context.Resources.GetString(Resource.String.dot_with_space)) + Android.App.Application.Context.Resources.GetString(Resource.String.accept_status_doing));
			}
			if (ev.statusType == StatusTypes.Pausing || ev.statusType == StatusTypes.Paused)
			{
				menu.Menu.GetItem(1).SetTitle(WebUtility.HtmlDecode(context.Resources.GetString(Resource.String.dot_with_space)) + Android.App.Application.Context.Resources.GetString(Resource.String.accept_status_paused));
			}
			if (ev.statusType == StatusTypes.Blocking || ev.statusType == StatusTypes.Blocked)
			{
				menu.Menu.GetItem(2).SetTitle(WebUtility.HtmlDecode(context.Resources.GetString(Resource.String.dot_with_space)) + Android.App.Application.Context.Resources.GetString(Resource.String.accept_status_blocked));
			}

			menu.DismissEvent += (sender, e) =>
			{
			};

			menu.Show();
		}

		/// <summary>
		/// Hands the row, this adapter and the note to RejectTaskParcel with the blockedTask id,
		/// then opens RejectTaskActivity for a result under the same id.
		/// </summary>
		public void blockedTaskSelected(View view)
		{
			int listItemPosition = ((ViewTagHolder)view.Tag).listItemPosition;
			Note ev = DataManager.getMyData(statusType, listItemPosition);
			RejectTaskParcel.rejectTaskFactory(view, this, ev, ActivityEventIDs.blockedTask, null);

			Intent intent;
			intent = new Intent(context, typeof(RejectTaskActivity));

			context.StartActivityForResult(intent, (int)ActivityEventIDs.blockedTask);
			context.OverridePendingTransition(Android.Resource.Animation.FadeIn, Android.Resource.Animation.FadeOut);
		}
  	}
}
