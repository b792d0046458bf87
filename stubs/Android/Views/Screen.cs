// Stand-in helper (no Android counterpart): the phone's screen as text, and a person's touches on it (tap, type, rows, menus, dialog buttons).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;

namespace Android.Stub
{
    public static class Screen
    {
        static readonly object sync = new object();
        // Windows above the activity (dialogs, popup windows, popup menus), oldest first.
        static readonly List<object> windows = new List<object>();
        static readonly List<string> toasts = new List<string>();
        static int toastsRendered;

        internal static void Add(object window)
        {
            lock (sync)
            {
                if (window is Toast t) { toasts.Add(t.Text ?? ""); return; }
                windows.Remove(window);
                windows.Add(window);
            }
        }
        internal static void Remove(object window) { lock (sync) windows.Remove(window); }

        public static IReadOnlyList<Dialog> Dialogs { get { lock (sync) return windows.OfType<Dialog>().ToList(); } }
        public static IReadOnlyList<PopupWindow> PopupWindows { get { lock (sync) return windows.OfType<PopupWindow>().ToList(); } }
        public static IReadOnlyList<PopupMenu> PopupMenus { get { lock (sync) return windows.OfType<PopupMenu>().ToList(); } }
        // Every toast text shown since the start, oldest first.
        public static IReadOnlyList<string> Toasts { get { lock (sync) return toasts.ToList(); } }
        // The HUD's status text while a HUD is up ("" for one without text), else null.
        public static string Hud => AndroidHUD.AndHUD.Shared.IsShowing ? AndroidHUD.AndHUD.Shared.CurrentStatus ?? "" : null;

        static List<object> TopWindows() { lock (sync) return Enumerable.Reverse(windows).ToList(); }

        // ---- rendering ----

        public static string Render() => Render(Host.CurrentActivity);

        // The activity's view tree (one line per view with an id or text), then what is up above it.
        public static string Render(Activity activity)
        {
            var sb = new StringBuilder();
            if (activity == null) sb.AppendLine("(no activity)");
            else
            {
                sb.AppendLine("[" + activity.GetType().Name + "]");
                RenderTree(sb, activity.Window.DecorView, 1);
            }
            foreach (var w in Enumerable.Reverse(TopWindows()))
            {
                switch (w)
                {
                    case AlertDialog ad:
                        sb.AppendLine("dialog" + (ad.TitleText != null ? " \"" + ad.TitleText + "\"" : "") + ":");
                        RenderTree(sb, ad.Window.DecorView, 1);
                        break;
                    case Dialog d:
                        sb.AppendLine("dialog" + (d.TitleText != null ? " \"" + d.TitleText + "\"" : "") + ":");
                        RenderTree(sb, d.Window.DecorView, 1);
                        break;
                    case PopupWindow pw:
                        sb.AppendLine("popup:");
                        RenderTree(sb, pw.ContentView, 1);
                        break;
                    case PopupMenu pm:
                        sb.AppendLine("menu:");
                        foreach (var item in Items(pm.Menu).Where(i => i.IsVisible))
                            sb.AppendLine("  " + (ResourceNames.IdName(item.ItemId) ?? "-") + " \"" + item.TitleFormatted + "\"");
                        break;
                }
            }
            lock (sync)
            {
                for (; toastsRendered < toasts.Count; toastsRendered++) sb.AppendLine("toast \"" + toasts[toastsRendered] + "\"");
            }
            var hud = Hud;
            if (hud != null) sb.AppendLine("hud \"" + hud + "\"" + (AndroidHUD.AndHUD.Shared.CurrentProgress >= 0 ? " " + AndroidHUD.AndHUD.Shared.CurrentProgress + "%" : ""));
            return sb.ToString();
        }

        static void RenderTree(StringBuilder sb, View view, int depth)
        {
            if (view == null) return;
            var line = Describe(view);
            if (line != null) sb.Append(' ', depth * 2).AppendLine(line);
            if (view.Visibility != ViewStates.Visible) return;
            if (view is ViewGroup g)
            {
                var childDepth = line != null ? depth + 1 : depth;
                for (int i = 0; i < g.ChildCount; i++)
                {
                    var child = g.GetChildAt(i);
                    if (view is AbsListView) sb.Append(' ', childDepth * 2).AppendLine("row " + i + ":");
                    RenderTree(sb, child, view is AbsListView ? childDepth + 1 : childDepth);
                }
            }
        }

        static string Describe(View v)
        {
            var id = ResourceNames.IdName(v.Id);
            var text = (v as TextView)?.Text ?? Shows((v as ImageView)?.Drawable);
            if (id == null && string.IsNullOrEmpty(text) && !(v is AbsListView)) return null;
            var type = v.GetType();
            while (!type.IsPublic && !type.IsNestedPublic && type.Assembly == typeof(Screen).Assembly) type = type.BaseType;
            var sb = new StringBuilder(id ?? "-").Append(' ').Append(type.Name);
            if (!string.IsNullOrEmpty(text)) sb.Append(" \"").Append(text.Replace("\n", "\\n")).Append('"');
            else if (v is TextView tv && !string.IsNullOrEmpty(tv.Hint)) sb.Append(" hint=\"").Append(tv.Hint).Append('"');
            if (v.Visibility == ViewStates.Invisible) sb.Append(" [invisible]");
            if (v.Visibility == ViewStates.Gone) sb.Append(" [gone]");
            if (v is CompoundButton cb && cb.Checked) sb.Append(" [checked]");
            if (!v.Enabled) sb.Append(" [disabled]");
            if (v is AbsListView lv) sb.Append(" (" + lv.ChildCount + " rows)");
            if (v is VideoView vv && vv.IsPlaying) sb.Append(" [playing]");
            return sb.ToString();
        }

        // What an ImageView shows, printed as a TextView's text: the drawable resource's name, else the bitmap's file name (or its size).
        static string Shows(Drawable d) => d is TransitionDrawable t ? Shows(t.GetDrawable(t.CurrentLayer))
            : d == null ? null : d.ResourceId != 0 ? ResourceNames.Name(d.ResourceId)?.name
            : (d as BitmapDrawable)?.Bitmap is Bitmap b ? (b.SourcePath != null ? System.IO.Path.GetFileName(b.SourcePath) : b.Width + "x" + b.Height) : null;

        // ---- finding ----

        static IEnumerable<View> Roots()
        {
            foreach (var w in TopWindows())
            {
                switch (w)
                {
                    case Dialog d: yield return d.Window.DecorView; break;
                    case PopupWindow p: yield return p.ContentView; break;
                }
            }
            var a = Host.CurrentActivity;
            if (a != null) yield return a.Window.DecorView;
        }

        // The views a person can see and reach, in tree order.
        static IEnumerable<View> Visible(View v)
        {
            if (v == null || v.Visibility != ViewStates.Visible) yield break;
            yield return v;
            if (v is ViewGroup g)
                for (int i = 0; i < g.ChildCount; i++)
                    foreach (var c in Visible(g.GetChildAt(i))) yield return c;
        }

        static bool NameIs(View v, string idName)
        {
            var n = ResourceNames.IdName(v.Id);
            return n != null && (string.Equals(n, idName, StringComparison.OrdinalIgnoreCase) || string.Equals(n, "android:" + idName, StringComparison.OrdinalIgnoreCase));
        }

        // The index-th visible view with that id name in the topmost window that has one (else with that text and no id).
        public static View Find(string idName, int index = 0)
        {
            foreach (var root in Roots())
            {
                var found = Visible(root).Where(v => NameIs(v, idName)).ToList();
                if (found.Count == 0) continue;
                if (index < 0 || index >= found.Count) throw new InvalidOperationException("only " + found.Count + " visible '" + idName + "' (index " + index + ")");
                return found[index];
            }
            // A view without an id (a tab, a dialog's button) is found by its text, or by the text before its count ("Assign: 1").
            foreach (var root in Roots())
            {
                var found = Visible(root).Where(v => ResourceNames.IdName(v.Id) == null && v is TextView tv && (string.Equals(tv.Text?.Trim(), idName, StringComparison.OrdinalIgnoreCase)
                    || (tv.Text ?? "").StartsWith(idName + ":", StringComparison.OrdinalIgnoreCase))).ToList();
                if (index >= 0 && index < found.Count) return found[index];
            }
            throw new InvalidOperationException("no visible view '" + idName + "' on the screen");
        }

        // ---- touches ----

        // Taps the view: the first view from it up to the window that listens for clicks gets the click (a list row gives an item click).
        public static bool Tap(string idName, int index = 0)
        {
            var view = Find(idName, index);
            if (!view.Enabled) return false;
            for (var v = view; v != null; v = v.Parent as View)
            {
                if (v.HasOnClickListeners || v is CompoundButton) return v.PerformClick();
                if (v.Parent is AdapterView list && list.HasItemClick)
                {
                    int pos = list.IndexOfChild(v);
                    return list.PerformItemClick(v, pos, (list as AbsListView)?.Adapter?.GetItemId(pos) ?? pos);
                }
            }
            return false;
        }

        public static bool LongTap(string idName, int index = 0)
        {
            var view = Find(idName, index);
            if (!view.Enabled) return false;
            for (var v = view; v != null; v = v.Parent as View)
            {
                if (v.HasLongClickListener) return v.PerformLongClick();
                if (v.Parent is AdapterView list && list.HasItemLongClick)
                {
                    int pos = list.IndexOfChild(v);
                    return list.PerformItemLongClick(v, pos, (list as AbsListView)?.Adapter?.GetItemId(pos) ?? pos);
                }
            }
            return false;
        }

        // Types into a text field (replacing its text), or sets a date picker ("yyyy-MM-dd") or time picker ("HH:mm");
        // idName may also be "DatePicker"/"TimePicker" for the picker of the dialog that is up.
        public static bool Type(string idName, string text, int index = 0)
        {
            View view = null;
            if (idName.Equals("DatePicker", StringComparison.OrdinalIgnoreCase) || idName.Equals("TimePicker", StringComparison.OrdinalIgnoreCase))
                view = Roots().SelectMany(Visible).FirstOrDefault(v => v.GetType().Name.Equals(idName, StringComparison.OrdinalIgnoreCase));
            view ??= Find(idName, index);
            if (!view.Enabled) return false;
            switch (view)
            {
                case DatePicker dp:
                    var d = DateTime.ParseExact(text, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    dp.UpdateDate(d.Year, d.Month - 1, d.Day);
                    return true;
                case TimePicker tp:
                    var t = TimeSpan.ParseExact(text, "h\\:mm", System.Globalization.CultureInfo.InvariantCulture);
                    tp.Hour = t.Hours;
                    tp.Minute = t.Minutes;
                    return true;
                case TextView tv:
                    tv.RequestFocus();
                    tv.Text = text;
                    return true;
            }
            throw new InvalidOperationException("'" + idName + "' is a " + view.GetType().Name + ", not a text field");
        }

        // Picks row n of a list: its item click, else the row's own click.
        public static bool Row(string listIdName, int n, int index = 0)
        {
            var list = Find(listIdName, index) as AbsListView ?? throw new InvalidOperationException("'" + listIdName + "' is not a list");
            if (n < 0 || n >= list.ChildCount) throw new InvalidOperationException("list '" + listIdName + "' has " + list.ChildCount + " rows, no row " + n);
            var row = list.GetChildAt(n);
            if (list.HasItemClick) return list.PerformItemClick(row, n, list.Adapter?.GetItemId(n) ?? n);
            return row.HasOnClickListeners && row.PerformClick();
        }

        static IEnumerable<IMenuItem> Items(IMenu menu)
        {
            for (int i = 0; i < menu.Size(); i++) yield return menu.GetItem(i);
        }

        // By id name or title; else the one item whose title contains the text.
        static IMenuItem Match(IMenu menu, string idOrTitle)
        {
            var visible = Items(menu).Where(i => i.IsVisible).ToList();
            var exact = visible.FirstOrDefault(i => string.Equals(ResourceNames.IdName(i.ItemId), idOrTitle, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(i.TitleFormatted?.ToString()?.Trim(), idOrTitle.Trim(), StringComparison.OrdinalIgnoreCase));
            if (exact != null) return exact;
            var partial = visible.Where(i => i.TitleFormatted?.ToString()?.IndexOf(idOrTitle.Trim(), StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            return partial.Count == 1 ? partial[0] : null;
        }

        // Chooses an item of the popup menu that is up, else of the activity's options menu.
        public static bool Menu(string idOrTitle)
        {
            var popup = TopWindows().OfType<PopupMenu>().FirstOrDefault();
            if (popup != null)
            {
                var item = Match(popup.Menu, idOrTitle) ?? throw new InvalidOperationException("the menu has no item '" + idOrTitle + "'");
                if (!item.IsEnabled) return false;
                return popup.Choose(item);
            }
            var activity = Host.CurrentActivity ?? throw new InvalidOperationException("no activity");
            var menu = new Android.Stub.Menu();
            if (!activity.OnCreateOptionsMenu(menu) || !activity.OnPrepareOptionsMenu(menu)) throw new InvalidOperationException("the screen has no options menu");
            var chosen = Match(menu, idOrTitle) ?? throw new InvalidOperationException("the options menu has no item '" + idOrTitle + "'");
            if (!chosen.IsEnabled) return false;
            return activity.OnOptionsItemSelected(chosen);
        }

        // Presses a button of the topmost dialog: positive/negative/neutral (or -1/-2/-3), a button's text, or a list item's text.
        // "cancel" with a HUD up and no dialog runs the HUD's cancel callback; "hud" taps the HUD.
        public static bool DialogButton(string textOrWhich)
        {
            var dialog = TopWindows().OfType<AlertDialog>().FirstOrDefault();
            if (dialog == null)
            {
                if (Hud != null && textOrWhich.Equals("cancel", StringComparison.OrdinalIgnoreCase)) return AndroidHUD.AndHUD.Shared.Cancel();
                if (Hud != null && textOrWhich.Equals("hud", StringComparison.OrdinalIgnoreCase)) return AndroidHUD.AndHUD.Shared.Tap();
                throw new InvalidOperationException("no dialog is up");
            }
            int? which = textOrWhich.ToLowerInvariant() switch
            {
                "positive" or "-1" => (int)Android.Content.DialogButtonType.Positive,
                "negative" or "-2" => (int)Android.Content.DialogButtonType.Negative,
                "neutral" or "-3" => (int)Android.Content.DialogButtonType.Neutral,
                _ => null
            };
            Button button = which != null ? dialog.GetButton(which.Value)
                : dialog.Buttons.Select(kv => kv.Value).FirstOrDefault(b => string.Equals(b.Text, textOrWhich, StringComparison.OrdinalIgnoreCase));
            if (button != null) return button.Enabled && button.PerformClick();
            var items = dialog.Items ?? new string[0];
            var at = Array.FindIndex(items, s => string.Equals(s, textOrWhich, StringComparison.OrdinalIgnoreCase));
            if (at >= 0) { dialog.ItemChosen(at); return true; }
            throw new InvalidOperationException("the dialog has no button '" + textOrWhich + "' (buttons: " + string.Join(", ", dialog.Buttons.Select(kv => kv.Value.Text)) + ")");
        }

        // The back key for what is above the activity: closes the topmost dialog, popup or menu (or cancels a cancelable HUD).
        // False when nothing is up, so the back key goes to the activity.
        public static bool Back()
        {
            var top = TopWindows().FirstOrDefault();
            switch (top)
            {
                case Dialog d: d.OnBackPressed(); return true;
                case PopupWindow p: p.Dismiss(); return true;
                case PopupMenu m: m.Dismiss(); return true;
            }
            return Hud != null && AndroidHUD.AndHUD.Shared.Cancel();
        }

        // Plays every playing video of the screen to its end (raises Completion).
        public static int FinishPlayback() => Roots().SelectMany(Visible).OfType<VideoView>().Count(v => v.FinishPlayback());

        // Takes down everything above the activities (used when a phone restarts).
        public static void Clear()
        {
            lock (sync) { windows.Clear(); toastsRendered = toasts.Count; }
            AndroidHUD.AndHUD.Shared.Dismiss();
        }
    }
}
