// Stand-in helper (no Firebase counterpart): the phone's FCM token and delivery of the pushes queued for it on the server (DORLAFEN_PUSH_URL).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using Android.Stub;
using Firebase.Iid;
using Firebase.Messaging;

namespace Firebase.Stub
{
    public static class Push
    {
        static readonly HttpClient http = new HttpClient();
        static readonly object tokenLock = new object();

        static string TokenPath => Path.Combine(Host.DataDir, ".firebase-token");

        // The token kept in the phone's data folder, made on first use.
        public static string Token
        {
            get
            {
                lock (tokenLock)
                {
                    if (!File.Exists(TokenPath)) File.WriteAllText(TokenPath, Guid.NewGuid().ToString("N"));
                    return File.ReadAllText(TokenPath).Trim();
                }
            }
        }

        // Called by the Host once the Application exists: on the phone's first start the token is new, so the app's instance-ID service hears of it.
        public static void Start()
        {
            if (File.Exists(TokenPath)) return;
            _ = Token;
            Host.Background(() => Create<FirebaseInstanceIdService>().OnTokenRefresh());
        }

        // Drains this phone's push queue on the server and hands each message to the app's messaging service (off the UI thread, as Firebase does). Returns how many.
        public static int DeliverQueued()
        {
            string baseUrl = Environment.GetEnvironmentVariable("DORLAFEN_PUSH_URL") ?? "http://127.0.0.1:5080";
            string json = http.GetStringAsync(baseUrl.TrimEnd('/') + "/push/" + Uri.EscapeDataString(Token)).GetAwaiter().GetResult();
            List<Dictionary<string, string>> messages = JsonSerializer.Deserialize<List<Dictionary<string, string>>>(json);
            if (messages.Count > 0)
                Host.Background(() =>
                {
                    FirebaseMessagingService service = Create<FirebaseMessagingService>();
                    foreach (Dictionary<string, string> data in messages)
                        service.OnMessageReceived(new RemoteMessage(null, data));
                });
            return messages.Count;
        }

        static T Create<T>() where T : Android.App.Service
        {
            Type type = Host.AppAssembly.GetTypes().First(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract);
            T service = (T)Activator.CreateInstance(type, true);
            service.OnCreate();
            return service;
        }
    }
}
