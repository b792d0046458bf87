/*
 * Data holders for a user's pass-phrase mapping and for a task recipient. Each object starts with
 * its own new HRResponse, so hrResponse is non-null until reassigned.
 */
using FFNHRLayer;

namespace DorlaFen.Droid.Clasess
{
    public class AlexaUser
    {
        public long? alexaUserPK;
        public long phraseHash;
        public string passPhrase;
        public string userName;
        public long userPK;
        public HRResponse hrResponse = new HRResponse();
    }

    public class AlexaTaskRecipient
    {
        public long taskAssigneeFK;
        public long taskAssignerFK;
        public long alexaUserMappingPK;
        public string taskAssigneeName;
        public string emailAddress;
        public HRResponse hrResponse = new HRResponse();
    }
}
