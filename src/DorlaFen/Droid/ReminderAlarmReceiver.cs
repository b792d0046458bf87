/*
 * Handles the reminder broadcast: it loads the note and the reminder stored for the key,
 * reschedules or deletes the reminder, then notifies about the note. Calendered reminders end
 * after one firing or repeat at an interval or a next-day slot. Frequency reminders count down,
 * and each new alarm falls midway between the last one and the note's expiry. Exceptions are
 * swallowed, so a failure just skips the reminder.
 */
using System;
using Android.App;
using Android.Content;
using FFNHRLayer;
using static FFNHRLayer.FFNDB;

namespace DorlaFen.Droid
{
    [BroadcastReceiver]
    public class ReminderAlarmReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            string conversationKey = intent.GetStringExtra("conversationKey");

            processTasksReminderAlarm(conversationKey);
        }

        public static void processTasksReminderAlarm(String conversationKey)
        {
            Note note = null;
            try
            {
                // The database is opened before any FFNDB query on this path.
                FFNDB.initDB(Application.Context.Assets);

                // With no note, nothing is scheduled, deleted or shown.
                if ((note = FFNDB.getOriginalNote(conversationKey)) != null)
                {
                    Reminder reminder = FFNDB.getReminder(conversationKey);
                    if (reminder != null)
                    {
                        if (reminder.reminderOffset == (int)ReminderOffsetType.Calendered)
                        {
                            if (reminder.repeating == false)
                            {
                                FFNDB.deleteReminder(conversationKey);
                            }
                            else
                            {
                                ReminderAlarm reminderAlarm = new ReminderAlarm(reminder.conversationKey);
                                // Remind also rewrites the record, keeping the same settings.
                                reminderAlarm.Remind(getReminderDate(reminder.reminderIntervalInMillis), reminder.reminderIntervalInMillis, reminder.repeating, reminder.reminderOffset, reminder.reminderCount);
                            }
                        }


                        if (reminder.reminderOffset == (int)ReminderOffsetType.Frequency)
                        {
                            // Remind saves the decremented count; once it reaches 0, the record is
                            // deleted and no alarm follows.
                            reminder.reminderCount -= 1;

                            if (reminder.reminderCount == 0)
                            {
                                FFNDB.deleteReminder(conversationKey);
                            }
                            else
                            {
                                ReminderAlarm reminderAlarm = new ReminderAlarm(reminder.conversationKey);


                                // Rebuilds the last alarm time from its stored millisecond value.
                                System.DateTime dt = new System.DateTime(reminder.reminderTimeMillis * TimeSpan.TicksPerMillisecond);

                                // Half the gap to expiry: a last alarm at 10:00 and an expiry at
                                // 14:00 local give 2 hours, so the next alarm is at 12:00.
                                long diff = (note.expirationDate.ToLocalTime().Ticks - dt.Ticks) / 2;


                                if (diff > 0)
                                {
                                    reminderAlarm.Remind(new System.DateTime(note.expirationDate.ToLocalTime().Ticks - diff), reminder.reminderIntervalInMillis, reminder.repeating, reminder.reminderOffset, reminder.reminderCount);
                                }
                                else
                                {
                                    // An expiry at or before the last alarm leaves no room for
                                    // another reminder.
                                    FFNDB.deleteReminder(conversationKey);
                                }
                            }
                        }
                    }
                    // Posted on each firing that has a note, whether the reminder was re-armed,
                    // deleted or absent.
                    Notifications.createReminderNotification(note);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Above 3, the value is a delay in milliseconds from now. Otherwise it means tomorrow at
        /// 08:00, 12:00 or 16:00 for 1, 2 or 3, and midnight tomorrow for anything else.
        /// </summary>
        static System.DateTime getReminderDate(int reminderIntervalInMillis)
        {
            System.DateTime reminderDateTime = System.DateTime.Now;
            if (reminderIntervalInMillis > 3)
            {
                reminderDateTime = reminderDateTime.AddMilliseconds(reminderIntervalInMillis);
            }
            else
            {
                reminderDateTime = reminderDateTime.AddDays(1);
                reminderDateTime = new System.DateTime(reminderDateTime.Year, reminderDateTime.Month, reminderDateTime.Day, 0, 0, 0);

                if (reminderIntervalInMillis == 1)
                {
                    reminderDateTime = new System.DateTime(reminderDateTime.Year, reminderDateTime.Month, reminderDateTime.Day, 8, 0, 0);
                }
                if (reminderIntervalInMillis == 2)
                {
                    reminderDateTime = new System.DateTime(reminderDateTime.Year, reminderDateTime.Month, reminderDateTime.Day, 12, 0, 0);
                }
                if (reminderIntervalInMillis == 3)
                {
                    reminderDateTime = new System.DateTime(reminderDateTime.Year, reminderDateTime.Month, reminderDateTime.Day, 16, 0, 0);
                }
            }
            return reminderDateTime;
        }
    }
}
