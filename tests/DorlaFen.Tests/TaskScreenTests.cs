using System.Text.RegularExpressions;
using FFNHRLayer;
using Xunit;
using static DorlaFen.Tests.AppFixture;

namespace DorlaFen.Tests
{
    // The task screens (create, reject, task info, conversation) driven on the in-process phone as the Device does;
    // the other side of each task is a second phone process with its own user.
    [Collection("app")]
    public class TaskScreenTests : IClassFixture<TaskScreenTests.OtherPhone>
    {
        public sealed class OtherPhone : IDisposable
        {
            public readonly string Email = "other-" + Guid.NewGuid().ToString("N")[..8] + "@example.com";
            public readonly PhoneProcess Phone;
            public OtherPhone() { SignedIn(); Phone = new PhoneProcess().Register("Other", Email); }
            public void Dispose() => Phone.Dispose();
        }

        readonly OtherPhone other;
        public TaskScreenTests(OtherPhone other)
        {
            this.other = other;
            for (var i = 0; i < 5 && !Phone().StartsWith("[MainActivity]"); i++) Phone("back"); // after a test that stopped half-way
        }

        static string Unique(string text) => text + " " + Guid.NewGuid().ToString("N")[..8];

        // Fills in the create screen (opened from the Assign tab), with the camera's photo or video when told, and returns what Send leaves on the screen.
        static string Create(Func<string, string> phone, string recipient, string caption, string camera = null)
        {
            phone("tap Assign");
            phone("tap buttonCreateManagingFootnote");
            if (camera != null) { phone("tap icCamera"); phone("menu " + camera); }
            if (recipient != null)
                foreach (var line in new[] { "type recipientSearchEditText " + recipient, "tap recipientCheckbox", "tap selectedRecipientsTextView" })
                    phone(line);
            if (caption != null) phone("type taskCaptionEditText " + caption);
            phone("tap createTaskSend");
            return phone("wait");
        }

        static NoteDetails Original(string caption) => API.getNoteInfo().SelectMany(c => c)
            .FirstOrDefault(d => d.note.caption == caption && d.note.footNoteType == 0);

        // Taps the shown view with id in the list row that shows caption, on this phone or the other.
        static string TapInRow(Func<string, string> phone, string caption, string id)
        {
            var screen = phone("show");
            var at = screen.IndexOf('"' + caption + '"');
            Assert.True(at >= 0, "no row " + caption + "\n" + screen);
            var row = Regex.Matches(screen.Substring(0, at), @"row \d+:").Last().Index;
            var n = screen.Substring(0, row).Split('\n').Count(l => l.TrimStart().StartsWith(id + " ") && !l.Contains("[gone]") && !l.Contains("[invisible]"));
            return phone("tap " + id + " " + n);
        }

        // Opens the received task on the To-Do tab as a person does: a new task hides its text, so each new one is opened
        // and closed until this one shows; returns the To-Do tab showing it.
        internal static string Open(Func<string, string> phone, string caption)
        {
            var screen = "";
            Assert.True(Until(() =>
            {
                if ((screen = phone("tap To-Do")).Contains('"' + caption + '"')) return true;
                var n = Regex.Matches(screen, @"pendingcaptionID TextView ""([^""]*)""\r?\n").ToList().FindIndex(m => m.Groups[1].Value.StartsWith("You've got a new task"));
                if (n >= 0 && phone("tap pendingcaptionID " + n).StartsWith("[ViewImageTaskActivity]")) phone("tap viewTaskTextView");
                return false;
            }), screen);
            return screen;
        }

        // A task the other phone sends to this phone's user through its create screen, once it has arrived here.
        Note Receive(string caption, string camera = null)
        {
            Assert.StartsWith("[MainActivity]", Create(other.Phone.Do, Email, caption, camera));
            NoteDetails received = null;
            Assert.True(Until(() => (received = Original(caption)) != null));
            Assert.Equal(NoteDirection.Inbound, received.noteDirection);
            return received.note;
        }

        [Fact]
        public void CreateAndSendStoresTheNoteForTheRecipientAndSendsIt()
        {
            SignedIn();
            var caption = Unique("Create");
            Assert.StartsWith("[MainActivity]", Create(Phone, other.Email, caption));

            var note = Original(caption)?.note;
            Assert.NotNull(note);
            Assert.True(note.expirationDate > DateTime.UtcNow.AddYears(49)); // no due date chosen
            Assert.Contains(FFNDB.getActiveNoteStatuseForNote(note.footNotePrimaryKey), s => s.userName == other.Email);
            Assert.Contains('"' + caption + '"', Phone("tap Assign"));
            // The pending send leaves the queue and the note is on the server.
            Assert.True(Until(() => !FFNDB.getPendingNotes().Any(n => n.conversationKey == note.conversationKey)));
            Assert.Equal(0, API.getFootNoteByPK(note.footNotePrimaryKey).GetAwaiter().GetResult().hrResponse.processingCode);

            // The next create screen offers the recipient among the recent ones; a search that finds nobody offers no checkbox.
            Phone("tap buttonCreateManagingFootnote");
            Phone("tap selectedRecipientsTextView");
            Assert.Contains("\"To: Other\"", TapInRow(Phone, other.Email, "recipientCheckbox"));
            Assert.DoesNotContain("recipientCheckbox", Phone("type recipientSearchEditText zzz"));
            Phone("back");
        }

        // Sent, the photo's file takes the server's name; the Assign row opened at once shows it.
        [Fact]
        public void APhotoTaskOpensFromItsAssignRowRightAfterSending()
        {
            SignedIn();
            var caption = Unique("Own photo");
            Assert.StartsWith("[MainActivity]", Create(Phone, other.Email, caption, "cameraPhoto"));
            var note = Original(caption).note;
            // Checked before the tap: the viewer shows the file that is there, not one it fetches again.
            Assert.True(File.Exists(DorlaFen.Droid.DataManager.getManagingNoteFromPrimaryKey(note.footNotePrimaryKey).footNoteFile));
            var screen = TapInRow(Phone, caption, "imgStatus");
            Assert.Contains("noteImageView ImageView \"" + Path.GetFileName(note.footNoteFile) + '"', screen);
            Phone("tap viewTaskTextView");
        }

        // A received video comes without a thumbnail; its To-Do row's play button opens it playing.
        [Fact]
        public void AReceivedVideoTaskPlaysFromItsToDoRow()
        {
            SignedIn();
            var task = Receive(Unique("Video"), "cameraVideo");
            Phone("tap To-Do");
            var screen = TapInRow(Phone, task.caption, "pendingFootnotevideoPlayBtnID");
            Assert.StartsWith("[ViewImageTaskActivity]", screen);
            Assert.Contains("videoView VideoView [playing]", screen);
            Phone("tap viewTaskTextView");
        }

        [Theory]
        [InlineData(false, true, "Choose at least one recipient.")]
        [InlineData(true, false, "Type the task, or add a recording, picture or video.")]
        public void SendIsRefusedWithoutARecipientOrText(bool withRecipient, bool withText, string message)
        {
            SignedIn();
            var caption = Unique("Refused");
            var screen = Create(Phone, withRecipient ? other.Email : null, withText ? caption : null);
            Assert.StartsWith("[CreateAudioTextNoteActivity]", screen);
            Assert.Contains(message, screen);
            Phone("dialog OK");
            Phone("back");
            Assert.StartsWith("[MainActivity]", Phone());
            if (withText) Assert.Null(Original(caption));
        }

        [Fact]
        public void RejectStoresTheReasonAndTheStatusAndTheOtherTasksStay()
        {
            SignedIn();
            var rejected = Receive(Unique("Reject"));
            var kept = Receive(Unique("Keep"));
            var reason = Unique("No time");

            Open(Phone, kept.caption);
            Open(Phone, rejected.caption);
            Assert.StartsWith("[RejectTaskActivity]", TapInRow(Phone, rejected.caption, "pendingGetRejectReminder"));
            Phone("type rejectReasonEditText " + reason);
            Phone("tap rejectSend");
            var screen = Phone("wait");

            Assert.StartsWith("[MainActivity]", screen);
            Assert.DoesNotContain('"' + rejected.caption + '"', screen);
            Assert.Contains('"' + kept.caption + '"', screen); // the reload keeps the tasks this user received
            Assert.Equal(StatusTypes.Rejected, FFNDB.getActiveNoteAcceptStatus(rejected.footNotePrimaryKey).acceptStatusValue);
            Assert.True(FFNDB.getNotesFromConversationKey(rejected.conversationKey).Any(n => n.caption == reason)
                || FFNDB.getRejectedReason(rejected.footNotePrimaryKey) == reason, "the reason was not stored");
        }

        [Fact]
        public void TheAuthorsPriorityArrivesAndAVoiceReplyIsSentFromTheConversation()
        {
            SignedIn();
            var task = Receive(Unique("Chat"));
            Open(Phone, task.caption);
            // The author sets the priority from its Assign row; it reaches this phone.
            other.Phone.Do("tap Assign");
            TapInRow(other.Phone.Do, task.caption, "priorityTextTaskID");
            other.Phone.Do("tap highPriorityID");
            Assert.True(Until(() => (Original(task.caption).note.rotation & 3) == (int)DorlaFen.Droid.DRADERIOPriority.High));

            Phone("tap To-Do");
            Assert.StartsWith("[TaskConversationActivity]", TapInRow(Phone, task.caption, "pendingGetChat"));
            Phone("back");
            TapInRow(Phone, task.caption, "pendingcaptionID");
            Assert.StartsWith("[TaskConversationActivity]", Phone("tap messengerTextView"));
            Phone("tap fab");
            Assert.Contains("beginRecord ImageView\n", Phone("tap icMicrophone").Replace("\r", ""));
            Phone("tap beginRecord");
            Phone("tap finishRecord");
            var screen = Phone("tap sendAudioButton");

            Assert.Matches(@"conversationOutboundRow LinearLayout\r?\n.*""Me""\r?\n.*\r?\n\s*image_sound_icon ImageView ""sound_icon_live""\r?\n", screen);
            var reply = FFNDB.getNotesFromConversationKey(task.conversationKey).Single(n => n.footNoteType == 1 && n.footNoteFileType == (int)FootNoteFileType.Audio);
            Assert.True(Until(() => API.getFootNoteByPK(reply.footNotePrimaryKey).GetAwaiter().GetResult().hrResponse.processingCode == 0));
            Phone("back");
            Phone("back");
        }

        [Fact]
        public void TheAuthorSeesTheRecipientsStatusAndSendsADoneBack()
        {
            SignedIn();
            var caption = Unique("Info");
            Create(Phone, other.Email, caption);
            var note = Original(caption).note;

            // The other user accepts and finishes it through the Doing row's status menu.
            Open(other.Phone.Do, caption);
            TapInRow(other.Phone.Do, caption, "pendingGetReminder");
            other.Phone.Do("tap Doing");
            Assert.Contains("completedTaskID", TapInRow(other.Phone.Do, caption, "taskStatus"));
            other.Phone.Do("menu completedTaskID");
            Assert.True(Until(() => FFNDB.getActiveNoteStatuseForNote(note.footNotePrimaryKey).Any(s => s.status == (int)StatusTypes.Completed)));

            Phone("tap Assign");
            var screen = TapInRow(Phone, caption, "imgTaskInfo");
            Assert.StartsWith("[TaskInfoActivity]", screen);
            Assert.Contains("taskInfoEmail TextView \"" + other.Email + "\"", screen);
            Assert.Contains("textViewStatus TextView \"Done: ", screen);

            Assert.StartsWith("[RejectTaskActivity]", Phone("tap taskInfoSendBack"));
            Phone("type rejectReasonEditText " + Unique("Redo"));
            screen = Phone("tap rejectSend");
            Assert.StartsWith("[TaskInfoActivity]", screen);
            Assert.Contains("textViewStatus TextView \"Reopening: ", screen);
            Assert.True(Until(() => FFNDB.getActiveNoteStatuseForNote(note.footNotePrimaryKey).Any(s => s.status == (int)StatusTypes.managingRejected)));
            Phone("back");
            // The other user has it in Doing again; the author's row says Reopening.
            Assert.True(Until(() => other.Phone.Do("tap Doing").Contains('"' + caption + '"')), other.Phone.Screen);
            Assert.DoesNotContain('"' + caption + '"', other.Phone.Do("tap Done"));
            Assert.Contains("textViewStatus TextView \"Reopening\"", LiveDeliveryTests.Row(Phone("tap Assign"), caption));
        }

        [Fact]
        public void OpeningANewTaskTellsTheAuthorAndTheBadgeCountsTheUnopenedOnes()
        {
            SignedIn();
            var task = Receive(Unique("Unopened"));
            Assert.True(Until(() => Regex.Matches(Phone("tap To-Do"), "You've got a new task").Count is var n && n > 0 && n == Xamarin.ShortcutBadger.ShortcutBadger.BadgeCount));
            Open(Phone, task.caption);
            Assert.True(Until(() => Regex.Matches(Phone("tap To-Do"), "You've got a new task").Count == Xamarin.ShortcutBadger.ShortcutBadger.BadgeCount));
            Assert.True(Until(() => LiveDeliveryTests.Row(other.Phone.Do("tap Assign"), task.caption).Contains("textViewStatus TextView \"Viewed\"")), other.Phone.Screen);
        }

        [Fact]
        public void ABatchWhoseFirstKeyIsAMessageOfTheOpenConversationStillTakesTheNewTaskAfterIt()
        {
            SignedIn();
            var task = Receive(Unique("Talk"));
            Open(Phone, task.caption);
            Assert.StartsWith("[TaskConversationActivity]", TapInRow(Phone, task.caption, "pendingGetChat"));
            Phone("tap fab");
            Phone("type taskConversationEditText " + Unique("Reply"));
            Phone("tap addNoteGreen");
            Note reply = null;
            Assert.True(Until(() => (reply = FFNDB.getNotesFromConversationKey(task.conversationKey).FirstOrDefault(n => n.footNoteType == 1)) != null));
            var next = Receive(Unique("Next"));
            Phone("wait");
            var before = Original(next.caption).note.lastSentMessageTimeTicks;

            // The new task's last-message time is set when the batch is handled, after the open conversation's message.
            DorlaFen.Droid.MyPagerAdapterDRADERIO.NewNoteHandler(new List<string> { reply.footNotePrimaryKey, next.footNotePrimaryKey });
            Phone("wait");
            Assert.True(Original(next.caption).note.lastSentMessageTimeTicks > before);
            Phone("back");
            Phone("back");
        }

        // A gallery file the conversation cannot send is refused and leaves no attachment pending.
        [Fact]
        public void AGalleryFileOfAnUnsupportedTypeLeavesNoAttachmentInTheConversation()
        {
            SignedIn();
            var caption = Unique("Pick");
            Create(Phone, other.Email, caption);
            Phone("tap Assign");
            Assert.StartsWith("[TaskConversationActivity]", TapInRow(Phone, caption, "iv_Chat"));
            Phone("tap fab");
            var file = Path.Combine(Home, "notes.txt");
            File.WriteAllText(file, "just text");
            Phone("pick " + file);
            Phone("tap icCamera");
            Assert.Contains("This file type cannot be sent.", Phone("menu galleryPhoto"));
            Assert.Contains("editAttachmentLayout RelativeLayout [gone]", Phone("dialog Close"));
            Phone("back");
            Phone("back");
        }

        // The photo viewer fetches a photo whose local file is gone, and decodes a large photo sampled to its view.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ThePhotoViewerFetchesAMissingFileAndSamplesALargeOne(bool large)
        {
            SignedIn();
            var caption = Unique("Viewer");
            Create(Phone, other.Email, caption, "cameraPhoto");
            var note = Original(caption).note;
            Assert.True(Until(() => !FFNDB.getPendingNotes().Any(n => n.conversationKey == note.conversationKey)));
            var file = DorlaFen.Droid.DataManager.getManagingNoteFromPrimaryKey(note.footNotePrimaryKey).footNoteFile;
            File.Delete(file);
            if (large)
                using (var fs = File.Create(file)) Android.Graphics.Bitmap.CreateBitmap(8000, 6000, Android.Graphics.Bitmap.Config.Argb8888).Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 90, fs);
            Phone("tap Assign");
            TapInRow(Phone, caption, "imgStatus");
            Assert.Contains("noteImageView ImageView \"" + Path.GetFileName(file) + '"', Phone("wait"));
            var width = Android.Stub.Host.Run(() => ((Android.Graphics.Drawables.BitmapDrawable)Android.Stub.Host.CurrentActivity
                .FindViewById<Android.Widget.ImageView>(DorlaFen.Droid.Resource.Id.noteImageView).Drawable).Bitmap.Width);
            Assert.True(large ? width < 8000 : File.Exists(file), "width " + width);
            Phone("tap viewTaskTextView");
        }
    }
}
