/*
 * Tests the local database by writing rows through the same FFNDB methods the app calls and
 * reading them back, with this process's signed-in phone supplying the user. Every test gets new
 * GUID keys, and most delete what they inserted, often in finally blocks, so their rows do not
 * meet those of other tests sharing the database. Several tests build notes, recipients or
 * statuses in memory, store them through one FFNDB call and check the fields through a different
 * reader, which tests the column order both ways.
 */
using System.Collections;
using DorlaFen.Droid;
using FFNHRLayer;
using Xunit;

namespace DorlaFen.Tests
{
    // The local database (FFNDB through SQLiteXM and Assets/SqlStatements.txt), called as the app calls it.
    [Collection("app")]
    public class DatabaseTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so this runs before every test. It registers
        /// only on the first call; later calls just confirm the phone is signed in.
        /// </summary>
        public DatabaseTests() { AppFixture.SignedIn(); }

        /// <summary>
        /// The key keeps the GUID's default hyphenated form.
        /// </summary>
        static string Key() => Guid.NewGuid().ToString();

        /// <summary>
        /// Builds a note with new keys and fixed author fields that the read-back assertions
        /// compare against. It expires two days after now.
        /// </summary>
        static Note NewNote(string text) => new Note
        {
            conversationKey = Key(), footNotePrimaryKey = Key(), caption = text, footNoteName = text + ".txt", footNoteFile = "/tmp/" + text + ".txt",
            footNoteType = (int)FootNoteType.Original, footNoteFileType = 0, footNoteSubType = 0, userPrimaryKey = 99999, userKey = "author-key",
            fromUserName = "Author", datePosted = DateTime.Now, expirationDate = DateTime.Now.AddDays(2), rotation = 1,
        };

        [Fact]
        public void SignedInUserIsStoredAndAPhoneRestartedWithTheSameHomeGoesPastLogin()
        {
            var user = FFNDB.getUser();
            Assert.Equal((AppFixture.Email, AppFixture.Name), (user.userName, user.name));
            Assert.Equal(user.userPrimaryKey, Utils.currentUser.userPrimaryKey);
            // initDB must succeed on an already-open database and leave the stored user row in
            // place.
            Assert.True(FFNDB.initDB(Android.App.Application.Context.Assets));   // initDB runs again at every start and receiver
            Assert.Equal(AppFixture.Email, FFNDB.getUser().userName);

            string home, email = "restart-" + Guid.NewGuid().ToString("N") + "@example.com";
            // The phone is disposed here, but its home directory is kept for the restart below.
            using (var phone = new PhoneProcess().Register("Rita", email)) home = phone.Home;
            // A new process given the same home directory finds the stored user and opens
            // MainActivity without the login screen.
            using var again = new PhoneProcess(home);
            Assert.StartsWith("[MainActivity]", again.Screen);
        }

        [Fact]
        public void InboundNoteIsReadBackWithItsAcceptStatus()
        {
            var note = NewNote("inbound-" + Key());
            FFNDB.saveInboundNote(note);
            var read = FFNDB.getNoteFromPrimaryKey(note.footNotePrimaryKey);
            Assert.Equal((note.conversationKey, note.caption, note.userPrimaryKey, note.rotation, "Author"), (read.conversationKey, read.caption, read.userPrimaryKey, read.rotation, read.fromUserName));
            // Expiration is compared only to the minute, as formatted strings, so differences in
            // seconds and below are ignored.
            Assert.Equal(note.expirationDate.ToString("yyyyMMddHHmm"), read.expirationDate.ToString("yyyyMMddHHmm"));
            // Columns the note never set read back as empty strings and false, not null.
            Assert.Equal((string.Empty, string.Empty, false), (read.tNailPath, read.taskCategory, read.wasViewed));
            // A newly received note starts as WaitingDelivered for its conversation, and its
            // acceptance is not yet complete.
            Assert.Equal(StatusTypes.WaitingDelivered, Utilities.getConversationAcceptStatus(note.conversationKey));
            Assert.False(FFNDB.getActiveNoteAcceptCompletionStatus(note.footNotePrimaryKey));

            FFNDB.updateActiveNoteAcceptStatus(StatusTypes.Accepted, note.footNotePrimaryKey);
            Assert.Equal(StatusTypes.Accepted, FFNDB.getActiveNoteAcceptStatus(note.footNotePrimaryKey).acceptStatusValue);
            // deleteActiveNote removes both the note and its accept status row, as the two null
            // checks below confirm.
            FFNDB.deleteActiveNote(note.footNotePrimaryKey);
            Assert.Null(FFNDB.getNoteFromPrimaryKey(note.footNotePrimaryKey));
            Assert.Null(FFNDB.getActiveNoteAcceptStatus(note.footNotePrimaryKey));
        }

        [Fact]
        public void ReminderIsStoredListedAndDeleted()
        {
            string ck = Key();
            // The arguments are the conversation key, reminder time in milliseconds, interval,
            // repeating, offset and count, in the order the assertion below reads them back.
            FFNDB.insertReminder(ck, 1234567890123, 3600000, true, 15, 2);
            var r = FFNDB.getReminder(ck);
            Assert.Equal((1234567890123L, 3600000, true, 15, 2), (r.reminderTimeMillis, r.reminderIntervalInMillis, r.repeating, r.reminderOffset, r.reminderCount));
            Assert.Contains(FFNDB.getAllReminders(), x => x.conversationKey == ck);
            FFNDB.deleteReminder(ck);
            Assert.Null(FFNDB.getReminder(ck));
            Assert.DoesNotContain(FFNDB.getAllReminders(), x => x.conversationKey == ck);
        }

        [Fact]
        public void CategoryIsAddedAndListed()
        {
            string name = "Errands-" + Key();
            FFNDB.insertTaskCategory(new TaskCategoriesDetails { categoryName = name, categoryDescription = "d", draderioUserPK = 7, creationDateTicks = 42, isPublic = true, copyToServerStatus = CategoryCopyToServerStatus.needsToBeCopied });
            try
            {
                // getTaskCategoryNames returns names in lower case, so the lowered name is
                // searched for.
                Assert.Contains(name.ToLower(), FFNDB.getTaskCategoryNames());
                var c = Assert.Single(FFNDB.getTaskCategories(), x => x.categoryName == name);
                Assert.Equal(("d", 7L, true, CategoryCopyToServerStatus.needsToBeCopied), (c.categoryDescription, c.draderioUserPK, c.isPublic, c.copyToServerStatus));
            }
            finally { FFNDB.deleteTaskCategory(name); }
        }

        [Fact]
        public void PendingNoteIsStoredAndRemoved()
        {
            var note = NewNote("pending-" + Key());
            // A file type of 2 must read back as the long 2L.
            note.footNoteFileType = 2;
            FFNDB.storeNoteToPendingTable(note);
            var read = Assert.Single(FFNDB.getPendingNotes(), n => n.footNotePrimaryKey == note.footNotePrimaryKey);
            Assert.Equal((note.userPrimaryKey, 2L, note.caption, note.footNoteFile, "author-key"), (read.userPrimaryKey, read.footNoteFileType, read.caption, read.footNoteFile, read.userKey));
            FFNDB.deletePendingNote(note.footNotePrimaryKey);
            Assert.DoesNotContain(FFNDB.getPendingNotes(), n => n.footNotePrimaryKey == note.footNotePrimaryKey);
        }

        [Fact]
        public void StatementNotInTheFileGivesTheEmptyResult()
        {
            // An unknown statement name gives an empty result from performSelect, and
            // performUpdate with null parameters returns without throwing.
            Assert.Empty(FFNDB.performSelect("noSuchStatement", new ArrayList { 1 }));
            FFNDB.performUpdate("noSuchStatement", null);
            Assert.Equal(AppFixture.Email, FFNDB.getUser().userName);   // the failed call left the database usable
        }

        // A task is stored before its recipients' names are known (API.startConversation): the status and pending
        // participant readers cast userName with (string) and threw on NULL, which emptied every tab list.
        [Fact]
        public void RecipientWithoutANameYetIsReadBackWithAnEmptyName()
        {
            var note = NewNote("unnamed-" + Key());
            var recipient = new AddUserResponse { conversationKey = note.conversationKey, userEmail = "nobody-" + Key() + "@example.com" };
            // Stores the note as sent, with one status row for the recipient, whose userName was
            // never set.
            FFNDB.saveOriginalNote(new StartConversationResponse(note), new List<AddUserResponse> { recipient }, (int)StatusTypes.WaitingSending, false);
            FFNDB.storeParticipatingUserToPendingTable(recipient);
            try
            {
                var status = Assert.Single(FFNDB.getNoteStatusFromNotePrimaryKey(note.footNotePrimaryKey));
                Assert.Equal((recipient.userEmail, string.Empty), (status.userEmail, status.userName));
                Assert.Equal(string.Empty, Assert.Single(FFNDB.getActiveNoteStatuseForNote(note.footNotePrimaryKey)).name);
                // The recipient was also stored as a pending participant, and it reads back once
                // with an empty name.
                Assert.Equal((recipient.userEmail, string.Empty), (FFNDB.getPendingParticipants(note.conversationKey).Select(p => (p.userEmail, p.name)).Single()));
            }
            finally
            {
                // Cleanup removes the note and its status rows, then the pending participants of
                // the conversation.
                FFNDB.deleteActiveNote(note.footNotePrimaryKey);
                FFNDB.deletePendingNoteParticipants(note.conversationKey);
            }
        }

        // storeStatusToPendingTable bound four values, in another order, to the seven of insertPendingStatus: nothing was stored.
        [Fact]
        public void NoteStatusStoredAsPendingIsListedWithItsUserAndNote()
        {
            // The pending status uses user key 4242 and Terminating, which are the filter and the
            // delete keys used below.
            var status = new NoteStatus { draderioUserFK = 4242, footNoteFK = Key(), userEmail = "pending-" + Key() + "@example.com", userName = "Pat", statusType = (int)StatusTypes.Terminating };
            FFNDB.storeStatusToPendingTable(status);
            try
            {
                // getPendingStatusList filters by status type. Each result carries footNoteFK as
                // footNotePrimaryKey and draderioUserFK as userPrimaryKey.
                var read = Assert.Single(FFNDB.getPendingStatusList(StatusTypes.Terminating), p => p.footNotePrimaryKey == status.footNoteFK);
                Assert.Equal((4242L, status.userEmail, "Pat"), (read.userPrimaryKey, read.userEmail, read.userName));
            }
            finally { FFNDB.deletePendingTerminateStatus(4242, status.footNoteFK); }
        }

        // The note-and-user overload ran the email-and-conversation statement, so it deleted nothing.
        [Fact]
        public void DeliveryStatusOfOneRecipientIsDeletedByNoteAndUserKey()
        {
            var note = NewNote("two-" + Key());
            // Two recipients share the conversation, with user keys 11 and 12.
            var recipients = new List<AddUserResponse> { new AddUserResponse { conversationKey = note.conversationKey, userEmail = "r1-" + Key() + "@example.com", userPrimaryKey = 11 },
                                                          new AddUserResponse { conversationKey = note.conversationKey, userEmail = "r2-" + Key() + "@example.com", userPrimaryKey = 12 } };
            FFNDB.saveOriginalNote(new StartConversationResponse(note), recipients, (int)StatusTypes.WaitingSending, false);
            try
            {
                // Only user 11's delivery status is deleted, so the status of user 12 must remain
                // as the single row.
                FFNDB.deleteUserActiveNoteDeliveryStatus(note.footNotePrimaryKey, 11L);
                Assert.Equal(12L, Assert.Single(FFNDB.getNoteStatusFromNotePrimaryKey(note.footNotePrimaryKey)).draderioUserFK);
            }
            finally { FFNDB.deleteActiveNote(note.footNotePrimaryKey); }
        }
    }
}
