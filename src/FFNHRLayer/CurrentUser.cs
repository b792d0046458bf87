/*
 * Carries one user's account data and credentials as public fields. The lists and hrResponse are
 * created at construction, so a fresh instance has non-null collections. appSettingsActivity fills
 * the name, password, userName and key fields before sending the object for an edit.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using DorraVio;
using System.Runtime.CompilerServices;

namespace FFNHRLayer
{
	public class CurrentUser
	{


        public List<SocialMediaHandles> socialMediaHandles = new List<SocialMediaHandles>();
        public List<ActiveTask> activeTasks = new List<ActiveTask>();
        public List<TaskResolveCause> taskResolveCauses = new List<TaskResolveCause>();
        public List<ShareAppToRecipient> shareAppToRecipients = new List<ShareAppToRecipient>();
        public List<Notification> notifications = new List<Notification>();

        /// <summary>
        /// Holds the server reply status; a processing code of Success with a null hex counts as
        /// success in appSettingsActivity.
        /// </summary>
        public HRResponse hrResponse = new HRResponse();

        public long userPrimaryKey;
        public string userKey;
        public string apiKey;
        public long datePosted;
        public string editRecordID;
        public string editRecordPassword;
        public List<string> androidDeviceID = new List<string>();
        public List<string> iosDeviceID = new List<string>();
      
        public string password;
        public string userName;
        public string name;
     
        public string hex;

        public CurrentUser() { }

        /// <summary>
        /// Sets only name and userName; the keys stay 0 or null, and the lists stay empty.
        /// </summary>
        public CurrentUser(string name, string userName)
        {
            this.name = name;
            this.userName = userName;
        }

        public class Notification { }

    }
}
