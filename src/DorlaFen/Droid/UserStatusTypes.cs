/*
 * Gives a name to each status code stored in UserStatus.status. Most of the names equal a
 * StatusTypes value. Each Replied code is its base code plus 100, so subtracting 100 gives the
 * base status back. For example, DoneReplied_Status is Completed plus 100.
 */
using FFNHRLayer;

namespace DorlaFen.Droid
{
    /// <summary>
    /// A recipient's status as the Assign tab shows it (UserStatus.status, which holds StatusTypes
    /// values). The Replied variants and ExpiredTerminated have codes of their own, apart from the
    /// StatusTypes range.
    /// </summary>
    static class UserStatusTypes
    {
        /// <summary>
        /// processNonUserUserStatuses sets invitees without an account to this code.
        /// </summary>
        public const int Queued_Status = (int)StatusTypes.WaitingSending;
        public const int Sending_Status = (int)StatusTypes.WaitingTransit;
        /// <summary>
        /// normalizeStatusValues also reports an unconfirmed delivery under this code.
        /// </summary>
        public const int Delivered_Status = (int)StatusTypes.WaitingDelivered;
        public const int Timeout_Status = (int)StatusTypes.DeliveryTimeout;
        public const int Viewed_Status = (int)StatusTypes.Viewed;
        public const int ViewedReplied_Status = Viewed_Status + 100;
        public const int Doing_Status = (int)StatusTypes.Accepted;
        public const int DoingReplied_Status = Doing_Status + 100;
        public const int Paused_Status = (int)StatusTypes.Paused;
        public const int PausedReplied_Status = Paused_Status + 100;
        public const int Blocked_Status = (int)StatusTypes.Blocked;
        public const int BlockedReplied_Status = Blocked_Status + 100;
        public const int OptingOut_Status = (int)StatusTypes.OptedOut;
        public const int OptingOutReplied_Status = OptingOut_Status + 100;
        public const int Rejected_Status = (int)StatusTypes.Rejected;
        public const int RejectedReplied_Status = Rejected_Status + 100;
        /// <summary>
        /// Resetting and managingRejected are both normalized to this code.
        /// </summary>
        public const int Reopening_Status = (int)StatusTypes.Reset;
        public const int ReopeningReplied_Status = Reopening_Status + 100;
        public const int Done_Status = (int)StatusTypes.Completed;
        public const int DoneReplied_Status = Done_Status + 100;
        public const int Terminated_Status = (int)StatusTypes.Terminated;
        /// <summary>
        /// This uses the same plus-100 offset, but it marks an expired termination rather than a
        /// reply.
        /// </summary>
        public const int ExpiredTerminated_Status = Terminated_Status + 100;
    }
}
