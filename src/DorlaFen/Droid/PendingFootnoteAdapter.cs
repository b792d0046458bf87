/*
 * Drives the pending-task list on Android. Each row is bound to the note that the data manager
 * returns for its position, and the row's layout switches on the note's file type and on whether
 * the note has been viewed. GetView reuses row views and records most click handlers in the row's
 * tag holder, so a later rebind or a download can detach them. Tapping an unviewed note downloads
 * its file on a worker thread, marks it viewed, animates the row, and opens a viewer activity.
 * Accepting or rejecting collapses the row with a height animation and reloads the lists. The
 * class also implements the category-manager interface over the shared category list, and a
 * one-minute timer redraws the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Android.Animation;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Text;
using Android.Transitions;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;

using AndroidHUD;
using FFNHRLayer;
using DorraVio;

using Debug = System.Diagnostics.Debug;


namespace DorlaFen.Droid
{
    /// <summary>
    /// Row views are reused across positions, so any handler, visibility or height written into a
    /// row must be overwritten or undone when that row is rebound. The view fields below do not
    /// belong to one row: GetView reassigns them for every row that has a note, so each one refers
    /// to the row bound most recently.
    /// </summary>
    public class PendingFootnoteAdapter : BaseAdapter<FFNHRLayer.Note>, ITaskCategoriesManager
    {
        /// <summary>
        /// The hosting activity. It is used to inflate rows and dialogs, post work back to the UI
        /// thread, read resources, and start every follow-up activity.
        /// </summary>
        internal Activity context;
        /// <summary>
        /// Passed to the blur helper when an unviewed image or video note shows its thumbnail.
        /// </summary>
        private int blurRadius = 25;
        /// <summary>
        /// HideShowTextView, HideShowWaveformView, HideShowImageView and formatDateView read these
        /// fields, so GetView must assign them before calling those helpers.
        /// </summary>
        private ImageView imgStatus;
        private TextView noteTitle;
        private TextView waitingTime;
        private LinearLayout pendingTextLL;
        private LinearLayout pendingNoImageLL;
        private TextView waitingTaskCreated;
        private ImageView iconWaitingTaskCreated;
        private LinearLayout pendingRelativeLL;
        private ImageView videoPlayIcon;
        private ImageView imgAudioWaveform;
        private TextView waitingUser;
        private ImageView iconClock;
        private ImageView priorityTextTaskID;
        private ImageView priorityAudioTaskID;
        private ImageView priorityImageTaskID;
        private TextView taskCategory;
        private ImageView iconTaskCategory;
        private ImageView adapterTaskInfo;
        private ImageView iconAddTaskCategory;
        private LinearLayout reminderMenuLL;

        /// <summary>
        /// Null while stopped. startUpdateTimer and stopUpdateTimer use the null test to avoid
        /// creating two timers or stopping a timer that does not exist.
        /// </summary>
        private System.Timers.Timer listViewUpdatetimer = null;
        /// <summary>
        /// A new source is created at the start of each task-info request and each download. The
        /// HUD's cancel callback cancels whichever source is current, and ReportProgress and
        /// informationSelected check it so they ignore results after a cancel.
        /// </summary>
        private CancellationTokenSource cancelationTokenSource;

        /// <summary>
        /// Character limit passed to the truncation helper for captions under image, audio and
        /// video notes.
        /// </summary>
        private int captionLength = 90;
        private CategoryUI categoryUI = new CategoryUI();
        /// <summary>
        /// Progress percentage passed to the HUD. It starts at -1, downloadTask resets it to 0, and
        /// ReportProgress updates it as bytes arrive. ShowHUD reads it on every call, so the
        /// loading HUD for task info shows whatever value the last download left.
        /// </summary>
        private int progressUpdate = -1;

        /// <summary>
        /// Sorts the shared category list in place before any row is bound. addTaskCategory sorts
        /// it again after each insert, so lookups by index in showCategoriesDialog and
        /// getTaskCategory always run against the sorted order.
        /// </summary>
        public PendingFootnoteAdapter(Activity context) : base()
        {
            this.context = context;
            Anlaytics.screenTracker("Pending Task Screen");

            Utils.sortTaskCategories(Utils.taskCategoriesList);
        }

        /// <summary>
        /// Stops and closes the timer, then clears the field so that the next startUpdateTimer
        /// builds a new one. Calling this while no timer exists does nothing.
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
        /// Creates a timer only when none exists, so repeated calls never stack redraws. The
        /// interval is 60000 ms, so the row texts are rebuilt once a minute; this keeps countdowns
        /// and relative times current.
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

        // method invoked every timer interval 
        private void timeElapsed(Object sender, ElapsedEventArgs e)
        {
            // Elapsed is raised on a thread-pool thread, and the adapter must be refreshed on the
            // UI thread, so the refresh is posted to the activity.
            context.RunOnUiThread(() =>
            {
                this.NotifyDataSetChanged();
            });
        }

        /// <summary>
        /// The id is the position itself, so a note's id changes whenever rows above it are added
        /// or removed.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override Note this[int position]
        {
            // Each read goes to the data manager and nothing is cached here, so the indexer, Count
            // and the click handlers all see the current pending data.
            get { return DataManager.getPendingData(position); }
        }

        /// <summary>
        /// Any exception from the base refresh is caught and dropped. Callers such as the timer
        /// callback and the category redraws therefore never see a failed refresh.
        /// </summary>
        public override void NotifyDataSetChanged()
        {
            try
            {
                base.NotifyDataSetChanged();
            }
            catch (Exception ex)
            {
            }
        }

        public override int Count
        {
            // Read from the data manager on every call, so the count tracks pending data once it
            // has been reloaded, for example by animCompleted.
            get { return DataManager.getPendingDataCount(); }
        }

        /// <summary>
        /// Binds one row in this order: get or inflate the view, reset the recycled state and tag,
        /// fetch the note, then set the icons, texts and layout for the note's type and viewed
        /// state, and finally attach any click handlers that are missing. The handlers capture the
        /// row view, not the position; each reads the position from the tag when it fires, so a
        /// single attachment keeps working after the row is rebound.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView; // re-use an existing view, if one is available

            if (view == null) // otherwise create a new one
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.pending_screen_adapterview, null);
                // Phones stretch the row's main window to the parent's width; tablets keep the
                // width from the layout.
                if (!Utils.isTablet(context)) view.FindViewById<LinearLayout>(Resource.Id.pendingMainWindow).LayoutParameters.Width = LinearLayout.LayoutParams.MatchParent;
            }

            // A new row gets a tag holder that records the position and the handlers. A recycled
            // row keeps its holder, and only the position is updated.
            if (view.Tag == null)
            {
                view.Tag = new ViewTagHolder(position);
            }
            else
            {
                // The recorded handlers are removed first so that the HasOnClickListeners tests
                // below find those targets empty. The tap targets are then wired again to match
                // this note's viewed state, either download or view.
                removeDownloadTaskFileEventHandlers(view);
                ((ViewTagHolder)view.Tag).listItemPosition = position;
                // A row collapsed by accept or reject is shown again at its layout height.
                view.FindViewById<LinearLayout>(Resource.Id.pendingTaskContainer).LayoutParameters.Height = LinearLayout.LayoutParams.WrapContent;
            }

            // When no note is returned, the row comes back with its previous content and with its
            // handlers already removed above.
            FFNHRLayer.Note ev = DataManager.getPendingData(position);
            if (ev == null)
                return view;

            // The record must exist before formatDateView runs. formatDateView fetches it from
            // FFNDB again and reads its due-date format without testing for null.
            var noteDisplayProperties = FFNDB.getNoteDisplayProperties(ev.footNotePrimaryKey);
            if (noteDisplayProperties == null)
            {
                noteDisplayProperties = new NoteDisplayProperties();
                FFNDB.insertNoteDisplayProperties(ev.footNotePrimaryKey, noteDisplayProperties);
            }

            // View references
            imgStatus = view.FindViewById<ImageView>(Resource.Id.pendingfootnoteFileTypeBtnID);
            noteTitle = view.FindViewById<TextView>(Resource.Id.pendingcaptionID);
            waitingTime = view.FindViewById<TextView>(Resource.Id.pendingpendingtimeID);
            pendingTextLL = view.FindViewById<LinearLayout>(Resource.Id.pendingTextLL);
            pendingNoImageLL = view.FindViewById<LinearLayout>(Resource.Id.pendingNoImageLL);
            waitingTaskCreated = view.FindViewById<TextView>(Resource.Id.pendingTaskCreatedID);
            iconWaitingTaskCreated = view.FindViewById<ImageView>(Resource.Id.pendingIconTaskCreated);
            pendingRelativeLL = view.FindViewById<LinearLayout>(Resource.Id.pendingRelativeLL);
            videoPlayIcon = view.FindViewById<ImageView>(Resource.Id.pendingFootnotevideoPlayBtnID);
            imgAudioWaveform = view.FindViewById<ImageView>(Resource.Id.pendingFootnoteViewID);
            waitingUser = view.FindViewById<TextView>(Resource.Id.pendingpendinguserID);
            iconClock = view.FindViewById<ImageView>(Resource.Id.pendingIconClock);
            taskCategory = view.FindViewById<TextView>(Resource.Id.pendingTaskCategoryID);
            iconTaskCategory = view.FindViewById<ImageView>(Resource.Id.pendingIconTaskCategory);
            adapterTaskInfo = view.FindViewById<ImageView>(Resource.Id.adapterTaskInfo);
            iconAddTaskCategory = view.FindViewById<ImageView>(Resource.Id.pendingIconAddTaskCategory);
            reminderMenuLL = view.FindViewById<LinearLayout>(Resource.Id.pendingReminderMenuLL);

            // These four controls are looked up as locals because only this binding and its
            // handlers use them.
            var getReminder = view.FindViewById<LinearLayout>(Resource.Id.pendingGetReminder);
            var getRejectReminder = view.FindViewById<LinearLayout>(Resource.Id.pendingGetRejectReminder);
            var getRejectReminderIcon = view.FindViewById<ImageView>(Resource.Id.pendingReminderTimeIcon);
            var notePinButton = view.FindViewById<ImageView>(Resource.Id.pendingNotePinButton);

            // point to the shared element button for transitions
            priorityTextTaskID = view.FindViewById<ImageView>(Resource.Id.priorityTextTaskID);
            priorityAudioTaskID = view.FindViewById<ImageView>(Resource.Id.priorityAudioTaskID);
            priorityImageTaskID = view.FindViewById<ImageView>(Resource.Id.priorityImageTaskID);

            // The reminder icon turns into a blue circle when FFNDB has a reminder for the note's
            // conversation; otherwise it shows the plain reminder icon.
            getRejectReminderIcon.Visibility = ViewStates.Visible;
            var reminder = FFNDB.getReminder(ev.conversationKey);
            if (reminder != null) {
                getRejectReminderIcon.SetImageResource(Resource.Drawable.ARM_blue_circle_icon);
            } else {
                getRejectReminderIcon.SetImageResource(Resource.Drawable.reminder_icon);
            }

            // Set the acceptance status of the pending task
            var wasNoteViewed = ev.wasViewed;
            // Viewed notes show the accept and reject controls. Unviewed notes hide them and show
            // the get-task layout.
            setAcceptStatus(view, wasNoteViewed);

            //set concatenated string
            string sColor = context.Resources.GetString(Resource.Color.draderio_red);
            // The colour resource is read as a string, and Substring(3) removes its first three
            // characters. For a value shaped like "#ffcc0000" this leaves "cc0000", which fits the
            // six-digit font colour. The "From:" label stays black and the author name takes the
            // red.
            waitingUser.SetText(Html.FromHtml("<font color='#000000'>From: </font><font color='#" + sColor.Substring(3) + "'>" + Utils.getNoteAuthorName(ev) + "</font>"), TextView.BufferType.Spannable);

            // format date information
            formatDateView(ev, view);

            // Determine the display to show chat status
            var getChat = view.FindViewById<ImageView>(Resource.Id.pendingGetChat);
            // The chat icon has a fixed precedence. Unviewed replies in the conversation win, then
            // any viewed replies, and a conversation with no replies gets the plain bubble.
            getChat.Visibility = ViewStates.Visible;

            if (FFNDB.anyUnviewedReplyNotes(ev.conversationKey))
            {
                getChat.SetImageResource(Resource.Drawable.ARM_blue_circle_chat_icon); // blue w/chat icon - unviewed reply note
            }
            else if (FFNDB.anyViewedReplyNotes(ev.conversationKey))
            {
                getChat.SetImageResource(Resource.Drawable.ARM_icon_withwhitechatbubble);
            }
            else
            {
                getChat.SetImageResource(Resource.Drawable.ARM_icon_withchatbubble);
            }

            getChat.Invalidate();

            DateTime utcNow = DateTime.UtcNow;

            // A note posted within Utils.justNowET minutes shows relative text from getNoteET.
            // Older notes show a custom date followed by the local posting time. For example, with
            // a 5-minute window, a note posted 3 minutes ago gets the relative text and one posted
            // 10 minutes ago gets the date.
            if (ev.datePosted.AddMinutes(Utils.justNowET).Ticks > utcNow.Ticks)
            {
                waitingTaskCreated.Text = Utils.getNoteET(ev.datePosted, utcNow);
            }
            else
            {
                waitingTaskCreated.Text = string.Format("{0} {1}", Utils.getCustomFormattedDate(ev.datePosted, true),
                                      ev.datePosted.ToLocalTime().ToString(Utils.timeFormat, Utils.dateTimeCultureInfo));
            }

            // An empty or null category is shown as the localised "uncategorized" string and is
            // not left blank.
            if (!string.IsNullOrEmpty(ev.taskCategory))
            {
                taskCategory.Text = ev.taskCategory;
            }
            else
            {
                taskCategory.Text = context.Resources.GetString(Resource.String.uncategorized);
            }
            var pendingFootnoteCaption = view.FindViewById<TextView>(Resource.Id.pendingFootnoteCaption);
            // Hidden here so that a recycled row does not keep a caption from another note. Only
            // the media branches below show it again, and only when the caption has non-blank
            // text.
            pendingFootnoteCaption.Visibility = ViewStates.Gone;
                
            // Only these four file types change the media views. For any other value, the row
            // keeps whatever visibility its previous binding left.
            switch (ev.footNoteFileType)
            {
                case (int)Utils.FootNoteFileType.Text:
                    {
                        // An unviewed text note hides its caption and shows a bold red prompt in
                        // its place. The caption appears only once the note has been viewed. The
                        // other media views are hidden first, so a recycled row does not show
                        // stale content.
                        if (!wasNoteViewed)
                        {
                            HideShowTextView(ViewStates.Visible);
                            HideShowWaveformView(ViewStates.Gone);
                            HideShowImageView(ViewStates.Gone);
                            noteTitle.Gravity = GravityFlags.CenterHorizontal;

                            noteTitle.SetTextColor(context.Resources.GetColor(Resource.Color.draderio_red));
                            noteTitle.SetTypeface(noteTitle.Typeface, Android.Graphics.TypefaceStyle.Bold);
                            noteTitle.Text = "You've got a new task waiting. Tap here to view.";
                        }
                        else
                        {
                            HideShowTextView(ViewStates.Visible);
                            HideShowWaveformView(ViewStates.Gone);
                            HideShowImageView(ViewStates.Gone);
                            noteTitle.Gravity = GravityFlags.CenterHorizontal;

                            noteTitle.SetTextColor(Android.Graphics.Color.Black);
                            noteTitle.SetTypeface(noteTitle.Typeface, Android.Graphics.TypefaceStyle.Normal);
                            noteTitle.Text = ev.caption;
                        }
                        // Text notes have their own priority icon. Image and video notes share
                        // priorityImageTaskID, and audio notes use priorityAudioTaskID.
                        setPriorityIcon(view.FindViewById<ImageView>(Resource.Id.priorityTextTaskID), ev.rotation);
                        break;
                    }
                case (int)Utils.FootNoteFileType.Image:
                    {
                        // Image and video notes both use the "tap to view attachment" prompt;
                        // audio notes use the audio prompt.
                        view.FindViewById<TextView>(Resource.Id.pendingAttachmentView).Text = Android.App.Application.Context.Resources.GetString(Resource.String.tap_to_view_attachment);

                        HideShowTextView(ViewStates.Gone);
                        HideShowWaveformView(ViewStates.Gone);
                        HideShowImageView(ViewStates.Visible);
                        videoPlayIcon.Visibility = ViewStates.Gone;

                        // When a thumbnail path is set, an unviewed note decodes it as Argb8888,
                        // shows it blurred and adds the new-attachment badge. A viewed note shows
                        // a plain decode and hides the badge. With no path, the generic browse
                        // icon is shown.
                        if (!string.IsNullOrEmpty(ev.tNailPath))
                        {
                            Bitmap image = null;
                            imgStatus.Rotation = 0;
                            if (!wasNoteViewed)
                            {
                                image = Utils.decodeBitmapFileDescriptor(ev.tNailPath, Android.Graphics.Bitmap.Config.Argb8888);
                                BlurImageView.DisplayBlurredImage(blurRadius, imgStatus, context, image);
                                view.FindViewById<TextView>(Resource.Id.pendingNewUnviewedAttachmentIcon).Visibility = ViewStates.Visible;
                            }
                            else
                            {
                                view.FindViewById<TextView>(Resource.Id.pendingNewUnviewedAttachmentIcon).Visibility = ViewStates.Gone;
                                image = Utils.decodeBitmapFileDescriptor(ev.tNailPath);
                                imgStatus.SetImageBitmap(image);
                            }
                        }
                        else
                        {
                            imgStatus.SetImageResource(Resource.Drawable.browse_image_icon);
                        }
                        // set task caption
                        if (!string.IsNullOrWhiteSpace(ev.caption))
                        {
                            // The caption is cut to captionLength by the truncation helper and
                            // then rendered as HTML, so markup in the caption takes effect in the
                            // row.
                            var tv = view.FindViewById<TextView>(Resource.Id.pendingFootnoteCaption);
                            Utils.setTextSize(tv);

                            tv.SetText(Android.Text.Html.FromHtml(Utils.truncateText(ev.caption, captionLength)), TextView.BufferType.Spannable);
                            tv.Visibility = ViewStates.Visible;
                        }

                        setPriorityIcon(view.FindViewById<ImageView>(Resource.Id.priorityImageTaskID), ev.rotation);
                        break;
                    }
                case (int)Utils.FootNoteFileType.Audio:
                    {
                        view.FindViewById<TextView>(Resource.Id.pendingAttachmentView).Text = Android.App.Application.Context.Resources.GetString(Resource.String.tap_to_view_audio);
                        HideShowTextView(ViewStates.Gone);
                        HideShowWaveformView(ViewStates.Visible);
                        HideShowImageView(ViewStates.Gone);

                        // Unviewed audio notes get the blue waveform and the view prompt; viewed
                        // notes get the plain waveform with the prompt hidden.
                        if (!wasNoteViewed)
                        {
                            imgAudioWaveform.SetImageResource(Resource.Drawable.waveform_source_blue);
                            view.FindViewById<TextView>(Resource.Id.pendingFootnoteViewImage).Visibility = ViewStates.Visible;
                        }
                        else
                        {
                            view.FindViewById<TextView>(Resource.Id.pendingFootnoteViewImage).Visibility = ViewStates.Gone;
                            imgAudioWaveform.SetImageResource(Resource.Drawable.waveform_source);
                        }
                        // set task caption
                        if (!string.IsNullOrWhiteSpace(ev.caption))
                        {
                            var tv = view.FindViewById<TextView>(Resource.Id.pendingFootnoteCaption);
                            Utils.setTextSize(tv);

                            tv.SetText(Android.Text.Html.FromHtml(Utils.truncateText(ev.caption, captionLength)), TextView.BufferType.Spannable);
                            tv.Visibility = ViewStates.Visible;
                        }

                        setPriorityIcon(view.FindViewById<ImageView>(Resource.Id.priorityAudioTaskID), ev.rotation);
                        break;
                    }
                case (int)Utils.FootNoteFileType.Video:
                    {
                        view.FindViewById<TextView>(Resource.Id.pendingAttachmentView).Text = Android.App.Application.Context.Resources.GetString(Resource.String.tap_to_view_attachment);

                        HideShowTextView(ViewStates.Gone);
                        HideShowWaveformView(ViewStates.Gone);
                        HideShowImageView(ViewStates.Visible);
                        // Video shares the image layout but also shows the play icon over the
                        // thumbnail.
                        videoPlayIcon.Visibility = ViewStates.Visible;

                        if (!string.IsNullOrEmpty(ev.tNailPath))
                        {
                            Bitmap image = null;
                            if (!wasNoteViewed)
                            {
                                view.FindViewById<TextView>(Resource.Id.pendingNewUnviewedAttachmentIcon).Visibility = ViewStates.Visible;
                                image = Utils.decodeBitmapFileDescriptor(ev.tNailPath, Android.Graphics.Bitmap.Config.Argb8888);
                                BlurImageView.DisplayBlurredImage(blurRadius, imgStatus, context, image);
                            }
                            else
                            {
                                view.FindViewById<TextView>(Resource.Id.pendingNewUnviewedAttachmentIcon).Visibility = ViewStates.Gone;
                                image = Utils.decodeBitmapFileDescriptor(ev.tNailPath);
                                imgStatus.SetImageBitmap(image);
                            }
                        }
                        else
                        {
                            imgStatus.SetImageResource(Resource.Drawable.browse_image_icon);
                        }
                        // set task caption
                        if (!string.IsNullOrWhiteSpace(ev.caption))
                        {
                            var tv = view.FindViewById<TextView>(Resource.Id.pendingFootnoteCaption);
                            Utils.setTextSize(tv);

                            tv.SetText(Android.Text.Html.FromHtml(Utils.truncateText(ev.caption, captionLength)), TextView.BufferType.Spannable);
                            tv.Visibility = ViewStates.Visible;
                        }

                        setPriorityIcon(view.FindViewById<ImageView>(Resource.Id.priorityImageTaskID), ev.rotation);
                        break;
                    }
            }

            // These three handlers are not recorded in the tag, so a recycled row keeps them. They
            // look up the note by the tag position when tapped, so they act on whichever note the
            // row shows at that moment.
            if (!getReminder.HasOnClickListeners) getReminder.Click += (sender, e) => { acceptSelected(view); };
            if (!getRejectReminder.HasOnClickListeners) getRejectReminder.Click += (sender, e) => { rejectSelected(view); };
            if (!getRejectReminderIcon.HasOnClickListeners) getRejectReminderIcon.Click += (sender, e) => { setReminderSelected(view); };

            // A single handler instance is attached to all three priority icons, because only the
            // icon that matches the note's layout is visible. The tag keeps the instance so
            // removal can detach it from all three.
            EventHandler priorityEventHandler = (sender, e) => { showPriorityOptionsDialog(view, view.FindViewById<RelativeLayout>(Resource.Id.containerRL)); };
            if (!priorityTextTaskID.HasOnClickListeners)
            {
                priorityTextTaskID.Click += priorityEventHandler;
                ((ViewTagHolder)view.Tag).downloadPriorityEventHandler = priorityEventHandler;
            }

            if (!priorityAudioTaskID.HasOnClickListeners)
            {
                priorityAudioTaskID.Click += priorityEventHandler;
                ((ViewTagHolder)view.Tag).downloadPriorityEventHandler = priorityEventHandler;
            }
            if (!priorityImageTaskID.HasOnClickListeners)
            {
                priorityImageTaskID.Click += priorityEventHandler;
                ((ViewTagHolder)view.Tag).downloadPriorityEventHandler = priorityEventHandler;
            }
            // The clock icon opens the due-date screen for this row.
            if (!iconClock.HasOnClickListeners) iconClock.Click += (sender, e) => { setDueDateSelected(view); };

            // The pin button and the due-date text share one handler.
            EventHandler swapDateFormatEventHandler = (sender, e) => { swapDateFormat(view); };
            if (!notePinButton.HasOnClickListeners)
            {
                notePinButton.Click += swapDateFormatEventHandler; ;
                ((ViewTagHolder)view.Tag).swapDateFormatEventHandler = swapDateFormatEventHandler;
            }
            if (!waitingTime.HasOnClickListeners)
            {
                waitingTime.Click += swapDateFormatEventHandler; ;
                ((ViewTagHolder)view.Tag).swapDateFormatEventHandler = swapDateFormatEventHandler;
            }

            if (!getChat.HasOnClickListeners)
            {
                    EventHandler getChatEventHandler = (sender, e) => 
                    {
                        // Taps are ignored while the reminder menu's left margin is 0 or while the
                        // tag holder marks the menu as animating, so a single tap cannot both move
                        // the menu and open the chat.
                        if (((RelativeLayout.LayoutParams)reminderMenuLL.LayoutParameters).LeftMargin == 0
                                 || ((ViewTagHolder)view.Tag).animatingReminderMenu)
                        {
                            return;
                        }
                        chatSelected(view);
                    }; 
                    getChat.Click += getChatEventHandler;
                    ((ViewTagHolder)view.Tag).getChatEventHandler = getChatEventHandler;
            }

            // unviewed pending note - tapping downloads the task file and then views it
            if (!wasNoteViewed && !imgStatus.HasOnClickListeners)
            {
                // defines the click event for downloading and then auto viewing the attachment.
                EventHandler downloadTaskFileEventHandler = (sender, e) =>
                {
                    // The view prompt is hidden straight away on the UI thread. The download
                    // itself is queued to the thread pool, and downloadTaskFile posts its own UI
                    // updates back through RunOnUiThread.
                    view.FindViewById<TextView>(Resource.Id.pendingFootnoteViewImage).Visibility = ViewStates.Gone;

                    System.Threading.ThreadPool.QueueUserWorkItem((object state) =>
                    {
                        try
                        {
                            downloadTaskFile(view, true);
                        }
                        catch (Exception ex)
                        {
                        }
                    });
                };

                // The same handler goes on eight targets, so a tap anywhere on the media, caption,
                // title or prompt starts the download. removeDownloadTaskFileEventHandlers
                // detaches it from exactly these eight targets by resource id.
                view.FindViewById<ImageView>(Resource.Id.pendingFootnoteFileTypeOuterBtnID).Click += downloadTaskFileEventHandler;
                view.FindViewById<TextView>(Resource.Id.pendingAttachmentView).Click += downloadTaskFileEventHandler;
                imgStatus.Click += downloadTaskFileEventHandler;
                noteTitle.Click += downloadTaskFileEventHandler;
                videoPlayIcon.Click += downloadTaskFileEventHandler;
                view.FindViewById<TextView>(Resource.Id.pendingFootnoteCaption).Click += downloadTaskFileEventHandler;
                imgAudioWaveform.Click += downloadTaskFileEventHandler;
                view.FindViewById<TextView>(Resource.Id.pendingFootnoteViewImage).Click += downloadTaskFileEventHandler;

                ((ViewTagHolder)view.Tag).downloadTaskFileEventHandler = downloadTaskFileEventHandler;
            }
            // viewed pending note: tapping opens the task
            else if (wasNoteViewed && !imgStatus.HasOnClickListeners)
            {
                // For a viewed note, the same eight targets open the viewer instead. The handler
                // is stored in the download slot, so the same removal code covers both cases.
                EventHandler viewTaskEventHandler = (sender, e) =>
                {
                    view.FindViewById<TextView>(Resource.Id.pendingFootnoteViewImage).Visibility = ViewStates.Gone;
                    context.RunOnUiThread(() =>
                    {
                        viewSelected(view);
                    });
                };

                view.FindViewById<ImageView>(Resource.Id.pendingFootnoteFileTypeOuterBtnID).Click += viewTaskEventHandler;
                view.FindViewById<TextView>(Resource.Id.pendingAttachmentView).Click += viewTaskEventHandler;
                imgStatus.Click += viewTaskEventHandler;
                noteTitle.Click += viewTaskEventHandler;
                videoPlayIcon.Click += viewTaskEventHandler;
                view.FindViewById<TextView>(Resource.Id.pendingFootnoteCaption).Click += viewTaskEventHandler;
                imgAudioWaveform.Click += viewTaskEventHandler;
                view.FindViewById<TextView>(Resource.Id.pendingFootnoteViewImage).Click += viewTaskEventHandler;

                ((ViewTagHolder)view.Tag).downloadTaskFileEventHandler = viewTaskEventHandler;
            }

            // information available for both unviewed and viewed notes
            if (!waitingUser.HasOnClickListeners)
            {
                // The sender line and the info icon share this handler.
                EventHandler getInformationEventHandler = (sender, e) =>
                {
                    // informationSelected blocks on a network call, so it is queued to the thread
                    // pool instead of running on the UI thread. The catch keeps an exception there
                    // from ending the process, and takes down the HUD it left up.
                    System.Threading.ThreadPool.QueueUserWorkItem((object state) =>
                    {
                        try
                        {
                            informationSelected(view);
                        }
                        catch (Exception)
                        {
                            cancelInfoError();
                        }
                    });
                };
                adapterTaskInfo.Click += getInformationEventHandler;
                waitingUser.Click += getInformationEventHandler;
                ((ViewTagHolder)view.Tag).getInformationEventHandler = getInformationEventHandler;
            }

            // The creation-time text and its icon each get their own handler, and both show the
            // same assignment-details dialog.
            if (!waitingTaskCreated.HasOnClickListeners)
            {
                EventHandler waitingTaskCreatedEventHandler = (sender, e) =>
                {
                    getTaskCreatedDetails(view);
                };
                waitingTaskCreated.Click += waitingTaskCreatedEventHandler;
                ((ViewTagHolder)view.Tag).waitingTaskCreated = waitingTaskCreatedEventHandler;

            }

            if (!iconWaitingTaskCreated.HasOnClickListeners)
            {
                EventHandler iconWaitingTaskCreatedEventHandler = (sender, e) =>
                {
                    getTaskCreatedDetails(view);
                };
                iconWaitingTaskCreated.Click += iconWaitingTaskCreatedEventHandler;
                ((ViewTagHolder)view.Tag).iconWaitingTaskCreated = iconWaitingTaskCreatedEventHandler;
            }
            
            // Whether the category is in the list is worked out once at bind time and captured by
            // the handler below. A category that exists, or no category at all, opens the category
            // picker. A named category missing from the list first asks whether to add it.
            bool isInCategoriesList = MyPagerAdapterDRADERIO.mainActivity.isCategoryInCategoryList(ev.taskCategory);
            EventHandler dialogEventHandler = (sender, e) =>
            {
                if (isInCategoriesList || string.IsNullOrEmpty(ev.taskCategory))
                {
                    showCategoriesDialog(ev);
                }
                else
                {
                    addTaskcategoryQuestion(view, isInCategoriesList);
                }
            };
            if (!iconAddTaskCategory.HasOnClickListeners)
            {
                iconAddTaskCategory.Click += dialogEventHandler;
                ((ViewTagHolder)view.Tag).iconAddTaskCategory = dialogEventHandler;
            }

            // The add-category icon is shown only for a named category that is not yet in the
            // shared list.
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

            if (!taskCategory.HasOnClickListeners)
            {
                taskCategory.Click += dialogEventHandler;
                ((ViewTagHolder)view.Tag).taskCategory = dialogEventHandler;
            }
            if (!iconTaskCategory.HasOnClickListeners)
            {
                iconTaskCategory.Click += dialogEventHandler;
                ((ViewTagHolder)view.Tag).iconTaskCategory = dialogEventHandler;
            }
            // The tint is applied on every bind, so recycled rows also show the red category icon.
            iconTaskCategory.SetColorFilter(context.Resources.GetColor(Resource.Color.draderio_red));
            return view;
        }

        /// <summary>
        /// The position is read from the tag, so the chat opens for whichever note the row
        /// currently shows.
        /// </summary>
        public void chatSelected(View view)
        {
            int position = ((ViewTagHolder)view.Tag).listItemPosition;
            FFNHRLayer.Note ev = DataManager.getPendingData(position);

            // user does not have chat access to a task they have not accepted
            if (!ev.wasViewed)
            {
                // An unviewed note gets a dialog saying its chat is private, and no conversation
                // is opened.
                Utils.generalMessageDialog(context, context.Resources.GetString(Resource.String.chat_private_message), "TaskMessenger");
                return;
            }

            // The conversation screen receives only the conversation key.
            Android.Content.Intent intent = new Android.Content.Intent(context, typeof(TaskConversationActivity));
            intent.PutExtra("ConversationKey", ev.conversationKey);
            context.StartActivity(intent);
            context.OverridePendingTransition(Android.Resource.Animation.FadeIn, Android.Resource.Animation.FadeOut);
        }
        
        /// <summary>
        /// Asks whether to add the note's category to the list or to pick another one. The
        /// addCategory local is shared by the radio handlers and the OK handler, so the last radio
        /// tapped decides what OK does.
        /// </summary>
        private void addTaskcategoryQuestion(View view, bool isInCategoriesList)
        {
            bool addCategory = true;
            // The selected-category index is reset to 0 before the dialog opens.
            // showCategoriesDialog falls back to it when the note's category is not found.
            Utils.selectedTaskcategory = 0;
            int position = ((ViewTagHolder)view.Tag).listItemPosition;
            FFNHRLayer.Note ev = DataManager.getPendingData(position);

            // Instansiate layout
            View layout = context.LayoutInflater.Inflate(Resource.Layout.task_category_dialog, null);
            TextView taskCategoryQuestionTV = layout.FindViewById<TextView>(Resource.Id.changeCategoryQuestionTV);

            // With a category, the question includes its name. Without one, the blank variant of
            // the question is used.
            if (!string.IsNullOrEmpty(ev.taskCategory))
            {
                taskCategoryQuestionTV.SetText(Android.Text.Html.FromHtml(string.Format
                       (Android.App.Application.Context.Resources.GetString(Resource.String.change_category_question), ev.taskCategory)), TextView.BufferType.Spannable);
            }
            else
            {
                taskCategoryQuestionTV.SetText(Android.Text.Html.FromHtml(Android.App.Application.Context.Resources.GetString
                       (Resource.String.change_category_question_blank)), TextView.BufferType.Spannable);
            }

            ImageView taskAddCategoryRadio = layout.FindViewById<ImageView>(Resource.Id.taskaddCategoryRadioID);
            TextView addTextView = layout.FindViewById<TextView>(Resource.Id.taskaddCategoryTV);
            ImageView taskChangeCategoryRadio = layout.FindViewById<ImageView>(Resource.Id.taskChangeCategoryRadioID);
            TextView changeTextView = layout.FindViewById<TextView>(Resource.Id.taskChangeCategoryTV);
            LinearLayout categoryBottomLL = layout.FindViewById<LinearLayout>(Resource.Id.taskCategoryBottomLL);
            LinearLayout addCategoryTopLL = layout.FindViewById<LinearLayout>(Resource.Id.taskAddCategoryTopLL);
            LinearLayout changeCategoryTopLL = layout.FindViewById<LinearLayout>(Resource.Id.taskChangeCategoryTopLL);

            // Hides the "add" option when it cannot apply, and relabels the change option for
            // uncategorised notes.
            showHideAddChangeCategoryRadios(ev, isInCategoriesList, addCategoryTopLL, changeCategoryTopLL, taskChangeCategoryRadio, changeTextView);

            // When the add option is hidden, "change" is preselected so that OK goes straight to
            // the picker.
            if (addCategoryTopLL.Visibility == ViewStates.Gone)
            {
                changeCategoryRadioSelected(taskAddCategoryRadio, taskChangeCategoryRadio);
                addCategory = false;
            }

            // One variable is used for two delegates. The first one is attached to the add targets
            // before the variable is reassigned, so the add targets keep the add handler and the
            // change targets get the change handler.
            EventHandler handler = null;
            handler = (sender, e) =>
            {
                // The chosen option shows input_circle_active and the other shows radio_active.
                // changeCategoryRadioSelected sets the reverse pair.
                taskAddCategoryRadio.SetImageResource(Resource.Drawable.input_circle_active);
                taskChangeCategoryRadio.SetImageResource(Resource.Drawable.radio_active);
                addCategory = true;
            };

            taskAddCategoryRadio.Click += handler;
            addTextView.Click += handler;

            handler = (sender, e) =>
            {
                changeCategoryRadioSelected(taskAddCategoryRadio, taskChangeCategoryRadio);
                addCategory = false;
            };

            taskChangeCategoryRadio.Click += handler;
            changeTextView.Click += handler;

            Android.App.AlertDialog.Builder builder = new AlertDialog.Builder(context, Resource.Style.alertDialogStyle);
            builder.SetPositiveButton("OK", (senderAlert, args) =>
            {
                // Adding inserts the category through the interface, reloads the category names,
                // redraws the pending list and hides this row's add icon.
                if (addCategory)
                {
                    ((ITaskCategoriesManager)this).addTaskCategory(ev.taskCategory, string.Empty);
                    MyPagerAdapterDRADERIO.mainActivity.loadCategoryNames();
                    ((ITaskCategoriesManager)this).categoryUpdated();
                    view.FindViewById<ImageView>(Resource.Id.pendingIconAddTaskCategory).Visibility = ViewStates.Gone;
                }
                // The picker opens when "change" was chosen, or when the add option was hidden,
                // even after an add.
                if (!addCategory || (addCategoryTopLL.Visibility == ViewStates.Gone))
                {
                    showCategoriesDialog(ev);
                }
            });
            builder.SetNegativeButton(context.Resources.GetString(Resource.String.dismiss_dialog), (senderAlert, args) =>
            {
                return;
            });
            AlertDialog categoryDialog = builder.Create();
            categoryDialog.SetView(layout); // Add the custom layout to this builder.

            categoryDialog.Show();
            // The width is set after Show, to the screen width less 5 dp. The height is kept from
            // the dialog's own attributes.
            categoryDialog.Window.SetLayout(Android.App.Application.Context.Resources.DisplayMetrics.WidthPixels - Utils.pxFromDP(5), categoryDialog.Window.Attributes.Height);
        }

        /// <summary>
        /// Finds the list index of the note's category, ignoring case, so that the picker opens on
        /// it. For example, in [Home, Work] the category "work" gives 1.
        /// </summary>
        private void showCategoriesDialog(FFNHRLayer.Note ev)
        {
            int index = 0;
            // An uncategorised note is the "No Category" entry.
            string categoryName = string.IsNullOrEmpty(ev.taskCategory) ? Android.App.Application.Context.Resources.GetString(Resource.String.label_no_task_category) : ev.taskCategory;
            // When a match is found, the shared selected index is also set. If the loop finishes
            // with no match, index equals the list count.
            foreach (TaskCategoriesDetails taskCategoriesDetails in Utils.taskCategoriesList)
            {
                if (taskCategoriesDetails.categoryName.ToLower().Equals(categoryName.ToLower()))
                {
                    Utils.selectedTaskcategory = index; //set index indicating task category that has been assigned
                    break;
                }
                index++;
            }

            // No match: for example "Gym" in [Home, Work] leaves index at 2, the count, so the
            // picker opens on the previously selected index.
            if (index == Utils.taskCategoriesList.Count)
            {
                index = Utils.selectedTaskcategory;
            }
            categoryUI.ShowCatagoriesPopup(null, context, this, index, ev);
        }

        /// <summary>
        /// Marks "change" as chosen by swapping the two radio images.
        /// </summary>
        private void changeCategoryRadioSelected(ImageView taskAddCategoryRadio, ImageView taskChangeCategoryRadio)
        {
            taskAddCategoryRadio.SetImageResource(Resource.Drawable.radio_active);
            taskChangeCategoryRadio.SetImageResource(Resource.Drawable.input_circle_active);
        }

        /// <summary>
        /// Either hides the add option or leaves it as the layout set it. It is hidden when the
        /// note has no category, in which case the change label also reads "uncategorized", and
        /// when the category is already in the list.
        /// </summary>
        private void showHideAddChangeCategoryRadios(FFNHRLayer.Note ev, bool isInCategoriesList, LinearLayout addCategoryTopLL, 
                                                    LinearLayout changeCategoryTopLL, ImageView taskChangeCategoryRadio, TextView changeTextView)
        {
            if (string.IsNullOrEmpty(ev.taskCategory))
            {
                addCategoryTopLL.Visibility = ViewStates.Gone;
                changeTextView.Text = context.Resources.GetString(Resource.String.uncategorized_category);
            }

            if (isInCategoriesList)
            {
                addCategoryTopLL.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// The priority is kept in the low two bits of rotation, and any higher bits are ignored
        /// here. For example, rotation 6 (binary 110) gives 2. A value that matches none of the
        /// three priorities leaves the icon unchanged.
        /// </summary>
        private void setPriorityIcon(ImageView iv, int priority)
        {
            int value = priority & 3;  // 3 == 000....0011
            if ((priority & 3) == (int)DRADERIOPriority.Normal) iv.SetImageResource(Resource.Drawable.priority_normal_icon);
            if (value == (int)DRADERIOPriority.Low) iv.SetImageResource(Resource.Drawable.priority_low_icon);
            if (value == (int)DRADERIOPriority.High) iv.SetImageResource(Resource.Drawable.priority_high_icon);
        }

        /// <summary>
        /// Runs on a worker thread, queued by the info handler, because it blocks on the status
        /// request. It shows a cancellable loading HUD, fetches every recipient status for the
        /// note, stores them or falls back to local data, and then opens the task-info screen. If
        /// the HUD is cancelled while the request is running, the results are dropped and the HUD
        /// is dismissed.
        /// </summary>
        private void informationSelected(View view)
        {
            // This source belongs to this request. The HUD's cancel button reaches it through
            // cancelDownload.
            cancelationTokenSource = new CancellationTokenSource();
            context.RunOnUiThread(() =>
            {
                ShowHUD(Android.App.Application.Context.Resources.GetString(Resource.String.status_loading));
            });

            // get the current Note that is selected and generate a new Activity
            Note ev = DataManager.getPendingData(((ViewTagHolder)view.Tag).listItemPosition);

            // The async call is waited on synchronously, which is acceptable only because this
            // method runs off the UI thread.
            List<UserStatus> userStatusList = API.getAllStatusForNote(ev).GetAwaiter().GetResult();
            Thread.Sleep(Utils.mainUIActivityDelay);

            // ignore status callback that occured when the user cancelled the download
            if (!cancelationTokenSource.IsCancellationRequested)
            {
                // Statuses from the network are normalised and stored before they are used. An
                // empty network result is replaced with the locally stored delivery status.
                if (userStatusList.Count > 0)
                {
                    Utils.normalizeStatusValues(userStatusList);

                    // save the accept / reject / acked / re-assigned status to a database, still using the UserStatus list
                    saveDeliveryStatus(userStatusList, ev);
                } 
                else
                {
                    // nothing came back from the network, use the local delivery status
                    userStatusList = Utils.getDeliveryStatusLocal(ev);
                }

                // If both the network and the local store are empty, the branch below shows an
                // error HUD instead of opening the screen.
                if (userStatusList.Count > 0)
                {
                    // The owner is removed from the list only when FFNDB does not report a
                    // participating sender for the note and the note is not a reassignment.
                    if (!FFNDB.isParticipatingSender(ev.footNotePrimaryKey) && ev.footNoteSubType != (int)FootNoteSubType.Reassigned)
                    {
                        removeTaskOwnerFromList(ev, userStatusList);
                    }

                    Android.Content.Intent intent = null;
                    // The factory fills the parcel before the intent is sent. The intent itself
                    // carries no extras.
                    TaskInfoParcel.taskInfoParcelFactory(ev, view, context, userStatusList);

                    context.RunOnUiThread(() =>
                    {
                        DismissHUD(); // need to dismiss our indicator to start the new Activity
                    });

                    // now launch the new Activity
                    intent = new Android.Content.Intent(context, typeof(TaskInfoActivity));
                    context.StartActivity(intent);
                    context.OverridePendingTransition(Android.Resource.Animation.FadeIn, Android.Resource.Animation.FadeOut);
                }
                else
                {
                    context.RunOnUiThread(() =>
                    {
                        // The error HUD stays for 2.5 seconds, and both of its callbacks dismiss
                        // the HUD.
                        AndHUD.Shared.ShowErrorWithStatus(context, Android.App.Application.Context.Resources.GetString(Resource.String.task_info_download_failure), MaskType.Black, TimeSpan.FromSeconds(2.5),
                            () => { cancelInfoError(); }, () => { cancelInfoError(); });
                    });
                }
            } 
            else // cancelled by user
            {
                // Cancelled: the fetched statuses are dropped and only the HUD is dismissed.
                context.RunOnUiThread(() =>
                {
                    DismissHUD();
                });
            }
        }

        /// <summary>
        /// Dismisses the HUD from any thread by posting to the UI thread. The info handler calls it
        /// when informationSelected throws.
        /// </summary>
        private void cancelInfoError()
        {
            context.RunOnUiThread(() =>
            {
                DismissHUD();
            });
        }

        private void removeTaskOwnerFromList(Note ev, List<UserStatus> userStatusList)
        {
            // Entries with no userName are removed, and i is stepped back so the entry that slides
            // into slot i is not skipped. The loop stops at the first entry whose draderioUserFK equals
            // the note's owner, so null-name entries after it stay. Example: [A (no name), B
            // (owner), C (no name)] ends as [C].
            for (int i = 0; i < userStatusList.Count; i++)
            {
                UserStatus userStatus = userStatusList[i];

                if (userStatus.userName == null)
                {
                    userStatusList.RemoveAt(i);
                    i--;
                    continue;
                }

                if (userStatus.draderioUserFK.Equals(ev.userPrimaryKey))
                {
                    userStatusList.RemoveAt(i);
                    break;
                }
            }
            // Category names are reloaded after the list has been edited.
            MyPagerAdapterDRADERIO.mainActivity.loadCategoryNames();
        }

        /// <summary>
        /// Stores every returned status. The ownership test gives the same answer for every entry:
        /// for a note owned by someone else, each status is inserted as delivery status; for the
        /// current user's own note, the matching active-note row is updated with the status and its
        /// date.
        /// </summary>
        private void saveDeliveryStatus(List<UserStatus> userStatusList, Note ev)
        {
            foreach (UserStatus us in userStatusList)
            {
                // inserting the userstatus contents that came back from the network
                if (Utils.currentUser.userPrimaryKey != ev.userPrimaryKey)
                {
                    FFNDB.insertDeliveryStatus(us);
                }
                else
                {
                    FFNDB.updateActiveNoteStatusPK(us.status, us.footNotePrimaryKey, us.draderioUserFK, us.updateDate);
                }
            }
        }

        /// <summary>
        /// Splits the caption on single spaces, drops a final "..." word and mixes up the letters
        /// inside each word while keeping the word order. Each letter is taken at random from what
        /// remains of its word. Every word, including empty ones from double spaces, is followed by
        /// a space, so the result ends with one. For example, "ab cd" can become "ba cd ". It also
        /// clears the current title view's text.
        /// </summary>
        private string shuffelStringLetters(string caption)
        {
            // deconstruct the string into components separated by spaces

            List<string> wordList = new List<string>(caption.Split(' '));

            // Split returns at least one element for any non-null string, so the last-element
            // check never indexes an empty list.
            if (wordList[wordList.Count - 1].Equals("..."))
            {
                wordList.RemoveAt(wordList.Count - 1);
            }

            // loop through each word individually, shuffling its letters in a random manner
            noteTitle.Text = string.Empty;
            string fullString = string.Empty;

            // A new Random is created on each call.
            Random rnd = new Random();
            for (int i = 0; i < wordList.Count; i++)
            {
                string partialWord = wordList[i];

                if (!partialWord.Equals(string.Empty))
                {
                    do
                    {
                        int selection = rnd.Next(0, partialWord.Length);
                        fullString += partialWord[selection];
                        partialWord = partialWord.Remove(selection, 1);

                    } while (partialWord.Length > 0);
                }

                fullString += " ";
            }

            return fullString;
        }

        /// <summary>
        /// Mixes up the order of the words and leaves each word intact, after dropping a final
        /// "...". Words are joined with single spaces and there is no trailing space. For example,
        /// "a b c" can become "c a b".
        /// </summary>
        private string shuffelStringWords(string caption)
        {
            // deconstruct the string into components separated by spaces

            List<string> wordList = new List<string>(caption.Split(' '));

            if (wordList[wordList.Count - 1].Equals("..."))
            {
                wordList.RemoveAt(wordList.Count - 1);
            }

            noteTitle.Text = string.Empty;
            string fullString = string.Empty;

            Random rnd = new Random();
            do
            {
                int selection = rnd.Next(0, wordList.Count);
                fullString += wordList[selection];
                wordList.RemoveAt(selection);
                if (wordList.Count != 0) fullString += " "; // add a space to seperate the text, but no white space at the end of the string
            } while (wordList.Count != 0);

            return fullString;
        }

        private void ShowHUD(string message)
        {
            // The progress value is whatever progressUpdate holds (-1 before any download). The
            // HUD's cancel callback runs cancelDownload. Both the info request and the download
            // use this HUD.
            AndHUD.Shared.Show(context, message, progressUpdate, MaskType.Clear, default(TimeSpan?), null, true, () => { cancelDownload(); });
        }

        private void DismissHUD()
        {
            AndHUD.Shared.Dismiss(null);
        }

        /// <summary>
        /// A viewed note gets the accept and reject controls; an unviewed note gets the get-task
        /// layout. updateViewedIndicators calls this again once a download succeeds.
        /// </summary>
        private void setAcceptStatus(View view, bool wasNoteViewed)
        {
            if (wasNoteViewed)
            {
                acceptStatus(view);
            }
            else
            {
                viewStatus(view);
            }
        }

        /// <summary>
        /// Shows the accept control and the reject/reminder control.
        /// </summary>
        private void acceptStatus(View view)
        {
            showHideGetTaskIcon(view, ViewStates.Gone);
            view.FindViewById<LinearLayout>(Resource.Id.pendingGetReminder).Visibility = ViewStates.Visible;
            view.FindViewById<LinearLayout>(Resource.Id.pendingGetRejectReminder).Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Hides both controls, so an unviewed note cannot be accepted or rejected from the list.
        /// </summary>
        private void viewStatus(View view)
        {
            view.FindViewById<LinearLayout>(Resource.Id.pendingGetReminder).Visibility = ViewStates.Gone;
            view.FindViewById<LinearLayout>(Resource.Id.pendingGetRejectReminder).Visibility = ViewStates.Gone;
            showHideGetTaskIcon(view, ViewStates.Visible);
        }

        /// <summary>
        /// Runs only when the tag position still has a note. It hides the pin row, shows the
        /// reminder-time menu and clears the main window's top and bottom margins. Any exception in
        /// this work is caught and dropped.
        /// </summary>
        private void showHideGetTaskIcon(View view, ViewStates viewstate)
        {
            try
            {
                var noteAtPosition = DataManager.getPendingData(((ViewTagHolder)view.Tag).listItemPosition);
                if (noteAtPosition != null)
                {
                    view.FindViewById<LinearLayout>(Resource.Id.pendingNotePinLL).Visibility = ViewStates.Gone;
                    view.FindViewById<LinearLayout>(Resource.Id.pendingReminderTimeMenuLL).Visibility = ViewStates.Visible;
                    
                    var mainWindowLL = view.FindViewById<LinearLayout>(Resource.Id.taskMainWindowLL);
                    var paramsLL = (LinearLayout.LayoutParams)mainWindowLL.LayoutParameters;
                    if (view.FindViewById<LinearLayout>(Resource.Id.pendingReminderTimeMenuLL).Visibility == ViewStates.Visible)
                    { 
                        paramsLL.BottomMargin = 0;
                        paramsLL.TopMargin = 0;
                        mainWindowLL.LayoutParameters = paramsLL;
                        
                    }
                    else
                    {
                        paramsLL.BottomMargin = Utils.pxFromDP(20);
                        mainWindowLL.LayoutParameters = paramsLL;
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Cancels the current request or download and dismisses the HUD. Both callers that show
        /// this HUD create the token source before doing so, so the field is set when the HUD's
        /// cancel button fires.
        /// </summary>
        private void cancelDownload()
        {
            cancelationTokenSource.Cancel();
            context.RunOnUiThread(() =>
            {
                // dismiss the download box
                DismissHUD();
            });
        }

        /// <summary>
        /// Turns byte counts into a whole percentage; for example, 512 of 2048 bytes gives 25.
        /// Callbacks may arrive off the UI thread, so the HUD is refreshed through RunOnUiThread.
        /// At 100 no refresh is posted; downloadTask dismisses the HUD once the call returns.
        /// </summary>
        private void ReportProgress(HTTPProgress httpProgress)
        {
            // ignore status callback that occured when the user cancelled the download
            if (!cancelationTokenSource.IsCancellationRequested)
            {
                // update local variable in case refresh during HUD status update
                progressUpdate = (int)(((double)httpProgress.TotalBytesProcessed / httpProgress.TotalBytesToProcess) * 100);

                // ShowHUD reads progressUpdate itself, so the value set above is what the HUD
                // displays.
                if (progressUpdate != 100) {
                    context.RunOnUiThread(() =>
                    {
                        ShowHUD(Android.App.Application.Context.Resources.GetString(Resource.String.status_downloading));
                    });
                }
            }
        }

        /// <summary>
        /// Called on a worker thread from the download handler. If the note's file is already under
        /// API.noteFilePath, it skips the network and goes straight to the viewed transition.
        /// Otherwise it downloads the file and, only on success, transitions the row and marks it
        /// viewed. In both cases it clears the pending notification once no unviewed notes remain,
        /// and after a success it reports the view to the server in the background.
        /// </summary>
        private async void downloadTaskFile(View view, bool viewTask)
        {
            int position = ((ViewTagHolder)view.Tag).listItemPosition;
            FFNHRLayer.Note ev = DataManager.getPendingData(position);

            bool success = true;

            if (!File.Exists(API.noteFilePath + ev.fileNameFull))
            {
                HRResponse hrResponse = await downloadTask(view);

                // Success needs three things: a response, a success processing code and no
                // exception attached. Anything else counts as a failure.
                if (hrResponse != null && hrResponse.processingCode == (int)HotRiotCodes.Success && hrResponse.hex == null)
                {
                    // The download handlers are removed first, so further taps during the
                    // transition do not start a second download.
                    removeDownloadTaskFileEventHandlers(view);

                    // transition the status indicators to the viewed state
                    transitionDownloadedTask(ev, view);
                    updateViewedIndicators(ev, view);
                }
                else
                {
                    // cancelation token may be canceled due to network behavior, look for the exceptionType in the httpError object
                    if (hrResponse == null || hrResponse.hex == null || !hrResponse.hex.Data["exceptionType"].ToString().Equals("OperationCanceledException"))
                    {
                        // Cancellation is recognised by "OperationCanceledException" in the
                        // exception's data, and no message is shown for it. A message containing
                        // "(403)" offers to delete the expired task. Other failures, including a
                        // null response, show an error image for 2 seconds with the exception's
                        // message, if there is one.
                        if (hrResponse != null && hrResponse.hex != null && hrResponse.hex.Message.Contains("(403)"))
                        {
                            context.RunOnUiThread(() =>
                            {
                                shouldDeleteExpiredTask(view, ev);
                            });
                        }
                        else
                        {
                            context.RunOnUiThread(() =>
                            {
                                AndHUD.Shared.ShowImage(context, Resource.Drawable.ic_errorstatus, hrResponse?.hex?.Message, MaskType.Black, TimeSpan.FromSeconds(2));
                            });
                        }
                    }
                    // On failure the handlers stay in place, so the user can tap again to retry.
                    success = false;
                }
            }
            else
            {
                // The file is already local: no download is made, but the row goes through the
                // same transition and viewed updates.
                removeDownloadTaskFileEventHandlers(view);
                transitionDownloadedTask(ev, view);
                updateViewedIndicators(ev, view);
            }

            // clear the pending notification if there is nothing left to see
            if (DataManager.getNumberOfUnviewedNotes() == 0)
            {
                // The notification is identified by the hash code of the string "TaskAssignment".
                Notifications.clearNotification("TaskAssignment".GetHashCode());
            }

            // start a background thread to flag the Task as viewed so it will not show up in the pending list
            if (success)
            {
                // Fire-and-forget. Any exception from the server call is caught and dropped, and
                // the local viewed flag set by updateViewedIndicators stays as it is.
                Task.Run(() =>
                {
                    try
                    {
                        API.viewNoteConversationKey(ev.conversationKey);
                    }
                    catch (System.Exception ex)
                    {
                    }
                });
            }
        }

        /// <summary>
        /// Starts the note's download with a new cancellation source and returns the response. If
        /// anything throws, the exception is dropped and the result is null, which downloadTaskFile
        /// treats as a failure.
        /// </summary>
        private async Task<HRResponse> downloadTask(View view)
        {
            IProgress<HTTPProgress> progress = null;
            cancelationTokenSource = new CancellationTokenSource();
            // The counter is reset so the HUD starts from 0 and does not show the last download's
            // value.
            progressUpdate = 0;

            HRResponse hrResponse = null;
            FFNHRLayer.Note ev = null;
            try
            {
                int position = ((ViewTagHolder)view.Tag).listItemPosition;
                ev = DataManager.getPendingData(position);

                // if the task being opened is text only, dont put up the modal
                if (ev.footNoteFileType != (int)Utils.FootNoteFileType.Text)
                {
                    // Only non-text notes show the downloading HUD and get a progress reporter. A
                    // text download passes a null reporter and runs without any overlay.
                    context.RunOnUiThread(() =>
                    {
                        ShowHUD(Android.App.Application.Context.Resources.GetString(Resource.String.status_downloading));
                    });

                    progress = new Progress<HTTPProgress>(ReportProgress);
                }
                // The token comes from the field, so the HUD's cancel button can stop this
                // download.
                hrResponse = await API.downloadNoteToFile(ev, progress, cancelationTokenSource.Token);
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // The HUD is dismissed on every path, including after an exception, for the same
                // file types that showed it.
                if (ev.footNoteFileType != (int)Utils.FootNoteFileType.Text)
                {
                    context.RunOnUiThread(() =>
                    {
                        DismissHUD();
                    });
                }
            }
            return hrResponse;
        }

        private void updateViewedIndicators(FFNHRLayer.Note ev, View view)
        {
            // The viewed flag is written to FFNDB and to the in-memory note before the row is
            // redrawn, so a rebind of this position picks the viewed layout and the badge recount
            // leaves this note out.
            FFNDB.updateActiveNoteViewedStatus(true, ev.footNotePrimaryKey);
            ev.wasViewed = true;
            Xamarin.ShortcutBadger.ShortcutBadger.SetBadge(Android.App.Application.Context);
            // The accept and reject controls replace the get-task layout on the UI thread, because
            // this runs on the download's worker thread.
            context.RunOnUiThread(() =>
            {
                setAcceptStatus(view, true);
            });
        }

        /// <summary>
        /// Shown after a 403 failure. Confirming sends a rejection for the conversation in the
        /// background, with an expiry message that starts with the user's name, and collapses the
        /// row after 750 ms as Rejected, without a HUD. Cancel leaves the row as it is.
        /// </summary>
        private void shouldDeleteExpiredTask(View view, Note ev)
        {
            Android.App.AlertDialog.Builder builder = new AlertDialog.Builder(context, Resource.Style.alertDialogStyle);
            builder.SetTitle(context.Resources.GetString(Resource.String.delete_category_message));
            builder.SetMessage("Your access to this task has expired.\r\rDelete the selected task?");
            builder.SetPositiveButton(Resource.String.delete_task_btn_string, (senderAlert, args) =>
            {
                Task.Run(() => {
                    try
                    {
                        // Any exception from the rejection call is caught and dropped; the row
                        // still collapses.
                        API.rejectNoteConversationKey(ev.conversationKey, FFNDB.getUserName() + " access to this task has expired.", null, FootNoteSubType.Rejected);
                    }
                    catch (Exception ex)
                    {
                    }
                });

                transitionTaskHeight(view.FindViewById<LinearLayout>(Resource.Id.pendingTaskContainer), this, 750, StatusTypes.Rejected);
                
            });
            builder.SetNegativeButton(Resource.String.cancel_btn_string, (senderAlert, args) =>
            {
                return;
            });
            AlertDialog dialog = builder.Create();
            dialog.Show();
            dialog.Window.SetLayout(Android.App.Application.Context.Resources.DisplayMetrics.WidthPixels - Utils.pxFromDP(5), dialog.Window.Attributes.Height);
        }

        /// <summary>
        /// Detaches every handler recorded in the tag holder and clears the recorded slots, so the
        /// next bind or a download can wire the row again. Handlers that were never recorded, such
        /// as accept, reject, reminder and the clock, stay attached. Any exception, such as a tag
        /// that is not a holder, is caught and dropped.
        /// </summary>
        private void removeDownloadTaskFileEventHandlers(View view)
        {
            try
            {
                // The download slot holds either the download handler or the view handler, so this
                // block detaches whichever one is set.
                EventHandler downloadTaskFileEventHandler = ((ViewTagHolder)view.Tag).downloadTaskFileEventHandler;
                if (downloadTaskFileEventHandler != null)
                {
                    view.FindViewById<ImageView>(Resource.Id.pendingFootnoteFileTypeOuterBtnID).Click -= downloadTaskFileEventHandler;
                    view.FindViewById<TextView>(Resource.Id.pendingAttachmentView).Click -= downloadTaskFileEventHandler;
                    view.FindViewById<ImageView>(Resource.Id.pendingfootnoteFileTypeBtnID).Click -= downloadTaskFileEventHandler;
                    view.FindViewById<TextView>(Resource.Id.pendingcaptionID).Click -= downloadTaskFileEventHandler;
                    view.FindViewById<TextView>(Resource.Id.pendingFootnoteCaption).Click -= downloadTaskFileEventHandler;
                    view.FindViewById<ImageView>(Resource.Id.pendingFootnoteViewID).Click -= downloadTaskFileEventHandler;
                    view.FindViewById<ImageView>(Resource.Id.pendingFootnotevideoPlayBtnID).Click -= downloadTaskFileEventHandler;
                    view.FindViewById<TextView>(Resource.Id.pendingFootnoteViewImage).Click -= downloadTaskFileEventHandler;

                    ((ViewTagHolder)view.Tag).downloadTaskFileEventHandler = null;
                }

                // Chat, date-swap and the handlers after them are also removed, because GetView
                // only reattaches a handler to a target that has no listeners.
                var getChatEventHandler = ((ViewTagHolder)view.Tag).getChatEventHandler;
                if (getChatEventHandler != null)
                {
                    view.FindViewById<ImageView>(Resource.Id.pendingGetChat).Click -= getChatEventHandler;
                    ((ViewTagHolder)view.Tag).getChatEventHandler = null;
                }

                // The date-swap handler is removed only from targets that still report listeners.
                var swapDateFormatEventHandler = ((ViewTagHolder)view.Tag).swapDateFormatEventHandler;
                if (swapDateFormatEventHandler != null)
                {
                    var notePinButton = view.FindViewById<ImageView>(Resource.Id.pendingNotePinButton);
                    if (notePinButton.HasOnClickListeners)
                        notePinButton.Click -= swapDateFormatEventHandler;
                    var waitingTime = view.FindViewById<TextView>(Resource.Id.pendingpendingtimeID);
                    if (waitingTime.HasOnClickListeners)
                        waitingTime.Click -= swapDateFormatEventHandler;
                    ((ViewTagHolder)view.Tag).swapDateFormatEventHandler = null;
                }

                // The shared priority handler is detached from all three priority icons.
                var downloadPriorityEventHandler = ((ViewTagHolder)view.Tag).downloadPriorityEventHandler;

                if (downloadPriorityEventHandler != null)
                {
                    view.FindViewById<ImageView>(Resource.Id.priorityTextTaskID).Click -= downloadPriorityEventHandler;
                    view.FindViewById<ImageView>(Resource.Id.priorityImageTaskID).Click -= downloadPriorityEventHandler;
                    view.FindViewById<ImageView>(Resource.Id.priorityAudioTaskID).Click -= downloadPriorityEventHandler;
                }

                var getInformationEventHandler = ((ViewTagHolder)view.Tag).getInformationEventHandler;
                if (getInformationEventHandler != null)
                {
                    view.FindViewById<TextView>(Resource.Id.pendingpendinguserID).Click -= getInformationEventHandler;
                    view.FindViewById<ImageView>(Resource.Id.adapterTaskInfo).Click -= getInformationEventHandler;
                    ((ViewTagHolder)view.Tag).getInformationEventHandler = null;
                }

                var waitingTaskCreatedEventHandler = ((ViewTagHolder)view.Tag).waitingTaskCreated;
                if (waitingTaskCreatedEventHandler != null)
                {
                    view.FindViewById<TextView>(Resource.Id.pendingTaskCreatedID).Click -= waitingTaskCreatedEventHandler;
                    ((ViewTagHolder)view.Tag).waitingTaskCreated = null;
                }

                var iconWaitingTaskCreatedEventHandler = ((ViewTagHolder)view.Tag).iconWaitingTaskCreated;
                if (iconWaitingTaskCreatedEventHandler != null)
                {
                    view.FindViewById<ImageView>(Resource.Id.pendingIconTaskCreated).Click -= iconWaitingTaskCreatedEventHandler;
                    ((ViewTagHolder)view.Tag).iconWaitingTaskCreated = null;
                }

                var taskCategoryEventHandler = ((ViewTagHolder)view.Tag).taskCategory;
                if (taskCategoryEventHandler != null)
                {
                    view.FindViewById<TextView>(Resource.Id.pendingTaskCategoryID).Click -= taskCategoryEventHandler;
                    ((ViewTagHolder)view.Tag).taskCategory = null;
                }

                var iconTaskCategoryEventHandler = ((ViewTagHolder)view.Tag).iconTaskCategory;
                if (iconTaskCategoryEventHandler != null)
                {
                    view.FindViewById<ImageView>(Resource.Id.pendingIconTaskCategory).Click -= iconTaskCategoryEventHandler;
                    ((ViewTagHolder)view.Tag).iconTaskCategory = null;
                }

                var iconAddTaskCategoryEventHandler = ((ViewTagHolder)view.Tag).iconAddTaskCategory;
                if (iconAddTaskCategoryEventHandler != null)
                {
                    view.FindViewById<ImageView>(Resource.Id.pendingIconAddTaskCategory).Click -= iconAddTaskCategoryEventHandler;
                    ((ViewTagHolder)view.Tag).iconAddTaskCategory = null;
                }
        }
            catch (Exception ex)
            {

            }
        }

        // called when the data download is complete
        private void transitionDownloadedTask(FFNHRLayer.Note ev, View view)
        {
            // Posted to the UI thread because downloadTaskFile calls it from a worker thread.
            context.RunOnUiThread(() =>
            {
                transitionTaskIcon(ev, view);
            });
        }

        /// <summary>
        /// Picks the animation by file type. Image and video share the picture transition; any
        /// other type gets no animation and so never opens the viewer from here.
        /// </summary>
        public void transitionTaskIcon(FFNHRLayer.Note ev, View view)
        {

            if (ev.footNoteFileType == (int)Utils.FootNoteFileType.Text)
            {
                transitionTextTask(ev, view);
            }

            if (ev.footNoteFileType == (int)Utils.FootNoteFileType.Image)
            {
                transitionPictureBitmap(ev, view);
            }

            if (ev.footNoteFileType == (int)Utils.FootNoteFileType.Audio)
            {
                transitionAudioBitmap(ev, view);
            }

            if (ev.footNoteFileType == (int)Utils.FootNoteFileType.Video)
            {
                transitionPictureBitmap(ev, view);
            }

        }

        /// <summary>
        /// Puts the real caption into the title in normal weight, starting from white, and then
        /// fades the text colour. The viewer opens when the fade ends.
        /// </summary>
        public void transitionTextTask(FFNHRLayer.Note ev, View view)
        {
            TextView caption = view.FindViewById<TextView>(Resource.Id.pendingcaptionID);
            caption.SetTextColor(Android.Graphics.Color.White);
            caption.Text = ev.caption;
            caption.SetTypeface(caption.Typeface, Android.Graphics.TypefaceStyle.Normal);

            transitionTextColor(caption, view);
        }

        /// <summary>
        /// Animates the text colour from opaque white to the background colour. Casting to int
        /// wraps the uint values, so uint.MaxValue becomes -1, which ArgbEvaluator reads as white.
        /// The fade lasts half of rollupAdapterFadeDuration; a duration of 1000 gives 500 ms.
        /// </summary>
        public void transitionTextColor(TextView noteTitle, View view)
        {
            Android.Graphics.Color fromColor = view.Resources.GetColor(Resource.Color.draderioBackGroundColor);
            // Alpha is forced to 255 so that the end colour is fully opaque, whatever the
            // resource's alpha.
            fromColor.A = 255;
            uint start = uint.MaxValue;
            uint finish = (uint)fromColor.ToArgb();

            ObjectAnimator colorFade = ObjectAnimator.OfInt(noteTitle, "textColor", (int)start, (int)finish);
            colorFade.SetDuration(Utils.rollupAdapterFadeDuration / 2);
            colorFade.SetEvaluator(new ArgbEvaluator());
            colorFade.RepeatCount = 0;
            colorFade.RepeatMode = ValueAnimatorRepeatMode.Restart;
            // When the fade ends, the viewer opens and the tap targets switch to opening the
            // viewer.
            colorFade.AnimationEnd += (d, e) =>
            {
                viewSelected(view);
                updateEventHandlersToViewFunction(view);
            };
            colorFade.Start();
        }

        // once the task has been downloaded, tapping it calls the viewSelected function

        private void updateEventHandlersToViewFunction(View view)
        {
            // Attaches the view handler to three targets only: the file-type button, the title and
            // the waveform. It is stored in the download slot, so the next removal finds it.
            EventHandler downloadTaskFileEventHandler = (sender, e) =>
            {
                context.RunOnUiThread(() =>
                {
                    viewSelected(view);
                });
            };

            view.FindViewById<ImageView>(Resource.Id.pendingfootnoteFileTypeBtnID).Click += downloadTaskFileEventHandler;
            view.FindViewById<TextView>(Resource.Id.pendingcaptionID).Click += downloadTaskFileEventHandler;
            view.FindViewById<ImageView>(Resource.Id.pendingFootnoteViewID).Click += downloadTaskFileEventHandler;

            ((ViewTagHolder)view.Tag).downloadTaskFileEventHandler = downloadTaskFileEventHandler;
        }

        /// <summary>
        /// Collapses a task container by animating its height from the current value down to 1 px,
        /// after the given delay, with a decelerating curve. When it ends, the height is set to 0
        /// and the data is reloaded. Accepted tasks show an "accepting" HUD for the whole animation
        /// and make the My Tasks tab text blink. GetView restores the height when the row is
        /// rebound.
        /// </summary>
        public static void transitionTaskHeight(LinearLayout taskMainWindow, PendingFootnoteAdapter pendingFootnoteAdapter, long startDelay, StatusTypes statusType)
        {
            int initialLLHeight = taskMainWindow.Height;
            int regularLLHeight = 1;

            int[] viewLocationInWindow = new int[2];
            taskMainWindow.GetLocationInWindow(viewLocationInWindow);

            if (statusType == StatusTypes.Accepted)
            {
                AndHUD.Shared.Show(taskMainWindow.Context, Android.App.Application.Context.Resources.GetString(Resource.String.accepting_task), -1, MaskType.Black);
            }

            ValueAnimator animator = ValueAnimator.OfInt(initialLLHeight, regularLLHeight);
            animator.SetDuration(Utils.rollupAdapterFadeDuration);
            animator.StartDelay = startDelay;
            animator.SetInterpolator(new DecelerateInterpolator(Utils.rollupAdapterDecelerateInterpolator));
            // Each frame writes the animated height back through LayoutParameters, so the layout
            // is remeasured on every frame.
            animator.Update += (sender, e) =>
            {
                ViewGroup.LayoutParams lp;
                lp = taskMainWindow.LayoutParameters;
                lp.Height = (Int32)animator.AnimatedValue;
                taskMainWindow.LayoutParameters = lp;
            };
            // The HUD is dismissed only for accepts, because only accepts showed it.
            animator.AnimationEnd += (d, e) =>
            {
                taskMainWindow.LayoutParameters.Height = 0;
                animCompleted(pendingFootnoteAdapter);

                if (statusType == StatusTypes.Accepted)
                {
                    AndHUD.Shared.Dismiss(null);
                }
            };
            animator.Start();

            // update the count for the accepted view
            if (statusType == StatusTypes.Accepted)
            {
                // The tab blink starts as soon as the animation has been started; it does not wait
                // for the animation to finish.
                MyPagerAdapterDRADERIO.blinkTabText((int)PageSliderPosition.MyTasks);
            }
        }

        private static void animCompleted(PendingFootnoteAdapter pendingFootnoteAdapter)
        {
            // Reloads both the My Tasks data and the pending data after the row has collapsed.
            DataManager.LoadMyTaskAndPendingData();

            // applying correct number of notifications on the app icon if the device is not native android
            Xamarin.ShortcutBadger.ShortcutBadger.SetBadge(Android.App.Application.Context);
        }

        public void transitionPictureBitmap(FFNHRLayer.Note ev, View view)
        {
            // no hex error so the file should exist fully in the library folder; a note without a
            // thumbnail (a received video) fades to the icon its row shows
            var imageBitmap = string.IsNullOrEmpty(ev.tNailPath) ? BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.browse_image_icon)
                : Utils.decodeBitmapFileDescriptor(ev.tNailPath);
            // The chevron is the first layer, so it shows first and fades into the note's image.
            var transitionBitmap = BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.double_broken_chevron);

            var imgStatus = view.FindViewById<ImageView>(Resource.Id.pendingfootnoteFileTypeBtnID);
            transitionBitmaps(imageBitmap, transitionBitmap, imgStatus, view);
        }

        /// <summary>
        /// Same transition as for pictures, but the target is the waveform view and the final image
        /// is the plain waveform.
        /// </summary>
        public void transitionAudioBitmap(FFNHRLayer.Note ev, View view)
        {
            var imageBitmap = BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.waveform_source);
            var transitionBitmap = BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.double_broken_chevron);

            var imgStatus = view.FindViewById<ImageView>(Resource.Id.pendingFootnoteViewID);
            transitionBitmaps(imageBitmap, transitionBitmap, imgStatus, view);
        }

        /// <summary>
        /// Cross-fades the target from the chevron (layer 0) to the final image (layer 1) over half
        /// the fade duration. A background task then waits and opens the viewer, so the drawable
        /// transition runs without being blocked.
        /// </summary>
        public void transitionBitmaps(Bitmap imageBitmap, Bitmap transitionBitmap, ImageView transitionTarget, View view)
        {
            Drawable[] layers = new Drawable[2];
            layers[0] = new BitmapDrawable(context.Resources, transitionBitmap);
            layers[1] = new BitmapDrawable(context.Resources, imageBitmap);

            TransitionDrawable transitionDrawable = new TransitionDrawable(layers);
            transitionTarget.SetImageDrawable(transitionDrawable);
            // With a fade duration of 1000, this cross-fade takes 500 ms.
            transitionDrawable.StartTransition(Utils.rollupAdapterFadeDuration / 2);

            // now that the task has been downloaded completely, open the task doc view activity
            Task.Run(() =>
             {
                 try
                 {
                     delayedViewSelected(view);
                 }
                 catch (System.Exception ex)
                 {

                 }
             });
        }

        private void delayedViewSelected(View view)
        {
            // Runs on a worker thread. With a fade duration of 1000, it sleeps 500 ms and then
            // opens the viewer, when the 500 ms cross-fade has just finished.
            Thread.Sleep(Utils.rollupAdapterFadeDuration - 500); // intentionally make the next transition happen before completing the current one
            context.RunOnUiThread(() =>
            {
                viewSelected(view);
            });
            updateEventHandlersToViewFunction(view);
        }

        /// <summary>
        /// Despite its name, this only hands off to the due-date screen; it does not change the
        /// format shown.
        /// </summary>
        public void swapDateFormat(View view)
        {
            FFNHRLayer.Note ev = DataManager.getPendingData(((ViewTagHolder)view.Tag).listItemPosition);

            TimeSpan timeSpan = ev.expirationDate - DateTime.UtcNow;

            setDueDateSelected(view);
        }

        /// <summary>
        /// Fills the due-date text. A due date 17885 or more days away is shown as "Due date not
        /// set" and the pin is hidden. Otherwise the past-due or remind label and colour are
        /// chosen, and the text follows the stored format: a date with local time, or a countdown.
        /// For example, 1 day 3 h 20 m left gives " 1d 3h 20m  ".
        /// </summary>
        private void formatDateView(Note ev, View view)
        {
            TextView refDate = view.FindViewById<TextView>(Resource.Id.pendingReferenceDate);
            TextView waitingTime = view.FindViewById<TextView>(Resource.Id.pendingpendingtimeID);
            NoteDisplayProperties noteDisplayProperties = FFNDB.getNoteDisplayProperties(ev.footNotePrimaryKey);

            TimeSpan timeSpan = ev.expirationDate - DateTime.UtcNow;
            if (timeSpan.Days < 17885)
            { // 50 year minus a few days
                view.FindViewById<ImageView>(Resource.Id.pendingNotePinButton).Visibility = ViewStates.Visible;
                // A past due date is turned into a positive span, so 2 h 5 m overdue reads " 2h 5m
                // " next to the past-due label.
                if (timeSpan.Ticks < 0)
                {
                    timeSpan = timeSpan.Duration();
                    waitingTime.SetTextColor(context.Resources.GetColor(Resource.Color.draderioDueDateTextColor));
                    refDate.Text = context.Resources.GetString(Resource.String.time_past_due);
                }
                else
                {
                    waitingTime.SetTextColor(context.Resources.GetColor(Resource.Color.draderioTimeTextColor));
                    refDate.Text = context.Resources.GetString(Resource.String.remind_me);
                }

                // A format value other than Date or CountDown leaves the text as the previous
                // binding set it.
                if (noteDisplayProperties.dueDateFormat == DueDateFormat.Date)
                {
                    refDate.Visibility = ViewStates.Gone;
                    string customFormattedDueDate = Utils.getCustomFormattedDueDate(ev.expirationDate, true);
                    waitingTime.Text = string.Format("{0} {1}  ", customFormattedDueDate, ev.expirationDate.ToLocalTime().ToString(Utils.timeFormat, Utils.dateTimeCultureInfo));
                }
                else if (noteDisplayProperties.dueDateFormat == DueDateFormat.CountDown)
                {
                    refDate.Visibility = ViewStates.Visible;

                    // Under one whole day, the day field is left out.
                    if (timeSpan.Days > 0)
                    {
                        waitingTime.Text = string.Format(" {0}d {1}h {2}m  ", timeSpan.Days, timeSpan.Hours, timeSpan.Minutes);
                    }
                    else
                    {
                        waitingTime.Text = string.Format(" {0}h {1}m  ", timeSpan.Hours, timeSpan.Minutes);
                    }

                }
            }
            else
            {
                view.FindViewById<ImageView>(Resource.Id.pendingNotePinButton).Visibility = refDate.Visibility = ViewStates.Gone;
                waitingTime.SetTextColor(Android.Graphics.Color.Black);
                waitingTime.Text = "Due date not set";
            }
            // The tint goes on the iconClock field, the clock of the row currently being bound.
            iconClock.SetColorFilter(context.Resources.GetColor(Resource.Color.draderio_red));
        }

        /// <summary>
        /// Switches the display properties between CountDown and Date and redraws the due-date text
        /// in the new format. It does not apply the far-future threshold and writes nothing to
        /// FFNDB. It returns the changed object, and saving it is left to the caller.
        /// </summary>
        private NoteDisplayProperties swapDateView(Note ev, View view)
        {
            TextView refDate = view.FindViewById<TextView>(Resource.Id.pendingReferenceDate);

            NoteDisplayProperties noteDisplayProperties = FFNDB.getNoteDisplayProperties(ev.footNotePrimaryKey);

            TextView waitingTime = view.FindViewById<TextView>(Resource.Id.pendingpendingtimeID);

            TimeSpan timeSpan = ev.expirationDate - DateTime.UtcNow;
            if (timeSpan.Ticks < 0)
            {
                timeSpan = timeSpan.Duration();
                waitingTime.SetTextColor(context.Resources.GetColor(Resource.Color.draderioDueDateTextColor));
                refDate.Text = context.Resources.GetString(Resource.String.time_past_due);
            }
            else
            {
                waitingTime.SetTextColor(context.Resources.GetColor(Resource.Color.draderioTimeTextColor));
                refDate.Text = context.Resources.GetString(Resource.String.remind_me);
            }

            // The format is flipped on the object before the text is redrawn, so the returned
            // value matches what is on screen.
            if (noteDisplayProperties.dueDateFormat == DueDateFormat.CountDown)
            {
                noteDisplayProperties.dueDateFormat = DueDateFormat.Date;

                refDate.Visibility = ViewStates.Gone;
                string customFormattedDueDate = Utils.getCustomFormattedDueDate(ev.expirationDate, true);
                waitingTime.Text = string.Format("{0} {1}  ", customFormattedDueDate, ev.expirationDate.
                                  ToLocalTime().ToString(Utils.timeFormat, Utils.dateTimeCultureInfo));
            }
            else if (noteDisplayProperties.dueDateFormat == DueDateFormat.Date)
            {
                noteDisplayProperties.dueDateFormat = DueDateFormat.CountDown;
                refDate.Visibility = ViewStates.Visible;

                if (timeSpan.Days > 0)
                {
                    waitingTime.Text = string.Format(" {0}d {1}h {2}m  ", timeSpan.Days, timeSpan.Hours, timeSpan.Minutes);
                }
                else
                {
                    waitingTime.Text = string.Format(" {0}h {1}m  ", timeSpan.Hours, timeSpan.Minutes);
                }
            }
            return noteDisplayProperties;
        }

        /// <summary>
        /// Accepts the note on the server in the background and collapses the row right away. The
        /// server call is not awaited, and any failure in it is caught and dropped.
        /// </summary>
        public void acceptSelected(View view)
        {
            int position = ((ViewTagHolder)view.Tag).listItemPosition;
            FFNHRLayer.Note ev = DataManager.getPendingData(position);

            Task.Run(() =>
            {
                try
                {
                    API.acceptNoteConversationKey(ev.conversationKey);
                }
                catch (System.Exception ex)
                {

                }
            });

            // The status is set on the in-memory note before the collapse, so the reload in
            // animCompleted runs after the note is already marked Accepted.
            ev.statusType = StatusTypes.Accepted;
            transitionTaskHeight(view.FindViewById<LinearLayout>(Resource.Id.pendingTaskContainer), this, 0, StatusTypes.Accepted);
        }

        public void rejectSelected(View view)
        {
            // position is really the key into the pending file.
            FFNHRLayer.Note ev = DataManager.getPendingData(((ViewTagHolder)view.Tag).listItemPosition);

            // The current user cannot reject a task they own; they get a dialog and nothing else
            // happens.
            if (ev.userPrimaryKey == Utils.currentUser.userPrimaryKey)
            {
                Utils.generalMessageDialog(context, Android.App.Application.Context.Resources.GetString(Resource.String.cant_reject_task_message), "TaskMessenger");
                return;
            }

            // The container, the adapter and the note are parcelled before the reject screen
            // starts, and the screen's result comes back under the rejectTask code.
            RejectTaskParcel.rejectTaskFactory(view.FindViewById<LinearLayout>(Resource.Id.pendingTaskContainer), this, ev, ActivityEventIDs.rejectTask, null);
            Android.Content.Intent intent = new Android.Content.Intent(context, typeof(RejectTaskActivity));
            context.StartActivityForResult(intent, (int)ActivityEventIDs.rejectTask);
            context.OverridePendingTransition(Android.Resource.Animation.FadeIn, Android.Resource.Animation.FadeOut);
        }


        /// <summary>
        /// Fills the view parcel and then opens the viewer that matches the note's type. Any
        /// exception, including one caused by a type that gets no intent, is caught and dropped.
        /// </summary>
        public void viewSelected(View view)
        {
            try
            {
                FFNHRLayer.Note note = DataManager.getPendingData(((ViewTagHolder)view.Tag).listItemPosition);
                ViewTaskParcel.viewTaskFactory(note, view.FindViewById<LinearLayout>(Resource.Id.pendingTaskContainer), view, context, this);

                // init the intent and parcel the attributes necessary for the user to view the unviewed note
                Android.Content.Intent intent = null;

                // Audio uses ViewTaskActivity. Image, video and text all use
                // ViewImageTaskActivity. Any other type leaves the intent null.
                if (note.footNoteFileType == (int)Utils.FootNoteFileType.Audio)
                {
                    intent = new Android.Content.Intent(context, typeof(ViewTaskActivity));
                }

                if (note.footNoteFileType == (int)Utils.FootNoteFileType.Image || note.footNoteFileType == (int)Utils.FootNoteFileType.Video || note.footNoteFileType == (int)Utils.FootNoteFileType.Text)
                {
                    intent = new Android.Content.Intent(context, typeof(ViewImageTaskActivity));
                }
                
                context.StartActivity(intent);
                context.OverridePendingTransition(Android.Resource.Animation.FadeIn, Android.Resource.Animation.FadeOut);
            }
            catch (Exception ex)
            { }
        }

        private void HideShowTextView(ViewStates viewStates)
        {
            // Clearing the title here means a recycled row never shows another note's caption. The
            // text branch in GetView sets the title again afterwards.
            pendingTextLL.Visibility = noteTitle.Visibility = viewStates;
            noteTitle.Text = string.Empty;
        }

        private void HideShowWaveformView(ViewStates viewStates)
        {
            // The waveform and its container are shown and hidden together.
            imgAudioWaveform.Visibility = pendingRelativeLL.Visibility = viewStates;
        }

        private void HideShowImageView(ViewStates viewStates)
        {
            // The image and its container are shown and hidden together, and the rotation is reset
            // so a recycled row does not keep a rotated thumbnail.
            imgStatus.Visibility = pendingNoImageLL.Visibility = viewStates;
            imgStatus.Rotation = 0;
        }

        private void getTaskCreatedDetails(View view)
        {
            FFNHRLayer.Note ev = DataManager.getPendingData(((ViewTagHolder)view.Tag).listItemPosition);

            // Produces, for example, "Task assigned:", a blank line, and then "<date> @ <local
            // time> by <author>.".
            string message = String.Format("Task assigned: \r\n\r\n{0} @ {1} by {2}.",
                                 Utils.getCustomFormattedDate(ev.datePosted, true), 
                                 ev.datePosted.ToLocalTime().ToString(Utils.timeFormat, Utils.dateTimeCultureInfo),
                                 Utils.getNoteAuthorName(ev));

            Utils.generalMessageDialog(context, message, null);
        }

        /// <summary>
        /// The due-date screen receives the row position and the pending page index as extras, and
        /// its result comes back under the dueDateSet code.
        /// </summary>
        public void setDueDateSelected(View view)
        {
            int position = ((ViewTagHolder)view.Tag).listItemPosition;

            Android.Content.Intent intent = null;

            intent = new Android.Content.Intent(context, typeof(SetDueDateActivity));
            intent.PutExtra("notePosition", position);
            intent.PutExtra("pageSliderPosition", (int)PageSliderPosition.Pending);
            context.StartActivityForResult(intent, (int)ActivityEventIDs.dueDateSet);
            context.OverridePendingTransition(Android.Resource.Animation.FadeIn, Android.Resource.Animation.FadeOut);
        }

        /// <summary>
        /// Works the same way as the due-date screen, but opens the reminder screen and uses the
        /// reminderSet result code.
        /// </summary>
        public void setReminderSelected(View view)
        {
            int position = ((ViewTagHolder)view.Tag).listItemPosition;

            Android.Content.Intent intent = null;
            intent = new Android.Content.Intent(context, typeof(SetReminderActivity));
            intent.PutExtra("notePosition", position);
            intent.PutExtra("pageSliderPosition", (int)PageSliderPosition.Pending);
            context.StartActivityForResult(intent, (int)ActivityEventIDs.reminderSet);
            context.OverridePendingTransition(Android.Resource.Animation.FadeIn, Android.Resource.Animation.FadeOut);
        }

        public void showPriorityOptionsDialog(View view, View anchorView)
        {
            int[] viewLocation = new int[2];
            // Only the anchor's vertical position is used. The popup is always placed 10 dp from
            // the left edge, 25 dp below the anchor's top.
            anchorView.GetLocationOnScreen(viewLocation);
            System.Drawing.Point p = new System.Drawing.Point(viewLocation[0], viewLocation[1]);

            ShowPriorityPopup(p, view);
        }

        /// <summary>
        /// Shows a popup with three priority choices and highlights the current one. A tap updates
        /// the note's priority bits, the row icons and FFNDB, sends the change to the server when
        /// the current user wrote the original note, and offers to re-sort when the list is sorted
        /// by priority.
        /// </summary>
        private void ShowPriorityPopup(System.Drawing.Point p, View view)
        {
            // Inflate the popup layout
            View layout = context.LayoutInflater.Inflate(Resource.Layout.priority_adapter, null);

            int position = ((ViewTagHolder)view.Tag).listItemPosition;
            var ev = DataManager.getPendingData(position);

            // Creating the PopupWindow
            PopupWindow priorityPopup = new PopupWindow(context);
            priorityPopup.ContentView = layout;
            priorityPopup.Width = LinearLayout.LayoutParams.WrapContent;
            priorityPopup.Height = LinearLayout.LayoutParams.WrapContent;
            // The popup is focusable, so a tap outside it dismisses it. It never needs the
            // keyboard.
            priorityPopup.Focusable = true;

            // Slide-in, fade-out and elevation are applied only on API 23 (Android M) and later.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
            {
                priorityPopup.SetEnterTransition(new Android.Transitions.Slide());
                priorityPopup.SetExitTransition(new Android.Transitions.Fade());
            }

            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
            {
                priorityPopup.Elevation = 40f;
            }
            priorityPopup.InputMethodMode = InputMethod.NotNeeded;

            TextView lowPriorityID = layout.FindViewById<TextView>(Resource.Id.priorityLowID);
            ImageView lowPriorityImageID = layout.FindViewById<ImageView>(Resource.Id.priorityLowImageID);
            LinearLayout lowPriorityLL = layout.FindViewById<LinearLayout>(Resource.Id.priorityLowLL);

            TextView normalPriorityID = layout.FindViewById<TextView>(Resource.Id.priorityNormalID);
            ImageView normalPriorityImageID = layout.FindViewById<ImageView>(Resource.Id.priorityNormalImageID);
            LinearLayout normalPriorityLL = layout.FindViewById<LinearLayout>(Resource.Id.priorityNormalLL);

            TextView highPriorityID = layout.FindViewById<TextView>(Resource.Id.priorityHighID);
            ImageView highPriorityImageID = layout.FindViewById<ImageView>(Resource.Id.priorityHighImageID);
            LinearLayout highPriorityLL = layout.FindViewById<LinearLayout>(Resource.Id.priorityHighLL);

            // The current priority comes from the low two bits of rotation. A value that matches
            // no choice leaves all three choices unhighlighted.
            if ((ev.rotation & 3) == (int)DRADERIOPriority.Normal)
            {
                normalPriorityLL.SetBackgroundResource(Resource.Drawable.passage_border_normalpriorityLL_background);
            }
            if ((ev.rotation & 3) == (int)DRADERIOPriority.Low)
            {
                lowPriorityLL.SetBackgroundResource(Resource.Drawable.passage_border_lowpriorityLL_background);
            }
            if ((ev.rotation & 3) == (int)DRADERIOPriority.High)
            {
                highPriorityLL.SetBackgroundResource(Resource.Drawable.passage_border_highpriorityLL_background);
            }

            // All six labels and icons share this handler; prioritySelected works out the choice
            // from the id of the view that was tapped.
            EventHandler handler = (sender, e) =>
            {
                int value = prioritySelected((View)sender, lowPriorityID, lowPriorityImageID, lowPriorityLL, normalPriorityID, normalPriorityImageID, normalPriorityLL, highPriorityID, highPriorityImageID, highPriorityLL);

                // Replaces the low two bits with the chosen value and keeps the rest. For example,
                // rotation 13 (1101) with value 2: 13 | 3 gives 15, the mask is ...11110, and 15 &
                // mask gives 14 (1110).
                ev.rotation = (ev.rotation | 3) & (int)(0xFFFFFFFC | (uint)value);
                setTaskPriorityUI(ev, view);

                // update the user/author's task priority to it's sent by batch operations
                if (Utils.currentUser.userPrimaryKey == FFNDB.getOriginalNoteUserPK(ev.conversationKey))
                {
                    Task.Run(() =>
                    {
                        API.postTaskPriorityChangeFromTaskAuthor(ev);
                    });
                }
                // FFNDB is updated for every change, whether or not the current user wrote the
                // original note.
                FFNDB.updateActiveNotePriority(ev.rotation, ev.footNotePrimaryKey);
                priorityPopup.Dismiss();
                // When the list is sorted by priority, the user is asked whether to re-sort, since
                // the row may now be out of order.
                if (DataManager.sortBy == DataManager.SortBy.Priority)
                {
                    Utils.askResortTasks(context);
                }
            };
            lowPriorityID.Click += handler;
            lowPriorityImageID.Click += handler;
            normalPriorityID.Click += handler;
            normalPriorityImageID.Click += handler;
            highPriorityID.Click += handler;
            highPriorityImageID.Click += handler;

            lowPriorityImageID.SetImageResource(Resource.Drawable.priority_low_icon);
            normalPriorityImageID.SetImageResource(Resource.Drawable.priority_normal_icon);
            highPriorityImageID.SetImageResource(Resource.Drawable.priority_high_icon);

            // Before API 23 the popup gets a light grey background (238, 238, 238) instead of
            // white.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
            {
                priorityPopup.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.White));
            }
            else
            {
                priorityPopup.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Rgb(238, 238, 238)));
            }

            priorityPopup.ShowAtLocation(layout, GravityFlags.Left | GravityFlags.Top, Utils.pxFromDP(10), p.Y + Utils.pxFromDP(25));
        }

        /// <summary>
        /// Highlights the chosen row, makes the other two transparent and returns the chosen
        /// priority. A sender id that matches no choice returns Normal without touching any
        /// background.
        /// </summary>
        int prioritySelected(View sender, TextView lowPriorityID, ImageView lowPriorityImageID, LinearLayout lowPriorityLL, TextView normalPriorityID, 
                             ImageView normalPriorityImageID, LinearLayout normalPriorityLL, TextView highPriorityID, ImageView highPriorityImageID, LinearLayout highPriorityLL)
        {
            if (sender.Id == Resource.Id.priorityLowID || sender.Id == Resource.Id.priorityLowImageID)
            {
                lowPriorityLL.SetBackgroundResource(Resource.Drawable.passage_border_lowpriorityLL_background);
                normalPriorityLL.SetBackgroundColor(Android.Graphics.Color.Transparent);
                highPriorityLL.SetBackgroundColor(Android.Graphics.Color.Transparent);
                return (int)DRADERIOPriority.Low;
            }

            if (sender.Id == Resource.Id.priorityNormalID || sender.Id == Resource.Id.priorityNormalImageID)
            {
                normalPriorityLL.SetBackgroundResource(Resource.Drawable.passage_border_normalpriorityLL_background);
                lowPriorityLL.SetBackgroundColor(Android.Graphics.Color.Transparent);
                highPriorityLL.SetBackgroundColor(Android.Graphics.Color.Transparent);
                return (int)DRADERIOPriority.Normal;
            }

            if (sender.Id == Resource.Id.priorityHighID || sender.Id == Resource.Id.priorityHighImageID)
            {
                highPriorityLL.SetBackgroundResource(Resource.Drawable.passage_border_highpriorityLL_background);
                normalPriorityLL.SetBackgroundColor(Android.Graphics.Color.Transparent);
                lowPriorityLL.SetBackgroundColor(Android.Graphics.Color.Transparent);
                return (int)DRADERIOPriority.High;
            }
            return (int)DRADERIOPriority.Normal;
        }

        /// <summary>
        /// All three priority icons are updated, whichever is visible, so the row stays correct if
        /// it switches layout.
        /// </summary>
        private void setTaskPriorityUI(Note ev, Android.Views.View view)
        {
            int value = ev.rotation & 3;  // 3 == 000....0011
            switch (value)
            {
                case (int)DRADERIOPriority.Normal:
                    view.FindViewById<ImageView>(Resource.Id.priorityTextTaskID).SetImageResource(Resource.Drawable.priority_normal_icon);
                    view.FindViewById<ImageView>(Resource.Id.priorityAudioTaskID).SetImageResource(Resource.Drawable.priority_normal_icon);
                    view.FindViewById<ImageView>(Resource.Id.priorityImageTaskID).SetImageResource(Resource.Drawable.priority_normal_icon);
                    break;
                case (int)DRADERIOPriority.Low:
                    view.FindViewById<ImageView>(Resource.Id.priorityTextTaskID).SetImageResource(Resource.Drawable.priority_low_icon);
                    view.FindViewById<ImageView>(Resource.Id.priorityAudioTaskID).SetImageResource(Resource.Drawable.priority_low_icon);
                    view.FindViewById<ImageView>(Resource.Id.priorityImageTaskID).SetImageResource(Resource.Drawable.priority_low_icon);
                    break;
                case (int)DRADERIOPriority.High:
                    view.FindViewById<ImageView>(Resource.Id.priorityTextTaskID).SetImageResource(Resource.Drawable.priority_high_icon);
                    view.FindViewById<ImageView>(Resource.Id.priorityAudioTaskID).SetImageResource(Resource.Drawable.priority_high_icon);
                    view.FindViewById<ImageView>(Resource.Id.priorityImageTaskID).SetImageResource(Resource.Drawable.priority_high_icon);
                    break;
            }
        }

        /// <summary>
        /// The category-manager members below all work on the shared Utils.taskCategoriesList,
        /// which the constructor and addTaskCategory keep sorted.
        /// </summary>
        int ITaskCategoriesManager.getTaskCategoryCount()
        {
            return Utils.taskCategoriesList.Count;
        }

        /// <summary>
        /// A position outside the list throws from the list indexer.
        /// </summary>
        TaskCategoriesDetails ITaskCategoriesManager.getTaskCategory(int position)
        {
            return Utils.taskCategoriesList[position];
        }

        /// <summary>
        /// Asks for confirmation before deleting. On confirm, it deletes the category from FFNDB by
        /// the name found at that position, removes the entry from the shared list, reloads the
        /// category names and refreshes the open picker. The position is looked up only when Delete
        /// is pressed.
        /// </summary>
        void ITaskCategoriesManager.deleteTaskCategory(int position, string categoryName)
        {
            Android.App.AlertDialog.Builder builder = new AlertDialog.Builder(context, Resource.Style.alertDialogStyle);
            builder.SetTitle(Android.App.Application.Context.Resources.GetString(Resource.String.delete_category_message));
            builder.SetMessage(Html.FromHtml(String.Format(Android.App.Application.Context.Resources.GetString(Resource.String.delete_category_details), categoryName)));
            builder.SetPositiveButton(Resource.String.delete_task_btn_string, (senderAlert, args) =>
            {
                FFNDB.deleteTaskCategory(Utils.taskCategoriesList[position].categoryName);
                Utils.taskCategoriesList.RemoveAt(position);
                MyPagerAdapterDRADERIO.mainActivity.loadCategoryNames();
                categoryUI.categoryListUpdated();
            });
            builder.SetNegativeButton(Resource.String.cancel_btn_string, (senderAlert, args) =>
            {
                return;
            });
            AlertDialog dialog = builder.Create();
            dialog.Show();
            dialog.Window.SetLayout(Android.App.Application.Context.Resources.DisplayMetrics.WidthPixels - Utils.pxFromDP(5), dialog.Window.Attributes.Height);
        }

        /// <summary>
        /// Adds a category unless one with the same name already exists, ignoring case; for
        /// example, "work" is rejected when "Work" exists. That early return also skips the
        /// database insert. A new name is added, the list is re-sorted and every entry's position
        /// is renumbered from 0.
        /// </summary>
        void ITaskCategoriesManager.addTaskCategory(string taskCategoryName, string taskCategorydescription)
        {
            TaskCategoriesDetails categoriesDetails = new TaskCategoriesDetails()
            {
                categoryName = taskCategoryName,
                categoryDescription = taskCategorydescription
            };
            // A null name skips the duplicate test and the list changes, but the record is still
            // refreshed in the picker and inserted into FFNDB.
            if (taskCategoryName != null)
            {
                string taskCategoryNameLowerCase = taskCategoryName.ToLower();
                foreach (TaskCategoriesDetails taskCategoriesDetails in Utils.taskCategoriesList)
                {
                    if (taskCategoriesDetails.categoryName.ToLower().Equals(taskCategoryNameLowerCase))
                    {
                        return;
                    }
                }

                Utils.taskCategoriesList.Add(categoriesDetails);
                Utils.sortTaskCategories(Utils.taskCategoriesList);
                // Positions are rewritten after sorting, so each entry's position equals its
                // index; for example, adding "B" to [A, C] gives A=0, B=1, C=2.
                int index = 0;
                foreach (TaskCategoriesDetails tcd in Utils.taskCategoriesList)
                {
                    tcd.position = index;
                    index++;
                }
            }
            categoryUI.categoryListUpdated();
            FFNDB.insertTaskCategory(categoriesDetails);
        }

        /// <summary>
        /// Applies the category chosen in the picker to the note. Picking the entry whose name
        /// equals the "uncategorized" string, ignoring case, clears the note's category rather than
        /// storing that label. When the current user owns the note, the managing copy gets the same
        /// value. The result is then written to FFNDB and the pending list is redrawn.
        /// </summary>
        void ITaskCategoriesManager.setSelectedTaskCategory(int position, Note ev)
        {
            // The chosen index is stored in the shared selection before the entry is looked up, so
            // the next showCategoriesDialog with no match falls back to it.
            Utils.selectedTaskcategory = position;
            TaskCategoriesDetails taskCategoriesDetails = ((ITaskCategoriesManager)this).getTaskCategory(Utils.selectedTaskcategory);
            if (taskCategoriesDetails.categoryName.ToLower().Equals(Android.App.Application.Context.Resources.GetString(Resource.String.uncategorized).ToLower()))
            {
                ev.taskCategory = string.Empty;
            }
            else
            {
                ev.taskCategory = taskCategoriesDetails.categoryName;
            }
            if (Utils.currentUser.userPrimaryKey == ev.userPrimaryKey)
            {
                FFNHRLayer.Note note = DataManager.getManagingNoteFromPrimaryKey(ev.footNotePrimaryKey);
                if (note != null)
                {
                    note.taskCategory = ev.taskCategory;
                }
            }
            FFNDB.updateActiveNoteTaskCategory(ev.taskCategory, ev.footNotePrimaryKey);
            ((ITaskCategoriesManager)this).categoryUpdated();
        }

        /// <summary>
        /// Redraws the pending page through the pager adapter; this does not refresh this adapter
        /// directly.
        /// </summary>
        void ITaskCategoriesManager.categoryUpdated()
        {
            MyPagerAdapterDRADERIO.redrawPendingTasksView();
        }
    }
}
