/*
 * Plain data holder for one task category; its initializers run for each new instance, stamping
 * the current user's key and the local creation time in ticks.
 */
using Android.Graphics;

namespace DorlaFen.Droid
{
    public class TaskCategoriesDetails
    {
        public string categoryName;
        public string categoryDescription = string.Empty;
        public bool isPublic;
        public long draderioUserPK = Utils.currentUser.userPrimaryKey;
        public CategoryCopyToServerStatus copyToServerStatus;
        public int position;
        public long creationDateTicks = System.DateTime.Now.Ticks;

        public TaskCategoriesDetails()
        {

        }
    }
}
