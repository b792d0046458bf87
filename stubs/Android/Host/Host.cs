// Stand-in helper (no Android counterpart): the app process of the phone: Application, activity stack, UI thread, broadcasts, alarms, notifications, network state.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Android.App;
using Activity = Android.App.Activity;
using Android.Content;
using Android.OS;

namespace Android.Stub
{
    public static class Host
    {
        // ---- the UI thread ----
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static readonly Thread uiThread;
        static int pending, work;
        static readonly List<Exception> errors = new List<Exception>();

        sealed class UiContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Host.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }

        static Host()
        {
            uiThread = new Thread(Loop) { IsBackground = true, Name = "main" };
            uiThread.Start();
            HttpWatch.Start();
            System.Net.Http.HttpClient.DefaultProxy = new NetworkProxy(System.Net.Http.HttpClient.DefaultProxy);
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new UiContext());
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception e) { lock (errors) errors.Add(e); }
                finally { Interlocked.Decrement(ref pending); }
            }
        }

        public static bool IsUiThread => Thread.CurrentThread == uiThread;
        public static SynchronizationContext UiSynchronizationContext { get; } = new UiContext();

        // Queues work on the UI thread; an exception it throws is kept for TakeErrors.
        public static void Post(Action action)
        {
            Interlocked.Increment(ref pending);
            queue.Add(action);
        }

        public static void Run(Action action) => Run<object>(() => { action(); return null; });

        public static T Run<T>(Func<T> func)
        {
            if (IsUiThread) return func();
            T result = default;
            ExceptionDispatchInfo error = null;
            using var done = new ManualResetEventSlim();
            Interlocked.Increment(ref pending);
            queue.Add(() =>
            {
                try { result = func(); }
                catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                finally { done.Set(); }
            });
            done.Wait();
            error?.Throw();
            return result;
        }

        // Exceptions thrown by posted UI work since the last call.
        public static IList<Exception> TakeErrors()
        {
            lock (errors) { var e = errors.ToList(); errors.Clear(); return e; }
        }

        // Background work a stand-in started (downloads...), counted so WaitIdle waits for it.
        public static void Background(Action action)
        {
            Interlocked.Increment(ref work);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try { action(); }
                catch (Exception e) { lock (errors) errors.Add(e); }
                finally { Interlocked.Decrement(ref work); }
            });
        }

        // Waits (bounded) until the UI queue, the stand-in's background work, the thread pool and the app's HTTP requests are quiet.
        // Thread-pool threads busy with work of the process that runs the phone (a test runner), not the app's.
        public static int OtherBusyThreads { get; set; }

        public static bool WaitIdle(int timeoutMs = 20000)
        {
            var sw = Stopwatch.StartNew();
            var quiet = 0;
            var self = Thread.CurrentThread.IsThreadPoolThread ? 1 : 0;
            while (sw.ElapsedMilliseconds < timeoutMs)
            {
                ThreadPool.GetAvailableThreads(out var avail, out _);
                ThreadPool.GetMaxThreads(out var max, out _);
                var busy = max - avail - self - OtherBusyThreads;
                var idle = Volatile.Read(ref pending) == 0 && Volatile.Read(ref work) == 0 && busy <= 0
                    && ThreadPool.PendingWorkItemCount == 0 && HttpWatch.Active == 0;
                quiet = idle ? quiet + 1 : 0;
                if (quiet >= 4) return true;
                Thread.Sleep(25);
            }
            return false;
        }

        // ---- the app ----
        static Assembly appAssembly;
        static Application fallback;
        public static string DataDir
        {
            get
            {
                var d = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal, System.Environment.SpecialFolderOption.Create);
                Directory.CreateDirectory(d);
                return d;
            }
        }

        public static Assembly AppAssembly
        {
            get
            {
                if (appAssembly != null) return appAssembly;
                bool HasApp(Assembly a) { try { return !a.IsDynamic && a.GetTypes().Any(t => t.IsDefined(typeof(ApplicationAttribute), false)); } catch { return false; } }
                appAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(HasApp);
                if (appAssembly == null)
                    try { var a = Assembly.Load("DorlaFen.Droid"); if (HasApp(a)) appAssembly = a; } catch { }
                return appAssembly;
            }
        }

        static Type[] AppTypes => AppAssembly?.GetTypes() ?? new Type[0];

        public static string PackageName { get; } = ReadPackageName();
        static string ReadPackageName()
        {
            try
            {
                var m = Path.Combine(System.AppContext.BaseDirectory, "Properties", "AndroidManifest.xml");
                var p = File.Exists(m) ? (string)System.Xml.Linq.XDocument.Load(m).Root.Attribute("package") : null;
                return p ?? "dorlafen.droid";
            }
            catch { return "dorlafen.droid"; }
        }

        // A serial number kept in the phone's data folder.
        public static string Serial
        {
            get
            {
                var f = Path.Combine(DataDir, ".serial");
                if (!File.Exists(f)) File.WriteAllText(f, Guid.NewGuid().ToString("N").Substring(0, 16));
                return File.ReadAllText(f).Trim();
            }
        }

        public static Application Application { get; private set; }
        public static Context AppContext => (Context)Application ?? (fallback ??= new Application());

        // Creates the [Application] class, starts the Firebase stand-in, then the MainLauncher activity.
        public static void Start()
        {
            _ = DataDir;
            Run(() =>
            {
                if (Application == null)
                {
                    var type = AppTypes.FirstOrDefault(t => t.IsDefined(typeof(ApplicationAttribute), false)) ?? throw new InvalidOperationException("no [Application] class in the app");
                    var ctor = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(IntPtr), typeof(Android.Runtime.JniHandleOwnership) }, null);
                    Application = (Application)(ctor != null ? ctor.Invoke(new object[] { IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer }) : Activator.CreateInstance(type, true));
                    Application.OnCreate();
                    typeof(Host).Assembly.GetType("Firebase.Stub.Push")?.GetMethod("Start", Type.EmptyTypes)?.Invoke(null, null);
                }
                var launcher = AppTypes.FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true) ?? throw new InvalidOperationException("no MainLauncher activity");
                StartActivity(Application, new Intent(Application, launcher).SetAction(Intent.ActionMain).AddCategory(Intent.CategoryLauncher), -1);
            });
        }

        internal static void Lifecycle(Action<Application.IActivityLifecycleCallbacks> call)
        {
            if (Application == null) return;
            Application.IActivityLifecycleCallbacks[] cs;
            lock (Application.callbacks) cs = Application.callbacks.ToArray();
            foreach (var c in cs) call(c);
        }

        // ---- activities ----
        static readonly List<Activity> stack = new List<Activity>();
        public static IReadOnlyList<Activity> Activities { get { lock (stack) return stack.ToList(); } }
        public static Activity CurrentActivity { get { lock (stack) return stack.LastOrDefault(a => !a.IsFinishing) ?? stack.LastOrDefault(); } }
        // Whether the app has a started activity (ActivityManager's foreground importance).
        public static bool Foreground { get { lock (stack) return stack.Any(a => a.state == ActivityState.Started || a.state == ActivityState.Resumed || a.state == ActivityState.Paused && !a.IsFinishing); } }

        // A gallery/file pick the person named (Device: pick <path>); the next GET_CONTENT answers with it.
        public static string PickFile { get; set; }

        internal static void StartActivity(Context from, Intent intent, int requestCode)
        {
            var caller = from as Activity;
            var type = intent.Component?.Type;
            if (type == null) { StartImplicit(caller, intent, requestCode); return; }
            if (!typeof(Activity).IsAssignableFrom(type)) throw new ActivityNotFoundException("not an activity: " + type);
            Post(() =>
            {
                Activity prev;
                lock (stack) prev = stack.LastOrDefault(x => !x.IsFinishing && x.state != ActivityState.Destroyed);
                var launch = type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode ?? Android.Content.PM.LaunchMode.Multiple;
                if (launch != Android.Content.PM.LaunchMode.Multiple)
                {
                    Activity existing;
                    lock (stack) existing = stack.LastOrDefault(x => x.GetType() == type && !x.IsFinishing);
                    if (existing != null && (existing == prev || launch != Android.Content.PM.LaunchMode.SingleTop))
                    {
                        if (existing != prev) { prev?.PerformPause(); lock (stack) { stack.Remove(existing); stack.Add(existing); } existing.PerformRestart(); existing.PerformStart(); }
                        else existing.PerformPause();
                        existing.PerformNewIntent(intent);
                        existing.PerformResume();
                        if (existing != prev) prev?.PerformStop();
                        return;
                    }
                }
                var a = (Activity)Activator.CreateInstance(type, true);
                a.Intent = intent;
                a.caller = caller;
                a.requestCode = requestCode;
                prev?.PerformPause();
                lock (stack) stack.Add(a);
                a.PerformCreate(null);
                if (!a.IsFinishing)
                {
                    a.PerformStart();
                    a.PerformResume();
                    prev?.PerformStop();
                }
                else if (prev != null && prev.state == ActivityState.Paused) prev.PerformResume();
            });
        }

        static void StartImplicit(Activity caller, Intent intent, int requestCode)
        {
            var target = intent.Action == Intent.ActionChooser ? intent.GetParcelableExtra(Intent.ExtraIntent) as Intent ?? intent : intent;
            Result result;
            Intent data = null;
            switch (target.Action)
            {
                case Android.Provider.MediaStore.ActionImageCapture:
                case Android.Provider.MediaStore.ActionVideoCapture:
                    // The camera: a photo or video is a file written at the path the app gives.
                    var output = target.GetParcelableExtra(Android.Provider.MediaStore.ExtraOutput) as Android.Net.Uri;
                    if (output == null) throw new ActivityNotFoundException("no output for " + target.Action);
                    Directory.CreateDirectory(Path.GetDirectoryName(output.Path));
                    File.WriteAllBytes(output.Path, target.Action == Android.Provider.MediaStore.ActionImageCapture ? StandInFiles.SampleJpeg : new byte[] { 0, 0, 0, 24, 102, 116, 121, 112, 109, 112, 52, 50 });
                    result = Result.Ok;
                    break;
                case Intent.ActionGetContent:
                case Intent.ActionPick:
                    // The gallery: a file the person named, else the pick is cancelled.
                    var pick = PickFile;
                    PickFile = null;
                    result = pick != null && File.Exists(pick) ? Result.Ok : Result.Canceled;
                    if (result == Result.Ok) data = new Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(pick)));
                    break;
                default:
                    throw new ActivityNotFoundException("No Activity found to handle " + target.Action);
            }
            if (caller != null && requestCode >= 0) Post(() => caller.PerformActivityResult(requestCode, result, data));
        }

        internal static void Finish(Activity a)
        {
            a.IsFinishing = true;
            Post(() =>
            {
                bool wasTop;
                lock (stack)
                {
                    if (!stack.Contains(a)) return;
                    wasTop = stack.LastOrDefault(x => x.state != ActivityState.Destroyed) == a;
                }
                if (a.state == ActivityState.Resumed) a.PerformPause();
                lock (stack) stack.Remove(a);
                Activity next;
                lock (stack) next = stack.LastOrDefault(x => !x.IsFinishing);
                if (a.caller != null && a.requestCode >= 0)
                {
                    bool callerLive;
                    lock (stack) callerLive = stack.Contains(a.caller);
                    if (callerLive) a.caller.PerformActivityResult(a.requestCode, a.resultCode, a.resultData);
                }
                if (wasTop && next != null && next.state != ActivityState.Resumed)
                {
                    if (next.state == ActivityState.Stopped) { next.PerformRestart(); next.PerformStart(); }
                    next.PerformResume();
                }
                if (a.state == ActivityState.Paused || a.state == ActivityState.Started) a.PerformStop();
                a.PerformDestroy();
            });
        }

        // ---- services ----
        static readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();

        internal static ComponentName StartService(Intent intent)
        {
            var type = intent.Component?.Type ?? throw new ArgumentException("Service Intent must be explicit");
            Post(() =>
            {
                Service s;
                lock (services)
                    if (!services.TryGetValue(type, out s)) { services[type] = s = (Service)Activator.CreateInstance(type, true); s.OnCreate(); }
                s.OnStartCommand(intent, 0, 1);
            });
            return intent.Component;
        }

        internal static void StopService(Service s)
        {
            lock (services) if (!services.Remove(s.GetType())) return;
            Post(s.OnDestroy);
        }

        // ---- broadcasts ----
        static readonly List<(Context context, BroadcastReceiver receiver, IntentFilter filter)> registered = new List<(Context, BroadcastReceiver, IntentFilter)>();

        internal static void RegisterReceiver(Context context, BroadcastReceiver receiver, IntentFilter filter) { lock (registered) registered.Add((context, receiver, filter)); }
        internal static void UnregisterReceiver(BroadcastReceiver receiver) { lock (registered) registered.RemoveAll(r => r.receiver == receiver); }

        // The count the launcher's icon badge shows: the last BADGE_COUNT_UPDATE broadcast's, null before any.
        public static int? BadgeCount { get; private set; }

        // Delivers on the UI thread: to the named receiver, else to the app's receivers whose [IntentFilter] matches and the registered ones.
        // The launcher takes the badge count broadcasts.
        public static void SendBroadcast(Intent intent)
        {
            if (intent.Action == "android.intent.action.BADGE_COUNT_UPDATE") BadgeCount = intent.GetIntExtra("badge_count", 0);
            var targets = new List<(Context, BroadcastReceiver)>();
            var type = intent.Component?.Type;
            if (type != null)
                targets.Add((AppContext, (BroadcastReceiver)Activator.CreateInstance(type, true)));
            else
            {
                foreach (var t in AppTypes.Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract && t.IsDefined(typeof(BroadcastReceiverAttribute), false)))
                    if (t.GetCustomAttributes<IntentFilterAttribute>().Any(f => IntentFilter.Matches(f.Actions, f.Categories, intent)))
                        targets.Add((AppContext, (BroadcastReceiver)Activator.CreateInstance(t, true)));
                lock (registered)
                    foreach (var r in registered)
                        if (r.filter.Matches(intent)) targets.Add((r.context, r.receiver));
            }
            foreach (var (ctx, receiver) in targets)
                Post(() => receiver.OnReceive(ctx, new Intent(intent)));
        }

        // ---- alarms ----
        public sealed class Alarm
        {
            internal Alarm(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation) { Type = type; TriggerAtMillis = triggerAtMillis; IntervalMillis = intervalMillis; Operation = operation; }
            public AlarmType Type { get; }
            public long TriggerAtMillis { get; internal set; }
            public long IntervalMillis { get; }
            public PendingIntent Operation { get; }
            public DateTime When => DateTimeOffset.FromUnixTimeMilliseconds(TriggerAtMillis).LocalDateTime;
        }

        static readonly List<Alarm> alarms = new List<Alarm>();
        public static IReadOnlyList<Alarm> Alarms { get { lock (alarms) return alarms.ToList(); } }

        internal static void SetAlarm(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation)
        {
            lock (alarms)
            {
                alarms.RemoveAll(a => a.Operation.Equals(operation));
                alarms.Add(new Alarm(type, triggerAtMillis, intervalMillis, operation));
            }
        }

        internal static void CancelAlarm(PendingIntent operation) { lock (alarms) alarms.RemoveAll(a => a.Operation.Equals(operation)); }

        // Fires the alarms that are due (or all of them): each sends its PendingIntent. Returns how many fired.
        public static int FireAlarms(bool all = false)
        {
            var now = Java.Lang.JavaSystem.CurrentTimeMillis();
            List<Alarm> due;
            lock (alarms)
            {
                due = alarms.Where(a => all || a.TriggerAtMillis <= now).OrderBy(a => a.TriggerAtMillis).ToList();
                foreach (var a in due)
                    if (a.IntervalMillis > 0) a.TriggerAtMillis = Math.Max(a.TriggerAtMillis, now) + a.IntervalMillis; else alarms.Remove(a);
            }
            foreach (var a in due) a.Operation.Send();
            return due.Count;
        }

        // ---- notifications ----
        static readonly List<(string tag, int id, Notification notification)> notifications = new List<(string, int, Notification)>();
        public static IReadOnlyList<(string tag, int id, Notification notification)> Notifications { get { lock (notifications) return notifications.ToList(); } }
        internal static void Notify(string tag, int id, Notification n)
        {
            lock (notifications)
            {
                var i = notifications.FindIndex(x => x.tag == tag && x.id == id);
                if (i >= 0) notifications[i] = (tag, id, n); else notifications.Add((tag, id, n));
            }
        }
        internal static void CancelNotification(string tag, int id) { lock (notifications) notifications.RemoveAll(x => x.tag == tag && x.id == id); }
        internal static void CancelAllNotifications() { lock (notifications) notifications.Clear(); }

        // ---- network ----
        static bool networkUp = true;
        public static bool NetworkUp => networkUp;

        // The process's default proxy, which every HttpClient, WebRequest, SignalR and AWS request goes through: while the network is
        // down it names a port nothing listens on (0), so requests fail as on a phone without network; while it is up, the system's.
        sealed class NetworkProxy : System.Net.IWebProxy
        {
            readonly System.Net.IWebProxy system;
            public NetworkProxy(System.Net.IWebProxy system) { this.system = system; }
            public System.Net.ICredentials Credentials { get => system.Credentials; set => system.Credentials = value; }
            public Uri GetProxy(Uri destination) => networkUp ? system.GetProxy(destination) : new Uri("http://127.0.0.1:0");
            public bool IsBypassed(Uri host) => networkUp && system.IsBypassed(host);
        }

        // Takes the network down or up and broadcasts the connectivity change.
        public static void SetNetwork(bool up)
        {
            if (networkUp == up) return;
            networkUp = up;
            if (up) DownloadManager.StartWaiting(); else HttpWatch.NetworkDown();
            var intent = new Intent(Android.Net.ConnectivityManager.ConnectivityAction);
            if (!up) intent.PutExtra("noConnectivity", true);
            SendBroadcast(intent);
        }

        // ---- system services ----
        static readonly Dictionary<string, Java.Lang.Object> systemServices = new Dictionary<string, Java.Lang.Object>();

        internal static Java.Lang.Object GetSystemService(Context context, string name)
        {
            lock (systemServices)
            {
                if (systemServices.TryGetValue(name, out var s)) return s;
                s = name switch
                {
                    Context.AlarmService => new AlarmManager(),
                    Context.NotificationService => new NotificationManager(),
                    Context.DownloadService => new DownloadManager(),
                    Context.ConnectivityService => new Android.Net.ConnectivityManager(),
                    Context.PowerService => new PowerManager(),
                    Context.ActivityService => new ActivityManager(),
                    Context.InputMethodService => new Android.Views.InputMethods.InputMethodManager(),
                    Context.LayoutInflaterService => Android.Views.LayoutInflater.From(context),
                    _ => null
                };
                if (s != null && name != Context.LayoutInflaterService) systemServices[name] = s;
                return s;
            }
        }
    }
}
