// Stand-in for Mono.Android Android.Widget DatePicker, TimePicker, VideoView (a video player standing in for the device's) and Android.Views.SurfaceView.
using System;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class DatePicker : FrameLayout
    {
        public DatePicker(Context context) : base(context) { var now = DateTime.Now; UpdateDate(now.Year, now.Month - 1, now.Day); }
        /// <summary>
        /// The attribute set is ignored in this stub, while Android applies the layout's attributes
        /// to the picker.
        /// </summary>
        public DatePicker(Context context, IAttributeSet attrs) : this(context) { }
        public int Year { get; private set; }
        public int Month { get; private set; }
        public int DayOfMonth { get; private set; }
        // Milliseconds since 1970 (UTC), as Android takes them; the picker keeps its date within them (Android's defaults 1900-2100).
        long minDate = new DateTimeOffset(1900, 1, 1, 0, 0, 0, TimeSpan.Zero).ToUnixTimeMilliseconds();
        long maxDate = new DateTimeOffset(2100, 12, 31, 0, 0, 0, TimeSpan.Zero).ToUnixTimeMilliseconds();
        public long MinDate { get => minDate; set { minDate = value; Clamp(); } }
        public long MaxDate { get => maxDate; set { maxDate = value; Clamp(); } }
        // Xamarin's helper: the picked day at midnight.
        public DateTime DateTime => new DateTime(Year, Month + 1, DayOfMonth);
        public event EventHandler<DateChangedEventArgs> DateChanged;
        public void UpdateDate(int year, int month, int dayOfMonth)
        {
            Year = year; Month = month; DayOfMonth = dayOfMonth;
            Clamp();
            DateChanged?.Invoke(this, new DateChangedEventArgs(Year, Month, DayOfMonth));
        }
        static DateTime Day(long millis) => DateTimeOffset.FromUnixTimeMilliseconds(millis).LocalDateTime.Date;
        void Clamp()
        {
            var d = DateTime < Day(minDate) ? Day(minDate) : DateTime > Day(maxDate) ? Day(maxDate) : DateTime;
            Year = d.Year; Month = d.Month - 1; DayOfMonth = d.Day;
        }

        public class DateChangedEventArgs : EventArgs
        {
            public DateChangedEventArgs(int year, int monthOfYear, int dayOfMonth) { Year = year; MonthOfYear = monthOfYear; DayOfMonth = dayOfMonth; }
            public int Year { get; } public int MonthOfYear { get; } public int DayOfMonth { get; }
        }
    }

    public class TimePicker : FrameLayout
    {
        int hour, minute;
        /// <summary>
        /// Hour and minute start at 0 in this stub; Android starts the picker at the current time.
        /// </summary>
        public TimePicker(Context context) : base(context) { }
        public TimePicker(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public int Hour { get => hour; set { hour = value; TimeChanged?.Invoke(this, new TimeChangedEventArgs(hour, minute)); } }
        public int Minute { get => minute; set { minute = value; TimeChanged?.Invoke(this, new TimeChangedEventArgs(hour, minute)); } }
        public Java.Lang.Integer CurrentHour { get => new Java.Lang.Integer(Hour); set => Hour = (int)value; }
        public Java.Lang.Integer CurrentMinute { get => new Java.Lang.Integer(Minute); set => Minute = (int)value; }
        public bool Is24HourView { get; private set; }
        public void SetIs24HourView(Java.Lang.Boolean is24HourView) => Is24HourView = (bool)is24HourView;
        internal void Set(int h, int m) { hour = h; minute = m; }
        public event EventHandler<TimeChangedEventArgs> TimeChanged;

        public class TimeChangedEventArgs : EventArgs
        {
            public TimeChangedEventArgs(int hourOfDay, int minute) { HourOfDay = hourOfDay; Minute = minute; }
            public int HourOfDay { get; } public int Minute { get; }
        }
    }

    // Plays a file that exists; playback runs until StopPlayback or until the stand-in finishes it (Android.Stub.Screen.FinishPlayback).
    public class VideoView : SurfaceView
    {
        public VideoView(Context context) : base(context) { }
        public VideoView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public VideoView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public string VideoPath { get; private set; }
        public bool IsPlaying { get; private set; }
        /// <summary>
        /// CurrentPosition changes only through SeekTo, StopPlayback and FinishPlayback in this
        /// stub and does not advance while playing, as it does on Android.
        /// </summary>
        public int CurrentPosition { get; private set; }
        public event EventHandler Completion;
        public event EventHandler Prepared;

        public void SetVideoPath(string path) { VideoPath = path; IsPlaying = false; }
        public void SetVideoURI(Android.Net.Uri uri) => SetVideoPath(uri?.Path ?? uri?.ToString());
        public void Start()
        {
            if (VideoPath == null || !System.IO.File.Exists(VideoPath)) { IsPlaying = false; return; }
            if (!IsPlaying && CurrentPosition == 0) Prepared?.Invoke(this, EventArgs.Empty);
            IsPlaying = true;
        }
        public void Pause() => IsPlaying = false;
        public void Resume() { }
        public void SeekTo(int msec) => CurrentPosition = msec;
        public void StopPlayback() { IsPlaying = false; CurrentPosition = 0; }
        internal bool FinishPlayback()
        {
            if (!IsPlaying) return false;
            IsPlaying = false;
            CurrentPosition = 0;
            Completion?.Invoke(this, EventArgs.Empty);
            return true;
        }
    }

}

namespace Android.Views
{
    public class SurfaceView : View
    {
        public SurfaceView(Context context) : base(context) { }
        public SurfaceView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public SurfaceView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    }
}
