/*
 * Binds the tasks the current user is managing to reusable row tiles. Each row's Note comes from
 * DataManager by position, and local state such as display settings, reminders and reply notes
 * comes from FFNDB. GetView fills a new or recycled tile, keeps the row position and several click
 * handlers in a ViewTagHolder on the tile, and detaches the stored handlers before the tile is
 * rebound. Taps open other activities, a priority popup that saves the new priority, or a
 * terminate dialog that collapses the row and reloads DataManager. A one-minute timer redraws
 * every row so the countdown text stays current while it runs.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Transitions;
using Android.Preferences;
using Android.Media;
using Android.Text;
using Android.Views;
using Android.Support.V4.App;
using Android.Support.V4.Graphics;
using Android.Support.V4.Widget;
using Android.OS;
using Android.Views.Animations;
using Android.Animation;
using Android.Widget;
using Android.Util;
using System.Threading.Tasks;
using static Android.Widget.SeekBar;
using System.IO;
using FFNHRLayer;
using Microsoft.AspNet.SignalR.Client.Hubs;
using Microsoft.AspNet.SignalR.Client.Http;
using Microsoft.AspNet.SignalR.Client.Transports;
using AndroidHUD;

namespace DorlaFen.Droid
{
    /// <summary>
    /// List adapter that holds no items of its own: Count and the indexer ask DataManager on every
    /// call, so a reload of DataManager shows up once NotifyDataSetChanged runs.
    /// </summary>
    public class ManagingFootnoteAdapter : BaseAdapter<Note>
    {
        /// <summary>
        /// Activity used to inflate tiles, start other activities, read resources and post work to
        /// the UI thread.
        /// </summary>
        internal Activity context = null;
        /// <summary>
        /// These view fields belong to the row being bound: GetView reassigns them on every call,
        /// and HideShowTextView, HideShowWaveformView and HideShowImageView read them, so they only
        /// ever describe the last tile bound.
        /// </summary>
        ImageView imgStatus = null;
        TextView noteTitle = null;
        TextView waitingTime = null;
        LinearLayout pendingTextLL = null;
        LinearLayout pendingNoImageLL = null;
        TextView waitingTaskCreated = null;
        LinearLayout pendingRelativeLL = null;
        ImageView imgAudioWaveform = null;
        ImageView iconClock;
        ImageView videoPlayIcon = null;
        /// <summary>
        /// Created by startUpdateTimer and released by stopUpdateTimer; null means no periodic
        /// refresh is running.
        /// </summary>
        System.Timers.Timer listViewUpdatetimer = null;
        /// <summary>
        /// Maximum caption length passed to Utils.truncateText for picture, audio and video
        /// captions.
        /// </summary>
        private int captionLength = 90;
        /// <summary>
        /// Progress value handed to AndHUD in ShowHUD; nothing in this class changes it from -1.
        /// </summary>
        private int progressUpdate = -1;
        /// <summary>
        /// One priority icon per tile variant (text, audio, image); GetView checks each for
        /// existing listeners before attaching the shared priority handler.
        /// </summary>
        ImageView priorityTextTaskID = null;
        ImageView priorityAudioTaskID = null;
        ImageView priorityImageTaskID = null;
        /// <summary>
        /// Replaced by every informationSelected call; cancelDownload cancels the most recent one
        /// when the loading HUD is cancelled, and informationSelected checks it once the server
        /// call returns.
        /// </summary>
        private CancellationTokenSource cancelationTokenSource;

        /// <summary>
        /// Keeps the activity for later use and reports the screen to Anlaytics.screenTracker once
        /// per adapter instance.
        /// </summary>
        public ManagingFootnoteAdapter(Activity context) : base()
        {
            this.context = context;
            Anlaytics.screenTracker("Managing Task Screen");
        }

      

        /// <summary>
        /// Stops and releases the refresh timer, then clears the field so a later startUpdateTimer
        /// can create a new one; with no timer running the call does nothing.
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

        public void startUpdateTimer()
        {
            // A timer is created only when none exists, so repeated calls never stack several
            // refresh timers on the same adapter.
            if (listViewUpdatetimer == null)
            {
                //timer interval in ms = 60000 = 1 minute
                listViewUpdatetimer = new System.Timers.Timer(60000);
                listViewUpdatetimer.Elapsed += timeElapsed;
                // Stop has no effect on the new timer; Start enables it, and the first Elapsed
                // event comes after one full 60000 ms interval.
                listViewUpdatetimer.Stop();
                listViewUpdatetimer.Start();
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, but adapter notifications
        /// must run on the UI thread, hence RunOnUiThread; the redraw makes GetView recompute each
        /// row's due text through formatDateView.
        /// </summary>
        private void timeElapsed(Object sender, ElapsedEventArgs e)
        {
            context.RunOnUiThread(() => this.NotifyDataSetChanged());
        }

        /// <summary>
        /// The row id is just the position, so ids shift whenever DataManager reorders or reloads
        /// the managing data.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override Note this[int position]
        {
            get { return DataManager.getManagingData(position); }  
        }

        public override int Count
        {
            get { return DataManager.getManagingDataCount(); }
        }

        /// <summary>
        /// Builds or refreshes one tile: reuse or inflate the view, record the position in the tag,
        /// make sure display properties exist, then set chat, reminder, status, date and
        /// type-specific content, and attach click handlers only to views that have none. Handlers
        /// read the position from the tag when tapped, so those not detached on rebind still act on
        /// the tile's current row.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;

            try
            {
                if (view == null) // no view to re-use, create new
                {
                    // Inflated without a parent; on phones the main layout is stretched to the
                    // full list width, while tablets keep the width from the layout file.
                    view = context.LayoutInflater.Inflate(Resource.Layout.ManagingTaskTile, null);
                    if (!Utils.isTablet(context))
                    {
                        view.FindViewById<LinearLayout>(Resource.Id.mainLinearLayout).LayoutParameters.Width = ViewGroup.LayoutParams.MatchParent;
                    }
                }

                // A new tile gets a holder carrying its position; a recycled tile first loses the
                // handlers stored in its holder, and then the holder is pointed at the new
                // position.
                if (view.Tag == null)
                {
                    view.Tag = new ViewTagHolder(position);
                }
                else
                {
                    // Detaching here lets the HasOnClickListeners checks further down attach fresh
                    // handlers whose closures capture this row's status list rather than the
                    // previous row's.
                    removeDownloadTaskFileEventHandlers(view);
                    ((ViewTagHolder)view.Tag).listItemPosition = position;
                    // A row collapsed by terminating its task is shown again at its layout height.
                    view.FindViewById<LinearLayout>(Resource.Id.task_main_window).LayoutParameters.Height = ViewGroup.LayoutParams.WrapContent;
                }

                // The note for this position is captured by several closures created later in this
                // call.
                var ev = DataManager.getManagingData(position);

                // A missing record is created with default values and saved, so formatDateView,
                // which reads the record again, finds one for every note that has a due date.
                NoteDisplayProperties nDisplayProp = FFNDB.getNoteDisplayProperties(ev.footNotePrimaryKey);
                if (nDisplayProp == null)
                {
                    nDisplayProp = new NoteDisplayProperties();
                    FFNDB.insertNoteDisplayProperties(ev.footNotePrimaryKey, nDisplayProp);
                }
             
                // Overwrites the shared row fields; the HideShow helpers called in the type switch
                // below depend on these now pointing at this tile's views.
                imgStatus = view.FindViewById<ImageView>(Resource.Id.imgStatus);
                noteTitle = view.FindViewById<TextView>(Resource.Id.txtNoteTitle);
                waitingTime = view.FindViewById<TextView>(Resource.Id.waitingTime);
                pendingTextLL = view.FindViewById<LinearLayout>(Resource.Id.pendingTextLL);
                pendingNoImageLL = view.FindViewById<LinearLayout>(Resource.Id.pendingNoImageLL);
                waitingTaskCreated = view.FindViewById<TextView>(Resource.Id.waitingTaskCreated);
                pendingRelativeLL = view.FindViewById<LinearLayout>(Resource.Id.pendingRelativeLL);
                imgAudioWaveform = view.FindViewById<ImageView>(Resource.Id.imgAudioWaveform);
                iconClock = view.FindViewById<ImageView>(Resource.Id.icon_clock);
                videoPlayIcon = view.FindViewById<ImageView>(Resource.Id.videoPlayIcon);
                priorityTextTaskID = view.FindViewById<ImageView>(Resource.Id.priorityTextTaskID);
                priorityAudioTaskID = view.FindViewById<ImageView>(Resource.Id.priorityAudioTaskID);
                priorityImageTaskID = view.FindViewById<ImageView>(Resource.Id.priorityImageTaskID);

                ImageView iv_PlusMinus = view.FindViewById<ImageView>(Resource.Id.iv_PlusMinus);

                ImageView iv_Status = view.FindViewById<ImageView>(Resource.Id.imgTaskInfo);
                ImageView iv_Chat = view.FindViewById<ImageView>(Resource.Id.iv_Chat);

                // The chat icon has three states checked in order: any unviewed reply note wins
                // over viewed ones, and a conversation with neither gets the third image.
                if (FFNDB.anyUnviewedReplyNotes(ev.conversationKey))
                {
                    iv_Chat.SetImageResource(Resource.Drawable.CBA);
                }
                else if (FFNDB.anyViewedReplyNotes(ev.conversationKey))
                {
                    iv_Chat.SetImageResource(Resource.Drawable.CB);
                }
                else
                {
                    iv_Chat.SetImageResource(Resource.Drawable.CGM);
                }
                iv_Chat.Invalidate();
                // The due text is written before the status rows; it reads the display properties
                // ensured above.
                formatDateView(ev, view);

                // The processed status list drives the status rows, the "To:" line, and whether
                // the info and chat taps open their screens or show the waiting-for-server
                // message.
                List<UserStatus> UserStatusList = Utils.getProcessedUserStatusList(ev, context);

                setStatusView(view, UserStatusList);

                TextView tv_status = view.FindViewById<TextView>(Resource.Id.tv_status);
                String statusText = null;
                // With no entries the recipient text falls back to "Unknown".
                if (UserStatusList.Count > 0)
                {
                    statusText = Utils.getStatusListEntryWithAName(UserStatusList);
                }
                else
                {
                    statusText = "Unknown";
                }

                // Writes the black "To:" prefix followed by the status entry text chosen above.
                if (UserStatusList.Count >= 0)
                {
                    tv_status.SetText(Html.FromHtml("<font color='#000000'>To: </font>" + statusText), TextView.BufferType.Spannable);
                }

                // With several recipients the line is rewritten with a count of the others; for
                // three entries it ends in " +2".
                if (UserStatusList.Count > 1)
                {
                    tv_status.SetText(Html.FromHtml("<font color='#000000'>To: </font>" + statusText + "<font color='#000000'> +" + (UserStatusList.Count - 1) + "</font>"), TextView.BufferType.Spannable);
                }

                ImageView iv_reminderIcon = view.FindViewById<ImageView>(Resource.Id.iv_reminderIcon);
                // A stored reminder for the conversation switches the bell to its blue image;
                // otherwise the plain bell is shown.
                if (FFNDB.getReminder(ev.conversationKey) != null)
                {
                    iv_reminderIcon.SetImageResource(Resource.Drawable.ico_bellblu);
                }
                else
                {
                    iv_reminderIcon.SetImageResource(Resource.Drawable.ico_bell);
                }

                // The caption view is hidden first so a recycled tile never keeps a previous row's
                // caption; only the picture, audio and video branches show it again, and only for
                // captions with non-whitespace text.
                view.FindViewById<TextView>(Resource.Id.selectedImageID).Visibility = ViewStates.Gone;

                // Each branch makes one of the three content groups visible (text, waveform,
                // image) and hides the other two, then sets the priority icon inside the visible
                // group.
                switch (ev.footNoteFileType)
                {
                    case Utils.TYPE_TEXT:
                        // HideShowTextView clears the title, so the caption has to be assigned
                        // after it, as done two lines below.
                        HideShowTextView(ViewStates.Visible);
                        HideShowWaveformView(ViewStates.Gone);
                        HideShowImageView(ViewStates.Gone);
                        noteTitle.Text = ev.caption;
                        // ev.rotation carries the priority in its low two bits; setPriorityIcon
                        // looks only at those bits.
                        setPriorityIcon(view.FindViewById<ImageView>(Resource.Id.priorityTextTaskID), ev.rotation);
                        break;
                    case Utils.TAKEN_PICTURE:
                        HideShowTextView(ViewStates.Gone);
                        HideShowWaveformView(ViewStates.Gone);
                        HideShowImageView(ViewStates.Visible);
                        // Photos never show the play overlay; only the video branch turns it on.
                        videoPlayIcon.Visibility = ViewStates.Gone;
                        // With a thumbnail path the image is decoded from that file; without one a
                        // pending placeholder is shown instead.
                        if (!string.IsNullOrEmpty(ev.tNailPath))
                        {
                            imgStatus.Rotation = 0;
                            Bitmap bmp = Utils.decodeBitmapFileDescriptor(ev.tNailPath);
                            imgStatus.SetImageBitmap(bmp);
                        }
                        else
                        {
                            imgStatus.SetImageResource(Resource.Drawable.image_pending);
                        }

                        // The caption is cut to captionLength characters and then parsed as HTML,
                        // so markup inside the caption is rendered rather than shown as text.
                        if (!string.IsNullOrWhiteSpace(ev.caption))
                        {
                            var tvCaption = view.FindViewById<TextView>(Resource.Id.selectedImageID);
                            Utils.setTextSize(tvCaption);
                            tvCaption.SetText(Html.FromHtml(Utils.truncateText(ev.caption, captionLength)), TextView.BufferType.Spannable);
                            tvCaption.Visibility = ViewStates.Visible;
                        }

                        setPriorityIcon(view.FindViewById<ImageView>(Resource.Id.priorityImageTaskID), ev.rotation);
                        break;
                    case Utils.TYPE_AUDIO:
                        HideShowTextView(ViewStates.Gone);
                        HideShowWaveformView(ViewStates.Visible);
                        HideShowImageView(ViewStates.Gone);
                        // Audio rows show the pending waveform image on every bind.
                        imgAudioWaveform.SetImageResource(Resource.Drawable.audioPendingIcon);

                        if (!string.IsNullOrWhiteSpace(ev.caption))
                        {
                            var tvCaption = view.FindViewById<TextView>(Resource.Id.selectedImageID);
                            Utils.setTextSize(tvCaption);
                            tvCaption.SetText(Html.FromHtml(Utils.truncateText(ev.caption, captionLength)), TextView.BufferType.Spannable);
                            tvCaption.Visibility = ViewStates.Visible;
                        }

                        setPriorityIcon(view.FindViewById<ImageView>(Resource.Id.priorityAudioTaskID), ev.rotation);
                        break;
                    // Same steps as the picture branch, except the play overlay is made visible at
                    // the end.
                    case Utils.TAKEN_VIDEO:
                        HideShowTextView(ViewStates.Gone);
                        HideShowWaveformView(ViewStates.Gone);
                        HideShowImageView(ViewStates.Visible);
                        if (!string.IsNullOrEmpty(ev.tNailPath))
                        {
                            Bitmap bmp = Utils.decodeBitmapFileDescriptor(ev.tNailPath);
                            imgStatus.SetImageBitmap(bmp);
                        }
                        else
                        {
                            imgStatus.SetImageResource(Resource.Drawable.image_pending);
                        }

                        if (!string.IsNullOrWhiteSpace(ev.caption))
                        {
                            var tvCaption = view.FindViewById<TextView>(Resource.Id.selectedImageID);
                            Utils.setTextSize(tvCaption);
                            tvCaption.SetText(Html.FromHtml(Utils.truncateText(ev.caption, captionLength)), TextView.BufferType.Spannable);
                            tvCaption.Visibility = ViewStates.Visible;
                        }
                        videoPlayIcon.Visibility = ViewStates.Visible;
                        setPriorityIcon(view.FindViewById<ImageView>(Resource.Id.priorityImageTaskID), ev.rotation);
                        break;
                }

                // Opens the priority popup anchored at the tile's priority area; the same delegate
                // is attached to whichever of the three priority icons lacks a listener.
                EventHandler priorityEvent = (object sender, EventArgs e) =>
                {
                    showPriorityOptionsDialog(view, view.FindViewById<RelativeLayout>(Resource.Id.priorityID));

                };
                // One handler is shared by all three priority icons and recorded once, so
                // removeDownloadTaskFileEventHandlers can detach it from all three.
                if (!priorityTextTaskID.HasOnClickListeners)
                {
                    priorityTextTaskID.Click += priorityEvent;
                    ((ViewTagHolder)view.Tag).downloadPriorityEventHandler = priorityEvent;
                }

                if (!priorityAudioTaskID.HasOnClickListeners)
                {
                    priorityAudioTaskID.Click += priorityEvent;
                    ((ViewTagHolder)view.Tag).downloadPriorityEventHandler = priorityEvent;
                }

                if (!priorityImageTaskID.HasOnClickListeners)
                {
                    priorityImageTaskID.Click += priorityEvent;
                    ((ViewTagHolder)view.Tag).downloadPriorityEventHandler = priorityEvent;
                }

                // Shared by the plus/minus icon and the due text; it is not stored in the tag, so
                // it stays attached across rebinds and reads the current position when tapped.
                EventHandler dateFormatEvent = (object sender, EventArgs e) =>
          {
              swapDateFormat(view);
          };

                if (!iv_PlusMinus.HasOnClickListeners)
                {
                    iv_PlusMinus.Click += dateFormatEvent;
                }

                if (!waitingTime.HasOnClickListeners)
                {
                    waitingTime.Click += dateFormatEvent;
                }

                if (!iv_reminderIcon.HasOnClickListeners)
                {
                    // Attached once per tile and never detached; setReminderSelected takes the row
                    // from the tag, not from the note captured here.
                    iv_reminderIcon.Click += (object sender, EventArgs e) =>
                    {
                        setReminderSelected(view, ev);
                    };
                }

                if (!imgStatus.HasOnClickListeners)
                {
                    // Opening a task runs on a thread-pool thread through viewSelected; the same
                    // handler serves the thumbnail, title, caption and waveform, and is stored so
                    // all four can be detached on rebind.
                    EventHandler itemSelectedEvent = (object sender, EventArgs e) =>
                    {
                        ThreadPool.QueueUserWorkItem(o => viewSelected(view));

                    };

                    imgStatus.Click += itemSelectedEvent;
                    noteTitle.Click += itemSelectedEvent;
                    view.FindViewById<TextView>(Resource.Id.selectedImageID).Click += itemSelectedEvent;
                    imgAudioWaveform.Click += itemSelectedEvent;
                    ((ViewTagHolder)view.Tag).downloadTaskFileEventHandler = itemSelectedEvent;
                }

                ImageView completed_task_file_non = view.FindViewById<ImageView>(Resource.Id.completed_task_file_non);
                if (!completed_task_file_non.HasOnClickListeners)
                {
                    // The tap is posted to the UI thread before terminateTask builds its
                    // confirmation dialog.
                    EventHandler terminateEvent = (object sender, EventArgs e) =>
                    {
                        context.RunOnUiThread(() =>
                        {
                            terminateTask(view);
                        });
                    };
                    completed_task_file_non.Click += terminateEvent;
                    ((ViewTagHolder)view.Tag).completedTaskFileEventHandler = terminateEvent;
                }

                if (!iv_Status.HasOnClickListeners)
                {
                    // Uses the status list captured at the binding that attached it; since this
                    // handler is detached on every rebind, the list matches the current row. With
                    // entries, task info is fetched off the UI thread; with none, a
                    // waiting-for-server message is shown.
                    EventHandler informationEvent = (object sender, EventArgs e) =>
                    {
                        if (UserStatusList.Count > 0)
                        {
                            ThreadPool.QueueUserWorkItem(o => informationSelected(view));
                        }
                        else
                        {
                            context.RunOnUiThread(() =>
                            {
                                Utils.generalMessageDialog(context, context.Resources.GetString(Resource.String.waitingForServer), "TaskMessenger");
                            });
                        }
                    };

                    iv_Status.Click += informationEvent;
                    tv_status.Click += informationEvent;
                    ((ViewTagHolder)view.Tag).getInformationEventHandler = informationEvent;
                }

                if (!iv_Chat.HasOnClickListeners)
                {
                    // Follows the same rule as the info handler: chat opens only when the status
                    // list has entries. Click events run on the UI thread, so the message dialog
                    // is shown directly.
                    EventHandler chatEvent = (object sender, EventArgs e) =>
                    {
                        if (UserStatusList.Count > 0)
                        {
                            chatSelected(view);
                        }
                        else
                        {
                            Utils.generalMessageDialog(context, context.Resources.GetString(Resource.String.waitingForServer), "TaskMessenger");
                        }
                    };
                    iv_Chat.Click += chatEvent;
                    ((ViewTagHolder)view.Tag).getChatEventHandler = chatEvent;
                }

                // The clock icon opens the due-date screen; it is attached once per tile and finds
                // its row through the tag position.
                if (!iconClock.HasOnClickListeners)
                {
                    iconClock.Click += (object sender, EventArgs e) =>
                    {
                        setDueDateSelected(view);
                    };
                }
                
                // The grey tint is applied on every bind.
                iconClock.SetColorFilter(context.Resources.GetColor(Resource.Color.lightgreyIcon));

            }
            catch (Exception e)
            {
            }
            return view;
        }

        /// <summary>
        /// Chooses the icon from the low two bits of the value; for example 6 becomes 6 &amp; 3 = 2
        /// before it is compared with the NoteRotation constants. A value matching none of the
        /// three leaves the current image in place.
        /// </summary>
        private void setPriorityIcon(ImageView iv, int priority)
        {
            priority = priority & 3;

            if ((priority & 3) == NoteRotation.Normal)
            {
                iv.SetImageResource(Resource.Drawable.priority_icon_0);
            }
            if (priority == NoteRotation.Low)
            {
                iv.SetImageResource(Resource.Drawable.priority_icon_1);
            }
            if (priority == NoteRotation.High)
            {
                iv.SetImageResource(Resource.Drawable.priority_icon_2);
            }
        }
        /// <summary>
        /// Opens the due-date screen for this row, passing its position and the Managing page
        /// slider position; the result returns to the activity under ActivityEventIDs.dueDateSet.
        /// </summary>
        public void setDueDateSelected(View view)
        {
            int position = ((ViewTagHolder)view.Tag).listItemPosition;
            Intent intent = null;

            intent = new Intent(context, typeof(SetDueDateActivity));
            intent.PutExtra("notePosition", position);
            intent.PutExtra("pageSliderPosition", (int)PageSliderPosition.Managing);

            context.StartActivityForResult(intent, (int)ActivityEventIDs.dueDateSet);
            context.OverridePendingTransition(Android.Resource.Animation.FadeIn, Android.Resource.Animation.FadeOut);

        }

        /// <summary>
        /// Opens the reminder screen for this row with the same extras as the due-date screen; the
        /// result returns under ActivityEventIDs.reminderSet.
        /// </summary>
        public void setReminderSelected(View view, Note ev)
        {
            int position = ((ViewTagHolder)view.Tag).listItemPosition;
            Intent intent = null;

            intent = new Intent(context, typeof(SetReminderActivity));
            intent.PutExtra("notePosition", position);
            intent.PutExtra("pageSliderPosition", (int)PageSliderPosition.Managing);

            context.StartActivityForResult(intent, (int)ActivityEventIDs.reminderSet);
            context.OverridePendingTransition(Android.Resource.Animation.FadeIn, Android.Resource.Animation.FadeOut);
        }
        
        /// <summary>
        /// Undoes the attachments recorded in the tile's ViewTagHolder so GetView can attach new
        /// ones for the new row. Handlers that GetView does not store, such as the date, reminder,
        /// clock and status-container ones, stay attached.
        /// </summary>
        private void removeDownloadTaskFileEventHandlers(View view)
        {
            EventHandler eventHandler = ((ViewTagHolder)view.Tag).downloadTaskFileEventHandler;
            if (eventHandler != null)
            {
                // The item-selection handler was attached to four views, so it is removed from all
                // four before the holder entry is cleared.
                view.FindViewById<ImageView>(Resource.Id.imgStatus).Click -= eventHandler;
                view.FindViewById<TextView>(Resource.Id.txtNoteTitle).Click -= eventHandler;
                view.FindViewById<ImageView>(Resource.Id.imgAudioWaveform).Click -= eventHandler;
                view.FindViewById<TextView>(Resource.Id.selectedImageID).Click -= eventHandler;
                ((ViewTagHolder)view.Tag).downloadTaskFileEventHandler = null;
            }

            ImageView imgStatus = view.FindViewById<ImageView>(Resource.Id.imgStatus);

            if (imgStatus.Drawable != null)
            {
                Bitmap bitmap = ((BitmapDrawable)imgStatus.Drawable).Bitmap;
            }

            // The stored handler is not cleared afterwards.
            eventHandler = ((ViewTagHolder)view.Tag).downloadPriorityEventHandler;
            // Removed from all three priority icons, since GetView may have attached the same
            // delegate to each of them.
            if (eventHandler != null)
            {
                view.FindViewById<ImageView>(Resource.Id.priorityTextTaskID).Click -= eventHandler;
                view.FindViewById<ImageView>(Resource.Id.priorityImageTaskID).Click -= eventHandler;
                view.FindViewById<ImageView>(Resource.Id.priorityAudioTaskID).Click -= eventHandler;
            }


            // The terminate, information and chat handlers are each removed from every view they
            // were attached to and cleared from the holder.
            eventHandler = ((ViewTagHolder)view.Tag).completedTaskFileEventHandler;
            if (eventHandler != null)
            {
                view.FindViewById<ImageView>(Resource.Id.completed_task_file_non).Click -= eventHandler;
                ((ViewTagHolder)view.Tag).completedTaskFileEventHandler = null;
            }

            eventHandler = ((ViewTagHolder)view.Tag).getInformationEventHandler;
            if (eventHandler != null)
            {
                view.FindViewById<ImageView>(Resource.Id.imgTaskInfo).Click -= eventHandler;
                view.FindViewById<TextView>(Resource.Id.tv_status).Click -= eventHandler;
                ((ViewTagHolder)view.Tag).getInformationEventHandler = null;
            }

            eventHandler = ((ViewTagHolder)view.Tag).getChatEventHandler;
            if (eventHandler != null)
            {
                view.FindViewById<ImageView>(Resource.Id.iv_Chat).Click -= eventHandler;
                ((ViewTagHolder)view.Tag).getChatEventHandler = null;
            }

        }

        /// <summary>
        /// Tapping the plus/minus icon or the due text ends here, and the due-date screen is opened
        /// through setDueDateSelected.
        /// </summary>
        public void swapDateFormat(View view)
        {
            Note ev = DataManager.getManagingData(((ViewTagHolder)view.Tag).listItemPosition);

            int someDaysValue = (ev.expirationDate - DateTime.UtcNow).Days;

            setDueDateSelected(view);
        }

        /// <summary>
        /// Writes the due text and its label for one tile. The remaining time is the expiration
        /// date minus UTC now; overdue tasks use its absolute value in red under the over-time
        /// label, others use the primary colour under the expires-in label. The stored display
        /// format then picks either a date-and-time text or a day/hour/minute countdown.
        /// </summary>
        private void formatDateView(Note ev, View view)
        {
            TextView tvExpires = view.FindViewById<TextView>(Resource.Id.tvExpires);
            TextView waitingTime = view.FindViewById<TextView>(Resource.Id.waitingTime);
            LinearLayout tvExpiresLL = view.FindViewById<LinearLayout>(Resource.Id.tvExpiresLL);
            tvExpiresLL.Visibility = ViewStates.Visible;
            
            TimeSpan diff = ev.expirationDate - DateTime.UtcNow;
            // This check runs before the display properties are read, so rows without a due date
            // never depend on a stored record.
            if (diff.Days >= 17885)//User did not set a due date
            {
                tvExpires.Visibility = ViewStates.Gone;
                waitingTime.SetTextColor(Android.Graphics.Color.Black);
                waitingTime.Text = "Due date not set";
                return;
            }

            NoteDisplayProperties nDisplayProp = FFNDB.getNoteDisplayProperties(ev.footNotePrimaryKey);
            // Overdue spans are negative, and Duration makes them positive so the same formatting
            // applies; for example -1 day -2 h is shown as 1 day 2 h.
            if (diff.Ticks < 0)//Task Overdue
            {
                diff = diff.Duration();
                waitingTime.SetTextColor(context.Resources.GetColor(Resource.Color.materialRed));
                tvExpires.Text = context.Resources.GetString(Resource.String.over_time);
            }
            else //Due in
            {
                waitingTime.SetTextColor(context.Resources.GetColor(Resource.Color.textColorPrimary));
                tvExpires.Text = context.Resources.GetString(Resource.String.expires_in);
            }

            // Date mode hides the label and shows the custom formatted due date followed by its
            // local time.
            if (nDisplayProp.dueDateFormat == DueDateFormat.Date)
            {
                tvExpires.Visibility = ViewStates.Gone;
                var fmt = Utils.getCustomFormattedDueDate(ev.expirationDate, true);
                waitingTime.Text = string.Format("{0} {1}  ", fmt, ev.expirationDate.ToLocalTime().ToString(Utils.timeFormat, Utils.dateTimeCultureInfo));
                return;
            }

            // Countdown example: 2 days 3 h 15 min left gives " 2d 3h 15m  "; under one day, 5 h 4
            // min gives " 5h 4m  ".
            if (nDisplayProp.dueDateFormat == DueDateFormat.CountDown)//count down, default
            {
                tvExpires.Visibility = ViewStates.Visible;
                if (diff.Days > 0)
                {
                    waitingTime.Text = string.Format(" {0}d {1}h {2}m  ", diff.Days, diff.Hours, diff.Minutes);
                }
                else
                {
                    waitingTime.Text = string.Format(" {0}h {1}m  ", diff.Hours, diff.Minutes);
                }
            }
        }

        private NoteDisplayProperties swapDateView(Note ev, View view)
        {
            TextView tvExpires = view.FindViewById<TextView>(Resource.Id.tvExpires);
            NoteDisplayProperties nDisplayProp = FFNDB.getNoteDisplayProperties(ev.footNotePrimaryKey);

            TextView waitingTime = view.FindViewById<TextView>(Resource.Id.waitingTime);

            TimeSpan diff = ev.expirationDate - DateTime.UtcNow;
            if (diff.Ticks < 0)//Task Overdue
            {
                diff = diff.Duration();
                waitingTime.SetTextColor(context.Resources.GetColor(Resource.Color.materialRed));
                tvExpires.Text = context.Resources.GetString(Resource.String.over_time);
            }
            else //Due in
            {
                waitingTime.SetTextColor(context.Resources.GetColor(Resource.Color.textColorPrimary));
                tvExpires.Text = context.Resources.GetString(Resource.String.expires_in);
            }

            if (nDisplayProp.dueDateFormat == DueDateFormat.CountDown)//count down, default
            {
                nDisplayProp.dueDateFormat = DueDateFormat.Date;
                tvExpires.Visibility = ViewStates.Gone;
                var fmt = Utils.getCustomFormattedDueDate(ev.expirationDate, true);
                waitingTime.Text = string.Format("{0} {1}  ", fmt, ev.expirationDate.ToLocalTime().ToString(Utils.timeFormat, Utils.dateTimeCultureInfo));
            }
            else if (nDisplayProp.dueDateFormat == DueDateFormat.Date)
            {
                nDisplayProp.dueDateFormat = DueDateFormat.CountDown;
                tvExpires.Visibility = ViewStates.Visible;
                if (diff.Days > 0)
                {
                    waitingTime.Text = string.Format(" {0}d {1}h {2}m  ", diff.Days, diff.Hours, diff.Minutes);
                }
                else
                {
                    waitingTime.Text = string.Format(" {0}h {1}m  ", diff.Hours, diff.Minutes);
                }
            }

            return nDisplayProp;
        }

        /// <summary>
        /// Stages the note and its tile through ViewTaskParcel.viewTaskFactory, then starts the
        /// viewer: audio notes get ViewTaskActivity, while picture, video and text notes get
        /// ViewImageTaskActivity. GetView calls this from a thread-pool thread.
        /// </summary>
        public void viewSelected(View view)
        {
            Note ev = DataManager.getManagingData(((ViewTagHolder)view.Tag).listItemPosition);

            ViewTaskParcel.viewTaskFactory(ev, view.FindViewById<LinearLayout>(Resource.Id.task_main_window), view, context, null);

            Intent intent = null;
            if (ev.footNoteFileType == Utils.TYPE_AUDIO)
            {
                intent = new Intent(context, typeof(ViewTaskActivity));
            }
            else if (ev.footNoteFileType == Utils.TAKEN_PICTURE || ev.footNoteFileType == Utils.TAKEN_VIDEO || ev.footNoteFileType == Utils.TYPE_TEXT)
            {
                intent = new Intent(context, typeof(ViewImageTaskActivity));
            }

            context.StartActivity(intent);
            context.OverridePendingTransition(Android.Resource.Animation.FadeIn, Android.Resource.Animation.FadeOut);
        }

        /// <summary>
        /// Starts the conversation screen with the row's conversation key as its only extra.
        /// </summary>
        public void chatSelected(View view)
        {
            Note ev = DataManager.getManagingData(((ViewTagHolder)view.Tag).listItemPosition);

            Intent intent = new Intent(context, typeof(TaskConversationActivity));
            intent.PutExtra("ConversationKey", ev.conversationKey);
            context.StartActivity(intent);
            context.OverridePendingTransition(Android.Resource.Animation.FadeIn, Android.Resource.Animation.FadeOut);
        }

        /// <summary>
        /// Loads delivery statuses for the row's note and opens the task-info screen. A new
        /// cancellation source is created and a cancellable loading HUD is shown; the server list
        /// is then awaited synchronously. Server entries are normalised and saved locally, and an
        /// empty reply falls back to local statuses. The result is filtered, staged in
        /// TaskInfoParcel, and TaskInfoActivity is started, or an error HUD appears when nothing
        /// was found.
        /// </summary>
        public void informationSelected(View view)
        {
            cancelationTokenSource = new CancellationTokenSource();
            context.RunOnUiThread(() =>
            {
                ShowHUD();
            });

            Note ev = DataManager.getManagingData(((ViewTagHolder)view.Tag).listItemPosition);
            // Blocks the calling thread until the server list arrives, so this must not run on the
            // UI thread; GetView and setStatusView queue it on the thread pool.
            List<UserStatus> UserStatusList = API.getAllStatusForNote(ev).GetAwaiter().GetResult();
            // Adds Utils.mainUIActivityDelay after the response before the screen changes, with
            // the loading HUD still up.
            Thread.Sleep(Utils.mainUIActivityDelay);

            // If the HUD was cancelled in the meantime, cancelDownload has already dismissed it
            // and nothing further happens.
            if (!cancelationTokenSource.IsCancellationRequested)
            {
                if (UserStatusList.Count > 0)
                {
                    Utils.normalizeStatusValues(UserStatusList);//this is so that details window does not double report timeout with paused and with sending
                    //and with repparted and blocked as opting out can overlap blocked. Also for both required and optional
                    saveDeliveryStatus(UserStatusList, ev);
                }
                else
                {
                    // With no server entries, locally stored statuses are used and the
                    // conversation's participating non-users are added to them.
                    UserStatusList = Utils.getDeliveryStatusLocal(ev);
                    API.addParticipatingNonUsersToStatusList(ev.conversationKey, UserStatusList);
                }

                if (UserStatusList.Count > 0)
                {
                    // The current user's own entry is dropped unless FFNDB marks them as a
                    // participating sender on this note.
                    if (!FFNDB.isParticipatingSender(ev.footNotePrimaryKey))
                    {
                        removeTaskOwnerFromList(UserStatusList);
                    }

                    Utils.processNonUserUserStatuses(UserStatusList);

                    Intent intent = null;

                    // The parcel is staged before the HUD is dismissed and TaskInfoActivity is
                    // started, so the new screen can read it.
                    TaskInfoParcel.taskInfoParcelFactory(ev, view, context, UserStatusList);

                    context.RunOnUiThread(() =>
                    {
                        DismissHUD();
                    });

                    intent = new Intent(context, typeof(TaskInfoActivity));
                    context.StartActivity(intent);

                    context.OverridePendingTransition(Android.Resource.Animation.FadeIn, Android.Resource.Animation.FadeOut);
                }
                else
                {
                    // With no status from either source, an error HUD is shown for 2.5 seconds,
                    // and both of its callbacks dismiss the HUD.
                    context.RunOnUiThread(() =>
                    {
                        AndHUD.Shared.ShowErrorWithStatus(context, "No Task Status Loaded. Try again later", MaskType.Black, TimeSpan.FromSeconds(2.5), () =>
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
        /// Removes entries without a user name and the first entry matching the current user, then
        /// stops scanning. Example: [null, A, me, B] loses the null at index 0 (x steps back to
        /// revisit index 0), keeps A, removes "me" and breaks, leaving [A, B].
        /// </summary>
        private void removeTaskOwnerFromList(List<UserStatus> userStatusList)
        {
            for (int x = 0; x < userStatusList.Count; x++)
            {
                UserStatus us = userStatusList[x];

                if (us.userName == null)
                {
                    userStatusList.RemoveAt(x);
                    x--;
                }
                else if (us.userName.Equals(Utils.currentUser.userName))
                {
                    userStatusList.RemoveAt(x);
                    break;
                }
            }
        }
        /// <summary>
        /// Error-HUD callback; dismissal is posted to the UI thread because AndHUD calls may arrive
        /// from any thread.
        /// </summary>
        private void cancelInfoError()
        {
            context.RunOnUiThread(() =>
            {
                DismissHUD();
            });
        }

        /// <summary>
        /// Persists server statuses, skipping participating non-users. When the current user is not
        /// the note's author each entry is inserted as a delivery status; when they are the author
        /// the active note's status is updated from the entry's status, note key, user key and
        /// update date.
        /// </summary>
        private void saveDeliveryStatus(List<UserStatus> userStatusList, Note ev)
        {
            foreach (UserStatus us in userStatusList)
            {
                if (!FFNDB.isParticipatingNonUser(us.userName, ev.conversationKey))
                {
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
        }

        /// <summary>
        /// Sets both text containers together and always empties the title; GetView assigns the
        /// caption afterwards for text notes.
        /// </summary>
        private void HideShowTextView(ViewStates viewStates)
        {
            pendingTextLL.Visibility = noteTitle.Visibility = viewStates;
            noteTitle.Text = string.Empty;
        }

        /// <summary>
        /// Shows or hides the waveform image together with its container.
        /// </summary>
        private void HideShowWaveformView(ViewStates viewStates)
        {
            imgAudioWaveform.Visibility = pendingRelativeLL.Visibility = viewStates;
        }

        /// <summary>
        /// Shows or hides the thumbnail with its container and resets the thumbnail rotation, so a
        /// recycled tile starts unrotated.
        /// </summary>
        private void HideShowImageView(ViewStates viewStates)
        {
            imgStatus.Visibility = pendingNoImageLL.Visibility = viewStates;
            imgStatus.Rotation = 0;
        }
        
        /// <summary>
        /// Marks the row's note Terminated and saves it locally first, tells the server in the
        /// background, and collapses the tile at once. A null note for the position skips all of
        /// these steps.
        /// </summary>
        public void terminateTaskProcess(View view)
        {
            try
            {
                int position = ((ViewTagHolder)view.Tag).listItemPosition;
                Note ev = DataManager.getManagingData(position);

                if (ev != null)
                {
                    ev.statusType = StatusTypes.Terminated;
                    FFNDB.updateActiveNoteActiveStatus(ev);
                    // The server call is not awaited; its errors are dropped, and the collapse
                    // starts without waiting for it.
                    Task.Run(async () =>
                    {
                        try
                        {
                            await API.terminateConversationAsync(ev.conversationKey);
                        }
                        catch (Exception)
                        { }
                    });
                    // A zero start delay starts the collapse immediately; its end reloads
                    // DataManager through animCompleted.
                    transitionTaskHeight(view.FindViewById<LinearLayout>(Resource.Id.task_main_window), 0);
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Asks for confirmation before terminating; only the positive button runs
        /// terminateTaskProcess, and the negative one just closes the dialog.
        /// </summary>
        private void terminateTask(View view)
        {
            AlertDialog.Builder alertDiag = new AlertDialog.Builder(context, Resource.Style.TerminateDialog);
            alertDiag.SetTitle(Application.Context.Resources.GetString(Resource.String.terminate_title));
            alertDiag.SetMessage(Application.Context.Resources.GetString(Resource.String.terminate_message));
            alertDiag.SetPositiveButton(Application.Context.Resources.GetString(Resource.String.terminate_option), (senderAlert, args) =>
            {
                terminateTaskProcess(view);
            });
            alertDiag.SetNegativeButton(Application.Context.Resources.GetString(Resource.String.terminate_cancel), (senderAlert, args) => { });

            var dialog = alertDiag.Create();
            dialog.Show();
            // Width is set after Show, once the dialog window exists, to the screen width less 5
            // dp, keeping the window's current height.
            dialog.Window.SetLayout(Application.Context.Resources.DisplayMetrics.WidthPixels - Utils.pxFromDP(5), dialog.Window.Attributes.Height);

        }
        /// <summary>
        /// Shrinks the task layout from its current height to 1 px over
        /// Utils.rollupAdapterFadeDuration with a decelerating curve, then sets it to 0 and reloads
        /// the data. startDelay postpones the start in milliseconds.
        /// </summary>
        private void transitionTaskHeight(LinearLayout taskMainWindow, long startDelay)
        {
            int initHeight = taskMainWindow.Height;
            int finalHeight = 1;
            int[] locs = new int[2];
            taskMainWindow.GetLocationInWindow(locs);

            ValueAnimator animator = ValueAnimator.OfInt(initHeight, finalHeight);
            animator.SetDuration((long)Utils.rollupAdapterFadeDuration);
            animator.StartDelay = startDelay;
            animator.SetInterpolator(new DecelerateInterpolator(Utils.rollupAdapterDecelerateInterpolator));

            animator.Update += (object sender, ValueAnimator.AnimatorUpdateEventArgs e) =>
            {
                ViewGroup.LayoutParams layoutParams = taskMainWindow.LayoutParameters;
                // Every frame writes the animated height back through LayoutParameters;
                // reassigning the params makes the view lay itself out again at the new height.
                layoutParams.Height = (int)animator.AnimatedValue;
                taskMainWindow.LayoutParameters = layoutParams;
            };

            animator.AnimationEnd += (object d, EventArgs e) =>
            {
                // The height ends at 0, and GetView sets it back to WrapContent when the tile is
                // reused. The position is read from a ViewTagHolder expected in the layout's own
                // Tag.
                taskMainWindow.LayoutParameters.Height = 0;
                animCompleted(((ViewTagHolder)taskMainWindow.Tag).listItemPosition);
            };

            animator.Start();
        }

        /// <summary>
        /// Reloads the completed and the managing data in DataManager after a row has collapsed.
        /// </summary>
        private void animCompleted(int position)
        {
   
            DataManager.LoadMyCompletedData();
            DataManager.LoadMyManagingData();
        }

        #region HUD

        /// <summary>
        /// Shows a cancellable loading HUD; cancelling it runs cancelDownload, which cancels the
        /// token of the informationSelected call in progress.
        /// </summary>
        private void ShowHUD()
        {
            AndHUD.Shared.Show(context, Application.Context.Resources.GetString(Resource.String.loading), progressUpdate, MaskType.Clear, null, null, true, () =>
            {
                cancelDownload();
            }, null, null);
        }
        private void DismissHUD()
        {
            AndHUD.Shared.Dismiss();
        }

        #endregion HUD

        /// <summary>
        /// Relies on cancelationTokenSource having been set, which informationSelected does before
        /// it shows the HUD that can call this.
        /// </summary>
        private void cancelDownload()
        {
            cancelationTokenSource.Cancel();
            context.RunOnUiThread(() =>
            {
                DismissHUD();
            });
        }

        /// <summary>
        /// Rebuilds the status rows for one tile from the processed list. The container is emptied
        /// first, so rows from a previous binding never pile up.
        /// </summary>
        private void setStatusView(View view, List<UserStatus> UserStatusList)
        {
            LinearLayout statusViews = view.FindViewById<LinearLayout>(Resource.Id.statusViews);
            statusViews.RemoveAllViews();

            // The container tap is attached only when there is a status to show and no listener
            // yet; it opens task info on a thread-pool thread.
            if (UserStatusList.Count > 0 && !statusViews.HasOnClickListeners)
            {
                statusViews.Click += (object sender, EventArgs e) =>
                {
                    ThreadPool.QueueUserWorkItem(o => informationSelected(view));
                };
            }

            foreach (UserStatus us in UserStatusList)
            {
                // A fresh row is inflated for each entry on every bind, because the container was
                // emptied above.
                View statusRow = context.LayoutInflater.Inflate(Resource.Layout.taskInfoListStatusInfo, null);
                statusViews.AddView(statusRow);
                ImageView imgViewIcon = statusRow.FindViewById<ImageView>(Resource.Id.imgViewIcon);
                imgViewIcon.SetBackgroundColor(Android.Graphics.Color.Transparent);
                TextView textViewStatus = statusRow.FindViewById<TextView>(Resource.Id.textViewStatus);
                // Several recipients: each row shows "Status: name"; a single recipient shows only
                // the status text, with its icon width fixed at 22 dp.
                if (UserStatusList.Count > 1)
                {
                    textViewStatus.SetText(Html.FromHtml("<font color='#000000'>" + getStatusText(us.status) + ": </font>" + us.name), TextView.BufferType.Spannable);
                }
                else
                {
                    imgViewIcon.LayoutParameters.Width = Utils.pxFromDP(22);
                    textViewStatus.Text = getStatusText(us.status);
                }

                // Replied variants share the icon of their base status; timeout and blocked share
                // one image, as do opting out and rejected, and terminated rows also get a red
                // background. A status matching no case keeps the inflated row's default icon.
                switch (us.status)
                {
                    case UserStatusTypes.Queued_Status:
                        imgViewIcon.SetImageResource(Resource.Drawable.details_sending);
                        break;
                    case UserStatusTypes.Sending_Status:
                        imgViewIcon.SetImageResource(Resource.Drawable.start_task_background);
                        break;
                    case UserStatusTypes.Delivered_Status:
                        imgViewIcon.SetImageResource(Resource.Drawable.details_delivered);
                        break;
                    case UserStatusTypes.Timeout_Status:
                        imgViewIcon.SetImageResource(Resource.Drawable.details_blocked);
                        break;
                    case UserStatusTypes.Viewed_Status:
                    case UserStatusTypes.ViewedReplied_Status:
                        imgViewIcon.SetImageResource(Resource.Drawable.details_viewed);
                        break;
                    case UserStatusTypes.Doing_Status:
                    case UserStatusTypes.DoingReplied_Status:
                        imgViewIcon.SetImageResource(Resource.Drawable.details_doing);
                        break;
                    case UserStatusTypes.Paused_Status:
                    case UserStatusTypes.PausedReplied_Status:
                        imgViewIcon.SetImageResource(Resource.Drawable.details_pause);
                        break;
                    case UserStatusTypes.Blocked_Status:
                    case UserStatusTypes.BlockedReplied_Status:
                        imgViewIcon.SetImageResource(Resource.Drawable.details_blocked);
                        break;
                    case UserStatusTypes.OptingOut_Status:
                    case UserStatusTypes.OptingOutReplied_Status:
                        imgViewIcon.SetImageResource(Resource.Drawable.details_rejection);
                        break;
                    case UserStatusTypes.Rejected_Status:
                    case UserStatusTypes.RejectedReplied_Status:
                        imgViewIcon.SetImageResource(Resource.Drawable.details_rejection);
                        break;
                    case UserStatusTypes.Reopening_Status:
                    case UserStatusTypes.ReopeningReplied_Status:
                        imgViewIcon.SetImageResource(Resource.Drawable.details_reopening);
                        break;
                    case UserStatusTypes.Done_Status:
                    case UserStatusTypes.DoneReplied_Status:
                        imgViewIcon.SetImageResource(Resource.Drawable.details_done);
                        break;
                    case UserStatusTypes.Terminated_Status:
                    case UserStatusTypes.ExpiredTerminated_Status:
                        imgViewIcon.SetImageResource(Resource.Drawable.minusIconSmallred);
                        imgViewIcon.SetBackgroundColor(Android.Graphics.Color.Red);
                        break;
                }
            }
        }

        /// <summary>
        /// Maps a user status code to its display label; replied variants get the same label as
        /// their base status, and any other code gives "Unknown Status".
        /// </summary>
        internal static string getStatusText(int userStatus)
        {
            switch (userStatus)
            {
                case UserStatusTypes.Queued_Status:
                    return "Queued";
                case UserStatusTypes.Sending_Status:
                    return "Sending";
                case UserStatusTypes.Delivered_Status:
                    return "Delivered";
                case UserStatusTypes.Timeout_Status:
                    return "Timeout";
                case UserStatusTypes.Viewed_Status:
                case UserStatusTypes.ViewedReplied_Status:
                    return "Viewed";
                case UserStatusTypes.Doing_Status:
                case UserStatusTypes.DoingReplied_Status:
                    return "Doing";
                case UserStatusTypes.Paused_Status:
                case UserStatusTypes.PausedReplied_Status:
                    return "Paused";
                case UserStatusTypes.Blocked_Status:
                case UserStatusTypes.BlockedReplied_Status:
                    return "Blocked";
                case UserStatusTypes.OptingOut_Status:
                case UserStatusTypes.OptingOutReplied_Status:
                    return "Opting Out";
                case UserStatusTypes.Rejected_Status:
                case UserStatusTypes.RejectedReplied_Status:
                    return "Rejected";
                case UserStatusTypes.Reopening_Status:
                case UserStatusTypes.ReopeningReplied_Status:
                    return "Reopening";
                case UserStatusTypes.Done_Status:
                case UserStatusTypes.DoneReplied_Status:
                    return "Done";
                case UserStatusTypes.Terminated_Status:
                case UserStatusTypes.ExpiredTerminated_Status:
                    return "Terminated";
                default:
                    return "Unknown Status";
            }
        }

        /// <summary>
        /// Reads the anchor's position on the screen and hands it to ShowPriorityPopup, which uses
        /// only its Y value.
        /// </summary>
        public void showPriorityOptionsDialog(View view, View anchorView)
        {
            int[] coordinates = new int[2];
            anchorView.GetLocationOnScreen(coordinates);
            System.Drawing.Point clickPoint = new System.Drawing.Point(coordinates[0], coordinates[1]);

            ShowPriorityPopup(clickPoint, view);
        }

        /// <summary>
        /// Builds a focusable popup listing the three priorities, highlights the current one, and
        /// wires all six controls to one handler. The handler stores the choice in the note's low
        /// two bits, updates the tile's icons, saves it locally (and to the server for the original
        /// author), closes the popup, and offers a resort when sorting by priority.
        /// </summary>
        private void ShowPriorityPopup(System.Drawing.Point p, View view)
        {
            View layout = context.LayoutInflater.Inflate(Resource.Layout.taskPriorityPopUpView, null);
            int position = ((ViewTagHolder)view.Tag).listItemPosition;

            Note ev = DataManager.getManagingData(position);

            PopupWindow priorityPopup = new PopupWindow(context);
            priorityPopup.ContentView = layout;
            priorityPopup.Width = ViewGroup.LayoutParams.WrapContent;
            priorityPopup.Height = ViewGroup.LayoutParams.WrapContent;
            priorityPopup.Focusable = true;
            // Slide-in and fade-out transitions, elevation and a white background are applied only
            // on Android M and later; older versions get a light grey background.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
            {
                priorityPopup.SetEnterTransition(new Android.Transitions.Slide());
                priorityPopup.SetExitTransition(new Android.Transitions.Fade());
            }
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
            {
                priorityPopup.Elevation = 40f;
            }
            // The popup is focusable but never needs the soft keyboard.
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

            // Only the low two bits of rotation hold the priority, so they alone decide which row
            // is highlighted.
            if ((ev.rotation & 3) == NoteRotation.Normal)
            {
                normalPriorityLL.SetBackgroundResource(Resource.Drawable.note_seen);
            }
            if ((ev.rotation & 3) == NoteRotation.Low)
            {
                lowPriorityLL.SetBackgroundResource(Resource.Drawable.add_statement_hover);

            }
            if ((ev.rotation & 3) == NoteRotation.High)
            {
                highPriorityLL.SetBackgroundResource(Resource.Drawable.to_do_list_save_checked);
            }

            EventHandler priorityEvent = (object sender, EventArgs e) =>
            {
                int pr = prioritySelected((View)sender, lowPriorityID, lowPriorityImageID, lowPriorityLL, normalPriorityID, normalPriorityImageID,
                    normalPriorityLL, highPriorityID, highPriorityImageID, highPriorityLL);
                // Keeps every bit above the low two and replaces those two with the choice.
                // Example: rotation 13 (binary 1101) and choice 2: 13 | 3 = 15, and 15 AND the
                // mask ending in binary 10 gives 14 (binary 1110), so the upper bits 11 stay and
                // the priority bits become 10.
                ev.rotation = ((ev.rotation | 3) & (int)(0xfffffffc | pr));

                setTaskPriorityUI(ev, view);

                // Only the conversation's original author posts the change to the server, in the
                // background; every user saves it locally below.
                if (Utils.currentUser.userPrimaryKey == FFNDB.getOriginalNoteUserPK(ev.conversationKey))
                {
                    Task.Run(() =>
                    {
                        API.postTaskPriorityChangeFromTaskAuthor(ev);
                    });
                }

                FFNDB.updateActiveNotePriority(ev.rotation, ev.footNotePrimaryKey);
                priorityPopup.Dismiss();
                // When the list is sorted by priority, the user is asked about resorting, because
                // the changed row may now be out of order.
                if (DataManager.sortBy == DataManager.SortBy.Priority)
                {
                    Utils.askResortTasks(context);
                }
            };

            lowPriorityID.Click += priorityEvent;
            lowPriorityImageID.Click += priorityEvent;

            normalPriorityID.Click += priorityEvent;
            normalPriorityImageID.Click += priorityEvent;

            highPriorityID.Click += priorityEvent;
            highPriorityImageID.Click += priorityEvent;

            lowPriorityImageID.SetImageResource(Resource.Drawable.priority_icon_1);
            normalPriorityImageID.SetImageResource(Resource.Drawable.priority_icon_0);
            highPriorityImageID.SetImageResource(Resource.Drawable.priority_icon_2);

            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
            {
                priorityPopup.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.White));
            }
            else
            {
                priorityPopup.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Rgb(238, 238, 238)));

            }

            // Placed 10 dp from the left edge and 25 dp below the anchor's top edge on screen.
            priorityPopup.ShowAtLocation(layout, GravityFlags.Left | GravityFlags.Top, Utils.pxFromDP(10), p.Y + Utils.pxFromDP(25));
        }

        /// <summary>
        /// Identifies the tapped control by comparing view ids, highlights that priority's row,
        /// clears the other two, and returns the matching NoteRotation value; an unmatched sender
        /// returns Normal with no highlight change.
        /// </summary>
        private int prioritySelected(View sender, TextView lowPriorityID, ImageView lowPriorityImageID, LinearLayout lowPriorityLL, TextView normalPriorityID, ImageView normalPriorityImageID,
            LinearLayout normalPriorityLL, TextView highPriorityID, ImageView highPriorityImageID, LinearLayout highPriorityLL)
        {
            if ((sender.Id == lowPriorityID.Id) || (sender.Id == lowPriorityImageID.Id))
            {
                lowPriorityLL.SetBackgroundResource(Resource.Drawable.add_statement_hover);
                normalPriorityLL.SetBackgroundColor(Android.Graphics.Color.Transparent);
                highPriorityLL.SetBackgroundColor(Android.Graphics.Color.Transparent);
                return NoteRotation.Low;
            }
            if ((sender.Id == normalPriorityID.Id || (sender.Id == normalPriorityImageID.Id)))
            {
                normalPriorityLL.SetBackgroundResource(Resource.Drawable.note_seen);
                lowPriorityLL.SetBackgroundColor(Android.Graphics.Color.Transparent);
                highPriorityLL.SetBackgroundColor(Android.Graphics.Color.Transparent);
                return NoteRotation.Normal;
            }
            if ((sender.Id == highPriorityID.Id || (sender.Id == highPriorityImageID.Id)))
            {
                highPriorityLL.SetBackgroundResource(Resource.Drawable.to_do_list_save_checked);
                normalPriorityLL.SetBackgroundColor(Android.Graphics.Color.Transparent);
                lowPriorityLL.SetBackgroundColor(Android.Graphics.Color.Transparent);
                return NoteRotation.High;
            }

            return NoteRotation.Normal;
        }

        /// <summary>
        /// Updates all three priority icons, since GetView only set the one in the visible group
        /// and the tile may later be reused for another note type.
        /// </summary>
        private void setTaskPriorityUI(Note ev, View view)
        {
            if ((ev.rotation & 3) == NoteRotation.Normal)
            {
                view.FindViewById<ImageView>(Resource.Id.priorityTextTaskID).SetImageResource(Resource.Drawable.priority_icon_0);
                view.FindViewById<ImageView>(Resource.Id.priorityAudioTaskID).SetImageResource(Resource.Drawable.priority_icon_0);
                view.FindViewById<ImageView>(Resource.Id.priorityImageTaskID).SetImageResource(Resource.Drawable.priority_icon_0);
            }
            if ((ev.rotation & 3) == NoteRotation.Low)
            {
                view.FindViewById<ImageView>(Resource.Id.priorityTextTaskID).SetImageResource(Resource.Drawable.priority_icon_1);
                view.FindViewById<ImageView>(Resource.Id.priorityAudioTaskID).SetImageResource(Resource.Drawable.priority_icon_1);
                view.FindViewById<ImageView>(Resource.Id.priorityImageTaskID).SetImageResource(Resource.Drawable.priority_icon_1);
            }
            if ((ev.rotation & 3) == NoteRotation.High)
            {
                view.FindViewById<ImageView>(Resource.Id.priorityTextTaskID).SetImageResource(Resource.Drawable.priority_icon_2);
                view.FindViewById<ImageView>(Resource.Id.priorityAudioTaskID).SetImageResource(Resource.Drawable.priority_icon_2);
                view.FindViewById<ImageView>(Resource.Id.priorityImageTaskID).SetImageResource(Resource.Drawable.priority_icon_2);
            }
        }
    }
}
