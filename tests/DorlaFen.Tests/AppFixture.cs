// Starts the server stand-in on a free loopback port, points the app's settings at it and starts one phone in this process.
using System.Net;
using System.Net.Sockets;
using Android.Stub;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorlaFen.Tests
{
    public sealed class AppFixture : IDisposable
    {
        public static readonly string Url;
        public static readonly string Home;
        static readonly object started = Start(out Url, out Home);

        static object Start(out string url, out string home)
        {
            var l = new TcpListener(IPAddress.Loopback, 0); l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop();
            url = "http://127.0.0.1:" + port;
            home = Path.Combine(Path.GetTempPath(), "dorlafen-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            foreach (var (k, v) in Settings(url, home)) Environment.SetEnvironmentVariable(k, v);
            var app = Server.ServerHost.Start(url);
            return app;
        }

        // The environment a phone runs with: its own HOME and the settings that point the app at the server.
        public static Dictionary<string, string> Settings(string url, string home) => new()
        {
            ["HOME"] = home,
            ["DORLAFEN_HUB_URL"] = url + "/signalr",
            ["DORLAFEN_BUNDLE_URL"] = url + "/bundle",
            ["DORLAFEN_HOTRIOT_URL"] = url,
            ["DORLAFEN_PUSH_URL"] = url,
            ["AWS_ENDPOINT_URL_SNS"] = url,
        };

        public AppFixture() { _ = started; }

        // The phone in this process, started once (MainApplication, then the MainLauncher activity).
        public static string Phone(string line = null)
        {
            lock (typeof(AppFixture))
            {
                // The phone waits for the thread pool to be quiet: the runner's own busy threads are not the app's.
                ThreadPool.GetAvailableThreads(out var avail, out _); ThreadPool.GetMaxThreads(out var max, out _);
                Host.OtherBusyThreads = max - avail - (Thread.CurrentThread.IsThreadPoolThread ? 1 : 0);
                if (Host.Application == null) Device.Phone.Start();
            }
            return line == null ? Device.Phone.Execute("show") : Device.Phone.Execute(line);
        }

        // Registers this process's phone user through the login screen once; later calls find it signed in.
        public const string Email = "tester@example.com", Name = "Tester", Password = "password1";
        public static string SignedIn()
        {
            if (Phone().StartsWith("[LoginActivity]"))
                foreach (var line in new[] { "tap btnTabRegister", "type editName " + Name, "type editUsername " + Email, "type editPassword " + Password, "tap btnLogin", "wait" })
                    Phone(line);
            Assert.StartsWith("[MainActivity]", Phone());
            return Email;
        }

        // Polls until done holds, for at most ms; false when it never did.
        public static bool Until(Func<bool> done, int ms = 20000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(ms);
            while (!done())
            {
                if (DateTime.UtcNow > end) return false;
                Thread.Sleep(200);
            }
            return true;
        }

        public void Dispose() { }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture> { }
}
