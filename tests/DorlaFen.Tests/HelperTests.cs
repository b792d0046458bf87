/*
 * Tests the app's helpers in two ways: by giving screen commands to the in-process phone, and by
 * calling API, DataManager, FFNDB and Utils directly. Each test then checks the stored data and
 * the alarms and notifications the Host records. Background work is waited for by giving a check
 * to Until and asserting that it came true. CreateTask sends a task to the signed-in address and
 * returns its conversation key once To-Do lists it. The reminder, alarm and notification checks
 * find their records by that key.
 */
using Android.App;
using Android.Stub;
using DorlaFen.Droid;
using FFNHRLayer;
using Xunit;
using static DorlaFen.Tests.AppFixture;

namespace DorlaFen.Tests
{
    // The app helpers: reminders and their alarms, boot, the daily tasks-due alarm, resending what was done with the network down, and the rules of Utils, Utilities and RegexUtilities.
    [Collection("app")]
    public class HelperTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with the fixture's user
        /// signed in.
        /// </summary>
        public HelperTests() { AppFixture.SignedIn(); }

        // A task to oneself, created as the create screen does it; once it has come back to To-Do, its conversation key.
        static string CreateTask(string caption, long msTillDue = 3600000)
        {
            Host.Run(() => API.createTextAudioNote(msTillDue, new List<string> { AppFixture.Email }, caption, null, 0, ""));
            // The task reaches To-Do only after it has been sent and has come back, so each try
            // reloads the pending data before it looks for the caption. The test fails if Until
            // never sees it.
            Assert.True(Until(() => { Host.Run(DataManager.LoadMyPendingData); return ToDoRow(caption) >= 0; }));
            // The row is looked up again after the last load. Its conversation key is what
            // getReminder, the alarms' conversationKey extra and the notification id are matched
            // on.
            return DataManager.getPendingData(ToDoRow(caption)).conversationKey;
        }

        /// <summary>
        /// Gives the index of the first pending item with this caption, or -1 when none matches.
        /// With captions a, b and c, asking for b gives 1, and asking for x gives -1 through
        /// DefaultIfEmpty. The reminder test also taps the To-Do row of that number.
        /// </summary>
        static int ToDoRow(string caption) => Enumerable.Range(0, DataManager.getPendingDataCount()).Where(i => DataManager.getPendingData(i).caption == caption).DefaultIfEmpty(-1).First();

        /// <summary>
        /// Gives the first recorded notification with this id, or null. The ids here are hash codes
        /// of a conversation key or of "TasksDue".
        /// </summary>
        static Notification NotificationOf(int id) => Host.Notifications.Where(n => n.id == id).Select(n => n.notification).FirstOrDefault();

        [Fact]
        public void RepeatingReminderFiresNotifiesIsSetAgainAndItsNotificationOpensTheConversation()
        {
            string caption = "Reminder task " + Guid.NewGuid().ToString("N"), key = CreateTask(caption);
            AppFixture.Phone("tap To-Do");
            var screen = AppFixture.Phone("tap pendingReminderTimeIcon " + ToDoRow(caption));
            Assert.StartsWith("[SetReminderActivity]", screen);
            Assert.Contains("reminderSetStatusLayout LinearLayout [gone]", screen); // no reminder yet
            // Choosing the repeat option and saving returns to MainActivity. The reminder is then
            // stored as repeating, and an alarm carrying the conversation key is set.
            AppFixture.Phone("tap repeatMinutesImageView");
            Assert.StartsWith("[MainActivity]", AppFixture.Phone("tap SaveSelectionTextView"));
            var set = FFNDB.getReminder(key);
            Assert.True(set.repeating);
            Assert.Contains(Host.Alarms, a => a.Operation.Intent.GetStringExtra("conversationKey") == key);

            Thread.Sleep(20);
            // Firing the alarms shows the reminder notification under the id key.GetHashCode().
            // Because the reminder repeats, it also stores a later reminder time and sets its
            // alarm again.
            AppFixture.Phone("alarms all");
            var shown = NotificationOf(key.GetHashCode());
            Assert.Equal(("Task reminder", caption), (shown.Title, shown.Text));
            Assert.True(FFNDB.getReminder(key).reminderTimeMillis > set.reminderTimeMillis);
            Assert.Contains(Host.Alarms, a => a.Operation.Intent.GetStringExtra("conversationKey") == key);

            // Tapping it opens the conversation, which clears the notification by the same id.
            Host.Run(() => shown.ContentIntent.Send());
            Assert.StartsWith("[TaskConversationActivity]", AppFixture.Phone("wait"));
            Assert.Null(NotificationOf(key.GetHashCode()));
            AppFixture.Phone("back");
            // Its screen now shows the reminder that is set.
            Assert.Contains("reminderSetStatus TextView \"Reminder: ", AppFixture.Phone("tap pendingReminderTimeIcon " + ToDoRow(caption)));
            AppFixture.Phone("back");
        }

        [Fact]
        public void BootSchedulesTheStoredRemindersAgainAndDropsOnesOverADayOld()
        {
            // kept is due in an hour; old was due two days ago, more than the one day that boot
            // allows.
            string kept = Guid.NewGuid().ToString(), old = Guid.NewGuid().ToString();
            var inAnHour = DateTime.Now.AddHours(1);
            // Reminder times are in milliseconds taken from local DateTime ticks, at 10,000 ticks
            // to the millisecond. The other arguments are the same for both reminders.
            FFNDB.insertReminder(kept, inAnHour.Ticks / TimeSpan.TicksPerMillisecond, 600000, true, 0, 1);
            FFNDB.insertReminder(old, DateTime.Now.AddDays(-2).Ticks / TimeSpan.TicksPerMillisecond, 600000, true, 0, 1);
            foreach (var a in Host.Alarms) Host.CancelAlarm(a.Operation);   // a restart loses every alarm

            AppFixture.Phone("boot");
            var alarm = Host.Alarms.Single(a => a.Operation.Intent.GetStringExtra("conversationKey") == kept);
            // One second either way allows for the ticks dropped when the time was cut to whole
            // milliseconds.
            Assert.InRange((alarm.When - inAnHour).TotalSeconds, -1, 1);
            // Boot also sets an alarm aimed at AlarmReceiver, the kind the daily tasks-due test
            // looks for.
            Assert.Contains(Host.Alarms, a => a.Operation.Intent.Component?.Type == typeof(AlarmReceiver));
            Assert.Null(FFNDB.getReminder(old));
            Assert.DoesNotContain(Host.Alarms, a => a.Operation.Intent.GetStringExtra("conversationKey") == old);
            FFNDB.deleteReminder(kept);
        }

        [Fact]
        public void DailyAlarmCountsTheTasksDueToday()
        {
            // Fires every alarm, then reads the count by joining the digits in the tasks-due
            // notification's text, so "3 tasks due" gives 3. With no such notification the count
            // is 0.
            static int DueToday()
            {
                AppFixture.Phone("alarms all");
                var n = NotificationOf("TasksDue".GetHashCode());
                return n == null ? 0 : int.Parse(new string(n.Text.Where(char.IsDigit).ToArray()));
            }
            int before = DueToday();
            // This is the time left until midnight: at 18:00 it is 6 hours.
            var endOfToday = DateTime.Today.AddDays(1) - DateTime.Now;
            // The task is due halfway to midnight, 21:00 in that example, so it falls today
            // however late the test runs.
            CreateTask("Due today " + Guid.NewGuid().ToString("N"), (long)endOfToday.TotalMilliseconds / 2);
            // This task is due a day after midnight, 00:00 two days on in that example, so it is
            // not counted today.
            CreateTask("Due in two days " + Guid.NewGuid().ToString("N"), (long)(endOfToday + TimeSpan.FromDays(1)).TotalMilliseconds);
            Assert.Equal(before + 1, DueToday());
            Assert.Contains(Host.Alarms, a => a.Operation.Intent.Component?.Type == typeof(AlarmReceiver) && a.When.Date == DateTime.Today.AddDays(1) && a.When.Hour == 7);
        }

        [Fact]
        public void TaskSentAndTaskDoneWhileTheNetworkWasDownGoOutWhenItComesBack()
        {
            // key belongs to a task sent while online, which is then completed offline; caption
            // names the task that is sent offline.
            string caption = "Offline task " + Guid.NewGuid().ToString("N"), key = CreateTask("Done offline " + Guid.NewGuid().ToString("N"));
            string done = FFNDB.getOriginalNotePrimaryKey(key);
            AppFixture.Phone("net down");
            Host.Run(() => API.createTextAudioNote(3600000, new List<string> { AppFixture.Email }, caption, null, 0, ""));
            API.completedConversationKey(key, "");
            AppFixture.Phone("wait");
            Assert.Contains(FFNDB.getPendingNotes(), n => n.caption == caption);
            Assert.False(FFNDB.getActiveNoteAcceptCompletionStatus(done));
            AppFixture.Phone("net up");
            // Once the network is back, both go out: the pending row is removed and the completion
            // is recorded.
            Assert.True(Until(() => !FFNDB.getPendingNotes().Exists(n => n.caption == caption) && FFNDB.getActiveNoteAcceptCompletionStatus(done)));
        }

        [Fact]
        public void NoteFactoriesGiveTheKindLifetimeSubTypeAndTheParentsConversation()
        {
            var parent = new Note { conversationKey = Guid.NewGuid().ToString() };
            var reply = Utilities.createTextNote("Done by noon", parent, Utilities.oneDayInMillies, FootNoteSubType.Completed);
            // The reply joins the parent's conversation and has no footnote key of its own yet. It
            // stores the sub-type as its int value and is of text type.
            Assert.Equal((parent.conversationKey, null, "Done by noon", Utilities.oneDayInMillies, (int)FootNoteSubType.Completed, Utils.TYPE_TEXT),
                         (reply.conversationKey, reply.footNotePrimaryKey, reply.caption, reply.lifetimeInMillis, reply.footNoteSubType, reply.footNoteFileType));
            Assert.Equal("Done by noon", File.ReadAllText(reply.footNoteFile));
            Assert.Equal(Path.GetFileName(reply.footNoteFile), reply.footNoteName);

            // With no parent, the note has no conversation key. Its name is the file name of the
            // path, and rotation, category and lifetime are kept as given.
            var audio = Utilities.createAudioNote("/tmp/a.3gp", "Listen", null, 5000, FootNoteSubType.Default, 2, "Home");
            Assert.Equal((null, "/tmp/a.3gp", "a.3gp", Utils.TYPE_AUDIO, 2, "Home", 5000L),
                         (audio.conversationKey, audio.footNoteFile, audio.footNoteName, audio.footNoteFileType, audio.rotation, audio.taskCategory, audio.lifetimeInMillis));
            Assert.Equal(Utils.TAKEN_PICTURE, Utilities.createPictureNote("/tmp/p.jpg", "", null, 1, FootNoteSubType.Default, 0, "").footNoteFileType);
            Assert.Equal(Utils.TAKEN_VIDEO, Utilities.createVideoNote("/tmp/v.mp4", "", null, 1, FootNoteSubType.Default, 0, "").footNoteFileType);
        }

        [Theory]
        [InlineData(StatusTypes.Viewing, StatusTypes.Viewed)]
        [InlineData(StatusTypes.Accepting, StatusTypes.Accepted)]
        [InlineData(StatusTypes.Rejecting, StatusTypes.Rejected)]
        [InlineData(StatusTypes.Completing, StatusTypes.Completed)]
        [InlineData(StatusTypes.Pausing, StatusTypes.Paused)]
        [InlineData(StatusTypes.Blocking, StatusTypes.Blocked)]
        [InlineData(StatusTypes.WaitingDeliveredUnconfirmed, StatusTypes.WaitingDelivered)]
        [InlineData(StatusTypes.Accepted, StatusTypes.Accepted)]
        public void PassingStatusesAreReportedAsTheStatusTheyLeadTo(StatusTypes stored, StatusTypes shown)
        {
            var list = new List<UserStatus> { new UserStatus { status = (int)stored } };
            // Works in place on the list: each status still in progress becomes the one it ends
            // in, and a settled status such as Accepted stays as it is.
            Utils.normalizeStatusValues(list);
            Assert.Equal((int)shown, list[0].status);
        }

        // The Assign row's list, once the send is done: the author left out, an invitee without an account shown as queued.
        [Fact]
        public void ProcessedStatusListLeavesOutTheAuthorAndQueuesInvitees()
        {
            string caption = "Status list " + Guid.NewGuid().ToString("N"), invitee = "invitee-" + Guid.NewGuid().ToString("N") + "@example.com";
            Host.Run(() => API.createTextAudioNote(3600000, new List<string> { invitee }, caption, null, 0, ""));
            List<UserStatus> list = null;
            Assert.True(Until(() =>
            {
                Host.Run(DataManager.LoadMyManagingData);
                var note = Host.Run(() => Enumerable.Range(0, DataManager.getManagingDataCount()).Select(DataManager.getManagingData).FirstOrDefault(n => n.caption == caption));
                // The list is built only once the note is listed and is no longer pending. Until
                // then, null keeps Until trying.
                list = note == null || FFNDB.getPendingNotes().Exists(n => n.caption == caption) ? null : Utils.getProcessedUserStatusList(note, null);
                return list?.Count > 0;   // the invitation is stored after the send, in the background
            }));
            var entry = Assert.Single(list);
            Assert.Equal((invitee, (int)StatusTypes.WaitingSending), (entry.userName, entry.status));
            Assert.Equal(invitee, Utils.getStatusListEntryWithAName(list));
        }

        [Theory]
        [InlineData(0, "Today")]
        [InlineData(1, "Tomorrow")]
        [InlineData(-1, "Yesterday")]
        public void DueDateTextNamesTheNearDays(int days, string text)
        {
            // Noon keeps the time clear of both ends of the day. The same day given as UTC, with
            // the flag true, gives the same word.
            Assert.Equal(text, Utils.getCustomFormattedDueDate(DateTime.Now.Date.AddDays(days).AddHours(12), false));
            Assert.Equal(text, Utils.getCustomFormattedDueDate(DateTime.Now.Date.AddDays(days).AddHours(12).ToUniversalTime(), true));
        }

        [Fact]
        public void DueDateTextGivesOtherDatesWithTheYearOnlyWhenNotThisYear()
        {
            var nextYear = new DateTime(DateTime.Now.Year + 1, 3, 1, 9, 0, 0);
            Assert.Equal(nextYear.ToString("ddd", Utils.dateTimeCultureInfo) + ", Mar 1, " + nextYear.Year, Utils.getCustomFormattedDueDate(nextYear, false));
            // Going thirty days ahead from January to May, or thirty days back from June to
            // December, stays within this year; 31 December gives 1 December.
            var thisYear = DateTime.Now.Date.AddDays(DateTime.Now.Month < 6 ? 30 : -30);
            Assert.DoesNotContain(thisYear.Year.ToString(), Utils.getCustomFormattedDueDate(thisYear, false));
        }

        [Theory]
        [InlineData(30, "Just now")]
        [InlineData(60, "1 min ago")]
        [InlineData(42 * 60 + 5, "42 mins ago")]
        public void ElapsedTimeText(int seconds, string text)
        {
            var now = DateTime.UtcNow;
            // 30 seconds reads as just now and 60 as one minute. 2,525 seconds reads as 42
            // minutes, with the 5 seconds over dropped.
            Assert.Equal(text, Utils.getNoteET(now.AddSeconds(-seconds), now));
        }

        [Theory]
        [InlineData("alice@example.com", true)]
        [InlineData("first.last+tag@mail.example.co.uk", true)]
        [InlineData("jörg@bücher.de", true)]
        [InlineData("alice@example", false)]
        [InlineData("alice.example.com", false)]
        [InlineData("al ice@example.com", false)]
        [InlineData("alice@exa..mple.com", false)]
        [InlineData("", false)]
        public void EmailValidation(string email, bool valid)
        {
            // Accepted are a plus tag with dots in a several-part domain, and non-ASCII names.
            // Refused are a domain without a dot, no @, a space, two dots in a row and the empty
            // string.
            Assert.Equal(valid, RegexUtilities.IsValidEmail(email));
        }
    }
}
