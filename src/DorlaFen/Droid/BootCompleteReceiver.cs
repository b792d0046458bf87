/*
 * After the device finishes booting, this restarts scheduled work: a task alarm is set, stored
 * reminders are re-armed or deleted, and connectivity listening is hooked. Any exception from
 * these steps is caught, so the receiver returns normally.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace DorlaFen.Droid
{
    [BroadcastReceiver]
    [IntentFilter(new[] { Intent.ActionBootCompleted }, Categories = new[] {"taskmessenger" })]
    public class BootCompleteReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            if(intent.Action == Intent.ActionBootCompleted)
            {
                try
                {

                    new TaskAlarm().Remind(0);

                    hookTaskReminders();
                    ConnectionChangeService.hookConnectivityChangeListener();
                } catch (Exception ex)
                {
                }
            }
        }

        private void hookTaskReminders()
        {
            DateTime earliestReminder = new DateTime();

            // The database has to be opened before reminders can be read from it.
            FFNHRLayer.FFNDB.initDB(Android.App.Application.Context.Assets);
            List<FFNHRLayer.Reminder> reminders = FFNHRLayer.FFNDB.getAllReminders();
            // With no reminders the cutoff stays at the default DateTime (0 ticks). Otherwise the
            // cutoff is one day before now.
            if (reminders.Count > 0)
                earliestReminder = DateTime.Now.AddDays(-1);

            foreach (FFNHRLayer.Reminder r in reminders)
            {
                // Milliseconds become ticks at 10,000 per millisecond so they can be compared with
                // DateTime.Ticks. For example, 1,000 ms becomes 10,000,000 ticks.
                long storedReminderTime = r.reminderTimeMillis * TimeSpan.TicksPerMillisecond;
                // A reminder later than the cutoff is scheduled again with its stored interval,
                // repeat, offset and count. An older one is deleted by its conversation key.
                if (storedReminderTime > earliestReminder.Ticks)
                    new ReminderAlarm(r.conversationKey).Remind(new DateTime(storedReminderTime), r.reminderIntervalInMillis, r.repeating, r.reminderOffset, r.reminderCount);
                else
                    FFNHRLayer.FFNDB.deleteReminder(r.conversationKey);
            }
        }





    }

}
