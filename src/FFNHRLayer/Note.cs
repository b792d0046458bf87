/*
 * Holds a task note as public fields, with most enum-typed data stored as plain long
 * (footNoteFileType, dueDateFormat, noteViewStatus, footNoteSubType), while statusType uses
 * StatusTypes directly. Two refresh methods fetch this note's server version from
 * EventsWebService, one blocking and one awaited. Both pass the returned Note to FFNDB.updateTask
 * and assign nothing back to this instance's fields.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace FFNHRLayer
{
    public class Note
    {
        public long sortOrder;
        public long taskCategoryPrimaryKey;
        public long originatorUserPrimaryKey;
        public long listItemCount;
        public long fileDataRecordCount;
        public long listItemPositionPrimaryKey;
        public long processingCode;
        public long taskPriority;
        /// <summary>
        /// Holds a FootNoteFileType value as a long; ViewTaskActivity compares it against (int)
        /// casts of the enum.
        /// </summary>
        public long footNoteFileType;
        public long droppedPackageCount;
        public long primaryKey;
        public long originalCreationTimeRemindersSet;
        public long taskCategoryServerPrimaryKey;
        public long noteInactive;
        public long pauseTimeRemainingMS;
        public long taskKey;
        public long noteViewStatus;
        public long taskOwnerKey;
        public long statusDate;
        public long originalCreatorUserPrimaryKey;
        public long pauseTimeTotalMS;
        public long statusDetailDate;
        public long userPrimaryKey;
        public long notePrimaryKey;
        public long originalCreationTime;
        public long recipientUserKey;
        public long suppressAlert;
        public long lastTaskListManagerServerUpdateKey;
        public long dueDateFormat;
        public long taskCategoryListManagerPrimaryKey;
        public long participatingSenderStatus;
        public long dueDate;
        public long responseCount;
        public string conversationKey;
        /// <summary>
        /// Unlike its sibling enum-valued fields, this one is an int.
        /// </summary>
        public int footNoteType;
        public long parentKey;
        public long defaultCategory;
        public long footNoteSubType;
        public long sendersUserPrimaryKey;
        /// <summary>
        /// Starts at -1 instead of 0, unlike the other long keys.
        /// </summary>
        public long conversationCategoryTeamPrimaryKey=-1;

        public String taskToken;
        public String originalNote;
        public String caption;
        public string fileName;
        public String connectDate;
        public String statusDetail;
        public String userEmailAddress;
        public String originalCreatorEmailAddress;
        public String listItemPosition;
        public String sendersName;
        public String lastTaskListManagerServerUpdate;
        public String statusToken;
        public String taskRecipients;
        public String recipientEmailAddress;
        public String originalCreatorName;
        public String taskCategory;
        public String linkToTaskRecipient;
        public String originalCreatorPhoneNumber;
        public String email2;
        public String pictureBlobURL;
        public String notePrimaryKeyTaskToken;
        public String conversationName;
        public String messageThumbnailBlobKey;
        public String fileBlobUrl;
        public String taskCategoryPrimaryKeyListItemPositionToken;
        public String messageThumbnailBlobUrl;
        public String fileBlobKey;
        public String email;
        public String recipientName;
        public String taskCategoryTeamPrimaryKey;
        /// <summary>
        /// A fresh note's status is StatusTypes value 0, that is WaitingSending, also named Sent.
        /// </summary>
        public StatusTypes statusType;
        public string statusDateString;
        public string listItemPositionToken;

        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        public string category="";
        public TaskCategoryListItemPositions tclips;
        public string notificationID = null;

        public long responseNumber = 0;
        public bool unconfirmedPackagePresent;
        public bool markAllOriginalCreatorNotesRead;

        /// <summary>
        /// Created at construction, so it starts non-null and empty.
        /// </summary>
        public List<string> requestedHrPackageKey = new List<string>();

        public string footNotePrimaryKey;
        /// <summary>
        /// DateTime fields default to DateTime.MinValue until they are set.
        /// </summary>
        public DateTime datePosted;
        public DateTime expirationDate;
        public long lifetimeInMillis;
        public string fileNameFull;
        public string fileURL;
        public string thumbnailURL;
        public string footNoteFile;
        public string footNoteName;
        public string fromUserName;
        public string userKey;
        /// <summary>
        /// Picture rotation; its low two bits also hold the task priority.
        /// </summary>
        public int rotation;
        public string tNailPath;
        public bool wasViewed;
        public long lastSentMessageTimeTicks;
        public string recordID;
        public string editRecordPswd;
        public HRResponse hrResponse = new HRResponse();


        /// <summary>
        /// Blocks the caller until the web service returns; the result goes straight to
        /// FFNDB.updateTask, so a null result would be passed there too.
        /// </summary>
        public void getNewUpdatedTaskInternet()
        {
            Note n = EventsWebService.getNewUpdatedTaskInternet(this);
            FFNDB.updateTask(n);
        }

    

        /// <summary>
        /// Same flow as the blocking version, but it awaits the web call, so the store update
        /// happens on the continuation.
        /// </summary>
        public async System.Threading.Tasks.Task getNewUpdatedTaskWeb()
        {
            Note n =  await EventsWebService.getNewUpdatedTaskWeb(this);
            FFNDB.updateTask(n);
        }


    }

}
