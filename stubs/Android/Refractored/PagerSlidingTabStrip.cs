// Stand-in for PagerSlidingTabStrip (Com.Refractored): a tab strip whose child 0 is a LinearLayout with one TextView per pager page.
using System;
using Android.Content;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Com.Refractored
{
    /// <summary>
    /// Shows one plain TextView tab per pager page and forwards pager events to
    /// OnPageChangeListener. It draws no indicator, and ShouldExpand is stored but never applied,
    /// unlike the library, which gives the tabs equal widths when it is set.
    /// </summary>
    public class PagerSlidingTabStrip : HorizontalScrollView
    {
        readonly LinearLayout tabsContainer;
        ViewPager pager;

        public PagerSlidingTabStrip(Context context) : this(context, null) { }
        public PagerSlidingTabStrip(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            tabsContainer = new LinearLayout(context) { Orientation = Orientation.Horizontal };
            AddView(tabsContainer, new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
        }

        public ViewPager.IOnPageChangeListener OnPageChangeListener { get; set; }
        public bool ShouldExpand { get; set; }

        public void SetViewPager(ViewPager pager)
        {
            this.pager = pager;
            if (pager.Adapter == null) throw new InvalidOperationException("ViewPager does not have adapter instance.");
            pager.PageSelected += (s, e) => OnPageChangeListener?.OnPageSelected(e.Position);
            pager.PageScrolled += (s, e) => OnPageChangeListener?.OnPageScrolled(e.Position, e.PositionOffset, e.PositionOffsetPixels);
            pager.PageScrollStateChanged += (s, e) => OnPageChangeListener?.OnPageScrollStateChanged(e.State);
            NotifyDataSetChanged();
        }

        // One tab per page, titled from the adapter; a tap on a tab shows its page.
        public void NotifyDataSetChanged()
        {
            tabsContainer.RemoveAllViews();
            var adapter = pager.Adapter;
            for (int i = 0; i < adapter.Count; i++)
            {
                var position = i;
                var tab = new TextView(Context) { Text = adapter.GetPageTitleFormatted(i)?.ToString() ?? "" };
                tab.Click += (s, e) => pager.CurrentItem = position;
                tabsContainer.AddView(tab);
            }
        }
    }
}
