using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Com.Refractored;
using FFNHRLayer;
using Plugin.Permissions;

namespace DorlaFen.Droid
{
	/// <summary>
	/// The main screen: the To-Do, Doing, Done and Assign tabs. LoginActivity starts it after login
	/// and finishes at once while it runs.
	/// </summary>
	[Activity(Label = "Task Messenger", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/mainView")]
	public class MainActivity : AppCompatActivity
	{
		public enum TeamMemberIsVisible { Visible, Hidden };

		public static bool appIsRunning = false;
		/// <summary>
		/// Styles the popup menus the lists and the conversation open.
		/// </summary>
		public static Context ctw;

		public PagerSlidingTabStrip tabs;
		public ViewPager viewPager;
		/// <summary>
		/// Lower-cased, as FFNDB.getTaskCategoryNames returns them, with the "no category" name.
		/// </summary>
		private List<string> categoryNames = new List<string>();

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			appIsRunning = true;
			ctw = new ContextThemeWrapper(this, Resource.Style.mainView);

			SetContentView(Resource.Layout.Main);

			// The adapter makes this the activity every list and DataManager post to, so it is set
			// before the lists load.
			viewPager = FindViewById<ViewPager>(Resource.Id.viewPager);
			viewPager.Adapter = new MyPagerAdapterDRADERIO(SupportFragmentManager, this);
			tabs = FindViewById<PagerSlidingTabStrip>(Resource.Id.tabs);
			tabs.SetViewPager(viewPager);

			// The lists are loaded again for the user now logged in: after a logout and a new login
			// DataManager still holds the last user's lists.
			DataManager.reloadAllNotes();
			Utils.taskCategoriesList = FFNDB.getTaskCategories();
			// The pickers' row 0 is "No Category", which is never stored; the list starts with it.
			Utils.taskCategoriesList.Add(new TaskCategoriesDetails { categoryName = Resources.GetString(Resource.String.label_no_task_category), categoryDescription = string.Empty });
			Utils.sortTaskCategories(Utils.taskCategoriesList);
			loadCategoryNames();

			// Tasks that arrive over the hub reach the lists through this handler.
			API.attachNoteReadyEvent(MyPagerAdapterDRADERIO.NewNoteHandler);
			// The daily 7am tasks-due alarm: today if 7am is still ahead, else tomorrow.
			new TaskAlarm().Remind(DateTime.Now.Hour < 7 ? 0 : 1);

			if (!TokenIDListenerService.readTokenSaveStatus())
			{
				Task.Run(() => TokenIDListenerService.savePushToken());
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			appIsRunning = false;
			API.detachNoteReadyEvent(MyPagerAdapterDRADERIO.NewNoteHandler);
		}

		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
		{
			// The lists ask for permissions while this screen is in front; the plugin completes
			// their awaited requests.
			PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
		}

		public void loadCategoryNames()
		{
			categoryNames = FFNDB.getTaskCategoryNames();
		}

		public bool isCategoryInCategoryList(string categoryName)
		{
			return categoryNames.Contains((categoryName ?? string.Empty).ToLower());
		}

		public void addCategoryToCategoryList(string categoryName)
		{
			if (!isCategoryInCategoryList(categoryName))
			{
				categoryNames.Add(categoryName.ToLower());
			}
		}

		/// <summary>
		/// Results of the screens the lists start with this activity's StartActivityForResult.
		/// </summary>
		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			switch ((ActivityEventIDs)requestCode)
			{
				case ActivityEventIDs.settings:
					// Ok means the user logged out there.
					if (resultCode == Result.Ok)
					{
						appIsRunning = false;
						StartActivity(new Intent(this, typeof(LoginActivity)));
						Finish();
					}
					break;
				case ActivityEventIDs.blockedTask:
					// RejectTaskActivity marked the note Blocked; its Doing row shows that now.
					if (resultCode == Result.Ok)
						MyPagerAdapterDRADERIO.redrawMyTasksView();
					break;
				case ActivityEventIDs.dueDateSet:
					// Ok is a new due date, Canceled a removed one. SetDueDateActivity saves it after
					// it finishes, so the lists are sorted again once that has run.
					if (resultCode == Result.Ok || resultCode == Result.Canceled)
					{
						Task.Run(() =>
						{
							System.Threading.Thread.Sleep(Utils.mainUIActivityDelay);
							RunOnUiThread(() =>
							{
								DataManager.sortAll();
								redrawAllViews();
							});
						});
					}
					break;
				case ActivityEventIDs.reminderSet:
					if (resultCode == Result.Ok)
						redrawAllViews();
					break;
				case ActivityEventIDs.rejectTask:
				case ActivityEventIDs.genericNote:
				case ActivityEventIDs.textNote:
				case ActivityEventIDs.audioNote:
				case ActivityEventIDs.videoNote:
				case ActivityEventIDs.pictureNote:
					// Nothing left to do: a rejected row collapses and reloads the lists once the
					// rejection is stored, and a new task's screen reloads them before it returns.
					break;
			}
		}

		private void redrawAllViews()
		{
			MyPagerAdapterDRADERIO.redrawPendingTasksView();
			MyPagerAdapterDRADERIO.redrawMyTasksView();
			MyPagerAdapterDRADERIO.redrawDoneView();
			MyPagerAdapterDRADERIO.redrawManagingTasksView();
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			MenuInflater.Inflate(Resource.Menu.MainMenu, menu);
			return true;
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Resource.Id.sortDueDate: sortTasks(DataManager.SortBy.DueDate, DataManager.sortOrder); return true;
				case Resource.Id.sortPostDate: sortTasks(DataManager.SortBy.PostDate, DataManager.sortOrder); return true;
				case Resource.Id.sortPriority: sortTasks(DataManager.SortBy.Priority, DataManager.sortOrder); return true;
				case Resource.Id.sortAuthor: sortTasks(DataManager.SortBy.Author, DataManager.sortOrder); return true;
				case Resource.Id.sortLastMessage: sortTasks(DataManager.SortBy.LastMessageReceived, DataManager.sortOrder); return true;
				case Resource.Id.sortAscending: sortTasks(DataManager.sortBy, DataManager.SortOrder.Ascending); return true;
				case Resource.Id.sortDescending: sortTasks(DataManager.sortBy, DataManager.SortOrder.Descending); return true;
				case Resource.Id.categoryFilter: showCategoryFilter(); return true;
				case Resource.Id.settings:
					StartActivityForResult(new Intent(this, typeof(appSettingsActivity)), (int)ActivityEventIDs.settings);
					return true;
			}
			return base.OnOptionsItemSelected(item);
		}

		/// <summary>
		/// The choice is kept for the next start, then every list is loaded and sorted by it.
		/// </summary>
		private void sortTasks(DataManager.SortBy sortBy, DataManager.SortOrder sortOrder)
		{
			KeyValuePreferences.SortBy = (int)sortBy;
			KeyValuePreferences.SortOrder = (int)sortOrder;
			DataManager.sortBy = sortBy;
			DataManager.sortOrder = sortOrder;
			DataManager.reloadAllNotes();
		}

		/// <summary>
		/// One row per category with its task count in the shown tab; a row shows or hides its
		/// category, the first row shows them all.
		/// </summary>
		private void showCategoryFilter()
		{
			Dictionary<string, CategoriesToViewDetails> categories = DataManager.getAllCategories();
			PopupMenu menu = new PopupMenu(ctw, tabs);
			menu.Menu.Add(0, 0, 0, (DataManager.areAllCategoriesSelected() ? "[x] " : "[ ] ") + "All categories");
			int i = 1;
			foreach (KeyValuePair<string, CategoriesToViewDetails> category in categories)
			{
				int[] counts = { category.Value.pendingCount, category.Value.doingCount, category.Value.doneCount, category.Value.managingCount };
				menu.Menu.Add(0, i, i, (category.Value.isVisible ? "[x] " : "[ ] ") + category.Key + " (" + counts[viewPager.CurrentItem] + ")");
				i++;
			}
			menu.MenuItemClick += (sender, e) =>
			{
				if (e.Item.ItemId == 0)
				{
					foreach (string key in categories.Keys)
					{
						DataManager.setTaskCategoryVisibility(key, true);
					}
				}
				else
				{
					DataManager.swapCategoryVisibility(categories.Keys.ElementAt(e.Item.ItemId - 1));
				}
				DataManager.reloadAllNotes();
			};
			menu.Show();
		}
	}
}
