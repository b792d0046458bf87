using System;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using FFNHRLayer;

namespace DorlaFen.Droid
{
	/// <summary>
	/// swapViewsOnSelection is passed through to addRecipient when the checkbox becomes checked.
	/// </summary>
	delegate void CheckBoxHandler(Android.Views.View view, Android.Widget.CheckBox checkBox, bool swapViewsOnSelection);

	/// <summary>
	/// Rows come from the manager; the row shown at position 0 also hosts the create-team section.
	/// </summary>
	class SelectTaskRecipientsAdapter : BaseAdapter<TaskRecipientDetails>
	{

		Activity context;
        ITaskRecipientsDetailsManager iTaskRecipientsDetailsManager;

        public SelectTaskRecipientsAdapter(Activity context, ITaskRecipientsDetailsManager iTaskRecipientsDetailsManager) 
		{
			this.context = context;
            this.iTaskRecipientsDetailsManager = iTaskRecipientsDetailsManager;
			 Anlaytics.screenTracker("Select Task Recipients Screen");
		}

        public override TaskRecipientDetails this[int position]
        {
            // indexer on the TaskRecipientsDetailsAdapter
            get { return iTaskRecipientsDetailsManager.getTaskRecipient(position); }
        }

		public override int Count
		{
			// note: the list always has at least one element, to accommodate
			// the create-team row when no recipients match the search criteria
			get
			{
				int taskRecipientCount = 0;
                if ((taskRecipientCount = iTaskRecipientsDetailsManager.getTaskRecipientCount()) == 0)
				{
					// With zero recipients one row is still reported; getTaskRecipient(0) is then
					// expected to return null, which hides the recipient part of that row.
					taskRecipientCount += 1;
				}
				return taskRecipientCount;
			}
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		public override Android.Views.View GetView(int position, Android.Views.View convertView, ViewGroup parent)
		{
			Android.Views.View view = convertView;
			if (view == null)
			{ // no view to re-use, create new
				view = context.LayoutInflater.Inflate(Resource.Layout.subTaskRecipientsSection, null);
			}

			// attach the view holder (if it hasn't been attached yet)
			if (view.Tag == null)
			{
				// Recycled views keep their holder; only the position is refreshed so handlers
				// attached once read the current row.
				view.Tag = new ViewTagHolder(position);
			} else {
				((ViewTagHolder)view.Tag).listItemPosition = position;
			}

			// Find references to each subview in the list item's view
			TaskRecipientDetails taskRecipientDetails = iTaskRecipientsDetailsManager.getTaskRecipient(position);
			if (taskRecipientDetails != null)
			{
				CheckBox cb = view.FindViewById<CheckBox>(Resource.Id.recipientCheckbox);
                // Checked state is reset every bind because a recycled view keeps the checkbox
                // state of its previous row.
                if (iTaskRecipientsDetailsManager.isRecipientSelected(taskRecipientDetails.email)) {
					cb.Checked = true;
				} else {
					
					cb.Checked = false;
				}
			}

			// if first element add "create team" row to top of list

			String TeamCreationRowSearchString = iTaskRecipientsDetailsManager.getRecipientsSearchCriteria();
			if (position == 0)
			{// pattern for any other list (includs "no results" case)
				// The create-team section shows only on row 0; other rows hide it, because views
				// are recycled across positions.
				view.FindViewById<LinearLayout>(Resource.Id.normaltaskrecipientLayout).Visibility = ViewStates.Visible;

				if (!String.IsNullOrEmpty(TeamCreationRowSearchString))
				{
					// With a search term, the text differs by whether any recipient matched.
					if (taskRecipientDetails != null)
					{
						view.FindViewById<TextView>(Resource.Id.createTeamTextView).SetText(Html.FromHtml(Application.Context.Resources.GetString(Resource.String.createTeam1)), TextView.BufferType.Spannable);
					}
					else
					{
						view.FindViewById<TextView>(Resource.Id.createTeamTextView).SetText(Html.FromHtml(Application.Context.Resources.GetString(Resource.String.createTeam2)), TextView.BufferType.Spannable);
					}
				}
				else
				{
					view.FindViewById<TextView>(Resource.Id.createTeamTextView).SetText(Html.FromHtml(Application.Context.Resources.GetString(Resource.String.createTeam3)), TextView.BufferType.Spannable);
				}
				view.FindViewById<TextView>(Resource.Id.addUserText).Text = Application.Context.Resources.GetString(Resource.String.addSubTask);
				TextView addUserTextView = view.FindViewById<TextView>(Resource.Id.addUserText);
				// Listeners are added only once per view; the handler reads nothing
				// position-specific, so recycling keeps it valid.
				if (!addUserTextView.HasOnClickListeners)
				{
					EventHandler createTeamEventHandler = async delegate (object sender, EventArgs e)
					{
						await iTaskRecipientsDetailsManager.showTeams();
					};

					addUserTextView.Click += createTeamEventHandler;
				}
			}
			else
			{
				if (String.IsNullOrEmpty(TeamCreationRowSearchString))
				{
					// The row button area is shown only when no search is active.
					view.FindViewById<LinearLayout>(Resource.Id.taskrecipientButtonLayout).Visibility = ViewStates.Visible;
				}
				else
				{
					view.FindViewById<LinearLayout>(Resource.Id.taskrecipientButtonLayout).Visibility = ViewStates.Gone;
				}
				view.FindViewById<LinearLayout>(Resource.Id.normaltaskrecipientLayout).Visibility = ViewStates.Gone;
			}
            if (taskRecipientDetails != null)
			{
				// Shown on every bind: the view may come from a row 0 that had no results.
				view.FindViewById<LinearLayout>(Resource.Id.recipientLayout).Visibility = ViewStates.Visible;

				TextView rnTextView = view.FindViewById<TextView>(Resource.Id.recipientName);
				// Case-insensitive prefix match; the matched prefix is wrapped in red. An empty
				// search string matches every name, giving an empty red span.
				if (taskRecipientDetails.displayName.StartsWith(TeamCreationRowSearchString, true, System.Globalization.CultureInfo.CreateSpecificCulture("en-US")))
				{
					rnTextView.SetText(Html.FromHtml("<font color=#ee0000>" + taskRecipientDetails.displayName.Substring(0, TeamCreationRowSearchString.Length) + "</font>" + taskRecipientDetails.displayName.Substring(TeamCreationRowSearchString.Length)), TextView.BufferType.Spannable);
					// re-assign initials variable to match the updated display name (needed for case where your user does a search and gets a result, then adds that user as recipient and finally goes back to the recipient selection)
					taskRecipientDetails.initials = getDisplayNameInitials(taskRecipientDetails.displayName, taskRecipientDetails.displayNameReverse);
				}
				else if (taskRecipientDetails.displayNameReverse.StartsWith(TeamCreationRowSearchString, true, System.Globalization.CultureInfo.CreateSpecificCulture("en-US")))
				{
					// Highlights a match on the reversed name by colouring the part after the last
					// space, at most to the end of the name; it assumes the display name contains a space.
					int spceIndex = taskRecipientDetails.displayName.LastIndexOf(' ');
					int matchLength = Math.Min(TeamCreationRowSearchString.Length, taskRecipientDetails.displayName.Length - spceIndex - 1);
					rnTextView.SetText(Html.FromHtml(taskRecipientDetails.displayName.Substring(0, spceIndex) + "<font color=#ee0000> " + taskRecipientDetails.displayName.Substring(spceIndex + 1, matchLength) + "</font>" + taskRecipientDetails.displayName.Substring(spceIndex + 1 + matchLength)), TextView.BufferType.Spannable);
					// re-assign initials variable to match the updated display name (needed for case where your user does a search and gets a result, then adds that user as recipient and finally goes back to the recipient selection)
					taskRecipientDetails.initials = getDisplayNameInitials(taskRecipientDetails.displayName, taskRecipientDetails.displayNameReverse);
				}
				else
				{
					rnTextView.Text = taskRecipientDetails.displayName;
					taskRecipientDetails.initials = getDisplayNameInitials(taskRecipientDetails.displayName, taskRecipientDetails.displayNameReverse);
				}

				TextView reTextView = view.FindViewById<TextView>(Resource.Id.recipientEmail);
				if (taskRecipientDetails.email.StartsWith(TeamCreationRowSearchString, true, System.Globalization.CultureInfo.CreateSpecificCulture("en-US")))
				{
					reTextView.SetText(Html.FromHtml("<font color=#ee0000>" + taskRecipientDetails.email.Substring(0, TeamCreationRowSearchString.Length) + "</font>" + taskRecipientDetails.email.Substring(TeamCreationRowSearchString.Length)), TextView.BufferType.Spannable);
					// fall back to initials from the email address when the display name yields none
					if (taskRecipientDetails.initials.Length == 0)
					{
						taskRecipientDetails.initials = getDisplayNameInitialsFromEmail(taskRecipientDetails.email);
					}
				}
				else
				{
					reTextView.Text = taskRecipientDetails.email;
				}

				// The checkbox's click handler is added once per view; it reads the row from the
				// tag at click time, so it follows the rebinding.
				CheckBox checkbox = view.FindViewById<CheckBox>(Resource.Id.recipientCheckbox);

				if (!checkbox.HasOnClickListeners)
				{
					checkbox.Click += delegate
					{
						checkBoxSelected(view, checkbox, false);
					};
				}


				checkbox.LongClick += delegate
				{
				};


				// Name, email and icon taps are forwarded to the checkbox so the whole row toggles
				// selection.
				EventHandler recipientRowEvent = delegate
				{
					checkbox.PerformClick();
				};


				if (!rnTextView.HasOnClickListeners)
				{
					rnTextView.Click += recipientRowEvent;
				}

				if (!reTextView.HasOnClickListeners)
				{
					reTextView.Click += recipientRowEvent;
				}


				// contact image
				if (taskRecipientDetails.contactTnailPhoto == null)
				{
					// Colour is derived from position, so a recipient's icon colour can change as
					// the list shifts, e.g. after a search.
					taskRecipientDetails.colorPosition = position % Utils.TaskRecipientIconColors.Length;
					view.FindViewById<ImageView>(Resource.Id.Image).Visibility = ViewStates.Gone;
					TextView initialsTextView = view.FindViewById<TextView>(Resource.Id.initials);
					initialsTextView.Text = taskRecipientDetails.initials;
					initialsTextView.SetBackgroundColor(Color.ParseColor(Utils.TaskRecipientIconColors[taskRecipientDetails.colorPosition]));
					RelativeLayout initialsIconLayout = view.FindViewById<RelativeLayout>(Resource.Id.initialsIconLayout);
					initialsIconLayout.Visibility = ViewStates.Visible;
					if (!initialsIconLayout.HasOnClickListeners)
						initialsIconLayout.Click += recipientRowEvent;

					ShapeDrawable initialscircleIconBG = new ShapeDrawable(new OvalShape());
					initialscircleIconBG.Paint.SetStyle(Paint.Style.Fill);
					initialscircleIconBG.Paint.AntiAlias = true;
					initialscircleIconBG.Paint.Color = Color.ParseColor(Utils.TaskRecipientIconColors[taskRecipientDetails.colorPosition]);
					// 40 dp circle behind the initials.
					initialscircleIconBG.SetIntrinsicHeight(Utils.pxFromDP(40));
					initialscircleIconBG.SetIntrinsicWidth(Utils.pxFromDP(40));
					initialsIconLayout.Background = initialscircleIconBG;
				}
				else
				{
					view.FindViewById<RelativeLayout>(Resource.Id.initialsIconLayout).Visibility = ViewStates.Gone;
					ImageView contactTnailPhotoImageView = view.FindViewById<ImageView>(Resource.Id.Image);
					contactTnailPhotoImageView.SetImageBitmap(taskRecipientDetails.contactTnailPhoto);
					contactTnailPhotoImageView.Visibility = ViewStates.Visible;
					if (!contactTnailPhotoImageView.HasOnClickListeners)
						contactTnailPhotoImageView.Click += recipientRowEvent;
				}

				// delete contact icon
				ImageView deleteIconIV = view.FindViewById<ImageView>(Resource.Id.deleteIcon);
				if (!deleteIconIV.HasOnClickListeners)
				{
					EventHandler deleteEventHandler = delegate
					{
						// Reads the position from the tag at click time, since this handler stays
						// on the view after it is recycled for another row.
						int currentPosition = ((ViewTagHolder)view.Tag).listItemPosition;
						TaskRecipientDetails currentRecipient = iTaskRecipientsDetailsManager.getTaskRecipient(currentPosition);
						if (currentRecipient != null)
						{
							// The name's current text is passed for the prompt; when empty the
							// email is shown instead.
							removeUserFromList(currentRecipient.email, currentPosition, rnTextView.Text);
						}
					};

					deleteIconIV.Click += deleteEventHandler;
				}
			}
			else
			{ // search results list has no elements to display 
				view.FindViewById<LinearLayout>(Resource.Id.recipientLayout).Visibility = ViewStates.Gone;
			}


			return view;
		}

		private void removeUserFromList(String email, int position, String userToBedeleted)
		{
			if (String.IsNullOrEmpty(userToBedeleted))
			{
				userToBedeleted = email;
			}

			Android.App.AlertDialog.Builder alertDialogBuilder = new Android.App.AlertDialog.Builder(context, Resource.Style.AlertStyle);
			alertDialogBuilder.SetTitle(Application.Context.Resources.GetString(Resource.String.title_delete_subtask_recipient));
			alertDialogBuilder.SetMessage(Html.FromHtml(String.Format(Application.Context.Resources.GetString(Resource.String.confirmation_delete_subtask_recipient), userToBedeleted)));
			alertDialogBuilder.SetPositiveButton(Resource.String.delete, (senderAlert, args) =>
			{
				// Removes from the stored list first, then from the in-memory list, then redraws.
				FFNDB.deleteUserFromRecipientList(email);
				iTaskRecipientsDetailsManager.deleteTaskRecipient(position);
				NotifyDataSetChanged();
			});
			alertDialogBuilder.SetNegativeButton(Resource.String.cancel, (senderAlert, args) =>
			{
				// do nothing
			});
			Dialog alertDialog = alertDialogBuilder.Create();
			alertDialog.Show();
			// Widens the dialog to screen width less 5 dp, keeping its height; the window exists
			// only after Show.
			alertDialog.Window.SetLayout(Application.Context.Resources.DisplayMetrics.WidthPixels - Utils.pxFromDP(5), alertDialog.Window.Attributes.Height);
		}

		private String getDisplayNameInitialsFromEmail(String email)
		{
			String initials = String.Empty;
			int index = 0;

			if ((index = email.IndexOf('@')) != -1)
			{
				if (email.Length >= (index + 1))
				{
					initials = email.Substring(0, 1).ToUpper() + email.Substring(index + 1, 1).ToUpper();
				}
			}
			else
			{
				if (email.Length >= 2)
				{
					initials = email.Substring(0, 2).ToUpper();
				}
				else
				{
					// An empty string throws here as well.
					initials = email.Substring(0, 1).ToUpper();
				}
			}

			return initials;
		}

		/// <summary>
		/// Equal forward and reversed names mean a single-token name; initials are then found
		/// inside it.
		/// </summary>
		public String getDisplayNameInitials(String displayName, String displayNameReverse)
		{
			String initials = String.Empty;

			try
			{
				if (displayName.Equals(displayNameReverse))
				{
					/*
                         reasons for this type of splitting
                             -- a last name that contains a capital letter (e.g. a hyphenated last name)
                             -- a middle initial that ends with a period
                     */

					if (displayName.Length >= 3)
					{
						int periodIndex = -1;
						if ((periodIndex = displayName.IndexOf('.')) != -1)
						{
							int index = displayName.IndexOf('@');
							// A period after the '@' belongs to the domain, so the first two
							// characters are used instead.
							if ((index == -1) || ((periodIndex) < index))
							{
								// the period does not appear inside @abc.com (if it does then we default to 2 initials generated other wise) 
								if (displayName.Length == (periodIndex + 1))
								{ // the period is the last character of the display name -- use SPACE  
									int spaceIndex = -1;
									if ((spaceIndex = displayName.IndexOf(' ')) != -1)
									{
										// "John D." gives "JD" from the character after the first
										// space.
										initials = displayName.Substring(0, 1).ToUpper() + displayName.Substring((spaceIndex + 1), 1).ToUpper();
									}
									else
									{
										initials = displayName.Substring(0, 2).ToUpper();
									}
								}
								else
								{ // the period is followed by more characters -- use the character after the period
									// "J.Smith" gives "JS".
									initials = displayName.Substring(0, 1).ToUpper() + displayName.Substring((periodIndex + 1), 1).ToUpper();
								}
							}
							else
							{
								initials = displayName.Substring(0, 2).ToUpper();
							}
						}
						else
						{
							initials = displayName.Substring(0, 2).ToUpper();
						}
					}
					else
					{ // a display name shorter than three characters becomes the initials

						initials = displayName.Substring(0, displayName.Length).ToUpper();
					}
				}
				else
				{
					// first character of the display name and of the reversed display name
					initials = displayName.Substring(0, 1).ToUpper() + displayNameReverse.Substring(0, 1).ToUpper();
				}
			}
			catch (Exception)
			{
				// Reached on, e.g., an empty reversed name; an empty display name throws again
				// here.
				initials = displayName.Substring(0, 1).ToUpper();
			}


			return initials;
		}


		private void checkBoxSelected(Android.Views.View view, CheckBox checkbox, bool swapViewsOnSelection)
		{
			if (checkbox.Checked)
			{
				addRecipient(view, swapViewsOnSelection);
			}
			else
			{
				removeRecipient(view, false);
			}
		}


		public void addRecipient(Android.Views.View view, bool swapViews)
		{
            // Position comes from the tag so the handler acts on the row the view currently shows.
            int position = ((ViewTagHolder)view.Tag).listItemPosition;
			TaskRecipientDetails trd = iTaskRecipientsDetailsManager.getTaskRecipient(position);

            iTaskRecipientsDetailsManager.addTaskRecipient(trd);
            if (swapViews)
            {
                iTaskRecipientsDetailsManager.swapViews();
            }
		}

		public void removeRecipient(Android.Views.View view, bool swapViews)
		{
            int position = ((ViewTagHolder)view.Tag).listItemPosition;
			TaskRecipientDetails trd = iTaskRecipientsDetailsManager.getTaskRecipient(position);
            // The selected icon is cleared before the recipient is removed from the selection.
            iTaskRecipientsDetailsManager.clearSelectedIconFromList(trd.email);
            iTaskRecipientsDetailsManager.removeTaskRecipient(trd.email);
            if (swapViews)
            {  
            iTaskRecipientsDetailsManager.swapViews();
            }
		}
	}
}
