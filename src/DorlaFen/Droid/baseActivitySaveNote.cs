/*
 * Save-note screen base holding a note id; createDeleteFeacture passes the title to changeTitle
 * and always hides buttons with the fixed label "Save".
 */
using Android.App;
using Android.Content.PM; 
using Android.OS;
using Android.Views;
using Android.Widget;
using DorlaFen.Droid;
using Android.Graphics;
using Android.Media;

namespace DorlaFen.Droid
{
    public class baseActivitySaveNote : baseActivity
    {
       

        public string idNote { get; set; }

        public void createDeleteFeacture(string titleView, string titleBotom)
        {
            changeTitle(titleView);
            hideButtons("Save");
                              
        }
             
    }
}
