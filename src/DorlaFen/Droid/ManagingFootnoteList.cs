/*
 * List fragment that shows managing footnotes through a ManagingFootnoteAdapter held as its
 * ListAdapter, and starts the note-creation screens. OnViewCreated creates the adapter and wires
 * the floating create button. OnResume refreshes the list on the UI thread and starts the
 * adapter's update timer, and OnStop stops that timer. Each launcher starts
 * CreateAudioTextNoteActivity, or the settings activity, for a result through the hosting
 * activity. The note kind goes in both the startupType extra and the request code, so the result
 * handler can tell which kind came back. Picture notes first offer a camera-or-gallery popup menu
 * and check the matching permission.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Support.V4.App;
using Android.App;
using Android.Content;
using Android.Widget;
using Android.Support.Design.Widget;
using Plugin.Permissions.Abstractions;
using ActivityEventID = DorlaFen.Droid.ActivityEventIDs;

namespace DorlaFen.Droid
{
    public class ManagingFootnoteList: Android.Support.V4.App.ListFragment
	{
        ImageButton icCamera;

        /// <summary>
        /// Creates a fragment with no arguments; all setup happens in the lifecycle overrides.
        /// </summary>
        public static ManagingFootnoteList ManagingFootNoteListFactory()
        {
            return new ManagingFootnoteList();
        }

        /// <summary>
        /// Typed view of ListAdapter; the getter casts, so it is null until OnViewCreated assigns
        /// an adapter and throws if an adapter of another type was set.
        /// </summary>
        public ManagingFootnoteAdapter ManagingFootnoteAdapter
        {
            get
            {
                return (ManagingFootnoteAdapter)ListAdapter;
            }
            set
            {
                ListAdapter = value;
            }

        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the fragment manager adds the returned view to
            // container itself.
            return inflater.Inflate(Resource.Layout.RegularSourceNotesReady, container, false);
        }

        public override void OnStop()
        {
            base.OnStop();

            try
            {
                // The ?. makes this a no-op when no adapter exists, for example when adapter
                // creation in OnViewCreated threw.
                ManagingFootnoteAdapter?.stopUpdateTimer();
            }
            catch (Exception e)
            {
            }
        }


        public override void OnResume()
        {
            base.OnResume();

            try
            {
                // The list is refreshed first so data changed while stopped is shown, then the
                // timer that OnStop stopped is restarted.
                Activity.RunOnUiThread(() => { ManagingFootnoteAdapter?.NotifyDataSetChanged(); });

                ManagingFootnoteAdapter?.startUpdateTimer();
            }
            catch (Exception)
            {
            }
        }


        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

           
            try
            {
                var buttonCreate = view.FindViewById<FloatingActionButton>(Resource.Id.buttonCreateManagingFootnote);
                // Attaching only when no listener exists keeps one handler on the button, so a tap
                // never starts two activities.
                if (!buttonCreate.HasOnClickListeners)
                {
                    buttonCreate.Click += delegate {

                        LaunchGenericNoteActivity();
                    };
                }

                // A new adapter replaces any earlier one each time the view is created; OnResume,
                // which follows, starts its timer.
                ManagingFootnoteAdapter = new ManagingFootnoteAdapter(Activity);

                
            }
            catch (Exception )
            {
            }

        }

        void LaunchTextNoteActivity()
        {
            // The intent's context comes from MyPagerAdapterDRADERIO.mainActivity, but the launch
            // goes through Activity, so the result reaches the hosting activity's
            // OnActivityResult, not this fragment's.
            Intent NewTask = new Intent(MyPagerAdapterDRADERIO.mainActivity, typeof(DorlaFen.Droid.CreateAudioTextNoteActivity));
            NewTask.PutExtra("startupType", (int)ActivityEventID.textNote);
            Activity.StartActivityForResult(NewTask, (int)ActivityEventID.textNote);
        }

        void LaunchCameraNoteActivity()
        {
            launchPictureMenu();
        }

        void LaunchAudioNoteActivity()
        {
            Intent NewTask = new Intent(MyPagerAdapterDRADERIO.mainActivity, typeof(DorlaFen.Droid.CreateAudioTextNoteActivity));
            NewTask.PutExtra("startupType", (int)ActivityEventID.audioNote);
            Activity.StartActivityForResult(NewTask, (int)ActivityEventID.audioNote);
        }

        void LaunchVideoNoteActivity()
        {
            Intent NewTask = new Intent(MyPagerAdapterDRADERIO.mainActivity, typeof(DorlaFen.Droid.CreateAudioTextNoteActivity));
            NewTask.PutExtra("startupType", (int)ActivityEventID.videoNote);
            Activity.StartActivityForResult(NewTask, (int)ActivityEventID.videoNote);

        }

        void LaunchGenericNoteActivity()
        {
            Intent NewTask = new Intent(MyPagerAdapterDRADERIO.mainActivity, typeof(DorlaFen.Droid.CreateAudioTextNoteActivity));
            NewTask.PutExtra("startupType", (int)ActivityEventID.genericNote);
            Activity.StartActivityForResult(NewTask, (int)ActivityEventID.genericNote);

        }

        void LaunchSettingsActivity()
        {
            Intent SettingsActivity = new Intent(MyPagerAdapterDRADERIO.mainActivity, typeof(DorlaFen.Droid.appSettingsActivity));
            Activity.StartActivityForResult(SettingsActivity, (int)ActivityEventID.settings);
        }

        void launchPictureMenu()
        {
            // The async handler awaits the permission request; if the permission is not granted,
            // the menu choice does nothing.
            PopupMenu menu = new PopupMenu(MainActivity.ctw, icCamera);
            menu.Inflate(Resource.Menu.PictureType);
            menu.MenuItemClick += async (sender, e) =>
            {
                switch (e.Item.ItemId)
                {
                    case Resource.Id.takePicture:
                        if (await Permissions.grantPermissions(Context, Permission.Camera))
                        {
                            pictureMethodSelected(ActivityEventIDSub.camera);
                        }
                        break;
                    case Resource.Id.takeGalleryPicture:
                        if (await Permissions.grantPermissions(Context, Permission.Storage))
                        {
                            pictureMethodSelected(ActivityEventIDSub.gallery);
                        }
                        break;
                }
            };
            menu.DismissEvent += (sender, e) =>
            {
            };
            menu.Show();
        }

        /// <summary>
        /// Camera and gallery share the pictureNote request code; only the startupTypeSub extra
        /// tells them apart.
        /// </summary>
        void pictureMethodSelected(ActivityEventIDSub activityEventIDSub)
        {
            Intent NewTask = new Intent(MyPagerAdapterDRADERIO.mainActivity, typeof(DorlaFen.Droid.CreateAudioTextNoteActivity));
            NewTask.PutExtra("startupType", (int)ActivityEventID.pictureNote);
            NewTask.PutExtra("startupTypeSub", (int)activityEventIDSub);
            Activity.StartActivityForResult(NewTask, (int)ActivityEventID.pictureNote);
        }

       
    }

}
