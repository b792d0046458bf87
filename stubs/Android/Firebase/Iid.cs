// Stand-in for Xamarin.Firebase.Iid (Firebase.Iid): the instance-ID token and the service told when it changes.
using Android.App;

namespace Firebase.Iid
{
    public class FirebaseInstanceIdService : Service
    {
        public virtual void OnTokenRefresh() { }
    }

    public class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        public string Token => Firebase.Stub.Push.Token;
    }
}
