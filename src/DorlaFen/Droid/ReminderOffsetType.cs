namespace DorlaFen.Droid
{
    /// <summary>
    /// Reminder.reminderOffset is stored by SetReminderActivity as (int)ViewStates of its "from now" choice,
    /// so Calendered ("from now", Visible) is 0 and Frequency ("before due date", Gone) is 8.
    /// </summary>
    public enum ReminderOffsetType { Calendered = 0, Frequency = 8 };
}
