// Stand-in for Mono.Android's Android.App system services: AlarmManager, PendingIntent, NotificationManager, Notification, DownloadManager, ActivityManager.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Android.Content;
using Android.OS;
using Android.Stub;

namespace Android.App
{
    public enum AlarmType { RtcWakeup = 0, Rtc = 1, ElapsedRealtimeWakeup = 2, ElapsedRealtime = 3 }

    // Alarms are kept by the Host; the Device fires the due ones.
    public class AlarmManager : Java.Lang.Object
    {
        public const long IntervalDay = 86400000, IntervalHalfDay = 43200000, IntervalHour = 3600000, IntervalHalfHour = 1800000, IntervalFifteenMinutes = 900000;
        /// <summary>
        /// Elapsed-realtime alarms become wall-clock times here, with TickCount64 standing for the
        /// time since start. At wall clock 1,000,000 and TickCount64 400, a trigger of 500 becomes
        /// 1,000,100. On Android elapsed alarms stay on the elapsed clock, so a change of the wall
        /// clock does not move them.
        /// </summary>
        static long Rtc(AlarmType type, long t) => type == AlarmType.Rtc || type == AlarmType.RtcWakeup ? t : Java.Lang.JavaSystem.CurrentTimeMillis() - System.Environment.TickCount64 + t;
        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation) => Host.SetAlarm(type, Rtc(type, triggerAtMillis), 0, operation);
        /// <summary>
        /// The exact and while-idle variants all act as Set here; on Android Set may be deferred
        /// and batched, and only the AllowWhileIdle forms fire during idle.
        /// </summary>
        public void SetExact(AlarmType type, long triggerAtMillis, PendingIntent operation) => Set(type, triggerAtMillis, operation);
        public void SetExactAndAllowWhileIdle(AlarmType type, long triggerAtMillis, PendingIntent operation) => Set(type, triggerAtMillis, operation);
        public void SetAndAllowWhileIdle(AlarmType type, long triggerAtMillis, PendingIntent operation) => Set(type, triggerAtMillis, operation);
        public void SetRepeating(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation) => Host.SetAlarm(type, Rtc(type, triggerAtMillis), intervalMillis, operation);
        /// <summary>
        /// Same as SetRepeating here; on Android the interval may be shifted so that alarms can be
        /// batched.
        /// </summary>
        public void SetInexactRepeating(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation) => SetRepeating(type, triggerAtMillis, intervalMillis, operation);
        public void Cancel(PendingIntent operation) => Host.CancelAlarm(operation);
    }

    [Flags]
    public enum PendingIntentFlags { OneShot = 1073741824, NoCreate = 536870912, CancelCurrent = 268435456, UpdateCurrent = 134217728, Immutable = 67108864 }

    // Equal when made the same way (kind, request code, Intent.FilterEquals), as on Android; UpdateCurrent replaces the kept extras.
    public sealed class PendingIntent : Java.Lang.Object
    {
        enum Kind { Activity, Broadcast, Service }
        static readonly List<PendingIntent> live = new List<PendingIntent>();
        readonly Kind kind;
        readonly int requestCode;
        Intent intent;
        bool cancelled;

        PendingIntent(Kind kind, int requestCode, Intent intent) { this.kind = kind; this.requestCode = requestCode; this.intent = new Intent(intent); }

        /// <summary>
        /// OneShot and Immutable are ignored, so a OneShot PendingIntent here can be sent more than
        /// once, while on Android it is cancelled after its first send.
        /// </summary>
        static PendingIntent Get(Kind kind, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            lock (live)
            {
                var existing = live.FirstOrDefault(p => p.kind == kind && p.requestCode == requestCode && p.intent.FilterEquals(intent));
                if (existing != null && flags.HasFlag(PendingIntentFlags.CancelCurrent)) { existing.Cancel(); existing = null; }
                if (flags.HasFlag(PendingIntentFlags.NoCreate)) return existing;
                if (existing != null)
                {
                    if (flags.HasFlag(PendingIntentFlags.UpdateCurrent)) existing.intent = new Intent(intent);
                    return existing;
                }
                var p = new PendingIntent(kind, requestCode, intent);
                live.Add(p);
                return p;
            }
        }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, [Android.Runtime.GeneratedEnum] PendingIntentFlags flags) => Get(Kind.Broadcast, requestCode, intent, flags);
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, [Android.Runtime.GeneratedEnum] PendingIntentFlags flags) => Get(Kind.Activity, requestCode, intent, flags);
        public static PendingIntent GetService(Context context, int requestCode, Intent intent, [Android.Runtime.GeneratedEnum] PendingIntentFlags flags) => Get(Kind.Service, requestCode, intent, flags);

        public void Cancel() { lock (live) { live.Remove(this); cancelled = true; } }
        public Intent Intent => new Intent(intent);

        public void Send()
        {
            if (cancelled) throw new CanceledException();
            var i = new Intent(intent);
            switch (kind)
            {
                case Kind.Broadcast: Host.SendBroadcast(i); break;
                case Kind.Activity: Host.StartActivity(Host.AppContext, i, -1); break;
                case Kind.Service: Host.StartService(i); break;
            }
        }

        public override bool Equals(object obj) => obj is PendingIntent p && p.kind == kind && p.requestCode == requestCode && p.intent.FilterEquals(intent);
        public override int GetHashCode() => HashCode.Combine(kind, requestCode, intent.Action, intent.Component?.Type);

        public class CanceledException : Android.Util.AndroidException { }
    }

    public class Notification : Java.Lang.Object
    {
        public const string ExtraTitle = "android.title", ExtraText = "android.text", ExtraBigText = "android.bigText";
        public Notification() { }
        public Bundle Extras { get; set; } = new Bundle();
        public int Icon { get; set; }
        public long When { get; set; }
        public int Number { get; set; }
        public NotificationFlags Flags { get; set; }
        public NotificationDefaults Defaults { get; set; }
        public string ChannelId { get; set; }
        public Java.Lang.ICharSequence TickerText { get; set; }
        public PendingIntent ContentIntent { get; set; }
        public PendingIntent DeleteIntent { get; set; }
        public string Title => Extras?.GetString(ExtraTitle);
        public string Text => Extras?.GetString(ExtraText);

        public class Builder : Java.Lang.Object
        {
            readonly Notification n = new Notification { When = Java.Lang.JavaSystem.CurrentTimeMillis() };
            public Builder(Context context) { }
            public Builder(Context context, string channelId) { n.ChannelId = channelId; }
            public Builder SetSmallIcon(int icon) { n.Icon = icon; return this; }
            public Builder SetContentTitle(string title) { n.Extras.PutString(ExtraTitle, title); return this; }
            public Builder SetContentText(string text) { n.Extras.PutString(ExtraText, text); return this; }
            public Builder SetTicker(string tickerText) { n.TickerText = new Java.Lang.String(tickerText); return this; }
            public Builder SetAutoCancel(bool autoCancel) { n.Flags = autoCancel ? n.Flags | NotificationFlags.AutoCancel : n.Flags & ~NotificationFlags.AutoCancel; return this; }
            public Builder SetOngoing(bool ongoing) { n.Flags = ongoing ? n.Flags | NotificationFlags.OngoingEvent : n.Flags & ~NotificationFlags.OngoingEvent; return this; }
            public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
            public Builder SetDeleteIntent(PendingIntent intent) { n.DeleteIntent = intent; return this; }
            public Builder SetWhen(long when) { n.When = when; return this; }
            public Builder SetNumber(int number) { n.Number = number; return this; }
            public Builder SetDefaults(NotificationDefaults defaults) { n.Defaults = defaults; return this; }
            /// <summary>
            /// Priority is dropped here; on Android the builder stores it on the notification.
            /// </summary>
            public Builder SetPriority(int pri) => this;
            public Builder SetChannelId(string channelId) { n.ChannelId = channelId; return this; }
            public Notification Build() => n;
        }
    }

    [Flags] public enum NotificationFlags { ShowLights = 1, OngoingEvent = 2, Insistent = 4, OnlyAlertOnce = 8, AutoCancel = 16, NoClear = 32, ForegroundService = 64, HighPriority = 128 }
    [Flags] public enum NotificationDefaults { Sound = 1, Vibrate = 2, Lights = 4, All = -1 }
    public enum NotificationPriority { Min = -2, Low = -1, Default = 0, High = 1, Max = 2 }
    public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5 }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, Java.Lang.ICharSequence name, NotificationImportance importance) { Id = id; Name = name?.ToString(); Importance = importance; }
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
    }

    // Notifications are kept by the Host (Device: notifications).
    public class NotificationManager : Java.Lang.Object
    {
        public void Notify(int id, Notification notification) => Host.Notify(null, id, notification);
        public void Notify(string tag, int id, Notification notification) => Host.Notify(tag, id, notification);
        public void Cancel(int id) => Host.CancelNotification(null, id);
        public void Cancel(string tag, int id) => Host.CancelNotification(tag, id);
        public void CancelAll() => Host.CancelAllNotifications();
        /// <summary>
        /// Channels are not recorded here; on Android the call registers the channel with the
        /// system.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel) { }
        public static NotificationManager FromContext(Context context) => (NotificationManager)context.GetSystemService(Context.NotificationService);
    }

    public enum Importance { Foreground = 100, ForegroundService = 125, TopSleeping = 150, Visible = 200, Perceptible = 230, Service = 300, Cached = 400, Background = 400, Empty = 500, Gone = 1000 }

    public class ActivityManager : Java.Lang.Object
    {
        // Foreground while an activity of the app is started (between OnStart and OnStop).
        public static void GetMyMemoryState(RunningAppProcessInfo outState) => outState.Importance = Host.Foreground ? Importance.Foreground : Importance.Background;

        public class RunningAppProcessInfo : Java.Lang.Object
        {
            public RunningAppProcessInfo() { }
            public Importance Importance { get; set; }
        }
    }

    // Downloads over HTTP in the background and broadcasts ActionDownloadComplete with the download id.
    public class DownloadManager : Java.Lang.Object
    {
        public const string ActionDownloadComplete = "android.intent.action.DOWNLOAD_COMPLETE";
        public const string ExtraDownloadId = "extra_download_id";
        public const string ActionNotificationClicked = "android.intent.action.DOWNLOAD_NOTIFICATION_CLICKED";
        static long nextId;
        static readonly HttpClient http = new HttpClient();
        static readonly Dictionary<long, DownloadStatus> statuses = new Dictionary<long, DownloadStatus>();

        static readonly List<(long id, Request request)> waiting = new List<(long, Request)>();

        // Like the real one, a download waits while the network is down and starts when it comes back.
        public long Enqueue(Request request)
        {
            var id = System.Threading.Interlocked.Increment(ref nextId);
            lock (statuses) statuses[id] = DownloadStatus.Pending;
            lock (waiting) waiting.Add((id, request));
            StartWaiting();
            return id;
        }

        internal static void StartWaiting()
        {
            if (!Host.NetworkUp) return;
            List<(long id, Request request)> start;
            lock (waiting) { start = waiting.ToList(); waiting.Clear(); }
            foreach (var (id, request) in start) Host.Background(() => Download(id, request));
        }

        static void Download(long id, Request request)
        {
            var status = DownloadStatus.Failed;
            try
            {
                var bytes = http.GetByteArrayAsync(request.Uri.ToString()).GetAwaiter().GetResult();
                var path = request.Destination?.Path ?? Path.Combine(Host.DataDir, "Download", string.IsNullOrEmpty(request.Uri.LastPathSegment) ? id.ToString() : request.Uri.LastPathSegment);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, bytes);
                status = DownloadStatus.Successful;
            }
            catch (Exception) { }
            lock (statuses) statuses[id] = status;
            Host.SendBroadcast(new Intent(ActionDownloadComplete).PutExtra(ExtraDownloadId, id));
        }

        /// <summary>
        /// Only the queue entry and the status go. On Android remove also stops a running download
        /// and deletes its file, but here a running download still finishes and its status is
        /// stored again.
        /// </summary>
        public int Remove(params long[] ids) { lock (waiting) waiting.RemoveAll(w => ids.Contains(w.id)); lock (statuses) return ids.Count(statuses.Remove); }

        public class Request : Java.Lang.Object
        {
            public Request(Android.Net.Uri uri) { Uri = uri; }
            internal Android.Net.Uri Uri { get; }
            internal Android.Net.Uri Destination { get; private set; }
            public Request SetDestinationUri(Android.Net.Uri uri) { Destination = uri; return this; }
            public Request SetDestinationInExternalFilesDir(Context context, string dirType, string subPath) { Destination = Android.Net.Uri.FromFile(new Java.IO.File(Path.Combine(Host.DataDir, "external", dirType ?? "", subPath))); return this; }
            public Request SetTitle(string title) => this;
            public Request SetDescription(string description) => this;
            public Request SetNotificationVisibility(DownloadVisibility visibility) => this;
            public Request SetAllowedOverRoaming(bool allowed) => this;
            public Request SetVisibleInDownloadsUi(bool isVisible) => this;
            /// <summary>
            /// Headers are ignored here, while Android sends them with the request; the title,
            /// description, visibility and roaming settings above are ignored as well.
            /// </summary>
            public Request AddRequestHeader(string header, string value) => this;
        }
    }

    public enum DownloadStatus { Pending = 1, Running = 2, Paused = 4, Successful = 8, Failed = 16 }
    public enum DownloadVisibility { Visible = 0, VisibleNotifyCompleted = 1, Hidden = 2, VisibleNotifyOnlyCompletion = 3 }
}

namespace Android.Content
{
    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException() { }
        public ActivityNotFoundException(string message) : base(message) { }
    }
}
