/*
 * A list fragment shows the tasks for one status type through a MyTasksAdapter. The status is kept
 * in the fragment arguments so it survives re-creation, is read back in OnCreate, and is used to
 * build the adapter in OnViewCreated. OnResume refreshes the list and starts the adapter's update
 * timer, and OnStop stops it.
 */
using System;
using Android.Widget;

namespace DorlaFen.Droid
{

	public class MyTaskList : Android.Support.V4.App.ListFragment
	{
		private FFNHRLayer.StatusTypes statusType;

		public static MyTaskList MyTaskListFactory( FFNHRLayer.StatusTypes statusType)
		{
			return new MyTaskList(statusType);
		}

		public MyTaskList(FFNHRLayer.StatusTypes statusType)
		{
			this.statusType = statusType;
			Arguments = new Android.OS.Bundle();
			// Stored as an int. OnCreate casts it back to StatusTypes.
			Arguments.PutInt("statusType", (int)statusType);
		}

		/// <summary>
		/// Android uses this constructor when it re-creates the fragment. statusType is then read
		/// back from the arguments in OnCreate.
		/// </summary>
		public MyTaskList() {}

		public MyTasksAdapter MyTasksAdapter
		{
            get
			{
				// The cast throws InvalidCastException if ListAdapter holds some other adapter
				// type.
				return (MyTasksAdapter)ListAdapter;
            }
			set
			{
				ListAdapter = value;
            }
        }

		public override void OnCreate(Android.OS.Bundle savedInstanceState)
		{
			 base.OnCreate(savedInstanceState);
			 if (Arguments != null)
				 statusType = (FFNHRLayer.StatusTypes)Arguments.GetInt("statusType");
		}

		public override void OnStop()
		{
			base.OnStop();
			try
			{
				// The null-conditional call makes this do nothing when view creation never set an
				// adapter.
				MyTasksAdapter?.stopUpdateTimer();
            } catch(Exception ex)
			{ }
        }

		public override void OnResume()
		{
			base.OnResume();
			try
			{
				// The refresh is posted to the UI thread before the update timer restarts.
				Activity.RunOnUiThread(() => { MyTasksAdapter?.NotifyDataSetChanged(); });	
				MyTasksAdapter?.startUpdateTimer();
            } catch(Exception ex)
			{ }
        }

		public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.ListLayout, container, false);
        }

		public override void OnViewCreated(Android.Views.View view, Android.OS.Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			try
			{
				MyTasksAdapter = new MyTasksAdapter(Activity, statusType);
				// Only the Completed list sets this empty-state text. Other statuses leave that
				// view untouched.
				if (statusType == FFNHRLayer.StatusTypes.Completed)
				{
				    TextView noCompletedTasksTextView = view.FindViewById<TextView>(Resource.Id.your_completed_tasks_none);
                    noCompletedTasksTextView.Text = "You have no completed tasks.";
                }
            } catch(Exception ex)
			{ }
        }
    }
}
