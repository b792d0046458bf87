// Stand-in for Xamarin.Android.Support.v4 Android.Support.V4.App: support fragments (Fragment, ListFragment), FragmentManager, FragmentActivity, FragmentPagerAdapter.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Stub;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.App
{
    using View = Android.Views.View;

    /// <summary>
    /// Support fragments have their callbacks run in Android's order as the hosting
    /// FragmentActivity starts, resumes, pauses, stops and is destroyed. Every step passes a null
    /// saved state, and OnSaveInstanceState is never called, so nothing survives recreation as it
    /// would on Android.
    /// </summary>
    public class Fragment : Java.Lang.Object
    {
        internal enum State { Initial, Created, ViewCreated, Started, Resumed }
        internal State state;

        public Fragment() { }
        public FragmentActivity Activity { get; internal set; }
        public Context Context => Activity;
        public FragmentManager FragmentManager { get; internal set; }
        public string Tag { get; internal set; }
        public View View { get; private set; }
        public Bundle Arguments { get; set; }
        public bool IsAdded => Activity != null;
        public bool IsResumed => state == State.Resumed;
        public bool IsVisible => IsAdded && View != null && View.Visibility == ViewStates.Visible;
        /// <summary>
        /// This stays true for every page, whereas Android's FragmentPagerAdapter sets it to false
        /// on fragments that are not the current page.
        /// </summary>
        public bool UserVisibleHint { get; set; } = true;
        public Android.Content.Res.Resources Resources => Activity?.Resources;
        public LayoutInflater LayoutInflater => LayoutInflater.From(Activity);
        public string GetString(int resId) => Activity.Resources.GetString(resId);

        public virtual void OnAttach(Context context) { }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnDetach() { }
        public virtual void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Android.App.Result resultCode, Intent data) { }
        public virtual void OnSaveInstanceState(Bundle outState) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }

        public void StartActivity(Intent intent) => Activity.StartActivity(intent);
        public void StartActivityForResult(Intent intent, int requestCode) => Activity.StartActivityForResult(intent, requestCode);

        // Brings the fragment up to its activity's state, in Android's order.
        internal void MoveTo(State target, ViewGroup container)
        {
            if (state < State.Created && target >= State.Created)
            {
                OnAttach(Activity);
                state = State.Created;
                OnCreate(null);
            }
            if (state < State.ViewCreated && target >= State.ViewCreated)
            {
                state = State.ViewCreated;
                View = OnCreateView(LayoutInflater.From(Activity), container, null);
                if (View != null)
                {
                    if (container != null)
                    {
                        if (View.Parent is ViewGroup p) p.RemoveView(View);
                        container.AddView(View);
                    }
                    OnViewCreated(View, null);
                }
                OnActivityCreated(null);
            }
            if (state < State.Started && target >= State.Started) { state = State.Started; OnStart(); }
            if (state < State.Resumed && target >= State.Resumed) { state = State.Resumed; OnResume(); }
            if (state == State.Resumed && target < State.Resumed) { state = State.Started; OnPause(); }
            if (state == State.Started && target < State.Started) { state = State.ViewCreated; OnStop(); }
        }
        internal void Destroy()
        {
            MoveTo(State.ViewCreated, null);
            if (View != null)
            {
                OnDestroyView();
                if (View.Parent is ViewGroup p) p.RemoveView(View);
                View = null;
            }
            OnDestroy();
            OnDetach();
            state = State.Initial;
            Activity = null;
        }
    }

    // Shows a list: the view OnCreateView returns holds a ListView with id @android:id/list (and optionally @android:id/empty).
    public class ListFragment : Fragment
    {
        IListAdapter adapter;
        ListView list;

        public ListFragment() { }
        /// <summary>
        /// With no view yet this returns null, unlike Android, which throws because the content
        /// view has not been created.
        /// </summary>
        public ListView ListView { get { EnsureList(); return list; } }
        public IListAdapter ListAdapter
        {
            get => adapter;
            set
            {
                adapter = value;
                if (list != null) list.Adapter = value;
            }
        }
        public int SelectedItemPosition => list?.SelectedItemPosition ?? -1;
        public void SetSelection(int position) => ListView?.SetSelection(position);

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var frame = new FrameLayout(Activity);
            frame.AddView(new ListView(Activity) { Id = ResourceNames.AndroidIdList }, new FrameLayout.LayoutParams(-1, -1));
            return frame;
        }
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            EnsureList();
        }
        public override void OnDestroyView()
        {
            list = null;
            base.OnDestroyView();
        }
        void EnsureList()
        {
            if (list != null || View == null) return;
            list = View as ListView ?? View.FindViewById(ResourceNames.AndroidIdList) as ListView
                ?? throw new InvalidOperationException("Your content must have a ListView whose id attribute is 'android.R.id.list'");
            list.EmptyView = View.FindViewById(ResourceNames.AndroidIdEmpty);
            if (adapter != null) list.Adapter = adapter;
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        readonly List<Fragment> fragments = new List<Fragment>();
        internal FragmentManager(FragmentActivity activity) { Activity = activity; }
        internal FragmentActivity Activity { get; }
        public IList<Fragment> Fragments => fragments.ToList();
        public Fragment FindFragmentByTag(string tag) => fragments.FirstOrDefault(f => f.Tag == tag);
        /// <summary>
        /// This always returns true, whereas Android returns true only when pending transactions
        /// were run; here fragments are added and removed at once.
        /// </summary>
        public bool ExecutePendingTransactions() => true;

        internal void Add(Fragment f, string tag, ViewGroup container)
        {
            f.Activity = Activity;
            f.FragmentManager = this;
            f.Tag = tag;
            fragments.Add(f);
            f.MoveTo(Activity.FragmentState, container);
        }
        internal void Remove(Fragment f)
        {
            if (!fragments.Remove(f)) return;
            f.Destroy();
        }
        internal void MoveAll(Fragment.State state)
        {
            foreach (var f in fragments.ToList()) f.MoveTo(state, null);
        }
    }

    // An activity that hosts support fragments and moves them through its own lifecycle.
    public class FragmentActivity : Android.App.Activity
    {
        FragmentManager supportFragmentManager;
        internal Fragment.State FragmentState { get; private set; } = Fragment.State.ViewCreated;
        public FragmentActivity() { }
        public FragmentManager SupportFragmentManager => supportFragmentManager ??= new FragmentManager(this);

        protected override void OnStart() { base.OnStart(); Move(Fragment.State.Started); }
        protected override void OnResume() { base.OnResume(); Move(Fragment.State.Resumed); }
        protected override void OnPause() { Move(Fragment.State.Started); base.OnPause(); }
        protected override void OnStop() { Move(Fragment.State.ViewCreated); base.OnStop(); }
        protected override void OnDestroy()
        {
            if (supportFragmentManager != null) foreach (var f in supportFragmentManager.Fragments) supportFragmentManager.Remove(f);
            base.OnDestroy();
        }
        void Move(Fragment.State s)
        {
            FragmentState = s;
            supportFragmentManager?.MoveAll(s);
        }
    }

    public abstract class FragmentPagerAdapter : Android.Support.V4.View.PagerAdapter
    {
        readonly FragmentManager manager;
        protected FragmentPagerAdapter(FragmentManager fm) { manager = fm; }
        public abstract Fragment GetItem(int position);
        public virtual long GetItemId(int position) => position;

        // The fragment made once per position (kept by tag), its view put into the pager.
        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            var tag = "android:switcher:" + container.Id + ":" + GetItemId(position);
            var f = manager.FindFragmentByTag(tag);
            if (f == null)
            {
                f = GetItem(position);
                if (f == null) return null;
                manager.Add(f, tag, container);
            }
            else if (f.View != null && f.View.Parent == null) container.AddView(f.View);
            return f;
        }
        /// <summary>
        /// The fragment is removed and destroyed, unlike Android, which only detaches it and keeps
        /// it in the manager. A later InstantiateItem for that position therefore calls GetItem
        /// again.
        /// </summary>
        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            if (@object is Fragment f) manager.Remove(f);
        }
        public override bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object) => (@object as Fragment)?.View == view;
    }
}
