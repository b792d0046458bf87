/*
 * Shows the task categories held by the manager as list rows and keeps one row marked as selected,
 * which is drawn with the green image. Each row can be selected or, except for row 0, deleted.
 * Recycled rows get their click handlers only once. The handlers read the row's current position
 * from the ViewTagHolder stored in the view's Tag, which every bind updates. Every selection is
 * passed to the manager together with the note given to the constructor.
 */
using System;
using Android.Content;
using Android.Widget;
using Android.Views;
using FFNHRLayer;
using DorlaFen.Droid;

namespace DorlaFen.Droid
{
	class CategoriesListViewAdapter : BaseAdapter<TaskCategoriesDetails>
	{
		Note ev;
		Android.App.Activity context;
		/// <summary>
		/// The position drawn green. It becomes 0 when a row at or above it is removed.
		/// </summary>
		int selectedCategoryPosition;
		ITaskCategoriesManager iTaskCategoriesManager;
		/// <summary>
		/// The last image turned green, kept so the next selection can turn it grey again. It is
		/// null until the first selection.
		/// </summary>
		ImageView currentselectedCategoryRadioButton;

		public CategoriesListViewAdapter(Android.App.Activity context, ITaskCategoriesManager iTaskCategoriesManager, int selectedCategoryPosition, Note ev)
			: base()
		{
			this.ev = ev;
			this.context = context;
			this.iTaskCategoriesManager = iTaskCategoriesManager;
			this.selectedCategoryPosition = selectedCategoryPosition;

			Anlaytics.screenTracker("Select Category Screen");
		}

		public override TaskCategoriesDetails this[int position]
		{
			get { return iTaskCategoriesManager.getTaskCategory(position); }
		}

		public override int Count
		{
			get { return iTaskCategoriesManager.getTaskCategoryCount(); }
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			if (convertView == null)
			{
				convertView = context.LayoutInflater.Inflate(Resource.Layout.category_popup_list_item, null);
			}

			// The position is rewritten on every bind because a recycled view keeps the handlers
			// from its first bind, and those handlers read the position from here.
			if (convertView.Tag == null)
			{
				convertView.Tag = new ViewTagHolder(position);
			}
			else
			{
				((ViewTagHolder)convertView.Tag).listItemPosition = position;
			}

			TaskCategoriesDetails taskCategoriesDetails = iTaskCategoriesManager.getTaskCategory(position);

			//** categoryName **
			TextView categoryNameLabel = convertView.FindViewById<TextView>(Resource.Id.TaskCategoryName);

			//** removeCategoryImageView **
			if (((ViewTagHolder)convertView.Tag).listItemPosition == 0)
			{
				// The first row has no remove icon, so it cannot be deleted from this list.
				convertView.FindViewById<ImageView>(Resource.Id.removeCategoryImageView).Visibility = ViewStates.Gone;
			}
			else
			{
				convertView.FindViewById<ImageView>(Resource.Id.removeCategoryImageView).Visibility = ViewStates.Visible;
			}

			ImageView categoryRadioButton = convertView.FindViewById<ImageView>(Resource.Id.TaskCategoryNameRadioButton);
			categoryNameLabel.Text = taskCategoriesDetails.categoryName;
			
			// This guard stops a recycled view from collecting a second handler. One delegate
			// serves both the label and the image, and the image it captures belongs to the same
			// view.
			if (!categoryNameLabel.HasOnClickListeners)
			{
				EventHandler click = delegate
				{
					categoryRadioSelected(((ViewTagHolder)convertView.Tag).listItemPosition, categoryRadioButton);
				};
				categoryNameLabel.Click += click;
				categoryRadioButton.Click += click;
			}

			ImageView removeCategoryButton = convertView.FindViewById<ImageView>(Resource.Id.removeCategoryImageView);
			if (!removeCategoryButton.HasOnClickListeners)
			{
				EventHandler clickremoveCategory = delegate
				{
					int itemPosition = ((ViewTagHolder)convertView.Tag).listItemPosition;
					// The category is fetched again by the tag's current position, because the
					// captured details come from the bind that attached this handler.
					taskCategoriesDetails = iTaskCategoriesManager.getTaskCategory(itemPosition);
					removeCategoryFromList(itemPosition, taskCategoriesDetails.categoryName);
				};
				removeCategoryButton.Click += clickremoveCategory;
			}

			//**Category Selection check**
			if (((ViewTagHolder)convertView.Tag).listItemPosition == selectedCategoryPosition)
			{
				// Drawing the selected row selects it again, so setSelectedTaskCategory runs each
				// time that row is bound.
				categoryRadioSelected(((ViewTagHolder)convertView.Tag).listItemPosition, categoryRadioButton);
			}
			else
			{
				categoryRadioButton.SetImageResource(Resource.Drawable.radioButton_selection_grey);
			}

			return convertView;
		}

		/// <summary>
		/// Turns the previous image grey and this one green, stores the position and tells the
		/// manager together with the note.
		/// </summary>
		private void categoryRadioSelected(int position, ImageView categoryRadioButton)
		{
			selectedCategoryPosition = position;

			if (currentselectedCategoryRadioButton != null)
			{
				currentselectedCategoryRadioButton.SetImageResource(Resource.Drawable.radioButton_selection_grey);
			}
			categoryRadioButton.SetImageResource(Resource.Drawable.radioButton_selection_green);
			currentselectedCategoryRadioButton = categoryRadioButton;

			iTaskCategoriesManager.setSelectedTaskCategory(position, ev);
		}

		void removeCategoryFromList(int position, string categoryName)
		{

			// For example, with row 3 selected, removing row 2 or row 3 resets the selection to 0,
			// while removing row 5 keeps it at 3.
			if (position <= selectedCategoryPosition)
			{
				selectedCategoryPosition = 0;
			}
			iTaskCategoriesManager.deleteTaskCategory(position, categoryName);
		}
	}
}
