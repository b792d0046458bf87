// Live delivery: tasks and confirmations between the in-process phone (the sender) and a second phone, over the SignalR hub or SNS and push.
using System.Reflection;
using DorlaFen.Droid;
using FFNHRLayer;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.Data.Sqlite;
using Xunit;
using static DorlaFen.Tests.AppFixture;

namespace DorlaFen.Tests
{
    // The recipient: one phone process, registered once for this class.
    public sealed class RecipientPhone : IDisposable
    {
        public readonly string Email = "bob-" + Guid.NewGuid().ToString("N") + "@example.com";
        public PhoneProcess Phone;
        public RecipientPhone() { Phone = new PhoneProcess().Register("Bob", Email); }
        public void Dispose() => Phone.Dispose();
    }

    [Collection("app")]
    public class LiveDeliveryTests : IClassFixture<RecipientPhone>
    {
        readonly RecipientPhone bob;
        public LiveDeliveryTests(RecipientPhone bob) { this.bob = bob; AppFixture.SignedIn(); Assert.True(Until(HubUp)); }

        [Fact]
        public void TaskSentFromTheScreensReachesTheOtherPhoneOverTheHubAndIsConfirmed()
        {
            string caption = "Hub task " + Guid.NewGuid().ToString("N");
            foreach (var line in new[] { "tap Assign", "tap buttonCreateManagingFootnote", "type recipientSearchEditText " + bob.Email, "tap recipientCheckbox",
                                         "tap selectedRecipientsTextView", "type taskCaptionEditText " + caption, "tap createTaskSend", "wait" })
                AppFixture.Phone(line);

            Assert.True(Until(() => StatusOf(caption, bob.Email) == (long)StatusTypes.Delivered));
            Assert.Contains("textViewStatus TextView \"Delivered\"", Row(AppFixture.Phone("tap Assign"), caption));
            Assert.Contains("New task", bob.Phone.Do("notifications"));
            Assert.Contains('"' + caption + '"', TaskScreenTests.Open(bob.Phone.Do, caption));
        }

        [Fact]
        public void SignalRPushReachesTheTargetUsersConnection()
        {
            var received = new TaskCompletionSource<string>();
            using var other = new HubConnection(AppFixture.Url + "/signalr", new Dictionary<string, string> { ["userName"] = bob.Email });
            other.CreateHubProxy("MainHub").On<string>("postMessage", m => received.TrySetResult(m));
            other.Start().Wait(10000);

            string payload = "payload " + Guid.NewGuid().ToString("N");
            SigR.signalRPush(bob.Email, payload);
            Assert.True(received.Task.Wait(10000));
            Assert.Equal(payload, received.Task.Result);
        }

        [Fact]
        public void WithTheHubUnreachableTheTaskAndItsConfirmationGoThroughSnsAndPush()
        {
            string caption = "Push task " + Guid.NewGuid().ToString("N");
            SigR.signalRDisconnect();
            try
            {
                API.createTextAudioNote(3600000, new List<string> { bob.Email }, caption, null, 0, "");
                Assert.True(Until(() => !bob.Phone.Do("push").StartsWith("delivered 0")));
                Assert.True(Until(() => !AppFixture.Phone("push").StartsWith("delivered 0")));
                Assert.True(Until(() => StatusOf(caption, bob.Email) == (long)StatusTypes.Delivered));
                Assert.Contains(caption, TaskScreenTests.Open(bob.Phone.Do, caption));
            }
            finally { SigR.signalRConnect(Utils.currentUser).Wait(); }
        }

        // A task sent while the other phone is off is held in transit on the server; the phone finds it when it connects again, without a push.
        [Fact]
        public void TaskSentWhileTheOtherPhoneIsOffReachesItWhenItStartsAgain()
        {
            string caption = "Offline recipient " + Guid.NewGuid().ToString("N");
            bob.Phone.Dispose();
            API.createTextAudioNote(3600000, new List<string> { bob.Email }, caption, null, 0, "");
            Assert.True(Until(() => !FFNDB.getPendingNotes().Exists(n => n.caption == caption)));
            bob.Phone = new PhoneProcess(bob.Phone.Home);
            Assert.True(Until(() => StatusOf(caption, bob.Email) == (long)StatusTypes.Delivered));
            Assert.Contains('"' + caption + '"', TaskScreenTests.Open(bob.Phone.Do, caption));
        }

        // Each run of the pending sends takes a lock that does not wait; a run that ends on another thread than it began on must still free it, or no later send leaves.
        [Fact]
        public void EverySendLeavesThePendingTableAndFreesItsLock()
        {
            object gate = typeof(API).GetField("processPendingLock", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            for (int i = 0; i < 2; i++)
            {
                string caption = "Queued task " + i + " " + Guid.NewGuid().ToString("N");
                API.createTextAudioNote(3600000, new List<string> { bob.Email }, caption, null, 0, "");
                Assert.True(Until(() => StatusOf(caption, bob.Email) == (long)StatusTypes.Delivered && !FFNDB.getPendingNotes().Exists(n => n.caption == caption)), "send " + i);
                Assert.True(Until(() => { if (!Monitor.TryEnter(gate)) return false; Monitor.Exit(gate); return true; }), "lock after send " + i);
            }
        }

        // An Alexa note holds its lock across the server lookup; a run that resumes on another thread must still free it.
        [Fact]
        public void EveryAlexaNoteFreesItsLock()
        {
            MethodInfo process = typeof(SigR).GetMethod("processAlexaNote", BindingFlags.NonPublic | BindingFlags.Static);
            for (int i = 0; i < 2; i++)
            {
                var data = new Dictionary<string, string> { ["footNotePK"] = Guid.NewGuid().ToString(), ["footNoteType"] = ((int)FootNoteType.ZERO_USER_TYPE).ToString() };
                var run = Task.Run(() => (Task<bool>)process.Invoke(null, new object[] { data }));
                Assert.True(run.Wait(5000), "note " + i);
                Assert.False(run.Result);   // no such note on the server
            }
        }

        // With the hub down a confirmation goes by push to each of the user's endpoints; a removed one ended the loop before the next.
        [Fact]
        public void PushFallbackReachesTheUsersDeviceListedAfterARemovedEndpoint()
        {
            var endpoints = new List<string> { "arn:aws:sns:us-east-1:000000000000:endpoint/GCM/removed/" + Guid.NewGuid().ToString("N") };
            endpoints.AddRange(API.getDeviceIDFromEmailAddress(bob.Email).Result.androidDeviceID);
            SigR.signalRDisconnect();
            try
            {
                SigR.sendDeliveryConfirmationAsync(new SigRDeliveryPacket(AppFixture.Email, endpoints, null), bob.Email, "m1", Guid.NewGuid().ToString(), 0, (int)StatusTypes.Accepting).Wait();
                Assert.StartsWith("delivered 1", bob.Phone.Do("push"));
            }
            finally { SigR.signalRConnect(Utils.currentUser).Wait(); }
        }

        // The part of a list screen from the row showing this text to the next row.
        internal static string Row(string screen, string text)
        {
            int at = screen.IndexOf(text), start = screen.LastIndexOf("row ", Math.Max(at, 0)), end = screen.IndexOf("row ", at + 1);
            return at < 0 ? "" : screen.Substring(start, (end < 0 ? screen.Length : end) - start);
        }

        static bool HubUp() =>
            typeof(SigR).GetField("hubConnection", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) is HubConnection c && c.State == ConnectionState.Connected;

        // The sender's stored status for the recipient of the task with this caption, or null.
        static long? StatusOf(string caption, string email)
        {
            using var db = new SqliteConnection("Data Source=" + Path.Combine(AppFixture.Home, "Documents", "draderio") + ";Mode=ReadOnly");
            db.Open();
            var cmd = db.CreateCommand();
            cmd.CommandText = "SELECT s.statusValue FROM activeNotes n JOIN activeNoteDeliveryStatus s ON s.footNotePrimaryKey = n.footNotePrimaryKey WHERE n.caption = $c AND s.userEmail = $e";
            cmd.Parameters.AddWithValue("$c", caption);
            cmd.Parameters.AddWithValue("$e", email);
            return cmd.ExecuteScalar() as long?;
        }

    }
}
