/*
 * Schedules a wakeup alarm that broadcasts the conversation key to ReminderAlarmReceiver, then
 * replaces the key's stored reminder record. The constructor builds the pending intent once;
 * Remind picks the alarm call by OS level.
 */
using System;
using Android.App;
using Android.Content;

namespace DorlaFen.Droid
{
	class ReminderAlarm
	{
		private Intent alarmIntent;
		private PendingIntent pendingIntent;
		private String conversationKey;

		public ReminderAlarm(String conversationKey)
		{
			this.conversationKey = conversationKey;
			alarmIntent = new Intent(Application.Context, typeof(ReminderAlarmReceiver));
			alarmIntent.PutExtra("conversationKey", conversationKey);
			// The request code is the key's hash, so alarms for one key share a PendingIntent and
			// a newer alarm replaces the older one.
			pendingIntent = PendingIntent.GetBroadcast(Application.Context, conversationKey.GetHashCode(), alarmIntent, PendingIntentFlags.UpdateCurrent);
		}

		public void Remind(System.DateTime reminderTime, int reminderIntervalInMillis, bool repeating, int reminderOffset, int reminderCount)
		{
			AlarmManager alarmManager = (AlarmManager)Application.Context.GetSystemService(Context.AlarmService);

			// From M, only the while-idle call fires during Doze; from KitKat, plain Set may be
			// deferred.
			if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
			{
				alarmManager.SetExactAndAllowWhileIdle(AlarmType.RtcWakeup, Utils.ConvertToCalendar(reminderTime).TimeInMillis, pendingIntent);
			}
			else if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Kitkat)
			{
				alarmManager.SetExact(AlarmType.RtcWakeup, Utils.ConvertToCalendar(reminderTime).TimeInMillis, pendingIntent);
			}
			else
			{
				alarmManager.Set(AlarmType.RtcWakeup, Utils.ConvertToCalendar(reminderTime).TimeInMillis, pendingIntent);
			}

			FFNHRLayer.FFNDB.deleteReminder(conversationKey);
			// The time is stored as DateTime ticks in milliseconds, not Unix time; the receiver
			// multiplies it back.
			FFNHRLayer.FFNDB.insertReminder(conversationKey, (reminderTime.Ticks / TimeSpan.TicksPerMillisecond), reminderIntervalInMillis, repeating, reminderOffset, reminderCount);
		}


	}
}
