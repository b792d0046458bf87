// Stand-in for Mono.Android's Java.Util.Calendar and CalendarField: local-time calendar arithmetic (lenient, like GregorianCalendar).
using System;

namespace Java.Util
{
    public enum CalendarField
    {
        Era = 0, Year = 1, Month = 2, WeekOfYear = 3, WeekOfMonth = 4, Date = 5, DayOfMonth = 5, DayOfYear = 6, DayOfWeek = 7,
        DayOfWeekInMonth = 8, AmPm = 9, Hour = 10, HourOfDay = 11, Minute = 12, Second = 13, Millisecond = 14
    }

    public class Calendar : Java.Lang.Object
    {
        public const int Sunday = 1, Monday = 2, Tuesday = 3, Wednesday = 4, Thursday = 5, Friday = 6, Saturday = 7;
        DateTime local;

        protected Calendar() { local = DateTime.Now; }
        public static Calendar Instance => new Calendar();

        public long TimeInMillis
        {
            get => new DateTimeOffset(local).ToUnixTimeMilliseconds();
            set => local = DateTimeOffset.FromUnixTimeMilliseconds(value).LocalDateTime;
        }

        public int Get(CalendarField field) => field switch
        {
            CalendarField.Era => 1,
            CalendarField.Year => local.Year,
            CalendarField.Month => local.Month - 1,
            CalendarField.Date => local.Day,
            CalendarField.DayOfYear => local.DayOfYear,
            CalendarField.DayOfWeek => (int)local.DayOfWeek + 1,
            CalendarField.AmPm => local.Hour < 12 ? 0 : 1,
            CalendarField.Hour => local.Hour % 12,
            CalendarField.HourOfDay => local.Hour,
            CalendarField.Minute => local.Minute,
            CalendarField.Second => local.Second,
            CalendarField.Millisecond => local.Millisecond,
            CalendarField.WeekOfYear => System.Globalization.CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(local, System.Globalization.CalendarWeekRule.FirstDay, DayOfWeek.Sunday),
            CalendarField.WeekOfMonth => (local.Day + (int)new DateTime(local.Year, local.Month, 1).DayOfWeek - 1) / 7 + 1,
            CalendarField.DayOfWeekInMonth => (local.Day - 1) / 7 + 1,
            _ => throw new ArgumentException(field.ToString())
        };

        // Sets one field; out-of-range values roll into the next field, as a lenient calendar does.
        public void Set(CalendarField field, int value)
        {
            int y = local.Year, mo = local.Month - 1, d = local.Day, h = local.Hour, mi = local.Minute, s = local.Second, ms = local.Millisecond;
            switch (field)
            {
                case CalendarField.Year: y = value; break;
                case CalendarField.Month: mo = value; break;
                case CalendarField.Date: d = value; break;
                case CalendarField.HourOfDay: h = value; break;
                case CalendarField.Hour: h = (h >= 12 ? 12 : 0) + value; break;
                case CalendarField.AmPm: h = h % 12 + (value == 0 ? 0 : 12); break;
                case CalendarField.Minute: mi = value; break;
                case CalendarField.Second: s = value; break;
                case CalendarField.Millisecond: ms = value; break;
                case CalendarField.DayOfYear: mo = 0; d = value; break;
                case CalendarField.DayOfWeek: d += value - ((int)local.DayOfWeek + 1); break;
                // Era, WeekOfYear, WeekOfMonth and DayOfWeekInMonth land here and throw, where
                // Java's Calendar.set accepts every field.
                default: throw new ArgumentException(field.ToString());
            }
            local = new DateTime(y, 1, 1).AddMonths(mo).AddDays(d - 1).AddHours(h).AddMinutes(mi).AddSeconds(s).AddMilliseconds(ms);
        }

        public void Set(int year, int month, int date) { Set(CalendarField.Year, year); Set(CalendarField.Date, 1); Set(CalendarField.Month, month); Set(CalendarField.Date, date); }
        public void Set(int year, int month, int date, int hourOfDay, int minute) { Set(year, month, date); Set(CalendarField.HourOfDay, hourOfDay); Set(CalendarField.Minute, minute); }

        public void Add(CalendarField field, int amount)
        {
            // Era, AmPm and DayOfWeekInMonth throw here, where Java's Calendar.add accepts them.
            local = field switch
            {
                CalendarField.Year => local.AddYears(amount),
                CalendarField.Month => local.AddMonths(amount),
                CalendarField.Date or CalendarField.DayOfYear or CalendarField.DayOfWeek => local.AddDays(amount),
                CalendarField.WeekOfYear or CalendarField.WeekOfMonth => local.AddDays(7 * amount),
                CalendarField.Hour or CalendarField.HourOfDay => local.AddHours(amount),
                CalendarField.Minute => local.AddMinutes(amount),
                CalendarField.Second => local.AddSeconds(amount),
                CalendarField.Millisecond => local.AddMilliseconds(amount),
                _ => throw new ArgumentException(field.ToString())
            };
        }

        public override string ToString() => local.ToString("yyyy-MM-dd HH:mm:ss.fff");
    }
}
