/*
 * Plain records for a team and for a team member, held by the search responses in their lists.
 * Each record starts with its own new HRResponse, so hrResponse is not null unless it is
 * reassigned, and a caller can read processingCode at once.
 */
namespace FFNHRLayer
{
    public class Team
    {
        public string teamName;
        public string teamDescription;
        public string teamID;
        public string teamOwnerUserKey;
        public string editKey;
        public long teamPK;
        public long teamOwnerPK;
        public long creationDateTicks;
        public HRResponse hrResponse = new HRResponse();
    }

    /// <summary>
    /// teamMembersFK holds the backend key teamMembersPK of the member record.
    /// </summary>
    public class TeamMember
    {
        public string memberName;
        public string memberEmail;
        public string editKey;
        public string teamDescription;
        public string teamName;
        public string teamID;
        public long teamFK;
        public long memberFK;
        public long teamMembersFK;
        public long creationDateTicks;
        public long teamOwnerFK;
        public int visibility;
        public HRResponse hrResponse = new HRResponse();
    }
}
