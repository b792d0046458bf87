// Stand-in for Mono.Android's Android.Net (Uri, ConnectivityManager, NetworkInfo): network state is the Host's up/down switch.
using System;
using Android.OS;
using Android.Stub;

namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object, IParcelable
    {
        public abstract string Scheme { get; }
        public abstract string Path { get; }
        public abstract string Authority { get; }
        public string LastPathSegment => System.IO.Path.GetFileName(Path);
        public static Uri Parse(string uriString) => new StringUri(uriString);
        public static Uri FromFile(Java.IO.File file) => new StringUri("file://" + file.AbsolutePath);
        public override bool Equals(object obj) => obj is Uri u && u.ToString() == ToString();
        public override int GetHashCode() => ToString().GetHashCode();

        sealed class StringUri : Uri
        {
            readonly string text;
            public StringUri(string text) { this.text = text; }
            /// <summary>
            /// Only a scheme followed by "://" is found, while Android's Uri also takes forms such
            /// as "mailto:x".
            /// </summary>
            int SchemeEnd => text.IndexOf("://", StringComparison.Ordinal);
            public override string Scheme => SchemeEnd < 0 ? null : text.Substring(0, SchemeEnd);
            string Rest => SchemeEnd < 0 ? text : text.Substring(SchemeEnd + 3);
            public override string Authority => SchemeEnd < 0 ? null : (Rest.IndexOf('/') < 0 ? Rest : Rest.Substring(0, Rest.IndexOf('/')));
            /// <summary>
            /// Any query or fragment stays in Path here, where Android's getPath drops them.
            /// </summary>
            public override string Path => SchemeEnd < 0 ? text : (Rest.IndexOf('/') < 0 ? "" : System.Uri.UnescapeDataString(Rest.Substring(Rest.IndexOf('/'))));
            public override string ToString() => text;
        }
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        public const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";
        public NetworkInfo ActiveNetworkInfo => Host.NetworkUp ? new NetworkInfo() : null;
        public NetworkInfo GetNetworkInfo(ConnectivityType networkType) => Host.NetworkUp && networkType == ConnectivityType.Wifi ? new NetworkInfo() : null;
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected => Host.NetworkUp;
        public bool IsConnectedOrConnecting => Host.NetworkUp;
        public bool IsAvailable => Host.NetworkUp;
        public ConnectivityType Type => ConnectivityType.Wifi;
        public NetworkInfo.State GetState() => Host.NetworkUp ? State.Connected : State.Disconnected;
        public enum State { Connecting = 0, Connected = 1, Suspended = 2, Disconnecting = 3, Disconnected = 4, Unknown = 5 }
    }

    public enum ConnectivityType { Mobile = 0, Wifi = 1, Ethernet = 9 }
}
