using System;
using Android.App;
using Android.Runtime;
using Android.Content;
using Android.OS;
using System.Threading.Tasks;

namespace DorlaFen.Droid
{
    [Application(Icon = "@drawable/ic_launcher")]
    public class MainApplication : Application, Application.IActivityLifecycleCallbacks
    {
        /// <summary>
        /// Set to 1 on a start with a signed-in user when it is 0 or the hub is not connected (a
        /// logout disconnects it). It falls only when a stop leaves the process out of the
        /// foreground, never below 0, and reaching 0 disconnects.
        /// </summary>
        private int activityCntr = 0;
        public MainApplication(IntPtr handle, JniHandleOwnership transer)
          :base(handle, transer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            RegisterActivityLifecycleCallbacks(this);
            new Anlaytics(this);
            
        } 

        public override void OnTerminate()
        {
            base.OnTerminate();
            UnregisterActivityLifecycleCallbacks(this);
        }


        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            // Create, start and resume all set the current activity, so the plugin follows the
            // screen in front.
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityDestroyed(Activity activity)
        {
        }

        public void OnActivityPaused(Activity activity)
        {
        }

        public void OnActivityResumed(Activity activity)
        {     
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }

        public void OnActivityStarted(Activity activity)
        {            
           Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
            if ((activityCntr == 0 || !FFNHRLayer.SigR.isSigRConnected()) && Utils.currentUser != null)
            {
                // Connects off the UI thread without waiting. Errors are swallowed, and the
                // counter is set even if the connect fails.
                Task.Run(async () =>
                {
                    try
                    {
                        await FFNHRLayer.SigR.signalRConnect(Utils.currentUser);
                    }
                    catch(Exception e)
                    {
                        
                    }
                });
                activityCntr = 1;
            }
        }

        public void OnActivityStopped(Activity activity)
        {
            /*
            * If the last component of our application has gone out of focus, the RunningAppProcessInfo.Importance will be
            * Importance.Background (i.e equals 400) representing that the app is in background.
            */

            ActivityManager.RunningAppProcessInfo myProcess = new ActivityManager.RunningAppProcessInfo();
            ActivityManager.GetMyMemoryState(myProcess);
            // Only a stop that leaves the process below foreground importance counts; a stop while
            // the app stays in the foreground is ignored.
            if (myProcess.Importance != Importance.Foreground && activityCntr > 0)
            {                
                activityCntr--;
                if (activityCntr == 0)
                { 
                    FFNHRLayer.SigR.signalRDisconnect();
                }
            }


        }
    }
}
