/*
 * Registers an Android service that Firebase calls when the device's push token changes, and sends
 * that token to the server for the stored user. The outcome is saved as a boolean in the default
 * shared preferences, which readTokenSaveStatus reads back, defaulting to false.
 */
using Android.App;
using FFNHRLayer;
using Firebase.Iid;
using System;
using static Android.Preferences.PreferenceManager;
using static Android.Content.ISharedPreferencesEditor;
using static Android.App.Application;

namespace DorlaFen.Droid
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]

    class TokenIDListenerService : FirebaseInstanceIdService
    {
        // Serializes savePushToken so concurrent refreshes don't interleave their server calls and
        // preference writes.
        static readonly object tokenLock = new object();

        public override void OnTokenRefresh()
        {
            savePushToken();
        }

        public static void savePushToken()
        {
            lock (tokenLock)
            {
             
                // Starts false so a missing token, missing user, failed response or thrown
                // exception is recorded as not saved.
                bool tokenSaveStatus = false;

                try
                {
                    CurrentUser cu = FFNDB.getUser();

                    if (
                        !String.IsNullOrEmpty(FirebaseInstanceId.Instance.Token) &&
                        cu != null
                    )
                    {
                        // Blocks this thread until the request finishes; its result is then read
                        // from cu.hrResponse.
                        API.updateAndroidDeviceID(cu, FirebaseInstanceId.Instance.Token).Wait();

                        if (
                            cu.hrResponse.processingCode == ProcessingCode.Success &&
                            cu.hrResponse.hex == null
                        )
                            tokenSaveStatus = true;
                    }
                }
                catch (Exception) {}

                writeTokenSaveStatus(tokenSaveStatus);
            }
        }

        public static void writeTokenSaveStatus(bool tokenSaveStatus)
        {
            var editor = GetDefaultSharedPreferences(Android.App.Application.Context).Edit();
            
            editor.PutBoolean("tokenSaveStatus", tokenSaveStatus);
            editor.Apply();
        }

        public static bool readTokenSaveStatus()
        {
            return GetDefaultSharedPreferences(Android.App.Application.Context).GetBoolean("tokenSaveStatus", false);
        }
    }
}
