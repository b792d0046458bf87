// Stand-in for Mono.Android's Android.Content.Intent, IntentFilter and IParcelable-carrying extras (typed, in a Bundle).
using System;
using System.Collections.Generic;
using Android.OS;

namespace Android.Content
{
    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";

        readonly List<string> categories = new List<string>();
        Bundle extras;

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, Type type) { Component = new ComponentName(packageContext, type); }
        public Intent(Intent o)
        {
            Action = o.Action; Data = o.Data; Type = o.Type; Flags = o.Flags; Component = o.Component;
            categories.AddRange(o.categories);
            if (o.extras != null) extras = new Bundle(o.extras);
        }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        public ActivityFlags Flags { get; set; }
        public ComponentName Component { get; set; }
        public ICollection<string> Categories => categories.Count == 0 ? null : categories;
        public Bundle Extras => extras == null ? null : new Bundle(extras);
        public bool HasExtra(string name) => extras != null && extras.ContainsKey(name);

        Bundle E => extras ??= new Bundle();
        public Intent PutExtra(string name, string value) { E.PutString(name, value); return this; }
        public Intent PutExtra(string name, int value) { E.PutInt(name, value); return this; }
        public Intent PutExtra(string name, long value) { E.PutLong(name, value); return this; }
        public Intent PutExtra(string name, bool value) { E.PutBoolean(name, value); return this; }
        public Intent PutExtra(string name, double value) { E.PutDouble(name, value); return this; }
        public Intent PutExtra(string name, IParcelable value) { E.PutParcelable(name, value); return this; }
        public Intent PutExtra(string name, string[] value) { E.PutStringArray(name, value); return this; }
        public Intent PutExtras(Bundle extras) { E.PutAll(extras); return this; }
        public void RemoveExtra(string name) => extras?.Remove(name);

        public string GetStringExtra(string name) => extras?.GetString(name);
        public int GetIntExtra(string name, int defaultValue) => extras == null ? defaultValue : extras.GetInt(name, defaultValue);
        public long GetLongExtra(string name, long defaultValue) => extras == null ? defaultValue : extras.GetLong(name, defaultValue);
        public bool GetBooleanExtra(string name, bool defaultValue) => extras == null ? defaultValue : extras.GetBoolean(name, defaultValue);
        public double GetDoubleExtra(string name, double defaultValue) => extras == null ? defaultValue : extras.GetDouble(name, defaultValue);
        public Java.Lang.Object GetParcelableExtra(string name) => extras?.GetParcelable(name);
        public string[] GetStringArrayExtra(string name) => extras?.GetStringArray(name);

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent AddCategory(string category) { if (!categories.Contains(category)) categories.Add(category); return this; }
        public Intent SetClass(Context packageContext, Type cls) { Component = new ComponentName(packageContext, cls); return this; }
        public bool HasCategory(string category) => categories.Contains(category);

        public static Intent CreateChooser(Intent target, string title) =>
            new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);

        /// <summary>
        /// Equality here follows FilterEquals, while Android's Intent keeps Java object identity
        /// for equals and offers FilterEquals as a separate check.
        /// </summary>
        public override bool Equals(object obj) => obj is Intent o && FilterEquals(o);
        public override int GetHashCode() => (Action ?? "").GetHashCode() ^ (Component?.Type?.GetHashCode() ?? 0);
        /// <summary>
        /// Categories must come in the same order here, and the component is compared by its Type
        /// alone; Android compares categories as a set and also compares the target package.
        /// </summary>
        public bool FilterEquals(Intent o) =>
            o != null && Action == o.Action && Data?.ToString() == o.Data?.ToString() && Type == o.Type
            && Component?.Type == o.Component?.Type && string.Join("\n", categories) == string.Join("\n", o.categories);
    }

    public class IntentFilter : Java.Lang.Object
    {
        readonly List<string> actions = new List<string>();
        readonly List<string> categories = new List<string>();
        public IntentFilter() { }
        public IntentFilter(string action) { AddAction(action); }
        /// <summary>
        /// A repeated action is added again here; Android's AddAction skips an action already
        /// present, and its AddCategory does the same.
        /// </summary>
        public void AddAction(string action) => actions.Add(action);
        public void AddCategory(string category) => categories.Add(category);
        public bool HasAction(string action) => actions.Contains(action);
        public bool HasCategory(string category) => categories.Contains(category);
        public IList<string> Actions => actions;
        public IList<string> CategoriesList => categories;

        // Android's match: the action is one of the filter's, and every category of the intent is among the filter's.
        public static bool Matches(IEnumerable<string> filterActions, IEnumerable<string> filterCategories, Intent intent)
        {
            // Data and MIME type are not checked here, unlike Android's filter match, which tests
            // them along with action and categories.
            if (intent.Action == null || !new List<string>(filterActions ?? new string[0]).Contains(intent.Action)) return false;
            var cats = new List<string>(filterCategories ?? new string[0]);
            foreach (var c in intent.Categories ?? new string[0]) if (!cats.Contains(c)) return false;
            return true;
        }
        internal bool Matches(Intent intent) => Matches(actions, categories, intent);
    }
}
