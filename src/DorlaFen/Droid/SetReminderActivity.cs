/*
 * Lets the user pick when a reminder fires for one note, then schedules or cancels it. OnCreate
 * loads the note from one of three DataManager lists, wires every control, restores any reminder
 * stored in FFNDB and slides the control menu in. Four mutually exclusive panels (minutes, hours,
 * tomorrow, custom date) each keep a slot counter. The visible panel and the static
 * reminderSetFromNow mode (Visible for from now, Gone for before the due date) decide what
 * getReminderIntervalInMillis and getReminderDate compute. Saving runs at the end of the menu's
 * slide animation and passes date, interval, repeat flag, mode and count to ReminderAlarm.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using FFNHRLayer;
using System.Threading.Tasks;
using AndroidHUD;
using Android.Util;
using System.Linq;
using Android.Animation;
using static Android.Animation.ValueAnimator;
using Android.Support.V4.Content;
using Android;
using Android.Content.PM;
using Java.Lang;
using Android.Text;

namespace DorlaFen.Droid
{
    [Activity(Label = "SetReminderActivity", Theme = "@style/Translucent")]
    public class SetReminderActivity : Activity, DatePickerDialog.IOnDateSetListener
    {
        #region Variable Declarations
        /// <summary>
        /// Adapts a managed System.Action to Android's dismiss-listener interface. It inherits
        /// Java.Lang.Object because Xamarin requires that of classes implementing Java interfaces.
        /// The action runs on every dismiss, whichever button closed the dialog.
        /// </summary>
        private class OnDismissListener
    : Java.Lang.Object,
        IDialogInterfaceOnDismissListener
        {
            private readonly System.Action action;

            public OnDismissListener(System.Action action)
            {
                this.action = action;
            }

            #region IDialogInterfaceOnDismissListener Implementation

            public void OnDismiss(IDialogInterface dialog)
            {
                action();
            }

            #endregion
        }
        /// <summary>
        /// Set while a slide of the control menu runs. transitionHambugerMenuWidth returns early
        /// while it is true, so a second tap cannot start an overlapping animation or repeat a
        /// save.
        /// </summary>
        bool animatingReminderMenu = false;
        /// <summary>
        /// Slot index 1 to 4 for the minutes panel, mapped to 10, 15, 30 or 45 minutes by
        /// getNumMinutesReminder and getReminderIntervalInMillis.
        /// </summary>
        int minutesReminderOffset = 1;
        /// <summary>
        /// Slot index 1 to 6 for the hours panel. Slots 1 to 4 are that many hours, slot 5 is 6
        /// hours and slot 6 is 8 hours.
        /// </summary>
        int hoursReminderOffset = 1;
        /// <summary>
        /// Slot 1, 2 or 3 for the tomorrow panel, meaning AM (08:00), Noon (12:00) or PM (16:00) in
        /// getReminderDate. The same number is saved as the interval value.
        /// </summary>
        int tomorrowReminderOffset = 1;
        /// <summary>
        /// Repeat toggles, one per panel. getReminderRepeat reads only the one for the visible
        /// panel, and only in from-now mode.
        /// </summary>
        bool repeatMinutes = false;
        bool repeatHours = false;
        bool repeatTomorrow = false;
        /// <summary>
        /// repeatingRed and repeatingBlue are never assigned here, so the repeat-on tint is Rgb(0,
        /// 170, 0).
        /// </summary>
        int repeatingRed;
        int repeatingGreen = 170;
        int repeatingBlue;
        /// <summary>
        /// Which list the note came from, compared against PageSliderPosition values in OnCreate.
        /// </summary>
        int pageSliderPosition = -1;
        /// <summary>
        /// Note whose reminder is edited. Its conversationKey keys the stored reminder and the
        /// alarm, and its expirationDate is the base for before-due-date reminders.
        /// </summary>
        Note note;
        /// <summary>
        /// Date and time chosen in the custom panel. getReminderDate returns it unchanged whenever
        /// that panel is visible.
        /// </summary>
        DateTime taskDueDate;

        static readonly int controlAreaBaseHeight = Utils.pxFromDP(295);
        static readonly int controlAreaExtendedHeight = Utils.pxFromDP(245);

        /// <summary>
        /// Milliseconds in one minute, the unit all minute and hour intervals are built from; for
        /// example, 45 minutes is 2,700,000.
        /// </summary>
        static readonly int oneMinute = 1000 * 60;
        /// <summary>
        /// Labels a stored reminder for the status text. None stands for an unmatched interval or a
        /// custom date and renders as an empty string.
        /// </summary>
        enum ReminderInterval
        {
            None,
            Every10Minutes,
            Every15Minutes,
            Every30Minutes,
            Every45Minutes,
            Every1Hour,
            Every2Hours,
            Every3Hours,
            Every4Hours,
            Every6Hours,
            Every8Hours,
            EveryMorning,
            EveryAfternoon,
            EveryEvening,

        }

        /// <summary>
        /// Reminder mode, shared by all instances because it is static: Visible means from now,
        /// Gone means before the due date. It also serves directly as the visibility of the three
        /// repeat icons. It is saved as an int in the reminder and cast back in OnCreate.
        /// </summary>
        static ViewStates reminderSetFromNow = ViewStates.Visible;
        /// <summary>
        /// Number of reminders, kept between 1 and 5 by modifyRepeatCount. Because it is static, it
        /// keeps the last screen's value when no reminder is stored.
        /// </summary>
        static int reminderCount = 1;
        #endregion


        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            this.Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);

            // Both extras are read without a null check on Intent.Extras, so the caller must
            // supply them. If pageSliderPosition matches none of the three lists, note stays null
            // and reading conversationKey throws.
            int position = Intent.Extras.GetInt("notePosition");

            pageSliderPosition = Intent.Extras.GetInt("pageSliderPosition");
            if (pageSliderPosition == (int)PageSliderPosition.Pending) { note = DataManager.getPendingData(position); }
            if (pageSliderPosition == (int)PageSliderPosition.MyTasks) { note = DataManager.getMyTasksData(position); }
            if (pageSliderPosition == (int)PageSliderPosition.Managing) { note = DataManager.getManagingData(position); }
            string conversationKey = note.conversationKey;

            SetContentView(Resource.Layout.SetReminderLayout);

            // Cancel and Save share one handler. The menu slides first, and the sender's id is
            // checked only when the animation ends.
            EventHandler cancelOrSave = (sender, e) => { transitionHambugerMenuWidth((View)sender, conversationKey); };
            FindViewById<TextView>(Resource.Id.CancelSelectionTextView).Click += cancelOrSave;
            FindViewById<TextView>(Resource.Id.SaveSelectionTextView).Click += cancelOrSave;

            EventHandler swapInMinutes = (sender, e) => { this.swapInMinutes(); };
            FindViewById<TextView>(Resource.Id.timeInMinutesTextView).Click += swapInMinutes;

            EventHandler swapInHours = (sender, e) => { this.swapInHours(); };
            FindViewById<TextView>(Resource.Id.timeInHoursTextView).Click += swapInHours;

            EventHandler swapInTomorrow = (sender, e) => { this.swapInTomorrow(); };
            FindViewById<TextView>(Resource.Id.tomorrowTextView).Click += swapInTomorrow;

            EventHandler swapInCustom = (sender, e) => { this.swapInCustom(); };
            FindViewById<TextView>(Resource.Id.customTextView).Click += swapInCustom;

            // The four plus and minus buttons share one handler that branches on the sender's id.
            EventHandler modifyMinHrReminderTime = (sender, e) => { this.modifyMinHrReminderTime((View)sender); };
            FindViewById<TextView>(Resource.Id.plusMinuteImageView).Click += modifyMinHrReminderTime;
            FindViewById<TextView>(Resource.Id.plusHourImageView).Click += modifyMinHrReminderTime;
            FindViewById<TextView>(Resource.Id.minusMinuteImageView).Click += modifyMinHrReminderTime;
            FindViewById<TextView>(Resource.Id.minusHourImageView).Click += modifyMinHrReminderTime;

            EventHandler modifyTomorrowReminderTime = (sender, e) => { this.modifyTomorrowReminderTime(); };
            FindViewById<TextView>(Resource.Id.tomorrowTimeTextView).Click += modifyTomorrowReminderTime;

            // The cancel icon removes the existing alarm and its stored reminder.
            EventHandler cancelReminder = (sender, e) =>
            {
                transitionReminderStatusMenu();
                cancelAlarm(conversationKey);
            };
            FindViewById<ImageView>(Resource.Id.cancelButtonImageView).Click += cancelReminder;

            EventHandler setRepeat = (sender, e) =>
            {
                this.setRepeat((ImageView)sender);
            };
            FindViewById<ImageView>(Resource.Id.repeatMinutesImageView).Click += setRepeat;
            FindViewById<ImageView>(Resource.Id.repeatHoursImageView).Click += setRepeat;
            FindViewById<ImageView>(Resource.Id.repeatTomorrowImageView).Click += setRepeat;

            // Time left until the note's expiration, measured against UTC now. Its whole-day count
            // decides below whether the repeating-options toggle is offered and whether the mode
            // is forced to from now.
            TimeSpan dueDateToday = note.expirationDate - DateTime.UtcNow;
            // With fewer than 17885 days left, tapping the toggle text or icon shows or hides the
            // repeating-options panel and swaps the arrow icon. Otherwise the toggle icon is
            // hidden.
            if (dueDateToday.Days < 17885)
            {
                EventHandler showDetailsView = (sender, e) =>
                {
                    var repeatingDialog = FindViewById(Resource.Id.repeatingDialogLL);
                    if (repeatingDialog.Visibility == ViewStates.Gone)
                    {
                        repeatingDialog.Visibility = ViewStates.Visible;
                        FindViewById<ImageView>(Resource.Id.repeatingOptionImageView).SetImageResource(Resource.Drawable.remindicon_down);
                    }
                    else
                    {
                        repeatingDialog.Visibility = ViewStates.Gone;
                        FindViewById<ImageView>(Resource.Id.repeatingOptionImageView).SetImageResource(Resource.Drawable.remindicon);
                    }

                };
                FindViewById<TextView>(Resource.Id.repeatDetailsTextView).Click += showDetailsView;
                FindViewById<ImageView>(Resource.Id.repeatingOptionImageView).Click += showDetailsView;
            }
            else
            {
                FindViewById<ImageView>(Resource.Id.repeatingOptionImageView).Visibility = ViewStates.Gone;
            }
            
            //load up previously set reminders, if any
            Reminder reminder = FFNDB.getReminder(conversationKey);
            // Runs before the null check because it handles a missing reminder itself, by
            // defaulting the custom date.
            initializSpinners(reminder);
            if (reminder != null)
            {
                // The saved mode is restored only while under the 17885-day gap. At or beyond the
                // gap the mode is forced to from now.
                if (dueDateToday.Days < 17885)
                {
                    // The stored int is the ViewStates value written by the Save path, cast back
                    // to a mode.
                    reminderSetFromNow = (ViewStates)reminder.reminderOffset;
                }
                else
                {
                    reminderSetFromNow = ViewStates.Visible;
                }

                // Restores the count, then opens the panel matching the stored interval and fills
                // its label. The status line is then built from the same interval.
                reminderCount = reminder.reminderCount;
                var interval = initializeReminderButtons(reminder);
                showReminderStatus(reminder, interval);
            }
            else
            {
                // With no stored reminder and under 17885 days left, reminderSetFromNow keeps
                // whatever the previous instance left in the static field.
                if (dueDateToday.Days >= 17885)
                {
                    reminderSetFromNow = ViewStates.Visible;
                }
                // With no stored reminder, the minutes panel is shown by default.
                this.swapInMinutes();
            }
            
            // Order matters here. showReminderOptionsDialog checks the radio for the current mode
            // and applies it, setRepeatVisibility then refreshes icons and labels again, and only
            // after the panels are set up does the menu slide in. No sender is passed, so nothing
            // is saved or closed.
            showReminderOptionsDialog();
            setRepeatVisibility();
            transitionHambugerMenuWidth(null, conversationKey);
            Anlaytics.screenTracker("Set Reminder Screen");
        }
        /// <summary>
        /// Applies reminderSetFromNow to the repeat icons and the tomorrow button label. It then
        /// re-renders the visible panel's text in the current mode's wording without changing its
        /// slot, so repeated calls leave the slots where they were.
        /// </summary>
        private void setRepeatVisibility()
        {
            FindViewById<ImageView>(Resource.Id.repeatMinutesImageView).Visibility = reminderSetFromNow;
            FindViewById<ImageView>(Resource.Id.repeatHoursImageView).Visibility = reminderSetFromNow;
            FindViewById<ImageView>(Resource.Id.repeatTomorrowImageView).Visibility = reminderSetFromNow;
            if (reminderSetFromNow == ViewStates.Gone)
            {
                FindViewById<TextView>(Resource.Id.tomorrowTextView).Text = "Day Before";
            }
            else
            {
                FindViewById<TextView>(Resource.Id.tomorrowTextView).Text = "Tomorrow";
            }

            //get into run loop to modify the offset variable used to set time in modifyTomorrowReminderTime()
            if(tomorrowReminderOffset == 1)
            {
                tomorrowReminderOffset = 3;
            }else if(tomorrowReminderOffset == 2)
            {
                tomorrowReminderOffset = 1;
            }
            else
            {
                tomorrowReminderOffset = 2;
            }

            modifyTomorrowReminderTime();

            // The same trick refreshes the minutes or hours text. Lower the slot by one, then
            // press plus, which raises it back (capped at 4 or 6) and writes the label with the
            // current wording. Any panel but minutes, including custom, refreshes the hours text.
            if(FindViewById<LinearLayout>(Resource.Id.tomorrowLL).Visibility != ViewStates.Visible)
            {
                if (FindViewById<LinearLayout>(Resource.Id.minutesLL).Visibility == ViewStates.Visible)
                {
                    minutesReminderOffset -= 1;
                    this.modifyMinHrReminderTime(FindViewById<TextView>(Resource.Id.plusMinuteImageView));
                }
                else
                {
                    hoursReminderOffset -= 1;
                    this.modifyMinHrReminderTime(FindViewById<TextView>(Resource.Id.plusHourImageView));
                }
            }
        }

        /// <summary>
        /// Shows the existing reminder's summary and relabels Cancel with the delete title.
        /// reminderTimeMillis is multiplied into DateTime ticks, so it is read as milliseconds from
        /// DateTime's year-1 origin.
        /// </summary>
        private void showReminderStatus(Reminder reminder, ReminderInterval reminderInterval)
        {
            FindViewById<LinearLayout>(Resource.Id.reminderSetStatusLayout).Visibility = ViewStates.Visible;
            FindViewById<TextView>(Resource.Id.CancelSelectionTextView).Text = Resources.GetString(Resource.String.deleteReminderTitle);

            DateTime reminderTime = new DateTime(reminder.reminderTimeMillis * TimeSpan.TicksPerMillisecond);
            // Repeating reminders name the interval and give the first firing as Starting.
            // Otherwise only the date and time are shown.
            if (reminder.repeating)
            {
                FindViewById<TextView>(Resource.Id.reminderSetStatus).Text = "Reminder: " + GetReminderIntervalText(reminderInterval) + "\nStarting " + Utils.getCustomFormattedDueDate(reminderTime, false) + " @ " + reminderTime.ToShortTimeString();
            }
            else
            {
                FindViewById<TextView>(Resource.Id.reminderSetStatus).Text = "Reminder: " + Utils.getCustomFormattedDueDate(reminderTime, false) + " @ " + reminderTime.ToShortTimeString();
            }
        }

        /// <summary>
        /// Maps an interval to its display text. None, and any value without a case, gives an empty
        /// string.
        /// </summary>
        private string GetReminderIntervalText(ReminderInterval reminderInterval)
        {
            string txt = string.Empty;
            switch(reminderInterval)
            {
                case ReminderInterval.Every10Minutes:
                    txt = "Every 10 Minutes";
                    break;
                case ReminderInterval.Every15Minutes:
                    txt = "Every 15 Minutes";
                    break;
                case ReminderInterval.Every30Minutes:
                    txt = "Every 30 Minutes";
                    break;
                case ReminderInterval.Every45Minutes:
                    txt = "Every 45 Minutes";
                    break;
                case ReminderInterval.Every1Hour:
                    txt = "Every Hour";
                    break;
                case ReminderInterval.Every2Hours:
                    txt = "Every 2 Hours";
                    break;
                case ReminderInterval.Every3Hours:
                    txt = "Every 3 Hours";
                    break;
                case ReminderInterval.Every4Hours:
                    txt = "Every 4 Hours";
                    break;
                case ReminderInterval.Every6Hours:
                    txt = "Every 6 Hours";
                    break;
                case ReminderInterval.Every8Hours:
                    txt = "Every 8 Hours";
                    break;
                case ReminderInterval.EveryMorning:
                    txt = "Every Morning";
                    break;
                case ReminderInterval.EveryAfternoon:
                    txt = "Every Afternoon";
                    break;
                case ReminderInterval.EveryEvening:
                    txt = "Every Evening";
                    break;
            }
            return txt;
        }

        /// <summary>
        /// Opens the panel that matches a stored reminder and sets that panel's slot, label and
        /// repeat tint to match. Returns the interval for the status text, or None when the stored
        /// value matches no listed interval or is a custom date.
        /// </summary>
        private ReminderInterval initializeReminderButtons(Reminder reminder)
        {
            ReminderInterval r = ReminderInterval.None;
            // activateReminderButtons already calls the swap method, which renders the panel with
            // the old slot; the branches below then overwrite slot and label from the stored
            // value. Only exact matches count. Example: 20 minutes (1,200,000) shows the minutes
            // panel but leaves its label and slot as they were.
            int id = activateReminderButtons(reminder.reminderIntervalInMillis);
            if (id == Resource.Id.minutesLL)
            {
                string proximityString = null;
                if(reminderSetFromNow == ViewStates.Visible)
                {
                    proximityString = "from now";
                }
                else
                {
                    proximityString = "before due date";
                }
                TextView t = FindViewById<TextView>(Resource.Id.minutesReminderTextView);
                if (reminder.reminderIntervalInMillis == oneMinute * 10)
                {
                    t.Text = "10 min. "+proximityString;
                    minutesReminderOffset = 1;
                    r = ReminderInterval.Every10Minutes;
                }
                if (reminder.reminderIntervalInMillis == oneMinute * 15)
                {
                    t.Text = "15 min. " + proximityString;
                    minutesReminderOffset = 2;
                    r = ReminderInterval.Every15Minutes;
                }
                if (reminder.reminderIntervalInMillis == oneMinute * 30)
                {
                    t.Text = "30 min. " + proximityString;
                    minutesReminderOffset = 3;
                    r = ReminderInterval.Every30Minutes;
                }
                if (reminder.reminderIntervalInMillis == oneMinute * 45)
                {
                    t.Text = "45 min. " + proximityString;
                    minutesReminderOffset = 4;
                    r = ReminderInterval.Every45Minutes;
                }
                if (reminder.repeating)
                {
                    FindViewById<ImageView>(Resource.Id.repeatMinutesImageView).SetColorFilter(Color.Rgb(repeatingRed, repeatingGreen, repeatingBlue));
                    repeatMinutes = true;
                }
            }
            // Hour intervals map to slots 1 to 6 with gaps: 6 hours is slot 5 and 8 hours is slot
            // 6, the inverse of getNumHoursReminder.
            if (id == Resource.Id.tomorrowHoursLL)
            {
                string proximityString = null;
                if (reminderSetFromNow == ViewStates.Visible)
                {
                    proximityString = "from now";
                }
                else
                {
                    proximityString = "before due date";
                }
                TextView t = FindViewById<TextView>(Resource.Id.hoursReminderTextView);
                if (reminder.reminderIntervalInMillis == oneMinute * 60)
                {
                    t.Text = "1 hr. " + proximityString;
                    hoursReminderOffset = 1;
                    r = ReminderInterval.Every1Hour;
                }
                if (reminder.reminderIntervalInMillis == oneMinute * 60 * 2)
                {
                    t.Text = "2 hr. " + proximityString;
                    hoursReminderOffset = 2;
                    r = ReminderInterval.Every2Hours;
                }
                if (reminder.reminderIntervalInMillis == oneMinute * 60 * 3)
                {
                    t.Text = "3 hr. " + proximityString;
                    hoursReminderOffset = 3;
                    r = ReminderInterval.Every3Hours;
                }
                if (reminder.reminderIntervalInMillis == oneMinute * 60 * 4)
                {
                    t.Text = "4 hr. " + proximityString;
                    hoursReminderOffset = 4;
                    r = ReminderInterval.Every4Hours;
                }
                if (reminder.reminderIntervalInMillis == oneMinute * 60 * 6)
                {
                    t.Text = "6 hr. " + proximityString;
                    hoursReminderOffset = 5;
                    r = ReminderInterval.Every6Hours;
                }
                if (reminder.reminderIntervalInMillis == oneMinute * 60 * 8)
                {
                    t.Text = "8 hr. " + proximityString;
                    hoursReminderOffset = 6;
                    r = ReminderInterval.Every8Hours;
                }
                if (reminder.repeating)
                {
                    FindViewById<ImageView>(Resource.Id.repeatHoursImageView).SetColorFilter(Color.Rgb(repeatingRed, repeatingGreen, repeatingBlue));
                    repeatHours = true;
                }
            }
            if (id == Resource.Id.tomorrowLL)
            {
                // For this panel the stored interval is the slot code 1, 2 or 3 itself, not a
                // duration, so it is copied straight into tomorrowReminderOffset.
                tomorrowReminderOffset = reminder.reminderIntervalInMillis;
                if (reminder.reminderIntervalInMillis == 1)
                {
                    if (reminderSetFromNow == ViewStates.Visible)
                    {
                        FindViewById<TextView>(Resource.Id.tomorrowTimeTextView).Text = "Tomorrow AM";
                    }
                    else
                    {
                        FindViewById<TextView>(Resource.Id.tomorrowTimeTextView).Text = "Day before due date @ AM";
                    }
                    r = ReminderInterval.EveryMorning;
                }
                if (reminder.reminderIntervalInMillis == 2)
                {
                    if (reminderSetFromNow == ViewStates.Visible)
                    {
                        FindViewById<TextView>(Resource.Id.tomorrowTimeTextView).Text = "Tomorrow Noon";
                    }
                    else
                    {
                        FindViewById<TextView>(Resource.Id.tomorrowTimeTextView).Text = "Day before due date @ Noon";
                    }
                    r = ReminderInterval.EveryAfternoon;
                }
                if (reminder.reminderIntervalInMillis == 3)
                {
                    if (reminderSetFromNow == ViewStates.Visible)
                    {
                        FindViewById<TextView>(Resource.Id.tomorrowTimeTextView).Text = "Tomorrow PM";
                    }
                    else
                    {
                        FindViewById<TextView>(Resource.Id.tomorrowTimeTextView).Text = "Day before due date @ PM";
                    }
                    r = ReminderInterval.EveryEvening;
                }
                if (reminder.repeating)
                {
                    FindViewById<ImageView>(Resource.Id.repeatTomorrowImageView).SetColorFilter(Color.Rgb(repeatingRed, repeatingGreen, repeatingBlue));
                    repeatTomorrow = true;
                }

            }
            // Custom date: the panel is shown again. The date itself was already loaded into
            // taskDueDate by initializSpinners.
            if (id == Resource.Id.customDueDatell)
            {
                swapInCustom();
            }
            return r;
        }

        /// <summary>
        /// Decodes a stored interval into a panel by range and shows that panel. 0 is a custom
        /// date, up to 3 is a tomorrow slot, up to 2,700,000 (45 minutes) is minutes, and anything
        /// larger is hours. Example: 7,200,000 opens the hours panel. Returns the id of the panel's
        /// container.
        /// </summary>
        private int activateReminderButtons(int reminderIntervalInMillis)
        {
            if (reminderIntervalInMillis == 0)
            {
                swapInCustom();
                return Resource.Id.customDueDatell;
            }
            else if (reminderIntervalInMillis <= 3)
            {
                swapInTomorrow();
                return Resource.Id.tomorrowLL;
            }
            else if (reminderIntervalInMillis <= (oneMinute*45))
            {
                swapInMinutes();
                return Resource.Id.minutesLL;
            }
            else
            {
                swapInHours();
                return Resource.Id.tomorrowHoursLL;
            }
        }

        /// <summary>
        /// Flips the repeat flag of whichever of the three icons was tapped and tints the icon
        /// green when on, black when off. The flags survive panel switches, but only the visible
        /// panel's flag is saved.
        /// </summary>
        private void setRepeat(ImageView sender)
        {
            Color repeatingColor = default(Color);

            if (sender.Id == Resource.Id.repeatMinutesImageView)
            {
                repeatMinutes = !repeatMinutes;
                if (repeatMinutes)
                {
                    repeatingColor = Color.Rgb(repeatingRed, repeatingGreen, repeatingBlue);
                }
                else
                {
                    repeatingColor = Color.Black;
                }
            }

            if (sender.Id == Resource.Id.repeatHoursImageView)
            {
                repeatHours = !repeatHours;
                if (repeatHours)
                {
                    repeatingColor = Color.Rgb(repeatingRed, repeatingGreen, repeatingBlue);
                }
                else
                {
                    repeatingColor = Color.Black;
                }
            }

            if (sender.Id == Resource.Id.repeatTomorrowImageView)
            {
                repeatTomorrow = !repeatTomorrow;
                if (repeatTomorrow)
                {
                    repeatingColor = Color.Rgb(repeatingRed, repeatingGreen, repeatingBlue);
                }
                else
                {
                    repeatingColor = Color.Black;
                }
            }
            sender.SetColorFilter(repeatingColor);
        }
        /// <summary>
        /// Advances the tomorrow slot one step in the cycle 1, 2, 3, 1 and writes the label for the
        /// slot it lands on, in from-now or before-due wording. A slot outside 1 to 3 is left as
        /// is, with no label change.
        /// </summary>
        private void modifyTomorrowReminderTime()
        {
            if (tomorrowReminderOffset == 1)
            {
                tomorrowReminderOffset++;
                if (reminderSetFromNow == ViewStates.Visible)
                {
                    FindViewById<TextView>(Resource.Id.tomorrowTimeTextView).Text = "Tomorrow Noon";
                }
                else
                {
                    FindViewById<TextView>(Resource.Id.tomorrowTimeTextView).Text = "Day before due date @ Noon";
                }
            }
            else if (tomorrowReminderOffset == 2)
            {
                tomorrowReminderOffset++;
                if (reminderSetFromNow == ViewStates.Visible)
                {
                    FindViewById<TextView>(Resource.Id.tomorrowTimeTextView).Text = "Tomorrow PM";
                }
                else
                {
                    FindViewById<TextView>(Resource.Id.tomorrowTimeTextView).Text = "Day before due date @ PM";
                }
            }
            else if (tomorrowReminderOffset == 3)
            {
                tomorrowReminderOffset = 1;
                if (reminderSetFromNow == ViewStates.Visible)
                {
                    FindViewById<TextView>(Resource.Id.tomorrowTimeTextView).Text = "Tomorrow AM";
                }
                else
                {
                    FindViewById<TextView>(Resource.Id.tomorrowTimeTextView).Text = "Day before due date @ AM";
                }
            }
        }

        /// <summary>
        /// Handles the four plus and minus buttons. The minutes slot is clamped to 1 to 4 and the
        /// hours slot to 1 to 6, and the label is rewritten even when the slot is already at its
        /// limit. setRepeatVisibility and the swap methods call this with the plus button after
        /// lowering the slot, to refresh the label in place.
        /// </summary>
        private void modifyMinHrReminderTime(View sender)
        {
            string proximityString = null;
            if (reminderSetFromNow == ViewStates.Visible)
            {
                proximityString = "from now";
            }
            else
            {
                proximityString = "before due date";
            }
            if (sender.Id == Resource.Id.plusMinuteImageView)
            {
                if (minutesReminderOffset < 4)
                {
                    minutesReminderOffset++;
                }
                FindViewById<TextView>(Resource.Id.minutesReminderTextView).Text = this.getNumMinutesReminder() + " min. " + proximityString;
            }

            if (sender.Id == Resource.Id.minusMinuteImageView)
            {
                if (minutesReminderOffset > 1)
                {
                    minutesReminderOffset--;
                }
                FindViewById<TextView>(Resource.Id.minutesReminderTextView).Text =  this.getNumMinutesReminder() + " min. " + proximityString;
            }

            if (sender.Id == Resource.Id.plusHourImageView)
            {
                if (hoursReminderOffset < 6)
                {
                    hoursReminderOffset++;
                }
                FindViewById<TextView>(Resource.Id.hoursReminderTextView).Text =  this.getNumHoursReminder()+ " hr. " + proximityString;
            }

            if (sender.Id == Resource.Id.minusHourImageView)
            {
                if (hoursReminderOffset > 1)
                {
                    hoursReminderOffset--;
                }
                FindViewById<TextView>(Resource.Id.hoursReminderTextView).Text =  this.getNumHoursReminder()+" hr. " + proximityString;
            }
        }
        /// <summary>
        /// Minutes for the current slot; any slot other than 1 to 3 gives 45.
        /// </summary>
        private int getNumMinutesReminder()
        {
            if (minutesReminderOffset == 1)
            {
                return 10;
            }
            else if (minutesReminderOffset == 2)
            {
                return 15;
            }
            else if (minutesReminderOffset == 3)
            {
                return 30;
            }
            else
            {
                return 45;
            }
        }

        /// <summary>
        /// Hours for the current slot. Slot 5 gives 6, and any slot outside 1 to 5 gives 8.
        /// </summary>
        private int getNumHoursReminder()
        {
            if (hoursReminderOffset == 1)
            {
                return 1;
            }
            else if (hoursReminderOffset == 2)
            {
                return 2;
            }
            else if (hoursReminderOffset == 3)
            {
                return 3;
            }
            else if (hoursReminderOffset == 4)
            {
                return 4;
            }
            else if (hoursReminderOffset == 5)
            {
                return 6;
            }
            else
            {
                return 8;
            }
        }

        /// <summary>
        /// Sets taskDueDate and wires the date and time fields. A stored custom reminder (interval
        /// 0) supplies the date. Otherwise an already chosen date is kept, and a default DateTime
        /// is replaced by local now passed to TimePickerFragment.RoundUp with a 5-minute step. Each
        /// call adds new click handlers, and OnCreate is its one caller.
        /// </summary>
        private void initializSpinners(Reminder reminder)
        {
            if(reminder != null && reminder.reminderIntervalInMillis == 0)
            {
                taskDueDate = new DateTime(reminder.reminderTimeMillis * TimeSpan.TicksPerMillisecond);
            }
            else
            {
                taskDueDate = taskDueDate != new DateTime() ? taskDueDate : TimePickerFragment.RoundUp(System.DateTime.Now, System.TimeSpan.FromMinutes(5));
            }
            
            //init date selection spinner
            TextView spinnerDaySelection = FindViewById<TextView>(Resource.Id.dateTextView);
            spinnerDaySelection.Text = Utils.getCustomFormattedDueDate(taskDueDate, true);
            spinnerDaySelection.Click += (d, e) => {
                this.startDateSelector(spinnerDaySelection);
            };

            //init time selection spinner
            TextView timeSpinner = FindViewById<TextView>(Resource.Id.timeTextView);
            TextView amPM = FindViewById<TextView>(Resource.Id.amTextView);

            // The time appears split across two fields, "h:mm" (12-hour, no leading zero) and "tt"
            // for AM or PM. Either field opens the same time picker.
            amPM.Text = taskDueDate.ToString("tt");
            amPM.Click += (d, e) => {
                this.startTimeSelector(timeSpinner, amPM);
            };

            timeSpinner.Text = taskDueDate.ToString("h:mm");
            timeSpinner.Click += (d, e) => {
                this.startTimeSelector(timeSpinner, amPM);
            };
        }

        void DatePickerDialog.IOnDateSetListener.OnDateSet(DatePicker view, int year, int month, int dayOfMonth)
        {

        }

        /// <summary>
        /// Opens a date picker that uses a dialog theme by swapping the activity theme first, then
        /// restores the theme on every exit. Only the positive button commits a date, keeping the
        /// time of day and taking the picked day.
        /// </summary>
        private void startDateSelector(TextView dueDateDateText)
        {
            SetTheme(Resource.Style.datePickerDialogTheme);
            // DatePickerDialog months count from 0, hence Month - 1.
            DatePickerDialog dpDialog = new DatePickerDialog(this, this, taskDueDate.Year, taskDueDate.Month - 1, taskDueDate.Day);
            // The earliest pickable day is tomorrow. Local midnight after today is converted to
            // UTC and expressed as milliseconds since the Unix epoch, the unit DatePicker.MinDate
            // expects.
            dpDialog.DatePicker.MinDate = (long)(System.DateTime.Now.Date.AddDays(1).ToUniversalTime() - new System.DateTime(1970, 1, 1)).TotalMilliseconds;
            dpDialog.Show();

            // Buttons are fetched after Show because an AlertDialog creates them when it is shown.
            // Each handler dismisses the dialog itself.
            dpDialog.GetButton((int)DialogButtonType.Positive).Click += (sender, args) => {
                dpDialog.Dismiss();
                SetTheme(Resource.Style.ChatsActivityTheme);
                TimeSpan timeOfDay = taskDueDate.TimeOfDay;
                // The picker's DateTime holds only the picked day at midnight, so adding the saved
                // time of day keeps the earlier clock time. Example: 15:30 on the old day becomes
                // 15:30 on the picked day.
                taskDueDate = dpDialog.DatePicker.DateTime + timeOfDay;
                dueDateDateText.Text = Utils.getCustomFormattedDueDate(taskDueDate, true);
            };
            dpDialog.GetButton((int)DialogButtonType.Negative).Click += (sender, args) => {
                dpDialog.Dismiss();
                SetTheme(Resource.Style.ChatsActivityTheme);
            };
            dpDialog.SetOnDismissListener(new OnDismissListener(() => {
                SetTheme(Resource.Style.ChatsActivityTheme);
                SetTheme(Resource.Style.ChatsActivityTheme);
            }));
        }
        /// <summary>
        /// Opens the time picker fragment seeded with taskDueDate. Its callback keeps the chosen
        /// day, replaces only the time of day, then refreshes both time fields.
        /// </summary>
        private void startTimeSelector(TextView spinner, TextView amPM)
        {
            SetTheme(Resource.Style.datePickerDialogTheme);
            var dateTimePickerFragment = TimePickerFragment.NewInstance(this, time => {
                taskDueDate = taskDueDate.Date + time.TimeOfDay;
                spinner.Text = taskDueDate.ToString("h:mm");
                amPM.Text = taskDueDate.ToString("tt");
            }, taskDueDate);

            dateTimePickerFragment.Show(FragmentManager, TimePickerFragment.TAG);
        }

        /// <summary>
        /// Shows the minutes panel and hides its button. Shows the other panels' buttons and hides
        /// their panels and the custom date area. It then lowers the slot by one and presses plus,
        /// so the label is rebuilt at the current slot.
        /// </summary>
        private void swapInMinutes()
        {
            FindViewById<LinearLayout>(Resource.Id.tomorrowHoursLL).Visibility = ViewStates.Gone;
            FindViewById<TextView>(Resource.Id.timeInHoursTextView).Visibility = ViewStates.Visible;
            FindViewById<LinearLayout>(Resource.Id.minutesLL).Visibility = ViewStates.Visible;
            FindViewById<TextView>(Resource.Id.timeInMinutesTextView).Visibility = ViewStates.Gone;

            FindViewById<LinearLayout>(Resource.Id.tomorrowLL).Visibility = ViewStates.Gone;
            FindViewById<TextView>(Resource.Id.tomorrowTextView).Visibility = ViewStates.Visible;

            FindViewById<TextView>(Resource.Id.customTextViewButton).Visibility = ViewStates.Gone;
            FindViewById<TextView>(Resource.Id.customTextView).Visibility = ViewStates.Visible;
            this.swapDueDateViews(false);
            minutesReminderOffset -= 1;
            this.modifyMinHrReminderTime(FindViewById<TextView>(Resource.Id.plusMinuteImageView));
        }

        /// <summary>
        /// Same pattern as swapInMinutes, applied to the hours panel and its slot.
        /// </summary>
        private void swapInHours()
        {
            FindViewById<LinearLayout>(Resource.Id.minutesLL).Visibility = ViewStates.Gone;
            FindViewById<TextView>(Resource.Id.timeInMinutesTextView).Visibility = ViewStates.Visible;
            FindViewById<LinearLayout>(Resource.Id.tomorrowHoursLL).Visibility = ViewStates.Visible;
            FindViewById<TextView>(Resource.Id.timeInHoursTextView).Visibility = ViewStates.Gone;

            FindViewById<LinearLayout>(Resource.Id.tomorrowLL).Visibility = ViewStates.Gone;
            FindViewById<TextView>(Resource.Id.tomorrowTextView).Visibility = ViewStates.Visible;

            FindViewById<TextView>(Resource.Id.customTextViewButton).Visibility = ViewStates.Gone;
            FindViewById<TextView>(Resource.Id.customTextView).Visibility = ViewStates.Visible;

            this.swapDueDateViews(false);
            hoursReminderOffset -= 1;
            this.modifyMinHrReminderTime(FindViewById<TextView>(Resource.Id.plusHourImageView));
        }

        /// <summary>
        /// Shows the tomorrow panel. Its label is not rebuilt here; setRepeatVisibility and
        /// modifyTomorrowReminderTime write that text.
        /// </summary>
        private void swapInTomorrow()
        {
            FindViewById<LinearLayout>(Resource.Id.minutesLL).Visibility = ViewStates.Gone;
            FindViewById<TextView>(Resource.Id.timeInMinutesTextView).Visibility = ViewStates.Visible;
            FindViewById<LinearLayout>(Resource.Id.tomorrowHoursLL).Visibility = ViewStates.Gone;
            FindViewById<TextView>(Resource.Id.timeInHoursTextView).Visibility = ViewStates.Visible;

            FindViewById<LinearLayout>(Resource.Id.tomorrowLL).Visibility = ViewStates.Visible;
            FindViewById<TextView>(Resource.Id.tomorrowTextView).Visibility = ViewStates.Gone;

            FindViewById<TextView>(Resource.Id.customTextViewButton).Visibility = ViewStates.Gone;
            FindViewById<TextView>(Resource.Id.customTextView).Visibility = ViewStates.Visible;

            this.swapDueDateViews(false);
        }

        /// <summary>
        /// Touches only the custom date area. getReminderDate returns taskDueDate whenever this
        /// area is visible.
        /// </summary>
        public void swapDueDateViews(bool swapIn)
        {
            if (!swapIn)
            {
                FindViewById<LinearLayout>(Resource.Id.customDueDatell).Visibility = ViewStates.Gone;
            }
            else
            {
                FindViewById<LinearLayout>(Resource.Id.customDueDatell).Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Shows the custom panel and date area. With no other panel visible,
        /// getReminderIntervalInMillis then returns 0.
        /// </summary>
        private void swapInCustom()
        {
            FindViewById<LinearLayout>(Resource.Id.minutesLL).Visibility = ViewStates.Gone;
            FindViewById<TextView>(Resource.Id.timeInMinutesTextView).Visibility = ViewStates.Visible;
            FindViewById<LinearLayout>(Resource.Id.tomorrowHoursLL).Visibility = ViewStates.Gone;
            FindViewById<TextView>(Resource.Id.timeInHoursTextView).Visibility = ViewStates.Visible;

            FindViewById<LinearLayout>(Resource.Id.tomorrowLL).Visibility = ViewStates.Gone;
            FindViewById<TextView>(Resource.Id.tomorrowTextView).Visibility = ViewStates.Visible;

            FindViewById<TextView>(Resource.Id.customTextViewButton).Visibility = ViewStates.Visible;
            FindViewById<TextView>(Resource.Id.customTextView).Visibility = ViewStates.Gone;
            this.swapDueDateViews(true);
        }

        /// <summary>
        /// Slides the control menu by animating its left margin between 0 and screen width plus
        /// one. A nonzero margin slides the menu in to 0; a zero margin slides it out. What follows
        /// depends on senderView: null only moves the menu, Cancel closes the activity, and Save
        /// tries to schedule the reminder.
        /// </summary>
        private void transitionHambugerMenuWidth(View senderView, string conversationKey)
        {
            ValueAnimator animator = null;

            DisplayMetrics displaymetrics = new DisplayMetrics();
            WindowManager.DefaultDisplay.GetMetrics(displaymetrics);
            var width = displaymetrics.WidthPixels + 1;
            var finalMenuWidth = 0;
            var startDelayMenu = 0;

            LinearLayout reminderMenueLL = FindViewById<LinearLayout>(Resource.Id.taskControlMenuLL);

            if (animatingReminderMenu)
                return;

            animatingReminderMenu = true;
            FrameLayout.LayoutParams llParams = (FrameLayout.LayoutParams)reminderMenueLL.LayoutParameters;
            if (llParams.LeftMargin != finalMenuWidth)
            {
                animator = ValueAnimator.OfInt(width, finalMenuWidth);
            }
            else
            {
                animator = ValueAnimator.OfInt(finalMenuWidth, width);
            }
            animator.SetDuration((long)(Utils.rollupAdapterFadeDuration * 0.5));
            animator.StartDelay = startDelayMenu;

            animator.Update += (object sender, AnimatorUpdateEventArgs e) =>
            {
                // The params are re-read and reassigned on each frame, because assigning
                // LayoutParameters is what makes the view lay out again with the new margin.
                llParams = (FrameLayout.LayoutParams)reminderMenueLL.LayoutParameters;
                llParams.LeftMargin = (int)animator.AnimatedValue;
                reminderMenueLL.LayoutParameters = llParams;
            };

            animator.AnimationEnd += (d, e) => {
                // Cleared before acting, so the retry call below can start a new animation.
                animatingReminderMenu = false;

                if (senderView != null)
                {
                    if (senderView.Id == Resource.Id.CancelSelectionTextView)
                    {
                        Finish();
                    }

                    else if (senderView.Id == Resource.Id.SaveSelectionTextView)
                    {
                        // Save path: a default DateTime from getReminderDate means the time was
                        // rejected, so the menu, now off screen, slides back in instead of
                        // closing. Otherwise the alarm is scheduled with the mode as an int, and
                        // the activity closes with result Ok.
                        int reminderIntervalInMillis = getReminderIntervalInMillis();
                        DateTime reminderDate = getReminderDate(reminderIntervalInMillis);
                        if (reminderDate != new DateTime())
                        {
                            new ReminderAlarm(conversationKey).
                                Remind(reminderDate, reminderIntervalInMillis, getReminderRepeat(), (int)reminderSetFromNow, reminderCount);
                            SetResult(Result.Ok);
                            Finish();
                        }
                        else
                        {
                            transitionHambugerMenuWidth(null, conversationKey);
                        }
                    }
                }
            };

            animator.Start();
        }
        /// <summary>
        /// The repeat flag is saved only in from-now mode and only for the minutes, hours or
        /// tomorrow panel. Before-due-date and custom reminders always save false.
        /// </summary>
        private bool getReminderRepeat()
        {
            if (reminderSetFromNow == ViewStates.Visible)
            {
                if (FindViewById<LinearLayout>(Resource.Id.minutesLL).Visibility == ViewStates.Visible)
                {
                    return repeatMinutes;
                }
                else if (FindViewById<LinearLayout>(Resource.Id.tomorrowHoursLL).Visibility == ViewStates.Visible)
                {
                    return repeatHours;
                }
                else if (FindViewById<LinearLayout>(Resource.Id.tomorrowLL).Visibility == ViewStates.Visible)
                {
                    return repeatTomorrow;
                }
            }

            return false;
        }

        // return a value if the user has selected to set a reminder
        private int getReminderIntervalInMillis()
        {
            // Encodes the visible panel as one int. Minutes and hours become milliseconds, the
            // tomorrow panel becomes its slot code 1 to 3, and custom gives 0.
            // activateReminderButtons later decodes this value by range. Example: hours slot 5
            // gives 3,600,000 × 6 = 21,600,000.
            int minMilli = oneMinute, hrMilli = minMilli * 60;
            int retVal = 0;

            if (FindViewById<LinearLayout>(Resource.Id.minutesLL).Visibility == ViewStates.Visible)
            {
                if (minutesReminderOffset == 1)
                {
                    retVal = minMilli * 10;
                }
                if (minutesReminderOffset == 2)
                {
                    retVal = minMilli * 15;
                }
                if (minutesReminderOffset == 3)
                {
                    retVal = minMilli * 30;
                }
                if (minutesReminderOffset == 4)
                {
                    retVal = minMilli * 45;
                }

            }

            if (FindViewById<LinearLayout>(Resource.Id.tomorrowHoursLL).Visibility == ViewStates.Visible)
            {
                // Slots 1 to 4 are a straight multiple of one hour; for example, slot 3 is
                // 10,800,000.
                if (hoursReminderOffset <= 4) { retVal = hrMilli * hoursReminderOffset; }
                if (hoursReminderOffset == 5) { retVal = hrMilli * 6; }
                if (hoursReminderOffset == 6) { retVal = hrMilli * 8; }
            }

            if (FindViewById<LinearLayout>(Resource.Id.tomorrowLL).Visibility == ViewStates.Visible)
            {
                retVal = tomorrowReminderOffset;
            }
            return retVal;
        }

        /// <summary>
        /// Builds the alarm time from a base: local now in from-now mode, or the note's expiration
        /// converted to local time in before-due mode. The interval is added or subtracted for
        /// minutes and hours. The custom panel ignores both base and mode.
        /// </summary>
        private DateTime getReminderDate(int reminderIntervalInMillis)
        {
            DateTime reminderDate = System.DateTime.Now;

            if (reminderSetFromNow == ViewStates.Gone) { reminderDate = note.expirationDate.ToLocalTime(); }

            // Example: in before-due mode, due at 15:00, hours slot 2 subtracts 7,200,000 ms,
            // giving 13:00.
            if (FindViewById<LinearLayout>(Resource.Id.minutesLL).Visibility == ViewStates.Visible
                || FindViewById<LinearLayout>(Resource.Id.tomorrowHoursLL).Visibility == ViewStates.Visible)
            {
                if (reminderSetFromNow == ViewStates.Visible)
                {
                    reminderDate = reminderDate.AddMilliseconds(reminderIntervalInMillis);
                }
                else
                {
                    reminderDate = reminderDate.AddMilliseconds(-reminderIntervalInMillis);
                }
            }

            // The tomorrow panel moves one day forward from now, or one day back from the due
            // time, then fixes the clock at 08:00, 12:00 or 16:00 for slot 1, 2 or 3; any other
            // slot leaves midnight. Example: due at 09:00 in before-due mode, slot 3 gives 16:00
            // the day before.
            if (FindViewById<LinearLayout>(Resource.Id.tomorrowLL).Visibility == ViewStates.Visible)
            {
                if (reminderSetFromNow == ViewStates.Visible)
                {
                    reminderDate = reminderDate.AddDays(1);
                }
                else
                {
                    reminderDate = reminderDate.AddDays(-1);
                }
                reminderDate = new DateTime(reminderDate.Year, reminderDate.Month, reminderDate.Day, 0, 0, 0);
                if (tomorrowReminderOffset == 1) { reminderDate = new DateTime(reminderDate.Year, reminderDate.Month, reminderDate.Day, 8, 0, 0); }
                if (tomorrowReminderOffset == 2) { reminderDate = new DateTime(reminderDate.Year, reminderDate.Month, reminderDate.Day, 12, 0, 0); }
                if (tomorrowReminderOffset == 3) { reminderDate = new DateTime(reminderDate.Year, reminderDate.Month, reminderDate.Day, 16, 0, 0); }
            }
            if (FindViewById<LinearLayout>(Resource.Id.customDueDatell).Visibility == ViewStates.Visible)
            {
                reminderDate = this.taskDueDate;
            }

            // The check is made against a fresh Now, read after the base time, so an "N min.
            // from now" reminder always passes, while a before-due-date time that has already gone
            // by is rejected. Example: due in 20 minutes with "30 min. before" gives a time 10
            // minutes in the past, which is rejected.
            if (reminderDate.Ticks <= System.DateTime.Now.Ticks)
            {
                Utils.generalMessageDialog(this, "A reminder cannot be set to a time that has already passed.", "TaskMessenger");
                // A default DateTime is the failure signal that the Save path in
                // transitionHambugerMenuWidth checks before scheduling.
                reminderDate = new System.DateTime();
            }

            return reminderDate;
        }
        #region reminder alarm
        private void cancelAlarm(string conversationKey)
        {
            // The system alarm is removed first, then the stored reminder.
            removeFromAlarmManager(this, conversationKey);
            FFNDB.deleteReminder(conversationKey);
        }

        /// <summary>
        /// Removes a scheduled alarm for a message from the AlarmManager.
        /// </summary>
        /// <param name="context">The context on which to retrieve the AlarmManager from.</param>
        /// <param name="conversationKey">The key of the conversation whose alarm is removed.</param>
        public static void removeFromAlarmManager(Context context, string conversationKey)
        {
            // Any exception is swallowed, so the caller cannot tell whether an alarm was
            // cancelled.
            try
            {
                // The AlarmManager comes from the application context; the context argument only
                // builds the intent and the pending intent.
                var alarmManager = (AlarmManager)Android.App.Application.Context.GetSystemService(Context.AlarmService);

                var intent = new Intent(context, typeof(ReminderAlarmReceiver));

                // AlarmManager.Cancel matches on the request code, here the key's hash, together
                // with an equal intent; extras are not compared.
                var pendingIntent = PendingIntent.GetBroadcast(context, conversationKey.GetHashCode(), intent, 0);
                alarmManager.Cancel(pendingIntent);
            }
            catch (System.Exception) { }
        }
        #endregion
        /// <summary>
        /// Slides the reminder status line off to the right by animating its left margin from 0 to
        /// screen width plus one. It then flashes the reminderSetStatus message with AndHUD for
        /// 1.25 seconds. Unlike the control menu, it has no guard flag and always animates in the
        /// same direction.
        /// </summary>
        private void transitionReminderStatusMenu()
        {
            ValueAnimator animator = null;

            DisplayMetrics displaymetrics = new DisplayMetrics();
            WindowManager.DefaultDisplay.GetMetrics(displaymetrics);
            var width = displaymetrics.WidthPixels + 1;
            var finalMenuWidth = 0;
            var startDelayMenu = 0;

            LinearLayout reminderMenueLL = FindViewById<LinearLayout>(Resource.Id.reminderSetStatusLayout);

            LinearLayout.LayoutParams llParams = (LinearLayout.LayoutParams)reminderMenueLL.LayoutParameters;
            {
                animator = ValueAnimator.OfInt(finalMenuWidth, width);
            }
            animator.SetDuration((long)(Utils.rollupAdapterFadeDuration * 0.5));
            animator.StartDelay = startDelayMenu;

            animator.Update += (object sender, AnimatorUpdateEventArgs e) =>
            {
                llParams = (LinearLayout.LayoutParams)reminderMenueLL.LayoutParameters;
                llParams.LeftMargin = (int)animator.AnimatedValue;
                reminderMenueLL.LayoutParameters = llParams;
            };

            animator.AnimationEnd += (d, e) => {
                AndHUD.Shared.ShowError(this, Android.App.Application.Context.Resources.GetString(Resource.String.reminderSetStatus), MaskType.Clear, TimeSpan.FromSeconds(1.25));
            };

            animator.Start();
        }
        #region reminder options
        /// <summary>
        /// Wires the options panel: count plus and minus, the two mode radios and two help icons.
        /// It writes the count label, then checks the radio for the current mode and runs the same
        /// handler a tap would, so the panels follow the restored mode.
        /// </summary>
        private void showReminderOptionsDialog()
        {
            View reminderOptionsDialog = FindViewById(Resource.Id.repeatingDialogLL);
            RadioButton fromNowRadio = reminderOptionsDialog.FindViewById<RadioButton>(Resource.Id.fromNowRadio);
            RadioButton beforeDueDateRadio = reminderOptionsDialog.FindViewById<RadioButton>(Resource.Id.beforeDueDateRadio);

            EventHandler modifyReminderCount = (sender, e) =>
            {
                this.modifyRepeatCount((View)sender, reminderOptionsDialog);
            };
            reminderOptionsDialog.FindViewById<TextView>(Resource.Id.plusRepCntImgView).Click += modifyReminderCount;
            reminderOptionsDialog.FindViewById<TextView>(Resource.Id.minusRepCntImgView).Click += modifyReminderCount;

            EventHandler reminderRadioSelected = (sender, e) =>
            {
                this.reminderRadioSelected((View)sender, reminderOptionsDialog, beforeDueDateRadio, fromNowRadio);
            };
            reminderOptionsDialog.FindViewById<RadioButton>(Resource.Id.fromNowRadio).Click += reminderRadioSelected;
            reminderOptionsDialog.FindViewById<RadioButton>(Resource.Id.beforeDueDateRadio).Click += reminderRadioSelected;

            reminderOptionsDialog.FindViewById<TextView>(Resource.Id.repCountTV).Text = Resources.GetString(Resource.String.remindCountMessage) + reminderCount;

            if (reminderSetFromNow == ViewStates.Visible)
            {
                fromNowRadio.Checked = true;
                this.reminderRadioSelected(reminderOptionsDialog.FindViewById<RadioButton>(Resource.Id.fromNowRadio), reminderOptionsDialog, beforeDueDateRadio, fromNowRadio);
            }
            else
            {
                beforeDueDateRadio.Checked = true;
                this.reminderRadioSelected(reminderOptionsDialog.FindViewById<RadioButton>(Resource.Id.beforeDueDateRadio), reminderOptionsDialog, beforeDueDateRadio, fromNowRadio);
            }

            EventHandler getReminderHelp = (sender, e) =>
            {
                getHelp(reminderOptionsDialog);
            };

            EventHandler getNumRemindersHelp = (sender, e) =>
            {
                this.getNumRemindersHelp(reminderOptionsDialog);
            };
            reminderOptionsDialog.FindViewById<ImageView>(Resource.Id.reminderHelpImageView).Click += getReminderHelp;
            reminderOptionsDialog.FindViewById<ImageView>(Resource.Id.remindersHelpImageView).Click += getNumRemindersHelp;
             
        }
        /// <summary>
        /// Shows an HTML-formatted help dialog that explains the two reminder modes.
        /// </summary>
        private void getHelp(View rootView)
        {
            Utils.generalMessageDialog(this, Html.FromHtml("<font color='#00aa00'>Reminder from now:</font><br>A task reminder can be set for some time from now, for example, 1 hour from now." +
                                                                "<p><font color='#00aa00'>Reminder before due date:</font><br>For tasks that have a due date, a reminder can also be set to some time before the task is due, for example, 30 " +
                                                                "minutes before the task due date."), "Task Reminder Options");
        }

        /// <summary>
        /// Shows an HTML-formatted help dialog that explains the number-of-reminders setting.
        /// </summary>
        private void getNumRemindersHelp(View rootView)
        {
            Utils.generalMessageDialog(this, Html.FromHtml("<font color='#00aa00'>Reminder before due date:</font><br>This type of reminder allows you to also specify the number of reminders that" +
                                                            " get triggered.<p>For example, if you set a reminder for 1 hour before a task is due and also set the number of reminders to 2, you will get a reminder" +
                                                            " 1 hour before the task is due and a second reminder 30 minutes before the task is due."), "Task Reminder Options");
        }

        /// <summary>
        /// Keeps reminderCount between 1 and 5 and rewrites the count label on every press, even at
        /// a limit.
        /// </summary>
        private void modifyRepeatCount(View sender, View rootView)
        {
            if (sender.Id == Resource.Id.plusRepCntImgView)
            {
                if (reminderCount < 5)
                {
                    reminderCount++;
                }
                rootView.FindViewById<TextView>(Resource.Id.repCountTV).Text =   Resources.GetString(Resource.String.remindCountMessage) + reminderCount + " ";
            }

            if (sender.Id == Resource.Id.minusRepCntImgView)
            {
                if (reminderCount > 1)
                {
                    reminderCount--;
                }
                rootView.FindViewById<TextView>(Resource.Id.repCountTV).Text =   Resources.GetString(Resource.String.remindCountMessage) + reminderCount + " ";
            }

        }
        /// <summary>
        /// Sets the mode from the tapped radio and unchecks the other radio by hand. It then calls
        /// setRepeatVisibility, so the repeat icons and every panel label switch between from-now
        /// and before-due wording.
        /// </summary>
        private void reminderRadioSelected(View sender, View rootView, RadioButton beforeDueDateRadio, RadioButton fromNowRadio)
        {
            if (sender.Id == Resource.Id.fromNowRadio)
            {
                showHideRepeatCountOptions(ViewStates.Gone, rootView);
                beforeDueDateRadio.Checked = false;
                fromNowRadio.Checked = true;
                reminderSetFromNow = ViewStates.Visible;
            }
            if (sender.Id == Resource.Id.beforeDueDateRadio)
            {
                showHideRepeatCountOptions(ViewStates.Visible, rootView);
                fromNowRadio.Checked = false;
                beforeDueDateRadio.Checked = true;
                reminderSetFromNow = ViewStates.Gone;
            }
            this.setRepeatVisibility();
        }

        private void showHideRepeatCountOptions(ViewStates viewState, View rootView)
        {
            // The passed state is replaced with Gone, so bottomRL ends hidden on every call,
            // whichever radio was chosen.
            viewState = ViewStates.Gone;
            rootView.FindViewById<RelativeLayout>(Resource.Id.bottomRL).Visibility = viewState;
        }
        #endregion
    }
}
