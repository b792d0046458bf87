using System.Collections.Generic;
using DorraVio;

namespace FFNHRLayer
{
    /// <summary>
    /// Result of a backend call. processingCode 0 means success; hex holds the exception when the
    /// call failed before the server answered.
    /// </summary>
    public class HRResponse
    {
        public int processingCode;
        public string resultText;
        public string resultMessage;
        public HotRiotException hex;
    }

    /// <summary>
    /// Result of the lost-login lookup, flat like HRResponse.
    /// </summary>
    public class LoginLookup : HRResponse
    {
    }

    public class AddUserResponse
    {
        public string conversationKey;
        public string userEmail;
        public string name;
        public long userPrimaryKey;
        public HRResponse hrResponse = new HRResponse();
    }

    /// <summary>
    /// Wraps the posted note itself, so results written to note.hrResponse are seen here.
    /// </summary>
    public class AddNoteResponse
    {
        public Note note;

        public AddNoteResponse(Note note)
        {
            this.note = note;
        }
    }

    public class StartConversationResponse
    {
        public AddNoteResponse addNoteResponse;

        public StartConversationResponse(Note note)
        {
            addNoteResponse = new AddNoteResponse(note);
        }
    }

    public class ConversationReplyResponse
    {
        public AddNoteResponse addNoteResponse;

        public ConversationReplyResponse(Note note)
        {
            addNoteResponse = new AddNoteResponse(note);
        }
    }

    public class SynchronizeConversationResponse
    {
        public List<string> noteReadyList;
    }

    public class FileMetadataResponse
    {
        public FileMetadata fileMetadata;
        public HRResponse hrResponse = new HRResponse();
    }

    /// <summary>
    /// canUpdate starts true: a status may be written unless a check says otherwise.
    /// </summary>
    public class CanUpdateStatusResult
    {
        public bool canUpdate = true;
        public long statusDateTicks;
        public StatusTypes statusType;
    }

    public class TeamSearchresponse
    {
        public List<Team> teams = new List<Team>();
        public HRResponse hrResponse = new HRResponse();
    }

    public class TeamMembersSearchresponse
    {
        public List<TeamMember> teamMembers = new List<TeamMember>();
        public HRResponse hrResponse = new HRResponse();
    }
}
