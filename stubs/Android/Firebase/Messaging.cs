// Stand-in for Xamarin.Firebase.Messaging (Firebase.Messaging): the service that receives data messages, and the message.
using System.Collections.Generic;
using Android.App;

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }
    }

    public sealed class RemoteMessage : Java.Lang.Object
    {
        internal RemoteMessage(string from, IDictionary<string, string> data)
        {
            From = from;
            Data = data;
        }

        public string From { get; }
        public IDictionary<string, string> Data { get; }
    }
}
