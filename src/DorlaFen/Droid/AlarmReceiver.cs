/*
 * Schedules a daily 7 am wake-up alarm that broadcasts to AlarmReceiver. On each broadcast the
 * receiver reloads pending data and the user's task data and counts the items whose expiration
 * falls within the current local day. It then posts a due-tasks notification with that count, or
 * clears the notification when the count is zero. Finally it schedules the next alarm for
 * tomorrow, so one call to Remind starts a chain that renews itself.
 */
using Android.App;
using Android.Content;
using System;
using FFNDB = FFNHRLayer.FFNDB;

namespace DorlaFen.Droid
{
    class TaskAlarm
    {
        public void Remind(int dateOffset = 0) // 0/1 - today/tomorrow
        {
            Intent intent = new Intent(Application.Context, typeof(AlarmReceiver)); // an Intent broadcast to AlarmReceiver
            // The fixed request code 0 with UpdateCurrent makes each call replace the earlier
            // alarm for this intent instead of adding a second one.
            PendingIntent pendingIntent = PendingIntent.GetBroadcast(Application.Context, 0, intent, PendingIntentFlags.UpdateCurrent);
            Java.Util.Calendar calendar = Java.Util.Calendar.Instance;
            calendar.TimeInMillis = Java.Lang.JavaSystem.CurrentTimeMillis();
            // The day offset is applied before the time is pinned, so with offset 0 a call made
            // after 7 am yields a time earlier than now.
            calendar.Add(Java.Util.CalendarField.Date, dateOffset);
            calendar.Set(Java.Util.CalendarField.HourOfDay, 7);       // 7am in 24-hr format
            calendar.Set(Java.Util.CalendarField.Minute, 0);            // at MM past the hour;
            calendar.Set(Java.Util.CalendarField.Second, 0);
            calendar.Set(Java.Util.CalendarField.Millisecond, 0);

            var alarmManager = (AlarmManager)Application.Context.GetSystemService(Context.AlarmService);
            // API 23 and up uses the variant that may fire during Doze idle, API 19 to 22 uses
            // exact timing, and older versions fall back to Set.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
            {
                alarmManager.SetExactAndAllowWhileIdle(AlarmType.RtcWakeup, calendar.TimeInMillis, pendingIntent);
            }
            else if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Kitkat)
            {
                alarmManager.SetExact(AlarmType.RtcWakeup, calendar.TimeInMillis, pendingIntent);
            }
            else
            {
                alarmManager.Set(AlarmType.RtcWakeup, calendar.TimeInMillis, pendingIntent);
            }
        }
    }

    [BroadcastReceiver]
    public class AlarmReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            processTasksDueAlarm();
            // This runs even when processing failed, because processTasksDueAlarm swallows every
            // exception, so the daily chain is not broken.
            new TaskAlarm().Remind(1);
        }

        public static void processTasksDueAlarm()
        {
            try
            {
                FFNDB.initDB(Application.Context.Assets); // may be inited already, but that's ok...

                DataManager.LoadMyPendingData();
                int itemCount = 0;
                DateTime today = DateTime.Now;
                DateTime endIntervalDue = new DateTime(today.Year, today.Month, today.Day, 23, 59, 59);
                // The window is inclusive and runs from 00:00:00 to 23:59:59 of the local current
                // day, and both lists are tested against it.
                DateTime beginIntervalDue = new DateTime(today.Year, today.Month, today.Day, 0, 0, 0);
                int count = DataManager.getPendingDataCount();
                for (int i = 0; i < count; i++)
                {
                    // The expiration is converted to local time so that it is on the same footing
                    // as the local-day bounds.
                    DateTime localTime = DataManager.getPendingData(i).expirationDate.ToLocalTime();
                    if (localTime.Ticks >= beginIntervalDue.Ticks && localTime.Ticks <= endIntervalDue.Ticks)
                        itemCount++;
                }

                DataManager.LoadMyTaskData();
                count = DataManager.getMyTasksDataCount();
                for (int i = 0; i < count; i++)
                {
                    DateTime localTime = DataManager.getMyTasksData(i).expirationDate.ToLocalTime();
                    if (localTime.Ticks >= beginIntervalDue.Ticks && localTime.Ticks <= endIntervalDue.Ticks)
                        itemCount++;
                }

                // With a zero count, the earlier notification is cleared so that it does not keep
                // showing a stale number.
                if (itemCount != 0)
                    Notifications.createTaskDueNotification(Application.Context, itemCount);
                else
                    Notifications.clearNotification("TasksDue".GetHashCode());
            }
            catch (Exception)
            {
                // ignore errors here...
            }
        }
    }
}
