using Android.App;
using Android.Content;
using Android.Net;

namespace DorlaFen.Droid
{
    /// <summary>
    /// After a send failed, waits for the network to come back, then asks the download manager for
    /// the backend's address; DownloadManagerReciver runs TaskResendNoteAlarm when the download
    /// whose id is kept here ends.
    /// </summary>
    static class ConnectionChangeService
    {
        public static long connectivityChangeDownloadManagerReferenceID = -1;
        private static readonly object hookLock = new object();
        private static ConnectivityChangeReceiver connectivityChangeReceiver;

        /// <summary>
        /// Listens once; further calls while listening change nothing.
        /// </summary>
        public static void hookConnectivityChangeListener()
        {
            lock (hookLock)
            {
                if (connectivityChangeReceiver != null)
                    return;
                connectivityChangeReceiver = new ConnectivityChangeReceiver();
                Application.Context.RegisterReceiver(connectivityChangeReceiver, new IntentFilter(ConnectivityManager.ConnectivityAction));
            }
        }

        class ConnectivityChangeReceiver : BroadcastReceiver
        {
            public override void OnReceive(Context context, Intent intent)
            {
                NetworkInfo networkInfo = ((ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService)).ActiveNetworkInfo;
                if (networkInfo == null || !networkInfo.IsConnected)
                    return;
                lock (hookLock)
                {
                    Application.Context.UnregisterReceiver(this);
                    connectivityChangeReceiver = null;
                    DownloadManager downloadManager = (DownloadManager)Application.Context.GetSystemService(Context.DownloadService);
                    connectivityChangeDownloadManagerReferenceID = downloadManager.Enqueue(new DownloadManager.Request(Android.Net.Uri.Parse(DorraVio.HotRiot.serviceURL)));
                }
            }
        }
    }
}
