using System;
using System.Collections.Generic;

namespace FFNHRLayer
{
    public class NoteDetails
    {
        public Note note;
        public NoteDirection noteDirection;
        public List<NoteStatus> noteStatusList = new List<NoteStatus>();
        public NoteAcceptStatus noteAcceptStatus;

        public NoteDetails() { }

        public NoteDetails(Note note, NoteDirection noteDirection)
        {
            this.note = note;
            this.noteDirection = noteDirection;
        }
    }

    public class NoteAcceptStatus
    {
        public long acceptDateTicks;
        public StatusTypes acceptStatusValue;
    }

    /// <summary>
    /// A recipient's status on a note. statusType is the StatusTypes value; status its
    /// StatusMap text. userName is the display name.
    /// </summary>
    public class NoteStatus
    {
        public HRResponse hrResponse = new HRResponse();
        public long draderioUserFK;
        public string footNoteFK;
        public int statusType;
        public DateTime statusDate;
        public string status;
        public string userEmail;
        public string userName;
        public FootNoteType noteType;
    }

    /// <summary>
    /// A participant's status on a note. userName is the email address, name the display name.
    /// </summary>
    public class UserStatus
    {
        public long draderioUserFK;
        public string footNotePrimaryKey;
        public string userName;
        public string name;
        public int status;
        public DateTime updateDate;
    }

    public class BasicNoteStatus
    {
        public string footNotePrimaryKey;
        public long userPrimaryKey;
    }

    public class NoteDisplayProperties
    {
        public DueDateFormat dueDateFormat = DueDateFormat.CountDown;
    }

    public class NoteParticipant
    {
        public string conversationKey;
        public long draderioUserFK;
        public bool participating;
        public HRResponse hrResponse = new HRResponse();
    }

    public class NoteTerminateStatus
    {
        public string userEmail;
        public string footNotePrimaryKey;
        public string conversationKey;
        public long userPrimaryKey;
    }

    public class PendingStatus
    {
        public string userEmail;
        public string footNotePrimaryKey;
        public string conversationKey;
        public string userName;
        public string reason;
        public long userPrimaryKey;
        public StatusTypes statusValue;
    }

    /// <summary>
    /// A share or confirmation message received and kept until it is processed.
    /// </summary>
    public class PullNote
    {
        public string fromUserEmail;
        public string toUserEmail;
        public string conversationKey;
        public string footNoteName;
        public string messageID;
        public string action;
        public string footNotePK;
        public int footNoteType;
        public long toUserPK;
        public DateTime createDateTime;
        public DateTime expirationDateTime;
    }

    /// <summary>
    /// A push message kept until it is sent.
    /// </summary>
    public class PushNote
    {
        public string conversationKey;
        public string footNotePrimaryKey;
        public string footNoteName;
        public string toUserEmail;
        public string message;
        public string messageID;
        public DateTime createDateTime;
        public DateTime expirationDateTime;
    }

    /// <summary>
    /// reminderTimeMillis counts milliseconds from DateTime.MinValue (Ticks / 10000).
    /// </summary>
    public class Reminder
    {
        public long reminderTimeMillis;
        public string conversationKey;
        public int reminderIntervalInMillis;
        public bool repeating;
        public int reminderOffset;
        public int reminderCount;
    }

    public class TaskCategoryListItemPositions
    {
    }
}
