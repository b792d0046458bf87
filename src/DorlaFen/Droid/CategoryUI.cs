/*
 * Builds and shows a popup that lists task categories, sized from the category count and placed
 * below an anchor view or centred when there is none. The arguments of the last call are stored in
 * static fields. When the add-category dialog closes, its dismiss listener uses them to call
 * ShowCatagoriesPopup again. Tapping the expand icon dismisses the popup and opens that dialog
 * after a short delay, so the two windows alternate. categoryListUpdated refreshes the list and
 * sets a flag that the popup's dismiss handler checks before it reloads category names and
 * notifies the manager.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Transitions;
using Android.Views;
using Android.Widget;
using FFNHRLayer;
using DorlaFen.Droid;

namespace DorlaFen.Droid
{
	class CategoryUI
	{
		ListView categoriesListView;
		/// <summary>
		/// Reset to false on each show and set by categoryListUpdated. The dismiss handler reloads
		/// only while it is true.
		/// </summary>
		Boolean taskcategorieUpdated;
		/// <summary>
		/// The note's category at opening, which Cancel restores.
		/// </summary>
		string originalCategoryName;
		/// <summary>
		/// These statics are shared by all instances and overwritten by each show. The add dialog's
		/// dismiss listener reads them to reopen the popup.
		/// </summary>
		static View view;
		static Activity activity;
		static ITaskCategoriesManager iTaskCategoriesManager;
		static int selectedTaskcategory;
		static Note ev;
		View layout;

		public void ShowCatagoriesPopup(View view, Activity activity, ITaskCategoriesManager iTaskCategoriesManager, int selectedTaskcategory, Note ev)
		{
			CategoryUI.view = view;
			CategoryUI.activity = activity;
			CategoryUI.iTaskCategoriesManager = iTaskCategoriesManager;
			CategoryUI.selectedTaskcategory = selectedTaskcategory;
			CategoryUI.ev = ev;

			int[] location = new int[2];
			// With no anchor, location stays at 0,0 and the popup is later centred vertically
			// instead.
			if (view != null)
			{
				view.GetLocationOnScreen(location);
			}
			taskcategorieUpdated = false;
			System.Drawing.Point p = new System.Drawing.Point(location[0], location[1]);

			layout = activity.LayoutInflater.Inflate(Resource.Layout.category_popup, null);

			// With a note, the popup keeps both Cancel and OK. Without one, OK is hidden and
			// Cancel only closes the popup.
			if (ev != null)
			{
				originalCategoryName = ev.taskCategory;
				TextView cancel = layout.FindViewById<TextView>(Resource.Id.TaskCategoryPopupCancel);
				cancel.Text = "Cancel";
			}
			else
			{
				layout.FindViewById<TextView>(Resource.Id.TaskCategoryPopupOK).Visibility = ViewStates.Gone;
			}
			//**Inito the Category List View**
			categoriesListView = layout.FindViewById<ListView>(Resource.Id.TaskCategoryPopupList);
			categoriesListView.Adapter = new CategoriesListViewAdapter(activity, iTaskCategoriesManager,selectedTaskcategory, ev);

			//** Set Height and Width of Layout LayoutParameters **
			int statusBarHeight = Utils.getStatusBarHeight();
			int listItemCount = iTaskCategoriesManager.getTaskCategoryCount();
			LinearLayout linlayout = layout.FindViewById<LinearLayout>(Resource.Id.TaskCategoryPopupLinearLayout);

			// Height grows 20dp per row up to six rows. For example, 3 categories give 300 + 2×20
			// = 340dp, while 10 are capped at 6 and give 400dp.
			if (listItemCount > 6)
			{
				listItemCount = 6;
			}
			linlayout.LayoutParameters.Height = Utils.pxFromDP(300) + ((listItemCount-1) * Utils.pxFromDP(20));
			linlayout.LayoutParameters.Width = Android.App.Application.Context.Resources.DisplayMetrics.WidthPixels - Utils.pxFromDP(65);

			// This y value centres the popup on the screen. For example, a height of 1920 plus a
			// status bar of 60, minus a popup height of 1000, gives (1920 + 60 − 1000) / 2 = 490.
			int popupYPosition = (Android.App.Application.Context.Resources.DisplayMetrics.HeightPixels + statusBarHeight - linlayout.LayoutParameters.Height) / 2;

			TextView cancelbut = layout.FindViewById<TextView>(Resource.Id.TaskCategoryPopupCancel);

			(layout.FindViewById<LinearLayout>(Resource.Id.TaskCategoryPopupAdd).LayoutParameters as RelativeLayout.LayoutParams).BottomMargin = cancelbut.LineHeight + Utils.pxFromDP(32);

			// The help text is shown when only one category exists.
			if (iTaskCategoriesManager.getTaskCategoryCount() == 1)
			{
				layout.FindViewById<TextView>(Resource.Id.TaskCatergoryHelpText).Visibility = ViewStates.Visible;
			}

			//Declare a new PopupWindow 
			PopupWindow categoryPopup = new PopupWindow(activity);
			categoryPopup.ContentView = layout;
			categoryPopup.Width = ViewGroup.LayoutParams.WrapContent;
			categoryPopup.Height = ViewGroup.LayoutParams.WrapContent;
			categoryPopup.Focusable = true;
			if (Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
			{
				categoryPopup.SetEnterTransition(new Android.Transitions.Fade());
				categoryPopup.SetExitTransition(new Android.Transitions.Fade());
			}

			// Category names are reloaded only when the list changed while this popup was open.
			categoryPopup.DismissEvent += delegate
			{
				if (taskcategorieUpdated == true)
				{
					MyPagerAdapterDRADERIO.mainActivity.loadCategoryNames();
					iTaskCategoriesManager.categoryUpdated();
				}
			};

			//Since API 21 popup have background because of its elevation, that's why we need to add other two lines
			categoryPopup.InputMethodMode = InputMethod.NotNeeded;

			if (Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
			{
				// From M onward, elevation and a white background are used; older versions get a
				// light grey background.
				categoryPopup.Elevation = 40;
				categoryPopup.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.White));
			}
			else
			{
				categoryPopup.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Rgb(238, 238, 238)));
			}

			layout.FindViewById<TextView>(Resource.Id.TaskCategoryPopupCancel).Click += delegate
			{
				if (ev != null)
				{
					// An original equal to the no-category label, compared case-insensitively, is
					// stored as an empty string. The restored value is also written to the
					// managing note when the note belongs to the current user, and then to the
					// database.
					if (originalCategoryName.ToLower().Equals(Android.App.Application.Context.Resources.GetString(Resource.String.label_no_task_category).ToLower()))
					{
						ev.taskCategory = string.Empty;
					}
					else
					{
						ev.taskCategory = originalCategoryName;
					}

					if (Utils.currentUser.userPrimaryKey == ev.userPrimaryKey)
					{
						FFNHRLayer.Note managingNote = DataManager.getManagingNoteFromPrimaryKey(ev.footNotePrimaryKey);
						if (managingNote != null)
						{
							managingNote.taskCategory = ev.taskCategory;
						}

					}
					FFNHRLayer.FFNDB.updateActiveNoteTaskCategory(ev.taskCategory, ev.footNotePrimaryKey);

					iTaskCategoriesManager.categoryUpdated();
				}

				categoryPopup.Dismiss();
			};

			layout.FindViewById<TextView>(Resource.Id.TaskCategoryPopupOK).Click += delegate
			{
				categoryPopup.Dismiss();
			};

			layout.FindViewById<ImageView>(Resource.Id.TaskCategoryPopupExpand).Click += delegate
			{
				// The size is read before the dismiss and handed on to the add dialog.
				int MeasuredHeight = layout.MeasuredHeight;
				int MeasuredWidth = layout.MeasuredWidth;
				if (Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
				{
					// The exit transition becomes AutoTransition for this dismiss only. Fade is
					// set again afterwards so other dismissals still fade.
					categoryPopup.SetExitTransition(new Android.Transitions.AutoTransition());

				}

				categoryPopup.Dismiss();

				if (Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
				{
					categoryPopup.SetExitTransition(new Android.Transitions.Fade());
				}

				// The code waits 75 ms off the UI thread, then continues on the click's
				// synchronization context, so the dialog opens on the UI thread after the popup
				// has closed.
				Task.Run(() =>
				{
					System.Threading.Thread.Sleep(75);
				}).ContinueWith(task =>
				{
					defineCategoryName(iTaskCategoriesManager, activity, categoryPopup, MeasuredHeight, MeasuredWidth, layout);
				}, TaskScheduler.FromCurrentSynchronizationContext());
			};

			layout.FindViewById<ImageView>(Resource.Id.TaskCategoryHelpImage).Click += delegate
			{
				taskCategoriesHelp(activity);
			};
			// The no-category label, with an empty description, is passed to the manager on every
			// show.
			iTaskCategoriesManager.addTaskCategory(Android.App.Application.Context.Resources.GetString(Resource.String.label_no_task_category), String.Empty);

			if (view == null)
			{
				categoryPopup.ShowAtLocation(layout, GravityFlags.Top | GravityFlags.CenterHorizontal, 0, popupYPosition);
			}
			else
			{
				// When anchored, y is the anchor's top plus its height minus 20 for each row past
				// the first, counting at most six rows. For example, a top of 400, a height of 100
				// and 3 categories give 460.
				categoryPopup.ShowAtLocation(layout, GravityFlags.Top | GravityFlags.CenterHorizontal, 0, p.Y + view.Height - ((listItemCount-1)*20));
			}
		}

		void defineCategoryName(ITaskCategoriesManager iTaskCategoriesManager, Activity activity, PopupWindow popupWindow, int MeasuredHeight, int MeasuredWidth, View layout)
		{
			View view = activity.LayoutInflater.Inflate(Resource.Layout.add_category, null);
			view.FindViewById<LinearLayout>(Resource.Id.TaskCategoryPopupLinearLayout).LayoutParameters.Width = Android.App.Application.Context.Resources.DisplayMetrics.WidthPixels - Utils.pxFromDP(50);

			EditText categoryName = view.FindViewById<EditText>(Resource.Id.TaskCategoryName);
			EditText categoryDescription = view.FindViewById<EditText>(Resource.Id.TaskCategoryDescription);
			categoryName.Text = string.Empty;
			categoryDescription.Text = string.Empty;

			AlertDialog.Builder alert = new AlertDialog.Builder(activity, Resource.Style.AlertDialogTheme);
			alert.SetView(view);
			// The OK button gets a null listener here, and its real handler is attached to the
			// button after Show. An empty name therefore leaves the dialog open and shows a
			// message instead of closing it.
			alert.SetPositiveButton("OK", (EventHandler<DialogClickEventArgs>)null);
			alert.SetNegativeButton("Cancel", (senderAlert, innerArgs) =>
			{
				Utils.hideKeyboard(categoryName.WindowToken);
			});
			Utils.showKeyboard(categoryName);

			AlertDialog dialog = alert.Create();
			dialog.Show();

			dialog.GetButton((int)DialogButtonType.Positive).Click += (object sender, EventArgs args) =>
			{
				// The name is trimmed before the check, so a name made only of spaces counts as
				// empty.
				categoryName.Text = categoryName.Text.Trim();
				if (!string.IsNullOrEmpty(categoryName.Text))
				{
					Utils.hideKeyboard(categoryName.WindowToken);
					iTaskCategoriesManager.addTaskCategory(categoryName.Text, categoryDescription.Text.Trim());
					dialog.Dismiss();
				}
				else
				{
					Utils.generalMessageDialog(activity, Android.App.Application.Context.Resources.GetString(Resource.String.message_no_name_ated_name), Android.App.Application.Context.Resources.GetString(Resource.String.general_message_info));
				}
			};

			// Any dismissal of the add dialog, OK or Cancel, reopens the category popup with the
			// stored arguments, except that a task's picker selects the task's category where the
			// sorted list now holds it; Cancel still restores the category of the first opening.
			dialog.SetOnDismissListener(new OnDismissListener(() =>
			   {
				   // ShowCatagoriesPopup overwrites originalCategoryName from the note, so the
				   // first value is saved and put back afterwards.
				   string firstOriginalCategoryName = originalCategoryName;
				   string categoryName = string.IsNullOrEmpty(ev?.taskCategory) ? Android.App.Application.Context.Resources.GetString(Resource.String.label_no_task_category) : ev.taskCategory;
				   // FindIndex returns -1 when no listed name matches, and then no row is drawn as
				   // selected.
				   ShowCatagoriesPopup(CategoryUI.view, CategoryUI.activity, CategoryUI.iTaskCategoriesManager, ev == null ? selectedTaskcategory : Utils.taskCategoriesList.FindIndex(c => c.categoryName.ToLower().Equals(categoryName.ToLower())), ev);
				   originalCategoryName = firstOriginalCategoryName;
			   }));

		}

		void taskCategoriesHelp(Activity activity)
		{
			Utils.generalMessageDialog(activity, Android.App.Application.Context.Resources.GetString(Resource.String.body_pop_help), Android.App.Application.Context.Resources.GetString(Resource.String.title_pop_help));
		}


		/// <summary>
		/// Wraps an Action as an Android dismiss listener. Deriving from Java.Lang.Object lets the
		/// Java side call it.
		/// </summary>
		class OnDismissListener : Java.Lang.Object, IDialogInterfaceOnDismissListener
		{
			readonly Action action;

			public OnDismissListener(Action action)
			{
				this.action = action;
			}

			public void OnDismiss(IDialogInterface dialog)
			{
				this.action();
			}
		}

		/// <summary>
		/// Marks the list as changed, refreshes rows and recomputes the help text and height with
		/// the same rule as when shown; does nothing before the popup has been shown.
		/// </summary>
		public void categoryListUpdated()
		{
			if (categoriesListView == null || categoriesListView.Adapter == null)
			{
				return;
			}
			taskcategorieUpdated = true;
			((CategoriesListViewAdapter)categoriesListView.Adapter).NotifyDataSetChanged();

			int listItemCount = iTaskCategoriesManager.getTaskCategoryCount();

			// Unlike at show time, the help text is hidden again here once there is more than one
			// category.
			if (listItemCount == 1)
			{
				layout.FindViewById<TextView>(Resource.Id.TaskCatergoryHelpText).Visibility = ViewStates.Visible;
			}
			else
			{
				layout.FindViewById<TextView>(Resource.Id.TaskCatergoryHelpText).Visibility = ViewStates.Gone;
			}


			if (listItemCount > 6)
			{
				listItemCount = 6;
			}

			layout.FindViewById<LinearLayout>(Resource.Id.TaskCategoryPopupLinearLayout).LayoutParameters.Height = Utils.pxFromDP(300) + ((listItemCount-1) * Utils.pxFromDP(20));
		}
	}
}
