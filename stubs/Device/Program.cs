// The start program (stands in for the phone: Android OS, screen and touch): starts the app and reads typed commands.
using System;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Stub;
using Android.Views;

namespace Device
{
    /// <summary>
    /// A console loop stands in for the phone: each typed command runs on the app's UI thread
    /// through Host.Run, and Finish then waits for the app to go idle, prints any queued errors and
    /// renders the screen as text. Unlike Android, a touch names a view id and an optional number
    /// instead of screen coordinates.
    /// </summary>
    public static class Phone
    {
        // Creates the [Application], starts the MainLauncher activity; returns the screen.
        public static string Start()
        {
            Host.Start();
            return Finish(new StringBuilder());
        }

        // Runs one typed command on the UI thread, waits for the app to settle and returns what it prints (the screen, or a message).
        public static string Execute(string line)
        {
            var sb = new StringBuilder();
            var parts = (line ?? "").Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return "";
            var cmd = parts[0].ToLowerInvariant();
            var rest = parts.Length > 1 ? parts[1].Trim() : "";
            try
            {
                switch (cmd)
                {
                    case "tap": Touch(sb, rest, (id, n) => Screen.Tap(id, n)); break;
                    case "longtap": Touch(sb, rest, (id, n) => Screen.LongTap(id, n)); break;
                    case "type":
                        var t = rest.Split(' ', 2);
                        if (!Host.Run(() => Screen.Type(t[0], t.Length > 1 ? t[1] : ""))) sb.AppendLine("(nothing happened)");
                        break;
                    case "row":
                        var r = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        if (r.Length < 2) throw new ArgumentException("usage: row <listId> <n>");
                        if (!Host.Run(() => Screen.Row(r[0], int.Parse(r[1])))) sb.AppendLine("(nothing happened)");
                        break;
                    case "menu": if (!Host.Run(() => Screen.Menu(rest))) sb.AppendLine("(nothing happened)"); break;
                    case "dialog": if (!Host.Run(() => Screen.DialogButton(rest))) sb.AppendLine("(nothing happened)"); break;
                    case "back": Host.Run(Back); break;
                    case "show": break;
                    case "alarms": sb.AppendLine("fired " + Host.FireAlarms(rest == "all") + " alarm(s)"); break;
                    case "push": sb.AppendLine("delivered " + Firebase.Stub.Push.DeliverQueued() + " push(es)"); break;
                    case "boot": Host.SendBroadcast(new Intent(Intent.ActionBootCompleted)); break;
                    case "net":
                        if (rest != "up" && rest != "down") throw new ArgumentException("usage: net up|down");
                        Host.SetNetwork(rest == "up");
                        break;
                    case "notifications":
                        var ns = Host.Notifications;
                        sb.AppendLine(ns.Count == 0 ? "(no notifications)" : string.Join(Environment.NewLine, ns.Select(n => "notification " + n.id + ": " + n.notification.Title + " - " + n.notification.Text)));
                        if (Host.BadgeCount != null) sb.AppendLine("badge " + Host.BadgeCount);
                        return sb.ToString();
                    case "pick": Host.PickFile = rest; sb.AppendLine("the next gallery pick is " + rest); return sb.ToString();
                    case "wait": if (!Host.WaitIdle(60000)) sb.AppendLine("(still busy)"); break;
                    case "quit": return "";
                    default: throw new ArgumentException("unknown command: " + cmd);
                }
            }
            catch (Exception e)
            {
                sb.AppendLine("error: " + e.GetBaseException().GetType().Name + ": " + e.GetBaseException().Message);
            }
            return Finish(sb);
        }

        static void Touch(StringBuilder sb, string rest, Func<string, int, bool> touch)
        {
            var a = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0) throw new ArgumentException("usage: tap <id> [n]");
            var n = a.Length > 1 ? int.Parse(a[1]) : 0;
            if (!Host.Run(() => touch(a[0], n))) sb.AppendLine("(nothing happened)");
        }

        // The back key: closes what is above the activity, else goes to the activity (key down, key up, OnBackPressed).
        static void Back()
        {
            if (Screen.Back()) return;
            var a = Host.CurrentActivity;
            if (a == null) return;
            a.OnKeyDown(Keycode.Back, new KeyEvent(KeyEventActions.Down, Keycode.Back));
            a.OnKeyUp(Keycode.Back, new KeyEvent(KeyEventActions.Up, Keycode.Back));
        }

        static string Finish(StringBuilder sb)
        {
            Host.WaitIdle();
            foreach (var e in Host.TakeErrors())
                sb.AppendLine("error: " + e.GetBaseException().GetType().Name + ": " + e.GetBaseException().Message);
            sb.Append(Host.Run(() => Screen.Render()));
            return sb.ToString();
        }

        static bool Prompt() { Console.WriteLine("> "); return true; }

        public static int Main(string[] args)
        {
            Console.WriteLine(Start());
            string line;
            while (Prompt() && (line = Console.ReadLine()) != null)
            {
                if (line.Trim().Equals("quit", StringComparison.OrdinalIgnoreCase)) break;
                if (line.Trim().Length == 0) continue;
                Console.WriteLine(Execute(line));
            }
            return 0;
        }
    }
}
