// Stand-in for Xamarin.Android.Support.v4 Android.Support.V4.View: ViewPager and PagerAdapter (every page made at once; the current one shown).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.View
{
    /// <summary>
    /// Pages are held per position and switched by making the current page's view visible and the
    /// others gone. Unlike Android, every page is instantiated at once, whatever OffscreenPageLimit
    /// says. SetCurrentItem jumps without animation, ignores smoothScroll, and reports an offset of
    /// 0 and an idle scroll state.
    /// </summary>
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public const int PositionUnchanged = -1;
        public const int PositionNone = -2;
        public abstract int Count { get; }
        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;
        public virtual int GetItemPosition(Java.Lang.Object @object) => PositionUnchanged;
        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => throw new NotSupportedException("Required method instantiateItem was not overridden");
        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) { }
        public abstract bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object);
        internal event Action Changed;
        public virtual void NotifyDataSetChanged() => Changed?.Invoke();
    }

    public class ViewPager : ViewGroup
    {
        PagerAdapter adapter;
        readonly List<Java.Lang.Object> items = new List<Java.Lang.Object>();
        int current;

        public ViewPager(Context context) : base(context) { }
        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public PagerAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null)
                {
                    adapter.Changed -= DataSetChanged;
                    for (int i = 0; i < items.Count; i++) if (items[i] != null) adapter.DestroyItem(this, i, items[i]);
                    items.Clear();
                }
                adapter = value;
                current = 0;
                if (adapter == null) return;
                adapter.Changed += DataSetChanged;
                Populate();
            }
        }

        public int CurrentItem { get => current; set => SetCurrentItem(value, true); }
        public int OffscreenPageLimit { get; set; } = 1;
        public event EventHandler<PageSelectedEventArgs> PageSelected;
        public event EventHandler<PageScrolledEventArgs> PageScrolled;
        public event EventHandler<PageScrollStateChangedEventArgs> PageScrollStateChanged;
        readonly List<IOnPageChangeListener> listeners = new List<IOnPageChangeListener>();
        public void AddOnPageChangeListener(IOnPageChangeListener listener) => listeners.Add(listener);
        public void RemoveOnPageChangeListener(IOnPageChangeListener listener) => listeners.Remove(listener);

        public void SetCurrentItem(int item, bool smoothScroll)
        {
            if (adapter == null || adapter.Count == 0) return;
            item = Math.Max(0, Math.Min(item, adapter.Count - 1));
            bool changed = item != current;
            current = item;
            ShowCurrent();
            if (!changed) return;
            PageScrolled?.Invoke(this, new PageScrolledEventArgs(item, 0f, 0));
            foreach (var l in listeners.ToArray()) l.OnPageScrolled(item, 0f, 0);
            PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
            foreach (var l in listeners.ToArray()) l.OnPageSelected(item);
            PageScrollStateChanged?.Invoke(this, new PageScrollStateChangedEventArgs(0));
            foreach (var l in listeners.ToArray()) l.OnPageScrollStateChanged(0);
        }

        // Every page is instantiated (the fragments created and their views made), then the current one shown.
        void Populate()
        {
            for (int i = items.Count; i < adapter.Count; i++) items.Add(adapter.InstantiateItem(this, i));
            ShowCurrent();
        }

        // On a change the adapter is asked where each page went; PositionNone pages are destroyed and made again.
        void DataSetChanged()
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i] == null || adapter.GetItemPosition(items[i]) != PagerAdapter.PositionNone) continue;
                adapter.DestroyItem(this, i, items[i]);
                items[i] = adapter.InstantiateItem(this, i);
            }
            while (items.Count > adapter.Count) { adapter.DestroyItem(this, items.Count - 1, items[items.Count - 1]); items.RemoveAt(items.Count - 1); }
            if (current >= adapter.Count) current = Math.Max(0, adapter.Count - 1);
            Populate();
        }

        void ShowCurrent()
        {
            for (int c = 0; c < ChildCount; c++)
            {
                var child = GetChildAt(c);
                bool isCurrent = current < items.Count && items[current] != null && adapter.IsViewFromObject(child, items[current]);
                child.Visibility = isCurrent ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        public override void AddView(Android.Views.View child, int index, LayoutParams @params)
        {
            base.AddView(child, index, @params);
            ShowCurrent();
        }

        public interface IOnPageChangeListener
        {
            void OnPageScrollStateChanged(int state);
            void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);
            void OnPageSelected(int position);
        }

        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position) { Position = position; }
            public int Position { get; }
        }
        public class PageScrolledEventArgs : EventArgs
        {
            public PageScrolledEventArgs(int position, float positionOffset, int positionOffsetPixels) { Position = position; PositionOffset = positionOffset; PositionOffsetPixels = positionOffsetPixels; }
            public int Position { get; } public float PositionOffset { get; } public int PositionOffsetPixels { get; }
        }
        public class PageScrollStateChangedEventArgs : EventArgs
        {
            public PageScrollStateChangedEventArgs(int state) { State = state; }
            public int State { get; }
        }
    }
}
