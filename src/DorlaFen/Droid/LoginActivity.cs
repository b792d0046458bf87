/*
 * One screen switches among login, registration and password-reset modes, checks the entered
 * fields, and runs the chosen server call away from the UI thread. The checkType field decides
 * what the shared submit button does. The tab buttons set checkType and call showControls so the
 * visible fields match the mode. Login, Register and ResetPassword each show a HUD, await the API,
 * and then go back to the UI thread through RunOnUiThread to reach a success or failure handler. A
 * successful registration goes on into the login path. A successful login stores the user locally
 * when no local user exists, then opens MainActivity.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;

namespace DorlaFen.Droid
{
	[Activity(Label = "Task Messenger", MainLauncher = true, Icon = "@mipmap/ic_launcher", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/loginView", LaunchMode = LaunchMode.SingleInstance)]
	public class LoginActivity : AppCompatActivity
	{
		List<string> readPermissions = new List<string> { "public_profile", "email" };
		/// <summary>
		/// Holds the user built for registration or returned by login. onSuccessfulRegister reads
		/// its userName and password to log in right after registering.
		/// </summary>
		private FFNHRLayer.CurrentUser user;
		public enum CheckType
		{
			Registration,
			Login,
			PaswordLookup
		}

		/// <summary>
		/// Starts as Registration, the enum's zero value, until a tab button sets it.
		/// </summary>
		private CheckType checkType;
		private const string TAG = "LoginActivity";

		/// <summary>
		/// Passed to the HUD as its progress value. Nothing in this class assigns it, so it stays
		/// 0.
		/// </summary>
		private int progressUpdate;

		private static void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs unobservedTaskExceptionEventArgs)
		{
			// SetObserved stops the runtime from treating the faulted task's exception as
			// unhandled.
			unobservedTaskExceptionEventArgs.SetObserved();
		}

		private static void uncaughtExHandler(object sender, UnhandledExceptionEventArgs args)
		{
			var exception = (Exception)args.ExceptionObject;
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// When MainActivity is already running, this instance closes at once and skips all
			// setup below.
			if (MainActivity.appIsRunning)
			{
				Finish();
				return;
			}



			TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;
			AppDomain.CurrentDomain.UnhandledException += uncaughtExHandler;


			SetContentView(Resource.Layout.activity_login);

            int navBarHeight = getNavBarHeight();
			// The note path is the documents folder plus a trailing separator, so file names can
			// be appended directly.
			FFNHRLayer.API.setNotePath(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + Java.IO.File.SeparatorChar);

            // The database is opened before the current-user check and before any login that saves
            // a user.
            FFNHRLayer.FFNDB.initDB(Assets);

			// A user who is already known goes straight on to MainActivity. The rest of the setup
			// below still runs because there is no return here.
			if (Utils.currentUser != null)
			{
				LaunchMainActivity();
			}

			Android.Views.View loginButton = FindViewById<Button>(Resource.Id.btnLogin);
			// The shared submit button branches on checkType, and the mode values are exclusive,
			// so at most one branch runs per click.
			loginButton.Click += delegate
			{
				try
				{
					if (checkType == CheckType.Login)
					{
						EditText username = FindViewById<EditText>(Resource.Id.editUsername);
						EditText password = FindViewById<EditText>(Resource.Id.editPassword);

						// Login keeps the username's case here. Login() lowercases it later.
						ProcessLogin(username.Text.Trim(), password.Text.Trim());
					}

					if (checkType == CheckType.Registration)
                    {
                        EditText username = FindViewById<EditText>(Resource.Id.editUsername);
                        EditText password = FindViewById<EditText>(Resource.Id.editPassword);
                        EditText name = FindViewById<EditText>(Resource.Id.editName);

                        // The email is lowercased before validation, matching the lowercased
                        // username that Login sends.
                        ProcessRegister(username.Text.Trim().ToLower(), password.Text.Trim(), name.Text.Trim());
                    }

                    if (checkType == CheckType.PaswordLookup)
					{
						EditText txtEmail = FindViewById<EditText>(Resource.Id.editUsername);

						// The reset runs on a pool task. ResetPassword itself posts its HUD and
						// result handlers to the UI thread.
						Task.Run(() =>
						{
							try
							{
								ResetPassword(txtEmail.Text);
							}
							catch (Exception ex)
							{ }
						});
                    }
				}
				catch (Exception ex)
				{
					// Only exceptions thrown while this handler runs arrive here. Work already
					// handed to Task.Run or the thread pool reports its own errors.
					AndroidHUD.AndHUD.Shared.Dismiss();

					Toast toast = Toast.MakeText(this, "Login Failed", ToastLength.Long);
					toast.SetGravity(GravityFlags.Center, 0, 0);
					toast.Show();
				}
			};
			// Stays hidden until a tab button picks a mode.
			loginButton.Visibility = Android.Views.ViewStates.Invisible;

			Button buttonRegister = FindViewById<Button>(Resource.Id.btnTabRegister);
			// Each mode button sets checkType, hides itself, shows the way to the other modes, and
			// then lets showControls lay out the fields.
			buttonRegister.Click += delegate
			{
				checkType = CheckType.Registration;
				buttonRegister.Visibility = Android.Views.ViewStates.Gone;
                FindViewById<TextView>(Resource.Id.textRegister).Visibility = Android.Views.ViewStates.Gone;
                FindViewById<Button>(Resource.Id.btnTabLogin).Visibility = Android.Views.ViewStates.Visible;

                showControls();
			};


			Button buttonLogin = FindViewById<Button>(Resource.Id.btnTabLogin);
			buttonLogin.Click += delegate
			{
				checkType = CheckType.Login;
				buttonLogin.Visibility = Android.Views.ViewStates.Gone;
				FindViewById<Button>(Resource.Id.btnTabRegister).Visibility = Android.Views.ViewStates.Visible;
				FindViewById<TextView>(Resource.Id.textRegister).Visibility = Android.Views.ViewStates.Visible;

				showControls();
			};

			Button btnForgotPassword = FindViewById<Button>(Resource.Id.btnForgotPassword);
			// Forgot-password shows both tab buttons, so the user can return to login or
			// registration.
			btnForgotPassword.Click += delegate
			{
				checkType = CheckType.PaswordLookup;
				btnForgotPassword.Visibility = Android.Views.ViewStates.Gone;
				FindViewById<Button>(Resource.Id.btnTabLogin).Visibility = Android.Views.ViewStates.Visible;
				FindViewById<Button>(Resource.Id.btnTabRegister).Visibility = Android.Views.ViewStates.Visible;
				FindViewById<TextView>(Resource.Id.textRegister).Visibility = Android.Views.ViewStates.Visible;

				showControls();
			};

            if (navBarHeight > 0)
            {
                // Only a positive bar height moves the form, so devices with hardware keys keep
                // the layout as designed.
                repositionComponents(navBarHeight);
            }
        }

        private void repositionComponents(int navBarHeightInPx)
        {
            FrameLayout.LayoutParams lp = (FrameLayout.LayoutParams)FindViewById<LinearLayout>(Resource.Id.frameView).LayoutParameters;

            // Adds the bar height to the existing top margin. For example, a 40 px margin with a
            // 126 px bar gives 166 px.
            lp.TopMargin = lp.TopMargin + navBarHeightInPx;
        }

        /// <summary>
        /// Reports a height only when the device has neither a permanent menu key nor a physical
        /// Back key, which is when the system draws an on-screen bar. Otherwise it returns 0.
        /// </summary>
        public int getNavBarHeight()
        {
            int mNavBarHt = 0;

            var vc = ViewConfiguration.Get(this);
            if (vc != null && !vc.HasPermanentMenuKey && !KeyCharacterMap.DeviceHasKey(Keycode.Back))
            {
                mNavBarHt = getNavigationBarHeight();
            }
            return mNavBarHt;
        }

        private int getNavigationBarHeight()
        {
            int result = 0;
            // Looks up the platform's dimension resource by name. An id of 0 means the resource is
            // absent, and the result stays 0.
            int resourceId = Resources.GetIdentifier("navigation_bar_height", "dimen", "android");
            if (resourceId > 0)
            {
                result = Resources.GetDimensionPixelSize(resourceId);
            }
            return result;
        }


        /// <summary>
        /// The end states are as follows. Reset hides the name and tip rows and labels the button
        /// Get Password. Login shows the tip, hides the name row and shows Forgot Password.
        /// Registration shows both rows and hides Forgot Password.
        /// </summary>
        private void showControls()
		{
			Button button = FindViewById<Button>(Resource.Id.btnLogin);

            FindViewById<LinearLayout>(Resource.Id.layoutValidation).Visibility = ViewStates.Visible;

            if (checkType != CheckType.PaswordLookup)
				FindViewById<LinearLayout>(Resource.Id.layoutTip).Visibility = ViewStates.Visible;

			// This branch runs first, and the Login and Registration checks below then adjust the
			// rows that the else branch made visible.
			if (checkType == CheckType.PaswordLookup)
			{
				button.Text = "Get Password";
				button.Visibility = ViewStates.Visible;

                FindViewById<LinearLayout>(Resource.Id.layoutName).Visibility = ViewStates.Visible;

                FindViewById<LinearLayout>(Resource.Id.layoutName).Visibility = ViewStates.Gone;
				FindViewById<LinearLayout>(Resource.Id.layoutTip).Visibility = ViewStates.Gone;
            }
			else
			{
				FindViewById<LinearLayout>(Resource.Id.layoutName).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.layoutTip).Visibility = ViewStates.Visible;
            }

			// Hides the name row that the else branch above made visible.
			if (checkType == CheckType.Login)
			{
				FindViewById<LinearLayout>(Resource.Id.layoutName).Visibility = ViewStates.Gone;
				button.Text = "Login";
				button.Visibility = Android.Views.ViewStates.Visible;
				FindViewById<Button>(Resource.Id.btnForgotPassword).Visibility = Android.Views.ViewStates.Visible;
			}

			if (checkType == CheckType.Registration)
			{
				button.Text = "Register";
				button.Visibility = ViewStates.Visible;
				FindViewById<LinearLayout>(Resource.Id.layoutName).Visibility = ViewStates.Visible;
				FindViewById<Button>(Resource.Id.btnForgotPassword).Visibility = ViewStates.Gone;
			}
		}



		/// <summary>
		/// Being async void, this cannot be awaited, so the outcome is reported only through the
		/// UI-thread handlers. A failure reuses onFailedLogin to show the message.
		/// </summary>
		private async void ResetPassword(string email)
		{
			bool success = false;
			string errorMessage = string.Empty;
			try
			{
				RunOnUiThread(() => { ShowHUD("Locating Password..."); });

				FFNHRLayer.LoginLookup resp = await FFNHRLayer.API.loginLookup(email);
				// Success needs a non-null response, a Success processing code and a null hex. On
				// failure the hex message takes priority over resultMessage.
				if (resp != null && resp.processingCode == ProcessingCode.Success && resp.hex == null)
				{
					success = true;
				}
				else
				{
					if (resp.hex != null)
						errorMessage = resp.hex.Message;
					else
						errorMessage = resp.resultMessage;
				}
			}
			catch(Exception ex)
			{
				errorMessage = ex.Message;
			}
			finally
			{
				// The finally block runs on success, on an API error and on an exception alike. It
				// always sends exactly one handler to the UI thread, and each handler dismisses
				// the HUD.
				if (success)
				{
					RunOnUiThread(() =>
					{
						onSuccessfulReset();
					});
				}
				else
				{
					RunOnUiThread(() =>
					{
						onFailedLogin(errorMessage);
					});
				}
			}
		}

		private void onSuccessfulReset()
		{
			string message = "We’re sending you an email with your login credentials.";

			Toast toast = Toast.MakeText(this, message, ToastLength.Short);
			toast.SetGravity(GravityFlags.Center, 0, 0);
			toast.Show();

			DismissHUD();
		}

		/// <summary>
		/// Checks only that both fields are non-empty. The network login is queued on the thread
		/// pool so the UI thread stays free.
		/// </summary>
		private void ProcessLogin(string username, string password)
		{
			try
			{
				bool loginIsValid = !string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password);
				if (!loginIsValid)
				{
					string msg = "Invalid login information";
					// The message names the first empty field. The username is checked first, so
					// when both are empty the email prompt is shown.
					if (string.IsNullOrEmpty(username))
						msg = "Please enter your email to login";
					else if (string.IsNullOrEmpty(password))
						msg = "Please enter your password to login";

					Toast toast = Toast.MakeText(this, msg, ToastLength.Long);
					toast.SetGravity(GravityFlags.Center, 0, 0);
					toast.Show();
				}
				else
				{
					// Login catches its own errors and reports them on the UI thread.
					ThreadPool.QueueUserWorkItem(state => Login(username, password));
				}
			}
			catch(Exception ex)
			{
				Toast toast = Toast.MakeText(this, "Login Failed: " + ex.Message, ToastLength.Long);
				toast.SetGravity(GravityFlags.Center, 0, 0);
				toast.Show();
			}
		}

		private void ProcessRegister(string username, string password, string name)
		{
			try
            {
                // The rules are: a non-empty email that passes the regex check, a password of 8 to
                // 15 characters, and a non-empty name.
                bool validEmail = !string.IsNullOrEmpty(username);
                if (validEmail)
                    validEmail = RegexUtilities.IsValidEmail(username);
                    
                Boolean pwLength = !string.IsNullOrEmpty(password);
                if (pwLength)
                    pwLength = password.Length <= 15;
                
                Boolean pwMinLength = !string.IsNullOrEmpty(password);
                if(pwMinLength)
                    pwMinLength = password.Length >= 8;
                
                Boolean nameIsValid = !string.IsNullOrEmpty(name);

                if (!validEmail.Equals(true) || !pwMinLength.Equals(true) || !nameIsValid.Equals(true) || !pwLength.Equals(true))
                {
                    string msg = "Invalid registration information";
                    // Only the first failing rule is reported, in the order email, minimum length,
                    // name, maximum length. For example, a valid email with a 20-character
                    // password and an empty name reports the name.
                    if (!validEmail)
                        msg = "A valid Email is required for registration";
                        
                    else if (!pwMinLength)
                        msg = "A password that contains a minimum of 8 characters is required for registration.";

                    else if (!nameIsValid)
                        msg = "A name is required for registration.";

                    else if (!pwLength)
                        msg = "Passwords must be limited to 15 characters.";


                        Toast toast = Toast.MakeText(this, msg, ToastLength.Long);
                    toast.SetGravity(GravityFlags.Center, 0, 0);
                    toast.Show();
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(state => Register(username, password, name));
                }
            }
            catch (Exception ex)
            {
                Toast toast = Toast.MakeText(this, "Registration Failed: " + ex.Message, ToastLength.Long);
                toast.SetGravity(GravityFlags.Center, 0, 0);
                toast.Show();
            }
		}

		private async Task Register(string username, string password, string name)
		{
			bool success = false;
			string errorMessage = string.Empty;
			try
			{
                RunOnUiThread(() =>   { ShowHUD("Performing Registration..."); });

                user = new FFNHRLayer.CurrentUser();
                user.userName = username;
				user.password = password;
                user.name = name;
                // The device serial is sent along with the new user, and the returned object
                // replaces user.
                user = await FFNHRLayer.API.userRegistration(user, null, null, Android.OS.Build.Serial, null, true);

				// Success needs a non-null user, a Success processing code and a null hex.
				if (user != null && user.hrResponse.processingCode == ProcessingCode.Success && user.hrResponse.hex == null)
				{
					success = true;
				}
				else
				{
					// The hex message comes first. Processing code 4 gets a fixed duplicate-email
					// message, and any other code shows resultMessage.
					if (user.hrResponse.hex != null)
						errorMessage = user.hrResponse.hex.Message;
					else
                        if (user.hrResponse.processingCode == 4)
                            errorMessage = "A registration already exists for this email address.";
                        else 
							errorMessage = user.hrResponse.resultMessage;
                }
				AndroidHUD.AndHUD.Shared.Dismiss();
			}
			catch (Exception ex)
			{
				errorMessage = ex.Message;
			}
			finally
			{
				// On success, the stored credentials feed straight into ProcessLogin, which opens
				// its own HUD.
				if (success)
				{
					RunOnUiThread(() =>
					{
						onSuccessfulRegister();
					});
				}
				else
				{
					RunOnUiThread(() =>
					{
						onFailedRegister(errorMessage);
					});
				}
			}
		}

		private void onSuccessfulRegister()
		{
			try
			{
				// Works only when the returned user still carries the userName and password. If
				// either is empty, the empty-field toast appears instead of a login.
				if (user != null)
					ProcessLogin(user.userName, user.password);
			}
			catch(Exception ex)
			{
                Toast toast = Toast.MakeText(this, "Login Failed: " + ex.Message, ToastLength.Long);
                toast.SetGravity(GravityFlags.Center, 0, 0);
                toast.Show();
			}
		}

		private void onFailedRegister(string error)
		{
			Toast toast = Toast.MakeText(this, error, ToastLength.Long);
			toast.SetGravity(GravityFlags.Center, 0, 0);
			toast.Show();

			DismissHUD();
		}
		private void ShowHUD(String displayString)
		{
			// The HUD uses a clear mask and gets a cancel callback routed to cancelDownload.
			AndroidHUD.AndHUD.Shared.Show(this, displayString, progressUpdate, AndroidHUD.MaskType.Clear, null, null, true, new Action(() => {

				cancelDownload();
            }), null, null);
		}

		private void cancelDownload()
		{
		}
		private void DismissHUD()
		{
			AndroidHUD.AndHUD.Shared.Dismiss();
		}
		private void LaunchMainActivity()
		{
			Intent mainActivityIntent = new Intent(this, typeof(MainActivity));
			// The fade transition has to be overridden right after StartActivity to apply to this
			// switch.
			this.StartActivity(mainActivityIntent);

			this.OverridePendingTransition(Android.Resource.Animation.FadeIn, Android.Resource.Animation.FadeOut);

			//Allow transitional background image to be seen.
			System.Threading.Thread.Sleep(1500);
			// Finishing removes the login screen, so pressing Back does not return to it.
			this.Finish();
		}

		private async Task Login(string username, string password)
		{
			bool success = false;
			string errorMessage = string.Empty;
			// Lowercasing here as well means both the login and the post-registration paths send a
			// lowercase username.
			username = username.Trim().ToLower();
			try
			{
				RunOnUiThread(() => { ShowHUD("Processing Login..."); });

				user = await FFNHRLayer.API.getUserInfo(username, password);

                if (user != null && user.hrResponse.processingCode == ProcessingCode.Success && user.hrResponse.hex == null)
                {
                    success = true;
                    // The server's user is saved only when no local user is stored. An existing
                    // local record is left as it is.
                    FFNHRLayer.CurrentUser localUser = FFNHRLayer.API.getCurrentUserInfoLocal();
                    if (localUser == null)
                    {
                        FFNHRLayer.FFNDB.saveUser(user);
                        localUser = user;
                    }
                }
                else
				{
					if (user.hrResponse.hex != null)
						errorMessage = user.hrResponse.hex.Message;
					else
						errorMessage = user.hrResponse.resultMessage;
				}
			}
			catch(Exception ex)
			{
				errorMessage = ex.Message;
			}
			finally
			{
				if(success)
				{
					RunOnUiThread(() =>
					{
						onSuccessfulLogin();
					});
				}
				else
				{
					RunOnUiThread(() =>
					{
						onFailedLogin(errorMessage);
					});
				}
			}
		}

		private void onSuccessfulLogin()
		{
			// The HUD is dismissed before MainActivity starts, so it does not stay tied to this
			// finishing activity.
			DismissHUD();
			LaunchMainActivity();
		}

		private void onFailedLogin(string error)
		{

			Toast toast = Toast.MakeText(this, error, ToastLength.Long);
			toast.SetGravity(GravityFlags.Center, 0, 0);
			toast.Show();

			DismissHUD();
		}

		/// <summary>
		/// Adapts a .NET delegate to Android's cancel-listener interface. OnCancelImpl must be set
		/// before the dialog is cancelled, because OnCancel invokes it directly.
		/// </summary>
		class DialogInterfaceOnCancelListener : Java.Lang.Object, IDialogInterfaceOnCancelListener
		{
			public Action<IDialogInterface> OnCancelImpl { get; set; }

			public void OnCancel(IDialogInterface dialog)
			{
				OnCancelImpl(dialog);
			}
		}

	}

}
