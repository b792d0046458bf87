/*
 * Lets the user edit or remove the due date of one task note, on a translucent screen whose panels
 * slide in and out. OnCreate picks the note from one of the DataManager lists using the
 * pageSliderPosition extra. It loads the note's current due date, or a rounded current time, into
 * taskDueDate. The date picker and time picker change only taskDueDate. The note is written back
 * only when the rolldownText slide-out finishes. The remove path in transitionReminderStatusMenu
 * writes a date 50 years ahead. After either change it syncs the managing copy, refreshes the UI
 * and may post a DueDateChange reply.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using System;
using Android.Views.InputMethods;

namespace DorlaFen.Droid {
    [Activity(Label = "SetDueDateActivity", Theme = "@style/Translucent")]
    public class SetDueDateActivity : Activity, DatePickerDialog.IOnDateSetListener {

        /// <summary>
        /// Chooses which DataManager list the note came from. Also decides how a change is
        /// propagated; -1 until OnCreate reads the extra.
        /// </summary>
        int pageSliderPosition = -1;
        bool animatingReminderMenu;
        FFNHRLayer.Note note;
        /// <summary>
        /// Set by removeDueDate so that leaving through backText reports Result.Canceled instead of
        /// Result.FirstUser.
        /// </summary>
        bool dueDateRemoved;
        /// <summary>
        /// The local-time due date being edited; the pickers change it, but the note itself changes
        /// only in completeSetAnimation.
        /// </summary>
        DateTime taskDueDate;

        protected override void OnCreate(Bundle savedInstanceState){
            base.OnCreate(savedInstanceState);
            Window.AddFlags(Android.Views.WindowManagerFlags.DrawsSystemBarBackgrounds);
            // notePosition indexes whichever list matches pageSliderPosition; if no branch
            // matches, note stays null.
            int notePosition = Intent.Extras.GetInt("notePosition");
            pageSliderPosition = Intent.Extras.GetInt("pageSliderPosition");
            if (pageSliderPosition == (int)PageSliderPosition.Pending) {
                note = DataManager.getPendingData(notePosition);
            }
            if (pageSliderPosition == (int)PageSliderPosition.MyTasks) {
                note = DataManager.getMyTasksData(notePosition);
            }
            if (pageSliderPosition == (int)PageSliderPosition.Managing) {
                note = DataManager.getManagingData(notePosition);
            }
            if (pageSliderPosition == (int)PageSliderPosition.doneTasks) {
                note = DataManager.getMyCompletedData(notePosition);
            }

            // Handlers below are attached after SetContentView, because FindViewById needs the
            // inflated layout.
            SetContentView(Resource.Layout.DueDateCalendarEven);

            EventHandler leftMenuHandler = delegate (object sender, EventArgs e) {
                transitionHambugerMenuWidth((View)sender); 
            };
            FindViewById<TextView>(Resource.Id.backText).Click += leftMenuHandler;
            FindViewById<TextView>(Resource.Id.rolldownText).Click += leftMenuHandler;
            EventHandler rightMenuHandler = delegate (object sender, EventArgs e) {
                transitionReminderStatusMenu();
            };
            FindViewById<ImageView>(Resource.Id.closeReminderMenuButton).Click += rightMenuHandler;


            // Difference in whole local calendar days. A note pushed 50 years out by removeDueDate
            // takes the first branch, since 50 years is well over 17885 days. It then starts
            // editing from the current time rounded by TimePickerFragment.RoundUp to 5 minutes.
            TimeSpan daySpan = note.expirationDate.ToLocalTime().Date - DateTime.Now.Date;
            if (daySpan.Days >= 17885) {
                taskDueDate = TimePickerFragment.RoundUp(DateTime.Now, TimeSpan.FromMinutes(5));                
            } else {
                showDueDateStatus();
                taskDueDate = note.expirationDate.ToLocalTime();
            }

            // Must run after taskDueDate is set, because the spinner texts are formatted from it.
            initializSpinners();

            FindViewById<LinearLayout>(Resource.Id.reminderCalendarStatus).Visibility = ViewStates.Visible;
            // Passing null makes the menu slide without setting a result or finishing.
            // completeSetAnimation also ignores null.
            transitionHambugerMenuWidth(null);

            Anlaytics.screenTracker("Set Due Date Screen");
        }


        /// <summary>
        /// Fills the day, time and AM/PM labels from taskDueDate and wires their taps. Tapping the
        /// time label or the AM/PM label opens the same time picker.
        /// </summary>
        void initializSpinners() {

            //day selection
            TextView spinnerDaySelection = FindViewById<TextView>(Resource.Id.selectDayCalendar);

            spinnerDaySelection.Text = Utils.getCustomFormattedDueDate(taskDueDate, true);
            spinnerDaySelection.Click += delegate (object d, EventArgs e) {
                startDateSelector(spinnerDaySelection);
            };
            TextView spinner = FindViewById<TextView>(Resource.Id.timeSelectCalendar);
            TextView amPM = FindViewById<TextView>(Resource.Id.AMPM);
            // "tt" gives only the AM/PM designator, and "h:mm" below gives 12-hour time without
            // it, so the two labels together show the full time.
            amPM.Text = taskDueDate.ToString("tt");
            amPM.Click += delegate (object d, EventArgs e) {
                startTimeSelector(spinner, amPM);
            };
            spinner.Text = taskDueDate.ToString("h:mm");
            spinner.Click += delegate (object d, EventArgs e) {
                startTimeSelector(spinner, amPM);
            };
        }


        void startDateSelector(TextView dueDateDateText) {
            SetTheme(Resource.Style.CalendarDialog);
            // DatePickerDialog counts months from zero, so month 3 in taskDueDate is passed as 2.
            DatePickerDialog dpDialog = new DatePickerDialog(this, this, taskDueDate.Year, taskDueDate.Month - 1, taskDueDate.Day);
            // MinDate is milliseconds since the Unix epoch. It is computed from local midnight
            // tomorrow converted to UTC, so today and earlier days cannot be picked.
            dpDialog.DatePicker.MinDate = (System.Int64)(DateTime.Now.Date.AddDays(1).ToUniversalTime() - new DateTime(1970, 1, 1)).TotalMilliseconds;
            dpDialog.Show();
            // Buttons are looked up after Show, since the dialog creates them only when shown. The
            // handlers dismiss the dialog and restore AppTheme themselves.
            dpDialog.GetButton((int) DialogButtonType.Positive).Click += delegate (object sender, EventArgs args) {
                dpDialog.Dismiss();
                SetTheme(Resource.Style.AppTheme);
                TimeSpan taskTimeOfDay = taskDueDate.TimeOfDay;
                // Keeps the time of day already chosen. For example, with 3:30 PM kept and March 5
                // picked, taskDueDate becomes March 5 3:30 PM.
                taskDueDate = dpDialog.DatePicker.DateTime + taskTimeOfDay;
                dueDateDateText.Text = Utils.getCustomFormattedDueDate(taskDueDate, true);
            };
            dpDialog.GetButton((int)DialogButtonType.Negative).Click += delegate (object sender, EventArgs args) {
                dpDialog.Dismiss();
                SetTheme(Resource.Style.AppTheme);
            };
            // Restores AppTheme however the dialog closes, including back-press or an outside tap
            // that skips both buttons.
            dpDialog.SetOnDismissListener(new OnDismissListener(() => {
                SetTheme(Resource.Style.AppTheme);
                SetTheme(Resource.Style.AppTheme);
            }));
        }

        public void OnDateSet(DatePicker view, int year, int month, int dayOfMonth) {}


        void startTimeSelector(TextView spinner, TextView amPM) {
            SetTheme(Resource.Style.CalendarDialog);
            // The callback keeps the current date and takes only the time of day from the picked
            // value, then refreshes both time labels.
            TimePickerFragment.NewInstance(this,   (time) => {
                taskDueDate = taskDueDate.Date + time.TimeOfDay;
                spinner.Text = taskDueDate.ToString("h:mm");
                amPM.Text = taskDueDate.ToString("tt");
            }, taskDueDate).Show(FragmentManager, TimePickerFragment.TAG);
        }



        /// <summary>
        /// Shows the status panel with the existing due date and how far it is from now. OnCreate
        /// calls it only when the due date is under 17885 days away.
        /// </summary>
        void showDueDateStatus() {
            FindViewById<LinearLayout>(Resource.Id.reminderCalendarSetter).Visibility = ViewStates.Visible;
            FindViewById<TextView>(Resource.Id.backText).Text = Resources.GetString(Resource.String.goBack);
            FindViewById<TextView>(Resource.Id.reminderTextView).Text ="Due: " + Utils.getCustomFormattedDueDate(note.expirationDate.ToLocalTime(), false) + " @ " + note.expirationDate.ToLocalTime().ToShortTimeString() + "\n" + getETText(note);
        }


        /// <summary>
        /// Builds the "time from now" suffix. A future date of 1 day 3 hours 5 minutes gives "(1
        /// Day  3 Hours  5 Minutes)". A past date starts with the "was" string, drops the
        /// parentheses and gives, for example, " 2 Hours  10 Minutes". intervalText starts null,
        /// and += on a null string acts like an empty string.
        /// </summary>
        string getETText(FFNHRLayer.Note ev) {
            string preUnits = "(";
            string postUnitsFromNow = ")";
            string intervalText = null;
            FFNHRLayer.FFNDB.getNoteDisplayProperties(ev.footNotePrimaryKey);
            // expirationDate is compared with UtcNow here, while other code converts it with
            // ToLocalTime for display.
            TimeSpan ts = ev.expirationDate - DateTime.UtcNow;
            if (ts.Ticks < 0) {
                // Duration makes a past interval positive, so the unit counts below are never
                // negative.
                ts = ts.Duration();
                intervalText = Resources.GetString(Resource.String.was);
                preUnits = " ";
                postUnitsFromNow = string.Empty;
            }
            // Units are chosen from the largest non-zero part. Days show hours and minutes too,
            // hours show minutes too, and otherwise only minutes are shown.
            if (ts.Days > 0)
                intervalText += string.Format(preUnits + "{0} {1}  {2} {3}  {4} {5}" + postUnitsFromNow, ts.Days, ts.Days == 1 ? "Day" : "Days", ts.Hours, ts.Hours == 1 ? "Hour" : "Hours", ts.Minutes, ts.Minutes == 1 ? "Minute" : "Minutes");
            else if (ts.Hours >= 1)
                intervalText += string.Format(preUnits + "{0} {1}  {2} {3}" + postUnitsFromNow, ts.Hours, ts.Hours == 1 ? "Hour" : "Hours", ts.Minutes, ts.Minutes == 1 ? "Minute" : "Minutes");
            else
                intervalText += string.Format(preUnits + "{0} {1}" + postUnitsFromNow, ts.Minutes, ts.Minutes == 1 ? "Minute" : "Minutes");

            return intervalText;
        }

        /// <summary>
        /// Slides ReminderMenu horizontally by animating its left margin. If the margin is not 0 it
        /// animates from width to 0 and the menu slides in; otherwise it animates from 0 to width
        /// and the menu slides out. When a back or roll-down view started it, the end handler sets
        /// the activity result and finishes.
        /// </summary>
        void transitionHambugerMenuWidth(View senderView) {
            Android.Animation.ValueAnimator animator = null;
            DisplayMetrics metrics = new DisplayMetrics();
            WindowManager.DefaultDisplay.GetMetrics(metrics);
            // One pixel past the screen width, so a margin of this value puts the whole panel off
            // screen.
            int width = metrics.WidthPixels + 1;
            int endOpen = 0;
            long delay = 0;
            LinearLayout reminderMenueLL = FindViewById<LinearLayout>(Resource.Id.ReminderMenu);
            // Ignores taps while an animation is running, so two animators never fight over the
            // same margin.
            if(animatingReminderMenu)
                return;
            animatingReminderMenu = true;
            var llParams = (FrameLayout.LayoutParams)reminderMenueLL.LayoutParameters;
            if (llParams.LeftMargin != endOpen) {
                animator = Android.Animation.ValueAnimator.OfInt(width, endOpen);
            } else {
                animator = Android.Animation.ValueAnimator.OfInt(endOpen, width);
            }
            // Runs for half of Utils.rollupAdapterFadeDuration.
            animator.SetDuration((long)(Utils.rollupAdapterFadeDuration * (1.00 / 2)));
            animator.StartDelay = delay;
            animator.Update += delegate (object sender, Android.Animation.ValueAnimator.AnimatorUpdateEventArgs e) {
                llParams = (FrameLayout.LayoutParams)reminderMenueLL.LayoutParameters;
                llParams.LeftMargin = (int)animator.AnimatedValue;
                reminderMenueLL.LayoutParameters = llParams;
            };
            animator.AnimationEnd += (object d,EventArgs e) =>{
                animatingReminderMenu = false;
                if (senderView != null) {
                    if (senderView.Id == Resource.Id.rolldownText)
                        SetResult(Result.Ok);
                    if (senderView.Id == Resource.Id.backText) {
                        if (dueDateRemoved)
                            SetResult(Result.Canceled);
                        else
                            SetResult(Result.FirstUser);
                    }
                    Finish();
                }
                // The note update runs on a worker thread after Finish has been requested; its
                // exceptions are swallowed.
                System.Threading.Tasks.Task.Run(() => {
                    try {
                        completeSetAnimation(senderView);
                    } catch (Exception) {
                    }
                });
            };
            animator.Start();   
        }


        /// <summary>
        /// Applies taskDueDate to the note only when the roll-down label was the trigger. It stores
        /// the due date as a lifetime measured from datePosted. For example, posted 10:00 and due
        /// 12:00 the next day gives 26 h = 93,600,000 ms. It then rebuilds expirationDate from that
        /// lifetime and persists both.
        /// </summary>
        void completeSetAnimation(View senderView) { 
            if(senderView != null) {
                if (senderView.Id == Resource.Id.rolldownText) {
                    DateTime newDueDate = taskDueDate;
                    if(newDueDate != default(DateTime)) {
                        note.lifetimeInMillis = (long)(newDueDate - note.datePosted.ToLocalTime()).TotalMilliseconds;
                        note.expirationDate = note.datePosted.AddMilliseconds(note.lifetimeInMillis);
                        FFNHRLayer.FFNDB.updateActiveNoteExpirationDate(note.lifetimeInMillis, note.footNotePrimaryKey, note.expirationDate);
                        // From the MyTasks or Pending lists, the same note may also sit in the
                        // managing list. It is updated in memory and redrawn when this user is a
                        // participating sender.
                        if (pageSliderPosition == (int)PageSliderPosition.MyTasks || pageSliderPosition == (int)PageSliderPosition.Pending) {
                            bool participatingSender = FFNHRLayer.FFNDB.isParticipatingSender(note.footNotePrimaryKey);
                            if (participatingSender) {
                                FFNHRLayer.Note managingNote = DataManager.getManagingNoteFromPrimaryKey(note.footNotePrimaryKey);
                                if(managingNote != null) {
                                    managingNote.expirationDate = note.expirationDate;
                                    managingNote.lifetimeInMillis = note.lifetimeInMillis;
                                    MyPagerAdapterDRADERIO.redrawManagingTasksView();
                                }
                            }
                        }
                        if (pageSliderPosition == (int)PageSliderPosition.Managing) {
                            bool participatingSender = FFNHRLayer.FFNDB.isParticipatingSender(note.footNotePrimaryKey);
                            if (participatingSender) {
                                FFNHRLayer.API.updateNoteDueDateUI(note);
                            }
                        }
                        // A DueDateChange reply is posted when editing from Managing or when the
                        // current user wrote the conversation's original note.
                        if (pageSliderPosition == (int)PageSliderPosition.Managing || Utils.currentUser.userPrimaryKey == FFNHRLayer.FFNDB.getOriginalNoteUserPK(note.conversationKey)) {
                            postDueDateChangeFromTaskAuthor();
                        }
                    }else{
                        transitionHambugerMenuWidth(null);
                    }
                }
            }
        }

        /// <summary>
        /// Posts a reply carrying "lifetimeInMillis,expirationDate ticks", for example
        /// "93600000,&lt;ticks&gt;". The reply has a one-day lifetime and the DueDateChange
        /// subtype, and is sent as the stored user email.
        /// </summary>
        void postDueDateChangeFromTaskAuthor() {
            if (note != null) {
                FFNHRLayer.Note dueDateChangeNote = FFNHRLayer.Utilities.createTextNote(note.lifetimeInMillis.ToString() + "," + note.expirationDate.Ticks.ToString(), note,
                    FFNHRLayer.Utilities.oneDayInMillies, FFNHRLayer.FootNoteSubType.DueDateChange);
                FFNHRLayer.API.postReply(FFNHRLayer.FFNDB.getUserEmail(), dueDateChangeNote, null);
            }
        }

        /// <summary>
        /// Pushes the due date 50 years past now instead of clearing it, then syncs and posts
        /// exactly as completeSetAnimation does.
        /// </summary>
        void removeDueDate() {
            note.lifetimeInMillis = (long)(DateTime.Now.AddYears(50) - note.datePosted.ToLocalTime()).TotalMilliseconds;
            note.expirationDate = note.datePosted.AddMilliseconds(note.lifetimeInMillis);
            FFNHRLayer.FFNDB.updateActiveNoteExpirationDate(note.lifetimeInMillis, note.footNotePrimaryKey, note.expirationDate);
            if (pageSliderPosition == (int)PageSliderPosition.MyTasks || pageSliderPosition == (int)PageSliderPosition.Pending) {
                bool participatingSender = FFNHRLayer.FFNDB.isParticipatingSender(note.footNotePrimaryKey);
                if (participatingSender) {
                    FFNHRLayer.Note managingNote = DataManager.getManagingNoteFromPrimaryKey(note.footNotePrimaryKey);
                    if(managingNote != null) {
                        managingNote.expirationDate = note.expirationDate;
                        managingNote.lifetimeInMillis = note.lifetimeInMillis;
                        MyPagerAdapterDRADERIO.redrawManagingTasksView();
                    }
                }
            }
            if (pageSliderPosition == (int)PageSliderPosition.Managing) {
                bool participatingSender = FFNHRLayer.FFNDB.isParticipatingSender(note.footNotePrimaryKey);
                if (participatingSender) {
                    FFNHRLayer.API.updateNoteDueDateUI(note);
                }                    
            }
            if (pageSliderPosition == (int)PageSliderPosition.Managing || Utils.currentUser.userPrimaryKey == FFNHRLayer.FFNDB.getOriginalNoteUserPK(note.conversationKey)) {
                postDueDateChangeFromTaskAuthor();
            }
            dueDateRemoved = true;
        }

        /// <summary>
        /// Slides the reminderCalendarSetter panel off screen from margin 0 to width, with no
        /// reverse direction. It then removes the due date; it is started by the close button wired
        /// in OnCreate.
        /// </summary>
        void transitionReminderStatusMenu() {
            Android.Animation.ValueAnimator animator = null;
            DisplayMetrics metrics = new DisplayMetrics();
            WindowManager.DefaultDisplay.GetMetrics(metrics);
            int width = metrics.WidthPixels + 1;
            int endOpen = 0;
            long delay = 0;
            LinearLayout reminderMenueLL = FindViewById<LinearLayout>(Resource.Id.reminderCalendarSetter);
            var llParams = (LinearLayout.LayoutParams)reminderMenueLL.LayoutParameters;
            animator = Android.Animation.ValueAnimator.OfInt(endOpen, width);
            animator.SetDuration((long)(Utils.rollupAdapterFadeDuration * (1.00 / 2)));
            animator.StartDelay = delay;
            animator.Update += delegate (object sender, Android.Animation.ValueAnimator.AnimatorUpdateEventArgs e) {
                llParams = (LinearLayout.LayoutParams)reminderMenueLL.LayoutParameters;
                llParams.LeftMargin = (int)animator.AnimatedValue;
                reminderMenueLL.LayoutParameters = llParams;
            };
            // removeDueDate runs off the UI thread; the HUD message is shown only once it has
            // finished, so a failed removal does not claim success.
            animator.AnimationEnd += delegate {
                System.Threading.Tasks.Task.Run(() => {
                    try {
                        removeDueDate();
                        RunOnUiThread(() => AndroidHUD.AndHUD.Shared.ShowError(this, Android.App.Application.Context.Resources.GetString(Resource.String.removingDueDate), AndroidHUD.MaskType.Clear, TimeSpan.FromSeconds(1.25)));
                    } catch (Exception) {
                    }
                });
            };
            animator.Start();
        }

        /// <summary>
        /// Adapts a C# Action to Android's dismiss-listener interface; deriving from
        /// Java.Lang.Object lets Java code call it.
        /// </summary>
        sealed class OnDismissListener : Java.Lang.Object, IDialogInterfaceOnDismissListener {
            readonly Action action;

            public OnDismissListener(Action action) {
                this.action = action;
            }

            public void OnDismiss(IDialogInterface dialog) {
                action();
            }
        }
    }
}
