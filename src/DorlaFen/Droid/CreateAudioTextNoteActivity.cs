/*
 * Builds one task and sends it. OnCreate resets the shared CreateAudioTextNoteParcel, wires the
 * views, loads the recent recipients and may open the input named by the startup extra. The
 * recipient adapter works through this class as ITaskRecipientsDetailsManager: the shown rows and
 * the selection are kept as separate lists, and the selection survives every search. CategoryUI
 * works through ITaskCategoriesManager over the shared Utils.taskCategoriesList, and the chosen
 * name goes into the parcel. A due date is picked with a date dialog and then a time fragment.
 * Camera or gallery files land in the note folder. sendTask fills the parcel and picks one API
 * call, while cancel and back delete the files made here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using FFNHRLayer;
using Plugin.Permissions;
using Permission = Plugin.Permissions.Abstractions.Permission;

namespace DorlaFen.Droid
{
    /// <summary>
    /// Creates a task (text, voice, picture or video) for the chosen recipients, with a category and a due date.
    /// The startupType extra (an ActivityEventIDs value) opens the matching input first; the note being built is
    /// kept in CreateAudioTextNoteParcel.
    /// </summary>
    [Activity(Label = "CreateAudioTextNoteActivity", Theme = "@style/taskConversation", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.StateHidden)]
    public class CreateAudioTextNoteActivity : baseActivitySaveNote, ITaskRecipientsDetailsManager, ITaskCategoriesManager, DatePickerDialog.IOnDateSetListener
    {
        /// <summary>
        /// Read once in OnCreate and again in sendTask, where a generic startup sends any
        /// attachment as a generic note.
        /// </summary>
        private int startupType;
        /// <summary>
        /// The rows the list shows; they are rebuilt on every change of the search text.
        /// </summary>
        private List<TaskRecipientDetails> taskRecipientDetailsList = new List<TaskRecipientDetails>();
        /// <summary>
        /// The chosen recipients. They are kept across searches and matched by email without regard
        /// to case.
        /// </summary>
        private List<TaskRecipientDetails> selectedRecipients = new List<TaskRecipientDetails>();
        private SelectTaskRecipientsAdapter selectTaskRecipientsAdapter;
        private CategoryUI categoryUI = new CategoryUI();
        /// <summary>
        /// Index into Utils.taskCategoriesList; it starts at 0 and goes back to 0 when a category
        /// at or before it is deleted.
        /// </summary>
        private int selectedTaskCategory;
        /// <summary>
        /// default(DateTime) means no due date was chosen; sendTask and startDateSelector both test
        /// for it.
        /// </summary>
        private DateTime taskDueDate;
        /// <summary>
        /// Set just before the camera is launched and read in OnActivityResult, because a capture
        /// result carries no path back.
        /// </summary>
        private string captureFilePath;
        private AudioNoteRecorder audioNoteRecorder;

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Handing the result to the permissions plugin lets the awaits in pictureMenuSelected
            // finish.
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.CreateAudioTextNoteLayout);
            createDeleteFeacture("New Task", "Send");

            // The signed-in user is loaded from the local database when this screen opens without
            // one.
            if (Utils.currentUser == null)
            {
                Utils.currentUser = FFNDB.getUser();
            }

            // A new note starts from an empty parcel: no files, no recipients, no category, no due date.
            CreateAudioTextNoteParcel.note = null;
            CreateAudioTextNoteParcel.reason = string.Empty;
            CreateAudioTextNoteParcel.audioFilePath = null;
            CreateAudioTextNoteParcel.imageFilePath = null;
            CreateAudioTextNoteParcel.toUserEmails = new List<string>();
            CreateAudioTextNoteParcel.extras = (int)TaskHandling.None;
            CreateAudioTextNoteParcel.taskCategory = string.Empty;

            selectTaskRecipientsAdapter = new SelectTaskRecipientsAdapter(this, this);
            FindViewById<ListView>(Resource.Id.recipientsListView).Adapter = selectTaskRecipientsAdapter;
            // Each keystroke rebuilds the rows; if the note was on screen, the list is brought
            // back so the matches can be seen.
            FindViewById<EditText>(Resource.Id.recipientSearchEditText).TextChanged += delegate
            {
                loadTaskRecipients();
                if (FindViewById<ListView>(Resource.Id.recipientsListView).Visibility != ViewStates.Visible)
                {
                    swapViews();
                }
            };
            FindViewById<TextView>(Resource.Id.selectedRecipientsTextView).Click += delegate { swapViews(); };
            FindViewById<TextView>(Resource.Id.createTaskCancel).Click += delegate { cancelTask(); };
            FindViewById<TextView>(Resource.Id.createTaskSend).Click += delegate { sendTask(); };
            FindViewById<ImageView>(Resource.Id.icCamera).Click += delegate { launchPictureMenu(); };
            FindViewById<ImageView>(Resource.Id.icMicrophone).Click += delegate
            {
                FindViewById<LinearLayout>(Resource.Id.taskAudioFooter).Visibility = ViewStates.Visible;
            };
            FindViewById<ImageView>(Resource.Id.deleteAttachment).Click += delegate { deleteAttachment(); };
            FindViewById<TextView>(Resource.Id.taskCategoryTextView).Click += delegate (object sender, EventArgs e)
            {
                categoryUI.ShowCatagoriesPopup((View)sender, this, this, selectedTaskCategory, null);
            };
            FindViewById<TextView>(Resource.Id.taskDueDateTextView).Click += delegate { startDateSelector(); };

            // Created after SetContentView, because the recorder looks up the footer views.
            audioNoteRecorder = new AudioNoteRecorder(this);

            // The search box is empty at this point, so the list starts with the recent
            // recipients.
            loadTaskRecipients();

            // With no extra the screen opens as a generic note and the switch does nothing. A
            // picture startup opens the gallery only when startupTypeSub is gallery; any other or
            // missing value opens the camera.
            startupType = Intent.GetIntExtra("startupType", (int)ActivityEventIDs.genericNote);
            switch ((ActivityEventIDs)startupType)
            {
                case ActivityEventIDs.audioNote:
                    FindViewById<LinearLayout>(Resource.Id.taskAudioFooter).Visibility = ViewStates.Visible;
                    break;
                case ActivityEventIDs.videoNote:
                    pictureMenuSelected(Resource.Id.cameraVideo);
                    break;
                case ActivityEventIDs.pictureNote:
                    pictureMenuSelected(Intent.GetIntExtra("startupTypeSub", (int)ActivityEventIDSub.camera) == (int)ActivityEventIDSub.gallery ? Resource.Id.galleryPhoto : Resource.Id.cameraPhoto);
                    break;
            }
        }

        /// <summary>
        /// With no search text the list holds the recent recipients ("Me" first); otherwise the team members,
        /// team peers and recent recipients that match. A typed address nobody matches is offered as it is:
        /// sending to an address without an account invites it.
        /// </summary>
        private void loadTaskRecipients()
        {
            string searchCriteria = getRecipientsSearchCriteria();
            taskRecipientDetailsList.Clear();
            if (string.IsNullOrEmpty(searchCriteria))
            {
                foreach (CurrentUser cu in API.getRecentRecipients())
                {
                    string displayName = string.IsNullOrEmpty(cu.name) ? cu.userName : cu.name;
                    taskRecipientDetailsList.Add(new TaskRecipientDetails { displayName = displayName, displayNameReverse = displayName, email = cu.userName });
                }
            }
            else
            {
                FFNDB.searchTaskRecipients(searchCriteria, taskRecipientDetailsList);
                if (RegexUtilities.IsValidEmail(searchCriteria) && getTaskRecipientPosition(searchCriteria) == -1)
                {
                    taskRecipientDetailsList.Insert(0, new TaskRecipientDetails { displayName = searchCriteria, displayNameReverse = searchCriteria, email = searchCriteria });
                }
            }
            selectTaskRecipientsAdapter.NotifyDataSetChanged();
        }

        private void showSelectedRecipients()
        {
            // With nothing selected the line reads just "To: ".
            List<string> names = selectedRecipients.ConvertAll(trd => trd.displayName);
            FindViewById<TextView>(Resource.Id.selectedRecipientsTextView).Text = "To: " + string.Join(", ", names);
        }

        public List<TaskRecipientDetails> getTaskRecipientDetailsList()
        {
            return taskRecipientDetailsList;
        }

        public int getTaskRecipientCount()
        {
            return taskRecipientDetailsList.Count;
        }

        /// <summary>
        /// Null past the end: the adapter asks for row 0 of an empty list.
        /// </summary>
        public TaskRecipientDetails getTaskRecipient(int position)
        {
            return position < taskRecipientDetailsList.Count ? taskRecipientDetailsList[position] : null;
        }

        public void addTaskRecipient(TaskRecipientDetails trd)
        {
            // A recipient whose email is already selected (ignoring case) is not added twice, but
            // the line is redrawn either way.
            if (trd != null && !isRecipientSelected(trd.email))
            {
                selectedRecipients.Add(trd);
            }
            showSelectedRecipients();
        }

        public void removeTaskRecipient(string emailAddress)
        {
            // Removes every selected entry with that email, ignoring case.
            selectedRecipients.RemoveAll(trd => trd.email.Equals(emailAddress, StringComparison.OrdinalIgnoreCase));
            showSelectedRecipients();
        }

        public void removeTaskRecipient(int position)
        {
            // The position indexes the selection, not the shown rows.
            selectedRecipients.RemoveAt(position);
            showSelectedRecipients();
        }

        /// <summary>
        /// The recipient was removed from the recent list; it leaves the shown list and the selection.
        /// </summary>
        public void deleteTaskRecipient(int position)
        {
            // The email is read before the row is removed, so the selection loses the same
            // recipient.
            removeTaskRecipient(taskRecipientDetailsList[position].email);
            taskRecipientDetailsList.RemoveAt(position);
        }

        /// <summary>
        /// Toggles between the recipient list and the note being written.
        /// </summary>
        public void swapViews()
        {
            bool showList = FindViewById<ListView>(Resource.Id.recipientsListView).Visibility != ViewStates.Visible;
            FindViewById<ListView>(Resource.Id.recipientsListView).Visibility = showList ? ViewStates.Visible : ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.composeLayout).Visibility = showList ? ViewStates.Gone : ViewStates.Visible;
        }

        public string getRecipientsSearchCriteria()
        {
            // Trimmed, so text made only of spaces counts as no search and the recent recipients
            // are shown.
            return (FindViewById<EditText>(Resource.Id.recipientSearchEditText)?.Text ?? string.Empty).Trim();
        }

        public bool isRecipientSelected(string email)
        {
            return selectedRecipients.Exists(trd => trd.email.Equals(email, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Checkboxes are drawn from the selection, so redrawing the rows clears the icon.
        /// </summary>
        public void clearSelectedIconFromList(string emailAddress)
        {
            selectTaskRecipientsAdapter.NotifyDataSetChanged();
        }

        public int getTaskRecipientPosition(string emailAddress)
        {
            return taskRecipientDetailsList.FindIndex(trd => trd.email.Equals(emailAddress, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Shows the teams the user owns with their members, and the teams the user joined with their peers.
        /// </summary>
        public async Task showTeams()
        {
            // The database is read on a worker task and the dialog is shown after the await. Names
            // and emails are HTML-encoded so that characters like < cannot break the bold markup.
            string teams = await Task.Run(() =>
            {
                StringBuilder sb = new StringBuilder();
                foreach (Team team in FFNDB.getTeams())
                {
                    sb.Append("<b>" + WebUtility.HtmlEncode(team.teamName) + "</b><br>");
                    foreach (TeamMember teamMember in FFNDB.getAllTeamMembersFromTeamFK(team.teamPK))
                        sb.Append(WebUtility.HtmlEncode(teamMember.memberName + " (" + teamMember.memberEmail + ")") + "<br>");
                }
                foreach (TeamMember joinedTeam in FFNDB.getJoinedTeams())
                {
                    sb.Append("<b>" + WebUtility.HtmlEncode(joinedTeam.teamName) + "</b><br>");
                    foreach (TeamMember teamPeer in FFNDB.getAllTeamPeersFromTeamFK(joinedTeam.teamFK))
                        sb.Append(WebUtility.HtmlEncode(teamPeer.memberName + " (" + teamPeer.memberEmail + ")") + "<br>");
                }
                return sb.Length == 0 ? "You are not in a team yet." : sb.ToString();
            });
            Utils.generalMessageDialog(this, Html.FromHtml(teams), "Teams");
        }

        int ITaskCategoriesManager.getTaskCategoryCount()
        {
            return Utils.taskCategoriesList.Count;
        }

        TaskCategoriesDetails ITaskCategoriesManager.getTaskCategory(int position)
        {
            return Utils.taskCategoriesList[position];
        }

        void ITaskCategoriesManager.deleteTaskCategory(int position, string categoryName)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(this, Resource.Style.DRADERIOAlert);
            builder.SetTitle(Resources.GetString(Resource.String.delete_category_dialog_title));
            builder.SetMessage(Html.FromHtml(string.Format(Resources.GetString(Resource.String.delete_category_dialog_messages), categoryName)));
            builder.SetPositiveButton(Resource.String.delete_category, (senderAlert, args) =>
            {
                // The category leaves the database first, then the shared list, so later positions
                // shift down by one.
                FFNDB.deleteTaskCategory(Utils.taskCategoriesList[position].categoryName);
                Utils.taskCategoriesList.RemoveAt(position);
                // Example: with category 3 selected, deleting category 1 moves it to index 2, so
                // the selection falls back to position 0.
                if (position <= selectedTaskCategory)
                {
                    ((ITaskCategoriesManager)this).setSelectedTaskCategory(0, null);
                }
                // The main screen reloads its category names and the popup redraws from the
                // shortened list.
                MyPagerAdapterDRADERIO.mainActivity.loadCategoryNames();
                categoryUI.categoryListUpdated();
            });
            builder.SetNegativeButton(Resource.String.dialog_cancel, (senderAlert, args) =>
            {
            });
            builder.Create().Show();
        }

        /// <summary>
        /// Same rule as the task lists: a name already in the list (any case) is not added again.
        /// </summary>
        void ITaskCategoriesManager.addTaskCategory(string taskCategoryName, string taskCategorydescription)
        {
            TaskCategoriesDetails tcd = new TaskCategoriesDetails { categoryName = taskCategoryName, categoryDescription = taskCategorydescription };
            foreach (TaskCategoriesDetails item in Utils.taskCategoriesList)
            {
                // Compared in lower case, so "Work" and "work" count as the same name.
                if (item.categoryName.ToLower().Equals(taskCategoryName.ToLower()))
                {
                    return;
                }
            }
            Utils.taskCategoriesList.Add(tcd);
            Utils.sortTaskCategories(Utils.taskCategoriesList);
            // After sorting, positions are renumbered 0, 1, 2 … in list order. The database insert
            // comes after the popup is refreshed.
            int i = 0;
            foreach (TaskCategoriesDetails item in Utils.taskCategoriesList)
            {
                item.position = i++;
            }
            categoryUI.categoryListUpdated();
            FFNDB.insertTaskCategory(tcd);
        }

        /// <summary>
        /// The note does not exist yet (ev is null): the choice is kept in the parcel, "no category" as empty.
        /// </summary>
        void ITaskCategoriesManager.setSelectedTaskCategory(int position, Note ev)
        {
            selectedTaskCategory = position;
            // A position past the end of the list gives an empty name.
            string categoryName = Utils.taskCategoriesList.Count > position ? Utils.taskCategoriesList[position].categoryName : string.Empty;
            // The "no category" label, matched ignoring case, is stored as empty, so the note is
            // sent without a category.
            CreateAudioTextNoteParcel.taskCategory = categoryName.ToLower().Equals(Resources.GetString(Resource.String.label_no_task_category).ToLower()) ? string.Empty : categoryName;
            ((ITaskCategoriesManager)this).categoryUpdated();
        }

        void ITaskCategoriesManager.categoryUpdated()
        {
            // An empty category is shown as the "no category" label.
            FindViewById<TextView>(Resource.Id.taskCategoryTextView).Text = string.IsNullOrEmpty(CreateAudioTextNoteParcel.taskCategory) ? Resources.GetString(Resource.String.label_no_task_category) : CreateAudioTextNoteParcel.taskCategory;
        }

        /// <summary>
        /// Date first, then the time, as the due-date screen picks them.
        /// </summary>
        private void startDateSelector()
        {
            // With no due date yet, the pickers start from now rounded by
            // TimePickerFragment.RoundUp to a 5-minute step; otherwise they reopen the chosen due
            // date.
            DateTime startDate = taskDueDate == default(DateTime) ? TimePickerFragment.RoundUp(DateTime.Now, TimeSpan.FromMinutes(5)) : taskDueDate;
            // Set before the dialog is built, so the dialog takes the calendar style.
            SetTheme(Resource.Style.CalendarDialog);
            // DatePicker months count from 0 while DateTime months count from 1; March (3) is
            // passed as 2.
            DatePickerDialog dpDialog = new DatePickerDialog(this, this, startDate.Year, startDate.Month - 1, startDate.Day);
            // MinDate is in milliseconds since the Unix epoch. Today's local midnight converted to
            // UTC blocks every earlier day.
            dpDialog.DatePicker.MinDate = (long)(DateTime.Now.Date.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalMilliseconds;
            dpDialog.Show();
            // Dialog buttons exist only once the dialog is shown, so the handlers are attached
            // after Show.
            dpDialog.GetButton((int)DialogButtonType.Positive).Click += delegate (object sender, EventArgs args)
            {
                dpDialog.Dismiss();
                // The picked day keeps the starting time of day, which the time fragment then
                // shows as its initial time.
                DateTime date = dpDialog.DatePicker.DateTime.Date + startDate.TimeOfDay;
                TimePickerFragment.NewInstance(this, (time) =>
                {
                    // Example: day 12 June with 14:35 picked gives a due date of 12 June 14:35.
                    taskDueDate = date.Date + time.TimeOfDay;
                    FindViewById<TextView>(Resource.Id.taskDueDateTextView).Text = "Due: " + Utils.getCustomFormattedDueDate(taskDueDate, true) + " @ " + taskDueDate.ToString(Utils.timeFormat, Utils.dateTimeCultureInfo);
                }, date).Show(FragmentManager, TimePickerFragment.TAG);
            };
            dpDialog.GetButton((int)DialogButtonType.Negative).Click += delegate (object sender, EventArgs args)
            {
                dpDialog.Dismiss();
            };
        }

        /// <summary>
        /// The date is read from the positive-button handler instead.
        /// </summary>
        public void OnDateSet(DatePicker view, int year, int month, int dayOfMonth) { }

        private void launchPictureMenu()
        {
            // The menu opens anchored at the camera icon.
            PopupMenu menu = new PopupMenu(this, FindViewById(Resource.Id.icCamera));
            menu.Inflate(Resource.Menu.PictureMenu);
            menu.MenuItemClick += (sender, e) =>
            {
                pictureMenuSelected(e.Item.ItemId);
            };
            menu.Show();
        }

        /// <summary>
        /// Each choice runs only once its permission is granted.
        /// </summary>
        private async void pictureMenuSelected(int itemId)
        {
            switch (itemId)
            {
                case Resource.Id.cameraPhoto:
                    // Camera captures need the camera permission and gallery picks need storage.
                    // Photos are saved as .jpg and videos as .mp4.
                    if (await Permissions.grantPermissions(Application.Context, Permission.Camera)) startCapture(MediaStore.ActionImageCapture, "photo_", ".jpg", notedetailRequest.CAMERA_PICTURE);
                    break;
                case Resource.Id.galleryPhoto:
                    if (await Permissions.grantPermissions(Application.Context, Permission.Storage)) startGallery("image/*", notedetailRequest.GALLERY_PICTURE);
                    break;
                case Resource.Id.cameraVideo:
                    if (await Permissions.grantPermissions(Application.Context, Permission.Camera)) startCapture(MediaStore.ActionVideoCapture, "video_", ".mp4", notedetailRequest.CAMERA_VIDEO);
                    break;
                case Resource.Id.galleryVideo:
                    if (await Permissions.grantPermissions(Application.Context, Permission.Storage)) startGallery("video/mp4", notedetailRequest.GALLERY_VIDEO);
                    break;
            }
        }

        /// <summary>
        /// The camera writes straight into the note folder through the FileProvider the manifest declares.
        /// </summary>
        private void startCapture(string action, string prefix, string extension, notedetailRequest request)
        {
            // The tick count makes each capture path new, so a later capture never overwrites an
            // earlier file.
            captureFilePath = API.getNotePath() + prefix + DateTime.Now.Ticks.ToString() + extension;
            Intent intent = new Intent(action);
            var uri = Android.Support.V4.Content.FileProvider.GetUriForFile(this, "com.taskmessenger.fileprovider", new Java.IO.File(captureFilePath));
            intent.PutExtra(MediaStore.ExtraOutput, uri);
            // Lets the camera app write to the provider URI handed to it.
            intent.SetFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);
            StartActivityForResult(intent, (int)request);
        }

        private void startGallery(string type, notedetailRequest request)
        {
            Intent intent = new Intent(Intent.ActionGetContent);
            intent.SetType(type);
            intent.AddCategory(Intent.CategoryOpenable);
            // The system chooser lets the user pick which app supplies the file.
            StartActivityForResult(Intent.CreateChooser(intent, "Select a file"), (int)request);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // A cancelled or failed pick leaves the current attachment unchanged.
            if (resultCode != Result.Ok)
            {
                return;
            }
            switch ((notedetailRequest)requestCode)
            {
                case notedetailRequest.CAMERA_PICTURE:
                case notedetailRequest.CAMERA_VIDEO:
                    setAttachment(captureFilePath);
                    break;
                case notedetailRequest.GALLERY_PICTURE:
                    // data.Data is the content URI of the picked file; it is copied before use.
                    setAttachment(copyGalleryFile(data.Data, "photo_", ".jpg"));
                    break;
                case notedetailRequest.GALLERY_VIDEO:
                    setAttachment(copyGalleryFile(data.Data, "video_", ".mp4"));
                    break;
            }
        }

        /// <summary>
        /// The picked file is copied into the note folder, so the note owns its own copy.
        /// </summary>
        private string copyGalleryFile(Android.Net.Uri uri, string prefix, string extension)
        {
            string filePath = API.getNotePath() + prefix + DateTime.Now.Ticks.ToString() + extension;
            using (var inputStream = ContentResolver.OpenInputStream(uri))
            using (var outputStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                // The whole stream is copied, and both streams are closed when the using blocks
                // end.
                inputStream.CopyTo(outputStream);
            }
            return filePath;
        }

        private void setAttachment(string filePath)
        {
            // The previous attachment file is deleted first, so the note holds at most one
            // attachment.
            deleteAttachmentFile();
            CreateAudioTextNoteParcel.imageFilePath = filePath;
            ImageView image = FindViewById<ImageView>(Resource.Id.deleteAttachment);
            try
            {
                // Only a lower-case ".mp4" extension gets a video thumbnail; any other file is
                // read as an image. If the thumbnail fails the preview stays blank, but the
                // attachment is kept.
                if (System.IO.Path.GetExtension(filePath).Equals(".mp4"))
                    image.SetImageBitmap(ThumbnailUtils.CreateVideoThumbnail(filePath, ThumbnailKind.MiniKind));
                else
                    image.SetImageBitmap(API.createThumbnailFromFile(filePath));
            }
            catch (Exception)
            {
            }
            // Shows the preview together with its delete control.
            FindViewById<RelativeLayout>(Resource.Id.editAttachmentLayout).Visibility = ViewStates.Visible;
        }

        private void deleteAttachment()
        {
            AlertDialog.Builder alert = new AlertDialog.Builder(this, Resource.Style.AlertDialogTheme);
            alert.SetTitle(Resources.GetString(Resource.String.delete_attachment));
            alert.SetMessage(Resources.GetString(Resource.String.delete_attachment_message));
            alert.SetPositiveButton(Resource.String.confirm_yes, delegate (object senderAlert, DialogClickEventArgs args)
            {
                // The file is removed only after the user confirms, and the preview is then
                // hidden.
                deleteAttachmentFile();
                FindViewById<RelativeLayout>(Resource.Id.editAttachmentLayout).Visibility = ViewStates.Gone;
            });
            alert.SetNegativeButton(Resource.String.confirm_no, delegate (object senderAlert, DialogClickEventArgs args)
            {
            });
            alert.Create().Show();
        }

        private void deleteAttachmentFile()
        {
            try
            {
                if (CreateAudioTextNoteParcel.imageFilePath != null) File.Delete(CreateAudioTextNoteParcel.imageFilePath);
            }
            catch (Exception)
            {
            }
            finally
            {
                // Cleared in finally, so the path is dropped even when the delete fails.
                CreateAudioTextNoteParcel.imageFilePath = null;
            }
        }

        /// <summary>
        /// A task needs a recipient and either text or a recording, picture or video. An attachment makes a
        /// picture or video task (the text is its caption), else a recording makes a voice task, else a text task.
        /// Without a due date the task gets the 50-year "no due date" lifetime the lists recognise.
        /// </summary>
        private void sendTask()
        {
            // Trimmed, so text made only of spaces counts as no text.
            string reason = FindViewById<EditText>(Resource.Id.taskCaptionEditText).Text.Trim();
            if (selectedRecipients.Count == 0)
            {
                Utils.generalMessageDialog(this, "Choose at least one recipient.", "TaskMessenger");
                return;
            }
            // The recorder is stopped first, so the file is complete before its path is taken.
            audioNoteRecorder.cleanUp();
            CreateAudioTextNoteParcel.audioFilePath = audioNoteRecorder.audioFilePath;
            if (string.IsNullOrEmpty(reason) && CreateAudioTextNoteParcel.audioFilePath == null && CreateAudioTextNoteParcel.imageFilePath == null)
            {
                Utils.generalMessageDialog(this, "Type the task, or add a recording, picture or video.", "TaskMessenger");
                return;
            }

            CreateAudioTextNoteParcel.reason = reason;
            CreateAudioTextNoteParcel.toUserEmails = selectedRecipients.ConvertAll(trd => trd.email);
            // Example: a due date two hours ahead gives 7,200,000 ms; with no due date the count
            // runs to 50 years from now.
            CreateAudioTextNoteParcel.numberOfMillisecondsTillExpiration = (long)((taskDueDate == default(DateTime) ? DateTime.Now.AddYears(50) : taskDueDate) - DateTime.Now).TotalMilliseconds;

            string imageFilePath = CreateAudioTextNoteParcel.imageFilePath;
            // Without an attachment the text and any recording go together in one call.
            if (imageFilePath == null)
            {
                API.createTextAudioNote(CreateAudioTextNoteParcel.numberOfMillisecondsTillExpiration, CreateAudioTextNoteParcel.toUserEmails, CreateAudioTextNoteParcel.reason,
                    CreateAudioTextNoteParcel.audioFilePath, CreateAudioTextNoteParcel.extras, CreateAudioTextNoteParcel.taskCategory);
            }
            else if (startupType == (int)ActivityEventIDs.genericNote)
            {
                API.createGenericNote(CreateAudioTextNoteParcel.numberOfMillisecondsTillExpiration, CreateAudioTextNoteParcel.toUserEmails, CreateAudioTextNoteParcel.reason,
                    imageFilePath, CreateAudioTextNoteParcel.extras, CreateAudioTextNoteParcel.taskCategory);
            }
            else if (System.IO.Path.GetExtension(imageFilePath).Equals(".mp4"))
            {
                API.createVideoNote(CreateAudioTextNoteParcel.numberOfMillisecondsTillExpiration, CreateAudioTextNoteParcel.toUserEmails, CreateAudioTextNoteParcel.reason,
                    imageFilePath, CreateAudioTextNoteParcel.extras, CreateAudioTextNoteParcel.taskCategory);
            }
            else
            {
                API.createPictureNote(CreateAudioTextNoteParcel.numberOfMillisecondsTillExpiration, CreateAudioTextNoteParcel.toUserEmails, CreateAudioTextNoteParcel.reason,
                    imageFilePath, CreateAudioTextNoteParcel.extras, CreateAudioTextNoteParcel.taskCategory);
            }

            // The task is stored and queued; the Assign list (and To-Do, when sent to oneself) shows it now.
            DataManager.LoadMyManagingData();
            DataManager.LoadMyPendingData();
            // Result.Ok tells the opening screen that a task was sent.
            SetResult(Result.Ok);
            Finish();
            OverridePendingTransition(Android.Resource.Animation.FadeIn, Android.Resource.Animation.FadeOut);
        }

        /// <summary>
        /// Nothing was sent: the recording and attachment made here are deleted.
        /// </summary>
        private void cancelTask()
        {
            // Recording and playback are stopped before the file is deleted, and the attachment
            // file goes too, so nothing made here is left behind.
            audioNoteRecorder.cleanUp();
            audioNoteRecorder.deleteAudioFile();
            deleteAttachmentFile();
            SetResult(Result.Canceled);
            Finish();
            OverridePendingTransition(Android.Resource.Animation.FadeIn, Android.Resource.Animation.FadeOut);
        }

        public override void OnBackPressed()
        {
            // Back counts as cancel, so its files are deleted in the same way.
            cancelTask();
        }
    }
}
