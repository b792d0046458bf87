/*
 * Activity base that gives subclasses a shared indeterminate progress dialog, a coloured status
 * bar and the launching intent's requestCode, plus static flags kept in the private
 * "fastNoteAndroid" shared-preferences file. OnCreate builds the dialog, colours the status bar on
 * KitKat and later, and reads requestCode. starthud and stophud show and hide the dialog, and
 * OnDestroy dismisses and disposes it on the UI thread. The preference-backed properties are
 * static and go through the application context, so their values outlive any single activity
 * instance.
 */
using System;
using Android.App;
using Android.Content.Res;
using Android.Views;
using Android.OS;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Content.PM;
using Android.Support.V4.View;
using DorlaFen.Droid;
using Android;
using Java.IO;

namespace DorlaFen.Droid
{
    [Activity(Label = "baseActivity", Theme = "@style/loginView", WindowSoftInputMode = SoftInput.StateHidden)]
    public class baseActivity : Activity
    {
        /// <summary>
        /// Created in OnCreate, shown by starthud, hidden by stophud and released in OnDestroy;
        /// null if creation threw or after destruction.
        /// </summary>
        private ProgressDialog _progressDialog;
        private int themeDialog;

        protected int requestCode;
        
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            try
            {
                // Newer platforms get a Holo Light dialog theme with a transparent window
                // background; older ones use the default dialog style.
                if (Build.VERSION.SdkInt > BuildVersionCodes.HoneycombMr2)
                {
                    themeDialog = Android.Resource.Style.ThemeHoloLightDialogNoActionBar;
                    _progressDialog = new ProgressDialog(this, themeDialog) { Indeterminate = true };
                    _progressDialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
                }
                else
                {
                    themeDialog = 16974120;
                    _progressDialog = new ProgressDialog(this) { Indeterminate = true };
                }
            }
            catch (Exception ex)
            {

            }

            if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
            {
                try
                {
                    Window window = Window;
                    // The status bar colour set next only takes effect when TranslucentStatus is
                    // cleared and DrawsSystemBarBackgrounds is set.
                    window.ClearFlags(WindowManagerFlags.TranslucentStatus);
                    window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
                    window.SetStatusBarColor(Resources.GetColor(Resource.Color.PrimaryColorDark));
                }
                catch (Exception ex)
                {
                }
            }

            try
            {
                // -1 stands for "no requestCode extra"; it is used both when the extra is absent
                // and when reading it throws.
                requestCode = Intent.GetIntExtra("requestCode", -1);
            }
            catch (Exception)
            {
                requestCode = -1;
            }
        }

        protected override void OnDestroy()
        {

            // The dialog is dismissed in the posted action; base.OnDestroy runs here whatever
            // that action does, so a failed dismiss cannot skip it.
            this.RunOnUiThread(() =>
            {
                try
                {
                    if (_progressDialog != null)
                    {
                        _progressDialog.Dismiss();
                        _progressDialog.Dispose();
                    }

                    // Nulling the field lets stophud's null check skip a released dialog.
                    _progressDialog = null;
                }
                catch (Exception)
                {

                }
            });
            base.OnDestroy();
        }

             public Action<bool> callbackFinishPlaying { get; set; }
      
        public Action<bool> callbackClick;
        
               

        /// <summary>
        /// Precondition: OnCreate must have created the dialog; unlike stophud, the starthud
        /// overloads do not check for null.
        /// </summary>
        public void starthud()
        {
            _progressDialog.Show();
        }
        /// <summary>
        /// The message stays on the dialog, so a later parameterless starthud shows it again.
        /// </summary>
        public void starthud(string message)
        {
            _progressDialog.SetMessage(message);
            _progressDialog.Show();
        }

        public void stophud()
        {
            if (_progressDialog != null)
            {
                // Hide rather than Dismiss keeps the same dialog reusable by starthud until
                // OnDestroy releases it.
                _progressDialog.Hide();
            }
            
        }
        /// <summary>
        /// The configuration's screen-layout bits are masked down to the size field and mapped to
        /// Large, Normal or Small. Any other value goes to the default branch and is returned as
        /// Normal; for example, an XLarge tablet gets SizeNormal.
        /// </summary>
        public ScreenLayout ScreenSize()
        {
            // Screen sizes
            ScreenLayout size = (Resources.Configuration.ScreenLayout & ScreenLayout.SizeMask);

            switch (size)
            {
                case ScreenLayout.SizeLarge:
                    size = ScreenLayout.SizeLarge;
                    System.Console.Write("Large Screen");

                    break;
                case ScreenLayout.SizeNormal:
                    size = ScreenLayout.SizeNormal;
                    System.Console.Write("Normal screen");

                    break;
                case ScreenLayout.SizeSmall:
                    size = ScreenLayout.SizeSmall;
                    System.Console.Write("Small screen");

                    break;
                default:
                    size = ScreenLayout.SizeNormal;
                    System.Console.WriteLine("Screen size is neither large, normal or small");
                    break;
            }


            return size;
        }

        public void hideButtons(string btnMsg)
        {
           
        }


        public void changeTitle(string title)
        {
            
        }

        public static bool UserLeaveHint
        {
            // The getter returns false when the key has never been written.
            get { return global::Android.App.Application.Context.GetSharedPreferences("fastNoteAndroid", FileCreationMode.Private).GetBoolean("userLeaveHint", false); }
            set
            {
                var prefEditor = global::Android.App.Application.Context.GetSharedPreferences("fastNoteAndroid", FileCreationMode.Private).Edit();
                prefEditor.PutBoolean("userLeaveHint", value);
                // Commit writes synchronously, so the new value is on disk before the setter
                // returns.
                prefEditor.Commit();
            }
        }

        public static bool ShouldRefresh
        {
            get { return global::Android.App.Application.Context.GetSharedPreferences("fastNoteAndroid", FileCreationMode.Private).GetBoolean("ShouldRefresh", false); }
            set
            {
                var prefEditor = global::Android.App.Application.Context.GetSharedPreferences("fastNoteAndroid", FileCreationMode.Private).Edit();
                prefEditor.PutBoolean("ShouldRefresh", value);
                // Setting true also runs the reloadFootnoteList setter, before this editor
                // commits.
                if (value == true)
                    baseActivity.reloadFootnoteList = true;
                prefEditor.Commit();
            }
        }

        public static bool BackPressed
        {
            // Stored under the key "OnBackPressed", not "BackPressed".
            get { return global::Android.App.Application.Context.GetSharedPreferences("fastNoteAndroid", FileCreationMode.Private).GetBoolean("OnBackPressed", false); }
            set
            {
                var prefEditor = global::Android.App.Application.Context.GetSharedPreferences("fastNoteAndroid", FileCreationMode.Private).Edit();
                prefEditor.PutBoolean("OnBackPressed", value);
                prefEditor.Commit();
            }
        }

        public static string DateTimeFormat
        {
            get
            {
                // Fixed pattern: month/day/two-digit year, then 12-hour time with an AM/PM marker;
                // the setter discards any assigned value.
                return "M/d/yy h:mm tt";
            }
            set
            {
                
            }
        }


        /// <summary>
        /// The getter returns false in every case, and the setter commits an editor with no
        /// changes, so an assigned value is never read back.
        /// </summary>
        public static bool reloadFootnoteList
        {
            set
            {
                try
                {
                    ISharedPreferencesEditor editor = Android.App.Application.Context.GetSharedPreferences("fastNoteAndroid", FileCreationMode.Private).Edit();
                    editor.Commit();
                }
                catch
                {
                }
            }
            get
            {
                try
                {
                    return false;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }


        /// <summary>
        /// Same shape as reloadFootnoteList: reads return Rotation0 and the setter stores nothing.
        /// </summary>
        public static SurfaceOrientation screenRotation
        {
            set
            {
                try
                {
                    ISharedPreferencesEditor editor = Android.App.Application.Context.GetSharedPreferences("fastNoteAndroid", FileCreationMode.Private).Edit();
                    editor.Commit();
                }
                catch
                {
                }
            }
            get
            {
                try
                {
                    return SurfaceOrientation.Rotation0;
                }
                catch (Exception)
                {
                }
                return SurfaceOrientation.Rotation0;
            }
        }
    }
}
