/*
 * Preview-screen base that adds a note id and uses the shared UserLeaveHint preference to leave
 * via OnBackPressed when paused after the user navigated out of the app.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using DorlaFen.Droid;
using Android.Text;
using Android.Content;

 
namespace DorlaFen.Droid
{
    public class baseActivityPreview : baseActivity
    {
        

        public string idNote { get; set; }

        public void createDeleteFeature(string titleView, string titleBotom)
        {
            changeTitle(titleView);
            hideButtons(titleBotom);

          }

        protected override void OnPause()
        {
            base.OnPause();
            if (baseActivity.UserLeaveHint)
            {
                OnBackPressed();
            }
               
           
        }

        /// <summary>
        /// This runs before OnPause when the user leaves, for example by pressing Home, so the flag
        /// is already set when OnPause checks it.
        /// </summary>
        protected override void OnUserLeaveHint()
        {
            base.OnUserLeaveHint();

            baseActivity.UserLeaveHint = true;           
        }

    }

}
