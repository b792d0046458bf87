/*
 * Plain data holder for one task recipient, with name forms, photo references, email, color index
 * and view; only displayNameReverse and initials start as empty strings.
 */
using Android.Graphics;
using Android.Views;

namespace DorlaFen.Droid
{
    public class TaskRecipientDetails
    {
        public string displayName;
        public string displayNameReverse = string.Empty;
        public string initials = string.Empty;
        public string photoID;
        public string photoThumbnailURI;
        public string email;
        public Bitmap contactTnailPhoto;
        public int colorPosition;
        public View view;

        public TaskRecipientDetails()
        {

        }
    }
}
