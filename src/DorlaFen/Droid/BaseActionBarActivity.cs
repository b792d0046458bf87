/*
 * Abstract AppCompat activity base: each subclass names a layout, OnCreate inflates it and, if the
 * layout has a view with id toolbar, makes it the support action bar with home/up enabled.
 */
using Android.Support.V7.App;
using Android.Support.V7.Widget;

namespace DorlaFen.Droid
{
    public abstract class BaseActionBarActivity : AppCompatActivity
    {

        protected abstract int LayoutResource { get; }

        public Toolbar Toolbar { get; set; }

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(this.LayoutResource);

            this.Toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);

            if (this.Toolbar != null)
            {
                SetSupportActionBar(this.Toolbar);
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetHomeButtonEnabled(true);
            }

        }

        protected int ActionBarIcon
        {
            // Precondition: OnCreate must have found a toolbar, otherwise Toolbar is null and this
            // setter throws.
            set { this.Toolbar.SetNavigationIcon(value); }

        }
    }
}
