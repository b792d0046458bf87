/*
 * List fragment that shows pending footnotes through a PendingFootnoteAdapter held as its
 * ListAdapter. OnViewCreated builds a new adapter for each new view. OnResume notifies it of data
 * changes on the UI thread and starts its update timer, and OnStop stops the timer, so it runs
 * only between resume and stop. Exceptions in these steps are caught and dropped.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Content;
using Android.App;
using DorlaFen.Droid;
using Android.Widget;

namespace DorlaFen.Droid
{

    public class PendingFootnoteList : Android.Support.V4.App.ListFragment
    {
        public static PendingFootnoteList PendingFootnoteListFactory()
        {
            return new PendingFootnoteList();
        }

        /// <summary>
        /// The getter casts ListAdapter, so it yields null before an adapter is set.
        /// </summary>
        public PendingFootnoteAdapter PendingFootnoteAdapter
        {
            get
            {
                return (PendingFootnoteAdapter)ListAdapter;
            }
            set
            {
                ListAdapter = value;
            }

        }
        public override void OnStop()
        {
            base.OnStop();

            try
            {
                // The ?. keeps this a no-op when no adapter was created.
                PendingFootnoteAdapter?.stopUpdateTimer();
            }
            catch (Exception e)
            {
            }
        }

        public override void OnResume()
        {
            base.OnResume();

            try
            {
                Activity.RunOnUiThread(() => { PendingFootnoteAdapter?.NotifyDataSetChanged(); });

                PendingFootnoteAdapter?.startUpdateTimer();
            }
            catch (Exception)
            {
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The layout is inflated without attaching it, because the fragment manager attaches
            // the returned view.
            return inflater.Inflate(Resource.Layout.RegularSourceNotesRecorded, container, false);
        }

        void ScrollStateChanged(object sender, AbsListView.ScrollStateChangedEventArgs e)
        {
            if (e.ScrollState == Android.Widget.ScrollState.Idle)
            {
            }

            if (e.ScrollState == ScrollState.TouchScroll)
            {
            }
        }


        void layoutChangeEventHandler()
        {
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);


            try
            {
                PendingFootnoteAdapter = new PendingFootnoteAdapter(Activity);



            }
            catch (Exception ex)
            {
            }

        }

    }

}
