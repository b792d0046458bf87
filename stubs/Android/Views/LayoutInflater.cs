// Stand-in for Mono.Android Android.Views.LayoutInflater: builds view trees from the app's Resources/layout/*.xml.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Stub;
using Android.Widget;

namespace Android.Views
{
    public class LayoutInflater : Java.Lang.Object
    {
        internal static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        protected LayoutInflater(Context context) { Context = context; }
        public Context Context { get; }
        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var file = ResourceNames.FindFile(resource, "layout");
            if (file == null) throw new InvalidOperationException("layout resource not found: " + ResourceNames.Describe(resource));
            var element = XDocument.Load(file).Root;
            if (element.Name.LocalName == "merge")
            {
                if (root == null || !attachToRoot) throw new InvalidOperationException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                InflateChildren(element, root);
                return root;
            }
            var view = CreateView(element);
            var lp = XmlLayoutParams(element);
            if (root != null)
            {
                var plp = root.MakeLayoutParams(lp);
                // Android inflates the children before adding the view to root; here it is
                // attached first, while still empty.
                if (attachToRoot) root.AddView(view, plp); else view.LayoutParameters = plp;
            }
            InflateChildren(element, view as ViewGroup);
            return root != null && attachToRoot ? root : view;
        }

        void InflateChildren(XElement element, ViewGroup parent)
        {
            if (parent == null) return;
            foreach (var child in element.Elements())
            {
                var name = child.Name.LocalName;
                if (name == "include")
                {
                    var layout = (string)child.Attribute("layout");
                    var id = ResourceNames.Lookup("Layout", RefName(layout));
                    // The include tag's own id, visibility and layout attributes are not applied,
                    // while Android puts them on the included layout's root.
                    if (id != null) Inflate(id.Value, parent, true);
                    continue;
                }
                // Skipped here; for requestFocus Android makes the parent take focus, and for tag
                // it sets a keyed tag on the parent.
                if (name == "requestFocus" || name == "tag") continue;
                var view = CreateView(child);
                parent.AddView(view, parent.MakeLayoutParams(XmlLayoutParams(child)));
                InflateChildren(child, view as ViewGroup);
            }
        }

        View CreateView(XElement e)
        {
            var name = e.Name.LocalName;
            if (name == "view") name = (string)e.Attribute("class") ?? "View";
            var type = ResolveViewType(name) ?? throw new InvalidOperationException("unknown view type in layout: " + name);
            View view;
            var c2 = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Context), typeof(Android.Util.IAttributeSet) }, null);
            // The attribute set passed is null, while Android passes the element's attributes, so
            // a view that reads them in its constructor sees none.
            if (c2 != null) view = (View)c2.Invoke(new object[] { Context, null });
            else
            {
                var c1 = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Context) }, null)
                    ?? throw new InvalidOperationException(type.FullName + " has no (Context) or (Context, IAttributeSet) constructor");
                view = (View)c1.Invoke(new object[] { Context });
            }
            ApplyAttributes(view, e);
            return view;
        }

        /// <summary>
        /// Only id, text, hint, visibility, orientation, checked, src, background and tag are
        /// applied; Android applies every attribute the view supports.
        /// </summary>
        void ApplyAttributes(View view, XElement e)
        {
            string A(string n) => (string)e.Attribute(AndroidNs + n);
            var id = A("id");
            if (id != null) view.Id = IdFor(id);
            var text = A("text");
            if (text != null && view is TextView tv) tv.Text = ResolveString(text);
            var hint = A("hint");
            if (hint != null && view is TextView hv) hv.Hint = ResolveString(hint);
            var vis = A("visibility");
            if (vis != null) view.Visibility = vis == "gone" ? ViewStates.Gone : vis == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            var orientation = A("orientation");
            if (orientation != null && view is LinearLayout ll) ll.Orientation = orientation == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
            var check = A("checked");
            if (check != null && view is CompoundButton cb) cb.Checked = check == "true";
            var src = A("src");
            if (src != null && view is ImageView iv)
            {
                var rid = ResourceId(src);
                if (rid != null) iv.SetImageResource(rid.Value);
            }
            var bg = A("background");
            if (bg != null)
            {
                if (bg.StartsWith("#")) view.SetBackgroundColor(Color.ParseColor(bg));
                else
                {
                    var rid = ResourceId(bg);
                    if (rid != null && bg.StartsWith("@color/")) view.SetBackgroundColor(Context.Resources.GetColor(rid.Value));
                    else if (rid != null) view.SetBackgroundResource(rid.Value);
                }
            }
            var tag = A("tag");
            if (tag != null) view.Tag = new Java.Lang.String(ResolveString(tag));
        }

        internal string ResolveString(string value)
        {
            if (value.StartsWith("@string/"))
            {
                var rid = ResourceNames.Lookup("String", value.Substring(8));
                if (rid != null) return Context.Resources.GetString(rid.Value);
            }
            if (value.StartsWith("\\@") || value.StartsWith("\\?")) return value.Substring(1);
            return value;
        }

        static int? ResourceId(string reference)
        {
            // "@drawable/x", "@mipmap/x", "@color/x"
            if (!reference.StartsWith("@")) return null;
            var slash = reference.IndexOf('/');
            if (slash < 0) return null;
            var kind = reference.Substring(1, slash - 1);
            // A package-qualified reference such as @android:drawable/x gives null and is ignored,
            // while Android resolves framework resources.
            if (kind.Contains(':')) return null;
            return ResourceNames.Lookup(char.ToUpperInvariant(kind[0]) + kind.Substring(1), reference.Substring(slash + 1));
        }

        internal static int IdFor(string reference) => ResourceNames.IdFor(reference);

        static string RefName(string reference) => reference == null ? null : reference.Substring(reference.IndexOf('/') + 1);

        internal ViewGroup.LayoutParams XmlLayoutParams(XElement e)
        {
            int Dim(string v)
            {
                if (v == null || v == "wrap_content") return ViewGroup.LayoutParams.WrapContent;
                if (v == "match_parent" || v == "fill_parent") return ViewGroup.LayoutParams.MatchParent;
                var num = new string(v.TakeWhile(ch => char.IsDigit(ch) || ch == '.' || ch == '-').ToArray());
                if (!float.TryParse(num, NumberStyles.Float, CultureInfo.InvariantCulture, out var f)) return ViewGroup.LayoutParams.WrapContent;
                var unit = v.Substring(num.Length);
                var density = Context?.Resources?.DisplayMetrics?.Density ?? 3f;
                // sp is scaled by density instead of the font-scaled density, and pt, in and mm
                // count as pixels; Android converts each unit by its own factor. For example, 16dp
                // at density 3 gives (int)(48 + 0.5) = 48.
                return unit == "px" ? (int)f : (int)(f * (unit == "dp" || unit == "dip" || unit == "sp" ? density : 1f) + 0.5f);
            }
            var lp = new ViewGroup.LayoutParams(Dim((string)e.Attribute(AndroidNs + "layout_width")), Dim((string)e.Attribute(AndroidNs + "layout_height")));
            var marginLeft = (string)e.Attribute(AndroidNs + "layout_marginLeft");
            // Only width, height and layout_marginLeft are read; other margins, weight and gravity
            // are dropped, unlike Android's layout params.
            return marginLeft == null ? lp : new ViewGroup.MarginLayoutParams(lp) { LeftMargin = Dim(marginLeft) };
        }

        static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        internal static Type ResolveViewType(string name)
        {
            lock (typeCache)
            {
                if (typeCache.TryGetValue(name, out var t)) return t;
                if (!name.Contains('.'))
                    t = typeof(View).Assembly.GetType("Android.Widget." + name) ?? typeof(View).Assembly.GetType("Android.Views." + name)
                        ?? typeof(View).Assembly.GetType("Android.Webkit." + name);
                else
                    t = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                        .Select(a => a.GetType(name, false, true)).FirstOrDefault(x => x != null && typeof(View).IsAssignableFrom(x));
                if (t != null && !typeof(View).IsAssignableFrom(t)) t = null;
                if (t != null) typeCache[name] = t;
                return t;
            }
        }
    }

    public interface IMenu
    {
        IMenuItem Add(Java.Lang.ICharSequence title);
        IMenuItem Add(int groupId, int itemId, int order, Java.Lang.ICharSequence title);
        IMenuItem FindItem(int id);
        IMenuItem GetItem(int index);
        int Size();
        void Clear();
        void RemoveItem(int id);
        bool HasVisibleItems { get; }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        int GroupId { get; }
        int Order { get; }
        Java.Lang.ICharSequence TitleFormatted { get; }
        IMenuItem SetTitle(Java.Lang.ICharSequence title);
        IMenuItem SetTitle(int title);
        bool IsVisible { get; }
        IMenuItem SetVisible(bool visible);
        bool IsEnabled { get; }
        IMenuItem SetEnabled(bool enabled);
        bool IsChecked { get; }
        IMenuItem SetChecked(bool @checked);
        IMenuItem SetIcon(int iconRes);
    }

    public static class IMenuExtensions
    {
        public static IMenuItem Add(this IMenu menu, string title) => menu.Add(new Java.Lang.String(title));
        public static IMenuItem Add(this IMenu menu, int groupId, int itemId, int order, string title) => menu.Add(groupId, itemId, order, new Java.Lang.String(title));
    }

    public static class IMenuItemExtensions
    {
        public static IMenuItem SetTitle(this IMenuItem item, string title) => item.SetTitle(new Java.Lang.String(title));
    }

    public class MenuInflater : Java.Lang.Object
    {
        public MenuInflater(Context context) { Context = context; }
        public Context Context { get; }

        public void Inflate(int menuRes, IMenu menu)
        {
            var file = ResourceNames.FindFile(menuRes, "menu");
            if (file == null) throw new InvalidOperationException("menu resource not found: " + ResourceNames.Describe(menuRes));
            var inflater = LayoutInflater.From(Context);
            // Items at any depth all go into this one menu with group and order 0, and icons are
            // ignored; Android builds submenus for nested menus and reads group, order and icon
            // from the XML.
            foreach (var item in XDocument.Load(file).Root.Descendants().Where(x => x.Name.LocalName == "item"))
            {
                string A(string n) => (string)item.Attribute(LayoutInflater.AndroidNs + n);
                var id = A("id");
                var mi = menu.Add(0, id == null ? 0 : LayoutInflater.IdFor(id), 0, inflater.ResolveString(A("title") ?? ""));
                if (A("visible") == "false") mi.SetVisible(false);
                if (A("enabled") == "false") mi.SetEnabled(false);
                if (A("checked") == "true") mi.SetChecked(true);
            }
        }
    }
}

namespace Android.Stub
{
    using Android.Views;

    // A plain menu: items in the order added.
    public class Menu : Java.Lang.Object, IMenu
    {
        readonly List<IMenuItem> items = new List<IMenuItem>();
        public IReadOnlyList<IMenuItem> Items => items;
        public IMenuItem Add(Java.Lang.ICharSequence title) => Add(0, 0, 0, title);
        public IMenuItem Add(int groupId, int itemId, int order, Java.Lang.ICharSequence title)
        {
            var item = new MenuItem(groupId, itemId, order, title);
            items.Add(item);
            return item;
        }
        public IMenuItem FindItem(int id) => items.FirstOrDefault(i => i.ItemId == id);
        public IMenuItem GetItem(int index) => items[index];
        public int Size() => items.Count;
        public void Clear() => items.Clear();
        public void RemoveItem(int id) => items.RemoveAll(i => i.ItemId == id);
        public bool HasVisibleItems => items.Any(i => i.IsVisible);
    }

    public class MenuItem : Java.Lang.Object, IMenuItem
    {
        public MenuItem(int groupId, int itemId, int order, Java.Lang.ICharSequence title) { GroupId = groupId; ItemId = itemId; Order = order; TitleFormatted = title; }
        public int ItemId { get; }
        public int GroupId { get; }
        public int Order { get; }
        public Java.Lang.ICharSequence TitleFormatted { get; private set; }
        public string Title => TitleFormatted?.ToString() ?? "";
        public IMenuItem SetTitle(Java.Lang.ICharSequence title) { TitleFormatted = title; return this; }
        public IMenuItem SetTitle(int title) { TitleFormatted = new Java.Lang.String(Android.App.Application.Context.Resources.GetString(title)); return this; }
        public bool IsVisible { get; private set; } = true;
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
        public bool IsEnabled { get; private set; } = true;
        public IMenuItem SetEnabled(bool enabled) { IsEnabled = enabled; return this; }
        public bool IsChecked { get; private set; }
        public IMenuItem SetChecked(bool @checked) { IsChecked = @checked; return this; }
        public int IconRes { get; private set; }
        public IMenuItem SetIcon(int iconRes) { IconRes = iconRes; return this; }
    }
}
