using System.Collections.Specialized;
using DorlaFen.Droid;
using DorraVio;
using FFNHRLayer;
using Xunit;

namespace DorlaFen.Tests
{
    // The backend jobs: the login screen against the server (second phones), and API's record, file, status, team and feedback calls.
    [Collection("app")]
    public class BackendTests
    {
        static string NewEmail() => "u" + Guid.NewGuid().ToString("N").Substring(0, 12) + "@example.com";

        // Types the lines and returns all they printed (a toast shows once, on the screen printed next after it).
        static string Do(PhoneProcess phone, params string[] lines) => string.Concat(lines.Select(phone.Do));

        /// <summary>
        /// Opens the login tab, fills both fields and submits. Callers mostly read phone.Screen
        /// afterwards and use the returned text only when they need a toast.
        /// </summary>
        static string Login(PhoneProcess phone, string email, string password) =>
            Do(phone, "tap btnTabLogin", "type editUsername " + email, "type editPassword " + password, "tap btnLogin", "wait");

        [Fact]
        public void RegisteredAddressLogsInOnAnotherPhone()
        {
            var email = NewEmail();
            // Phone a is disposed before phone b is created. Since b is a separate new phone,
            // reaching MainActivity there depends on the server holding a's registration.
            using (var a = new PhoneProcess().Register("Reg", email))
                Assert.StartsWith("[MainActivity]", a.Screen);
            using var b = new PhoneProcess();
            Login(b, email, "password1");
            Assert.StartsWith("[MainActivity]", b.Screen);
        }

        [Theory]
        [InlineData("register", true, "password1", "A registration already exists for this email address.")]
        [InlineData("login", true, "wrongpass1", "The email address or password is not valid.")]
        [InlineData("lookup", true, null, "We’re sending you an email with your login credentials.")]
        [InlineData("lookup", false, null, "No registration exists for this email address.")]
        public void LoginScreenShowsTheServersAnswer(string action, bool registered, string password, string toast)
        {
            // For a registered case the address is this process's own user, which
            // AppFixture.SignedIn creates once. For an unregistered case it is a fresh address.
            // Either way a second, unsigned phone is used so that its login screen appears.
            var email = registered ? AppFixture.SignedIn() : NewEmail();
            using var phone = new PhoneProcess();
            // The default arm covers "lookup": it switches to forgot-password mode, types only the
            // email and submits with the same button.
            var screens = action switch
            {
                "register" => Do(phone, "tap btnTabRegister", "type editName Again", "type editUsername " + email, "type editPassword " + password, "tap btnLogin", "wait"),
                "login" => Login(phone, email, password),
                _ => Do(phone, "tap btnTabLogin", "tap btnForgotPassword", "type editUsername " + email, "tap btnLogin", "wait"),
            };
            // The phone stays on the login screen in every case, and only the toast text differs.
            Assert.StartsWith("[LoginActivity]", phone.Screen);
            Assert.Contains("toast \"" + toast + "\"", screens);
            // A registered address must appear among the server's sent credential lookups, and an
            // unknown address must not.
            if (action == "lookup") Assert.Equal(registered, Server.Records.LoginLookupsSent.Contains(email));
        }

        [Fact]
        public void EditedNameIsStoredOnTheServerAndShownAfterLoginElsewhere()
        {
            var email = NewEmail();
            using (var a = new PhoneProcess().Register("Before", email))
            {
                // After Register the phone is signed in, so the settings menu is reachable and the
                // name edit is sent to the server.
                Assert.Contains("toast \"Update complete.\"", Do(a, "menu settings", "type txtName After", "tap acceptbtn", "wait"));
                // Settings opened again shows the saved name; a change the server refuses (a taken email) leaves the local user as it was.
                Assert.Contains("txtName EditText \"After\"", Do(a, "tap btnCancelEdit", "menu settings"));
                // The new email is the address of this process's signed-in user, which another
                // account already holds, so the server refuses the change.
                Assert.Contains("toast \"The update failed.\"", Do(a, "type txtEmailAddress " + AppFixture.SignedIn(), "type txtPassword refused1", "tap acceptbtn", "wait"));
                // Reopened settings still show password1, the registered value, and not the
                // refused "refused1".
                Assert.Contains("txtPassword EditText \"password1\"", Do(a, "tap btnCancelEdit", "menu settings"));
                Assert.StartsWith("[LoginActivity]", a.Do("tap btnDoneEdit"));
            }
            // Only phone a changed the name, so "After" on phone b can only have come from the
            // server.
            using var b = new PhoneProcess();
            Login(b, email, "password1");
            Assert.Contains("txtName EditText \"After\"", b.Do("menu settings"));
        }

        /// <summary>
        /// Runs once with a synchronous file upload and once with an asynchronous one.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task FootnoteFileIsDownloadedBackToTheSameBytes(bool fileUploadAsync)
        {
            AppFixture.SignedIn();
            // The file is 5000 random bytes, so a truncated or altered download would not compare
            // equal.
            var bytes = new byte[5000];
            Random.Shared.NextBytes(bytes);
            var note = NewPictureNote(Path.Combine(API.getNotePath(), Guid.NewGuid().ToString("N") + ".jpg"));
            File.WriteAllBytes(note.footNoteFile, bytes);

            // addNote writes its result into the note itself: hrResponse, thumbnailURL and
            // fileURL.
            await API.addNote(note, new ServiceRequestOptions { fileUploadAsync = fileUploadAsync });
            Assert.Null(note.hrResponse.hex);
            Assert.Equal(0, note.hrResponse.processingCode);
            Assert.NotNull(note.thumbnailURL);
            // Reading the record back by primary key must give the same file URL the upload set.
            var stored = await API.getFootNoteByPK(note.footNotePrimaryKey);
            Assert.Equal(note.fileURL, stored.fileURL);

            // An async upload lands after the record: its file has no metadata (code 9) until then.
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while ((await API.getNoteFileMetadata(note.fileURL)).hrResponse.processingCode != 0 && DateTime.UtcNow < deadline) await Task.Delay(50);
            // The download is written under getNotePath with the note's fileNameFull, which the
            // comparison below reads.
            var download = await API.downloadNoteToFile(note, null, CancellationToken.None);
            Assert.Null(download.hex);
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(API.getNotePath(), note.fileNameFull)));
        }

        [Fact]
        public async Task TaskReadFromItsServerRecordIsRenamedThere()
        {
            AppFixture.SignedIn();
            var note = NewPictureNote(Path.Combine(API.getNotePath(), Guid.NewGuid().ToString("N") + ".jpg"));
            // The file must exist before addNote. FootnoteWhoseFileIsGoneFailsWithFileNotFound
            // shows what happens when it does not.
            File.WriteAllBytes(note.footNoteFile, new byte[100]);
            await API.addNote(note, new ServiceRequestOptions());
            var stored = await API.getFootNoteByPK(note.footNotePrimaryKey);
            // The rename is made on the copy read from the server, not on the local note, so
            // editNoteName works from server data.
            stored.footNoteName = "Renamed";
            Assert.Equal(0, (await API.editNoteName(stored)).hrResponse.processingCode);
            Assert.Equal("Renamed", (await API.getFootNoteByPK(note.footNotePrimaryKey)).footNoteName);
        }

        [Fact]
        public async Task FootnoteWhoseFileIsGoneFailsWithFileNotFound()
        {
            AppFixture.SignedIn();
            var note = NewPictureNote(Path.Combine(API.getNotePath(), Guid.NewGuid().ToString("N") + ".jpg"));
            // No file was written at this path, so the upload cannot read one.
            await API.addNote(note, new ServiceRequestOptions());
            // processPendingNotes drops a note whose file is gone by this inner exception's type.
            Assert.IsType<FileNotFoundException>(note.hrResponse.hex?.InnerException);
            // Code 9 shows the failed upload also left no record on the server.
            Assert.Equal(9, (await API.getFootNoteByPK(note.footNotePrimaryKey)).hrResponse.processingCode);
        }

        [Fact]
        public async Task StatusIsUpsertedOnceAndFoundBySearch()
        {
            AppFixture.SignedIn();
            var userFK = FFNDB.getUser().userPrimaryKey;
            var footNoteFK = Guid.NewGuid().ToString("N");
            // The note key is new, so before any update the status lookup returns code 9.
            Assert.Equal(9, (await API.getStatus(userFK, footNoteFK)).hrResponse.processingCode);

            Assert.Equal(0, (await API.updateStatus(userFK, footNoteFK, StatusTypes.Accepted, true)).hrResponse.processingCode);
            // The second update for the same user and note replaces the first status. getStatus
            // below then returns Completed and not Accepted.
            var second = await API.updateStatus(userFK, footNoteFK, StatusTypes.Completed, true);
            Assert.Equal(0, second.hrResponse.processingCode);
            Assert.Null(second.hrResponse.hex);

            var found = await API.getStatus(userFK, footNoteFK);
            Assert.Equal(0, found.hrResponse.processingCode);
            Assert.Equal((int)StatusTypes.Completed, found.statusType);
            Assert.Equal(footNoteFK, found.footNoteFK);
            // The stored date is compared with the one returned by the second update, allowing up
            // to one second of difference.
            Assert.True(Math.Abs((found.statusDate - second.statusDate).TotalSeconds) < 1);
        }

        [Fact]
        public async Task TeamIsFoundByItsTeamIdAndItsMemberListedThenHidden()
        {
            AppFixture.SignedIn();
            var owner = FFNDB.getUser();
            var team = await API.saveTeam(new Team
            {
                teamName = "Team " + Guid.NewGuid().ToString("N"), teamDescription = "d", teamID = Utilities.GetUniqueKey(6, true),
                teamOwnerPK = owner.userPrimaryKey, editKey = Guid.NewGuid().ToString("N"), teamOwnerUserKey = owner.userKey,
            });
            Assert.Equal(0, team.hrResponse.processingCode);
            // The server assigns teamPK and returns it on the saved team.
            Assert.True(team.teamPK > 0);

            var found = await API.getTeamFromTeamID(team.teamID);
            Assert.Equal((team.teamPK, team.teamName, team.editKey), (found.teamPK, found.teamName, found.editKey));

            var member = await API.saveTeamMember(new TeamMember
            {
                memberEmail = NewEmail(), memberName = "Member", teamFK = team.teamPK, memberFK = owner.userPrimaryKey + 1000,
                visibility = (int)MainActivity.TeamMemberIsVisible.Visible, editKey = Guid.NewGuid().ToString("N"),
            });
            Assert.Equal(0, member.hrResponse.processingCode);
            // Exactly one member is visible right after saving.
            var listed = Assert.Single((await API.getTeamMembersFromTeamPK(team.teamPK)).teamMembers);
            Assert.Equal((member.memberEmail, member.teamMembersFK), (listed.memberEmail, listed.teamMembersFK));

            // Once hidden, the member drops out of the visible-members call, which returns code 9.
            // getAllTeamMembersFromTeamPK still lists the member with the Hidden value.
            Assert.True(await API.updateTeamMemberVisibility(listed, MainActivity.TeamMemberIsVisible.Hidden));
            Assert.Equal(9, (await API.getTeamMembersFromTeamPK(team.teamPK)).hrResponse.processingCode);
            var all = Assert.Single((await API.getAllTeamMembersFromTeamPK(team.teamPK)).teamMembers);
            Assert.Equal((int)MainActivity.TeamMemberIsVisible.Hidden, all.visibility);
        }

        [Fact]
        public async Task FeedbackIsStoredWithTheSender()
        {
            var email = AppFixture.SignedIn();
            var text = "feedback " + Guid.NewGuid();
            await API.sendFeedback(text);
            // Read back through the client: a key update with no fields finds the record (code 9 if none).
            var stored = await HotRiot.getHotRiotInstance.submitKeyUpdateRecord("feedback", "feedback", text, new NameValueCollection());
            Assert.Equal(0, stored.getResultCode());
            // getFieldInfo returns an array of values, and the sender's email is its first entry.
            Assert.Equal(email, stored.getInsertData().getFieldInfo("userEmail")[0]);
        }

        /// <summary>
        /// Builds a picture note as the app would, with new conversation and primary keys, owned by
        /// the signed-in user and expiring one day after posting. It does not create the file at
        /// path; callers write it themselves when the test needs it.
        /// </summary>
        static Note NewPictureNote(string path)
        {
            var user = FFNDB.getUser();
            var note = Utilities.createPictureNote(path, "caption", null, Utilities.oneDayInMillies, FootNoteSubType.Default, 0, "");
            note.conversationKey = Guid.NewGuid().ToString("N");
            note.footNotePrimaryKey = Guid.NewGuid().ToString("N");
            note.userPrimaryKey = user.userPrimaryKey;
            note.userKey = user.userKey;
            note.fromUserName = user.name;
            note.datePosted = DateTime.UtcNow;
            note.expirationDate = note.datePosted.AddDays(1);
            return note;
        }
    }
}
