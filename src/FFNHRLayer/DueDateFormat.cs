/*
 * Collects the shared enums for notes, tasks and jobs. Several define aliases that share a value
 * with an earlier member, so a stored number cannot tell the alias from the original.
 */
using System;

namespace FFNHRLayer
{
    //Enums
   

    public enum DueDateFormat { CountDown, Date }
    
        /// <summary>
        /// Reassigned equals participatingSender (4), so both names match the same stored value.
        /// </summary>
        public enum FootNoteSubType { Default, Rejected, Completed, Reopened, participatingSender, rejectAlways, DueDateChange, TaskPriorityChange, Blocked, Reassigned = participatingSender}
    

        /// <summary>
        /// FromLoop equals Reply (1).
        /// </summary>
        public enum FootNoteType { Original, Reply, ZERO_USER_TYPE, FromLoop = Reply }
       
            /// <summary>
            /// Note.footNoteFileType stores these as a long: Text 0, Picture 1, Audio 2, Video 3.
            /// </summary>
            public enum FootNoteFileType { Text, Picture, Audio, Video }

        public enum GuidVersion { TimeBased = 1, Reserved = 2, NameBased = 3, Random = 4 }

        public enum JobIDs { resentJobID = 1006, reminderJobID = 1007 }
       
        public enum NoteDirection { Inbound, Outbound }
      
        public enum NoteViewStatus { NoteNotViewed, NoteViewed }
      
        public enum ParticipatingSenderStatus { NotParticipating, Participating, ActiveParticipating }

    
    
        public enum NotificationIDS { PendingOut = 26 }
    
    
        /// <summary>
        /// The trailing aliases reuse earlier values: for example, Sent is WaitingSending (0) and
        /// Deleted is Terminated (10). Inserting members earlier in the list would shift every
        /// later value.
        /// </summary>
        public enum StatusTypes
    {
        WaitingSending, WaitingTransit, WaitingDelivered, Viewing, Viewed, Accepting, Accepted, Rejecting, Rejected, Terminating, Terminated, OptingOut, OptedOut, Completing, Completed, Owner, Resetting, Reset, DeliveryTimeout, Unknown, WaitingDeliveredUnconfirmed, Pausing, Paused, Blocking, Blocked,
        AcceptedBySender, Unblocked, UserCheck, managingRejected,
        WaitingInTransit = WaitingTransit, Sent = WaitingSending, Delivered = WaitingDelivered, Deleted = Terminated
    }




}
