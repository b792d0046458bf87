/*
 * Settings screen that shows the signed-in user's name, email and stored password, allows editing
 * name and password, and offers logout. Editing either field enables the accept button. Accept
 * checks that name and password are non-empty, then sends a CurrentUser built from the fields and
 * FFNDB's stored keys to API.editUserRegistration on a worker thread. HUD and toast feedback is
 * posted back to the UI thread; on success the accept button is disabled and dimmed again.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using static Android.App.TimePickerDialog;
using FFNHRLayer;
using Android.Views;
using Android.Content;
using Android.Speech;
using System.Threading.Tasks;

namespace DorlaFen.Droid
{
   [Activity(Label = "appSettingsActivity", Theme = "@style/MainNoTitleSettings", ScreenOrientation = ScreenOrientation.Portrait)]
    public class appSettingsActivity : baseActivity
    {

        private TextView txtName;
        private TextView txtEmailAddress;
        private TextView txtPassword;
        /// <summary>
        /// Passed as the progress argument to every HUD this screen shows; nothing here changes it
        /// from -1.
        /// </summary>
        private int progressUpdate = -1;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.appSettings);

            this.changeTitle(this.Resources.GetString(Resource.String.appSettingsTitle));

            txtName = FindViewById<TextView>(Resource.Id.txtName);
            txtEmailAddress = FindViewById<TextView>(Resource.Id.txtEmailAddress);
            txtPassword = FindViewById<TextView>(Resource.Id.txtPassword);


            // Without a current user, the fields keep their layout defaults.
            if (Utils.currentUser != null)
            {


                if (txtName != null)
                {


                    txtName.Text = Utils.currentUser.name;
                }

                if (txtEmailAddress != null)
                {


                    txtEmailAddress.Text = Utils.currentUser.userName;
                    FindViewById<TextView>(Resource.Id.txtEmailAddressLogged).Text = txtEmailAddress.Text;
                }

                if (txtPassword != null)
                {
                    // The password shown comes from the local store, not from Utils.currentUser.
                    txtPassword.Text = FFNDB.getUserPassword();
                }


            }

            // These handlers are attached after the initial values are filled in, so populating
            // the fields does not enable accept; only later edits do. Email edits are not watched.
            txtName.TextChanged += delegate (object sender, Android.Text.TextChangedEventArgs e)
            {

                FindViewById(Resource.Id.acceptbtn).Enabled = true;
                FindViewById(Resource.Id.acceptbtn).SetBackgroundColor(Resources.GetColor(Resource.Color.white));
            };

            txtPassword.TextChanged += delegate (object sender, Android.Text.TextChangedEventArgs e)
            {

                FindViewById(Resource.Id.acceptbtn).Enabled = true;
                FindViewById(Resource.Id.acceptbtn).SetBackgroundColor(Resources.GetColor(Resource.Color.white));
            };


            View doneEditButton = FindViewById(Resource.Id.btnDoneEdit);
            // This button logs out instead of finishing an edit; it returns Result.Ok to the
            // caller and closes.
            doneEditButton.Click += delegate (object sender, EventArgs e)
            {

                
                API.logoutCurrentUser();
              

                SetResult(Result.Ok);
                Finish();
            

            };


            // Focus goes to the logout button rather than to a text field.
            doneEditButton.RequestFocus();

            View acceptButton = FindViewById(Resource.Id.acceptbtn);

            // Accept starts disabled and dimmed (whiteWithAlpha25) until a name or password edit
            // turns it white and enables it.
            acceptButton.Enabled = false;

            acceptButton.SetBackgroundColor(Resources.GetColor(Resource.Color.whiteWithAlpha25));
            acceptButton.Click += delegate (object sender, EventArgs e)
            {



                this.changeUserData();
            };

            FindViewById(Resource.Id.btnCancelEdit).Click += delegate (object sender, EventArgs e)
            {
                Finish();

            };

        }

        protected override void OnResume()
        {
            base.OnResume();


        }

        protected override void OnStop()
        {
            base.OnStop();




        }



        protected override void OnPause()
        {
            base.OnPause();


        }


        /// <summary>
        /// Views are looked up again before validation. An empty name or password shows a HUD
        /// message and stops before any network call.
        /// </summary>
        protected void changeUserData()
        {
            txtName = FindViewById<TextView>(Resource.Id.txtName);
            txtEmailAddress = FindViewById<TextView>(Resource.Id.txtEmailAddress);
            txtPassword = FindViewById<TextView>(Resource.Id.txtPassword);

            if (String.IsNullOrEmpty(txtName.Text))
            {

                RunOnUiThread(() =>
                {

                    this.ShowHUD("Please enter a user name.");
                });
                return;
            }

            if (String.IsNullOrEmpty(txtPassword.Text))
            {

                RunOnUiThread(() =>
                {

                    this.ShowHUD("Please enter a password.");
                });
                return;
            }

            // The network work runs on the thread pool, which is why doChangeUserData posts every
            // UI change through RunOnUiThread.
            Task.Run(async () =>
            {


                await doChangeUserData();

            });
        }


        protected async Task doChangeUserData()
        {

            bool success = false;

            try
            {
                RunOnUiThread(() => { this.ShowHUD("Updating..."); });

                CurrentUser cd = new CurrentUser();
                cd.name = txtName.Text;
                cd.password = txtPassword.Text;
                // The email is normalised before sending, for example " AbC " becomes "abc".
                cd.userName = txtEmailAddress.Text.Trim().ToLower();
                cd.userKey = FFNDB.getUserKey();
                cd.apiKey = FFNDB.getAPIKey();
                cd.userPrimaryKey = FFNDB.getUserPrimaryKey();

                cd = await API.editUserRegistration(cd);

                // Success requires a non-null reply with processing code Success and a null hex.
                // Any other reply, or any exception, leaves success false.
                if (cd != null && cd.hrResponse.processingCode == ProcessingCode.Success && cd.hrResponse.hex == null)
                {

                    success = true;

                }
            }
            catch (Exception ex)
            {


            }
            finally
            {



                // The finally block always dismisses the HUD and reports the outcome. Exceptions
                // while posting those UI updates are swallowed.
                try
                {
                    RunOnUiThread(() => { this.DismissHUD(); });

                    if (!success)
                    {
                        RunOnUiThread(() =>
                        {
                            Toast.MakeText(this, "The update failed.", ToastLength.Long).Show();
                        });
                    }
                    else
                    {
                        // On success the accept button returns to its disabled, dimmed state until
                        // the next edit.
                        RunOnUiThread(() =>
                        {
                            View view = FindViewById(Resource.Id.acceptbtn);

                            view.Enabled = false;
                            view.SetBackgroundColor(Resources.GetColor(Resource.Color.whiteWithAlpha25));
                            Toast t = Toast.MakeText(this, "Update complete.", ToastLength.Long);
                            t.SetGravity(GravityFlags.CenterVertical, 0, 0);
                            t.Show();

                        });
                    }

                }
                catch (Exception ex)
                {



                }


            }






        }
        /// <summary>
        /// Shows the shared AndHUD overlay with the given text, progress -1 and a clear mask, and
        /// routes a cancel to cancelDownload.
        /// </summary>
        private void ShowHUD(string displayString)
        {



            AndroidHUD.AndHUD.Shared.Show(this, displayString, progressUpdate, AndroidHUD.MaskType.Clear, null, null, true, delegate

            {
                cancelDownload();

            });




        }

        private void cancelDownload()
        {


        }

        /// <summary>
        /// Hides whatever AndHUD.Shared is showing; doChangeUserData calls it via RunOnUiThread
        /// because it runs off the UI thread.
        /// </summary>
        private void DismissHUD()
        {
            AndroidHUD.AndHUD.Shared.Dismiss();
        }

    }
}
