// Stand-in for Mono.Android Android.Views.View, ViewGroup and their LayoutParams: views that keep their state and raise their events.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views.Animations;

namespace Android.Views
{
    /// <summary>
    /// Views keep whatever state they are given and raise their events only when called, with no
    /// drawing, layout pass or window attachment. A ViewGroup holds its children in a list, setting
    /// each child's Parent and LayoutParameters as it is added.
    /// </summary>
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public interface IViewParent { }

    public class View : Java.Lang.Object
    {
        /// <summary>
        /// Ids from GenerateViewId start just above this value, unlike Android, whose generated ids
        /// start at 1.
        /// </summary>
        static int nextGeneratedId = 0x00ff0000;

        public View(Context context) { Context = context; }
        public View(Context context, IAttributeSet attrs) : this(context) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }

        public Context Context { get; }
        public virtual Resources Resources => Context?.Resources;
        public virtual int Id { get; set; } = -1;
        public virtual ViewStates Visibility { get; set; }
        public virtual bool Enabled { get; set; } = true;
        /// <summary>
        /// Focusable and Clickable start true for every view in this stub, unlike a plain Android
        /// View, where both start false.
        /// </summary>
        public virtual bool Focusable { get; set; } = true;
        public virtual bool Clickable { get; set; } = true;
        public virtual bool Selected { get; set; }
        public virtual Java.Lang.Object Tag { get; set; }
        public virtual ViewGroup.LayoutParams LayoutParameters { get; set; }
        public IViewParent Parent { get; internal set; }
        public virtual Drawable Background { get; set; }
        public virtual float Alpha { get; set; } = 1f;
        public virtual float Rotation { get; set; }
        public virtual float TranslationX { get; set; }
        public virtual float TranslationY { get; set; }
        public virtual float ScaleX { get; set; } = 1f;
        public virtual float ScaleY { get; set; } = 1f;
        public bool IsFocused { get; private set; }
        public Android.Views.Animations.Animation Animation { get; private set; }
        /// <summary>
        /// Always null in this stub; Android gives a token once the view is attached to a window.
        /// </summary>
        public IBinder WindowToken => null;

        // Sizes: the layout width/height when given in pixels, the parent's for match_parent, else 0 (no layout pass here).
        public int Width => Measure(LayoutParameters?.Width ?? 0, true);
        public int Height => Measure(LayoutParameters?.Height ?? 0, false);
        public int MeasuredWidth => Width;
        public int MeasuredHeight => Height;
        int Measure(int spec, bool w)
        {
            if (spec > 0) return spec;
            if (spec == ViewGroup.LayoutParams.MatchParent)
            {
                if (Parent is View p) return w ? p.Width : p.Height;
                var dm = Resources?.DisplayMetrics;
                return dm == null ? 0 : (w ? dm.WidthPixels : dm.HeightPixels);
            }
            return 0;
        }

        public static int GenerateViewId() => Interlocked.Increment(ref nextGeneratedId);

        EventHandler click;
        public event EventHandler Click { add { click += value; } remove { click -= value; } }
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<FocusChangeEventArgs> FocusChange;
        EventHandler<LayoutChangeEventArgs> layoutChange;
        // The layout pass of a real device: a listener added hears one layout change, posted to the UI thread.
        public event EventHandler<LayoutChangeEventArgs> LayoutChange
        {
            add
            {
                layoutChange += value;
                var ctx = SynchronizationContext.Current;
                if (ctx != null) ctx.Post(_ => RaiseLayoutChange(), null);
            }
            remove { layoutChange -= value; }
        }
        void RaiseLayoutChange() => layoutChange?.Invoke(this, new LayoutChangeEventArgs(true, 0, 0, Width, Height, 0, 0, Width, Height));

        public bool HasOnClickListeners => click != null;
        public bool HasLongClickListener => LongClick != null;

        public virtual bool PerformClick()
        {
            OnPerformClick();
            if (click == null) return false;
            click(this, EventArgs.Empty);
            return true;
        }
        internal virtual void OnPerformClick() { }

        public virtual bool PerformLongClick()
        {
            var h = LongClick;
            if (h == null) return false;
            var e = new LongClickEventArgs(true);
            h(this, e);
            return e.Handled;
        }

        /// <summary>
        /// Always returns true and checks neither Focusable nor Visibility, nor takes focus from
        /// another view, unlike Android, which can refuse and moves focus away from the view that
        /// held it.
        /// </summary>
        public virtual bool RequestFocus()
        {
            var had = IsFocused;
            IsFocused = true;
            if (!had) FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
            return true;
        }
        public virtual void ClearFocus()
        {
            if (!IsFocused) return;
            IsFocused = false;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(false));
        }

        public View FindViewById(int id) => FindViewTraversal(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewTraversal(id);
        internal virtual View FindViewTraversal(int id) => id == Id ? this : null;
        public View FindViewWithTag(Java.Lang.Object tag) => FindTagTraversal(tag);
        internal virtual View FindTagTraversal(Java.Lang.Object tag) => tag != null && tag.Equals(Tag) ? this : null;

        public View RootView { get { View v = this; while (v.Parent is View p) v = p; return v; } }

        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        public void SetPadding(int left, int top, int right, int bottom) { PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom; }

        public virtual void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
        public virtual void SetBackgroundResource(int resid) => Background = resid == 0 ? null : new Drawable { ResourceId = resid };
        public virtual void SetBackgroundDrawable(Drawable d) => Background = d;

        /// <summary>
        /// Invalidate, RequestLayout and BringToFront do nothing here; on Android BringToFront
        /// moves the view to the end of its parent's child order.
        /// </summary>
        public void Invalidate() { }
        public void RequestLayout() { }
        public void BringToFront() { }

        public void StartAnimation(Android.Views.Animations.Animation animation)
        {
            Animation = animation;
            animation?.RunOn(this);
        }
        public void ClearAnimation() => Animation = null;

        /// <summary>
        /// Same result as GetLocationInWindow, with no window offset added as on Android.
        /// </summary>
        public void GetLocationOnScreen(int[] location) => GetLocationInWindow(location);
        /// <summary>
        /// Only sums margins up the parent chain, with no padding or translation, and ignores an
        /// array shorter than two, where Android throws.
        /// </summary>
        public void GetLocationInWindow(int[] location)
        {
            if (location == null || location.Length < 2) return;
            location[0] = 0; location[1] = 0;
            if (LayoutParameters is ViewGroup.MarginLayoutParams m) { location[0] = m.LeftMargin; location[1] = m.TopMargin; }
            if (Parent is View p)
            {
                var pl = new int[2];
                p.GetLocationInWindow(pl);
                location[0] += pl[0]; location[1] += pl[1];
            }
        }

        protected virtual void OnDraw(Canvas canvas) { }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }
        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
            public bool HasFocus { get; }
        }
        public class LayoutChangeEventArgs : EventArgs
        {
            public LayoutChangeEventArgs(bool handled, int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom)
            {
                Left = left; Top = top; Right = right; Bottom = bottom; OldLeft = oldLeft; OldTop = oldTop; OldRight = oldRight; OldBottom = oldBottom;
            }
            public int Left { get; } public int Top { get; } public int Right { get; } public int Bottom { get; }
            public int OldLeft { get; } public int OldTop { get; } public int OldRight { get; } public int OldBottom { get; }
        }
    }

    public class ViewGroup : View, IViewParent
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public int ChildCount => children.Count;
        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;
        public int IndexOfChild(View child) => children.IndexOf(child);

        public virtual void AddView(View child) => AddView(child, -1);
        public virtual void AddView(View child, int index) => AddView(child, index, child.LayoutParameters);
        public virtual void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);
        public virtual void AddView(View child, int width, int height) => AddView(child, -1, GenerateLayoutParams(new LayoutParams(width, height)));
        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            // Throws InvalidOperationException, where Android throws
            // Java.Lang.IllegalStateException.
            if (child.Parent != null) throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            if (@params == null) @params = GenerateDefaultLayoutParams();
            else if (!CheckLayoutParams(@params)) @params = GenerateLayoutParams(@params);
            child.LayoutParameters = @params;
            child.Parent = this;
            if (index < 0 || index > children.Count) children.Add(child); else children.Insert(index, child);
        }
        public virtual void RemoveView(View child)
        {
            if (children.Remove(child)) child.Parent = null;
        }
        public virtual void RemoveViewAt(int index) => RemoveView(GetChildAt(index));
        public virtual void RemoveAllViews()
        {
            foreach (var c in children) c.Parent = null;
            children.Clear();
        }

        // Each layout kind makes its own LayoutParams, so a child's LayoutParameters are of its parent's type.
        protected virtual LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
        protected virtual LayoutParams GenerateLayoutParams(LayoutParams p) => p;
        protected virtual bool CheckLayoutParams(LayoutParams p) => p != null;
        internal LayoutParams MakeLayoutParams(LayoutParams p) => CheckLayoutParams(p) ? p : GenerateLayoutParams(p);

        internal IReadOnlyList<View> Children => children;

        internal override View FindViewTraversal(int id)
        {
            if (id == Id) return this;
            foreach (var c in children.ToArray())
            {
                var v = c.FindViewTraversal(id);
                if (v != null) return v;
            }
            return null;
        }
        internal override View FindTagTraversal(Java.Lang.Object tag)
        {
            var self = base.FindTagTraversal(tag);
            if (self != null) return self;
            foreach (var c in children.ToArray())
            {
                var v = c.FindTagTraversal(tag);
                if (v != null) return v;
            }
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int FillParent = -1;
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public LayoutParams(LayoutParams source) { Width = source.Width; Height = source.Height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public MarginLayoutParams(LayoutParams source) : base(source)
            {
                if (source is MarginLayoutParams m) { LeftMargin = m.LeftMargin; TopMargin = m.TopMargin; RightMargin = m.RightMargin; BottomMargin = m.BottomMargin; }
            }
            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
            public void SetMargins(int left, int top, int right, int bottom) { LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom; }
        }
    }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0, Top = 48, Bottom = 80, Left = 3, Right = 5, CenterVertical = 16, CenterHorizontal = 1, Center = 17,
        FillVertical = 112, FillHorizontal = 7, Fill = 119, Start = 8388611, End = 8388613
    }
}
