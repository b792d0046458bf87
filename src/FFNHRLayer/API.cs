using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Support.Design.Widget;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DorraVio;
using System.Text;
using DorlaFen.Droid;
using Android.Media;
using Android.Graphics;
using System.IO;
using System.Security.Cryptography;
using System.Globalization;
using Android.Provider;
using DorlaFen.Droid.Clasess;
using System.Net;

namespace FFNHRLayer
{
    /// <summary>
    /// All members are static, so the shared client, the locks, the note folder and the noteReady
    /// subscriber are process-wide state that every caller in the app shares.
    /// </summary>
    public class API
    {
        /// <summary>
        /// Folder that getNoteFilePath joins file names onto by plain concatenation, so it must end
        /// with a directory separator; only the static constructor and setNotePath write it.
        /// </summary>
        public static string noteFilePath;
        /// <summary>
        /// Byte multiplier for the size limit on audio files that downloadAssociatedNoteFile
        /// fetches right away: oneK * 20 is 20,480 bytes.
        /// </summary>
        private static readonly int oneK = 1024;
        /// <summary>
        /// Character count of the API keys generated at registration and by createUserAPIKey.
        /// </summary>
        private static readonly int apiKeyLength = 30;
        /// <summary>
        /// Guards processPullNotes. It is taken with Monitor.TryEnter, so a second caller returns
        /// at once instead of waiting.
        /// </summary>
        private static Object processPullLock = new Object();
        /// <summary>
        /// Guards processPendingNotesAsync the same non-blocking way, so only one pass over the
        /// pending table runs at a time.
        /// </summary>
        private static Object processPendingLock = new Object();

        /// <summary>
        /// Client shared by most requests in this class and created once, together with the class;
        /// the remaining requests go through HotRiot.getHotRiotInstance.
        /// </summary>
        private static readonly DorraVio.HotRiot hotriot = DorraVio.HotRiot.init("dorlafen");
        /// <summary>
        /// Guards getMyWaitingInTransitNotes with the same try-once pattern as the other two locks.
        /// </summary>
        private static Object getMyWaitingInTransitNotesLock = new Object();

        /// <summary>
        /// Format for every date sent to or parsed from the record service: month/day/four-digit
        /// year, a 12-hour clock without a leading zero on the hour, seconds and an AM/PM marker.
        /// Writers and the ParseExact readers must use the same string, or parsing throws
        /// FormatException.
        /// </summary>
        public static readonly string dateTimeFormat = "MM/dd/yyyy h:mm:ss tt";
        /// <summary>
        /// A fixed en-US culture keeps the AM/PM designators and separators the same on every
        /// device; with the device culture, ParseExact could fail on dates written under another
        /// locale.
        /// </summary>
        public static readonly CultureInfo dateTimeCultureInfo = CultureInfo.CreateSpecificCulture("en-US");

        /// <summary>
        /// Endpoint for the JSON posts of createDynamoDBBundle and cKAPIKey. The environment
        /// variable replaces the built-in default when it is set.
        /// </summary>
        private static string lambdaEndPoint = System.Environment.GetEnvironmentVariable("DORLAFEN_BUNDLE_URL") ?? "https://bundle-api.example/bundle";

        /// <summary>
        /// Runs before any member is first used, so noteFilePath already holds the app's personal
        /// folder plus a trailing separator when the first file path is built.
        /// </summary>
        static API()
        {
            setNotePath(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + Java.IO.File.SeparatorChar);
        }

        /// <summary>
        /// Replaces the folder for every later getNoteFilePath call. The value should end with a
        /// separator because file names are appended to it without one. Files already written under
        /// the old folder stay where they are.
        /// </summary>
        public static void setNotePath(string noteFilePath)
        {
            API.noteFilePath = noteFilePath;
        }

        public static string getNotePath()
        {
            return noteFilePath;
        }

        /// <summary>
        /// Joins a server-supplied file name onto the note folder and refuses any result that
        /// resolves outside it. Example: with folder /data/notes/ and name ../x.jpg, the full path
        /// is /data/x.jpg, which does not start with /data/notes/, so a HotRiotException wrapping
        /// InvalidDataException is thrown. synchronizeConversationNotes then skips that note; in
        /// processPendingNotes the exception ends the whole pass.
        /// </summary>
        private static string getNoteFilePath(string fileName)
        {
            string filePath = noteFilePath + fileName;
            // Finds the folder itself by taking the directory of a dummy child name, which
            // normalises relative parts and a missing trailing separator. Example: /data/notes/
            // plus _ gives /data/notes/_, whose directory is /data/notes.
            string baseDirectory = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(noteFilePath + "_"));
            // Puts the trailing separator back, so a sibling folder such as /data/notes2 cannot
            // pass the prefix test for /data/notes.
            if (!baseDirectory.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                baseDirectory += System.IO.Path.DirectorySeparatorChar;
            }

            // GetFullPath collapses any .. segments before the test, and the ordinal comparison
            // keeps the check exact and independent of culture.
            if (!System.IO.Path.GetFullPath(filePath).StartsWith(baseDirectory, StringComparison.Ordinal))
            {
                // Wrapped in HotRiotException so that callers catching only that type, such as
                // downloadNoteToFile and submitRecordFiles, handle it like any other service
                // error.
                throw new HotRiotException("InvalidDataException", new System.IO.InvalidDataException("Note file name is outside of the note folder."));
            }
            return filePath;
        }

        //*********************** begin Event Handling ********************************
        public static event NoteReadyEventHandler noteReady;
        /// <summary>
        /// Attach the 'note Ready' event.
        /// </summary>
        /// <param name="noteReadyEventHandler"></param>
        public static void attachNoteReadyEvent(NoteReadyEventHandler noteReadyEventHandler)
        {
            // Only the first handler is kept. While noteReady already has a subscriber, a
            // different handler passed here is ignored until detachNoteReadyEvent removes the
            // current one.
            if (noteReady == null)
            {
                noteReady += noteReadyEventHandler;
            }
        }

        /// <summary>
        /// Detach the 'Note Ready' event.
        /// </summary>
        /// <param name="noteReadyEventHandler"></param>
        public static void detachNoteReadyEvent(NoteReadyEventHandler noteReadyEventHandler)
        {
            // Removing a handler that is not subscribed leaves noteReady unchanged. Once the last
            // handler is removed, noteReady is null, and the call in raiseNoteReadyEvent throws,
            // which that method swallows.
            if (noteReady != null)
            {
                noteReady -= noteReadyEventHandler;
            }
        }
        //************************ end Event Handling *********************************

        public static async Task<bool> updateTeamName(Team team, string teamName, string teamDescription)
        {
            // Updates the team record found by its editKey, and copies the new name and
            // description onto the local Team only when the result code is 0. Every exception is
            // swallowed, so false covers both a rejected request and a failed call.
            bool success = false;
            NameValueCollection fieldsToPost = new NameValueCollection();
            fieldsToPost.Add("teamName", teamName);
            fieldsToPost.Add("teamDescription", teamDescription);
            try
            {
                // Key update on the team table: only the posted fields change on the record whose
                // editKey equals team.editKey.
                HRInsertResponse resp = await hotriot.submitKeyUpdateRecord("team", "editKey", team.editKey, fieldsToPost);
                if (resp.getResultCode() == 0)
                {
                    team.teamName = teamName;
                    team.teamDescription = teamDescription;
                    success = true;
                }
            }
            catch (HotRiotException) { }
            catch (Exception) { }

            return success;
        }

        /// <summary>
        /// Replaces the team's public ID with a new random 6-character key. team.teamID changes
        /// only after the server accepts the new key, so a failed call leaves the old ID in place
        /// both locally and on the server.
        /// </summary>
        public static async Task<bool> updateTeamID(Team team)
        {
            bool success = false;
            NameValueCollection fieldsToPost = new NameValueCollection();
            string teamID = Utilities.GetUniqueKey(6, true);
            fieldsToPost.Add("teamID", teamID);
            try
            {
                HRInsertResponse resp = await hotriot.submitKeyUpdateRecord("team", "editKey", team.editKey, fieldsToPost);
                if (resp.getResultCode() == 0)
                {
                    team.teamID = teamID;
                    success = true;
                }
            }
            catch (HotRiotException) { }
            catch (Exception) { }

            return success;
        }

        /// <summary>
        /// Stores the visibility enum's integer value on the member record and, after a 0 result,
        /// on the local TeamMember. getTeamMembersFromTeamPK later filters on the Visible value.
        /// </summary>
        public static async Task<bool> updateTeamMemberVisibility(TeamMember teamMember, MainActivity.TeamMemberIsVisible teamMemberIsVisible)
        {
            bool success = false;
            NameValueCollection fieldsToPost = new NameValueCollection();
            // The enum is sent as the decimal text of its integer value, the form that
            // getTeamMembersFromTeamPK searches with.
            fieldsToPost.Add("visibility", ((int)teamMemberIsVisible).ToString());
            try
            {
                HRInsertResponse resp = await hotriot.submitKeyUpdateRecord("teamMembers", "editKey", teamMember.editKey, fieldsToPost);
                if (resp.getResultCode() == 0)
                {
                    teamMember.visibility = (int)teamMemberIsVisible;
                    success = true;
                }
            }
            catch (HotRiotException) { }
            catch (Exception) { }

            return success;
        }

        /// <summary>
        /// Deletes the member record that matches editKey. The returned HRResponse holds the result
        /// code; text and message are copied only for a non-zero code, and any exception is
        /// captured in hex instead of being thrown.
        /// </summary>
        public static async Task<HRResponse> deleteTeamMember(TeamMember teamMember)
        {
            HRResponse hrResponse = new HRResponse();
            try
            {
                NameValueCollection searchCriterion = new NameValueCollection();
                searchCriterion.Add("editKey", teamMember.editKey);
                HRDeleteResponse hrDeleteResponse = await hotriot.submitKeyDeleteRecord("teamMembers", searchCriterion);
                // Assigns the code and tests it in one expression, so processingCode is set on
                // success as well.
                if ((hrResponse.processingCode = hrDeleteResponse.getResultCode()) != 0)
                {
                    ResultDetails resultDetails = hrDeleteResponse.getResultDetails();
                    hrResponse.resultText = resultDetails.ResultText;
                    hrResponse.resultMessage = resultDetails.ResultMessage;
                }
            }
            catch (HotRiotException hex) { hrResponse.hex = hex; }
            catch (Exception ex) { hrResponse.hex = new HotRiotException("Exception", ex); }

            return hrResponse;
        }

        /// <summary>
        /// Same pattern as deleteTeamMember, applied to the team table and keyed by the team's
        /// editKey.
        /// </summary>
        public static async Task<HRResponse> deleteTeam(Team team)
        {
            HRResponse hrResponse = new HRResponse();
            try
            {
                NameValueCollection searchCriterion = new NameValueCollection();
                searchCriterion.Add("editKey", team.editKey);
                HRDeleteResponse hrDeleteResponse = await hotriot.submitKeyDeleteRecord("team", searchCriterion);
                if ((hrResponse.processingCode = hrDeleteResponse.getResultCode()) != 0)
                {
                    ResultDetails resultDetails = hrDeleteResponse.getResultDetails();
                    hrResponse.resultText = resultDetails.ResultText;
                    hrResponse.resultMessage = resultDetails.ResultMessage;
                }
            }
            catch (HotRiotException hex) { hrResponse.hex = hex; }
            catch (Exception ex) { hrResponse.hex = new HotRiotException("Exception", ex); }

            return hrResponse;
        }

        /// <summary>
        /// Issues the same delete as deleteTeamMember, a teamMembers record found by editKey; only
        /// the method name differs.
        /// </summary>
        public static async Task<HRResponse> leaveTeam(TeamMember teamMember)
        {
            HRResponse hrResponse = new HRResponse();
            try
            {
                NameValueCollection searchCriterion = new NameValueCollection();
                searchCriterion.Add("editKey", teamMember.editKey);
                HRDeleteResponse hrDeleteResponse = await hotriot.submitKeyDeleteRecord("teamMembers", searchCriterion);
                if ((hrResponse.processingCode = hrDeleteResponse.getResultCode()) != 0)
                {
                    ResultDetails resultDetails = hrDeleteResponse.getResultDetails();
                    hrResponse.resultText = resultDetails.ResultText;
                    hrResponse.resultMessage = resultDetails.ResultMessage;
                }
            }
            catch (HotRiotException hex) { hrResponse.hex = hex; }
            catch (Exception ex) { hrResponse.hex = new HotRiotException("Exception", ex); }

            return hrResponse;
        }

        /// <summary>
        /// Inserts a new team record and writes the outcome back onto the same Team object, which
        /// is also returned. On code 0 the server-assigned teamPK and the posting time are copied
        /// onto it; otherwise the result text and message are. Exceptions end up in
        /// team.hrResponse.hex.
        /// </summary>
        public static async Task<Team> saveTeam(Team team)
        {
            NameValueCollection fieldsToPost = new NameValueCollection();
            try
            {
                fieldsToPost.Add("teamName", team.teamName);
                fieldsToPost.Add("teamDescription", team.teamDescription);
                fieldsToPost.Add("teamID", team.teamID);
                // Numeric keys are sent as their decimal text, like every number this class posts.
                fieldsToPost.Add("teamOwnerPK", team.teamOwnerPK.ToString());
                fieldsToPost.Add("editKey", team.editKey);
                fieldsToPost.Add("teamOwnerUserKey", team.teamOwnerUserKey);

                HRInsertResponse insResp = await hotriot.submitRecord("team", fieldsToPost);
                team.hrResponse.processingCode = insResp.getResultCode();
                if (team.hrResponse.processingCode == 0)
                {
                    // The insert response echoes the stored record; the DataCount check skips
                    // parsing when the key value is missing.
                    FieldInfo fieldInfo = insResp.getInsertData().getFieldInfo("teamPK");
                    if (fieldInfo.DataCount > 0)
                    {
                        team.teamPK = long.Parse(fieldInfo[0]);
                    }

                    // getDatePosted's value goes straight into creationDateTicks, whereas search
                    // results parse the hsp-dateposted text into ticks.
                    team.creationDateTicks = insResp.getDatePosted();
                }
                else
                {
                    ResultDetails resultDetails = insResp.getResultDetails();
                    team.hrResponse.resultText = resultDetails.ResultText;
                    team.hrResponse.resultMessage = resultDetails.ResultMessage;
                }
            }
            catch (HotRiotException hex) { team.hrResponse.hex = hex; }
            catch (Exception ex) { team.hrResponse.hex = new HotRiotException("Exception", ex); }

            return team;
        }

        /// <summary>
        /// Inserts a team member record. On code 0 the generated teamMembersPK goes into
        /// teamMembersFK and the posting time onto the same object.
        /// </summary>
        public static async Task<TeamMember> saveTeamMember(TeamMember teamMember)
        {
            NameValueCollection fieldsToPost = new NameValueCollection();
            try
            {
                fieldsToPost.Add("memberEmail", teamMember.memberEmail);
                fieldsToPost.Add("memberName", teamMember.memberName);
                fieldsToPost.Add("teamFK", teamMember.teamFK.ToString());
                fieldsToPost.Add("memberFK", teamMember.memberFK.ToString());
                fieldsToPost.Add("visibility", teamMember.visibility.ToString());
                fieldsToPost.Add("editKey", teamMember.editKey);

                HRInsertResponse insResp = await hotriot.submitRecord("teamMembers", fieldsToPost);
                teamMember.hrResponse.processingCode = insResp.getResultCode();
                if (teamMember.hrResponse.processingCode == 0)
                {
                    FieldInfo fieldInfo = insResp.getInsertData().getFieldInfo("teamMembersPK");
                    if (fieldInfo.DataCount > 0)
                    {
                        // The new record's primary key is kept in the field named teamMembersFK;
                        // getTeamMemberSearchReaponse fills the same field from search results.
                        teamMember.teamMembersFK = long.Parse(fieldInfo[0]);
                    }

                    teamMember.creationDateTicks = insResp.getDatePosted();
                }
                else
                {
                    ResultDetails resultDetails = insResp.getResultDetails();
                    teamMember.hrResponse.resultText = resultDetails.ResultText;
                    teamMember.hrResponse.resultMessage = resultDetails.ResultMessage;
                }
            }
            catch (HotRiotException hex) { teamMember.hrResponse.hex = hex; }
            catch (Exception ex) { teamMember.hrResponse.hex = new HotRiotException("Exception", ex); }

            return teamMember;
        }

        /// <summary>
        /// Lists the teams owned by the logged-in user by searching on Utils.currentUser.userKey,
        /// which must already be set. Only HotRiotException is caught; other exceptions reach the
        /// caller.
        /// </summary>
        public static async Task<TeamSearchresponse> getTeamFromUserKey()
        {
            TeamSearchresponse teamSearchresponse = new TeamSearchresponse();
            try
            {
                NameValueCollection searchCriterion = new NameValueCollection();
                searchCriterion.Add("teamOwnerUserKey", Utils.currentUser.userKey);
                HRSearchResponse hrSearchResponse = await hotriot.submitSearch("getMyTeams", searchCriterion);
                if ((teamSearchresponse.hrResponse.processingCode = hrSearchResponse.getResultCode()) == 0)
                {
                    // Parses every record of the returned page into Team objects; no further pages
                    // are requested.
                    teamSearchresponse.teams = getTeamSearchReaponse(hrSearchResponse);
                }
                else
                {
                    ResultDetails resultDetails = hrSearchResponse.getResultDetails();
                    teamSearchresponse.hrResponse.resultText = resultDetails.ResultText;
                    teamSearchresponse.hrResponse.resultMessage = resultDetails.ResultMessage;
                }
            }
            catch (HotRiotException hex)
            {
                teamSearchresponse.hrResponse.hex = hex;
            }

            return teamSearchresponse;
        }

        /// <summary>
        /// Looks up one team by primary key. On code 0 the placeholder is replaced by the first
        /// parsed record, so the returned Team carries its own new hrResponse, not the one assigned
        /// above. A code 0 response with no records makes the [0] index throw
        /// ArgumentOutOfRangeException, which this method does not catch.
        /// </summary>
        public static async Task<Team> getTeamFromTeamPK(long teamPK)
        {
            Team team = new Team();
            try
            {
                NameValueCollection searchCriterion = new NameValueCollection();
                searchCriterion.Add("teamPK", teamPK.ToString());
                HRSearchResponse hrSearchResponse = await hotriot.submitSearch("getTeamFromTeamPK", searchCriterion);
                if ((team.hrResponse.processingCode = hrSearchResponse.getResultCode()) == 0)
                {
                    team = getTeamSearchReaponse(hrSearchResponse)[0];
                }
                else
                {
                    ResultDetails resultDetails = hrSearchResponse.getResultDetails();
                    team.hrResponse.resultText = resultDetails.ResultText;
                    team.hrResponse.resultMessage = resultDetails.ResultMessage;
                }
            }
            catch (HotRiotException hex)
            {
                team.hrResponse.hex = hex;
            }

            return team;
        }

        /// <summary>
        /// Same as getTeamFromTeamPK, but the team is found by the public teamID that updateTeamID
        /// creates.
        /// </summary>
        public static async Task<Team> getTeamFromTeamID(string teamID)
        {
            Team team = new Team();
            try
            {
                NameValueCollection searchCriterion = new NameValueCollection();
                searchCriterion.Add("teamID", teamID);
                HRSearchResponse hrSearchResponse = await hotriot.submitSearch("findTeamByTeamID", searchCriterion);
                if ((team.hrResponse.processingCode = hrSearchResponse.getResultCode()) == 0)
                {
                    team = getTeamSearchReaponse(hrSearchResponse)[0];
                }
                else
                {
                    ResultDetails resultDetails = hrSearchResponse.getResultDetails();
                    team.hrResponse.resultText = resultDetails.ResultText;
                    team.hrResponse.resultMessage = resultDetails.ResultMessage;
                }
            }
            catch (HotRiotException hex)
            {
                team.hrResponse.hex = hex;
            }

            return team;
        }


        /// <summary>
        /// Builds one Team per record of the current page. Record indexes start at 1 and run to
        /// RecordCount inclusive. Each field is copied only when it is present and non-empty, so
        /// absent fields keep Team's defaults; numeric fields go through long.Parse and throw on
        /// non-numeric text.
        /// </summary>
        private static List<Team> getTeamSearchReaponse(HRSearchResponse hrSearchResponse)
        {
            List<Team> teams = new List<Team>();

            RecordCountDetails recordCountDetails = hrSearchResponse.getRecordCountInfo();
            int recordCount = recordCountDetails.RecordCount;
            for (int i = 1; i <= recordCount; i++)
            {
                Team team = new Team();
                DatabaseRecord databaseRecord = hrSearchResponse.getRecord(i);
                FieldInfo fieldInfo = databaseRecord.getFieldInfo("hsp-dateposted");
                if (fieldInfo != null &&
                    fieldInfo.DataCount != 0)
                {
                    // The posting time arrives as text in dateTimeFormat and is stored as ticks;
                    // ParseExact leaves the DateTime kind unspecified.
                    team.creationDateTicks = DateTime.ParseExact(fieldInfo[0], dateTimeFormat, dateTimeCultureInfo).Ticks;
                }

                fieldInfo = databaseRecord.getFieldInfo("teamName");
                if (fieldInfo != null &&
                    fieldInfo.DataCount != 0)
                {
                    team.teamName = fieldInfo[0];
                }

                fieldInfo = databaseRecord.getFieldInfo("teamDescription");
                if (fieldInfo != null &&
                    fieldInfo.DataCount != 0)
                {
                    team.teamDescription = fieldInfo[0];
                }

                fieldInfo = databaseRecord.getFieldInfo("teamID");
                if (fieldInfo != null &&
                    fieldInfo.DataCount != 0)
                {
                    team.teamID = fieldInfo[0];
                }

                fieldInfo = databaseRecord.getFieldInfo("editKey");
                if (fieldInfo != null &&
                    fieldInfo.DataCount != 0)
                {
                    team.editKey = fieldInfo[0];
                }

                fieldInfo = databaseRecord.getFieldInfo("teamOwnerPK");
                if (fieldInfo != null &&
                    fieldInfo.DataCount != 0)
                {
                    team.teamOwnerPK = long.Parse(fieldInfo[0]);
                }

                fieldInfo = databaseRecord.getFieldInfo("teamPK");
                if (fieldInfo != null &&
                    fieldInfo.DataCount != 0)
                {
                    team.teamPK = long.Parse(fieldInfo[0]);
                }

                fieldInfo = databaseRecord.getFieldInfo("teamOwnerUserKey");
                if (fieldInfo != null &&
                    fieldInfo.DataCount != 0)
                {
                    team.teamOwnerUserKey = fieldInfo[0];
                }

                teams.Add(team);
            }

            return teams;
        }

        /// <summary>
        /// Finds one user's membership records by memberFK. Passing null as teamFK makes the parser
        /// read teamFK from each record, because these memberships belong to different teams.
        /// </summary>
        public static async Task<TeamMembersSearchresponse> getJoinedTeams(long userpk)
        {
            TeamMembersSearchresponse teamMembersSearchresponse = new TeamMembersSearchresponse();
            try
            {
                NameValueCollection searchCriterion = new NameValueCollection();
                searchCriterion.Add("memberFK", userpk.ToString());
                HRSearchResponse hrSearchResponse = await hotriot.submitSearch("getJoinedTeams", searchCriterion);
                if ((teamMembersSearchresponse.hrResponse.processingCode = hrSearchResponse.getResultCode()) == 0)
                {
                    getTeamMemberSearchReaponse(null, hrSearchResponse, teamMembersSearchresponse);
                }
                else
                {
                    ResultDetails resultDetails = hrSearchResponse.getResultDetails();
                    teamMembersSearchresponse.hrResponse.resultText = resultDetails.ResultText;
                    teamMembersSearchresponse.hrResponse.resultMessage = resultDetails.ResultMessage;
                }
            }
            catch (HotRiotException hex)
            {
                teamMembersSearchresponse.hrResponse.hex = hex;
            }

            return teamMembersSearchresponse;
        }

        /// <summary>
        /// Returns only the members whose visibility equals TeamMemberIsVisible.Visible;
        /// getAllTeamMembersFromTeamPK runs the same search without that filter.
        /// </summary>
        public static async Task<TeamMembersSearchresponse> getTeamMembersFromTeamPK(long teamFK)
        {
            TeamMembersSearchresponse teamMembersSearchresponse = new TeamMembersSearchresponse();
            try
            {
                NameValueCollection searchCriterion = new NameValueCollection();
                searchCriterion.Add("teamFK", teamFK.ToString());
                // Sent as the integer text of the enum, matching what updateTeamMemberVisibility
                // stores.
                searchCriterion.Add("visibility", ((int)MainActivity.TeamMemberIsVisible.Visible).ToString());
                HRSearchResponse hrSearchResponse = await hotriot.submitSearch("getTeamMembersFromTeamPK", searchCriterion);
                if ((teamMembersSearchresponse.hrResponse.processingCode = hrSearchResponse.getResultCode()) == 0)
                {
                    // teamFK is passed on, so every member gets the queried team without that
                    // field being read from the record.
                    getTeamMemberSearchReaponse(teamFK, hrSearchResponse, teamMembersSearchresponse);
                }
                else
                {
                    ResultDetails resultDetails = hrSearchResponse.getResultDetails();
                    teamMembersSearchresponse.hrResponse.resultText = resultDetails.ResultText;
                    teamMembersSearchresponse.hrResponse.resultMessage = resultDetails.ResultMessage;
                }
            }
            catch (HotRiotException hex)
            {
                teamMembersSearchresponse.hrResponse.hex = hex;
            }

            return teamMembersSearchresponse;
        }

        public static async Task<TeamMembersSearchresponse> getAllTeamMembersFromTeamPK(long teamFK)
        {
            TeamMembersSearchresponse teamMembersSearchresponse = new TeamMembersSearchresponse();
            try
            {
                NameValueCollection searchCriterion = new NameValueCollection();
                searchCriterion.Add("teamFK", teamFK.ToString());
                HRSearchResponse hrSearchResponse = await hotriot.submitSearch("getAllTeamMembersFromTeamPK", searchCriterion);
                if ((teamMembersSearchresponse.hrResponse.processingCode = hrSearchResponse.getResultCode()) == 0)
                {
                    getTeamMemberSearchReaponse(teamFK, hrSearchResponse, teamMembersSearchresponse);
                }
                else
                {
                    ResultDetails resultDetails = hrSearchResponse.getResultDetails();
                    teamMembersSearchresponse.hrResponse.resultText = resultDetails.ResultText;
                    teamMembersSearchresponse.hrResponse.resultMessage = resultDetails.ResultMessage;
                }
            }
            catch (HotRiotException hex)
            {
                teamMembersSearchresponse.hrResponse.hex = hex;
            }

            return teamMembersSearchresponse;
        }

        /// <summary>
        /// Appends one TeamMember per record to the list already held by the response, so
        /// TeamMembersSearchresponse must create that list. When teamFK has a value it is used for
        /// every member; when it is null, each record's own teamFK field is parsed.
        /// </summary>
        private static void getTeamMemberSearchReaponse(long? teamFK, HRSearchResponse hrSearchResponse, TeamMembersSearchresponse teamMembersSearchresponse)
        {
            RecordCountDetails recordCountDetails = hrSearchResponse.getRecordCountInfo();
            int recordCount = recordCountDetails.RecordCount;
            for (int i = 1; i <= recordCount; i++)
            {
                TeamMember teamMember = new TeamMember();
                DatabaseRecord databaseRecord = hrSearchResponse.getRecord(i);
                // The posting time text is converted to ticks with the class's date format and
                // culture.
                FieldInfo fieldInfo = databaseRecord.getFieldInfo("hsp-datePosted");
                if (fieldInfo != null &&
                    fieldInfo.DataCount != 0)
                {
                    teamMember.creationDateTicks = DateTime.ParseExact(fieldInfo[0], dateTimeFormat, dateTimeCultureInfo).Ticks;
                }

                fieldInfo = databaseRecord.getFieldInfo("memberName");
                if (fieldInfo != null &&
                    fieldInfo.DataCount != 0)
                {
                    teamMember.memberName = fieldInfo[0];
                }

                fieldInfo = databaseRecord.getFieldInfo("memberEmail");
                if (fieldInfo != null &&
                    fieldInfo.DataCount != 0)
                {
                    teamMember.memberEmail = fieldInfo[0];
                }

                fieldInfo = databaseRecord.getFieldInfo("memberFK");
                if (fieldInfo != null &&
                    fieldInfo.DataCount != 0)
                {
                    teamMember.memberFK = long.Parse(fieldInfo[0]);
                }

                fieldInfo = databaseRecord.getFieldInfo("visibility");
                if (fieldInfo != null &&
                    fieldInfo.DataCount != 0)
                {
                    teamMember.visibility = int.Parse(fieldInfo[0]);
                }

                fieldInfo = databaseRecord.getFieldInfo("editKey");
                if (fieldInfo != null &&
                    fieldInfo != null &&
                    fieldInfo.DataCount != 0)
                {
                    teamMember.editKey = fieldInfo[0];
                }

                fieldInfo = databaseRecord.getFieldInfo("teamMembersPK");
                if (fieldInfo != null &&
                    fieldInfo.DataCount != 0)
                {
                    teamMember.teamMembersFK = long.Parse(fieldInfo[0]);
                }

                // A supplied teamFK overrides whatever the record holds, so every member of the
                // batch gets the same team.
                if (teamFK != null)
                {
                    teamMember.teamFK = (long)teamFK;
                }
                else
                {
                    fieldInfo = databaseRecord.getFieldInfo("teamFK");
                    if (fieldInfo != null &&
                        fieldInfo.DataCount != 0)
                    {
                        teamMember.teamFK = long.Parse(fieldInfo[0]);
                    }
                }

                teamMembersSearchresponse.teamMembers.Add(teamMember);
            }
        }

        /// <summary>
        /// Registers a new account. It generates a 30-character apiKey and a userKey, inserts the
        /// user record, and on code 0 copies the server's key fields back, stores the user and its
        /// password-lookup flag locally and posts the bundle request. Failures go to
        /// currentUser.hrResponse, and the same object is returned.
        /// </summary>
        public static async Task<CurrentUser> userRegistration(CurrentUser currentUser, string iosDeviceIdentifier, string iosDeviceID, string androidDeviceIdentifier, string androidDeviceID, bool pswdLookupFlag)
        {
            NameValueCollection parameters = new NameValueCollection();
            try
            {
                // apiKeyLength is 30, so the key is a 30-character string from the library's
                // unique-key helper.
                parameters.Add("apiKey", DorraVio.helpers.GetUniqueKey(apiKeyLength, true));
                parameters.Add("userName", currentUser.userName);
                parameters.Add("password", currentUser.password);
                parameters.Add("name", currentUser.name);
                // The user key is created on the device, not by the server; the value read back
                // from the record below is whatever the server stored.
                parameters.Add("userKey", GuidGenerator.getSortedTimeBasedGUID());

                HRInsertResponse hrInsertResponse = await HotRiot.getHotRiotInstance.submitRecord("draderioUser", parameters);
                if ((currentUser.hrResponse.processingCode = hrInsertResponse.getResultCode()) == 0)
                {
                    DatabaseRecord resultRecord = hrInsertResponse.getInsertData();
                    FieldInfo fieldInfo = resultRecord.getFieldInfo("draderioUserPK");
                    if (fieldInfo.DataCount > 0)
                    {
                        currentUser.userPrimaryKey = long.Parse(fieldInfo[0]);
                    }

                    fieldInfo = resultRecord.getFieldInfo("userKey");
                    if (fieldInfo != null &&
                        fieldInfo.DataCount > 0)
                    {
                        currentUser.userKey = fieldInfo[0];
                    }

                    fieldInfo = resultRecord.getFieldInfo("apiKey");
                    if (fieldInfo != null &&
                        fieldInfo.DataCount > 0)
                    {
                        currentUser.apiKey = fieldInfo[0];
                    }

                    currentUser.datePosted = hrInsertResponse.getDatePosted();

                    // Local storage happens only after the server accepted the record, so a failed
                    // registration leaves no local user behind.
                    FFNDB.saveUser(currentUser);

                    FFNDB.saveUserPswdLookup(currentUser.userName, pswdLookupFlag);

                    // createDynamoDBBundle contains no await, so although it returns a Task it
                    // runs to completion on this thread, blocking on its HTTP request. Its
                    // returned text is ignored here.
                    createDynamoDBBundle(currentUser);
                }
                else
                {
                    ResultDetails resultDetails = hrInsertResponse.getResultDetails();
                    currentUser.hrResponse.resultText = resultDetails.ResultText;
                    currentUser.hrResponse.resultMessage = resultDetails.ResultMessage;
                }
            }
            catch (HotRiotException hex) { currentUser.hrResponse.hex = hex; }
            catch (Exception ex) { currentUser.hrResponse.hex = new HotRiotException("Exception", ex); }

            // hex is null whenever no exception was caught, so the background invitation check
            // also runs when the server returned a non-zero result code.
            if (currentUser.hrResponse.hex == null)
            {
                // Fire-and-forget: registration returns without waiting, and the lambda's own
                // catch keeps a failure from surfacing as an unobserved task exception.
                _ = Task.Run(async () => {
                    try
                    {
                        // when a new user is registered we have to see if they have been invited
                        // to any conversation.  If they have, we need to update the
                        // invitation to registered.
                        await completeRegistration(currentUser.userName);
                    }
                    catch (Exception) { }
                });
            }

            Logging.logResponse(currentUser, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString(),
                                    new Object[] { currentUser, iosDeviceID, androidDeviceID });

            return currentUser;
        }

        /// <summary>
        /// Posts a createUser action carrying the user's apiKey and primary key as hand-built JSON.
        /// It returns the response body, or the exception message when anything fails. Example body
        /// for key k and primary key 42: {"action" : "createUser","apiKey" : "k","userPK" : 42}.
        /// There is no await, so the method finishes synchronously.
        /// </summary>
        public static async Task<string> createDynamoDBBundle(CurrentUser currentUser)
        {
            string result = string.Empty;
            try
            {
                StringBuilder jsonString = new StringBuilder("{");

                jsonString.Append("\"action\" : \"createUser\",");
                jsonString.Append("\"apiKey\" : \"" + currentUser.apiKey + "\",");
                // userPK is written without quotes, so it is a JSON number, while apiKey is a JSON
                // string.
                jsonString.Append("\"userPK\" : " + currentUser.userPrimaryKey.ToString());
                jsonString.Append("}");

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(lambdaEndPoint);
                request.ContentType = "application/json";
                request.Method = "POST";

                // Disposing the writer flushes and closes the request stream before GetResponse is
                // called.
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    streamWriter.Write(jsonString.ToString());
                    streamWriter.Flush();
                }

                // GetResponse blocks until the server answers. A protocol error status raises
                // WebException, which the catch turns into the returned message.
                var httpResponse = (HttpWebResponse)request.GetResponse();
                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    result = streamReader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                result = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Same request shape as createDynamoDBBundle, with action ckBundle. Here a failure yields
        /// an empty string instead of the exception message, so callers cannot tell an error from
        /// an empty body.
        /// </summary>
        public static async Task<string> cKAPIKey(CurrentUser currentUser)
        {
            string result = string.Empty;
            try
            {
                StringBuilder jsonString = new StringBuilder("{");

                jsonString.Append("\"action\" : \"ckBundle\",");
                jsonString.Append("\"apiKey\" : \"" + currentUser.apiKey + "\",");
                jsonString.Append("\"userPK\" : " + currentUser.userPrimaryKey.ToString());
                jsonString.Append("}");

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(lambdaEndPoint);
                request.ContentType = "application/json";
                request.Method = "POST";

                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    streamWriter.Write(jsonString.ToString());
                    streamWriter.Flush();
                }

                var httpResponse = (HttpWebResponse)request.GetResponse();
                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    result = streamReader.ReadToEnd();
                }
            }
            catch (Exception) { }
            return result;
        }

        /// <summary>
        /// When a new user is registered we have to see if they have been invited to any conversation. If they have,
        /// we need to update the invitation to registered.
        /// </summary>
        /// <param name="invitedUserEmailAddress"></param>
        /// <returns></returns>
        private static async Task completeRegistration(string invitedUserEmailAddress)
        {

            // Any invitation addressed to the new user's email gets registrationStatus 1, the
            // counterpart of the 0 that postDRADERIOInvitation writes. Nothing happens when
            // getInvitationFromEmailAddress finds no invitation, and every failure is swallowed.
            try
            {
                string invitationPK = await getInvitationFromEmailAddress(invitedUserEmailAddress);
                if (invitationPK != null)
                {
                    NameValueCollection invitation = new NameValueCollection();
                    invitation.Add("registrationStatus", "1");
                    // Key update-insert against invitationPK, so the invitation that was found is
                    // changed in place.
                    await hotriot.submitKeyUpdateInsertRecord("invitation", "invitationPK", invitationPK, invitation);
                }
            }
            catch (Exception) { /* something bad happend */ }
        }

        /// <summary>
        /// Signs the device out. This device's push registration is removed on the server in the
        /// background; then the in-memory and stored user are cleared, SigR is disconnected and its
        /// user reset, and the push token is marked as not saved.
        /// </summary>
        public static void logoutCurrentUser()
        {
            // This phone's push registration for the user is removed in the background.
            NameValueCollection device = new NameValueCollection();
            // The user key and the token are read first, while the stored user still exists;
            // deleteCurrentLoggedInUser runs only afterwards.
            device.Add("userKey", FFNDB.getUserKey());
            device.Add("deviceToken", Firebase.Iid.FirebaseInstanceId.Instance.Token);
            // Task.Run returns at once and the delete's failures are swallowed, so logout never
            // waits for the network.
            Task.Run(async () => { try { await hotriot.submitKeyDeleteRecord("draderioUserAndroidDeviceIDs", device); } catch (Exception) { } });
            Utils.currentUser = null;
            FFNDB.deleteCurrentLoggedInUser();
            SigR.signalRDisconnect();
            SigR.resetSigRUser();
            TokenIDListenerService.writeTokenSaveStatus(false);
        }

        /// <summary>
        /// Reads the logged-in user from the local store only; no request is made.
        /// </summary>
        public static CurrentUser getCurrentUserInfoLocal()
        {
            return FFNDB.getUser();
        }

        /// <summary>
        /// Logs in with email and password through login, copies the registration record's fields
        /// onto a new CurrentUser, stores it locally and starts the device-list lookups. The server
        /// session is logged out again afterwards, whether or not the login succeeded.
        /// </summary>
        public static async Task<CurrentUser> getUserInfo(String emailAddress, String password)
        {
            CurrentUser currentUser = new CurrentUser();
            try
            {
                HRSearchResponse hrSearchResponse = await login(emailAddress, password);
                if ((currentUser.hrResponse.processingCode = hrSearchResponse.getResultCode()) == 0)
                {
                    // getRegRecord reads the registration record attached to a login search, not
                    // an ordinary search record.
                    DatabaseRecord resultRecord = hrSearchResponse.getRegRecord();
                    FieldInfo fieldInfo = resultRecord.getFieldInfo("name");
                    if (fieldInfo.DataCount > 0)
                    {
                        currentUser.name = fieldInfo[0];
                    }

                    fieldInfo = resultRecord.getFieldInfo("userName");
                    if (fieldInfo.DataCount > 0)
                    {
                        currentUser.userName = fieldInfo[0];
                    }

                    fieldInfo = resultRecord.getFieldInfo("password");
                    if (fieldInfo.DataCount > 0)
                    {
                        currentUser.password = fieldInfo[0];
                    }

                    fieldInfo = resultRecord.getFieldInfo("draderioUserPK");
                    if (fieldInfo.DataCount > 0)
                    {
                        currentUser.userPrimaryKey = long.Parse(fieldInfo[0]);
                    }

                    fieldInfo = resultRecord.getFieldInfo("userKey");
                    if (fieldInfo != null &&
                        fieldInfo.DataCount > 0)
                    {
                        currentUser.userKey = fieldInfo[0];
                    }

                    fieldInfo = resultRecord.getFieldInfo("hsp-dateposted");
                    if (fieldInfo.DataCount > 0)
                    {
                        // datePosted takes the second value of hsp-dateposted parsed as a number,
                        // while the search parsers elsewhere parse the first value as formatted
                        // date text.
                        currentUser.datePosted = long.Parse(fieldInfo[1]);
                    }

                    fieldInfo = resultRecord.getFieldInfo("apiKey");
                    if (fieldInfo.DataCount > 0)
                    {
                        currentUser.apiKey = fieldInfo[0];
                    }

                    // The user is stored before the device lists are filled.
                    FFNDB.saveUser(currentUser);
                    // Both lookups are async void, so each returns at its first await. They finish
                    // after this method has returned and may later write an error into
                    // currentUser.hrResponse.
                    getUserAndroidDeviceIDs(currentUser);
                    getUseriOSDeviceIDs(currentUser);
                }
                else
                {
                    ResultDetails resultDetails = hrSearchResponse.getResultDetails();
                    currentUser.hrResponse.resultText = resultDetails.ResultText;
                    currentUser.hrResponse.resultMessage = resultDetails.ResultMessage;
                }
            }
            catch (HotRiotException hex)
            {
                currentUser.hrResponse.hex = hex;
            }

            // submitLogout closes the login session in every case, and its failure is ignored.
            try
            {
                await hotriot.submitLogout();
            }
            catch (Exception) { }

            Logging.logResponse(currentUser, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString(), new Object[] { emailAddress });
            return currentUser;
        }

        /// <summary>
        /// Plain login search. Callers must check the result code themselves, and exceptions
        /// propagate.
        /// </summary>
        public static async Task<HRSearchResponse> login(string emailAddress, string password)
        {
            NameValueCollection searchCriterion = new NameValueCollection();
            searchCriterion.Add("userName", emailAddress);
            searchCriterion.Add("password", password);
            return await hotriot.submitSearch("draderioUserLogin", searchCriterion);
        }

        /// <summary>
        /// Asks the server to run its lost-login lookup for an email, but only when the local flag
        /// saved at registration allows it. Otherwise it returns code 18 with a fixed message and
        /// makes no request. A non-zero server code copies text and message; a HotRiotException
        /// goes into hex.
        /// </summary>
        public static async Task<LoginLookup> loginLookup(string emailAddress)
        {
            LoginLookup loginLookup = new LoginLookup();
            if (!FFNDB.getUserPswdLookupFlag(emailAddress))
            {
                // 18 is a local code set here, not one received from the server.
                loginLookup.processingCode = 18;
                loginLookup.resultText = "Invalid request.";
                loginLookup.resultMessage = "Login lookup is not available.";
                return loginLookup;
            }

            NameValueCollection searchCriterion = new NameValueCollection();
            searchCriterion.Add("userName", emailAddress);
            try
            {
                HRLoginLookupResponse hrLoginLookupResponse = await hotriot.submitLostLoginLookup("draderioUserLoginLookup", searchCriterion);
                if ((loginLookup.processingCode = hrLoginLookupResponse.getResultCode()) != 0)
                {
                    ResultDetails resultDetails = hrLoginLookupResponse.getResultDetails();
                    loginLookup.resultText = resultDetails.ResultText;
                    loginLookup.resultMessage = resultDetails.ResultMessage;
                }
            }
            catch (HotRiotException hex)
            {
                loginLookup.hex = hex;
            }

            Logging.logResponse(loginLookup, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString(), new Object[] { emailAddress });
            return loginLookup;
        }

        /// <summary>
        /// Uploads a note record together with its file. Scalar fields go in fieldsToPost, and the
        /// local file path travels separately in postingValues. On code 0 the note gets the
        /// server's file names and URLs, plus a thumbnail URL for pictures; otherwise it gets the
        /// result text. The returned AddNoteResponse wraps the same note, so callers read the
        /// outcome from note.hrResponse.
        /// </summary>
        public static async Task<AddNoteResponse> addNote(Note note, ServiceRequestOptions serviceRequestOptions)
        {
            NameValueCollection postingValues = null;
            NameValueCollection fieldsToPost = new NameValueCollection();
            AddNoteResponse addNoteResponse = new AddNoteResponse(note);
            try
            {
                fieldsToPost.Add("fromUserFK", note.userPrimaryKey.ToString());
                fieldsToPost.Add("footNoteType", note.footNoteType.ToString());
                fieldsToPost.Add("footNoteSubType", note.footNoteSubType.ToString());
                fieldsToPost.Add("footNoteFileType", note.footNoteFileType.ToString());
                fieldsToPost.Add("footNoteName", note.footNoteName);
                fieldsToPost.Add("fromUserKey", note.userKey);
                // Dates are written in dateTimeFormat with the fixed culture so that readers can
                // ParseExact them.
                fieldsToPost.Add("datePosted", note.datePosted.ToString(dateTimeFormat, dateTimeCultureInfo));
                fieldsToPost.Add("expirationDate", note.expirationDate.ToString(dateTimeFormat, dateTimeCultureInfo));
                postingValues = new NameValueCollection();
                postingValues.Add("footNoteFile", note.footNoteFile);
                fieldsToPost.Add("conversationKey", note.conversationKey);
                // The note's primary key is generated on the device by primeTheNote and sent with
                // the record.
                fieldsToPost.Add("footNotePK", note.footNotePrimaryKey);
                fieldsToPost.Add("caption", note.caption);
                fieldsToPost.Add("statusType", ((int)note.statusType).ToString());
                fieldsToPost.Add("rotation", note.rotation.ToString());
                fieldsToPost.Add("fromUserName", note.fromUserName);
                fieldsToPost.Add("taskCategory", note.taskCategory);

                // serviceRequestOptions may be null; processPendingNotes sets fileUploadAsync to
                // false on it before calling here.
                HRInsertResponse hrInsertResponse = await HotRiot.getHotRiotInstance.submitRecord("footNoteA", fieldsToPost, postingValues, serviceRequestOptions);
                if ((note.hrResponse.processingCode = hrInsertResponse.getResultCode()) == 0)
                {
                    FieldInfo fileInfo = hrInsertResponse.getInsertData().getFieldInfo("footNoteFile");
                    if (fileInfo.DataCount > 0)
                    {
                        // Index 0 holds the stored file name and index 1 the full name;
                        // processPendingNotes later renames the local file to fileNameFull.
                        note.fileName = fileInfo[0];
                        note.fileNameFull = fileInfo[1];
                        note.fileURL = fileInfo.FileLinkURL;

                        if (fileInfo.IsPicture)
                        {
                            note.thumbnailURL = fileInfo.ThumbnailLinkURL;
                        }
                    }
                }
                else
                {
                    ResultDetails resultDetails = hrInsertResponse.getResultDetails();
                    note.hrResponse.resultText = resultDetails.ResultText;
                    note.hrResponse.resultMessage = resultDetails.ResultMessage;
                }
            }
            catch (HotRiotException hex)
            {
                String exceptionType = (string)hex.Data["exceptionType"];
                note.hrResponse.hex = hex;
            }

            Logging.logResponse(note, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString(), new Object[] { note });
            return addNoteResponse;
        }

        /// <summary>
        /// Adds one recipient to a conversation, starting from their email. Code 9, which this
        /// class reads as no matching record, sends an invitation in the background and drops the
        /// local delivery-status row for that email. Code 0 checks participation and inserts a
        /// conversationParticipants record only if the user is not already in. Any other failure is
        /// copied onto addUserResponse.hrResponse.
        /// </summary>
        public static async Task addUserToConversation(AddUserResponse addUserResponse, long fromUserPrimaryKey)
        {
            NameValueCollection conversationParticipant = new NameValueCollection();
            CurrentUser userToAdd = await getUserKeyInfo(addUserResponse.userEmail);
            if (userToAdd.hrResponse.processingCode == 9)
            {
                _ = Task.Run(async () => {
                    try
                    {
                        await postDRADERIOInvitation(addUserResponse.userEmail, addUserResponse.conversationKey);
                    }
                    catch (Exception) { }
                });

                // Runs without waiting for the invitation task started just above.
                FFNDB.deleteUserActiveNoteDeliveryStatus(addUserResponse.userEmail, addUserResponse.conversationKey);
            }
            else if (userToAdd.hrResponse.processingCode == 0 &&
                     userToAdd.hrResponse.hex == null)
            {
                addUserResponse.name = userToAdd.name;
                NoteParticipant noteParticipant = await getUserNoteParticipation(addUserResponse.conversationKey, userToAdd.userPrimaryKey);
                if (noteParticipant.hrResponse.processingCode == 0 &&
                    noteParticipant.hrResponse.hex == null)
                {
                    // An existing participant needs no new record, so addUserResponse.hrResponse
                    // keeps its initial values.
                    if (!noteParticipant.participating)
                    {
                        conversationParticipant.Add("conversationKey", addUserResponse.conversationKey);
                        conversationParticipant.Add("userKey", userToAdd.userKey);
                        conversationParticipant.Add("draderioUserFK", userToAdd.userPrimaryKey.ToString());
                        conversationParticipant.Add("taskOwnerFK", fromUserPrimaryKey.ToString());
                        // userPrimaryKey is set before the insert, so wasUserAddedToConversation
                        // can match this response even when the insert fails.
                        addUserResponse.userPrimaryKey = userToAdd.userPrimaryKey;
                        try
                        {
                            HRInsertResponse insResp = await hotriot.submitRecord("conversationParticipants", conversationParticipant);
                            conversationParticipant.Clear();
                            // Codes 0 and 29 both count as success here and in
                            // addUsersToConversation; only other codes copy the result details.
                            if ((addUserResponse.hrResponse.processingCode = insResp.getResultCode()) != 0 &&
                                addUserResponse.hrResponse.processingCode != 29)
                            {
                                ResultDetails resultDetails = insResp.getResultDetails();
                                addUserResponse.hrResponse.resultText = resultDetails.ResultText;
                                addUserResponse.hrResponse.resultMessage = resultDetails.ResultMessage;
                            }
                        }
                        catch (HotRiotException hex)
                        {
                            addUserResponse.hrResponse.hex = hex;
                        }
                    }
                }
                else
                {
                    addUserResponse.hrResponse = noteParticipant.hrResponse;
                }
            }
            else
            {
                addUserResponse.hrResponse = userToAdd.hrResponse;
            }
        }

        /// <summary>
        /// Posts feedback tied to the locally stored user, with a UTC timestamp. Every failure,
        /// including a missing local user, is swallowed.
        /// </summary>
        public static async Task sendFeedback(string feedback)
        {
            try
            {
                NameValueCollection fieldsToPost = new NameValueCollection();
                CurrentUser currentUser = FFNDB.getUser();
                fieldsToPost.Add("feedback", feedback);
                fieldsToPost.Add("userFK", currentUser.userPrimaryKey.ToString());
                fieldsToPost.Add("userEmail", currentUser.userName);
                fieldsToPost.Add("datePosted", DateTime.UtcNow.ToString(dateTimeFormat, dateTimeCultureInfo));
                await hotriot.submitRecord("feedback", fieldsToPost);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Records an invitation for an email that has no account and links it to the conversation.
        /// Code 0 gives the new invitationPK. Code 4, which this class uses for a record that is
        /// not unique, means an invitation already exists, so its key is looked up instead. With a
        /// key in hand, an invitationConversationList record pairs it with the conversation.
        /// Finally the email is stored locally as a recipient and as a participating non-user.
        /// </summary>
        private static async Task postDRADERIOInvitation(String invitedUserEmail, string conversationKey)
        {
            NameValueCollection invitation = new NameValueCollection();
            invitation.Add("datePosted", DateTime.UtcNow.ToString(dateTimeFormat, dateTimeCultureInfo));
            invitation.Add("invitedUserEmail", invitedUserEmail);
            CurrentUser currentUser = FFNDB.getUser();
            invitation.Add("invitingUserName", currentUser.name);
            invitation.Add("invitingUserEmail", currentUser.userName);
            invitation.Add("invitingUserFK", currentUser.userPrimaryKey.ToString());
            // 0 marks the invitee as unregistered; completeRegistration later writes 1.
            invitation.Add("registrationStatus", "0");
            try
            {
                HRInsertResponse insResp = await hotriot.submitRecord("invitation", invitation);
                int resultCode = insResp.getResultCode();
                if (resultCode == 0 ||
                    resultCode == 4)
                {
                    string invitationPK = null;
                    if (resultCode == 0)
                    {
                        FieldInfo fieldInfo = insResp.getInsertData().getFieldInfo("invitationPK");
                        if (fieldInfo.DataCount != 0)
                        {
                            invitationPK = fieldInfo[0];
                        }
                    }
                    else
                    {
                        // The existing invitation is found by email alone.
                        invitationPK = await getInvitationFromEmailAddress(invitedUserEmail);
                    }

                    if (invitationPK != null)
                    {
                        invitation.Clear();
                        invitation.Add("conversationKey", conversationKey);
                        invitation.Add("invitationFK", invitationPK);
                        // invitationCKEM is the email followed directly by the conversation key,
                        // so email E and key K give EK, one value per invitee and conversation.
                        invitation.Add("invitationCKEM", invitedUserEmail + conversationKey);
                        await hotriot.submitRecord("invitationConversationList", invitation);
                    }
                }
                // The local user object read above is reused as a carrier: its name and userName
                // are overwritten with the invitee's email before it is saved to the recipient
                // list.
                currentUser.name = invitedUserEmail;
                currentUser.userName = invitedUserEmail;
                FFNDB.saveUserToRecipientList(currentUser);
                // These two local writes run even when the server insert returned another code,
                // but not after an exception.
                FFNDB.saveParticipatingNonUser(invitedUserEmail, conversationKey);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns the invitationPK of the first invitation found for an email, or null when there
        /// is none or the call fails; exceptions never escape.
        /// </summary>
        private static async Task<string> getInvitationFromEmailAddress(string invitedUserEmail)
        {
            string invitationPK = null;
            try
            {
                NameValueCollection searchCriterion = new NameValueCollection();
                searchCriterion.Add("invitedUserEmail", invitedUserEmail);
                HRSearchResponse hRSearchResponse = await hotriot.submitSearch("getInvitationFromEmailAddress", searchCriterion);
                if (hRSearchResponse.getResultCode() == 0)
                {
                    // getRecord() without an index reads the first record of the result.
                    FieldInfo fieldInfo = hRSearchResponse.getRecord().getFieldInfo("invitationPK");
                    if (fieldInfo.DataCount != 0)
                    {
                        invitationPK = fieldInfo[0];
                    }
                }
            }
            catch (Exception) { }

            return invitationPK;
        }

        /// <summary>
        /// Looks up a user's public fields by email. Exceptions of any type are captured in hex.
        /// </summary>
        public static async Task<CurrentUser> getUserPublicInfo(String userEmail)
        {
            CurrentUser currentUser = new CurrentUser();
            NameValueCollection searchCriterion = new NameValueCollection();
            searchCriterion.Add("userName", userEmail);
            try
            {
                HRSearchResponse hrSearchResponse = await hotriot.submitSearch("getUserFromEmail", searchCriterion);
                if ((currentUser.hrResponse.processingCode = hrSearchResponse.getResultCode()) == 0)
                {
                    DatabaseRecord databaseRecord = hrSearchResponse.getRecord();
                    FieldInfo fieldInfo = databaseRecord.getFieldInfo("name");
                    if (fieldInfo.DataCount > 0)
                    {
                        currentUser.name = fieldInfo[0];
                    }

                    fieldInfo = databaseRecord.getFieldInfo("userName");
                    if (fieldInfo.DataCount > 0)
                    {
                        currentUser.userName = fieldInfo[0];
                    }

                    fieldInfo = databaseRecord.getFieldInfo("draderioUserPK");
                    if (fieldInfo.DataCount > 0)
                    {
                        currentUser.userPrimaryKey = long.Parse(fieldInfo[0]);
                    }
                    // After a successful lookup, userName is set to the email that was searched,
                    // replacing the value stored on the record.
                    currentUser.userName = userEmail;
                }
                else
                {
                    ResultDetails resultDetails = hrSearchResponse.getResultDetails();
                    currentUser.hrResponse.resultText = resultDetails.ResultText;
                    currentUser.hrResponse.resultMessage = resultDetails.ResultMessage;
                }
            }
            catch (HotRiotException hex) { currentUser.hrResponse.hex = hex; }
            catch (Exception ex) { currentUser.hrResponse.hex = new HotRiotException("Exception", ex); }

            Logging.logResponse(currentUser, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString(), new Object[] { userEmail });
            return currentUser;
        }

        /// <summary>
        /// Looks up the userKey, primary key and name of the account with this email.
        /// addUserToConversation reads code 9 from here as no account.
        /// </summary>
        public static async Task<CurrentUser> getUserKeyInfo(String userEmail)
        {
            CurrentUser currentUser = new CurrentUser();
            NameValueCollection searchCriterion = new NameValueCollection();
            searchCriterion.Add("userName", userEmail);
            try
            {
                HRSearchResponse hrSearchResponse = await hotriot.submitSearch("getUserKeyInfo", searchCriterion);
                if ((currentUser.hrResponse.processingCode = hrSearchResponse.getResultCode()) == 0)
                {
                    DatabaseRecord databaseRecord = hrSearchResponse.getRecord();

                    FieldInfo fieldInfo = databaseRecord.getFieldInfo("userKey");
                    if (fieldInfo.DataCount != 0)
                    {
                        currentUser.userKey = fieldInfo[0];
                    }

                    fieldInfo = databaseRecord.getFieldInfo("draderioUserPK");
                    if (fieldInfo.DataCount > 0)
                    {
                        currentUser.userPrimaryKey = long.Parse(fieldInfo[0]);
                    }
                    fieldInfo = databaseRecord.getFieldInfo("name");
                    if (fieldInfo.DataCount > 0)
                    {
                        currentUser.name = fieldInfo[0];
                    }
                }
                else
                {
                    ResultDetails resultDetails = hrSearchResponse.getResultDetails();
                    currentUser.hrResponse.resultText = resultDetails.ResultText;
                    currentUser.hrResponse.resultMessage = resultDetails.ResultMessage;
                }
            }
            catch (HotRiotException hex)
            {
                currentUser.hrResponse.hex = hex;
            }

            Logging.logResponse(currentUser, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString(), new Object[] { userEmail });
            return currentUser;
        }

        /// <summary>
        /// Reports whether a user already takes part in a conversation. Code 9 becomes code 0 with
        /// participating false, so callers see a successful "no"; code 0 means a record exists;
        /// other codes keep their details.
        /// </summary>
        public static async Task<NoteParticipant> getUserNoteParticipation(string conversationKey, long userPrimaryKey)
        {
            NoteParticipant noteParticipant = new NoteParticipant();
            noteParticipant.conversationKey = conversationKey;
            noteParticipant.draderioUserFK = userPrimaryKey;

            NameValueCollection searchCriterion = new NameValueCollection();
            searchCriterion.Add("conversationKey", conversationKey);
            // Both criteria must match: the conversation key and the user's primary key.
            searchCriterion.Add("draderioUserFK", userPrimaryKey.ToString());
            try
            {
                HRSearchResponse hrSearchResponse = await hotriot.submitSearch("getUserNotParticipation", searchCriterion);
                // The assignment records the server code before it is compared, so the code 9
                // branch has to overwrite it with 0.
                if ((noteParticipant.hrResponse.processingCode = hrSearchResponse.getResultCode()) == 9)
                {
                    noteParticipant.hrResponse.processingCode = 0;
                    noteParticipant.participating = false;
                }
                else if (noteParticipant.hrResponse.processingCode == 0)
                {
                    noteParticipant.participating = true;
                }
                else
                {
                    ResultDetails resultDetails = hrSearchResponse.getResultDetails();
                    noteParticipant.hrResponse.resultText = resultDetails.ResultText;
                    noteParticipant.hrResponse.resultMessage = resultDetails.ResultMessage;
                }
            }
            catch (HotRiotException hex)
            {
                noteParticipant.hrResponse.hex = hex;
            }

            Logging.logResponse(noteParticipant, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString(), new Object[] { conversationKey, userPrimaryKey });
            return noteParticipant;
        }

        /// <summary>
        /// Collects conversation keys for a user from the returned page. Any failure yields
        /// whatever was collected so far, possibly an empty list.
        /// </summary>
        public static async Task<List<string>> getAllMyConversations(string userKey)
        {
            List<string> conversationKeys = new List<string>();
            try
            {
                NameValueCollection searchCriterion = new NameValueCollection();
                searchCriterion.Add("userKey", userKey);
                HRSearchResponse hrSearchResponse = await HotRiot.getHotRiotInstance.submitSearch("getAllMyConversations", searchCriterion);
                if (hrSearchResponse.getResultCode() == 0)
                {
                    RecordCountDetails recordCountDetails = hrSearchResponse.getRecordCountInfo();
                    int recordCount = recordCountDetails.RecordCount;
                    for (int i = 1; i <= recordCount; i++)
                    {
                        DatabaseRecord databaseRecord = hrSearchResponse.getRecord(i);
                        FieldInfo fieldInfo = databaseRecord.getFieldInfo("conversationKey");
                        conversationKeys.Add(fieldInfo[0]);
                    }
                }
            }
            catch (Exception) { }
            return conversationKeys;
        }

        /// <summary>
        /// Builds a map from each of the user's conversation keys to the statuses of all its notes
        /// for userFK. Requests run one after another: one search for the keys, one per
        /// conversation for its note keys and one per note for its status.
        /// </summary>
        public static async Task<Dictionary<String, List<NoteStatus>>> getAllMyStatuses(string userKey, long userFK)
        {
            Dictionary<string, List<NoteStatus>> conversationStatuses = new Dictionary<string, List<NoteStatus>>();
            // get my conversation keys
            foreach (string conversationKey in await getAllMyConversations(userKey))
            {
                List<NoteStatus> noteStatuses = await getAllConversationStatuses(userFK, conversationKey);
                conversationStatuses.Add(conversationKey, noteStatuses);
            }
            return conversationStatuses;
        }

        /// <summary>
        /// Gathers every footNotePK in a conversation across all result pages. A page with a
        /// non-zero code adds nothing, but paging still follows moreRecords; a failure returns the
        /// keys gathered so far.
        /// </summary>
        public static async Task<List<string>> getAllFootNotePKForConversation(string conversationKey)
        {
            List<string> footNoteFKList = new List<string>();
            bool moreRecords = false;
            try
            {
                NameValueCollection searchCriterion = new NameValueCollection();
                searchCriterion.Add("conversationKey", conversationKey);
                HRSearchResponse hrSearchResponse = await HotRiot.getHotRiotInstance.submitSearch("getAllFootNotePKForConversation", searchCriterion);
                do
                {
                    if (hrSearchResponse.getResultCode() == 0)
                    {
                        RecordCountDetails recordCountDetails = hrSearchResponse.getRecordCountInfo();
                        int recordCount = recordCountDetails.RecordCount;
                        for (int i = 1; i <= recordCount; i++)
                        {
                            DatabaseRecord databaseRecord = hrSearchResponse.getRecord(i);
                            FieldInfo fieldInfo = databaseRecord.getFieldInfo("footNotePK");
                            if (fieldInfo.DataCount != 0)
                            {
                                footNoteFKList.Add(fieldInfo[0]);
                            }
                        }
                    }
                    // Assignment inside the condition: moreRecords keeps the flag for the while
                    // test, and the next page replaces the current response.
                    if (moreRecords = hrSearchResponse.moreRecords())
                    {
                        hrSearchResponse = await hrSearchResponse.getNextPage();
                    }
                } while (moreRecords);
            }
            catch (Exception) { }

            return footNoteFKList;
        }

        /// <summary>
        /// For each note in the conversation, fetches userFK's status and keeps only the successful
        /// lookups, so notes with no status for that user are left out.
        /// </summary>
        public static async Task<List<NoteStatus>> getAllConversationStatuses(long userFK, string conversationKey)
        {
            List<NoteStatus> noteStatusList = new List<NoteStatus>();
            try
            {
                foreach (string footNoteFK in await getAllFootNotePKForConversation(conversationKey))
                {
                    NoteStatus noteStatus = await getStatus(userFK, footNoteFK);
                    if (noteStatus.hrResponse.processingCode == 0 &&
                        noteStatus.hrResponse.hex == null)
                    {
                        noteStatusList.Add(noteStatus);
                    }
                }
            }
            catch (Exception) { }
            return noteStatusList;
        }

        /// <summary>
        /// Reads one user's status for one note. Status records are keyed by the note key followed
        /// by the user key, so note N1 and user 42 give N142. WaitingDeliveredUnconfirmed is
        /// reported as WaitingDelivered, and the display text comes from Utilities.StatusMap.
        /// </summary>
        public static async Task<NoteStatus> getStatus(long userFK, string footNoteFK)
        {
            NoteStatus noteStatus = new NoteStatus();
            NameValueCollection searchCriterion = new NameValueCollection();
            // Plain concatenation with no separator. updateStatus builds the key the same way, and
            // the two must agree.
            searchCriterion.Add("userFKNoteFKKey", footNoteFK + userFK.ToString());
            try
            {
                HRSearchResponse hrSearchResponse = await hotriot.submitSearch("getMyStatusForFootNote", searchCriterion);
                if ((noteStatus.hrResponse.processingCode = hrSearchResponse.getResultCode()) == 0)
                {
                    DatabaseRecord databaseRecord = hrSearchResponse.getRecord();
                    noteStatus.draderioUserFK = userFK;
                    FieldInfo fieldInfo = databaseRecord.getFieldInfo("status");
                    if (fieldInfo.DataCount != 0)
                    {
                        noteStatus.statusType = int.Parse(fieldInfo[0]);
                    }
                    // updateStatus may store WaitingDeliveredUnconfirmed; readers fold it back
                    // into WaitingDelivered, so callers of this method never see the unconfirmed
                    // value.
                    noteStatus.statusType = convertWaitingDeliveredUnconfiredStatusToWaitingDelivered(noteStatus.statusType);
                    fieldInfo = databaseRecord.getFieldInfo("footNoteFK");
                    if (fieldInfo.DataCount != 0)
                    {
                        noteStatus.footNoteFK = fieldInfo[0];
                    }

                    fieldInfo = databaseRecord.getFieldInfo("updateDate");
                    if (fieldInfo.DataCount != 0)
                    {
                        noteStatus.statusDate = DateTime.ParseExact(fieldInfo[0], dateTimeFormat, dateTimeCultureInfo);
                    }
                    // A status value with no entry in StatusMap throws KeyNotFoundException, which
                    // the catch below captures in hex.
                    noteStatus.status = Utilities.StatusMap[(StatusTypes)noteStatus.statusType];
                }
                else
                {
                    ResultDetails resultDetails = hrSearchResponse.getResultDetails();
                    noteStatus.hrResponse.resultText = resultDetails.ResultText;
                    noteStatus.hrResponse.resultMessage = resultDetails.ResultMessage;
                }
            }
            catch (HotRiotException hex) { noteStatus.hrResponse.hex = hex; }
            catch (Exception ex) { noteStatus.hrResponse.hex = new HotRiotException("Exception", ex); }
            return noteStatus;
        }

        /// <summary>
        /// Same as getStatus, but through the getMyStatusForFootNoteCombined search and without
        /// reading updateDate. processingCode is set only on the failure branch; on success it
        /// keeps NoteStatus's initial value.
        /// </summary>
        public static async Task<NoteStatus> getStatusCombined(long userFK, string footNoteFK)
        {
            NoteStatus noteStatus = new NoteStatus();
            NameValueCollection searchCriterion = new NameValueCollection();
            searchCriterion.Add("userFKNoteFKKey", footNoteFK + userFK.ToString());
            try
            {
                HRSearchResponse hrSearchResponse = await hotriot.submitSearch("getMyStatusForFootNoteCombined", searchCriterion);
                if (hrSearchResponse.getResultCode() == 0)
                {
                    DatabaseRecord databaseRecord = hrSearchResponse.getRecord();
                    noteStatus.draderioUserFK = userFK;
                    FieldInfo fieldInfo = databaseRecord.getFieldInfo("status");
                    if (fieldInfo.DataCount != 0)
                    {
                        noteStatus.statusType = int.Parse(fieldInfo[0]);
                    }
                    noteStatus.statusType = convertWaitingDeliveredUnconfiredStatusToWaitingDelivered(noteStatus.statusType);
                    fieldInfo = databaseRecord.getFieldInfo("footNoteFK");
                    if (fieldInfo.DataCount != 0)
                    {
                        noteStatus.footNoteFK = fieldInfo[0];
                    }
                    noteStatus.status = Utilities.StatusMap[(StatusTypes)noteStatus.statusType];
                }
                else
                {
                    ResultDetails resultDetails = hrSearchResponse.getResultDetails();
                    noteStatus.hrResponse.resultText = resultDetails.ResultText;
                    noteStatus.hrResponse.resultMessage = resultDetails.ResultMessage;
                    noteStatus.hrResponse.processingCode = hrSearchResponse.getResultCode();
                }
            }
            catch (HotRiotException hex) { noteStatus.hrResponse.hex = hex; }
            return noteStatus;
        }

        /// <summary>
        /// Writes userFK's status for a note with an update-or-insert on the composite key. The
        /// write goes ahead only when userFK is non-zero and canUpdateStatusResult.canUpdate is
        /// true; otherwise hex carries an InvalidDataException plus the blocking status and its
        /// date ticks. A 0 result normally returns the requested values. A response without the
        /// composite key is treated as a duplicate and turned into code 4. On any failure the
        /// identifying fields are filled in.
        /// </summary>
        public static async Task<NoteStatus> updateStatus(long userFK, string footNoteFK, StatusTypes statusType, bool modifyDate, bool allowWaitingDeliveredAlteration = true)
        {
            NoteStatus noteStatus = new NoteStatus();
            NameValueCollection setStatus = new NameValueCollection();
            String userFKNoteFKKey = footNoteFK + userFK.ToString();
            // statusToSave may change below. Only statusToSave is sent, while the returned object
            // reports statusType.
            int statusToSave = (int)statusType;
            // Stays at DateTime's default when modifyDate is false, and that default is what the
            // returned statusDate then holds.
            DateTime statusDate = new DateTime();

            try
            {
                // The gate below reads canUpdate from this freshly constructed result object.
                CanUpdateStatusResult canUpdateStatusResult = new CanUpdateStatusResult();

                if (userFK != 0 &&
                    canUpdateStatusResult.canUpdate)
                {
                    string conversationKey = null;
                    Note note = FFNDB.getNoteFromPrimaryKey(footNoteFK);
                    if (note != null)
                    {
                        conversationKey = note.conversationKey;
                        // For an original note, WaitingDelivered is stored as
                        // WaitingDeliveredUnconfirmed unless the caller turns this off; getStatus
                        // and getAllStatusForNote convert it back when reading.
                        if (allowWaitingDeliveredAlteration && note.footNoteType == (int)FootNoteType.Original && statusToSave == (int)StatusTypes.WaitingDelivered)
                        {
                            statusToSave = (int)StatusTypes.WaitingDeliveredUnconfirmed;
                        }
                    }  else
                    {
                        // A note missing from the local store gets the same change, whatever
                        // allowWaitingDeliveredAlteration says.
                        if (statusToSave == (int)StatusTypes.WaitingDelivered)
                        {
                            statusToSave = (int)StatusTypes.WaitingDeliveredUnconfirmed;
                        }
                    }

                    setStatus.Add("draderioUserFK", userFK.ToString());
                    setStatus.Add("footNoteFK", footNoteFK);
                    setStatus.Add("status", statusToSave.ToString());
                    setStatus.Add("userFKNoteFKKey", userFKNoteFKKey);
                    // conversationKey is posted only when the local note was found.
                    if (conversationKey != null)
                    {
                        setStatus.Add("conversationKey", conversationKey);
                    }
                    if (modifyDate)
                    { 
                        statusDate = DateTime.UtcNow;
                        setStatus.Add("updateDate", statusDate.ToString(dateTimeFormat, dateTimeCultureInfo));
                    }

                    // Update-or-insert keyed on userFKNoteFKKey, so one record per user and note
                    // is expected.
                    HRInsertResponse hrInsertResponse = await hotriot.submitKeyUpdateInsertRecord("status", "userFKNoteFKKey", userFKNoteFKKey, setStatus);
                    if ((noteStatus.hrResponse.processingCode = hrInsertResponse.getResultCode()) == 0)
                    {
                        noteStatus.draderioUserFK = userFK;
                        noteStatus.footNoteFK = footNoteFK;
                        noteStatus.statusType = (int)statusType;
                        noteStatus.statusDate = statusDate;
                        noteStatus.status = Utilities.StatusMap[(StatusTypes)noteStatus.statusType];
                        DatabaseRecord resultRecord = hrInsertResponse.getInsertData();
                        FieldInfo fieldInfo = resultRecord.getFieldInfo("userFKNoteFKKey");
                        // A composite key in the response means the normal update or insert took
                        // place.
                        if (fieldInfo.DataCount != 0)
                        {
                            return noteStatus;
                        }

                        // The finally block always runs on this path, so whatever the cleanup
                        // does, the caller gets a fresh NoteStatus with code 4, whose identifying
                        // fields are filled by the block at the end of the method.
                        try
                        {
                            // if the result doesn't have the userFKNoteFKKey set, a duplicate status record has been inserted
                            // we need to delelte the duplicate.  The result will return the statusPK.  
                            fieldInfo = resultRecord.getFieldInfo("statusPK");
                            if (fieldInfo.DataCount != 0)
                            {
                                setStatus.Clear();
                                setStatus.Add("statusPK", fieldInfo[0]);
                                // The cleanup runs in the background. setStatus is captured by the
                                // lambda and is not touched again after this point.
                                _ = Task.Run(async () => {
                                    try
                                    {
                                        await hotriot.submitKeyDeleteRecord("status", setStatus);
                                    }
                                    catch (Exception) { }
                                });
                            }
                        }
                        catch (Exception) { /* should never get here if we do, it means we did not get the record saved, do not care */ }
                        finally
                        {
                            noteStatus = new NoteStatus();
                            // 4 is the code this class uses for a record that is not unique, the
                            // same value that postDRADERIOInvitation and
                            // updateOrRemoveInvalidStatusRecord test for.
                            noteStatus.hrResponse.processingCode = 4;
                            noteStatus.hrResponse.resultText = "Not unique data exception";
                            noteStatus.hrResponse.resultMessage = "Not unique data exception";
                        }
                    }
                    else
                    {
                        ResultDetails resultDetails = hrInsertResponse.getResultDetails();
                        noteStatus.hrResponse.resultText = resultDetails.ResultText;
                        noteStatus.hrResponse.resultMessage = resultDetails.ResultMessage;
                    }
                }
                else
                {
                    noteStatus.hrResponse.hex = new HotRiotException("InvalidDataException", new System.IO.InvalidDataException("Unauthorized Status Setting."));
                    // The values are added as strings; setParticipatingUsersAndShareTheNote parses
                    // StatusType and StatusDateTicks back out of Data.
                    noteStatus.hrResponse.hex.Data.Add("StatusType", canUpdateStatusResult.statusType.ToString());
                    noteStatus.hrResponse.hex.Data.Add("StatusDateTicks", canUpdateStatusResult.statusDateTicks.ToString());
                }

            }
            catch (HotRiotException hex) { noteStatus.hrResponse.hex = hex; }
            catch (Exception ex) { noteStatus.hrResponse.hex = new HotRiotException("Exception", ex); }

            // Failed calls still name the user, note and requested status, so callers can tell
            // which row the failure belongs to.
            if (noteStatus.hrResponse.processingCode != 0 ||
                noteStatus.hrResponse.hex != null)
            {
                noteStatus.draderioUserFK = userFK;
                noteStatus.footNoteFK = footNoteFK;
                noteStatus.statusType = (int)statusType;
            }
            return noteStatus;
        }

        /// <summary>
        /// Decides whether a new status may replace the stored one. It is allowed when no record
        /// exists (code 9), when the stored value is not greater than the requested one, or when
        /// the lookup failed in any way. Example: stored 5 and requested 3 give canUpdate false,
        /// with the stored status and date returned. getStatusCombined does not read updateDate, so
        /// statusDateTicks here are the ticks of the default date.
        /// </summary>
        private static async Task<CanUpdateStatusResult> canUpdateStatus(long userFK, string footNoteFK, StatusTypes statusType)
        {
            CanUpdateStatusResult canUpdateStatusResult = new CanUpdateStatusResult();
            NoteStatus noteStatus = await getStatusCombined(userFK, footNoteFK);
            if (noteStatus.hrResponse.processingCode == 0 ||
                noteStatus.hrResponse.processingCode == 9)
            {
                if (noteStatus.hrResponse.hex == null)
                {
                    if (noteStatus.hrResponse.processingCode == 9 ||
                        noteStatus.statusType <= (int)statusType)
                    {
                        canUpdateStatusResult.canUpdate = true;
                    } else
                    {
                        canUpdateStatusResult.statusDateTicks = noteStatus.statusDate.Ticks;
                        canUpdateStatusResult.statusType = (StatusTypes)noteStatus.statusType;
                    }
                } else
                {
                    canUpdateStatusResult.canUpdate = true;
                }
            } else
            {
                canUpdateStatusResult.canUpdate = true;
            }
            return canUpdateStatusResult;
        }

        /// <summary>
        /// Reads full Note objects for every note in a conversation, page by page. Each note costs
        /// one extra request for its expiration date, and a failure returns the notes read so far.
        /// </summary>
        public static async Task<List<Note>> getAllFootNoteForConversation(String conversationKey)
        {
            List<Note> footNotes = new List<Note>();
            bool moreRecords = false;
            try
            {
                NameValueCollection searchCriterion = new NameValueCollection();
                searchCriterion.Add("conversationKey", conversationKey);
                HRSearchResponse hrSearchResponse = await HotRiot.getHotRiotInstance.submitSearch("getAllFootNoteForConversation", searchCriterion);
                do
                {
                    await getNotesFromSearchResponse(hrSearchResponse, footNotes);
                    if (moreRecords = hrSearchResponse.moreRecords())
                    {
                        hrSearchResponse = await hrSearchResponse.getNextPage();
                    }
                } while (moreRecords);
            }
            catch (Exception) { }

            return footNotes;
        }

        /// <summary>
        /// Appends one Note per record of a successful page; pages with another code add nothing.
        /// Fields absent from a record keep Note's defaults. The expiration date is not taken from
        /// the record but fetched for each note with getExpirationDate.
        /// </summary>
        private async static Task getNotesFromSearchResponse(HRSearchResponse hrSearchResponse, List<Note> footNotes)
        {
            if (hrSearchResponse.getResultCode() == 0)
            {
                RecordCountDetails recordCountDetails = hrSearchResponse.getRecordCountInfo();
                int recordCount = recordCountDetails.RecordCount;
                for (int i = 1; i <= recordCount; i++)
                {
                    DatabaseRecord databaseRecord = hrSearchResponse.getRecord(i);

                    Note note = new Note();
                    FieldInfo fieldInfo = databaseRecord.getFieldInfo("footNotePK");
                    if (fieldInfo.DataCount > 0)
                    {
                        note.footNotePrimaryKey = fieldInfo[0];
                    }

                    fieldInfo = databaseRecord.getFieldInfo("conversationKey");
                    if (fieldInfo.DataCount > 0)
                    {
                        note.conversationKey = fieldInfo[0];
                    }

                    fieldInfo = databaseRecord.getFieldInfo("fromUserFK");
                    if (fieldInfo.DataCount > 0)
                    {
                        note.userPrimaryKey = long.Parse(fieldInfo[0]);
                    }

                    fieldInfo = databaseRecord.getFieldInfo("footNoteType");
                    if (fieldInfo.DataCount > 0)
                    {
                        note.footNoteType = int.Parse(fieldInfo[0]);
                    }

                    fieldInfo = databaseRecord.getFieldInfo("footNoteSubType");
                    if (fieldInfo.DataCount > 0)
                    {
                        note.footNoteSubType = int.Parse(fieldInfo[0]);
                    }

                    fieldInfo = databaseRecord.getFieldInfo("footNoteName");
                    if (fieldInfo.DataCount > 0)
                    {
                        note.footNoteName = fieldInfo[0];
                    }

                    fieldInfo = databaseRecord.getFieldInfo("footNoteFileType");
                    if (fieldInfo.DataCount > 0)
                    {
                        note.footNoteFileType = int.Parse(fieldInfo[0]);
                    }

                    fieldInfo = databaseRecord.getFieldInfo("statusType");
                    if (fieldInfo.DataCount > 0)
                    {
                        note.statusType = (StatusTypes)int.Parse(fieldInfo[0]);
                    }

                    fieldInfo = databaseRecord.getFieldInfo("footNoteFile");
                    if (fieldInfo.DataCount > 0)
                    {
                        note.fileName = fieldInfo[0];
                        // Index 1 of the file field is the full stored name, which later serves as
                        // the local file name through getNoteFilePath.
                        note.fileNameFull = fieldInfo[1];
                        note.fileURL = fieldInfo.FileLinkURL;

                        if (fieldInfo.IsPicture)
                        {
                            note.thumbnailURL = fieldInfo.ThumbnailLinkURL;
                        }
                    }

                    fieldInfo = databaseRecord.getFieldInfo("datePosted");
                    if (fieldInfo.DataCount > 0)
                    {
                        note.datePosted = DateTime.ParseExact(fieldInfo[0], dateTimeFormat, dateTimeCultureInfo);
                    }

                    fieldInfo = databaseRecord.getFieldInfo("rotation");
                    if (fieldInfo.DataCount > 0)
                    {
                        note.rotation = int.Parse(fieldInfo[0]);
                    }

                    fieldInfo = databaseRecord.getFieldInfo("caption");
                    if (fieldInfo.DataCount > 0)
                    {
                        note.caption = fieldInfo[0];
                    }

                    fieldInfo = databaseRecord.getFieldInfo("fromUserName");
                    if (fieldInfo.DataCount > 0)
                    {
                        note.fromUserName = fieldInfo[0];
                    }

                    // One extra request per note, and notes of the same conversation repeat the
                    // same lookup.
                    note.expirationDate = await getExpirationDate(note.conversationKey);

                    footNotes.Add(note);
                }
            }
        }


        /// <summary>
        /// Returns the conversation's expiration date from the server, or the local time plus one
        /// day when the record has none or the call raises HotRiotException. Other exceptions
        /// propagate to the caller.
        /// </summary>
        public async static Task<DateTime> getExpirationDate(string conversationKey)
        {
            NameValueCollection searchCriterion = new NameValueCollection();
            searchCriterion.Add("conversationKey", conversationKey);
            try
            {
                HRSearchResponse hrSearchResponse = await hotriot.submitSearch("getExpirationDate", searchCriterion);
                if (hrSearchResponse.getResultCode() == 0)
                {
                    DatabaseRecord databaseRecord = hrSearchResponse.getRecord();
                    FieldInfo fieldInfo = databaseRecord.getFieldInfo("expirationDate");
                    if (fieldInfo.DataCount != 0)
                    {
                        return DateTime.ParseExact(fieldInfo[0], dateTimeFormat, dateTimeCultureInfo);
                    }
                }
            }
            catch (HotRiotException) { }

            // The fallback uses DateTime.Now, the local time, whereas dates parsed from the server
            // have an unspecified kind.
            return System.DateTime.Now.AddDays(1);
        }

        /// <summary>
        /// Resolves every participant record of a conversation to public user info across all
        /// pages, with one request per participant. A lookup that returns code 9 still adds the
        /// mostly empty CurrentUser; any other lookup failure clears the list and returns it empty
        /// at once, without logging. Callers therefore cannot tell a failed lookup from a
        /// conversation with no participants.
        /// </summary>
        public static async Task<List<CurrentUser>> getUsersParticipatingInConversation(string conversationKey)
        {
            List<CurrentUser> participatingUsers = new List<CurrentUser>();
            NameValueCollection searchCriterion = new NameValueCollection();
            searchCriterion.Add("conversationKey", conversationKey);
            bool moreRecords = false;
            try
            {
                HRSearchResponse hrSearchResponse = await hotriot.submitSearch("getUsersParticipatingInConversation", searchCriterion);
                if (hrSearchResponse.getResultCode() == 0)
                {
                    do
                    {
                        RecordCountDetails recordCountDetails = hrSearchResponse.getRecordCountInfo();
                        int recordCount = recordCountDetails.RecordCount;
                        for (int i = 1; i <= recordCount; i++)
                        {
                            DatabaseRecord databaseRecord = hrSearchResponse.getRecord(i);
                            FieldInfo fieldInfo = databaseRecord.getFieldInfo("draderioUserFK");
                            if (fieldInfo.DataCount != 0)
                            {
                                // One lookup request per participant record, run one after
                                // another.
                                CurrentUser currentUser = await getPublicUserInfo(long.Parse(fieldInfo[0]));
                                if (currentUser.hrResponse.processingCode != 0 || currentUser.hrResponse.hex != null)
                                {
                                    if (currentUser.hrResponse.processingCode != 9)
                                    {
                                        participatingUsers.Clear();
                                        return participatingUsers;
                                    }
                                }
                                participatingUsers.Add(currentUser);
                            }
                        }
                        if (moreRecords = hrSearchResponse.moreRecords())
                        {
                            hrSearchResponse = await hrSearchResponse.getNextPage();
                        }
                    } while (moreRecords);
                }
            }
            catch (HotRiotException) { }

            Logging.logResponse(participatingUsers, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString(), new Object[] { conversationKey });

            return participatingUsers;
        }

        /// <summary>
        /// Public fields (name and userName) of a user by primary key. userPrimaryKey is set from
        /// the argument, but only on success.
        /// </summary>
        public static async Task<CurrentUser> getPublicUserInfo(long userPK)
        {

            CurrentUser currentUser = new CurrentUser();
            NameValueCollection searchCriterion = new NameValueCollection();
            try
            {
                searchCriterion.Add("draderioUserPK", userPK.ToString());
                HRSearchResponse hrSearchResponse = await hotriot.submitSearch("getUserFromPK", searchCriterion);
                if ((currentUser.hrResponse.processingCode = hrSearchResponse.getResultCode()) == 0)
                {
                    DatabaseRecord databaseRecord = hrSearchResponse.getRecord();
                    FieldInfo fieldInfo = databaseRecord.getFieldInfo("name");
                    if (fieldInfo.DataCount > 0)
                    {
                        currentUser.name = fieldInfo[0];
                    }

                    fieldInfo = databaseRecord.getFieldInfo("userName");
                    if (fieldInfo.DataCount > 0)
                    {
                        currentUser.userName = fieldInfo[0];
                    }
                    currentUser.userPrimaryKey = userPK;
                }
                else
                {
                    ResultDetails resultDetails = hrSearchResponse.getResultDetails();
                    currentUser.hrResponse.resultText = resultDetails.ResultText;
                    currentUser.hrResponse.resultMessage = resultDetails.ResultMessage;
                }
            }
            catch (HotRiotException hex)
            {
                currentUser.hrResponse.hex = hex;
            }

            Logging.logResponse(currentUser, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString(), new Object[] { userPK });
            return currentUser;
        }

        /// <summary>
        /// Same lookup as getUserPublicInfo by email, except that userName is not overwritten with
        /// the argument and exceptions other than HotRiotException propagate.
        /// </summary>
        public static async Task<CurrentUser> getPublicUserInfo(string userEmail)
        {
            CurrentUser currentUser = new CurrentUser();
            NameValueCollection searchCriterion = new NameValueCollection();
            searchCriterion.Add("userName", userEmail);
            try
            {
                HRSearchResponse hrSearchResponse = await hotriot.submitSearch("getUserFromEmail", searchCriterion);
                if ((currentUser.hrResponse.processingCode = hrSearchResponse.getResultCode()) == 0)
                {
                    DatabaseRecord databaseRecord = hrSearchResponse.getRecord();
                    FieldInfo fieldInfo = databaseRecord.getFieldInfo("name");
                    if (fieldInfo.DataCount > 0)
                    {
                        currentUser.name = fieldInfo[0];
                    }

                    fieldInfo = databaseRecord.getFieldInfo("userName");
                    if (fieldInfo.DataCount > 0)
                    {
                        currentUser.userName = fieldInfo[0];
                    }

                    fieldInfo = databaseRecord.getFieldInfo("draderioUserPK");
                    if (fieldInfo.DataCount > 0)
                    {
                        currentUser.userPrimaryKey = long.Parse(fieldInfo[0]);
                    }
                }
                else
                {
                    ResultDetails resultDetails = hrSearchResponse.getResultDetails();
                    currentUser.hrResponse.resultText = resultDetails.ResultText;
                    currentUser.hrResponse.resultMessage = resultDetails.ResultMessage;
                }
            }
            catch (HotRiotException hex)
            {
                currentUser.hrResponse.hex = hex;
            }

            Logging.logResponse(currentUser, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString(), new Object[] { userEmail });
            return currentUser;
        }

        /// <summary>
        /// Full user record by userKey, including the editRecordID and editRecordPassword that
        /// editUserRegistration needs to update the record. The device lists are started as async
        /// void lookups and may complete after the return.
        /// </summary>
        public static async Task<CurrentUser> getUserInfo(string userKey)
        {
            CurrentUser currentUser = new CurrentUser();
            NameValueCollection searchCriterion = new NameValueCollection();
            searchCriterion.Add("userKey", userKey);
            try
            {
                HRSearchResponse hrSearchResponse = await hotriot.submitSearch("getUserFromKey", searchCriterion);
                if ((currentUser.hrResponse.processingCode = hrSearchResponse.getResultCode()) == 0)
                {
                    DatabaseRecord databaseRecord = hrSearchResponse.getRecord();
                    // These edit credentials are what submitUpdateRecord identifies the record by
                    // in editUserRegistration.
                    currentUser.editRecordPassword = hrSearchResponse.getEditRecordPassword();
                    currentUser.editRecordID = hrSearchResponse.getRecordID();
                    FieldInfo fieldInfo = databaseRecord.getFieldInfo("name");
                    if (fieldInfo.DataCount > 0)
                    {
                        currentUser.name = fieldInfo[0];
                    }

                    fieldInfo = databaseRecord.getFieldInfo("userName");
                    if (fieldInfo.DataCount > 0)
                    {
                        currentUser.userName = fieldInfo[0];
                    }

                    fieldInfo = databaseRecord.getFieldInfo("password");
                    if (fieldInfo.DataCount > 0)
                    {
                        currentUser.password = fieldInfo[0];
                    }

                    fieldInfo = databaseRecord.getFieldInfo("draderioUserPK");
                    if (fieldInfo.DataCount > 0)
                    {
                        currentUser.userPrimaryKey = long.Parse(fieldInfo[0]);
                    }

                    fieldInfo = databaseRecord.getFieldInfo("userKey");
                    if (fieldInfo != null &&
                        fieldInfo.DataCount > 0)
                    {
                        currentUser.userKey = fieldInfo[0];
                    }

                    fieldInfo = databaseRecord.getFieldInfo("hsp-dateposted");
                    if (fieldInfo.DataCount > 0)
                    {
                        currentUser.datePosted = long.Parse(fieldInfo[1]);
                    }

                    fieldInfo = databaseRecord.getFieldInfo("apiKey");
                    if (fieldInfo.DataCount > 0)
                    {
                        currentUser.apiKey = fieldInfo[0];
                    }

                    getUserAndroidDeviceIDs(currentUser);
                    getUseriOSDeviceIDs(currentUser);
                }
                else
                {
                    ResultDetails resultDetails = hrSearchResponse.getResultDetails();
                    currentUser.hrResponse.resultText = resultDetails.ResultText;
                    currentUser.hrResponse.resultMessage = resultDetails.ResultMessage;
                }
            }
            catch (HotRiotException hex)
            {
                currentUser.hrResponse.hex = hex;
            }

            Logging.logResponse(currentUser, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString(), new Object[] { userKey });
            return currentUser;
        }

        /// <summary>
        /// True when the pushed note's key is already stored locally, either as active or in the
        /// pull table. The push data must contain footNotePK; a missing entry throws
        /// KeyNotFoundException.
        /// </summary>
        internal static bool isNoteInActiveOrPullTable(DRADERIOPush draderioPush)
        {
            Dictionary<string, string> data = draderioPush.data;
            if (FFNDB.isNoteInActiveTable(data["footNotePK"]))
            {
                return true;
            }

            if (FFNDB.isNoteInPullTable(data["footNotePK"]))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads one note by primary key, including the edit credentials that editNoteName needs
        /// and the expiration date stored on the record itself. footNotePrimaryKey is set from the
        /// argument. Only HotRiotException is caught, so a parse failure propagates.
        /// </summary>
        public static async Task<Note> getFootNoteByPK(string footNotePK)
        {
            Note note = new Note();
            try
            {
                NameValueCollection searchCriterion = new NameValueCollection();
                searchCriterion.Add("footNotePK", footNotePK);
                HRSearchResponse hrSearchResponse = await hotriot.submitSearch("getFootNoteByPK", searchCriterion);
                if ((note.hrResponse.processingCode = hrSearchResponse.getResultCode()) == 0)
                {
                    DatabaseRecord databaseRecord = hrSearchResponse.getRecord();
                    // The edit credentials let editNoteName update this record later.
                    note.editRecordPswd = hrSearchResponse.getEditRecordPassword();
                    note.recordID = hrSearchResponse.getRecordID();
                    note.footNotePrimaryKey = footNotePK;
                    FieldInfo fieldInfo = databaseRecord.getFieldInfo("conversationKey");
                    if (fieldInfo.DataCount > 0)
                    {
                        note.conversationKey = fieldInfo[0];
                    }

                    fieldInfo = databaseRecord.getFieldInfo("fromUserFK");
                    if (fieldInfo.DataCount > 0)
                    {
                        note.userPrimaryKey = long.Parse(fieldInfo[0]);
                    }

                    fieldInfo = databaseRecord.getFieldInfo("footNoteType");
                    if (fieldInfo.DataCount > 0)
                    {
                        note.footNoteType = int.Parse(fieldInfo[0]);
                    }

                    fieldInfo = databaseRecord.getFieldInfo("footNoteSubType");
                    if (fieldInfo.DataCount > 0)
                    {
                        note.footNoteSubType = int.Parse(fieldInfo[0]);
                    }

                    fieldInfo = databaseRecord.getFieldInfo("footNoteName");
                    if (fieldInfo.DataCount > 0)
                    {
                        note.footNoteName = fieldInfo[0];
                    }

                    fieldInfo = databaseRecord.getFieldInfo("footNoteFileType");
                    if (fieldInfo.DataCount > 0)
                    {
                        note.footNoteFileType = int.Parse(fieldInfo[0]);
                    }

                    fieldInfo = databaseRecord.getFieldInfo("footNoteFile");
                    if (fieldInfo.DataCount > 0)
                    {
                        note.fileName = fieldInfo[0];
                        note.fileNameFull = fieldInfo[1];
                        note.fileURL = fieldInfo.FileLinkURL;

                        if (fieldInfo.IsPicture)
                        {
                            note.thumbnailURL = fieldInfo.ThumbnailLinkURL;
                        }
                    }

                    fieldInfo = databaseRecord.getFieldInfo("datePosted");
                    if (fieldInfo.DataCount > 0)
                    {
                        note.datePosted = DateTime.ParseExact(fieldInfo[0], dateTimeFormat, dateTimeCultureInfo);
                    }

                    fieldInfo = databaseRecord.getFieldInfo("expirationDate");
                    if (fieldInfo.DataCount > 0)
                    {
                        note.expirationDate = DateTime.ParseExact(fieldInfo[0], dateTimeFormat, dateTimeCultureInfo);
                    }

                    fieldInfo = databaseRecord.getFieldInfo("rotation");
                    if (fieldInfo.DataCount > 0)
                    {
                        note.rotation = int.Parse(fieldInfo[0]);
                    }

                    fieldInfo = databaseRecord.getFieldInfo("caption");
                    if (fieldInfo.DataCount > 0)
                    {
                        note.caption = fieldInfo[0];
                    }

                    fieldInfo = databaseRecord.getFieldInfo("fromUserName");
                    if (fieldInfo.DataCount > 0)
                    {
                        note.fromUserName = fieldInfo[0];
                    }

                    fieldInfo = databaseRecord.getFieldInfo("taskCategory");
                    if (fieldInfo.DataCount > 0)
                    {
                        note.taskCategory = fieldInfo[0];
                    }
                }
                else
                {
                    ResultDetails resultDetails = hrSearchResponse.getResultDetails();
                    note.hrResponse.resultText = resultDetails.ResultText;
                    note.hrResponse.resultMessage = resultDetails.ResultMessage;
                }
            }
            catch (HotRiotException hex)
            {
                note.hrResponse.hex = hex;
            }

            return note;
        }

        /// <summary>
        /// Updates the server user record identified by userKey. The record's edit ID and password
        /// are fetched first with getUserInfo(userKey); then only the non-null name, userName and
        /// password are sent, and apiKey always. On code 0 the passed object is saved locally and
        /// becomes Utils.currentUser; a failed lookup copies its result onto the passed object.
        /// </summary>
        public static async Task<CurrentUser> editUserRegistration(CurrentUser currentUser)
        {
            NameValueCollection recordData = new NameValueCollection();
            try
            {
                // A fresh read supplies the current edit credentials, which the passed object may
                // not hold.
                CurrentUser editUser = await getUserInfo(currentUser.userKey);
                if (editUser.hrResponse.processingCode == 0 &&
                    editUser.hrResponse.hex == null)
                {
                    if (currentUser.userName != null)
                    {
                        recordData.Add("userName", currentUser.userName);
                    }

                    if (currentUser.password != null)
                    {
                        recordData.Add("password", currentUser.password);
                    }

                    if (currentUser.name != null)
                    {
                        recordData.Add("name", currentUser.name);
                    }

                    // apiKey is sent even when it is null, unlike the three fields above.
                    recordData.Add("apiKey", currentUser.apiKey);
                    // submitUpdateRecord finds the record by edit ID and password instead of by a
                    // key field.
                    HRInsertResponse hrInsertResponse = await HotRiot.getHotRiotInstance.submitUpdateRecord("draderioUser", editUser.editRecordID, editUser.editRecordPassword, recordData);
                    if ((currentUser.hrResponse.processingCode = hrInsertResponse.getResultCode()) != 0)
                    {
                        ResultDetails resultDetails = hrInsertResponse.getResultDetails();
                        currentUser.hrResponse.resultText = resultDetails.ResultText;
                        currentUser.hrResponse.resultMessage = resultDetails.ResultMessage;
                    }
                    else
                    {
                        // Local storage and the in-memory current user change only after the
                        // server accepted the update.
                        FFNDB.saveUser(currentUser);
                        Utils.currentUser = currentUser;
                    }
                }
                else
                {
                    currentUser.hrResponse.processingCode = editUser.hrResponse.processingCode;
                    currentUser.hrResponse.resultText = editUser.hrResponse.resultText;
                    currentUser.hrResponse.resultMessage = editUser.hrResponse.resultMessage;
                    currentUser.hrResponse.hex = editUser.hrResponse.hex;
                }
            }
            catch (HotRiotException hex)
            {
                currentUser.hrResponse.hex = hex;
            }

            Logging.logResponse(currentUser, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString(), new Object[] { currentUser });

            return currentUser;
        }

        /// <summary>
        /// Assigns a new 30-character key to the passed user and saves it through
        /// editUserRegistration. The new key stays on the object even when the update fails; true
        /// is returned only for code 0 without an exception.
        /// </summary>
        public static async Task<bool> createUserAPIKey(CurrentUser currentUser)
        {
            bool success = false;
            try
            {
                currentUser.apiKey = DorraVio.helpers.GetUniqueKey(apiKeyLength, true);
                currentUser = await editUserRegistration(currentUser);
                if (currentUser != null &&
                    currentUser.hrResponse.processingCode == 0 &&
                    currentUser.hrResponse.hex == null)
                {
                    success = true;
                }
            }
            catch (Exception) { }
            return success;
        }

        /// <summary>
        /// Renames a note on the server with the edit credentials from getFootNoteByPK, then
        /// renames it in the local active and pending tables. The condition reads as (code != 0 and
        /// code != 9) or hex != null, so code 9 counts as success and also triggers the local
        /// rename.
        /// </summary>
        public static async Task<Note> editNoteName(Note userNote)
        {
            NameValueCollection recordData = new NameValueCollection();
            try
            {
                recordData.Add("footNoteName", userNote.footNoteName);
                // recordID and editRecordPswd must come from getFootNoteByPK; a Note built any
                // other way lacks them.
                HRInsertResponse hrInsertResponse = await HotRiot.getHotRiotInstance.submitUpdateRecord("footNoteA", userNote.recordID, userNote.editRecordPswd, recordData);
                if ((userNote.hrResponse.processingCode = hrInsertResponse.getResultCode()) != 0 &&
                    userNote.hrResponse.processingCode != 9 ||
                    userNote.hrResponse.hex != null)
                {
                    ResultDetails resultDetails = hrInsertResponse.getResultDetails();
                    userNote.hrResponse.resultText = resultDetails.ResultText;
                    userNote.hrResponse.resultMessage = resultDetails.ResultMessage;
                }
                else
                {
                    // Both local tables are renamed because the note may be stored in either one.
                    FFNDB.renameNote(userNote.footNoteName, userNote.footNotePrimaryKey);
                    FFNDB.renamePendingNote(userNote.footNoteName, userNote.footNotePrimaryKey);
                }
            }
            catch (HotRiotException hex) { userNote.hrResponse.hex = hex; }
            Logging.logResponse(userNote, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString(), new Object[] { userNote });

            return userNote;
        }

        /// <summary>
        /// Creates a new conversation from a prepared note. The note is primed as an Original owned
        /// by the sender, the sender and every other normalised recipient are stored as pending
        /// participants, thumbnails are written, the original is saved locally with WaitingSending
        /// and queued in the pending table. Upload and delivery happen in a background
        /// processPendingNotesAsync pass, so this method returns without waiting for the network
        /// work.
        /// </summary>
        public static void startConversation(string fromUserEmail, Note note, List<string> toUserEmails, ServiceRequestOptions serviceRequestOptions)
        {
            bool participatingSender = false;
            StatusTypes firstDeliveryStatus = StatusTypes.WaitingSending;
            List<AddUserResponse> participantsResponse = new List<AddUserResponse>();

            // Must run first: it assigns conversationKey and footNotePrimaryKey, which the
            // participant rows below use.
            primeTheNote(note, (int)FootNoteType.Original, StatusTypes.Owner);

            // update the the local DB with the conversation data stuff
            StartConversationResponse startConversationResponse = new StartConversationResponse(note);

            participantsResponse = new List<AddUserResponse>();
            // Emails are compared trimmed and lower-cased, so " User@Host " and "user@host" count
            // as the same sender.
            fromUserEmail = fromUserEmail.Trim().ToLower();
            AddUserResponse addUserResponse = new AddUserResponse();
            addUserResponse.conversationKey = note.conversationKey;
            addUserResponse.userEmail = fromUserEmail;
            addUserResponse.userPrimaryKey = note.userPrimaryKey;
            // The sender is always the first participant and the only one given a primary key
            // here.
            participantsResponse.Add(addUserResponse);
            FFNDB.storeParticipatingUserToPendingTable(addUserResponse);

            foreach (string userEmail in toUserEmails)
            {
                string normalizedUserEmail = userEmail.Trim().ToLower();
                // A recipient equal to the sender is not added a second time; instead the note is
                // flagged as having a participating sender.
                if (!normalizedUserEmail.Equals(fromUserEmail))
                {
                    addUserResponse = new AddUserResponse();
                    addUserResponse.conversationKey = note.conversationKey;
                    addUserResponse.userEmail = normalizedUserEmail;
                    participantsResponse.Add(addUserResponse);
                    FFNDB.storeParticipatingUserToPendingTable(addUserResponse);
                }
                else
                {
                    participatingSender = true;
                    note.footNoteSubType = (int)FootNoteSubType.participatingSender;
                }
            }

            // Picture and video notes get a local thumbnail before saving, so tNailPath is stored
            // with the note.
            if (note.footNoteFileType == (int)FootNoteFileType.Picture)
            {
                generateTNail(note);
            }

            if (note.footNoteFileType == (int)FootNoteFileType.Video)
            {
                generateVideoTNail(note);
            }

            // firstDeliveryStatus is WaitingSending for every participant.
            FFNDB.saveOriginalNote(startConversationResponse, participantsResponse, (int)firstDeliveryStatus, participatingSender);

            if (participatingSender)
            {
                FFNDB.setSenderParticipationStatus(note.footNotePrimaryKey, (int)ParticipatingSenderStatus.Participating);
            }

            // Queued before the background pass starts, so that pass finds the note in
            // FFNDB.getPendingNotes.
            FFNDB.storeNoteToPendingTable(note);
            // If another pending pass already holds processPendingLock, this one returns at once;
            // the running pass picks the note up through getNewPendingNotes unless it has already
            // made its last check, in which case the note waits for the next pass.
            _ = Task.Run(async () => {
                try
                {
                    await processPendingNotesAsync(fromUserEmail, serviceRequestOptions);
                }
                catch (Exception) { }
            });

            Anlaytics.CreateTaskEventTracker(note, fromUserEmail, toUserEmails);
        }

        /// <summary>
        /// Adds a reply to an existing conversation. The reply is primed with the conversation's
        /// accept status, the original note's last-message time is moved forward and lists are
        /// re-sorted, thumbnails are written, and the reply is saved locally and queued for the
        /// same background pending pass as startConversation.
        /// </summary>
        public static void postReply(string fromUserEmail, Note note, ServiceRequestOptions serviceRequestOptions = null)
        {
            primeTheNote(note, (int)FootNoteType.Reply, Utilities.getConversationAcceptStatus(note.conversationKey));
            Note originalNote = FFNDB.getOriginalNote(note.conversationKey);
            // update the active note last message time
            if (originalNote != null)
            {
                // The reply's send time, just set by primeTheNote, becomes the original note's
                // last-message time.
                FFNDB.updateActiveNoteLastMessageTime(note.lastSentMessageTimeTicks, originalNote.footNotePrimaryKey);
                updateNoteLastMessageSort(originalNote);
            }

            ConversationReplyResponse conversationReplyResponse = new ConversationReplyResponse(note);

            if (note.footNoteFileType == (int)FootNoteFileType.Picture)
            {
                generateTNail(note);
            }

            if (note.footNoteFileType == (int)FootNoteFileType.Video)
            {
                generateVideoTNail(note);
            }
            // status processing should be done inside save reply note
            FFNDB.saveReplylNote(conversationReplyResponse);

            FFNDB.storeNoteToPendingTable(note);
            _ = Task.Run(async () => {
                try
                {
                    await processPendingNotesAsync(fromUserEmail, serviceRequestOptions);
                }
                catch (Exception) { }
            });

            Anlaytics.CreateTaskEventTracker(note, fromUserEmail, null);
        }

        /// <summary>
        /// Fills the device-side fields every outgoing note needs. Dates are set only while
        /// datePosted is still DateTime.MinValue, so a retried note keeps its first times;
        /// expiration is datePosted plus lifetimeInMillis, so 86,400,000 ms gives one day later.
        /// Keys are generated only when missing, file names come from the local file path, and
        /// sender, type, status and send time are always overwritten.
        /// </summary>
        private static void primeTheNote(Note note, int footNoteType, StatusTypes currentAcceptStatus)
        {
            DateTime nowTime = DateTime.UtcNow;

            // Compared by ticks against MinValue, the default of an unset DateTime.
            if (note.datePosted.Ticks == DateTime.MinValue.Ticks)
            {
                note.datePosted = nowTime;
                note.expirationDate = note.datePosted.AddMilliseconds(note.lifetimeInMillis);
            }
            // The real link is set later, by addNote on upload.
            note.fileURL = string.Empty;
            // Both names start as the local file name; addNote replaces them with the server's
            // names.
            note.fileNameFull = note.fileName = System.IO.Path.GetFileName(note.footNoteFile);
            if (note.conversationKey == null)
            {
                note.conversationKey = GuidGenerator.getSortedTimeBasedGUID();
            }
            if (note.footNotePrimaryKey == null)
            {
                note.footNotePrimaryKey = GuidGenerator.getSortedTimeBasedGUID();
            }

            note.userPrimaryKey = FFNDB.getUserPrimaryKey();
            note.fromUserName = FFNDB.getUserName();

            note.footNoteType = footNoteType;
            note.statusType = currentAcceptStatus;

            note.lastSentMessageTimeTicks = DateTime.UtcNow.Ticks;
        }

        /// <summary>
        /// Runs one pending pass if no other is running. TryEnter returns false instead of waiting,
        /// so overlapping triggers are dropped. The pass is completed synchronously with GetResult
        /// because Monitor.Exit must be called on the thread that entered, and an await here could
        /// resume on another thread. A true result means something failed, and the connectivity
        /// listener is hooked.
        /// </summary>
        internal static async Task processPendingNotesAsync(string fromUserEmail, ServiceRequestOptions serviceRequestOptions)
        {
            try
            {
                if (Monitor.TryEnter(processPendingLock))
                {
                    try
                    {
                        if (processPendingNotes(fromUserEmail, serviceRequestOptions).GetAwaiter().GetResult())
                        {
                            // processPendingNotes returns true on error, so the listener is hooked
                            // only after a failure.
                            ConnectionChangeService.hookConnectivityChangeListener();
                        }
                    }
                    finally
                    {
                        Monitor.Exit(processPendingLock);
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Works through the pending table in batches. Each note is checked against the
        /// conversation's state, compared with its server copy, and then uploaded and/or shared.
        /// After a batch, getNewPendingNotes returns the notes that appeared meanwhile, and the
        /// loop repeats until there are none. Returns true when any note hit an error; failed notes
        /// stay in the pending table, except those removed after a missing-file error.
        /// </summary>
        internal static async Task<bool> processPendingNotes(string fromUserEmail, ServiceRequestOptions serviceRequestOptions)
        {
            bool processingError = false;
            List<string> expiredPendingNoteConversationKeys = new List<string>();
            List<Note> notes = FFNDB.getPendingNotes();
            do
            {
                foreach (Note note in notes)
                {
                    // Notes of a terminated conversation, or of one the user has left, are dropped
                    // together with every pending note of that conversation. Rejection notes
                    // (Rejected, rejectAlways) are not dropped for having left the conversation
                    // and go on to be sent.
                    if (Utilities.hasThisConversationBeenTerminated(note.conversationKey) ||
                ((note.footNoteSubType != (int)FootNoteSubType.Rejected &&
                  note.footNoteSubType != (int)FootNoteSubType.rejectAlways) &&
                                         (Utilities.amIOutOfThisConversation(note.conversationKey))))
                    {
                        FFNDB.deletePendingNotes(note.conversationKey);
                        if (note.footNoteSubType == (int)FootNoteSubType.rejectAlways)
                        {
                            // Started without await, so the record may still be in flight when the
                            // loop moves on.
                            insertRejectAlwaysRecord(fromUserEmail, note);
                        }
                        continue;
                    }

                    // The server copy decides the case: an existing record resumes at the file or
                    // share step, code 9 leads to a first upload.
                    Note readNote = await API.getFootNoteByPK(note.footNotePrimaryKey);
                    // A transport failure leaves the note pending and marks the pass as failed.
                    if (readNote.hrResponse.hex != null)
                    {
                        processingError = true;
                        continue;
                    }

                    if (readNote.hrResponse.processingCode == 0)
                    {
                        // The note record exists, and its file metadata shows whether the file
                        // arrived. Code 0 means it did, so only sharing is left; code 9 means the
                        // file is missing and is uploaded again before sharing.
                        FileMetadataResponse fileMetadataResponse = await getNoteFileMetadata(readNote.fileURL);
                        if (fileMetadataResponse.hrResponse.processingCode == 0 &&
                            fileMetadataResponse.hrResponse.hex == null)
                        {
                            processingError |= await setParticipatingUsersAndShareTheNote(fromUserEmail, note);
                        }
                        else if (fileMetadataResponse.hrResponse.processingCode == 9)
                        {
                            // An upload that raises HotRiotException skips sharing without setting
                            // processingError, and the note stays pending.
                            HRResponse hrResponse = await submitRecordFiles(readNote, serviceRequestOptions);
                            if (hrResponse.hex == null)
                            {
                                processingError |= await setParticipatingUsersAndShareTheNote(fromUserEmail, note);
                            }
                        }
                    }
                    else
                    {
                        // Code 9: the note record does not exist yet, so it is posted now together
                        // with its file.
                        if (readNote.hrResponse.processingCode == 9)
                        {
                            if (serviceRequestOptions != null)
                            {
                                // Sets fileUploadAsync to false on the shared options object; the
                                // change persists for later notes in the same pass.
                                serviceRequestOptions.fileUploadAsync = false;
                            }
                            AddNoteResponse addNoteResponse = await API.addNote(note, serviceRequestOptions);
                            if (addNoteResponse.note.hrResponse.processingCode == 0 &&
                                addNoteResponse.note.hrResponse.hex == null)
                            {
                                // After a successful post the local file is renamed to the
                                // server's full file name inside the note folder. The local store,
                                // any loaded conversation and the loaded Assign note are updated
                                // to the new path.
                                string movedNoteFile = getNoteFilePath(note.fileNameFull);
                                // File.Move throws IOException when the target already exists;
                                // that exception leaves processPendingNotes and ends the pass
                                // inside processPendingNotesAsync.
                                File.Move(note.footNoteFile, movedNoteFile);
                                note.footNoteFile = movedNoteFile;
                                FFNDB.updateActiveNoteFootNoteFile(note.footNoteFile, note.fileNameFull, note.footNotePrimaryKey);
                                DataManager.updateLoadedConversationNote(note.footNoteFile, note.fileNameFull, note.footNotePrimaryKey);
                                Note managingNote = DataManager.getManagingNoteFromPrimaryKey(note.footNotePrimaryKey);
                                if (managingNote != null)
                                {
                                    managingNote.footNoteFile = note.footNoteFile;
                                    managingNote.fileNameFull = note.fileNameFull;
                                }
                                if (note.footNoteSubType == (int)FootNoteSubType.rejectAlways)
                                {
                                    insertRejectAlwaysRecord(fromUserEmail, note);
                                }
                                processingError |= await setParticipatingUsersAndShareTheNote(fromUserEmail, note);
                            }
                            else
                            {
                                // The exception type is compared by name. A FileNotFoundException
                                // inside hex deletes all pending notes of this conversation.
                                if (addNoteResponse.note.hrResponse.hex != null &&
                                    addNoteResponse.note.hrResponse.hex.InnerException != null &&
                                    addNoteResponse.note.hrResponse.hex.InnerException.GetType().ToString().Equals("System.IO.FileNotFoundException"))
                                {
                                    // The list is reused, so it is cleared to hold only this
                                    // conversation.
                                    expiredPendingNoteConversationKeys.Clear();
                                    expiredPendingNoteConversationKeys.Add(note.conversationKey);
                                    FFNDB.deleteAllPendingNoteConversations(expiredPendingNoteConversationKeys);
                                }
                                processingError = true;
                            }
                        }
                        else
                        {
                            processingError = true;
                        }
                    }
                }
                // The next batch holds only the notes queued while this batch ran; see
                // getNewPendingNotes.
                notes = getNewPendingNotes(notes);
            } while (notes.Count > 0);

            return processingError;
        }

        /// <summary>
        /// Stores a rejectAlways record aimed at the conversation's original author. The token is
        /// Utilities.SHA1Token of fromUser's primary key followed by the local user's key, and the
        /// update-or-insert on it keeps one record per token. On code 0 the same token is stored
        /// locally with the current time. Every failure is swallowed, including a missing original
        /// note.
        /// </summary>
        private static async Task insertRejectAlwaysRecord(string fromUserEmail, Note note)
        {
            try
            {
                Note originalNote = FFNDB.getOriginalNote(note.conversationKey);
                CurrentUser fromUser = await API.getUserPublicInfo(fromUserEmail);
                if (fromUser.hrResponse.processingCode == 0 &&
                    fromUser.hrResponse.hex == null)
                {
                    CurrentUserSubSet currentUserSubSet = FFNDB.getUserKeyAndPrimaryKey();
                    // The token is plain string concatenation before hashing; both parts must come
                    // in this order for the same pair to give the same token.
                    string sha1Token = Utilities.SHA1Token(fromUser.userPrimaryKey.ToString() + currentUserSubSet.userKey);
                    NameValueCollection fieldsToPost = new NameValueCollection();
                    DateTime nowTime = DateTime.UtcNow;
                    fieldsToPost.Add("datePosted", nowTime.ToString(dateTimeFormat, dateTimeCultureInfo));
                    fieldsToPost.Add("senderUserFK", fromUser.userPrimaryKey.ToString());
                    fieldsToPost.Add("sha1Token", sha1Token);
                    fieldsToPost.Add("targetUserFK", originalNote.userPrimaryKey.ToString());

                    // Keyed on sha1Token, so repeating the call updates the existing record.
                    HRInsertResponse hrInsertResponse = await hotriot.submitKeyUpdateInsertRecord("rejectAlways", "sha1Token", sha1Token, fieldsToPost);
                    if (hrInsertResponse.getResultCode() == 0)
                    {
                        FFNDB.insertRejectAlways(fromUserEmail, sha1Token, currentUserSubSet.userPrimaryKey, nowTime.Ticks);
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns the pending notes that were not in the batch just processed, matched by
        /// footNotePrimaryKey. Only the previous batch is compared. Example: batch {A,B}; A
        /// succeeds, B fails and C is queued meanwhile, so the next batch is {C}. Once C succeeds,
        /// the table holds {B}, which differs from {C}, so B is tried again; if it fails once more,
        /// {B} minus {B} is empty and the loop ends.
        /// </summary>
        private static List<Note> getNewPendingNotes(List<Note> oldNotes)
        {
            List<Note> currentNotes = FFNDB.getPendingNotes();
            for (var i = 0; i < currentNotes.Count; ++i)
            {
                Note cNote = currentNotes[i];
                foreach (Note oNote in oldNotes)
                {
                    if (cNote.footNotePrimaryKey == oNote.footNotePrimaryKey)
                    {
                        // The i-- after RemoveAt makes the loop revisit the index that the next
                        // item has slid into.
                        currentNotes.RemoveAt(i--);
                        break;
                    }

                }
            }

            return currentNotes;
        }

        /// <summary>
        /// Uploads a note's file again to an existing record. Both values go under the same
        /// footNoteFile key, in order: the local path inside the note folder, then the server's
        /// full name; NameValueCollection keeps repeated keys as one entry with several values.
        /// Only HotRiotException is captured.
        /// </summary>
        private static async Task<HRResponse> submitRecordFiles(Note note, ServiceRequestOptions serviceRequestOptions)
        {
            HRResponse hrResponse = new HRResponse();
            try
            {
                NameValueCollection postingValues = new NameValueCollection();
                // getNoteFilePath throws for a name that would leave the note folder, which the
                // catch below captures.
                postingValues.Add("footNoteFile", getNoteFilePath(note.fileName));
                postingValues.Add("footNoteFile", note.fileNameFull);

                await hotriot.submitRecordFiles("footNoteA", postingValues, serviceRequestOptions);
            }
            catch (HotRiotException hex)
            {
                hrResponse.hex = hex;
            }

            return hrResponse;
        }

        /// <summary>
        /// Prepares a picture note's thumbnail file next to the picture, so /p/img.jpg gives
        /// /p/tNail-img.jpg, and records the EXIF rotation on the note. The embedded EXIF thumbnail
        /// is written as-is when present; otherwise a downscaled JPEG is produced. If the thumbnail
        /// file already exists, nothing is written and tNailPath is cleared to empty.
        /// </summary>
        private static void generateTNail(Note note)
        {
            note.tNailPath = System.IO.Path.GetDirectoryName(note.footNoteFile) + Java.IO.File.SeparatorChar + "tNail-" + System.IO.Path.GetFileName(note.footNoteFile);

            ExifInterface exifInterface = new ExifInterface(note.footNoteFile);
            // handle picture rotation
            string orientation = exifInterface.GetAttribute("Orientation");
            // EXIF orientation 6 means the image must be turned 90 degrees clockwise to show
            // upright, and 3 means 180; any other value leaves rotation unchanged.
            if ("6".Equals(orientation))
            {
                note.rotation = 90;
            }

            if ("3".Equals(orientation))
            {
                note.rotation = 180;
            }

            // An existing thumbnail file is not reused: the else branch below clears tNailPath
            // instead.
            if (!File.Exists(note.tNailPath))
            {
                if (!exifInterface.HasThumbnail)
                {
                    // sometimes camera bitmaps are too big (29MB)
                    // so lets pull a smaller image
                    Bitmap bitmap = generateBitmapFromFile(note.footNoteFile, Utilities.thumbnailSize);
                    // The file was found absent above, so OpenOrCreate creates it here.
                    using (FileStream fileStream = new FileStream(note.tNailPath, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                    {
                        bitmap.Compress(Bitmap.CompressFormat.Jpeg, Utilities.jpgEncoderQualityLevel, fileStream);
                        // Recycle frees the bitmap's pixel memory right after compression instead
                        // of waiting for garbage collection.
                        bitmap.Recycle();
                    }
                }
                else
                {
                    // The EXIF thumbnail bytes are already JPEG data, so they are written without
                    // decoding.
                    byte[] thumbnailByte = exifInterface.GetThumbnail();

                    using (FileStream fileStream = File.Create(note.tNailPath))
                    {
                        fileStream.Write(thumbnailByte, 0, thumbnailByte.Length);
                    }
                }
            }
            else
            {
                note.tNailPath = string.Empty;
            }
        }

        /// <summary>
        /// Returns a thumbnail-sized bitmap for an image file, or null when decoding fails. All
        /// exceptions are swallowed.
        /// </summary>
        public static Bitmap createThumbnailFromFile(string imageFilePath)
        {
            Bitmap thumbnail = null;
            try
            {
                ExifInterface exifInterface = new ExifInterface(imageFilePath);

                if (exifInterface.HasThumbnail)
                {
                    if (!exifInterface.HasThumbnail)
                    {
                        byte[] thumbnailByte = exifInterface.GetThumbnail();
                        thumbnail = BitmapFactory.DecodeByteArray(thumbnailByte, 0, thumbnailByte.Length);
                    }
                }

                // Whenever thumbnail is still null here, generateBitmapFromFile produces it.
                if (thumbnail == null)
                {
                    thumbnail = generateBitmapFromFile(imageFilePath, Utilities.thumbnailSize);
                }
            } catch (Exception) { }

            return thumbnail;
        }


        /// <summary>
        /// Decodes an image at reduced size and scales it so its longer side equals thumbnailSize,
        /// applying EXIF rotation. A bounds-only decode gives the dimensions; inSampleSize starts
        /// at 8 and halves until both sides divided by it exceed thumbnailSize, stopping at 1.
        /// Example with thumbnailSize 200: 1000x800 gives 125x100 at 8, 250x200 at 4 (200 is not
        /// greater than 200) and 500x400 at 2, so 2 is used. A plain full-size decode is tried if
        /// the first attempt yields null.
        /// </summary>
        public static Bitmap generateBitmapFromFile(string sourceFilePath, int thumbnailSize)
        {
            Bitmap bitmap = null;
            try
            {
                // InJustDecodeBounds fills OutWidth and OutHeight without allocating pixels, so
                // even large camera images are measured cheaply.
                BitmapFactory.Options options = new BitmapFactory.Options { InJustDecodeBounds = true };

                BitmapFactory.DecodeFile(sourceFilePath, options);

                //get height and width from the options, as moved to them when the bitmap is processed
                // with InJustDecodeBounds=true
                int height = options.OutHeight;
                int width = options.OutWidth;

                // Sample sizes tried are 8, 4, 2 and finally 1; each divides both width and
                // height.
                int inSampleSize = 8;
                double scale = 0;
                while (inSampleSize > 1)
                {
                    if (height / inSampleSize > thumbnailSize && width / inSampleSize > thumbnailSize)
                    {
                        break;
                    }

                    inSampleSize = inSampleSize / 2;
                }

                //set the bitmapsize and options
                options.InSampleSize = inSampleSize;
                options.InJustDecodeBounds = false;
                options.InPurgeable = true;
                options.InInputShareable = true;
                // RGB_565 uses 2 bytes per pixel instead of ARGB_8888's 4 and drops transparency,
                // halving the memory of the decode.
                options.InPreferredConfig = Bitmap.Config.Rgb565;

                //now, get the bitmap, with the adjusted options
                Bitmap tempBitmap = null;
                using (var fileStream = new Java.IO.FileInputStream(sourceFilePath))
                {
                    // Decodes from the descriptor of an open stream; the stream is closed when the
                    // using block ends, after decoding.
                    tempBitmap = BitmapFactory.DecodeFileDescriptor(fileStream.FD, null, options);
                }
                if (tempBitmap.Width >= tempBitmap.Height)
                {
                    // The scale is relative to the sampled bitmap: in the 500x400 example, 200 /
                    // 500 = 0.4 gives 200x160.
                    scale = (double)(thumbnailSize) / (double)tempBitmap.Width;
                }
                else
                {
                    scale = (double)(thumbnailSize) / (double)tempBitmap.Height;
                }

                //set the adjusted scale of the output image
                Matrix matrix = new Matrix();
                matrix.SetScale((float)scale, (float)scale);


                ExifInterface exifInterface = new ExifInterface(sourceFilePath);

                string orientation = exifInterface.GetAttribute("Orientation");
                if ("6".Equals(orientation))
                {
                    // PreRotate puts the rotation before the scale already set, reading
                    // orientations 6 and 3 the same way as generateTNail.
                    matrix.PreRotate(90);
                }

                if ("3".Equals(orientation))
                {
                    matrix.PreRotate(180);
                }
                bitmap = Bitmap.CreateBitmap(tempBitmap, 0, 0, tempBitmap.Width, tempBitmap.Height, matrix, false);
                tempBitmap.Recycle();

            }
            catch (Exception ex)
            {
                string message = ex.Message;
            }

            // some photos cannot be loaded this way, we will try another way
            try
            {
                // Fallback for files the sized decode could not handle: a full-size decode without
                // sampling, scaling or rotation, whose failure leaves null.
                if (bitmap == null)
                {
                    BitmapFactory.Options options = new BitmapFactory.Options();
                    options.InJustDecodeBounds = false;
                    options.InPurgeable = true;
                    options.InInputShareable = true;
                    using (var fileStream = new Java.IO.FileInputStream(sourceFilePath))
                    {
                        bitmap = BitmapFactory.DecodeFileDescriptor(fileStream.FD, null, options);
                    }
                }
            } catch (Exception) { }

            return bitmap;
        }

        /// <summary>
        /// Writes a JPEG thumbnail for a video next to it, named tNail- plus the file name without
        /// extension and .jpg, so /v/clip.mp4 gives /v/tNail-clip.jpg. When no frame could be read
        /// or the file already exists, tNailPath is cleared to empty instead.
        /// </summary>
        private static void generateVideoTNail(Note note)
        {
            // MiniKind selects the platform's mini thumbnail size; CreateVideoThumbnail returns
            // null when no frame can be read.
            Bitmap thumb = ThumbnailUtils.CreateVideoThumbnail(note.footNoteFile, ThumbnailKind.MiniKind);
            note.tNailPath = System.IO.Path.GetDirectoryName(note.footNoteFile) + Java.IO.File.SeparatorChar + "tNail-" + System.IO.Path.GetFileNameWithoutExtension(note.footNoteFile) + ".jpg";
            if (thumb != null && !File.Exists(note.tNailPath))
            {
                using (FileStream strm = File.Create(note.tNailPath))
                {
                    thumb.Compress(Bitmap.CompressFormat.Jpeg, Utilities.jpgEncoderQualityLevel, strm);
                }
            }
            else
            {
                note.tNailPath = string.Empty;
            }
        }

        /// <summary>
        /// Runs one pull pass if none is running, blocking the calling thread on Wait until it
        /// finishes. A busy lock makes the call return at once, and every exception is swallowed.
        /// </summary>
        internal static void processPullNotes()
        {
            try
            {
                if (Monitor.TryEnter(processPullLock))
                {
                    try
                    {
                        // Wait keeps the work on the thread that owns the monitor, so Monitor.Exit
                        // below is called by that same thread.
                        processPullNotesAsync().Wait();
                    }
                    catch (Exception) { }
                    finally
                    {
                        Monitor.Exit(processPullLock);
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Fetches new notes for every conversation listed in the pull table. notePrimaryKeyHash
        /// remembers, per conversation, the keys already handed to processConversationNotes during
        /// this call, so later passes take only the notes the server added since. Conversations the
        /// user has left, or that were terminated, have each pull row marked DeliveryTimeout on the
        /// server and are then removed from the pull table.
        /// </summary>
        internal static async Task processPullNotesAsync()
        {
            long? userPrimaryKey = null;
            bool newNoteWasProcessed = false;
            Dictionary<string, List<string>> notePrimaryKeyHash = new Dictionary<string, List<string>>();
            List<string> conversationKeys = FFNDB.getPullNotesDistinctConversationKey();
            // Passes repeat while any conversation produced new notes or new conversation keys
            // reached the pull table meanwhile.
            do
            {
                newNoteWasProcessed = false;
                foreach (string conversationKey in conversationKeys)
                {
                    // Only live conversations are fetched; the else branch retires the rest.
                    if (!Utilities.amIOutOfThisConversation(conversationKey) &&
                        !Utilities.hasThisConversationBeenTerminated(conversationKey))
                    {
                        if (!notePrimaryKeyHash.ContainsKey(conversationKey))
                        {
                            notePrimaryKeyHash.Add(conversationKey, new List<string>());
                        }
                        // The first pass finds an empty seen-list, so it fetches every note of the
                        // conversation.
                        List<string> newPullNotes = await getNewNotesForConversation(conversationKey, notePrimaryKeyHash[conversationKey]);
                        if (newPullNotes.Count > 0)
                        {
                            newNoteWasProcessed = true;
                            foreach (string newPullNote in newPullNotes)
                            {
                                notePrimaryKeyHash[conversationKey].Add(newPullNote);
                            }
                            // Keys are recorded as seen before processing, so a note that fails to
                            // download is not requested again during this call, even though its
                            // pull row remains.
                            await processConversationNotes(newPullNotes);
                        }
                    }
                    else
                    {
                        List<PullNote> pullNotes = FFNDB.getConversationKeyPullNotes(conversationKey);
                        if (pullNotes != null)
                        {
                            // The user key is read from the local store once, when it is first
                            // needed.
                            if (!userPrimaryKey.HasValue)
                            {
                                userPrimaryKey = FFNDB.getUserPrimaryKey();
                            }

                            foreach (PullNote pullNote in pullNotes)
                            {
                                // updateStatus is started without await, so these writes may still
                                // be running when the pull rows are deleted below.
                                API.updateStatus(userPrimaryKey.Value, pullNote.footNotePK, StatusTypes.DeliveryTimeout, true);
                            }
                        }
                        // The pull rows are removed whether or not the status writes above
                        // succeed.
                        FFNDB.deletePullNotes(conversationKey);
                    }
                }
                // Conversation keys added to the pull table during the pass join the list and
                // force another pass.
                foreach (string newConversationKey in getNewConversationKeys(conversationKeys))
                {
                    conversationKeys.Add(newConversationKey);
                    newNoteWasProcessed = true;
                }
            } while (newNoteWasProcessed);
        }

        /// <summary>
        /// Returns the server's note keys for a conversation minus those already seen. Example:
        /// server [a,b,c] and seen [a,c] give [b]; the order follows the server list.
        /// </summary>
        private static async Task<List<string>> getNewNotesForConversation(string conversationKey, List<string> oldNotePrimaryKeyList)
        {
            List<string> newNotePrimaryKeyList = await getAllFootNotePKForConversation(conversationKey);
            for (var i = 0; i < newNotePrimaryKeyList.Count; ++i)
            {
                string newNotePK = newNotePrimaryKeyList[i];
                foreach (string oldNotePK in oldNotePrimaryKeyList)
                {
                    if (newNotePK.Equals(oldNotePK))
                    {
                        // The i-- after RemoveAt keeps the index on the element that slid down.
                        newNotePrimaryKeyList.RemoveAt(i--);
                        break;
                    }
                }
            }

            return newNotePrimaryKeyList;
        }

        /// <summary>
        /// Returns the pull-table conversation keys that are not in the given list, using the same
        /// in-place removal as getNewPendingNotes.
        /// </summary>
        private static List<string> getNewConversationKeys(List<string> oldConversationKeys)
        {
            List<string> currentConversationKeys = FFNDB.getPullNotesDistinctConversationKey();
            for (var i = 0; i < currentConversationKeys.Count; ++i)
            {
                string cKey = currentConversationKeys[i];
                foreach (string oKey in oldConversationKeys)
                {
                    if (cKey.Equals(oKey))
                    {
                        currentConversationKeys.RemoveAt(i--);
                        break;
                    }

                }
            }

            return currentConversationKeys;
        }

        /// <summary>
        /// Downloads and stores the given notes, then raises noteReady on a thread-pool thread with
        /// the keys that became ready, so handlers do not run on the caller's thread.
        /// </summary>
        internal static async Task processConversationNotes(List<string> notesToProcess)
        {
            SynchronizeConversationResponse synchronizeConversationResponse = await synchronizeConversationNotes(notesToProcess);
            if (synchronizeConversationResponse.noteReadyList != null && synchronizeConversationResponse.noteReadyList.Count > 0)
            {
                // Nothing is raised when no note became ready, so handlers never receive an empty
                // list.
                _ = Task.Run(() => {
                    raiseNoteReadyEvent(synchronizeConversationResponse.noteReadyList);
                });
            }
        }

        /// <summary>
        /// Brings each listed note into the local store. A note is fetched when its
        /// sender-participation status is Participating or it is not yet in the active table. Its
        /// file or thumbnail is downloaded, it is saved or advanced locally, its server status
        /// becomes WaitingDelivered and its key joins noteReadyList. Notes already active and not
        /// Participating only lose their pull row. A failed server read ends the method early with
        /// the notes gathered so far.
        /// </summary>
        internal static async Task<SynchronizeConversationResponse> synchronizeConversationNotes(List<string> notePrimaryKeyList)
        {
            SynchronizeConversationResponse synchronizeConversationResponse = new SynchronizeConversationResponse();
            long userPrimaryKey = FFNDB.getUserPrimaryKey();
            foreach (string footNotePrimaryKey in notePrimaryKeyList)
            {
                // The participation status is read once and decides both whether to fetch and how
                // the note is stored below.
                int participationStatus = FFNDB.getSenderParticipationStatus(footNotePrimaryKey);
                if (participationStatus == (int)ParticipatingSenderStatus.Participating ||
                    !FFNDB.isNoteInActiveTable(footNotePrimaryKey))
                {
                    Note note = await getFootNoteByPK(footNotePrimaryKey);
                    if (note.hrResponse.processingCode == 0 &&
                        note.hrResponse.hex == null)
                    {
                        try
                        {
                            // footNoteFile points inside the note folder before downloading; a
                            // name that escapes the folder throws, and continue skips the note.
                            note.footNoteFile = getNoteFilePath(note.fileNameFull);
                            await downloadAssociatedNoteFile(note);
                        }
                        catch (Exception) { continue; }

                        // NotParticipating stores the note as a new inbound note. Any other value
                        // marks the note's accept status WaitingDelivered and moves it to
                        // ActiveParticipating instead.
                        if (participationStatus == (int)ParticipatingSenderStatus.NotParticipating)
                        {
                            FFNDB.saveInboundNote(note);
                        }
                        else
                        {
                            FFNDB.insertActiveNoteAcceptStatus(note.conversationKey, note.footNotePrimaryKey, StatusTypes.WaitingDelivered);
                            FFNDB.setSenderParticipationStatus(note.footNotePrimaryKey, (int)ParticipatingSenderStatus.ActiveParticipating);
                        }

                        // Awaited, so the server status is written before the note is reported
                        // ready; for original notes updateStatus may store
                        // WaitingDeliveredUnconfirmed instead.
                        await API.updateStatus(userPrimaryKey, note.footNotePrimaryKey, StatusTypes.WaitingDelivered, true);

                        if (synchronizeConversationResponse.noteReadyList == null)
                        {
                            synchronizeConversationResponse.noteReadyList = new List<string>();
                        }

                        synchronizeConversationResponse.noteReadyList.Add(note.footNotePrimaryKey);

                        // we need to clear the pull note here because we are sharing pull notes among users
                        FFNDB.deletePullNote(footNotePrimaryKey);
                        continue;
                    }
                    else
                    {
                        // we should never get here
                        return synchronizeConversationResponse;
                    }
                }

                // remove notes posted by the users that has been received earlier
                FFNDB.deletePullNote(footNotePrimaryKey);
            }
            return synchronizeConversationResponse;
        }

        /// <summary>
        /// Deletes the push-note conversations whose expiry is before now, then sends every
        /// remaining push note through SigR.
        /// </summary>
        private static void processPushNotes()
        {
            // Expiry is compared in UTC ticks, so the stored expiry must be in UTC ticks as well.
            FFNDB.deleteAllPushNoteConversations(FFNDB.getExpiredPushNotes(DateTime.UtcNow.Ticks));
            List<PushNote> pushNotes = FFNDB.getPushNotes();
            foreach (PushNote pushNote in pushNotes)
            {
                SigR.signalRPush(pushNote.toUserEmail, pushNote.message);
            }
        }

        /// <summary>
        /// A participant counts as added unless an error response has the same userPrimaryKey.
        /// </summary>
        private static bool wasUserAddedToConversation(AddUserResponse addUserResponse, List<AddUserResponse> addUserToConversationErrorList)
        {
            foreach (AddUserResponse errorResponse in addUserToConversationErrorList)
            {
                if (errorResponse.userPrimaryKey == addUserResponse.userPrimaryKey)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Registers a note's recipients and records their WaitingSending status before sharing the
        /// note. For an original note, the pending participants are added to the conversation and
        /// the successfully added ones resolved to users; for a reply, the current participants
        /// come from the server. The note is shared only when no step failed, and its pending row
        /// is removed only after a successful share. The return value is true on error.
        /// </summary>
        private static async Task<bool> setParticipatingUsersAndShareTheNote(string fromUserEmail, Note note)
        {
            bool setStatusError = false;
            List<CurrentUser> participatingUserList = new List<CurrentUser>();

            // get the list of users to whom the note needs to be sent to.
            bool isSenderParticipating = FFNDB.isParticipatingSender(note.footNotePrimaryKey);
            // Only original notes add participants; replies reuse the participants already
            // registered on the server.
            if (note.footNoteType == (int)FootNoteType.Original)
            {
                List<AddUserResponse> participatingUsers = FFNDB.getPendingParticipants(note.conversationKey);
                List<AddUserResponse> addUserToConversationErrorList = await API.addUsersToConversation(participatingUsers, note.userPrimaryKey);

                foreach (AddUserResponse addUserResponse in participatingUsers)
                {
                    // In C# the | operator binds tighter than &&, so this reads (not the sender |
                    // sender participates) && added. The non-short-circuit | evaluates both sides.
                    if (!addUserResponse.userEmail.Equals(fromUserEmail) | isSenderParticipating && wasUserAddedToConversation(addUserResponse, addUserToConversationErrorList))
                    {
                        CurrentUser currentUser = await API.getPublicUserInfo(addUserResponse.userPrimaryKey);
                        if (currentUser.hrResponse.processingCode == 0 &&
                            currentUser.hrResponse.hex == null)
                        {
                            participatingUserList.Add(currentUser);
                            FFNDB.saveUserToRecipientList(currentUser);
                        }
                    }
                }
                // Any failed add marks the note as failed, although the users who were added still
                // get statuses below.
                if (addUserToConversationErrorList.Count > 0)
                {
                    setStatusError = true;
                }
            }
            else
            {
                // An empty list here can mean no participants or a failed lookup; either way the
                // status loop below does nothing.
                participatingUserList = await API.getUsersParticipatingInConversation(note.conversationKey);
                if (participatingUserList.Count > 0)
                {
                    // The local reply recipient list is written only when participants were found.
                    FFNDB.setReplyParticipatingUserList(note, participatingUserList, StatusTypes.WaitingSending);
                }
            }

            foreach (CurrentUser currentUser in participatingUserList)
            {
                if (!currentUser.userName.Equals(fromUserEmail) || isSenderParticipating)
                {
                    // Only users with no local status or still at WaitingSending are written, so a
                    // user whose delivery already moved on is not set back.
                    int? deliveryStatus = FFNDB.getUserDeliveryStatusNullable(note.footNotePrimaryKey, currentUser.userPrimaryKey);
                    if (deliveryStatus == null ||
                        deliveryStatus.Value == (int)StatusTypes.WaitingSending)
                    {
                        // The user's primary key and name are written into the local rows that so
                        // far held only their email.
                        FFNDB.updateActiveNoteDeliveryStatusUserPrimaryKey(currentUser.userPrimaryKey, currentUser.name, note.conversationKey, currentUser.userName);
                        NoteStatus noteStatus = await API.updateStatus(currentUser.userPrimaryKey, note.footNotePrimaryKey, StatusTypes.WaitingSending, true);
                        if (noteStatus.hrResponse.processingCode != 0 ||
                            noteStatus.hrResponse.hex != null)
                        {
                            // An InvalidDataException comes from updateStatus refusing the write.
                            // The status and date from its Data entries are stored locally
                            // instead, and the loop continues.
                            if (noteStatus.hrResponse.hex != null &&
                                noteStatus.hrResponse.hex.Data["exceptionType"].ToString().Equals("InvalidDataException"))
                            {
                                // Both values were added to Data as strings by updateStatus, so
                                // they are parsed back here.
                                int statusType = int.Parse((string)noteStatus.hrResponse.hex.Data["StatusType"]);
                                long statusTime = long.Parse((string)noteStatus.hrResponse.hex.Data["StatusDateTicks"]);
                                FFNDB.updateActiveNoteStatusPK(statusType, note.footNotePrimaryKey, currentUser.userPrimaryKey, new DateTime(statusTime));
                            }
                            else
                            {
                                // Any other failure stops the loop; the remaining users keep their
                                // old status, and the note is not shared.
                                setStatusError = true;
                                break;
                            }
                        }
                    }
                }
            }

            if (!setStatusError)
            {
                List<UserStatus> userStatusList = FFNDB.getActiveNoteStatuseForNote(note.footNotePrimaryKey);
                // Utilities.shareNote returns true on error; only a false result deletes the
                // pending note.
                if (!(setStatusError = await Utilities.shareNote(fromUserEmail, userStatusList, note)))
                {
                    FFNDB.deletePendingNote(note.footNotePrimaryKey);
                }
            }

            return setStatusError;
        }

        /// <summary>
        /// Adds each response's user in order and returns the ones that failed. Codes 0 and 29
        /// without an exception count as success and remove the pending participant row for that
        /// email; rows of failed users stay.
        /// </summary>
        public static async Task<List<AddUserResponse>> addUsersToConversation(List<AddUserResponse> addUserResponses, long fromUserPrimaryKey)
        {
            List<AddUserResponse> addUserResponseList = new List<AddUserResponse>();
            foreach (AddUserResponse addUserResponse in addUserResponses)
            {
                await API.addUserToConversation(addUserResponse, fromUserPrimaryKey);
                // The condition reads as (code != 0 and code != 29) or hex != null.
                if (addUserResponse.hrResponse.processingCode != 0 &&
                    addUserResponse.hrResponse.processingCode != 29 ||
                    addUserResponse.hrResponse.hex != null)
                {
                    addUserResponseList.Add(addUserResponse);
                }
                else
                {
                    FFNDB.deletePendingParticipantEmail(addUserResponse.conversationKey, addUserResponse.userEmail);
                }
            }
            return addUserResponseList;
        }

        /// <summary>
        /// Downloads a note's file into the note folder unless a file of that name is already
        /// there, then checks the byte count against the server's metadata. A mismatch throws a
        /// WebException-typed HotRiotException, and any HotRiotException deletes the partly written
        /// file. processingCode is never set here; success shows only as hex being null.
        /// </summary>
        public static async Task<HRResponse> downloadNoteToFile(Note note, IProgress<HTTPProgress> progessReporter, CancellationToken cancelationToken)
        {
            HRResponse hrResponse = new HRResponse();
            // notePath stays null when the file already exists, so the cleanup below never deletes
            // a file that was there before.
            string notePath = null;
            try
            {
                string targetPath = getNoteFilePath(note.fileNameFull);
                // An existing file counts as already downloaded; its size is not checked.
                if (!File.Exists(targetPath))
                {
                    notePath = targetPath;
                    await hotriot.saveFile(note.fileURL, notePath, progessReporter, cancelationToken);
                    FileMetadata fileMetadata = await hotriot.getFileMetadata(note.fileURL);
                    long length = new FileInfo(notePath).Length;

                    // the file size has to be equal to the content length reported in the metadata
                    if (fileMetadata.ContentLength != length)
                    {
                        // Example: metadata reporting 20,480 bytes against a 16,384-byte file on
                        // disk throws, and the file is deleted before the error is returned.
                        throw new HotRiotException("WebException");
                    }
                }
            }
            catch (HotRiotException ex)
            {
                try
                {
                    if (notePath != null)
                    {
                        // The delete has its own try, so a failing delete cannot hide the original
                        // error stored below.
                        File.Delete(notePath);
                    }
                }
                catch (Exception) { }
                hrResponse.hex = ex;
            }

            return hrResponse;
        }

        /// <summary>
        /// Wraps getFileMetadata: the metadata's own ResultCode becomes processingCode, and
        /// processPendingNotes reads 9 as a missing file. A HotRiotException goes into hex.
        /// </summary>
        public static async Task<FileMetadataResponse> getNoteFileMetadata(string fileURL)
        {
            FileMetadataResponse fileMetadataResponse = new FileMetadataResponse();
            try
            {
                fileMetadataResponse.fileMetadata = await hotriot.getFileMetadata(fileURL);
                fileMetadataResponse.hrResponse.processingCode = fileMetadataResponse.fileMetadata.ResultCode;
            }
            catch (HotRiotException ex)
            {
                fileMetadataResponse.hrResponse.hex = ex;
            }
            return fileMetadataResponse;
        }

        /// <summary>
        /// async void, so callers cannot await it: the list is cleared at once and refilled when
        /// the search returns. Code 9, no devices, leaves the list empty without an error; other
        /// codes set processingCode and the details on currentUser.hrResponse.
        /// </summary>
        public static async void getUserAndroidDeviceIDs(CurrentUser currentUser)
        {
            int resultCode = 0;
            try
            {
                // Clearing first means a failed search leaves an empty list instead of stale
                // entries.
                currentUser.androidDeviceID.Clear();
                NameValueCollection searchCriterion = new NameValueCollection();
                searchCriterion.Add("draderioUserFK", currentUser.userPrimaryKey.ToString());
                HRSearchResponse hrSearchResponse = await HotRiot.getHotRiotInstance.submitSearch("getUserAndroidDeviceIDs", searchCriterion);
                if ((resultCode = hrSearchResponse.getResultCode()) == 0)
                {
                    RecordCountDetails recordCountDetails = hrSearchResponse.getRecordCountInfo();
                    int recordCount = recordCountDetails.RecordCount;
                    for (int i = 1; i <= recordCount; i++)
                    {
                        DatabaseRecord databaseRecord = hrSearchResponse.getRecord(i);
                        FieldInfo fieldInfo = databaseRecord.getFieldInfo("snsDeviceEndpoint");
                        currentUser.androidDeviceID.Add(fieldInfo[0]);
                    }
                }
                else if (resultCode != 9)
                {
                    currentUser.hrResponse.processingCode = resultCode;
                    ResultDetails resultDetails = hrSearchResponse.getResultDetails();
                    currentUser.hrResponse.resultText = resultDetails.ResultText;
                    currentUser.hrResponse.resultMessage = resultDetails.ResultMessage;
                }
            }
            catch (HotRiotException hex)
            {
                currentUser.hrResponse.hex = hex;
            }
        }

        /// <summary>
        /// Same as getUserAndroidDeviceIDs, against the iOS device table.
        /// </summary>
        public static async void getUseriOSDeviceIDs(CurrentUser currentUser)
        {
            int resultCode = 0;
            try
            {
                currentUser.iosDeviceID.Clear();
                NameValueCollection searchCriterion = new NameValueCollection();
                searchCriterion.Add("draderioUserFK", currentUser.userPrimaryKey.ToString());
                HRSearchResponse hrSearchResponse = await HotRiot.getHotRiotInstance.submitSearch("getUseriOSDeviceIDs", searchCriterion);
                if ((resultCode = hrSearchResponse.getResultCode()) == 0)
                {
                    RecordCountDetails recordCountDetails = hrSearchResponse.getRecordCountInfo();
                    int recordCount = recordCountDetails.RecordCount;
                    for (int i = 1; i <= recordCount; i++)
                    {
                        DatabaseRecord databaseRecord = hrSearchResponse.getRecord(i);
                        FieldInfo fieldInfo = databaseRecord.getFieldInfo("snsDeviceEndpoint");
                        currentUser.iosDeviceID.Add(fieldInfo[0]);
                    }
                }
                else if (resultCode != 9)
                {
                    currentUser.hrResponse.processingCode = resultCode;
                    ResultDetails resultDetails = hrSearchResponse.getResultDetails();
                    currentUser.hrResponse.resultText = resultDetails.ResultText;
                    currentUser.hrResponse.resultMessage = resultDetails.ResultMessage;
                }
            }
            catch (HotRiotException hex)
            {
                currentUser.hrResponse.hex = hex;
            }
        }

        /// <summary>
        /// Registers an iOS token through submitSNSDeviceIDRegistrationRequest, then stores the
        /// endpoint and token in the user's iOS device record with an update-or-insert on userKey,
        /// so each user keeps one record there. It is async void, so callers cannot wait for it.
        /// </summary>
        public static async void updateiOSDeviceID(CurrentUser currentUser, string newiOSDeviceToken)
        {
            NameValueCollection postParams = new NameValueCollection();
            try
            {
                HRDeviceRegistrationResponse regResponse = await hotriot.submitSNSDeviceIDRegistrationRequest(newiOSDeviceToken, "ios", "");
                string snsDeviceEndpoint = regResponse.getSNSDeviceEndpoint();
                postParams.Add("draderioUserFK", currentUser.userPrimaryKey.ToString());
                postParams.Add("userKey", currentUser.userKey);
                postParams.Add("snsDeviceEndpoint", snsDeviceEndpoint);
                postParams.Add("deviceToken", newiOSDeviceToken);

                // Keyed on userKey, so registering a new token replaces the previous one instead
                // of adding a second device.
                HRInsertResponse hrInsertResponse = await HotRiot.getHotRiotInstance.submitKeyUpdateInsertRecord("draderioUseriOSDeviceIDs",
                                                            "userKey", currentUser.userKey, postParams);
                if ((currentUser.hrResponse.processingCode = hrInsertResponse.getResultCode()) != 0)
                {
                    ResultDetails resultDetails = hrInsertResponse.getResultDetails();
                    currentUser.hrResponse.resultText = resultDetails.ResultText;
                    currentUser.hrResponse.resultMessage = resultDetails.ResultMessage;
                }
            }
            catch (HotRiotException hex)
            {
                currentUser.hrResponse.hex = hex;
            }
        }

        /// <summary>
        /// Android counterpart of updateiOSDeviceID, and awaitable. The device record is written
        /// only when registration returns code 0; processingCode ends up holding the code of
        /// whichever call ran last.
        /// </summary>
        public static async Task updateAndroidDeviceID(CurrentUser currentUser, string newAndroidDeviceToken)
        {
            NameValueCollection postParams = new NameValueCollection();
            try
            {
                HRDeviceRegistrationResponse regResponse = await hotriot.submitSNSDeviceIDRegistrationRequest(newAndroidDeviceToken, "android", "");
                int resultCode = regResponse.getResultCode();
                // The registration code is kept on the user, so a refused registration shows up
                // without the record write being attempted.
                if ((currentUser.hrResponse.processingCode = resultCode) == 0)
                {
                    string snsDeviceEndpoint = regResponse.getSNSDeviceEndpoint();
                    postParams.Add("draderioUserFK", currentUser.userPrimaryKey.ToString());
                    postParams.Add("userKey", currentUser.userKey);
                    postParams.Add("snsDeviceEndpoint", snsDeviceEndpoint);
                    postParams.Add("deviceToken", newAndroidDeviceToken);

                    HRInsertResponse hrInsertResponse = await HotRiot.getHotRiotInstance.submitKeyUpdateInsertRecord("draderioUserAndroidDeviceIDs",
                                "userKey", currentUser.userKey, postParams);
                    if ((currentUser.hrResponse.processingCode = hrInsertResponse.getResultCode()) != 0)
                    {
                        ResultDetails resultDetails = hrInsertResponse.getResultDetails();
                        currentUser.hrResponse.resultText = resultDetails.ResultText;
                        currentUser.hrResponse.resultMessage = resultDetails.ResultMessage;
                    }
                }
            }
            catch (HotRiotException hex)
            {
                currentUser.hrResponse.hex = hex;
            }
        }

        /// <summary>
        /// Builds NoteDetails for every note of a conversation straight from the server. For notes
        /// the current user sent, the participants are fetched and each one's status attached;
        /// received notes carry no status list. Each sent note costs a participant search with one
        /// lookup per participant, plus one status lookup per participant.
        /// </summary>
        public static async Task<List<NoteDetails>> getConversationDetailsFromServer(string conversationKey)
        {
            List<string> footNotePKList = await getAllFootNotePKForConversation(conversationKey);
            List<NoteDetails> conversationList = new List<NoteDetails>();
            long userPrimaryKey = FFNDB.getUserPrimaryKey();
            foreach (string footNotePK in footNotePKList)
            {
                Note note = await API.getFootNoteByPK(footNotePK);
                if (note.hrResponse.processingCode == 0 &&
                    note.hrResponse.hex == null)
                {
                    NoteDetails noteDetails = new NoteDetails();
                    noteDetails.note = note;
                    if (userPrimaryKey == note.userPrimaryKey)
                    {
                        noteDetails.noteDirection = NoteDirection.Outbound;
                        // The participant list is fetched again for each sent note.
                        foreach (CurrentUser participatingUser in await API.getUsersParticipatingInConversation(conversationKey))
                        {
                            NoteStatus noteStatus = await API.getStatus(participatingUser.userPrimaryKey, note.footNotePrimaryKey);
                            if (noteStatus.hrResponse.processingCode == 0 &&
                                noteStatus.hrResponse.hex == null)
                            {
                                noteStatus.userEmail = participatingUser.userName;
                                noteStatus.userName = participatingUser.name;
                                noteDetails.noteStatusList.Add(noteStatus);
                            }
                        }
                    }
                    else
                    {
                        noteDetails.noteDirection = NoteDirection.Inbound;
                    }
                    conversationList.Add(noteDetails);
                }
            }
            return conversationList;

        }

        /// <summary>
        /// Groups the locally stored notes of each conversation the current user manages, skipping
        /// empty groups. Returns an empty list when no user is stored locally.
        /// </summary>
        public static List<List<NoteDetails>> getManagingNoteInfo()
        {
            List<List<NoteDetails>> conversations = new List<List<NoteDetails>>();
            CurrentUser currentUser = API.getCurrentUserInfoLocal();
            if (currentUser != null)
            {
                foreach (string conversationKey in FFNDB.getActiveManagingConversationKey(currentUser.userPrimaryKey))
                {
                    List<NoteDetails> conversationList = API.getNoteDetailsForConversation(conversationKey);
                    if (conversationList.Count > 0)
                    {
                        conversations.Add(conversationList);
                    }
                }
            }
            return conversations;
        }


        /// <summary>
        /// Same grouping over every active conversation, with no user filter.
        /// </summary>
        public static List<List<NoteDetails>> getNoteInfo()
        {
            List<List<NoteDetails>> conversations = new List<List<NoteDetails>>();
            API.getCurrentUserInfoLocal();
            foreach (string conversationKey in FFNDB.getActiveConversationKey())
            {
                List<NoteDetails> conversationList = API.getNoteDetailsForConversation(conversationKey);
                if (conversationList.Count > 0)
                {
                    conversations.Add(conversationList);
                }
            }
            return conversations;
        }

        /// <summary>
        /// Builds NoteDetails for one locally stored note, or returns null when it is not stored.
        /// Sent notes get their recipient statuses, plus the accept status when the sender
        /// participates; received notes get only the accept status.
        /// </summary>
        public static NoteDetails getNoteDetails(string footNotePrimaryKey)
        {
            NoteDetails noteDetails = null;
            Note note = FFNDB.getNoteFromPrimaryKey(footNotePrimaryKey);
            if (note != null)
            {
                long userPrimaryKey = FFNDB.getUserPrimaryKey();
                noteDetails = new NoteDetails();
                noteDetails.note = note;
                if (userPrimaryKey == note.userPrimaryKey)
                {
                    noteDetails.noteDirection = NoteDirection.Outbound;
                    noteDetails.noteStatusList = FFNDB.getNoteStatusFromNotePrimaryKey(note.footNotePrimaryKey);
                    if (FFNDB.isParticipatingSender(note.footNotePrimaryKey))
                    {
                        noteDetails.noteAcceptStatus = FFNDB.getActiveNoteAcceptStatus(note.footNotePrimaryKey);
                    }
                }
                else
                {
                    noteDetails.noteDirection = NoteDirection.Inbound;
                    noteDetails.noteAcceptStatus = FFNDB.getActiveNoteAcceptStatus(note.footNotePrimaryKey);
                }
            }
            return noteDetails;
        }

        /// <summary>
        /// Each delete has its own try, so a failure on the note file does not stop its thumbnail
        /// from being deleted. File.Delete on a path that does not exist does nothing, and a null
        /// path throws into the catch.
        /// </summary>
        public static void deleteConversationFiles(string conversationKey)
        {
            foreach (Note note in FFNDB.getNotesFromConversationKey(conversationKey))
            {
                try
                {
                    File.Delete(note.footNoteFile);
                }
                catch (Exception) { }
                try
                {
                    File.Delete(note.tNailPath);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// retrieve conversation list
        /// </summary>
        /// <returns></returns>
        public static List<NoteDetails> getNoteDetailsForConversation(string conversationKey)
        {
            // Conversations the user has left, or that were terminated, yield an empty list
            // instead of their notes.
            List<NoteDetails> conversationList = new List<NoteDetails>();
            if (!Utilities.amIOutOfThisConversation(conversationKey) &&
                !Utilities.hasThisConversationBeenTerminated(conversationKey))
            {
                List<Note> noteList = FFNDB.getNotesFromConversationKey(conversationKey);
                long userPrimaryKey = FFNDB.getUserPrimaryKey();

                foreach (Note note in noteList)
                {
                    NoteDetails noteDetails = new NoteDetails();
                    noteDetails.note = note;

                    // Direction is decided by comparing the note's sender with the local user's
                    // primary key.
                    if (userPrimaryKey == note.userPrimaryKey)
                    {
                        noteDetails.noteDirection = NoteDirection.Outbound;
                        noteDetails.noteStatusList = FFNDB.getNoteStatusFromNotePrimaryKey(note.footNotePrimaryKey);
                        if (FFNDB.isParticipatingSender(note.footNotePrimaryKey))
                        {
                            noteDetails.noteAcceptStatus = FFNDB.getActiveNoteAcceptStatus(note.footNotePrimaryKey);
                        }
                    }
                    else
                    {
                        noteDetails.noteDirection = NoteDirection.Inbound;
                        noteDetails.noteAcceptStatus = FFNDB.getActiveNoteAcceptStatus(note.footNotePrimaryKey);
                    }
                    conversationList.Add(noteDetails);
                }
            }
            return conversationList;
        }

        /// <summary>
        /// Calls the single noteReady subscriber synchronously on the current thread. With no
        /// subscriber, or when the handler throws, the exception is swallowed.
        /// </summary>
        public static void raiseNoteReadyEvent(List<string> noteReadyList)
        {
            try
            {
                noteReady(noteReadyList);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Downloads what a received note needs right away. A note with a thumbnail URL gets only
        /// its thumbnail, written beside footNoteFile as tNail- plus the full name without
        /// extension and .jpg; a thumbnail file already there clears tNailPath instead. Without a
        /// thumbnail URL, text files are always downloaded and audio only below oneK * 20 = 20,480
        /// bytes; other types download nothing here.
        /// </summary>
        private static async Task downloadAssociatedNoteFile(Note note)
        {
            if (note.thumbnailURL != null &&
                note.thumbnailURL.Length > 0)
            {
                // The name comes from fileNameFull, the server's name, so the same note always
                // maps to the same thumbnail file.
                note.tNailPath = System.IO.Path.GetDirectoryName(note.footNoteFile) + Java.IO.File.SeparatorChar + "tNail-" + System.IO.Path.GetFileNameWithoutExtension(note.fileNameFull) + ".jpg";
                if (!File.Exists(note.tNailPath))
                {
                    byte[] tNailByte = await getTNail(note);
                    using (FileStream fileStream = File.Create(note.tNailPath))
                    {
                        fileStream.Write(tNailByte, 0, tNailByte.Length);
                    }
                }
                else
                {
                    // An existing thumbnail leaves tNailPath empty instead of pointing at that
                    // file.
                    note.tNailPath = string.Empty;
                }
            }
            else
            {
                if (note.footNoteFileType == (int)FootNoteFileType.Text)
                {
                    // Text notes are small enough that the full file is fetched at once, with no
                    // progress reporting or cancellation.
                    await downloadNoteToFile(note, null, CancellationToken.None);
                }
                if (note.footNoteFileType == (int)FootNoteFileType.Audio)
                {
                    FileMetadataResponse fileMetadataResponse = await API.getNoteFileMetadata(note.fileURL);
                    // Example: a 15,000-byte audio file is fetched now, a 30,000-byte one is not.
                    if (fileMetadataResponse.hrResponse.processingCode == 0 &&
                        fileMetadataResponse.hrResponse.hex == null &&
                        fileMetadataResponse.fileMetadata.ContentLength < oneK * 20)
                    {
                        await downloadNoteToFile(note, null, CancellationToken.None);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the thumbnail bytes from the note's thumbnail URL, or returns null when there is
        /// no URL.
        /// </summary>
        public static async Task<byte[]> getTNail(Note note)
        {
            byte[] tNailByteArray = null;
            if (note.thumbnailURL != null &&
                note.thumbnailURL.Length > 0)
            {
                tNailByteArray = await hotriot.readFile(note.thumbnailURL);
            }

            return tNailByteArray;
        }

        /// <summary>
        /// Runs one in-transit pass if none is running, blocking on Wait; errors are swallowed, and
        /// a busy lock returns at once.
        /// </summary>
        internal static void getMyWaitingInTransitNotes()
        {
            if (Monitor.TryEnter(getMyWaitingInTransitNotesLock))
            {
                try
                {
                    getMyWaitingInTransitNotesAsync().Wait();
                }
                catch (Exception) { }
                finally
                {
                    Monitor.Exit(getMyWaitingInTransitNotesLock);
                }
            }
        }

        /// <summary>
        /// Recovers notes whose status for the current user is still WaitingInTransit on the
        /// server. Their keys are gathered across all pages, skipping notes already in the pull
        /// table and repairing status records that lack a composite key. The notes are then read in
        /// batches of at most 19, and each is handed to the SigR message handler as a constructed
        /// shareNote message from its author, as if it had just arrived.
        /// </summary>
        private static async Task getMyWaitingInTransitNotesAsync()
        {
            CurrentUserSubSet currentUserSubSet = FFNDB.getCurrentUserSubSet();
            List<string> footNoteFKList = null;
            try
            {
                NameValueCollection searchCriterion = new NameValueCollection();
                searchCriterion.Add("draderioUserFK", currentUserSubSet.userPrimaryKey.ToString());
                searchCriterion.Add("status", ((int)StatusTypes.WaitingInTransit).ToString());
                HRSearchResponse hrSearchResponse = await hotriot.submitSearch("getWaitingInTransitStatus", searchCriterion);
                if (hrSearchResponse.getResultCode() == 0)
                {
                    bool moreRecords = false;
                    do
                    {
                        RecordCountDetails recordCountDetails = hrSearchResponse.getRecordCountInfo();
                        int recordCount = recordCountDetails.RecordCount;
                        for (int i = 1; i <= recordCount; i++)
                        {
                            DatabaseRecord databaseRecord = hrSearchResponse.getRecord(i);
                            // A status record without userFKNoteFKKey cannot be found by
                            // getStatus, so it is repaired or deleted instead of being used.
                            if (databaseRecord.getFieldInfo("userFKNoteFKKey").DataCount == 0)
                            {
                                // status should always have the userFKNoteFKKey populated,
                                // records without it are repaired or removed
                                updateOrRemoveInvalidStatusRecord(databaseRecord);
                                continue;
                            }

                            string footNoteFK = databaseRecord.getFieldInfo("footNoteFK")[0];
                            // Notes already in the pull table are left to processPullNotes.
                            if (!FFNDB.isNoteInPullTable(footNoteFK))
                            {
                                if (footNoteFKList == null)
                                {
                                    footNoteFKList = new List<string>();
                                }
                                footNoteFKList.Add(footNoteFK);
                            }
                        }
                        if (moreRecords = hrSearchResponse.moreRecords())
                        {
                            hrSearchResponse = await hrSearchResponse.getNextPage();
                        }
                    } while (moreRecords);
                }
                
                // footNoteFKList stays null when no note qualified, which skips the batch loop.
                if (footNoteFKList != null)
                {
                    List <Note> footNotesList = new List<Note>();
                    do
                    {
                        searchCriterion.Clear();
                        footNotesList.Clear();
                        // loopCount allows at most 19 footNotePK criteria per search. Example: 45
                        // keys give batches of 19, 19 and 7.
                        int loopCount = 19;
                        do
                        {
                            // Repeated footNotePK entries form one key with several values, and
                            // the getNoteList search receives them together.
                            searchCriterion.Add("footNotePK", footNoteFKList[0]);
                            footNoteFKList.RemoveAt(0);
                            --loopCount;
                        } while (footNoteFKList.Count > 0 && loopCount > 0);

                        hrSearchResponse = await HotRiot.getHotRiotInstance.submitSearch("getNoteList", searchCriterion);
                        // getNotesFromSearchResponse also fetches each note's expiration date, one
                        // request per note.
                        await API.getNotesFromSearchResponse(hrSearchResponse, footNotesList);
                        foreach (Note note in footNotesList)
                        {
                            string jsonString = string.Empty;
                            CurrentUser userFromUser = await API.getPublicUserInfo(note.userPrimaryKey);
                            if (userFromUser.hrResponse.processingCode == 0 &&
                                userFromUser.hrResponse.hex == null)
                            {
                                // The message names the author's email as sender and carries the
                                // current user's name and primary key.
                                SigR.sigRMessageHandler(Utilities.constructNotificationMessage(userFromUser.userName, currentUserSubSet.userName, note, "shareNote", currentUserSubSet.userPrimaryKey, out jsonString));
                            }
                        }
                    } while (footNoteFKList.Count > 0);
                }    
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Gives a status record its missing composite key, the note key followed by the user key.
        /// If the update reports code 4, meaning another record already holds that key, this record
        /// is deleted instead. The work runs in the background, and every failure is swallowed.
        /// </summary>
        private static void updateOrRemoveInvalidStatusRecord(DatabaseRecord databaseRecord)
        {
            try
            {
                FieldInfo fieldInfo = databaseRecord.getFieldInfo("statusPK");
                if (fieldInfo.DataCount != 0)
                {
                    string statusPK = fieldInfo[0];
                    fieldInfo = databaseRecord.getFieldInfo("draderioUserFK");
                    if (fieldInfo.DataCount != 0)
                    {
                        string draderioUserFK = fieldInfo[0];
                        NameValueCollection setStatus = new NameValueCollection();
                        fieldInfo = databaseRecord.getFieldInfo("footNoteFK");
                        // Same key format as getStatus and updateStatus: note key then user key,
                        // with no separator.
                        setStatus.Add("userFKNoteFKKey", fieldInfo[0] + draderioUserFK);
                        // statusPK and setStatus are captured by the background lambda; the caller
                        // continues without waiting.
                        _ = Task.Run(async () =>
                        {
                            try
                            {
                                HRInsertResponse hrInsertResponse = await HotRiot.getHotRiotInstance.submitKeyUpdateInsertRecord("status",
                                                                                                                                  "statusPK",
                                                                                                                                  statusPK,
                                                                                                                                  setStatus);
                                // Only code 4 triggers the delete; any other failure leaves the
                                // record unchanged.
                                if (hrInsertResponse.getResultCode() == 4)
                                {
                                    setStatus.Clear();
                                    setStatus.Add("statusPK", statusPK);
                                    await HotRiot.getHotRiotInstance.submitKeyDeleteRecord("status", setStatus);
                                }
                            }
                            catch (Exception)
                            {
                            }                     
                        });
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Resolves the conversation's original note and marks it viewed; nothing happens when no
        /// original is stored locally.
        /// </summary>
        public static void viewNoteConversationKey(string conversationKey)
        {
            string footNotePrimaryKey = FFNDB.getOriginalNotePrimaryKey(conversationKey);
            if (footNotePrimaryKey != null)
            {
                viewNote(footNotePrimaryKey);
            }
        }

        /// <summary>
        /// Blocks the calling thread with Wait until the status change, including its network
        /// calls, has finished.
        /// </summary>
        public static void viewNote(string footNotePrimaryKey)
        {
            processNoteStatusChangeAsync(footNotePrimaryKey, StatusTypes.Viewed, StatusTypes.Viewing).Wait();
        }

        /// <summary>
        /// Accepted locally and Accepting on the server, blocking until done; nothing happens
        /// without a stored original note.
        /// </summary>
        public static void acceptNoteConversationKey(string conversationKey)
        {
            string footNotePrimaryKey = FFNDB.getOriginalNotePrimaryKey(conversationKey);
            if (footNotePrimaryKey != null)
            {
                processNoteStatusChangeAsync(footNotePrimaryKey, StatusTypes.Accepted, StatusTypes.Accepting).Wait();
            }
        }

        /// <summary>
        /// Paused locally and Pausing on the server, blocking until done; nothing happens without a
        /// stored original note.
        /// </summary>
        public static void pauseNoteConversationKey(string conversationKey)
        {
            string footNotePrimaryKey = FFNDB.getOriginalNotePrimaryKey(conversationKey);
            if (footNotePrimaryKey != null)
            {
                processNoteStatusChangeAsync(footNotePrimaryKey, StatusTypes.Paused, StatusTypes.Pausing).Wait();
            }
        }

        /// <summary>
        /// Blocked locally and Blocking on the server, blocking until done; nothing happens without
        /// a stored original note.
        /// </summary>
        public static void blockNoteConversationKey(string conversationKey)
        {
            string footNotePrimaryKey = FFNDB.getOriginalNotePrimaryKey(conversationKey);
            if (footNotePrimaryKey != null)
            {
                processNoteStatusChangeAsync(footNotePrimaryKey, StatusTypes.Blocked, StatusTypes.Blocking).Wait();
            }
        }

        /// <summary>
        /// Rejects a conversation's original note with a reason that defaults to the user's name
        /// plus "has rejected this task."; nothing happens when no original note is stored.
        /// </summary>
        public static void rejectNoteConversationKey(string conversationKey, string reason, string audioFilePath, FootNoteSubType subType)
        {
            string footNotePrimaryKey = FFNDB.getOriginalNotePrimaryKey(conversationKey);
            if (footNotePrimaryKey != null)
            {
                if (string.IsNullOrEmpty(reason))
                {
                    reason = FFNDB.getUserName() + " has rejected this task.";
                }
                rejectNote(footNotePrimaryKey, reason, audioFilePath, subType);
            }
        }

        /// <summary>
        /// Reports a blocked task by posting a Reopened reply with the reason, which defaults to
        /// the user's name plus "says the task is blocked."; the note's status is not changed.
        /// </summary>
        public static void taskBlockedConversationKey(string conversationKey, string reason, string audioFilePath, FootNoteSubType subType)
        {
            string footNotePrimaryKey = FFNDB.getOriginalNotePrimaryKey(conversationKey);
            if (footNotePrimaryKey != null)
            {
                if (string.IsNullOrEmpty(reason))
                {
                    reason = FFNDB.getUserName() + " says the task is blocked.";
                }
                createRejectCompletionReply(footNotePrimaryKey, reason, audioFilePath);
            }
        }

        /// <summary>
        /// Builds a one-day text or audio reply carrying the reason, then changes the original's
        /// status to Rejected (Rejecting on the server). If the status change completed, the reply
        /// is posted now; otherwise it is primed, the reason stored and the reply queued in the
        /// pending table without starting a pending pass, so a later pass sends it. The status
        /// change runs even when the note is not stored locally; no reply is built then.
        /// </summary>
        public static void rejectNote(string footNotePrimaryKey, string reason, string audioFilePath, FootNoteSubType subType)
        {
            Note note = null;
            Note postNote = null;
            if ((note = FFNDB.getNoteFromPrimaryKey(footNotePrimaryKey)) != null)
            {
                if (audioFilePath == null)
                {
                    postNote = Utilities.createTextNote(reason, note, Utilities.oneDayInMillies, subType, 0, string.Empty);
                }
                else
                {
                    postNote = Utilities.createAudioNote(audioFilePath, reason, note, Utilities.oneDayInMillies, subType, 0, string.Empty);
                }
            }

            processNoteStatusChangeAsync(footNotePrimaryKey, StatusTypes.Rejected, StatusTypes.Rejecting).Wait();
            // The completion flag is set by processNoteStatusChangeAsync once the author has been
            // notified.
            if (FFNDB.getActiveNoteAcceptCompletionStatus(footNotePrimaryKey))
            {
                if (postNote != null)
                {
                    postReply(FFNDB.getUserEmail(), postNote, null);
                }
            }
            else
            {
                if (postNote != null)
                {
                    // Priming here fixes the reply's keys and times before it is stored, the step
                    // that postReply would otherwise perform.
                    primeTheNote(postNote, (int)FootNoteType.Reply, Utilities.getConversationAcceptStatus(postNote.conversationKey));
                    FFNDB.insertRejectedReason(reason, footNotePrimaryKey);
                    // Stored pending but not sent now; the next processPendingNotesAsync pass
                    // uploads it.
                    FFNDB.storeNoteToPendingTable(postNote);
                }
            }
        }

        /// <summary>
        /// Posts a Reopened reply with the reason or audio at once, leaving the original note's
        /// status unchanged. Nothing happens when both are empty or the note is not stored.
        /// </summary>
        public static void createRejectCompletionReply(string footNotePrimaryKey, string reason, string audioFilePath)
        {
            if (string.IsNullOrEmpty(reason) && string.IsNullOrEmpty(audioFilePath))
            {
                return;
            }

            Note note = null;
            if ((note = FFNDB.getNoteFromPrimaryKey(footNotePrimaryKey)) != null)
            {
                Note postNote = null;
                // A null audio path selects a text reply; an empty but non-null path goes to
                // createAudioNote.
                if (audioFilePath == null)
                {
                    postNote = Utilities.createTextNote(reason, note, Utilities.oneDayInMillies, FootNoteSubType.Reopened, 0, string.Empty);
                }
                else
                {
                    postNote = Utilities.createAudioNote(audioFilePath, reason, note, Utilities.oneDayInMillies, FootNoteSubType.Reopened, 0, string.Empty);
                }
                if (postNote != null)
                {
                    // we do not want to alter the status of the original
                    postReply(FFNDB.getUserEmail(), postNote, null);
                }
            }
        }

        /// <summary>
        /// Starts a new conversation from the current user with a text note, or an audio note when
        /// audioFilePath is set. A null note from the factory starts nothing.
        /// </summary>
        public static void createTextAudioNote(long numberOfMillisecondsTillExpiration, List<string> toUserEmailAddresses, string reason,
                                                            string audioFilePath, int extras, string taskcategory)
        {
            Note note = null;
            if (audioFilePath == null)
            {
                note = Utilities.createTextNote(reason, null, numberOfMillisecondsTillExpiration, FootNoteSubType.Default, extras, taskcategory);
            }
            else
            {
                note = Utilities.createAudioNote(audioFilePath, reason, null, numberOfMillisecondsTillExpiration, FootNoteSubType.Default, extras, taskcategory);
            }

            if (note != null)
            {
                startConversation(FFNDB.getUserEmail(), note, toUserEmailAddresses, null);
            }
        }

        /// <summary>
        /// Starts a new conversation from the current user with a picture note; a null note from
        /// the factory starts nothing.
        /// </summary>
        public static void createPictureNote(long numberOfMillisecondsTillExpiration, List<string> toUserEmailAddresses, string reason,
            string pictureFilePath, int extras, string taskcategory)
        {
            Note note = null;
            note = Utilities.createPictureNote(pictureFilePath, reason, null, numberOfMillisecondsTillExpiration, FootNoteSubType.Default, extras, taskcategory);

            if (note != null)
            {
                startConversation(FFNDB.getUserEmail(), note, toUserEmailAddresses, null);
            }
        }

        /// <summary>
        /// Starts a new conversation from the current user with a video note built from the given
        /// path; a null note starts nothing.
        /// </summary>
        public static void createVideoNote(long numberOfMillisecondsTillExpiration, List<string> toUserEmailAddresses, string reason,
                    string pictureFilePath, int extras, string taskcategory)
        {
            Note note = null;
            note = Utilities.createVideoNote(pictureFilePath, reason, null, numberOfMillisecondsTillExpiration, FootNoteSubType.Default, extras, taskcategory);

            if (note != null)
            {
                startConversation(FFNDB.getUserEmail(), note, toUserEmailAddresses, null);
            }
        }

        /// <summary>
        /// Picks video only for an exact, case-sensitive .mp4 extension, so clip.MP4 or clip.mov
        /// become picture notes.
        /// </summary>
        public static void createGenericNote(long numberOfMillisecondsTillExpiration, List<string> toUserEmailAddresses, string reason,
                        string pictureFilePath, int extras, string taskcategory)
        {
            Note note = null;
            if (System.IO.Path.GetExtension(pictureFilePath).Equals(".mp4"))
            {
                note = Utilities.createVideoNote(pictureFilePath, reason, null, numberOfMillisecondsTillExpiration,
                                                     FootNoteSubType.Default, extras, taskcategory);
            }
            else
            {
                note = Utilities.createPictureNote(pictureFilePath, reason, null, numberOfMillisecondsTillExpiration,
                                                  FootNoteSubType.Default, extras, taskcategory);
            }

            if (note != null)
            {
                startConversation(FFNDB.getUserEmail(), note, toUserEmailAddresses, null);
            }
        }


        /// <summary>
        /// Opts out of the conversation's original note if one is stored locally.
        /// </summary>
        public static void optOutConversationKey(string conversationKey, string reason)
        {
            string footNotePrimaryKey = FFNDB.getOriginalNotePrimaryKey(conversationKey);
            if (footNotePrimaryKey != null)
            {
                optOutConversation(footNotePrimaryKey, reason);
            }
        }

        /// <summary>
        /// Changes the original's status to OptedOut (OptingOut on the server). If the change
        /// completed, a reply with the reason is posted, defaulting to the user's name plus "has
        /// opted-out of this task."; otherwise a non-empty reason is stored so that
        /// processIncompleteNoteStatusChange can post it when it replays the change.
        /// </summary>
        public static void optOutConversation(string footNotePrimaryKey, string reason)
        {
            processNoteStatusChangeAsync(footNotePrimaryKey, StatusTypes.OptedOut, StatusTypes.OptingOut).Wait();
            if (FFNDB.getActiveNoteAcceptCompletionStatus(footNotePrimaryKey))
            {
                if (string.IsNullOrEmpty(reason))
                {
                    reason = FFNDB.getUserName() + " has opted-out of this task.";
                }

                Note note = null;
                if ((note = FFNDB.getNoteFromPrimaryKey(footNotePrimaryKey)) != null)
                {
                    Note postNote = Utilities.createTextNote(reason, note, Utilities.oneDayInMillies, FootNoteSubType.Default, 0, string.Empty);
                    if (postNote != null)
                    {
                        postReply(FFNDB.getUserEmail(), postNote, null);
                    }
                }
            }
            else
            {
                // An empty reason is not stored; the replay then falls back to the default text.
                if (!string.IsNullOrEmpty(reason))
                {
                    FFNDB.insertOptOutReason(reason, footNotePrimaryKey);
                }
            }
        }

        /// <summary>
        /// Marks the conversation's original note completed if one is stored locally.
        /// </summary>
        public static void completedConversationKey(string conversationKey, string reason)
        {
            string footNotePrimaryKey = FFNDB.getOriginalNotePrimaryKey(conversationKey);
            if (footNotePrimaryKey != null)
            {
                completedConversation(footNotePrimaryKey, reason);
            }
        }

        /// <summary>
        /// Same flow as optOutConversation with Completed and Completing: the reply, defaulting to
        /// the user's name plus "has completed this task.", is sent with the Completed subtype, or
        /// the reason is stored for the replay.
        /// </summary>
        public static void completedConversation(string footNotePrimaryKey, string reason)
        {
            processNoteStatusChangeAsync(footNotePrimaryKey, StatusTypes.Completed, StatusTypes.Completing).Wait();
            if (FFNDB.getActiveNoteAcceptCompletionStatus(footNotePrimaryKey))
            {
                if (string.IsNullOrEmpty(reason))
                {
                    reason = FFNDB.getUserName() + " has completed this task.";
                }

                Note note = null;
                if ((note = FFNDB.getNoteFromPrimaryKey(footNotePrimaryKey)) != null)
                {
                    Note postNote = Utilities.createTextNote(reason, note, Utilities.oneDayInMillies, FootNoteSubType.Completed, 0, string.Empty);
                    if (postNote != null)
                    {
                        postReply(FFNDB.getUserEmail(), postNote, null);
                    }
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(reason))
                {
                    FFNDB.insertCompletedReason(reason, footNotePrimaryKey);
                }
            }
        }

        /// <summary>
        /// Replays every status change whose completion was not recorded, using the final value
        /// stored locally to pick the transient one. Each replay blocks until done, and the single
        /// try stops the whole loop at the first exception.
        /// </summary>
        public static void processIncompleteNoteStatusChange()
        {
            try
            {
                // Each unfinished status, stored as its final value, is replayed with its transient one.
                // Opt-out and completion go through their full methods so that a stored reason is
                // still posted.
                foreach (KeyValuePair<string, int> keyValuePair in FFNDB.getIncompleteNoteAcceptStatus())
                {
                    // The checks are independent ifs, but a stored value matches at most one of
                    // them.
                    if (keyValuePair.Value == (int)StatusTypes.Viewed)
                    {
                        processNoteStatusChangeAsync(keyValuePair.Key, StatusTypes.Viewed, StatusTypes.Viewing).Wait();
                    }
                    if (keyValuePair.Value == (int)StatusTypes.Accepted)
                    {
                        processNoteStatusChangeAsync(keyValuePair.Key, StatusTypes.Accepted, StatusTypes.Accepting).Wait();
                    }
                    if (keyValuePair.Value == (int)StatusTypes.Paused)
                    {
                        processNoteStatusChangeAsync(keyValuePair.Key, StatusTypes.Paused, StatusTypes.Pausing).Wait();
                    }
                    if (keyValuePair.Value == (int)StatusTypes.Blocked)
                    {
                        processNoteStatusChangeAsync(keyValuePair.Key, StatusTypes.Blocked, StatusTypes.Blocking).Wait();
                    }
                    if (keyValuePair.Value == (int)StatusTypes.Rejected)
                    {
                        string reason = FFNDB.getRejectedReason(keyValuePair.Key);
                        // do not need to do anything with reason here, it was posted as a note
                        processNoteStatusChangeAsync(keyValuePair.Key, StatusTypes.Rejected, StatusTypes.Rejecting).Wait();
                    }
                    if (keyValuePair.Value == (int)StatusTypes.OptedOut)
                    {
                        // The stored reason is passed on, so the replay posts the reply with the
                        // reason the user first gave.
                        string reason = FFNDB.getOptOutReason(keyValuePair.Key);
                        optOutConversation(keyValuePair.Key, reason);
                    }
                    if (keyValuePair.Value == (int)StatusTypes.Completed)
                    {
                        string reason = FFNDB.getCompletedReason(keyValuePair.Key);
                        completedConversation(keyValuePair.Key, reason);
                    }
                }
            }
            catch (Exception) { }
        }
        
        /// <summary>
        /// Carries out one status change of the current user on an original note. The local accept
        /// status is set to the final value first and the server gets the transient value; then the
        /// note's author is looked up and sent a SigR delivery confirmation with the final value,
        /// after which the completion flag is set. A failed server write clears the flag and hooks
        /// the connectivity listener; a failed author or device lookup leaves the flag unchanged.
        /// </summary>
        public static async Task processNoteStatusChangeAsync(string footNotePrimaryKey, StatusTypes finalDeliveryStatus, StatusTypes transientDeliveryStatus)
        {
            bool completionFlag = false;

            // if this is from the author, it means the sender has opted out
            // we do not want to do that, it should be reply
            try
            {
                // A note missing locally gives null and is treated like a reply: nothing happens.
                int? type = FFNDB.getNoteTypeFromPrimaryKey(footNotePrimaryKey);
                if (type == null || type.Value != (int)FootNoteType.Original)
                {
                    return;
                }

                CurrentUserSubSet currentUserSubSet = FFNDB.getCurrentUserSubSet();
                // Written before the network calls, so the local view shows the new state even if
                // they fail.
                FFNDB.updateActiveNoteAcceptStatus(finalDeliveryStatus, footNotePrimaryKey);
                // The transient status is what the server records; the confirmation below carries
                // the final one.
                NoteStatus noteStatus = await API.updateStatus(currentUserSubSet.userPrimaryKey, footNotePrimaryKey, transientDeliveryStatus, true);
                if (noteStatus.hrResponse.processingCode == 0 &&
                    noteStatus.hrResponse.hex == null)
                {
                    Note note;
                    if ((note = FFNDB.getNoteFromPrimaryKey(footNotePrimaryKey)) != null)
                    {
                        CurrentUser noteAuthor = await API.getPublicUserInfo(note.userPrimaryKey);
                        if (noteAuthor.hrResponse.processingCode == 0 &&
                            noteAuthor.hrResponse.hex == null)
                        {
                            // The confirmation goes to every Android and iOS endpoint registered
                            // for the author.
                            DeviceInfo deviceInfo = await getDeviceIDFromPrimaryKey(noteAuthor.userPrimaryKey);
                            if (deviceInfo.hrResponse.processingCode == 0 &&
                               deviceInfo.hrResponse.hex == null)
                            {
                                SigR.sendDeliveryConfirmation(new SigRDeliveryPacket(noteAuthor.userName, deviceInfo.androidDeviceID, deviceInfo.iosDeviceID),
                                    currentUserSubSet.userName, Utilities.GetUniqueKey(Utilities.messageIDLength, false),
                                    footNotePrimaryKey, note.footNoteType, (int)finalDeliveryStatus);
                                // The assignment inside the call both sets completionFlag and
                                // passes true.
                                FFNDB.updateActiveNoteAcceptStatusCompletionFlag(completionFlag = true, footNotePrimaryKey);
                                return;
                            }
                        }
                        else
                        {
                            // we should never get here
                            int procCode = noteAuthor.hrResponse.processingCode;
                            return;
                        }
                    }
                }
                else
                {
                    // completionFlag is still false here, so the flag is explicitly cleared.
                    FFNDB.updateActiveNoteAcceptStatusCompletionFlag(completionFlag, footNotePrimaryKey);
                    ConnectionChangeService.hookConnectivityChangeListener();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// A note counts as personal only when the current user sent it and it has no recipient
        /// statuses.
        /// </summary>
        internal static bool isPersonalNote(NoteDetails noteDetails)
        {
            if (noteDetails.noteDirection == NoteDirection.Inbound)
            {
                return false;
            }

            if (noteDetails.noteStatusList.Count != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the recent recipients with the local user first, renamed "Me". The first entry
        /// with the user's own email is removed; break ends the foreach right after RemoveAt,
        /// because enumerating a modified List would throw.
        /// </summary>
        public static List<CurrentUser> getRecentRecipients()
        {
            int i = 0;
            List<CurrentUser> recipientsList = FFNDB.getRecentRecipients();

            CurrentUser localUser = API.getCurrentUserInfoLocal();
            foreach (CurrentUser cu in recipientsList)
            {
                if (cu.userName.Equals(localUser.userName))
                {
                    // i tracks the position of cu, since foreach provides no index.
                    recipientsList.RemoveAt(i);
                    break;
                }
                else
                {
                    i++;
                }
            }
            // The name is changed on the object that getCurrentUserInfoLocal returned.
            localUser.name = "Me";
            recipientsList.Insert(0, localUser);
            return recipientsList;
        }

        /// <summary>
        /// Looks up an email's account and writes its primary key and name into the local
        /// delivery-status rows of that conversation. Returns 0 when the lookup fails, which
        /// callers treat as no account.
        /// </summary>
        private static async Task<long> setUserPKInActiveNoteDeliveryStatus(string userEmail, string conversationKey)
        {
            long draderioUserFK = 0;

            CurrentUser cu = await API.getUserPublicInfo(userEmail);
            if (cu.hrResponse.processingCode == 0 &&
                cu.hrResponse.hex == null)
            {
                draderioUserFK = cu.userPrimaryKey;
                FFNDB.updateActiveNoteDeliveryStatusUserPrimaryKey(draderioUserFK, cu.name, conversationKey, userEmail);
            }
            return draderioUserFK;
        }

        /// <summary>
        /// Marks the note record's statusType Terminated on the server. Returns true when this must
        /// be resent (any code other than 0, or any exception) and false on success.
        /// </summary>
        private static async Task<bool> updateConversationStatusToTerminated(string conversationKey, string footNotePrimaryKey)
        {
            bool resendRequired = true;

            NameValueCollection setStatus = new NameValueCollection();
            setStatus.Add("statusType", ((int)StatusTypes.Terminated).ToString());
            try
            {
                HRInsertResponse hrInsertResponse = await HotRiot.getHotRiotInstance.submitKeyUpdateRecord("footNoteA", "footNotePK", footNotePrimaryKey, setStatus);
                if (hrInsertResponse.getResultCode() == 0)
                {   
                    resendRequired = false;
                }
            }
            catch (HotRiotException) { }
            catch (Exception) { }

            return resendRequired;
        }

        /// <summary>
        /// Terminates a conversation the current user wrote. The note record is marked Terminated,
        /// each recipient's status is set to Terminating and they are notified, and the
        /// conversation is deleted locally. Unregistered recipients only need an invitation on
        /// record. Every failure is stored as a pending terminate row for
        /// updateTerminationStatusAsync, and the connectivity listener is hooked.
        /// </summary>
        public static async Task terminateConversationAsync(string conversationKey)
        {
            CurrentUserSubSet currentUserSubSet = FFNDB.getCurrentUserSubSet();
            bool needToHookConnectivityChangeListener = false;
            Note note;
            // Only the author of the stored original note may terminate; anyone else, or a missing
            // note, returns without changes.
            if ((note = FFNDB.getOriginalNote(conversationKey)) != null && currentUserSubSet.userPrimaryKey == note.userPrimaryKey)
            {
                if (needToHookConnectivityChangeListener = await updateConversationStatusToTerminated(conversationKey, note.footNotePrimaryKey))
                {
                    // The row with user key 0 and placeholder fields stands for the note-level
                    // update, and updateTerminationStatusAsync recognises it by that 0.
                    FFNDB.insertPendingStatus(0, note.footNotePrimaryKey, " ", " ", conversationKey, string.Empty, StatusTypes.Terminating);
                }

                // The status list is read before deleteActiveConversation runs on the next line.
                List<NoteStatus> userList = FFNDB.getNoteStatusFromNotePrimaryKey(note.footNotePrimaryKey);

                // The conversation is removed locally before any recipient is updated, so later
                // failures survive only as pending terminate rows.
                FFNDB.deleteActiveConversation(conversationKey);
                bool resendRequired = false;
                foreach (NoteStatus participatingUser in userList)
                {
                    resendRequired = false;
                    // The author's own entry needs no server update; the lists and the badge are
                    // reloaded instead.
                    if (participatingUser.draderioUserFK == note.userPrimaryKey)
                    {
                        DataManager.LoadMyPendingData();
                        DataManager.LoadMyTaskData();
                        DataManager.LoadMyCompletedData();
                        Xamarin.ShortcutBadger.ShortcutBadger.SetBadge(Android.App.Application.Context);
                        continue;
                    }

                    // A recipient stored only by email gets its primary key resolved now; 0 means
                    // no account.
                    if (participatingUser.draderioUserFK == 0)
                    {
                        participatingUser.draderioUserFK = await setUserPKInActiveNoteDeliveryStatus(participatingUser.userEmail, note.conversationKey);
                    }

                    if (participatingUser.draderioUserFK != 0)
                    {
                        NoteStatus noteStatus = await API.updateStatus(participatingUser.draderioUserFK, note.footNotePrimaryKey, StatusTypes.Terminating, true);
                        if (noteStatus.hrResponse.processingCode != 0 ||
                            noteStatus.hrResponse.hex != null)
                        {
                            resendRequired = true;
                        }
                        else
                        {
                            await sendNotificationMessage(participatingUser.userEmail, note.footNotePrimaryKey, participatingUser.draderioUserFK, StatusTypes.Terminated);
                        }
                    }
                    else
                    {
                        // The user was never signed up, so we need to check
                        // if the email address has been invited.
                        if (await getInvitationFromEmailAddress(participatingUser.userEmail) == null)
                        {
                            // Without an account, termination counts as done once an invitation is
                            // found; otherwise it is stored for a resend.
                            resendRequired = true;
                        }
                    }

                    if (!resendRequired)
                    {
                        // deleteFromInvitationConversationList removes the invitation links of the
                        // whole conversation, so it repeats for each successful participant.
                        await deleteFromInvitationConversationList(conversationKey);
                    }
                    else
                    {
                        needToHookConnectivityChangeListener = true;
                        // Only failed participants get pending terminate rows.
                        FFNDB.updatePendingTerminateStatus(participatingUser, conversationKey);
                    }
                }
            }

            if (needToHookConnectivityChangeListener)
            {
                ConnectionChangeService.hookConnectivityChangeListener();
            }
        }

        /// <summary>
        /// Deletes every invitationConversationList record of a conversation found on the returned
        /// page, one request each. Failures are swallowed, both per record and overall.
        /// </summary>
        private static async Task deleteFromInvitationConversationList(string conversationKey)
        {
            NameValueCollection invitationDeleteParams = new NameValueCollection();
            try
            {
                invitationDeleteParams.Add("conversationKey", conversationKey);
                HRSearchResponse hrSearchResponse = await API.hotriot.submitSearch("getInvitationListFromConversationKey", invitationDeleteParams);
                if (hrSearchResponse.getResultCode() == 0)
                {
                    RecordCountDetails recordCountDetails = hrSearchResponse.getRecordCountInfo();
                    int recordCount = recordCountDetails.RecordCount;
                    NameValueCollection deleteParams = new NameValueCollection();
                    for (int i = 1; i <= recordCount; i++)
                    {
                        DatabaseRecord databaseRecord = hrSearchResponse.getRecord(i);
                        FieldInfo fieldInfo = databaseRecord.getFieldInfo("invitationConversationListPK");
                        if (fieldInfo.DataCount != 0)
                        {
                            deleteParams.Clear();
                            deleteParams.Add("invitationConversationListPK", fieldInfo[0]);
                            try
                            {
                                await API.hotriot.submitKeyDeleteRecord("invitationConversationList", deleteParams);
                            }
                            catch (Exception) { }
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Replays stored termination steps. A row with user key 0 retries marking the note record
        /// Terminated; other rows retry setting that user's status to Terminating and then notify
        /// the user. Successful rows are deleted, failed ones stay, and any failure hooks the
        /// connectivity listener.
        /// </summary>
        public static async Task updateTerminationStatusAsync()
        {
            try
            {
                bool resendRequired = false;
                List<NoteTerminateStatus> terminationStatus = FFNDB.getConversationTerminationStatusList();
                if (terminationStatus != null)
                {
                    foreach (NoteTerminateStatus participatingUser in terminationStatus)
                    {
                        // User key 0 is the note-level row written by terminateConversationAsync.
                        if (participatingUser.userPrimaryKey == 0)
                        {
                            if (await updateConversationStatusToTerminated(participatingUser.conversationKey, participatingUser.footNotePrimaryKey))
                            {
                                resendRequired = true;
                            }
                            else
                            {
                                FFNDB.deletePendingTerminateStatus(participatingUser.userPrimaryKey, participatingUser.footNotePrimaryKey);
                            }
                        }
                        else
                        {
                            NoteStatus noteStatus = await API.updateStatus(participatingUser.userPrimaryKey, participatingUser.footNotePrimaryKey, StatusTypes.Terminating, true);
                            if (noteStatus.hrResponse.processingCode != 0 ||
                                noteStatus.hrResponse.hex != null)
                            {
                                resendRequired = true;
                            }
                            else
                            {
                                FFNDB.deletePendingTerminateStatus(participatingUser.userPrimaryKey, participatingUser.footNotePrimaryKey);
                                await sendNotificationMessage(participatingUser.userEmail, participatingUser.footNotePrimaryKey, participatingUser.userPrimaryKey, StatusTypes.Terminated);
                            }
                        }
                    }
                    if (resendRequired)
                    {
                        ConnectionChangeService.hookConnectivityChangeListener();
                    }
                }
            }            
            catch (Exception) { }

        }

        /// <summary>
        /// Sends a SigR delivery confirmation with the given status to all of a user's devices;
        /// nothing is sent when the device lookup fails.
        /// </summary>
        private static async Task sendNotificationMessage(string userEmail, string footNoteFK, long userPK, StatusTypes status)
        {
            DeviceInfo deviceInfo = await getDeviceIDFromPrimaryKey(userPK);
            if (deviceInfo.hrResponse.processingCode == 0 &&
                deviceInfo.hrResponse.hex == null)
            {
                SigR.sendDeliveryConfirmation(new SigRDeliveryPacket(userEmail, deviceInfo.androidDeviceID, deviceInfo.iosDeviceID),
                        userEmail, Utilities.GetUniqueKey(Utilities.messageIDLength, false),
                        footNoteFK, (int)FootNoteType.Original, (int)status);
            }
        }

        /// <summary>
        /// Sets the local delivery status of one user and note, preferring the server's data. An
        /// incoming WaitingDelivered wins over a server value still at WaitingInTransit or
        /// WaitingSending and is stamped with now; otherwise the server's value and date are used.
        /// If the server read fails, the incoming value is stored with the current UTC time.
        /// </summary>
        public static async Task setLocalDeliveryStatusFromServerData(int status, long userPK, string footNotePK)
        {
            NoteStatus noteStatus = await API.getStatus(userPK, footNotePK);
            if (noteStatus.hrResponse.processingCode == 0 &&
                noteStatus.hrResponse.hex == null)
            {
                // Example: incoming WaitingDelivered and server WaitingSending store
                // WaitingDelivered; incoming WaitingDelivered and server Viewed store Viewed with
                // the server's date.
                if (status == (int)StatusTypes.WaitingDelivered &&
                   (noteStatus.statusType == (int)StatusTypes.WaitingInTransit || noteStatus.statusType == (int)StatusTypes.WaitingSending))
                {
                    FFNDB.updateActiveNoteStatusPK(status, footNotePK, userPK, DateTime.UtcNow);
                }
                else
                {
                    FFNDB.updateActiveNoteStatusPK(noteStatus.statusType, footNotePK, userPK, noteStatus.statusDate);
                }
            }
            else
            {
                // A failed lookup trusts the incoming value.
                FFNDB.updateActiveNoteStatusPK(status, footNotePK, userPK, DateTime.UtcNow);
            }
        }

        /// <summary>
        /// Collects a user's Android and then iOS device endpoints. Code 9, no devices, is not an
        /// error, and the iOS search runs only when the Android search returned 0 or 9. There is no
        /// exception handling here, so request failures reach the caller.
        /// </summary>
        public static async Task<DeviceInfo> getDeviceIDFromPrimaryKey(long draderioUserPK)
        {
            NameValueCollection searchParam = new NameValueCollection();
            DeviceInfo deviceInfo = new DeviceInfo();
            deviceInfo.userPrimaryKey = draderioUserPK;
            int resultCode = 0;
            searchParam.Add("draderioUserFK", deviceInfo.userPrimaryKey.ToString());
            HRSearchResponse hRSearchResponse = await API.hotriot.submitSearch("getUserAndroidDeviceIDs", searchParam);
            if ((resultCode = hRSearchResponse.getResultCode()) == 0)
            {
                RecordCountDetails recordCountDetails = hRSearchResponse.getRecordCountInfo();
                int recordCount = recordCountDetails.RecordCount;
                for (int i = 1; i <= recordCount; i++)
                {
                    DatabaseRecord databaseRecord = hRSearchResponse.getRecord(i);
                    FieldInfo fieldInfo = databaseRecord.getFieldInfo("snsDeviceEndpoint");
                    deviceInfo.androidDeviceID.Add(fieldInfo[0]);
                }
            }
            else if (resultCode != 9)
            {
                deviceInfo.hrResponse.processingCode = resultCode;
                ResultDetails resultDetails = hRSearchResponse.getResultDetails();
                deviceInfo.hrResponse.resultText = resultDetails.ResultText;
                deviceInfo.hrResponse.resultMessage = resultDetails.ResultMessage;
            }

            // resultCode still holds the Android result, which gates the iOS search.
            if (resultCode == 9 || resultCode == 0)
            {
                hRSearchResponse = await API.hotriot.submitSearch("getUseriOSDeviceIDs", searchParam);
                if ((resultCode = hRSearchResponse.getResultCode()) == 0)
                {
                    RecordCountDetails recordCountDetails = hRSearchResponse.getRecordCountInfo();
                    int recordCount = recordCountDetails.RecordCount;
                    for (int i = 1; i <= recordCount; i++)
                    {
                        DatabaseRecord databaseRecord = hRSearchResponse.getRecord(i);
                        FieldInfo fieldInfo = databaseRecord.getFieldInfo("snsDeviceEndpoint");
                        deviceInfo.iosDeviceID.Add(fieldInfo[0]);
                    }
                }
                else if (resultCode != 9)
                {
                    deviceInfo.hrResponse.processingCode = resultCode;
                    ResultDetails resultDetails = hRSearchResponse.getResultDetails();
                    deviceInfo.hrResponse.resultText = resultDetails.ResultText;
                    deviceInfo.hrResponse.resultMessage = resultDetails.ResultMessage;
                }
            }

            return deviceInfo;
        }

        /// <summary>
        /// Finds the account for an email and returns its device endpoints. On success the result
        /// is the object built by getDeviceIDFromPrimaryKey, which does not carry emailAddress.
        /// Exceptions from either step are captured in hex.
        /// </summary>
        public static async Task<DeviceInfo> getDeviceIDFromEmailAddress(string emailAddress)
        {
            NameValueCollection searchParam = new NameValueCollection();
            DeviceInfo deviceInfo = new DeviceInfo();
            try
            {
                deviceInfo.emailAddress = emailAddress;
                searchParam.Add("userName", emailAddress);
                HRSearchResponse hRSearchResponse = await API.hotriot.submitSearch("getDeviceFromEmail", searchParam);
                if (hRSearchResponse.getResultCode() == 0)
                {
                    DatabaseRecord databaseRecord = hRSearchResponse.getRecord();
                    FieldInfo fieldInfo = databaseRecord.getFieldInfo("draderioUserPK");
                    if (fieldInfo.DataCount != 0)
                    {
                        // Replaces the object built above, including the emailAddress just set on
                        // it.
                        deviceInfo = await getDeviceIDFromPrimaryKey(long.Parse(fieldInfo[0]));
                    }
                }
                else
                {
                    deviceInfo.hrResponse.processingCode = hRSearchResponse.getResultCode();
                    ResultDetails resultDetails = hRSearchResponse.getResultDetails();
                    deviceInfo.hrResponse.resultText = resultDetails.ResultText;
                    deviceInfo.hrResponse.resultMessage = resultDetails.ResultMessage;
                }

            }
            catch (HotRiotException hex)
            {
                deviceInfo.hrResponse.hex = hex;
            }
            catch (Exception ex)
            {
                deviceInfo.hrResponse.hex = new HotRiotException("Exception", ex);
            }

            Logging.logResponse(deviceInfo, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString(), new Object[] { emailAddress });
            return deviceInfo;
        }

        /// <summary>
        /// Blocks until every stored completion-rejection status has been retried; exceptions are
        /// swallowed.
        /// </summary>
        internal static void processIncompleteCompletionRejectionStatus()
        {
            try
            {
                updateCompletionRejectionStatusAsync().Wait();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Retries each pending reset: the user's status is set to Resetting on the server, and on
        /// success the row is deleted and the user notified with Reset. Failures stay stored and
        /// hook the connectivity listener.
        /// </summary>
        private static async Task updateCompletionRejectionStatusAsync()
        {
            bool resendRequired = false;
            List<PendingStatus> status = FFNDB.getCompletionRejectionStatusList();
            if (status != null)
            {
                foreach (PendingStatus participatingUser in status)
                {
                    NoteStatus noteStatus = await API.updateStatus(participatingUser.userPrimaryKey, participatingUser.footNotePrimaryKey, StatusTypes.Resetting, true);
                    if (noteStatus.hrResponse.processingCode != 0 ||
                        noteStatus.hrResponse.hex != null)
                    {
                        resendRequired = true;
                    }
                    else
                    {
                        FFNDB.deletePendingRejectCompleteStatus(participatingUser.userPrimaryKey, participatingUser.footNotePrimaryKey);
                        await sendNotificationMessage(participatingUser.userEmail, participatingUser.footNotePrimaryKey, participatingUser.userPrimaryKey, StatusTypes.Reset);
                    }
                }

                if (resendRequired)
                {
                    ConnectionChangeService.hookConnectivityChangeListener();
                }
            }
        }

        /// <summary>
        /// Blocking wrapper around rejectCompletionAsync that swallows every exception.
        /// </summary>
        public static void rejectCompletion(string footNotePrimaryKey, string userEmail, long userPrimaryKey, string reason)
        {
            try
            {
                rejectCompletionAsync(footNotePrimaryKey, userEmail, userPrimaryKey, reason).Wait();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Lets the author of an original note reject a recipient's completion. The recipient's key
        /// is resolved from the email when it is 0. The server status is set to Resetting and the
        /// recipient notified with Reset; on failure the request is stored for
        /// updateCompletionRejectionStatusAsync. The local status becomes managingRejected either
        /// way and the managing view is redrawn. An unresolved recipient only hooks the
        /// connectivity listener.
        /// </summary>
        private static async Task rejectCompletionAsync(string footNotePrimaryKey, string userEmail, long userPrimaryKey, string reason)
        {
            string userName = string.Empty;
            bool resendRequired = false;

            Note note;
            if ((note = FFNDB.getNoteFromPrimaryKey(footNotePrimaryKey)) != null &&
                note.footNoteType == (int)FootNoteType.Original &&
                FFNDB.getUserPrimaryKey() == note.userPrimaryKey)
            {
                // Recipients stored only by email have key 0 until they are resolved here.
                if (userPrimaryKey == 0)
                {
                    userPrimaryKey = await setUserPKInActiveNoteDeliveryStatus(userEmail, note.conversationKey);
                }
                if (userPrimaryKey != 0)
                {
                    NoteStatus noteStatus = await API.updateStatus(userPrimaryKey, footNotePrimaryKey, StatusTypes.Resetting, true);
                    if (noteStatus.hrResponse.processingCode != 0 ||
                        noteStatus.hrResponse.hex != null)
                    {
                        FFNDB.updatePendingRejectCompleteStatus(userPrimaryKey, footNotePrimaryKey, userEmail, userName, note.conversationKey, reason, StatusTypes.Resetting);
                        resendRequired = true;
                    }
                    else
                    {
                        await sendNotificationMessage(userEmail, footNotePrimaryKey, userPrimaryKey, StatusTypes.Reset);
                    }

                    // The local status changes even when the server write failed; the stored
                    // pending row carries the server side.
                    FFNDB.updateActiveNoteStatusPK((int)StatusTypes.managingRejected, footNotePrimaryKey, userPrimaryKey, DateTime.UtcNow);
                    MyPagerAdapterDRADERIO.redrawManagingTasksView();
                }
                else
                {
                    // No pending row is written for an unresolved recipient, so nothing is stored
                    // to resend.
                    resendRequired = true;
                }
            }

            if (resendRequired)
            {
                ConnectionChangeService.hookConnectivityChangeListener();
            }
        }

        /// <summary>
        /// Maps WaitingDeliveredUnconfirmed to WaitingDelivered and returns every other value
        /// unchanged.
        /// </summary>
        public static int convertWaitingDeliveredUnconfiredStatusToWaitingDelivered(int status)
        {
            if (status == (int)StatusTypes.WaitingDeliveredUnconfirmed)
            {
                status = (int)StatusTypes.WaitingDelivered;
            }
            return status;
        }

        /// <summary>
        /// Collects every user's status for a note across all pages and names the users with one
        /// batched lookup per page. Status records without a composite key are deleted on the
        /// server instead of being listed. Locally recorded non-users missing from the list are
        /// appended, and any exception ends the method with the statuses built so far.
        /// </summary>
        public static async Task<List<UserStatus>> getAllStatusForNote(Note note)
        {
            List<UserStatus> userStatusList = new List<UserStatus>();
            string footNotePrimaryKey = note.footNotePrimaryKey;
            bool moreRecords = false;

            try
            {
                NameValueCollection searchCriterion = new NameValueCollection();
                searchCriterion.Add("footNoteFK", footNotePrimaryKey);

                HRSearchResponse hrSearchResponse = await API.hotriot.submitSearch("getAllStatusForNote", searchCriterion);
                searchCriterion.Clear();
                do
                {
                    if (hrSearchResponse.getResultCode() == 0)
                    {
                        RecordCountDetails recordCountDetails = hrSearchResponse.getRecordCountInfo();
                        int recordCount = recordCountDetails.RecordCount;
                        for (int i = 1; i <= recordCount; i++)
                        {
                            DatabaseRecord databaseRecord = hrSearchResponse.getRecord(i);
                            // Only records with a composite key become list entries; the else
                            // branch deletes the others.
                            FieldInfo fieldInfo = databaseRecord.getFieldInfo("userFKNoteFKKey");
                            if (fieldInfo.DataCount != 0)
                            {
                                UserStatus userStatus = new UserStatus();
                                // A missing status field leaves UserStatus's initial value, which
                                // then goes through the conversion.
                                fieldInfo = databaseRecord.getFieldInfo("status");
                                if (fieldInfo.DataCount != 0)
                                {
                                    userStatus.status = int.Parse(fieldInfo[0]);
                                }
                                userStatus.status = convertWaitingDeliveredUnconfiredStatusToWaitingDelivered(userStatus.status);
                                fieldInfo = databaseRecord.getFieldInfo("draderioUserFK");
                                if (fieldInfo.DataCount != 0)
                                {
                                    userStatus.draderioUserFK = long.Parse(fieldInfo[0]);
                                }

                                fieldInfo = databaseRecord.getFieldInfo("updateDate");
                                if (fieldInfo.DataCount != 0)
                                {
                                    userStatus.updateDate = DateTime.ParseExact(fieldInfo[0], API.dateTimeFormat, API.dateTimeCultureInfo);
                                }
                                userStatus.footNotePrimaryKey = footNotePrimaryKey;

                                // Each status user's key is added as a repeated draderioUserPK
                                // criterion, so one search returns names for all of them.
                                searchCriterion.Add("draderioUserPK", userStatus.draderioUserFK.ToString());
                                userStatusList.Add(userStatus);
                            }
                            else
                            {
                                // The repair here is a delete, unlike
                                // updateOrRemoveInvalidStatusRecord, which first tries to add the
                                // key.
                                fieldInfo = databaseRecord.getFieldInfo("statusPK");
                                if (fieldInfo.DataCount != 0)
                                {
                                    NameValueCollection deleteParams = new NameValueCollection();
                                    deleteParams.Add("statusPK", fieldInfo[0]);
                                    try
                                    {
                                        await API.hotriot.submitKeyDeleteRecord("status", deleteParams);
                                    }
                                    catch (Exception) { }
                                }
                            }
                        }

                        // All the criteria gathered so far go into one search, so the names come
                        // back in a single request.
                        Dictionary<long, CurrentUser> cuMap = await getPublicUserInfoList(searchCriterion);

                        foreach (UserStatus userStatus in userStatusList)
                        {
                            CurrentUser cu = cuMap[userStatus.draderioUserFK];
                            userStatus.userName = cu.userName;
                            userStatus.name = cu.name;

                            // the database may have some particiants that have already accepted the note
                            FFNDB.deleteParticipatingNonUser(cu.userName, note.conversationKey);
                        }
                        // add any particiants that have not accepted the note
                        addParticipatingNonUsersToStatusList(note.conversationKey, userStatusList);
                    }
                    if (moreRecords = hrSearchResponse.moreRecords())
                    {
                        hrSearchResponse = await hrSearchResponse.getNextPage();
                    }
                } while (moreRecords);
            }
            catch (Exception) { }

            return userStatusList;
        }

        /// <summary>
        /// Appends a UserStatus with status 1 and the local current time for each recorded non-user
        /// email that matches no userName in the list. The email also fills name.
        /// </summary>
        public static void addParticipatingNonUsersToStatusList(string conversationKey, List<UserStatus> userStatusList)
        {
            List<string> nonUsers = FFNDB.getparticipatingNonUsers(conversationKey);
            foreach (string name in nonUsers)
            {
                bool userFound = false;
                foreach (UserStatus userStatus in userStatusList)
                {
                    if (userStatus.userName.Equals(name))
                    {
                        userFound = true;
                        break;
                    }
                }

                if (!userFound)
                {
                    UserStatus userStatus = new UserStatus();
                    // 1 is the value given to every non-user entry.
                    userStatus.status = 1;
                    userStatus.userName = name;
                    userStatus.name = name;
                    userStatus.updateDate = DateTime.Now;
                    userStatusList.Add(userStatus);
                }
            }
        }

        /// <summary>
        /// Runs one search with the given criteria, as built by getAllStatusForNote with repeated
        /// draderioUserPK values, and maps each returned user by primary key. Only HotRiotException
        /// is swallowed; an empty map means nothing was found or the search failed.
        /// </summary>
        public static async Task<Dictionary<long, CurrentUser>> getPublicUserInfoList(NameValueCollection searchCriterion)
        {
            Dictionary<long, CurrentUser> currentUserMap = new Dictionary<long, CurrentUser>();
            try
            {
                HRSearchResponse hrSearchResponse = await hotriot.submitSearch("getUserListFromPK", searchCriterion);
                if (hrSearchResponse.getResultCode() == 0)
                {
                    RecordCountDetails recordCountDetails = hrSearchResponse.getRecordCountInfo();
                    int recordCount = recordCountDetails.RecordCount;
                    for (int i = 1; i <= recordCount; i++)
                    {
                        CurrentUser currentUser = new CurrentUser();
                        DatabaseRecord databaseRecord = hrSearchResponse.getRecord(i);
                        FieldInfo fieldInfo = databaseRecord.getFieldInfo("userName");
                        if (fieldInfo.DataCount != 0)
                        {
                            currentUser.userName = fieldInfo[0];
                        }

                        fieldInfo = databaseRecord.getFieldInfo("draderioUserPK");
                        if (fieldInfo.DataCount != 0)
                        {
                            currentUser.userPrimaryKey = long.Parse(fieldInfo[0]);
                        }

                        fieldInfo = databaseRecord.getFieldInfo("name");
                        if (fieldInfo.DataCount != 0)
                        {
                            currentUser.name = fieldInfo[0];
                        }

                        currentUserMap.Add(currentUser.userPrimaryKey, currentUser);
                    }
                }
            }
            catch (HotRiotException) { }

            return currentUserMap;
        }

        /// <summary>
        /// Builds the local copy of an existing conversation named in push data. The note, its
        /// participants and its file are fetched; the original is saved locally with deliveryStatus
        /// WaitingDelivered and with owner status when the current user wrote it, and participants
        /// are added to the recipient list. Returns the note, or null when any fetch failed.
        /// </summary>
        public static async Task<Note> startAlexaConversation(Dictionary<string, string> data)
        {
            bool participatingSender = false;
            StatusTypes deliveryStatus = StatusTypes.WaitingDelivered;
            // update the the local DB with the conversation data stuff
            List<AddUserResponse> participantsResponse = new List<AddUserResponse>();

            Note note = await API.getFootNoteByPK(data["footNotePK"]);
            if (note.hrResponse.processingCode == 0 &&
                note.hrResponse.hex == null)
            {
                List<CurrentUser> participatingUserList = await API.getUsersParticipatingInConversation(note.conversationKey);
                if (participatingUserList.Count > 0)
                {
                    // downloadNoteToFile skips the download when the file is already there and
                    // still reports success.
                    HRResponse hRResponse = await API.downloadNoteToFile(note, null, CancellationToken.None);
                    if (hRResponse != null && hRResponse.processingCode == 0 &&
                    hRResponse.hex == null)
                    {
                        note.footNoteFile = getNoteFilePath(note.fileNameFull);
                        note.wasViewed = true;

                        StartConversationResponse startConversationResponse = new StartConversationResponse(note);

                        participantsResponse = new List<AddUserResponse>();
                        foreach (CurrentUser cu in participatingUserList)
                        {
                            AddUserResponse addUserResponse = new AddUserResponse();
                            addUserResponse.conversationKey = note.conversationKey;
                            addUserResponse.userEmail = cu.userName.Trim().ToLower();
                            addUserResponse.userPrimaryKey = cu.userPrimaryKey;
                            participantsResponse.Add(addUserResponse);
                        }

                        // The sender counts as participating when the note was created with the
                        // participatingSender subtype.
                        if (note.footNoteSubType == (int)FootNoteSubType.participatingSender)
                        {
                            participatingSender = true;
                        }

                        // Owner status is set only when the current user wrote the note.
                        if (Utils.currentUser.userPrimaryKey == startConversationResponse.addNoteResponse.note.userPrimaryKey)
                        {
                            startConversationResponse.addNoteResponse.note.statusType = StatusTypes.Owner;
                        }
                        string fromUserEmail = Utils.currentUser.userName;

                        FFNDB.saveOriginalNote(startConversationResponse, participantsResponse, (int)deliveryStatus, participatingSender);
                        // Set after saveOriginalNote has run, on the object returned to the
                        // caller.
                        startConversationResponse.addNoteResponse.note.statusType = StatusTypes.WaitingSending;

                        if (!participatingSender)
                        {
                            // Started without await; the author's status becomes WaitingDelivered
                            // only when the sender is not also a participant.
                            API.updateStatus(note.userPrimaryKey, note.footNotePrimaryKey, deliveryStatus, true);
                        }

                        if (participatingSender)
                        {
                            FFNDB.setSenderParticipationStatus(note.footNotePrimaryKey, (int)ParticipatingSenderStatus.Participating);
                        }

                        foreach (CurrentUser cu in participatingUserList)
                        {
                            if (!cu.userName.Equals(fromUserEmail) || participatingSender)
                            {
                                FFNDB.saveUserToRecipientList(cu);
                            }
                        }
                    }
                    else
                    {
                        note = null; // our attempt to save the note failed
                    }
                }
                else
                {
                    note = null; // our attempt to save the note failed
                }
            }
            else
            {
                note = null; // our attempt to save the note failed
            }

            return note;
        }

        /// <summary>
        /// Adds a mapping record for every participant other than the note's author. Each call is
        /// async void, so this method returns before they finish.
        /// </summary>
        public static async Task populateAlexaMappingTable(Note note)
        {
            List<CurrentUser> users = await API.getUsersParticipatingInConversation(note.conversationKey);
            if (users.Count > 0)
            {
                foreach (CurrentUser userParticipatingInConversation in users)
                {
                    if (userParticipatingInConversation.userPrimaryKey != note.userPrimaryKey)
                    {
                        addUserToAlexaMappingTable(userParticipatingInConversation, note.userPrimaryKey);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the assignee-to-assigner mapping on the server when it is missing and mirrors it
        /// locally. Users already in the local table are skipped; a search result of 9 triggers an
        /// insert with the assignee's name, while a result of 0 only records the existing mapping
        /// locally.
        /// </summary>
        private static async void addUserToAlexaMappingTable(CurrentUser userParticipatingInConversation, long senderPrimaryKey)
        {
            NameValueCollection userMapping = new NameValueCollection();
            try
            {
                // A user already in the local table returns before any request is made.
                if (FFNDB.isUserInAlexaTable(userParticipatingInConversation.userPrimaryKey))
                {
                    return;
                }

                userMapping.Add("taskAssigneeFK", userParticipatingInConversation.userPrimaryKey.ToString());
                userMapping.Add("taskAssignerFK", senderPrimaryKey.ToString());
                HRSearchResponse hRSearchResponse = await HotRiot.getHotRiotInstance.submitSearch("getAlexaMappingRecord", userMapping);
                // The search uses only the two keys; the name is added to the same collection for
                // the insert.
                if (hRSearchResponse.getResultCode() == 9)
                {
                    userMapping.Add("taskAssigneeName", userParticipatingInConversation.name);
                    HRInsertResponse hrInsertResponse = await HotRiot.getHotRiotInstance.submitRecord("alexaUserMapping", userMapping);
                    if (hrInsertResponse.getResultCode() == 0)
                    {
                        FFNDB.insertAlexaUserMapping(userParticipatingInConversation.userPrimaryKey, userParticipatingInConversation.userName);
                    }
                }
                else if (hRSearchResponse.getResultCode() == 0)
                {
                    FFNDB.insertAlexaUserMapping(userParticipatingInConversation.userPrimaryKey, userParticipatingInConversation.userName);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Appends every mapping record in which the current user is the assigner to the given
        /// list, page by page. A page with a non-zero code copies its details and stops paging.
        /// Each recipient's email comes from the local mapping table.
        /// </summary>
        public static async Task<HRResponse> getAllMappedAlexaUsers(List<AlexaTaskRecipient> alexaTaskRecipients)
        {
            bool moreRecords = false;
            HRResponse hrResponse = new HRResponse();
            try
            {
                long currentUserPK = Utils.currentUser.userPrimaryKey;
                NameValueCollection criterion = new NameValueCollection();
                criterion.Add("taskAssignerFK", currentUserPK.ToString());
                HRSearchResponse hRSearchResponse = await HotRiot.getHotRiotInstance.submitSearch("getAllMappedAlexaUsers", criterion);
                do
                {
                    if ((hrResponse.processingCode = hRSearchResponse.getResultCode()) == 0)
                    {
                        RecordCountDetails recordCountDetails = hRSearchResponse.getRecordCountInfo();
                        int recordCount = recordCountDetails.RecordCount;

                        for (int i = 1; i <= recordCount; i++)
                        {
                            DatabaseRecord databaseRecord = hRSearchResponse.getRecord(i);
                            AlexaTaskRecipient taskRecipient = new AlexaTaskRecipient();
                            FieldInfo fieldInfo = databaseRecord.getFieldInfo("taskAssigneeFK");
                            if (fieldInfo.DataCount != 0)
                            {
                                taskRecipient.taskAssigneeFK = long.Parse(fieldInfo[0]);
                            }

                            fieldInfo = databaseRecord.getFieldInfo("taskAssignerFK");
                            if (fieldInfo.DataCount != 0)
                            {
                                taskRecipient.taskAssignerFK = long.Parse(fieldInfo[0]);
                            }

                            fieldInfo = databaseRecord.getFieldInfo("taskAssigneeName");
                            if (fieldInfo.DataCount != 0)
                            {
                                taskRecipient.taskAssigneeName = fieldInfo[0];
                            }

                            fieldInfo = databaseRecord.getFieldInfo("alexaUserMappingPK");
                            if (fieldInfo.DataCount != 0)
                            {
                                taskRecipient.alexaUserMappingPK = long.Parse(fieldInfo[0]);
                            }

                            // The email is looked up locally by assignee key; it is whatever
                            // insertAlexaUserMapping stored.
                            taskRecipient.emailAddress = FFNDB.getAlexaUser(taskRecipient.taskAssigneeFK);

                            alexaTaskRecipients.Add(taskRecipient);
                        }
                    }
                    else
                    {
                        ResultDetails resultDetails = hRSearchResponse.getResultDetails();
                        hrResponse.resultText = resultDetails.ResultText;
                        hrResponse.resultMessage = resultDetails.ResultMessage;
                        // break leaves the do-while at once, so later pages are not requested
                        // after a failure.
                        break;
                    }
                    if (moreRecords = hRSearchResponse.moreRecords())
                    {
                        hRSearchResponse = await hRSearchResponse.getNextPage();
                    }
                } while (moreRecords);
            }
            catch (HotRiotException hex) { hrResponse.hex = hex; }
            catch (Exception ex) { hrResponse.hex = new HotRiotException("Exception", ex); }

            return hrResponse;
        }

        /// <summary>
        /// Renames a mapping record by primary key. The code is returned in the new HRResponse, but
        /// on failure the result text and message go onto alexaUser.hrResponse.
        /// </summary>
        public static async Task<HRResponse> updateMappedAlexaUserRecord(AlexaTaskRecipient alexaUser)
        {
            HRResponse hrResponse = new HRResponse();
            NameValueCollection fieldsToPost = new NameValueCollection();
            try
            {
                fieldsToPost.Add("taskAssigneeName", alexaUser.taskAssigneeName);
                HRInsertResponse hrInsertResponse = await API.hotriot.submitKeyUpdateInsertRecord("alexaUserMapping",
                                            "alexaUserMappingPK",
                                            alexaUser.alexaUserMappingPK.ToString(),
                                            fieldsToPost);
                hrResponse.processingCode = hrInsertResponse.getResultCode();
                if (hrResponse.processingCode != 0)
                {
                    ResultDetails resultDetails = hrInsertResponse.getResultDetails();
                    alexaUser.hrResponse.resultText = resultDetails.ResultText;
                    alexaUser.hrResponse.resultMessage = resultDetails.ResultMessage;
                }
            }
            catch (HotRiotException hex) { hrResponse.hex = hex; }
            return hrResponse;
        }

        /// <summary>
        /// Reads the current user's alexaUser record: its key, phrase hash, pass phrase, user name
        /// and user key. A non-zero code copies the details, and exceptions go into hex.
        /// </summary>
        public static async Task<AlexaUser> getAlexaUser()
        {
            AlexaUser alexaUser = new AlexaUser();
            try
            {
                long userPK = Utils.currentUser.userPrimaryKey;
                NameValueCollection searchCriterion = new NameValueCollection();
                searchCriterion.Add("userPK", userPK.ToString());
                HRSearchResponse hrSearchResponse = await API.hotriot.submitSearch("getAlexaUser", searchCriterion);
                if ((alexaUser.hrResponse.processingCode = hrSearchResponse.getResultCode()) == 0)
                {
                    DatabaseRecord databaseRecord = hrSearchResponse.getRecord();
                    FieldInfo fieldInfo = databaseRecord.getFieldInfo("alexaUserPK");
                    if (fieldInfo.DataCount != 0)
                    {
                        alexaUser.alexaUserPK = long.Parse(fieldInfo[0]);
                    }

                    fieldInfo = databaseRecord.getFieldInfo("phraseHash");
                    if (fieldInfo.DataCount != 0)
                    {
                        alexaUser.phraseHash = long.Parse(fieldInfo[0]);
                    }

                    fieldInfo = databaseRecord.getFieldInfo("passPhrase");
                    if (fieldInfo.DataCount != 0)
                    {
                        alexaUser.passPhrase = fieldInfo[0];
                    }

                    fieldInfo = databaseRecord.getFieldInfo("userName");
                    if (fieldInfo.DataCount != 0)
                    {
                        alexaUser.userName = fieldInfo[0];
                    }

                    fieldInfo = databaseRecord.getFieldInfo("userPK");
                    if (fieldInfo.DataCount != 0)
                    {
                        alexaUser.userPK = long.Parse(fieldInfo[0]);
                    }
                }
                else
                {
                    ResultDetails resultDetails = hrSearchResponse.getResultDetails();
                    alexaUser.hrResponse.resultText = resultDetails.ResultText;
                    alexaUser.hrResponse.resultMessage = resultDetails.ResultMessage;
                }
            }
            catch (HotRiotException hex) { alexaUser.hrResponse.hex = hex; }
            catch (Exception ex) { alexaUser.hrResponse.hex = new HotRiotException("Exception", ex); }
            return alexaUser;
        }

        /// <summary>
        /// Creates or updates the current user's alexaUser record. The pass phrase is hashed in
        /// lower case with Utilities.GetInt64HashCode, and utcOffset is the whole-hour part of the
        /// local offset. With an existing key, that record is updated; otherwise a new one is
        /// inserted and its key read back. The returned object always carries the submitted values,
        /// and processingCode holds the response code.
        /// </summary>
        public static async Task<AlexaUser> updateAlexaUser(string userName, string passPhrase, long? alexaUserPK)
        {
            HRInsertResponse hrInsertResponse = null;
            AlexaUser alexaUser = new AlexaUser();
            try
            {
                long userPK = Utils.currentUser.userPrimaryKey;
                NameValueCollection fieldsCollection = new NameValueCollection();
                fieldsCollection.Add("userPK", userPK.ToString());
                fieldsCollection.Add("userName", userName);
                fieldsCollection.Add("passPhrase", passPhrase);
                // Lower-casing before hashing makes phrases that differ only in case produce the
                // same hash, which isAlexaPassPhraseAvailable searches on.
                long passPhraseHash = Utilities.GetInt64HashCode(passPhrase.ToLower());
                fieldsCollection.Add("phraseHash", passPhraseHash.ToString());
                TimeSpan regionTimeSpan = TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow);
                // TimeSpan.Hours drops the minutes, so an offset of +5:30 is sent as 5.
                fieldsCollection.Add("utcOffset", regionTimeSpan.Hours.ToString());

                // A known key means update in place; a null key means a first-time insert.
                if (alexaUserPK != null)
                {
                    hrInsertResponse = await HotRiot.getHotRiotInstance.submitKeyUpdateInsertRecord("alexaUser",
                        "alexaUserPK",
                        alexaUserPK.ToString(),
                        fieldsCollection);
                    alexaUser.alexaUserPK = alexaUserPK;
                }
                else
                {
                    hrInsertResponse = await HotRiot.getHotRiotInstance.submitRecord("alexaUser", fieldsCollection);
                    if (hrInsertResponse.getResultCode() == 0)
                    {
                        DatabaseRecord databaseRecord = hrInsertResponse.getRecord(1);
                        FieldInfo fieldInfo = databaseRecord.getFieldInfo("alexaUserPK");
                        if (fieldInfo.DataCount != 0)
                        {
                            alexaUser.alexaUserPK = long.Parse(fieldInfo[0]);
                        }
                    }
                }

                alexaUser.passPhrase = passPhrase;
                alexaUser.phraseHash = passPhraseHash;
                alexaUser.userName = userName;
                alexaUser.userPK = userPK;
                // Read after the branches, so it holds the code of whichever request ran.
                alexaUser.hrResponse.processingCode = hrInsertResponse.getResultCode();
            }
            catch (HotRiotException hex) { alexaUser.hrResponse.hex = hex; }
            return alexaUser;
        }

        /// <summary>
        /// Deletes the alexaUser record by its primary key and returns the code, with details on
        /// failure.
        /// </summary>
        public static async Task<HRResponse> deactivateAlexaAccount(AlexaUser alexaUser)
        {
            NameValueCollection searchCriterion = new NameValueCollection();
            HRResponse hrResponse = new HRResponse();
            try
            {
                searchCriterion.Add("alexaUserPK", alexaUser.alexaUserPK.ToString());
                HRDeleteResponse hrDeleteResponse = await hotriot.submitKeyDeleteRecord("alexaUser", searchCriterion);
                if ((hrResponse.processingCode = hrDeleteResponse.getResultCode()) != 0)
                {
                    ResultDetails resultDetails = hrDeleteResponse.getResultDetails();
                    hrResponse.resultText = resultDetails.ResultText;
                    hrResponse.resultMessage = resultDetails.ResultMessage;
                }
            }
            catch (HotRiotException hex) { hrResponse.hex = hex; }
            return hrResponse;
        }

        /// <summary>
        /// Searches for an alexaUser record matching the first character of the user name and the
        /// hash of the lower-cased pass phrase. Code 0 returns the matching record's fields; other
        /// codes return their details. The criteria are built before the try, so an empty name
        /// throws IndexOutOfRangeException to the caller.
        /// </summary>
        public static async Task<AlexaUser> isAlexaPassPhraseAvailable(string alexaUserName, string alexaPassPhrase, long? alexaUserPK)
        {
            NameValueCollection searchCriterion = new NameValueCollection();
            AlexaUser alexaUser = new AlexaUser();
            // Example: the name Sam is searched as S.
            searchCriterion.Add("userName", alexaUserName[0].ToString());
            searchCriterion.Add("phraseHash", Utilities.GetInt64HashCode(alexaPassPhrase.ToLower()).ToString());
            try
            {
                HRSearchResponse hrSearchResponse = await API.hotriot.submitSearch("isAlexaPassPhraseAvailable", searchCriterion);
                if ((alexaUser.hrResponse.processingCode = hrSearchResponse.getResultCode()) == 0)
                {
                    DatabaseRecord databaseRecord = hrSearchResponse.getRecord();
                    FieldInfo fieldInfo = databaseRecord.getFieldInfo("alexaUserPK");
                    if (fieldInfo.DataCount != 0)
                    {
                        alexaUser.alexaUserPK = long.Parse(fieldInfo[0]);
                    }

                    fieldInfo = databaseRecord.getFieldInfo("phraseHash");
                    if (fieldInfo.DataCount != 0)
                    {
                        alexaUser.phraseHash = long.Parse(fieldInfo[0]);
                    }

                    fieldInfo = databaseRecord.getFieldInfo("passPhrase");
                    if (fieldInfo.DataCount != 0)
                    {
                        alexaUser.passPhrase = fieldInfo[0];
                    }

                    fieldInfo = databaseRecord.getFieldInfo("userName");
                    if (fieldInfo.DataCount != 0)
                    {
                        alexaUser.userName = fieldInfo[0];
                    }

                    fieldInfo = databaseRecord.getFieldInfo("userPK");
                    if (fieldInfo.DataCount != 0)
                    {
                        alexaUser.userPK = long.Parse(fieldInfo[0]);
                    }
                }
                else
                {
                    ResultDetails resultDetails = hrSearchResponse.getResultDetails();
                    alexaUser.hrResponse.resultText = resultDetails.ResultText;
                    alexaUser.hrResponse.resultMessage = resultDetails.ResultMessage;
                }
            }
            catch (HotRiotException hex) { alexaUser.hrResponse.hex = hex; }
            catch (Exception ex) { alexaUser.hrResponse.hex = new HotRiotException("Exception", ex); }

            return alexaUser;
        }

        /// <summary>
        /// When lists are sorted by last message received, reloads whichever of the task, pending
        /// or completed lists holds the note, and also the managing list if the current user wrote
        /// the conversation's original.
        /// </summary>
        public static void updateNoteLastMessageSort(Note note)
        {
            if (DataManager.sortBy != DataManager.SortBy.LastMessageReceived)
            {
                // if we are not sorting by  the last message received it does not matter
                return;
            }

            if (DataManager.getMyTasksNoteFromPrimaryKey(note.footNotePrimaryKey) != null)
            {
                DataManager.LoadMyTaskData();
            }
            else if (DataManager.getPendingNoteFromPrimaryKey(note.footNotePrimaryKey) != null)
            {
                DataManager.LoadMyPendingData();
            }
            else if (DataManager.getMyCompletedNoteFromPrimaryKey(note.footNotePrimaryKey) != null)
            {
                DataManager.LoadMyCompletedData();
            }

            // The managing list is checked separately because a note can appear there as well as
            // in one of the lists above.
            if (Utils.currentUser.userPrimaryKey == FFNDB.getOriginalNoteUserPK(note.conversationKey))
            {
                if (DataManager.getManagingNoteFromPrimaryKey(note.footNotePrimaryKey) != null)
                {
                    DataManager.LoadMyManagingData();
                }
            }
        }

        /// <summary>
        /// Copies a changed due date and lifetime onto the note's loaded copy in the first of the
        /// task, pending or completed lists that holds it, and redraws that view. The managing copy
        /// is updated separately when the current user wrote the conversation.
        /// </summary>
        public static void updateNoteDueDateUI(Note note)
        {
            Note mTaskNote = DataManager.getMyTasksNoteFromPrimaryKey(note.footNotePrimaryKey);
            if (mTaskNote != null)
            {
                mTaskNote.expirationDate = note.expirationDate;
                mTaskNote.lifetimeInMillis = note.lifetimeInMillis;
                MyPagerAdapterDRADERIO.redrawMyTasksView();
            }
            else
            {
                Note pNote = DataManager.getPendingNoteFromPrimaryKey(note.footNotePrimaryKey);
                if (pNote != null)
                {
                    pNote.expirationDate = note.expirationDate;
                    pNote.lifetimeInMillis = note.lifetimeInMillis;
                    MyPagerAdapterDRADERIO.redrawPendingTasksView();
                }
                else
                {
                    Note cNote = DataManager.getMyCompletedNoteFromPrimaryKey(note.footNotePrimaryKey);
                    if (cNote != null)
                    {
                        cNote.expirationDate = note.expirationDate;
                        cNote.lifetimeInMillis = note.lifetimeInMillis;
                        MyPagerAdapterDRADERIO.redrawDoneView();
                    }
                }
            }

            if (Utils.currentUser.userPrimaryKey == FFNDB.getOriginalNoteUserPK(note.conversationKey))
            {
                Note mNote = DataManager.getManagingNoteFromPrimaryKey(note.footNotePrimaryKey);
                if (mNote != null)
                {
                    mNote.expirationDate = note.expirationDate;
                    mNote.lifetimeInMillis = note.lifetimeInMillis;
                    MyPagerAdapterDRADERIO.redrawManagingTasksView();
                }
            }
        }

        /// <summary>
        /// Same lookup order as updateNoteDueDateUI, copying rotation instead.
        /// </summary>
        public static void updateNotePriorityUI(Note note)
        {
            Note mTaskNote = DataManager.getMyTasksNoteFromPrimaryKey(note.footNotePrimaryKey);
            if (mTaskNote != null)
            {
                mTaskNote.rotation = note.rotation;
                MyPagerAdapterDRADERIO.redrawMyTasksView();
            }
            else
            {
                Note pNote = DataManager.getPendingNoteFromPrimaryKey(note.footNotePrimaryKey);
                if (pNote != null)
                {
                    pNote.rotation = note.rotation;
                    MyPagerAdapterDRADERIO.redrawPendingTasksView();
                }
                else
                {
                    Note cNote = DataManager.getMyCompletedNoteFromPrimaryKey(note.footNotePrimaryKey);
                    if (cNote != null)
                    {
                        cNote.rotation = note.rotation;
                        MyPagerAdapterDRADERIO.redrawDoneView();
                    }
                }
            }

            if (Utils.currentUser.userPrimaryKey == FFNDB.getOriginalNoteUserPK(note.conversationKey))
            {
                Note mNote = DataManager.getManagingNoteFromPrimaryKey(note.footNotePrimaryKey);
                if (mNote != null)
                {
                    mNote.rotation = note.rotation;
                    MyPagerAdapterDRADERIO.redrawManagingTasksView();
                }
            }
        }

        /// <summary>
        /// Sets the note's last-message time to now locally, then reloads and redraws the first
        /// list that holds it, and the managing list when the current user wrote the conversation.
        /// </summary>
        public static void updateNoteChatIcon(Note note)
        {
            // Stored in UTC ticks, like the send time primeTheNote records.
            FFNDB.updateActiveNoteLastMessageTime(DateTime.UtcNow.Ticks, note.footNotePrimaryKey);

            if (DataManager.getMyTasksNoteFromPrimaryKey(note.footNotePrimaryKey) != null)
            {
                DataManager.LoadMyTaskData();
                MyPagerAdapterDRADERIO.redrawMyTasksView();
            }
            else if (DataManager.getPendingNoteFromPrimaryKey(note.footNotePrimaryKey) != null)
            {
                DataManager.LoadMyPendingData();
                MyPagerAdapterDRADERIO.redrawPendingTasksView();
            }
            else if (DataManager.getMyCompletedNoteFromPrimaryKey(note.footNotePrimaryKey) != null)
            {
                DataManager.LoadMyCompletedData();
                MyPagerAdapterDRADERIO.redrawDoneView();
            }

            if (Utils.currentUser.userPrimaryKey == FFNDB.getOriginalNoteUserPK(note.conversationKey))
            {
                if (DataManager.getManagingNoteFromPrimaryKey(note.footNotePrimaryKey) != null)
                {
                    DataManager.LoadMyManagingData();
                    MyPagerAdapterDRADERIO.redrawManagingTasksView();
                }
            }
        }

        /// <summary>
        /// Posts a TaskPriorityChange reply whose text is the low two bits of rotation. Example:
        /// rotation 6 gives 6 &amp; 3 = 2, sent as "2". A null note posts nothing.
        /// </summary>
        public static void postTaskPriorityChangeFromTaskAuthor(Note note)
        {
            if (note != null)
            {
                // The empty-string prefix turns the int into its decimal text.
                Note postNote = Utilities.createTextNote("" + (note.rotation & 3), note, Utilities.oneDayInMillies,
                                                    FootNoteSubType.TaskPriorityChange, 0, string.Empty);
                postReply(FFNDB.getUserEmail(), postNote, null);
            }

        }
    }
}
