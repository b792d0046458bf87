/*
 * Provides a time picker that snaps its displayed time up to the next five-minute step as the user
 * turns it. It also provides a dialog fragment that opens the picker at a due date's hour and
 * minute. That fragment passes the chosen time, rounded the same way and placed on today's date,
 * to a callback. NewInstance must run before the dialog is built, because OnCreateDialog reads the
 * due date from a static field that NewInstance sets.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Text.Format;
using Android.Text;
using Android.Widget;
using Android.App;

namespace DorlaFen.Droid
{
    public class MyTimePickerDialog : TimePickerDialog
    {
        /// <summary>
        /// Every dialog instance shares this value, and -1 matches no minute, so the first change
        /// is always processed.
        /// </summary>
        private static int lastMinutes = -1;
        private static readonly object tokenLock = new Object();

        public MyTimePickerDialog(Context context, IOnTimeSetListener tsl, int Hour, int Minute, bool is24HourFormat) : base (context, tsl, Hour, Minute, is24HourFormat)
        {

        }
        public override void OnTimeChanged(TimePicker tpv, int Hour, int Minute)
        {
            lock (tokenLock)
            {
                // A call whose minute equals the last one handled does no work.
                if (lastMinutes != Minute)
                {
                    lastMinutes = Minute;
                    try
                    {
                        var currentTime = DateTime.Now;
                        currentTime = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, Hour, Minute, 0);
                        currentTime = TimePickerFragment.RoundUp(currentTime, (TimeSpan.FromMinutes(5)));
                        // Takes the rounded hour and minute, e.g. 10:52 shows as 10:55 and 10:57
                        // as 11:00.
                        currentTime = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, currentTime.Hour, currentTime.Minute, 0);

                        base.UpdateTime(currentTime.Hour, currentTime.Minute);
                    }
                    catch (Exception e)
                    {

                    }

                }

            }
        }
    }
    public class TimePickerFragment : DialogFragment, TimePickerDialog.IOnTimeSetListener
    {
        public static readonly string TAG = "MyTimePickerFragment";
        /// <summary>
        /// Defaults to an empty delegate so OnTimeSet can call it even when NewInstance did not set
        /// one.
        /// </summary>
        Action<DateTime> timeSelectedHandler = delegate { };

        Activity createActivity;
        static DateTime taskDueDate;

        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            // A fragment Android re-created has no createActivity; its own activity is the same screen.
            (createActivity ?? Activity).SetTheme(Resource.Style.MyAlertEditText);
        }

        public static TimePickerFragment NewInstance(Activity createActivity, Action<DateTime> onTimeSelected, DateTime taskDueDate)
        {
            TimePickerFragment.taskDueDate = taskDueDate;
            TimePickerFragment frag = new TimePickerFragment();
            frag.timeSelectedHandler = onTimeSelected;
            frag.createActivity = createActivity;
            return frag;

        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var date = TimePickerFragment.taskDueDate;
            // Follows the device's 12- or 24-hour setting.
            bool is24HourView = DateFormat.Is24HourFormat(Activity);


            return new MyTimePickerDialog(Activity, this, date.Hour, date.Minute, is24HourView);
        }

        public void OnTimeSet(TimePicker view, int hourOfDay, int minute)
        {
            var currentTime = DateTime.Now;
            currentTime = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, hourOfDay, minute, 0);
            timeSelectedHandler(RoundUp(currentTime, (TimeSpan.FromMinutes(5))));

        }

        /// <summary>
        /// Adds one step less a tick, then truncates to a whole step: 10:52 becomes 10:55, 10:55
        /// stays, and 23:58 becomes midnight of the next day.
        /// </summary>
        public static DateTime RoundUp(DateTime dt, TimeSpan d)
        {
            return new DateTime((dt.Ticks + d.Ticks - 1) / d.Ticks * d.Ticks, dt.Kind);
        }
    }
}
