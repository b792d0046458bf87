/*
 * Tests MainActivity's lists by sending text commands such as tap, type, menu and dialog to the
 * in-process phone and reading the screen it returns. In that screen, list rows begin with "row
 * N:", and views appear by id, type and quoted text, marked [gone] or [invisible] when hidden.
 * RowHeader, RowOf, Row and TapInRow turn a caption into its row and the views in it, and Counts
 * reads the tab labels. Tests that change the sort order or category filter set it back to due
 * date ascending or all categories, so later tests see the same lists.
 */
using System.Text.RegularExpressions;
using DorlaFen.Droid;
using FFNHRLayer;
using Xunit;
using static DorlaFen.Tests.AppFixture;

namespace DorlaFen.Tests
{
    // MainActivity's four tabs and what the lists start, driven on the in-process phone as the Device does.
    [Collection("app")]
    public class MainScreenTests
    {
        /// <summary>
        /// The order of the tab labels is the order of the Counts array: To-Do, Doing, Done,
        /// Assign.
        /// </summary>
        static readonly string[] Tabs = { "To-Do", "Doing", "Done", "Assign" };

        // A task the signed-in user sends (to themself unless told) through the Assign tab's create screen: it fills To-Do and Assign.
        static void CreateTask(string caption, string category = null, string to = Email, bool photo = false)
        {
            Phone("tap Assign");
            Phone("tap buttonCreateManagingFootnote");
            if (photo)
            {
                // The camera icon and its photo menu item attach a picture to the task.
                Phone("tap icCamera");
                Phone("menu cameraPhoto");
            }
            if (category != null)
            {
                // Opens the category picker and adds the category by name. It then taps the new
                // name's row, found on the screen the OK dialog returns, and closes the popup.
                Phone("tap taskCategoryTextView");
                Phone("tap TaskCategoryPopupExpand");
                Phone("type TaskCategoryName " + category);
                Phone("tap TaskCategoryName " + RowOf(Phone("dialog OK"), "TaskCategoryName TextView \"" + category + '"'));
                Phone("tap TaskCategoryPopupCancel");
            }
            // Picks the recipient from the search, confirms the selection, types the caption and
            // sends.
            foreach (var line in new[] { "type recipientSearchEditText " + to, "tap recipientCheckbox", "tap selectedRecipientsTextView",
                "type taskCaptionEditText " + caption, "tap createTaskSend", "wait" })
                Phone(line);
            Assert.StartsWith("[MainActivity]", Phone());
            // The copy sent to oneself comes back over the hub, after the send has returned.
            if (to == Email) Until(() => Phone("tap To-Do").Contains('"' + caption + '"'), 10000);
        }

        /// <summary>
        /// Reads each tab label: "To-Do: 3" gives 3, and a bare "To-Do" gives 0. A missing label
        /// fails the test.
        /// </summary>
        static int[] Counts(string screen) => Tabs.Select(t =>
        {
            var m = Regex.Match(screen, "TextView \"" + t + "(?:: (\\d+))?\"");
            Assert.True(m.Success, "no tab " + t);
            return m.Groups[1].Success ? int.Parse(m.Groups[1].Value) : 0;
        }).ToArray();

        // Where the list row that shows text starts on the screen, and its number.
        static Match RowHeader(string screen, string text)
        {
            var at = screen.IndexOf(text);
            Assert.True(at >= 0, "not on the screen: " + text + "\n" + screen);
            // Only the text before the first match is searched, and the last row header there is
            // the row holding it. With "row 0: … row 1: … "Cap"", the result is row 1.
            var rows = Regex.Matches(screen.Substring(0, at), @"row (\d+):");
            Assert.True(rows.Count > 0, "not in a row: " + text + "\n" + screen);
            return rows.Last();
        }

        static int RowOf(string screen, string text) => int.Parse(RowHeader(screen, text).Groups[1].Value);

        // Taps the view with id in the row that shows caption (n counts the shown views with that id above it).
        static string TapInRow(string caption, string id)
        {
            var screen = Phone();
            // With two earlier rows that show the view and one where it is gone, n is 2, so the
            // third shown view is tapped.
            var n = screen.Substring(0, RowHeader(screen, '"' + caption + '"').Index).Split('\n')
                .Count(l => l.TrimStart().StartsWith(id + " ") && !l.Contains("[gone]") && !l.Contains("[invisible]"));
            return Phone("tap " + id + " " + n);
        }

        // The photo's thumbnail in the row that shows caption opens the task: the picture and its caption, no video player.
        static void OpensFromItsThumbnail(string caption, string thumbnail)
        {
            var screen = TapInRow(caption, thumbnail);
            Assert.StartsWith("[ViewImageTaskActivity]", screen);
            Assert.Contains("captionTextView TextView \"" + caption + '"', screen);
            // The image view shows a .jpg file for the photo.
            Assert.Matches(@"noteImageView ImageView "".+\.jpg""", screen);
            Assert.Contains("videoButtonHolderLayout LinearLayout [gone]", screen);
            Phone("tap viewTaskTextView");
        }

        static string Row(string screen, string caption)
        {
            var start = RowHeader(screen, '"' + caption + '"').Index;
            // Searching from four characters on skips this row's own "row " header. The last row
            // runs to the end of the screen.
            var next = screen.IndexOf("row ", start + 4);
            return screen.Substring(start, (next < 0 ? screen.Length : next) - start);
        }

        [Fact]
        public void APhotoTaskMovesFromToDoToDoingToDoneWithTheTabCountsAndShowsItsPictureOnEachTab()
        {
            SignedIn();
            var caption = "Tabs " + Guid.NewGuid().ToString("N")[..8];
            var before = Counts(Phone("tap To-Do"));
            CreateTask(caption, photo: true);
            var screen = Phone("tap To-Do");
            // A task sent to oneself counts once in To-Do and once in Assign.
            Assert.Equal(new[] { before[0] + 1, before[1], before[2], before[3] + 1 }, Counts(screen));
            Assert.Contains('"' + caption + '"', screen);
            OpensFromItsThumbnail(caption, "pendingfootnoteFileTypeBtnID");

            // Accept: the status is stored in the background while the row collapses, then the lists reload.
            TapInRow(caption, "pendingGetReminder");
            screen = Phone("tap Doing");
            // Accepting moves the task from To-Do to Doing; Assign still lists it.
            Assert.Equal(new[] { before[0], before[1] + 1, before[2], before[3] + 1 }, Counts(screen));
            Assert.Contains('"' + caption + '"', screen);
            OpensFromItsThumbnail(caption, "imgStatus");

            // Done through the Doing row's status menu.
            Assert.Contains("completedTaskID", TapInRow(caption, "taskStatus"));
            Phone("menu completedTaskID");
            screen = Phone("tap Done");
            Assert.Equal(new[] { before[0], before[1], before[2] + 1, before[3] + 1 }, Counts(screen));
            Assert.Contains('"' + caption + '"', screen);
            screen = Phone("tap Assign");
            Assert.Contains('"' + caption + '"', screen);
            // The Assign row shows the photo's thumbnail, a file named tNail-….jpg.
            Assert.Matches(@"imgStatus ImageView ""tNail-.+\.jpg""", Row(screen, caption));
        }

        [Fact]
        public void ADueDateSetThroughSetDueDateActivityShowsOnItsRow()
        {
            SignedIn();
            var caption = "Due " + Guid.NewGuid().ToString("N")[..8];
            CreateTask(caption);
            Assert.Contains("\"Due date not set\"", Row(Phone("tap To-Do"), caption));

            Assert.StartsWith("[SetDueDateActivity]", TapInRow(caption, "pendingIconClock"));
            Phone("tap selectDayCalendar");
            Phone("type DatePicker " + DateTime.Now.AddDays(-3).ToString("yyyy-MM-dd"));
            Assert.Contains("selectDayCalendar TextView \"Tomorrow\"", Phone("dialog OK")); // a past day is not taken
            Phone("tap selectDayCalendar");
            Phone("type DatePicker " + DateTime.Now.AddDays(3).ToString("yyyy-MM-dd"));
            Phone("dialog OK");
            Phone("tap rolldownText");
            var screen = Phone("wait");
            Assert.StartsWith("[MainActivity]", screen);
            // The day picked three days on leaves 2 or 3 whole days, depending on the time of day
            // set against now. The time left is shown as days, hours and minutes.
            Assert.Matches("pendingpendingtimeID TextView \" *[23]d \\d+h \\d+m", Row(screen, caption));
        }

        [Fact]
        public void TheSortMenuOrdersTheListsAndIsKept()
        {
            SignedIn();
            var id = Guid.NewGuid().ToString("N")[..8];
            CreateTask("First " + id);
            Thread.Sleep(1000); // post dates are stored to the second
            CreateTask("Second " + id);
            try
            {
                Phone("menu sortPostDate");
                // Post date ascending puts the older First above Second.
                var screen = Phone("menu sortAscending");
                Assert.True(screen.IndexOf("\"First " + id) < screen.IndexOf("\"Second " + id), screen);
                screen = Phone("menu sortDescending");
                Assert.True(screen.IndexOf("\"Second " + id) < screen.IndexOf("\"First " + id), screen);
                // The chosen field and order are stored in KeyValuePreferences as the enums' int
                // values.
                Assert.Equal((int)DataManager.SortBy.PostDate, KeyValuePreferences.SortBy);
                Assert.Equal((int)DataManager.SortOrder.Descending, KeyValuePreferences.SortOrder);

                // Due date, ascending: the soonest first (First has none).
                TapInRow("Second " + id, "pendingIconClock");
                foreach (var line in new[] { "tap selectDayCalendar", "type DatePicker " + DateTime.Now.AddDays(3).ToString("yyyy-MM-dd"), "dialog OK", "tap rolldownText", "wait", "menu sortDueDate" })
                    Phone(line);
                screen = Phone("menu sortAscending");
                Assert.True(screen.IndexOf("\"Second " + id) < screen.IndexOf("\"First " + id), screen);
            }
            finally
            {
                // Due date ascending is put back whatever the outcome, as the other sort tests do.
                Phone("menu sortDueDate");
                Phone("menu sortAscending");
            }
        }

        [Fact]
        public void AHiddenCategorysTasksLeaveTheLists()
        {
            SignedIn();
            var category = "Cat" + Guid.NewGuid().ToString("N")[..8];
            var caption = "Filtered " + category;
            // One task has the new category and one has none, so that both filters can be checked.
            CreateTask(caption, category);
            CreateTask("Plain " + category);
            Assert.Contains('"' + caption + '"', Phone("tap Assign"));

            // The Categories menu marks each shown category with [x] and a count in parentheses.
            Assert.Contains("[x] " + category + " (", Phone("menu Categories"));
            // Choosing the category hides it: its task leaves the current list and To-Do, and the
            // menu then shows it unchecked.
            var screen = Phone("menu " + category);
            Assert.DoesNotContain('"' + caption + '"', screen);
            Assert.DoesNotContain('"' + caption + '"', Phone("tap To-Do"));
            Assert.Contains("[ ] " + category, Phone("menu Categories"));

            Phone("menu All categories");
            Assert.Contains('"' + caption + '"', Phone("tap To-Do"));

            // Hiding "No Category" hides the tasks without one.
            Phone("menu Categories");
            screen = Phone("menu No Category");
            Assert.DoesNotContain("\"Plain " + category + '"', screen);
            Assert.Contains('"' + caption + '"', screen);
            Phone("menu Categories");
            Phone("menu All categories");
        }

        [Fact]
        public void ARowsCategoryPickerActsOnItsOwnTask()
        {
            SignedIn();
            var id = Guid.NewGuid().ToString("N")[..8];
            var category = "Errand" + id; // sorts before "No Category"
            CreateTask("Older " + id, category);
            Thread.Sleep(1000); // post dates are stored to the second
            CreateTask("Newer " + id);
            try
            {
                // The rows are bound again to other tasks.
                foreach (var line in new[] { "menu sortPostDate", "menu sortAscending", "menu sortDescending" })
                    Phone(line);
                // On an uncategorised task the picker lists "No Category" first, and OK leaves the task as it was.
                Assert.Equal(0, RowOf(TapInRow("Newer " + id, "pendingTaskCategoryID"), "TaskCategoryName TextView \"No Category\""));
                // Pressing OK without a choice leaves the row showing No Category.
                Assert.Contains("\"No Category\"", Row(Phone("tap TaskCategoryPopupOK"), "Newer " + id));

                TapInRow("Newer " + id, "pendingTaskCategoryID");
                Phone("tap TaskCategoryName " + RowOf(Phone(), "TaskCategoryName TextView \"" + category + '"'));
                var screen = Phone("tap TaskCategoryPopupOK");
                Assert.Contains('"' + category + '"', Row(screen, "Newer " + id));
                // Older had the category from creation and still shows it, while Newer now shows
                // it too.
                Assert.Contains('"' + category + '"', Row(screen, "Older " + id));
            }
            finally
            {
                Phone("menu sortDueDate");
                Phone("menu sortAscending");
            }
        }

        [Fact]
        public void AReceivedTasksCategoryIsAddedFromItsRowAndKept()
        {
            SignedIn();
            var id = Guid.NewGuid().ToString("N")[..8];
            string home;
            using (var phone = new PhoneProcess().Register("Keeper", "keeper-" + id + "@example.com"))
            {
                CreateTask("Kept " + id, "Kept" + id, "keeper-" + id + "@example.com");
                // The wrapper runs the push command on the keeper's phone before each To-Do tap.
                TaskScreenTests.Open(c => { if (c == "tap To-Do") phone.Do("push"); return phone.Do(c); }, "Kept " + id);
                // The received task's row offers to add its category, and the dialog's OK adds it.
                Assert.Contains("\"Add it to my categories\"", phone.Do("tap pendingIconAddTaskCategory"));
                phone.Do("dialog OK");
                home = phone.Home;
            }
            // A new phone process on the same home is the same phone restarted. The add icon is
            // gone there because the category was kept.
            using var again = new PhoneProcess(home);
            Assert.Contains("pendingIconAddTaskCategory ImageView [gone]", again.Do("tap To-Do"));
        }

        [Fact]
        public void LogoutFromSettingsReturnsToTheLoginScreen()
        {
            SignedIn();
            string leaver = "leaver-" + Guid.NewGuid().ToString("N")[..8] + "@example.com", comer = "comer-" + Guid.NewGuid().ToString("N")[..8] + "@example.com";
            using var phone = new PhoneProcess().Register("Leaver", leaver);
            Assert.StartsWith("[MainActivity]", phone.Do("show"));
            // Settings' done button logs the user out, and the login screen follows.
            Assert.StartsWith("[appSettingsActivity]", phone.Do("menu Settings"));
            phone.Do("tap btnDoneEdit");
            Assert.StartsWith("[LoginActivity]", phone.Do("wait"));

            // The next user on the same running phone has its hub connection and push registration; the one who left has neither.
            phone.Register("Comer", comer);
            int Devices(string email) => API.getDeviceIDFromEmailAddress(email).Result.androidDeviceID.Count;
            // Waits until the comer's registration has replaced the leaver's.
            Assert.True(Until(() => Devices(comer) == 1 && Devices(leaver) == 0));
            API.createTextAudioNote(3600000, new List<string> { leaver }, "For the leaver", null, 0, "");
            API.createTextAudioNote(3600000, new List<string> { comer }, "For the comer", null, 0, "");
            TaskScreenTests.Open(phone.Do, "For the comer");
            // The push output and To-Do together must show neither the leaver's task nor the
            // new-task notice.
            var screen = phone.Do("push") + phone.Do("tap To-Do");
            Assert.DoesNotContain("For the leaver", screen);
            Assert.DoesNotContain("You've got a new task", screen);
        }

        [Fact]
        public void ATimePickedInAnHoursLastMinutesRoundsUpToTheNextHour()
        {
            SignedIn();
            var caption = "Time " + Guid.NewGuid().ToString("N")[..8];
            CreateTask(caption);
            Phone("tap To-Do");
            Assert.StartsWith("[SetDueDateActivity]", TapInRow(caption, "pendingIconClock"));
            Phone("tap timeSelectCalendar");
            Phone("type TimePicker 10:57");
            // 10:57 is shown as 11:00 once the picker's OK is pressed.
            Assert.Contains("timeSelectCalendar TextView \"11:00\"", Phone("dialog OK"));
            Phone("back");
        }

        // The shown rows whose view with id is collapsed to no height.
        static int Collapsed(int id)
        {
            int n = 0;
            void Walk(Android.Views.View v)
            {
                // A view counts when its id matches and its layout height is 0; a view without
                // layout parameters is not counted. The walk visits every child of each view
                // group.
                if (v.Id == id && v.LayoutParameters?.Height == 0) n++;
                if (v is Android.Views.ViewGroup g) for (int i = 0; i < g.ChildCount; i++) Walk(g.GetChildAt(i));
            }
            Walk(Android.Stub.Host.CurrentActivity.Window.DecorView);
            return n;
        }

        // The upper of the two rows on the screen (the other row follows it).
        static string Upper(string screen, string a, string b) => screen.IndexOf('"' + a + '"') < screen.IndexOf('"' + b + '"') ? a : b;

        // A row collapsed as its task leaves the list (accepted, done, ended) gives its view to the next task at full height.
        [Fact]
        public void ARowCollapsedAsItsTaskLeavesShowsTheNextTaskAtFullHeight()
        {
            SignedIn();
            var id = Guid.NewGuid().ToString("N")[..8];
            string one = "One " + id, two = "Two " + id;
            CreateTask(one);
            CreateTask(two);

            var upper = Upper(Phone("tap To-Do"), one, two);
            TapInRow(upper, "pendingGetReminder");
            Phone("tap To-Do");
            // After the upper task is accepted and To-Do reloads, no task container may stay at
            // zero height, so the other task's view is at full height.
            Assert.Equal(0, Collapsed(Resource.Id.pendingTaskContainer));
            // The other task is accepted too, so both are in Doing.
            TapInRow(upper == one ? two : one, "pendingGetReminder");

            upper = Upper(Phone("tap Doing"), one, two);
            // Completing the upper Doing task collapses its row.
            TapInRow(upper, "taskStatus");
            Phone("menu completedTaskID");
            Assert.Contains('"' + upper + '"', Phone("tap Done"));
            Phone("tap Doing");
            Assert.Equal(0, Collapsed(Resource.Id.taskListLayoutLL));

            // Ends the upper Assign task through its row's end dialog.
            TapInRow(Upper(Phone("tap Assign"), one, two), "completed_task_file_non");
            Phone("dialog End task");
            Phone("tap Assign");
            Assert.Equal(0, Collapsed(Resource.Id.task_main_window));
        }

        // "Blocked" from a Doing row's status menu is about that row's task.
        [Fact]
        public void BlockedFromADoingRowsStatusMenuIsAboutItsOwnTask()
        {
            SignedIn();
            var id = Guid.NewGuid().ToString("N")[..8];
            CreateTask("Blocked " + id);
            // A second task gives the Doing list another row, so the menu has to act on the right
            // one.
            CreateTask("Waiting " + id);
            TapInRow("Blocked " + id, "pendingGetReminder");
            Phone("tap Doing");
            Assert.Contains("blockedTaskID", TapInRow("Blocked " + id, "taskStatus"));
            var screen = Phone("menu blockedTaskID");
            // The reject screen opens with the blocked task's caption.
            Assert.StartsWith("[RejectTaskActivity]", screen);
            Assert.Contains("rejectTaskCaption TextView \"Blocked " + id + '"', screen);
            Phone("type rejectReasonEditText Stuck");
            Assert.Contains("taskStatus TextView \"Blocked\"", Row(Phone("tap rejectSend"), "Blocked " + id));
        }
    }
}
