// Stand-in for Mono.Android Android.Widget adapters and list views: a ListView asks its adapter for every row's view.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public interface IAdapter
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
        bool HasStableIds { get; }
        bool IsEmpty { get; }
        int ViewTypeCount { get; }
        int GetItemViewType(int position);
    }

    public interface IListAdapter : IAdapter
    {
        bool AreAllItemsEnabled();
        bool IsEnabled(int position);
    }

    public interface ISpinnerAdapter : IAdapter { }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        protected BaseAdapter() { }
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual bool HasStableIds => false;
        public virtual bool IsEmpty => Count == 0;
        public virtual int ViewTypeCount => 1;
        public virtual int GetItemViewType(int position) => 0;
        public virtual bool AreAllItemsEnabled() => true;
        public virtual bool IsEnabled(int position) => true;

        // The list views showing this adapter re-bind when it changes.
        internal event Action DataSetChanged;
        public virtual void NotifyDataSetChanged() => DataSetChanged?.Invoke();
        public virtual void NotifyDataSetInvalidated() => DataSetChanged?.Invoke();
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        protected BaseAdapter() { }
        public abstract T this[int position] { get; }
        public override Java.Lang.Object GetItem(int position) => this[position] as Java.Lang.Object;
    }

    public class ArrayAdapter<T> : BaseAdapter<T>
    {
        readonly List<T> objects;
        readonly Context context;
        readonly int resource;
        public ArrayAdapter(Context context, int textViewResourceId) : this(context, textViewResourceId, new List<T>()) { }
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) { this.context = context; resource = textViewResourceId; this.objects = new List<T>(objects); }
        public ArrayAdapter(Context context, int textViewResourceId, T[] objects) : this(context, textViewResourceId, (IList<T>)objects) { }
        public override T this[int position] => objects[position];
        public override int Count => objects.Count;
        public override long GetItemId(int position) => position;
        public void Add(T item) { objects.Add(item); NotifyDataSetChanged(); }
        public void Remove(T item) { objects.Remove(item); NotifyDataSetChanged(); }
        public void Clear() { objects.Clear(); NotifyDataSetChanged(); }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? LayoutInflater.From(context).Inflate(resource, parent, false);
            // A row view that is not a TextView comes back with its text unset in this stub,
            // whereas Android's ArrayAdapter throws when the inflated view holds no TextView for
            // the item.
            if (view is TextView tv) tv.Text = objects[position]?.ToString();
            return view;
        }
    }

    public enum ScrollState { Idle = 0, TouchScroll = 1, Fling = 2 }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context) { }
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected AdapterView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;
        public View EmptyView { get; set; }
        public int SelectedItemPosition { get; protected set; } = -1;
        /// <summary>
        /// Always 0 in this stub, since every row is a child and nothing scrolls; Android reports
        /// the first row on screen.
        /// </summary>
        public virtual int FirstVisiblePosition => 0;
        public virtual int LastVisiblePosition => ChildCount - 1;

        public bool PerformItemClick(View view, int position, long id)
        {
            var h = ItemClick;
            if (h == null) return false;
            h(this, new ItemClickEventArgs(this, view, position, id));
            return true;
        }
        public bool PerformItemLongClick(View view, int position, long id)
        {
            var h = ItemLongClick;
            if (h == null) return false;
            var e = new ItemLongClickEventArgs(true, this, view, position, id);
            h(this, e);
            return e.Handled;
        }
        internal bool HasItemClick => ItemClick != null;
        internal bool HasItemLongClick => ItemLongClick != null;

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; } public View View { get; } public int Position { get; } public long Id { get; }
        }
        public class ItemLongClickEventArgs : EventArgs
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id) { Handled = handled; Parent = parent; View = view; Position = position; Id = id; }
            public bool Handled { get; set; }
            public AdapterView Parent { get; } public View View { get; } public int Position { get; } public long Id { get; }
        }
    }

    public abstract class AbsListView : AdapterView
    {
        IListAdapter adapter;
        readonly SynchronizationContext ui = SynchronizationContext.Current;
        bool layoutPending;
        bool attachedToWindow = true;

        protected AbsListView(Context context) : base(context) { }
        protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected AbsListView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public virtual IListAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter is BaseAdapter old) old.DataSetChanged -= RequestRows;
                adapter = value;
                if (adapter is BaseAdapter now) now.DataSetChanged += RequestRows;
                RemoveAllViews();
                RequestRows();
            }
        }

        /// <summary>
        /// ScrollStateChanged is never raised in this stub; Android raises it as scrolling starts,
        /// flings and stops.
        /// </summary>
        public event EventHandler<ScrollStateChangedEventArgs> ScrollStateChanged;
        public event EventHandler<ScrollEventArgs> Scroll;

        public virtual void SetSelection(int position) => SelectedItemPosition = position;
        /// <summary>
        /// This stub selects the row instead of scrolling to it; Android scrolls smoothly and
        /// leaves the selection as it was.
        /// </summary>
        public void SmoothScrollToPosition(int position) => SetSelection(position);

        // The layout pass: posted to the UI thread (coalesced), as Android lays the list out after the change.
        void RequestRows()
        {
            if (ui == null) { LayoutRows(); return; }
            if (layoutPending) return;
            layoutPending = true;
            ui.Post(_ => { layoutPending = false; LayoutRows(); }, null);
        }

        // As on Android, a list off the window (a dismissed popup's) is not laid out; it is again when its window shows.
        internal void SetAttachedToWindow(bool attached)
        {
            attachedToWindow = attached;
            if (attached) RequestRows();
        }

        // Asks the adapter for every row, handing back the row previously shown at that position for reuse.
        internal void LayoutRows()
        {
            if (!attachedToWindow) return;
            var old = new List<View>();
            for (int i = 0; i < ChildCount; i++) old.Add(GetChildAt(i));
            RemoveAllViews();
            if (adapter == null) { ShowEmpty(); return; }
            int count = adapter.Count;
            // Every row of the adapter becomes a child here, whereas Android creates views only
            // for the rows on screen and recycles them as they scroll.
            for (int i = 0; i < count; i++)
            {
                // Reuse here is by position and only with a single view type; Android hands back a
                // scrapped view of the same type as the row.
                var convert = i < old.Count && adapter.ViewTypeCount <= 1 ? old[i] : null;
                var row = adapter.GetView(i, convert, this);
                if (row == null) continue;
                if (row.Parent is ViewGroup p) p.RemoveView(row);
                AddView(row);
            }
            ShowEmpty();
            Scroll?.Invoke(this, new ScrollEventArgs(this, FirstVisiblePosition, ChildCount, count));
        }
        void ShowEmpty()
        {
            if (EmptyView == null) return;
            bool empty = adapter == null || adapter.Count == 0;
            EmptyView.Visibility = empty ? ViewStates.Visible : ViewStates.Gone;
            Visibility = empty ? ViewStates.Gone : ViewStates.Visible;
        }

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
        protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => new LayoutParams(p);
        protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) => p is LayoutParams;

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int w, int h) : base(w, h) { }
            public LayoutParams(ViewGroup.LayoutParams p) : base(p) { }
        }

        public class ScrollStateChangedEventArgs : EventArgs
        {
            public ScrollStateChangedEventArgs(AbsListView view, ScrollState scrollState) { View = view; ScrollState = scrollState; }
            public AbsListView View { get; }
            public ScrollState ScrollState { get; }
        }
        public class ScrollEventArgs : EventArgs
        {
            public ScrollEventArgs(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
            { View = view; FirstVisibleItem = firstVisibleItem; VisibleItemCount = visibleItemCount; TotalItemCount = totalItemCount; }
            public AbsListView View { get; } public int FirstVisibleItem { get; } public int VisibleItemCount { get; } public int TotalItemCount { get; }
        }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context) { }
        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ListView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public int DividerHeight { get; set; }
    }

    public class GridView : AbsListView
    {
        public GridView(Context context) : base(context) { }
        public GridView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public int NumColumns { get; set; }
    }
}
