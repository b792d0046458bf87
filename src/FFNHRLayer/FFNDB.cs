/*
 * Static data-access layer for the app's local database: most methods put their arguments into an
 * ArrayList and pass it to one of performInsert, performDelete, performUpdate or performSelect,
 * and the read methods turn the returned List<Hashtable> rows into app objects such as Team,
 * TeamMember, Note, PullNote and Reminder. The static constructor runs initDB on first use of the
 * class, so the statement file is loaded and the Sxm engine is initialized before any statement
 * runs. Each perform method opens and commits its own transaction, so multi-step operations such
 * as deleteActiveConversation or saveUser commit step by step in a fixed order. The perform
 * methods catch every exception, and on a failed select the getters see an empty row list, which
 * most of them turn into string.Empty, 0, false or null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Android.Content.Res;
using DorlaFen.Droid;
using Newtonsoft.Json;
using SQLiteXM;

namespace FFNHRLayer
{
    public class FFNDB
    {
        /// <summary>
        /// One comparer instance held for the class's lifetime; searchTaskRecipients sorts its
        /// merged recipient list with it, so changing the comparer changes that sort order.
        /// </summary>
        private static TaskRecipientsSorter taskRecipientsSorter = new TaskRecipientsSorter();

        /// <summary>
        /// Lock object used only by storePullMessage, so the duplicate check and the insert in
        /// storePullMessageSynch run for one caller at a time.
        /// </summary>
        private static Object processStorePullLock = new Object();

        /// <summary>
        /// Runs once, before the first access to any FFNDB member, so every statement below runs
        /// after initDB has been tried. The bool that initDB returns is dropped here: after a
        /// failure the class still loads, and later statements fail inside the perform methods,
        /// which swallow the error.
        /// </summary>
        static FFNDB()
        {
            initDB(Android.App.Application.Context.Assets);
        }

        /// <summary>
        /// The order matters: the database descriptor is built first, then the statement
        /// definitions are read from the SqlStatements.txt asset, then SxmInit.initialize runs. An
        /// exception at any step makes the method return false instead of throwing. It is public,
        /// so it can also be called with another AssetManager.
        /// </summary>
        public static bool initDB(AssetManager Assets)
        {
            try
            {
                // The descriptor is built with the database name and the Personal special folder
                // and is not kept in a variable.
                new DatabaseDescriptor("draderio", Environment.SpecialFolder.Personal);

                // The using block disposes the reader, and with it the asset stream, after Parse
                // has read it, even when Parse throws.
                using (StreamReader statementStream = new StreamReader(Assets.Open("SqlStatements.txt")))
                {
                    ProcessSQLStatements.Parse(statementStream);
                }

                //Initalize the Sxm engine for common use. common sql statements will be executed in common/nontransaction mode
                SxmInit.initialize();
                return true;
            }
            catch (Exception exc)
            {
                return false;
            }
        }

        /// <summary>
        /// Eight values are bound by position, so the order of these Add calls must match the
        /// placeholders of the insertTeam statement. The team key, the owner keys and the edit key
        /// all come from the caller, and nothing here generates them.
        /// </summary>
        public static void insertTeam(Team team)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(team.teamName);
            parameterValues.Add(team.teamDescription);
            parameterValues.Add(team.teamID);
            parameterValues.Add(team.teamPK);
            parameterValues.Add(team.teamOwnerPK);
            parameterValues.Add(team.creationDateTicks);
            parameterValues.Add(team.teamOwnerUserKey);
            parameterValues.Add(team.editKey);
            performInsert("insertTeam", parameterValues);
        }
        /// <summary>
        /// Removes the team row first and then, through deleteAllTeamMember, every member row whose
        /// team key is teamPK. The two deletes commit separately, so if the second fails, member
        /// rows remain for a team that is already gone.
        /// </summary>
        public static void deleteTeam(long teamPK)
        {
            string action = "deleteTeam";
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(teamPK);
            performDelete(action, parameterValues);

            deleteAllTeamMember(teamPK);
        }
        /// <summary>
        /// Clears all member rows of one team, matched by teamFK. deleteTeam calls it after
        /// removing the team itself.
        /// </summary>
        public static void deleteAllTeamMember(long teamFK)
        {
            string action = "deleteAllTeamMember";
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(teamFK);
            performDelete(action, parameterValues);
        }
        /// <summary>
        /// Removes a single membership row by its teamMembersFK, whereas deleteAllTeamMember clears
        /// a whole team.
        /// </summary>
        public static void deleteTeamMember(long teamMembersFK)
        {
            string action = "deleteTeamMember";
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(teamMembersFK);
            performDelete(action, parameterValues);
        }
        /// <summary>
        /// Peer rows are addressed here by email alone, and no team key is bound.
        /// </summary>
        public static void deleteTeamPeer(string teamMemberPeerEmail)
        {
            string action = "deleteTeamPeer";
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(teamMemberPeerEmail);
            performDelete(action, parameterValues);
        }
        /// <summary>
        /// Same pattern as deleteTeam, for a team the user joined: the joined-team row goes first,
        /// then that team's peer rows through deleteAllTeamPeers.
        /// </summary>
        public static void deleteJoinedTeam(long teamPK)
        {
            string action = "deleteJoinedTeam";
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(teamPK);
            performDelete(action, parameterValues);

            deleteAllTeamPeers(teamPK);
        }
        public static void deleteAllTeamPeers(long teamPK)
        {
            string action = "deleteAllTeamPeers";
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(teamPK);
            performDelete(action, parameterValues);
        }
        /// <summary>
        /// Returns the teamMemberName of the first matching member row, or string.Empty when none
        /// matches. saveUserToRecipientList treats string.Empty as "not found".
        /// </summary>
        internal static string getMemberNameFromTeamMembersEmail(string teamMemberEmail)
        {
            string teamMemberName = string.Empty;
            string action = "getMemberNameFromTeamMembersEmail";
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(teamMemberEmail);
            List<Hashtable> queryResults = performSelect(action, parameterValues);
            if (queryResults.Count > 0)
            {
                teamMemberName = (string)queryResults[0]["teamMemberName"];
            }
            return teamMemberName;
        }
        /// <summary>
        /// Same contract as getMemberNameFromTeamMembersEmail, but runs the peer statement.
        /// saveUserToRecipientList tries this one before the member lookup.
        /// </summary>
        internal static string getPeerMemberNameFromTeamMembersEmail(string teamMemberEmailAddress)
        {
            string teamMemberName = string.Empty;
            string action = "getPeerMemberNameFromTeamMembersEmail";
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(teamMemberEmailAddress);
            List<Hashtable> queryResults = performSelect(action, parameterValues);
            if (queryResults.Count > 0)
            {
                teamMemberName = (string)queryResults[0]["teamMemberName"];
            }
            return teamMemberName;
        }
        /// <summary>
        /// Collects teamMembersFK from each row. The value is unboxed straight to Int64, so a NULL
        /// in that column throws InvalidCastException to the caller.
        /// </summary>
        internal static List<Int64> getAllTeamMembersFKFromTeamFK(Int64 teamFK)
        {
            List<Int64> teamMembersFKResult = new List<Int64>();
            string action = "getAllTeamMembersFKFromTeamFK";
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(teamFK);
            List<Hashtable> queryResults = performSelect(action, parameterValues);
            foreach(var teamMember in queryResults)
            {
                teamMembersFKResult.Add((Int64)teamMember["teamMembersFK"]);
            }
            return teamMembersFKResult;
        }
        /// <summary>
        /// Merges three searches into one set keyed by email, in priority order: team members, then
        /// team peers, then stored recipients. Results are appended to the caller's trdList, which
        /// is not cleared first. The whole list, including entries that were already in it, is then
        /// sorted with taskRecipientsSorter.
        /// </summary>
        internal static void searchTaskRecipients(string searchQuery, List<TaskRecipientDetails> trdList)
        {
            Dictionary<string, TaskRecipientDetails> trdDict = new Dictionary<string, TaskRecipientDetails>();
            // % is the SQL wildcard, so appending it turns the text into a prefix pattern: "an"
            // becomes "an%" and matches values that begin with "an".
            searchQuery += "%";
            
            string action = "getTeamMembersFromSearch";
            ArrayList parameterValues = new ArrayList();
            // The same pattern is bound twice because the statement takes two values. Each of the
            // three searches below does the same.
            parameterValues.Add(searchQuery);
            parameterValues.Add(searchQuery);
            List<Hashtable> queryResults = performSelect(action, parameterValues);
            foreach (var teamMember in queryResults)
            {
                TaskRecipientDetails trd = new TaskRecipientDetails();
                trd.displayName = (string)teamMember["teamMemberName"];
                trd.displayNameReverse = (string)teamMember["teamMemberName"];
                trd.email = (string)teamMember["teamMemberEmail"];
                // Add is used here, not the indexer, so a second team-member row with the same
                // email throws ArgumentException. That exception is not caught in this method.
                trdDict.Add(trd.email, trd);
            }
            queryResults.Clear();

            action = "getTeamPeersFromSearch";
            parameterValues.Clear();
            parameterValues.Add(searchQuery);
            parameterValues.Add(searchQuery);
            queryResults = performSelect(action, parameterValues);
            foreach (var teamMember in queryResults)
            {
                // Emails already taken by a team member are skipped, so someone who is both a
                // member and a peer keeps the member row's name.
                if(!trdDict.ContainsKey((string)teamMember["teamMemberEmail"]))
                {
                    TaskRecipientDetails trd = new TaskRecipientDetails();
                    trd.displayName = (string)teamMember["teamMemberName"];
                    trd.displayNameReverse = (string)teamMember["teamMemberName"];
                    trd.email = (string)teamMember["teamMemberEmail"];
                    trdDict.Add(trd.email, trd);
                }
            }
            queryResults.Clear();

            action = "getRecipientsFromSearch";
            parameterValues.Clear();
            parameterValues.Add(searchQuery);
            parameterValues.Add(searchQuery);
            queryResults = performSelect(action, parameterValues);
            foreach (var teamMember in queryResults)
            {
                // Recipient-list rows are used only for emails that neither team query returned.
                if (!trdDict.ContainsKey((string)teamMember["teamMemberEmail"]))
                {
                    TaskRecipientDetails trd = new TaskRecipientDetails();
                    trd.displayName = (string)teamMember["teamMemberName"];
                    trd.displayNameReverse = (string)teamMember["teamMemberName"];
                    trd.email = (string)teamMember["teamMemberEmail"];
                    trdDict.Add(trd.email, trd);
                }
            }

            // The order in which a Dictionary enumerates its entries is not guaranteed, so the
            // Sort call below, not this loop, decides the final order.
            foreach (KeyValuePair<string, TaskRecipientDetails> kvpTrd in trdDict)
            {
                trdList.Add(kvpTrd.Value);
            }
            trdList.Sort(taskRecipientsSorter);
        }
        /// <summary>
        /// Returns emails only. getAllTeamPeersFromTeamFK returns the same peers with names and
        /// keys.
        /// </summary>
        internal static List<string> getAllTeamPeersEmailFromTeamFK(Int64 teamFK)
        {
            List<string> teamMemberPeersEmailResult = new List<string>();
            string action = "getAllTeamPeersEmailFromTeamFK";
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(teamFK);
            List<Hashtable> queryResults = performSelect(action, parameterValues);
            foreach (var teamMemberPeer in queryResults)
            {
                teamMemberPeersEmailResult.Add((string)teamMemberPeer["teamMemberEmail"]);
            }
            return teamMemberPeersEmailResult;
        }
        /// <summary>
        /// Builds full member objects for one team. Only the description column is checked for
        /// NULL; a NULL in any other column makes its direct cast throw InvalidCastException, which
        /// reaches the caller.
        /// </summary>
        internal static List<TeamMember> getAllTeamMembersFromTeamFK(Int64 teamFK)
        {
            List<TeamMember> teamMemberResult = new List<TeamMember>();
            string action = "getAllTeamMembersFromTeamFK";
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(teamFK);
            List<Hashtable> queryResults = performSelect(action, parameterValues);
            foreach (var teamMemberRecord in queryResults)
            {
                TeamMember teamMem = new TeamMember();
                teamMem.memberName = (string)teamMemberRecord["teamMemberName"];
                // DBNull.Value cannot be cast to string, so a NULL description is mapped to
                // string.Empty instead of throwing.
                if (teamMemberRecord["teamMemberDescription"] == DBNull.Value)
                {
                    teamMem.teamDescription = string.Empty;
                }
                else
                {
                    teamMem.teamDescription = (string)teamMemberRecord["teamMemberDescription"];
                }
                teamMem.memberEmail = (string)teamMemberRecord["teamMemberEmail"];
                teamMem.teamFK = (Int64)teamMemberRecord["teamFK"];
                teamMem.teamMembersFK = (Int64)teamMemberRecord["teamMembersFK"];
                teamMem.memberFK = (Int64)teamMemberRecord["memberFK"];
                teamMem.editKey = (string)teamMemberRecord["teamMembersEditKey"];
                // The column comes back as a boxed Int64, and unboxing must name the exact boxed
                // type. The value is therefore unboxed to Int64 first and then narrowed to int; a
                // direct (int) cast would throw InvalidCastException. The same two-step cast
                // appears throughout this class.
                teamMem.visibility = (int)(Int64)teamMemberRecord["teamMemberVisibility"];
                teamMem.creationDateTicks = (Int64)teamMemberRecord["joinDateTicks"];
                teamMemberResult.Add(teamMem);
            }
            return teamMemberResult;
        }
        /// <summary>
        /// Peer rows carry fewer fields than member rows: teamMembersFK, editKey, visibility and
        /// creationDateTicks keep their defaults on the returned objects.
        /// </summary>
        internal static List<TeamMember> getAllTeamPeersFromTeamFK(Int64 teamFK)
        {
            List<TeamMember> teamMemberResult = new List<TeamMember>();
            string action = "getAllTeamPeersFromTeamFK";
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(teamFK);
            List<Hashtable> queryResults = performSelect(action, parameterValues);
            foreach (var teamMemberRecord in queryResults)
            {
                TeamMember teamMem = new TeamMember();
                teamMem.memberName = (string)teamMemberRecord["teamMemberName"];
                if (teamMemberRecord["teamMemberDescription"] == DBNull.Value)
                {
                    teamMem.teamDescription = string.Empty;
                }
                else
                {
                    teamMem.teamDescription = (string)teamMemberRecord["teamMemberDescription"];
                }
                teamMem.memberEmail = (string)teamMemberRecord["teamMemberEmail"];
                teamMem.teamFK = (Int64)teamMemberRecord["teamFK"];
                teamMem.memberFK = (Int64)teamMemberRecord["memberFK"];
                teamMemberResult.Add(teamMem);
            }
            return teamMemberResult;
        }
        /// <summary>
        /// Reads every owned-team row. No parameters are needed, but an empty ArrayList is still
        /// passed, whereas the user getters further down pass null.
        /// </summary>
        internal static List<Team> getTeams()
        {
            List<Team> teamResult = new List<Team>();
            string action = "getTeams";
            ArrayList parameterValues = new ArrayList();
            List<Hashtable> queryResults = performSelect(action, parameterValues);
            foreach (var teamRecord in queryResults)
            {
                Team tm = new Team();
                tm.teamName = (string)teamRecord["teamName"];
                if (teamRecord["teamDescription"] == DBNull.Value)
                {
                    tm.teamDescription = string.Empty;
                }
                else
                {
                    tm.teamDescription = (string)teamRecord["teamDescription"];
                }
                tm.teamPK = (Int64)teamRecord["teamPK"];
                tm.teamOwnerPK = (Int64)teamRecord["teamOwnerPK"];
                tm.teamID = (string)teamRecord["teamID"];
                tm.editKey = (string)teamRecord["editKey"];
                tm.creationDateTicks = (Int64)teamRecord["creationDateTicks"];
                tm.teamOwnerUserKey = (string)teamRecord["teamOwnerUserKey"];
                teamResult.Add(tm);
            }
            return teamResult;
        }
        /// <summary>
        /// Joined teams come back as TeamMember objects, not Team objects. They carry the team name
        /// and description, and the owner key sits in teamOwnerFK.
        /// </summary>
        internal static List<TeamMember> getJoinedTeams()
        {
            List<TeamMember> teamMemberResult = new List<TeamMember>();
            string action = "getJoinedTeams";
            ArrayList parameterValues = new ArrayList();
            List<Hashtable> queryResults = performSelect(action, parameterValues);
            foreach (var teamMemberRecord in queryResults)
            {
                TeamMember teamMem = new TeamMember();
                teamMem.teamName = (string)teamMemberRecord["teamName"];
                if (teamMemberRecord["teamDescription"] == DBNull.Value)
                {
                    teamMem.teamDescription = string.Empty;
                }
                else
                {
                    teamMem.teamDescription = (string)teamMemberRecord["teamDescription"];
                }
                teamMem.teamFK = (Int64)teamMemberRecord["teamFK"];
                teamMem.teamMembersFK = (Int64)teamMemberRecord["teamMembersFK"];
                teamMem.teamID = (string)teamMemberRecord["teamID"];
                teamMem.editKey = (string)teamMemberRecord["editKey"];
                teamMem.creationDateTicks = (Int64)teamMemberRecord["creationDateTicks"];
                teamMem.visibility = (int)(Int64)teamMemberRecord["teamMemberVisibility"];
                teamMem.teamOwnerFK = (Int64)teamMemberRecord["teamOwnerFK"];
                teamMemberResult.Add(teamMem);
            }
            return teamMemberResult;
        }
        /// <summary>
        /// Expects at least one row: queryResults[0] throws ArgumentOutOfRangeException when the
        /// team is not in the joined-team table, which also covers a failed select that returned an
        /// empty list. The joined-team columns teamFK and teamOwnerFK are copied into the Team's
        /// teamPK and teamOwnerPK.
        /// </summary>
        internal static Team getJoinedTeamFromTeamPK(Int64 teamFK)
        {
            Team teamResult = new Team();
            string action = "getJoinedTeamFromTeamPK";
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(teamFK);
            List<Hashtable> queryResults = performSelect(action, parameterValues);
            Hashtable teamRecord = queryResults[0];
            teamResult.teamName = (string)teamRecord["teamName"];
            if (teamRecord["teamDescription"] == DBNull.Value)
            {
                teamResult.teamDescription = string.Empty;
            }
            else
            {
                teamResult.teamDescription = (string)teamRecord["teamDescription"];
            }
            teamResult.teamPK = (Int64)teamRecord["teamFK"];
            teamResult.teamOwnerPK = (Int64)teamRecord["teamOwnerFK"];
            teamResult.creationDateTicks = (Int64)teamRecord["creationDateTicks"];
            return teamResult;
        }
        /// <summary>
        /// True when the lookup by teamMembersFK returns any row. A failed query returns an empty
        /// list and so gives false.
        /// </summary>
        internal static bool isTeamMember(Int64 teamMembersFK)
        {
            bool isTeamMember = false;
            string action = "getTeamMemberFromTeamMembersFK";
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(teamMembersFK);
            List<Hashtable> queryResults = performSelect(action, parameterValues);
            if (queryResults != null && queryResults.Count > 0)
            {
                isTeamMember = true;
            }
            return isTeamMember;
        }
        /// <summary>
        /// The same presence test, run against the joined-team lookup by team key.
        /// </summary>
        internal static bool didJoinTeam(Int64 teamPK)
        {
            bool didJoinTeam = false;
            string action = "getJoinedTeamPKFromTeamPK";
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(teamPK);
            List<Hashtable> queryResults = performSelect(action, parameterValues);
            if (queryResults != null && queryResults.Count > 0)
            {
                didJoinTeam = true;
            }
            return didJoinTeam;
        }
        /// <summary>
        /// Ownership is decided only by whether getTeamFromTeamPK returns a row for teamPK. No user
        /// key is compared.
        /// </summary>
        internal static bool isTeamOwner(Int64 teamPK)
        {
            bool isTeamOwner = false;
            string action = "getTeamFromTeamPK";
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(teamPK);
            List<Hashtable> queryResults = performSelect(action, parameterValues);
            if (queryResults != null && queryResults.Count > 0)
            {
                isTeamOwner = true;
            }
            return isTeamOwner;
        }
        /// <summary>
        /// Six values. The second one is always string.Empty, whatever the TeamMember holds.
        /// </summary>
        internal static void insertTeamMemberPeers(TeamMember teamMember)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(teamMember.memberName);
            parameterValues.Add(string.Empty);
            parameterValues.Add(teamMember.memberEmail);
            parameterValues.Add(teamMember.teamFK);
            parameterValues.Add(teamMember.memberFK);
            parameterValues.Add(teamMember.creationDateTicks);
            performInsert("insertTeamMemberPeers", parameterValues);
        }
        /// <summary>
        /// Nine values. As in insertTeamMemberPeers, the second value is always string.Empty; this
        /// statement also stores the membership key, the edit key and the visibility.
        /// </summary>
        internal static void insertTeamMember(TeamMember teamMember)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(teamMember.memberName);
            parameterValues.Add(string.Empty);
            parameterValues.Add(teamMember.memberEmail);
            parameterValues.Add(teamMember.teamFK);
            parameterValues.Add(teamMember.teamMembersFK);
            parameterValues.Add(teamMember.memberFK);
            parameterValues.Add(teamMember.editKey);
            parameterValues.Add(teamMember.visibility);
            parameterValues.Add(teamMember.creationDateTicks);
            performInsert("insertTeamMember", parameterValues);
        }
        /// <summary>
        /// Takes values from two objects: everything comes from teamMember except the owner key,
        /// which is read from team.teamOwnerPK. getJoinedTeams later returns that owner value as
        /// teamOwnerFK.
        /// </summary>
        internal static void insertJoinTeam(TeamMember teamMember, Team team)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(teamMember.teamName);
            parameterValues.Add(teamMember.teamDescription);
            parameterValues.Add(teamMember.teamFK);
            parameterValues.Add(teamMember.teamMembersFK);
            parameterValues.Add(teamMember.editKey);
            parameterValues.Add(teamMember.visibility);
            parameterValues.Add(team.teamOwnerPK);
            parameterValues.Add(teamMember.creationDateTicks);
            performInsert("insertJoinTeam", parameterValues);
        }
        internal static void updateTeamMember(TeamMember teamMember)
        {
            //NOTE: If a team member is unjoined then the team peer should be removed first!
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(teamMember.visibility);
            parameterValues.Add(string.Empty);
            parameterValues.Add(teamMember.teamMembersFK);
            performUpdate("updateTeamMember", parameterValues);
        }
        /// <summary>
        /// The new name is bound first and the email last, so the email selects the recipient row
        /// to rename.
        /// </summary>
        internal static void updateRecipientName(string name, string emailAddress)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(name);
            parameterValues.Add(emailAddress);
            performUpdate("updateRecipientName", parameterValues);
        }
        /// <summary>
        /// Returns the name of the first matching recipient row, or string.Empty when there is
        /// none.
        /// </summary>
        internal static string getNameFromrRecipientList(string emailAddress)
        {
            string action = "getNameFromrRecipientList";
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(emailAddress);
            List<Hashtable> queryResults = performSelect(action, parameterValues);
            if (queryResults.Count > 0)
            {
                return (string)queryResults[0]["name"];
            }
            return string.Empty;
        }
        /// <summary>
        /// Only the teamID is rewritten, and teamPK selects the row.
        /// </summary>
        internal static void updateTeamID(Team team)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(team.teamID);
            parameterValues.Add(team.teamPK);
            performUpdate("updateTeamID", parameterValues);
        }
        /// <summary>
        /// The enum is cast to int before binding, so its numeric value is what gets stored.
        /// </summary>
        internal static void updateJoinedTeamVisibility(TeamMember teamMember, MainActivity.TeamMemberIsVisible teamMemberIsVisible)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add((int)teamMemberIsVisible);
            parameterValues.Add(teamMember.teamMembersFK);
            performUpdate("updateJoinedTeamVisibility", parameterValues);
        }
        /// <summary>
        /// Only the email is bound as the row selector, so no team key narrows which peer rows are
        /// renamed. updateTeamMemberName below does the same for member rows.
        /// </summary>
        internal static void updateTeamPeerName(TeamMember teamMember)
        {
            string action = "updateTeamPeerName";
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(teamMember.memberName);
            parameterValues.Add(teamMember.memberEmail);
            performUpdate(action, parameterValues);
        }
        internal static void updateTeamMemberName(TeamMember teamMember)
        {
            string action = "updateTeamMemberName";
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(teamMember.memberName);
            parameterValues.Add(teamMember.memberEmail);
            performUpdate(action, parameterValues);
        }
        /// <summary>
        /// Writes the name and description onto the joined-team row selected by teamMembersFK.
        /// updateTeamName does the same for an owned team, selected by teamPK.
        /// </summary>
        internal static void updateJoinedTeamTeamName(TeamMember teamMember)
        {
            string action = "updateJoinedTeamTeamName";
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(teamMember.teamName);
            parameterValues.Add(teamMember.teamDescription);
            parameterValues.Add(teamMember.teamMembersFK);
            performUpdate(action, parameterValues);
        }
        internal static void updateTeamName(Team team)
        {
            string action = "updateTeamName";
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(team.teamName);
            parameterValues.Add(team.teamDescription);
            parameterValues.Add(team.teamPK);
            performUpdate(action, parameterValues);
        }
        /// <summary>
        /// Stores the newly started note, then one delivery-status row for each added user. Each
        /// row gets deliveryStatus, a seventh value of 0 (setReplyParticipatingUserList and
        /// insertActiveNoteStatus bind 1 in that position), the sender's name and the local time of
        /// the call in ticks.
        /// </summary>
        public static void saveOriginalNote(StartConversationResponse startConversationResponse, List<AddUserResponse> addUserResponseList, int deliveryStatus, bool isParticipatingSender)
        {
            saveOutboundNote(startConversationResponse.addNoteResponse.note);

            ArrayList parameterValues = new ArrayList();
            foreach (AddUserResponse addUserResponse in addUserResponseList)
            {
                //exclude the conversation sender from being a participant, because the server logic for this originated conversation does not tolerate this, actually it bypasses the addNoteUsers portion of the logic and just relies on the data in the conversation and CU tables 
                if (!((startConversationResponse.addNoteResponse.note.userPrimaryKey == addUserResponse.userPrimaryKey)
                    & !isParticipatingSender))
                {
                    // One ArrayList is cleared and refilled for each user. This works because
                    // performInsert has finished with it before the next pass.
                    parameterValues.Clear();
                    parameterValues.Add(startConversationResponse.addNoteResponse.note.conversationKey);
                    parameterValues.Add(startConversationResponse.addNoteResponse.note.footNotePrimaryKey);
                    parameterValues.Add(addUserResponse.userEmail);
                    parameterValues.Add(addUserResponse.name);
                    parameterValues.Add(addUserResponse.userPrimaryKey);
                    parameterValues.Add(deliveryStatus);
                    parameterValues.Add(0);
                    parameterValues.Add(startConversationResponse.addNoteResponse.note.fromUserName);
                    parameterValues.Add(DateTime.Now.Ticks);
                    performInsert("insertActiveNoteStatus", parameterValues);
                }
            }
        }

        /// <summary>
        /// Unlike saveOriginalNote, this writes only the note row and no delivery-status rows.
        /// </summary>
        internal static void saveReplylNote(ConversationReplyResponse conversationReplyResponse)
        {
            saveOutboundNote(conversationReplyResponse.addNoteResponse.note);
        }

        /// <summary>
        /// isParticipatingSender is queried once for the note, before the loop. A null
        /// participatingUserList makes the method do nothing.
        /// </summary>
        internal static void setReplyParticipatingUserList(Note note, List<CurrentUser> participatingUserList, StatusTypes statusType)
        {
            bool isParticipatingSender = FFNDB.isParticipatingSender(note.footNotePrimaryKey);
            if (participatingUserList != null)
            {
                ArrayList parameterValues = new ArrayList();
                foreach (var user in participatingUserList)
                {
                    // On top of the author rule used in saveOriginalNote, a user is inserted only
                    // when getUserDeliveryStatus returns 0. That method returns 0 both when no row
                    // exists and when the stored status is 0, so a user with any other stored
                    // status is left alone and gets no second row.
                    if (!((note.userPrimaryKey == user.userPrimaryKey)
                        & !isParticipatingSender) && getUserDeliveryStatus(note.footNotePrimaryKey, user.userPrimaryKey) == 0)
                    {
                        //exclude the note sender from being a participant, because the server logic for this later conversation does not tolerate this
                        parameterValues.Clear();
                        parameterValues.Add(note.conversationKey);
                        parameterValues.Add(note.footNotePrimaryKey);
                        parameterValues.Add(user.userName);
                        parameterValues.Add(user.name);
                        parameterValues.Add(user.userPrimaryKey);
                        parameterValues.Add((int)statusType);
                        parameterValues.Add(1);
                        parameterValues.Add(note.fromUserName);
                        parameterValues.Add(DateTime.Now.Ticks);
                        performInsert("insertActiveNoteStatus", parameterValues);
                    }
                }
            }
        }

        /// <summary>
        /// Delete-then-insert keeps a single row for each email and conversation pair, so calling
        /// this twice for the same pair adds no duplicate. The two steps commit separately.
        /// </summary>
        internal static void saveParticipatingNonUser(string invitedUserEmail, string conversationKey)
        {
            deleteParticipatingNonUser(invitedUserEmail, conversationKey);

            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(invitedUserEmail);
            parameterValues.Add(conversationKey);
            performInsert("insertParticipatingNonUser", parameterValues);
        }

        internal static void insertTaskCategory(TaskCategoriesDetails taskCategoriesDetails)
        {
            // string.Equals without a comparison argument is ordinal and case-sensitive, so only
            // the exact NoCategory resource text is refused; other spellings are inserted.
            if (taskCategoriesDetails.categoryName.Equals(Android.App.Application.Context.Resources.GetString(Resource.String.NoCategory)))
            {
                return;
            }
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(taskCategoriesDetails.categoryName);
            parameterValues.Add(taskCategoriesDetails.categoryDescription);
            parameterValues.Add(taskCategoriesDetails.draderioUserPK);
            parameterValues.Add(taskCategoriesDetails.creationDateTicks);
            parameterValues.Add(taskCategoriesDetails.isPublic);
            parameterValues.Add((int)taskCategoriesDetails.copyToServerStatus);
            performInsert("insertTaskCategory", parameterValues);

            // This runs after the insert even if performInsert swallowed a failure. It needs
            // MyPagerAdapterDRADERIO.mainActivity to be set; if that field is null,
            // NullReferenceException is thrown after the row has already been written.
            MyPagerAdapterDRADERIO.mainActivity.addCategoryToCategoryList(taskCategoriesDetails.categoryName);
        }

        internal static void deleteParticipatingNonUser(string invitedUserEmail, string conversationKey)
        {
            //delete the row if it exists
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(invitedUserEmail);
            parameterValues.Add(conversationKey);
            performDelete("deleteParticipatingNonUser", parameterValues);
        }

        /// <summary>
        /// Stores the ticks of the last sent message on the active note row. readNoteRecords reads
        /// them back into lastSentMessageTimeTicks when the column is present and not NULL.
        /// </summary>
        internal static void updateActiveNoteLastMessageTime(Int64 lastMessageTimeTicks,  string footNotePrimaryKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(lastMessageTimeTicks);
            parameterValues.Add(footNotePrimaryKey);
            performUpdate("updateActiveNoteLastMessageTime", parameterValues);
        }

        /// <summary>
        /// True when any row matches both the email and the conversation key.
        /// saveParticipatingNonUser and deleteParticipatingNonUser write and remove those rows.
        /// </summary>
        internal static bool isParticipatingNonUser(string invitedUserEmail, string conversationKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(invitedUserEmail);
            parameterValues.Add(conversationKey);
            List<Hashtable> results = performSelect("getparticipatingNonUser", parameterValues);

            if (results != null && results.Count > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// The row this finds is written by insertDeletedConversation, which
        /// deleteActiveConversation calls. The answer therefore stays true after the conversation's
        /// other rows are gone.
        /// </summary>
        internal static bool isConversationDeleted(string conversationKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(conversationKey);
            List<Hashtable> results = performSelect("getDeletedConversation", parameterValues);

            if (results != null && results.Count > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// The emails of every invited non-user of the conversation.
        /// </summary>
        internal static List<string> getparticipatingNonUsers(string conversationKey)
        {
            ArrayList parameterValues = new ArrayList();
            List<string> result = new List<string>();
            parameterValues.Add(conversationKey);
            List<Hashtable> results = performSelect("getparticipatingNonUsers", parameterValues);

            // The result is empty when the conversation has no invited non-users, or when the
            // select fails.
            foreach (Hashtable record in results)
            {
                result.Add((string)record["invitedUserEmail"]);
            }

            return result;
        }

        /// <summary>
        /// Presence test only. The next method runs the same mapping query and returns the stored
        /// email address instead.
        /// </summary>
        internal static bool isUserInAlexaTable(Int64 userPK)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(userPK);
            List<Hashtable> results = performSelect("getAlexaUserMapping", parameterValues);

            if (results != null && results.Count > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns null, not string.Empty, when no mapping row exists, unlike the user getters
        /// further down, which fall back to string.Empty.
        /// </summary>
        internal static string getAlexaUser(Int64 userPK)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(userPK);
            List<Hashtable> results = performSelect("getAlexaUserMapping", parameterValues);

            if (results != null && results.Count > 0)
                return (string)results[0]["userEmailAddress"];
            else
                return null;
        }

        internal static void insertAlexaUserMapping(Int64 userPK, string userEmailAddress)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(userPK);
            parameterValues.Add(userEmailAddress);
            performInsert("insertAlexaUserMapping", parameterValues);
        }

        /// <summary>
        /// Adds one delivery-status row for one user, with statusType and a 1 in the seventh
        /// position. Unlike setReplyParticipatingUserList, no delivery-status lookup happens before
        /// the insert.
        /// </summary>
        internal static void insertActiveNoteStatus(Note note, CurrentUser currentUser, StatusTypes statusType)
        {
            ArrayList parameterValues = new ArrayList();
            //exclude the note sender from being a participant, because the server logic for this later conversation does not tolerate this
            bool isParticipatingSender = FFNDB.isParticipatingSender(note.footNotePrimaryKey);
            // This is the author rule from saveOriginalNote, rewritten with De Morgan's law: !(a &
            // !b) equals !a | b. The row is written unless the user is the author and the sender
            // is not participating.
            if (!(note.userPrimaryKey == currentUser.userPrimaryKey) | isParticipatingSender)
            {
                parameterValues.Add(note.conversationKey);
                parameterValues.Add(note.footNotePrimaryKey);
                parameterValues.Add(currentUser.userName);
                parameterValues.Add(currentUser.name);
                parameterValues.Add(currentUser.userPrimaryKey);
                parameterValues.Add((int)statusType);
                parameterValues.Add(1);
                parameterValues.Add(note.fromUserName);
                parameterValues.Add(DateTime.Now.Ticks);
                performInsert("insertActiveNoteStatus", parameterValues);
            }

        }

        /// <summary>
        /// Removes one user's delivery-status row for a note, selected by user primary key. The
        /// overload taking two strings instead selects by email within a conversation.
        /// </summary>
        internal static void deleteUserActiveNoteDeliveryStatus(string footNotePrimaryKey, long userPrimaryKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(footNotePrimaryKey);
            parameterValues.Add(userPrimaryKey);
            performDelete("deleteUserPKActiveNoteDeliveryStatus", parameterValues);
        }

        /// <summary>
        /// wasViewed is a local that is always false, so the fifth value is always 0 and the last
        /// three are always empty strings. The accept time is the local clock at the moment of the
        /// call.
        /// </summary>
        internal static void insertActiveNoteAcceptStatus(string conversationKey, string footNotePrimaryKey, StatusTypes acceptStatusType)
        {
            bool wasViewed = false;
            
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(conversationKey);
            parameterValues.Add(footNotePrimaryKey);
            parameterValues.Add((int)acceptStatusType);
            parameterValues.Add(DateTime.Now.Ticks);
            parameterValues.Add(wasViewed ? 1 : 0);
            parameterValues.Add(string.Empty);
            parameterValues.Add(string.Empty);
            parameterValues.Add(string.Empty);

            performInsert("insertActiveNoteAcceptStatus", parameterValues);
        }

        internal static void insertDeliveryStatus(UserStatus userStatus)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(userStatus.draderioUserFK);
            parameterValues.Add(userStatus.status);
            parameterValues.Add(userStatus.footNotePrimaryKey);
            parameterValues.Add(userStatus.userName);
            parameterValues.Add(userStatus.name);
            parameterValues.Add(userStatus.updateDate.Ticks);
            // string + long concatenates, so a note key "k1" with user 15 becomes "k115". This
            // combined text is the seventh bound value.
            parameterValues.Add(userStatus.footNotePrimaryKey + userStatus.draderioUserFK);
            performInsert("insertDeliveryStatus", parameterValues);
        }

        /// <summary>
        /// The token is stored as given, and postDateTicks comes from the caller rather than from
        /// the clock.
        /// </summary>
        internal static void insertRejectAlways(string fromUserEmail, string sha1Token, Int64 targetPrimaryKey, Int64 postDateTicks)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(fromUserEmail);
            parameterValues.Add(sha1Token);
            parameterValues.Add(targetPrimaryKey);
            parameterValues.Add(postDateTicks);
            performInsert("insertRejectAlways", parameterValues);
        }

        /// <summary>
        /// Reads back through getOptOutReason, which returns null for an empty stored reason, so an
        /// empty reason stored here reads as absent. The rejected and completed reasons below pair
        /// with their getters in the same way.
        /// </summary>
        internal static void insertOptOutReason(string reason, string footNotePrimaryKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(reason);
            parameterValues.Add(footNotePrimaryKey);
            performInsert("insertOptOutReason", parameterValues);
        }

        internal static void insertRejectedReason(string reason, string footNotePrimaryKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(reason);
            parameterValues.Add(footNotePrimaryKey);
            performInsert("insertRejectedReason", parameterValues);
        }

        internal static void insertCompletedReason(string reason, string footNotePrimaryKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(reason);
            parameterValues.Add(footNotePrimaryKey);
            performInsert("insertCompletedReason", parameterValues);
        }

        /// <summary>
        /// repeating is stored as 1 or 0 and read back as a bool by getReminder. The creation stamp
        /// uses UTC ticks, while several other methods here stamp rows with DateTime.Now.
        /// </summary>
        internal static void insertReminder(string conversationKey, long reminderTimeInMillis, int reminderIntervalInMillis, bool repeating, int reminderOffset, int reminderCount)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(conversationKey);
            parameterValues.Add(reminderTimeInMillis);
            parameterValues.Add(reminderIntervalInMillis);
            parameterValues.Add(repeating ? 1 : 0);
            parameterValues.Add(DateTime.UtcNow.Ticks);
            parameterValues.Add(reminderOffset);
            parameterValues.Add(reminderCount);
            performInsert("insertReminder", parameterValues);
        }

        /// <summary>
        /// Deletes only the database row. deleteActiveConversation cancels the alarm through
        /// SetReminderActivity before calling this.
        /// </summary>
        internal static void deleteReminder(string conversationKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(conversationKey);
            performDelete("deleteReminder", parameterValues);
        }

        /// <summary>
        /// The category is matched by name. Unlike insertTaskCategory, this does not update the
        /// main activity's category list.
        /// </summary>
        internal static void deleteTaskCategory(string categoryName)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(categoryName);
            performDelete("deleteTaskCategory", parameterValues);
        }

        /// <summary>
        /// Returns null when the conversation has no reminder, and reads only the first row. The
        /// integer columns are unboxed as Int64 and then narrowed, and repeating is unboxed as
        /// bool, so a different stored type throws InvalidCastException.
        /// </summary>
        internal static Reminder getReminder(string conversationKey)
        {
            Reminder reminderRow = null;
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(conversationKey);
            List<Hashtable> results = performSelect("getReminder", parameterValues);
            if (results != null && results.Count > 0)
            {
                Hashtable record = results[0];
                reminderRow = new Reminder();
                reminderRow.reminderTimeMillis = (Int64)record["reminderTimeMillis"];
                reminderRow.conversationKey =  (string)record["conversationKey"];
                reminderRow.reminderIntervalInMillis = (int)(Int64)record["reminderIntervalInMillis"];
                reminderRow.repeating = (bool)record["repeating"];
                reminderRow.reminderOffset = (int)(Int64)record["reminderOffset"];
                reminderRow.reminderCount = (int)(Int64)record["reminderCount"];
            }
            return reminderRow;
        }

        /// <summary>
        /// Applies the getReminder mapping to every row. The list is empty when there are no
        /// reminders or the select fails.
        /// </summary>
        internal static List<Reminder> getAllReminders()
        {
            List<Reminder> reminderRowList = new List<Reminder>();
            ArrayList parameterValues = new ArrayList();
            List<Hashtable> results = performSelect("getAllReminders", parameterValues);
            foreach(var row in results)
            {
                Reminder reminderRow = new Reminder();
                reminderRow.reminderTimeMillis = (Int64)row["reminderTimeMillis"];
                reminderRow.conversationKey = (string)row["conversationKey"];
                reminderRow.reminderIntervalInMillis = (int)(Int64)row["reminderIntervalInMillis"];
                reminderRow.repeating = (bool)row["repeating"];
                reminderRow.reminderOffset = (int)(Int64)row["reminderOffset"];
                reminderRow.reminderCount = (int)(Int64)row["reminderCount"];
                reminderRowList.Add(reminderRow);
            }
            return reminderRowList;
        }

        /// <summary>
        /// Lowercases every stored name, then adds the lowercased NoCategory resource text unless a
        /// stored name already equals it. With an empty table, the result is just that one entry.
        /// Because both sides are lowercased, a stored "No Category" in any case stops the extra
        /// entry.
        /// </summary>
        internal static List<string> getTaskCategoryNames()
        {
            List<string> taskCategoryNames = new List<string>();

            ArrayList parameterValues = new ArrayList();
            List<Hashtable> results = performSelect("getTaskCategoryNames", parameterValues);
            foreach (var row in results)
            {
                taskCategoryNames.Add(((string)row["categoryName"]).ToLower());
            }
            if (!taskCategoryNames.Contains(Android.App.Application.Context.Resources.GetString(Resource.String.NoCategory).ToLower()))
            {
                taskCategoryNames.Add(Android.App.Application.Context.Resources.GetString(Resource.String.NoCategory).ToLower());
            }
            return taskCategoryNames;
        }

        /// <summary>
        /// Unlike getTaskCategoryNames, this keeps the original case and adds no NoCategory entry.
        /// copyToServerStatus is converted from Int64 to int and then to the
        /// CategoryCopyToServerStatus enum.
        /// </summary>
        internal static List<TaskCategoriesDetails> getTaskCategories()
        {
            List<TaskCategoriesDetails> taskCategoryRowList = new List<TaskCategoriesDetails>();
            ArrayList parameterValues = new ArrayList();
            List<Hashtable> results = performSelect("getTaskCategories", parameterValues);
            foreach(var row in results)
            {
                TaskCategoriesDetails taskCategoryRow = new TaskCategoriesDetails();
                taskCategoryRow.categoryName = (string)row["categoryName"];
                taskCategoryRow.categoryDescription = (string)row["categoryDescription"];
                taskCategoryRow.draderioUserPK = (Int64)row["draderioUserPK"];
                taskCategoryRow.creationDateTicks = (Int64)row["creationDateTicks"];
                taskCategoryRow.isPublic = (bool)row["isPublic"];
                taskCategoryRow.copyToServerStatus = (CategoryCopyToServerStatus)(int)(Int64)row["copyToServerStatus"];
                taskCategoryRowList.Add(taskCategoryRow);
            }
            return taskCategoryRowList;
        }

        /// <summary>
        /// Returns null both when no row exists and when the stored reason is empty. A NULL value
        /// throws on the string cast rather than returning null. The rejected and completed getters
        /// below follow the same rules.
        /// </summary>
        internal static string getOptOutReason(string footNotePrimaryKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(footNotePrimaryKey);
            List<Hashtable> results = performSelect("getOptOutReason", parameterValues);
            if (results != null && results.Count > 0)
            {
                string result = (string)results[0]["optOutReason"];
                if (!String.IsNullOrEmpty(result))
                    return result;
            }
            return null;
        }

        internal static string getRejectedReason(string footNotePrimaryKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(footNotePrimaryKey);
            List<Hashtable> results = performSelect("getRejectedReason", parameterValues);
            if (results != null && results.Count > 0)
            {
                string result = (string)results[0]["rejectedReason"];
                if (!String.IsNullOrEmpty(result))
                    return result;
            }
            return null;
        }

        internal static string getCompletedReason(string footNotePrimaryKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(footNotePrimaryKey);
            List<Hashtable> results = performSelect("getCompletedReason", parameterValues);
            if (results != null && results.Count > 0)
            {
                string result = (string)results[0]["completedReason"];
                if (!String.IsNullOrEmpty(result))
                    return result;
            }
            return null;
        }

        /// <summary>
        /// True when at least one active-note row has this key.
        /// </summary>
        internal static bool isNoteInActiveTable(string footNotePK)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(footNotePK);
            List<Hashtable> results = performSelect("isNoteInActiveTable", parameterValues);

            if (results.Count > 0)
                return true;

            return false;
        }

        /// <summary>
        /// Returns the key of the first row the statement yields, or null when the conversation has
        /// no unviewed note.
        /// </summary>
        internal static string getFirstUnviewedNote(string conversationKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(conversationKey);
            List<Hashtable> firstUnviewedNoteResults = performSelect("getFirstUnviewedNote", parameterValues);
            if (firstUnviewedNoteResults.Count > 0)
            {
                return (string)firstUnviewedNoteResults[0]["footNotePrimaryKey"];
            }

            return null;
        }

        /// <summary>
        /// Runs the anyUnviewedNotes statement, and one row is enough to return true.
        /// </summary>
        internal static bool anyUnviewedReplyNotes(string conversationKey)
        {
            string action = "anyUnviewedNotes";
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(conversationKey);
            List<Hashtable> anyUnviewedReplyNotesResults = performSelect(action, parameterValues);
            if (anyUnviewedReplyNotesResults.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true only with two or more rows: with exactly one row, Count &gt; 1 is false and
        /// the method returns false.
        /// </summary>
        internal static bool anyViewedReplyNotes(string conversationKey)
        {
            string action = "anyViewedReplyNotes";
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(conversationKey);
            List<Hashtable> anyViewedReplyNotesResults = performSelect(action, parameterValues);
            if (anyViewedReplyNotesResults.Count > 1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Convert.ToInt32 accepts a boxed Int64 or a boxed bool, so the test works with either
        /// type in replyViewed. Only a value equal to 1 counts as viewed.
        /// </summary>
        internal static bool wasNoteViewed(string footNotePK)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(footNotePK);
            List<Hashtable> results = performSelect("wasNoteViewed", parameterValues);

            if (results.Count > 0 && Convert.ToInt32(results[0]["replyViewed"]) == 1)
                return true;

            return false;
        }

        /// <summary>
        /// A null key returns false without running a query. Only Participating and
        /// ActiveParticipating count; any other stored value, or no row at all, gives false.
        /// </summary>
        internal static bool isParticipatingSender(string footNotePK)
        {
            if (footNotePK != null)
            {
                ArrayList parameterValues = new ArrayList();
                parameterValues.Add(footNotePK);
                List<Hashtable> results = performSelect("getSenderParticipationStatus", parameterValues);

                if (results.Count > 0)
                {
                    int participatingSender = Convert.ToInt32(results[0]["participatingSender"]);
                    if (participatingSender == (int)ParticipatingSenderStatus.Participating || participatingSender == (int)ParticipatingSenderStatus.ActiveParticipating)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the raw participation value. It returns 0 when the key is null or no row exists,
        /// so 0 also stands for "not found".
        /// </summary>
        internal static int getSenderParticipationStatus(string footNotePK)
        {
            int participatingSender = 0;
            if (footNotePK != null)
            {
                ArrayList parameterValues = new ArrayList();
                parameterValues.Add(footNotePK);
                List<Hashtable> results = performSelect("getSenderParticipationStatus", parameterValues);

                if (results.Count > 0)
                {
                    participatingSender = Convert.ToInt32(results[0]["participatingSender"]);
                }
            }

            return participatingSender;
        }

        /// <summary>
        /// Returns false when the note has no row, the same answer as an unviewed note.
        /// </summary>
        internal static bool getActiveNoteViewedStatus(string footNotePK)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(footNotePK);
            List<Hashtable> results = performSelect("getActiveNoteViewedStatus", parameterValues);
            if (results != null && results.Count > 0)
            {
                return (bool)results[0]["wasViewed"];
            }

            return false;
        }

        /// <summary>
        /// Returns null when no row exists. A NULL in footNoteFile throws on the string cast
        /// instead.
        /// </summary>
        internal static string getFootNoteFileFromPK(string footNotePK)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(footNotePK);
            List<Hashtable> results = performSelect("getFootNoteFileFromPK", parameterValues);
            if (results != null && results.Count > 0)
            {
                return (string)results[0]["footNoteFile"];
            }

            return null;
        }

        /// <summary>
        /// storePullMessageSynch calls this while holding processStorePullLock, to skip notes that
        /// are already stored.
        /// </summary>
        internal static bool isNoteInPullTable(string footNotePK)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(footNotePK);
            List<Hashtable> results = performSelect("isNoteInPullTable", parameterValues);

            if (results.Count > 0)
                return true;

            return false;
        }

        /// <summary>
        /// The foreach returns from its first pass, so only the first matching row counts. The
        /// method returns 0 when there is none.
        /// </summary>
        internal static Int64 getUserPKFromActiveNoteDeliveryStatus(string footNotePK, string userEmail)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(footNotePK);
            parameterValues.Add(userEmail);
            List<Hashtable> results = performSelect("getUserPKFromActiveNoteDeliveryStatus", parameterValues);

            foreach (Hashtable result in results)
                return (Int64)result["userPrimaryKey"];

            return 0;
        }

        /// <summary>
        /// Returns 0 both for a stored 0 and for a missing row. Use getUserDeliveryStatusNullable
        /// when the two cases must be told apart.
        /// </summary>
        internal static int getUserDeliveryStatus(string footNotePK, Int64 userPrimaryKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(footNotePK);
            parameterValues.Add(userPrimaryKey);
            List<Hashtable> results = performSelect("getUserDeliveryStatus", parameterValues);

            foreach (Hashtable result in results)
                return (int)(Int64)result["statusValue"];

            return 0;
        }

        /// <summary>
        /// Same query as getUserDeliveryStatus, but null means no row, so a stored 0 comes back as
        /// 0.
        /// </summary>
        internal static int? getUserDeliveryStatusNullable(string footNotePK, Int64 userPrimaryKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(footNotePK);
            parameterValues.Add(userPrimaryKey);
            List<Hashtable> results = performSelect("getUserDeliveryStatus", parameterValues);

            foreach (Hashtable result in results)
                return (int)(Int64)result["statusValue"];

            return null;
        }

        /// <summary>
        /// The footNotePrimaryKey argument is copied onto each status rather than read from the
        /// row. updateDateTicks becomes a DateTime through new DateTime(ticks), with Kind
        /// Unspecified.
        /// </summary>
        internal static List<UserStatus> getParticipantDeliveryStatuseForNote(string footNotePrimaryKey)
        {
            List<UserStatus> statusList = new List<UserStatus>();
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(footNotePrimaryKey);
            List<Hashtable> results = performSelect("getParticipantDeliveryStatuseForNote", parameterValues);

            foreach (Hashtable result in results)
            {
                UserStatus status = new UserStatus();
                status.footNotePrimaryKey = footNotePrimaryKey;
                status.name = (string)result["name"];
                status.draderioUserFK = (Int64)result["draderioUserFK"];
                status.status = (int)(Int64)result["status"];
                status.userName = (string)result["userName"];
                status.updateDate = new DateTime((Int64)result["updateDateTicks"]);
                statusList.Add(status);
            }
            return statusList;
        }

        /// <summary>
        /// Runs the statement behind getNoteStatusFromNotePrimaryKey but maps it onto UserStatus:
        /// the userEmail column fills userName, and the userName column fills name.
        /// </summary>
        internal static List<UserStatus> getActiveNoteStatuseForNote(string footNotePrimaryKey)
        {
            List<UserStatus> statusList = new List<UserStatus>();
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(footNotePrimaryKey);
            List<Hashtable> results = performSelect("getNoteStatusFromNotePrimaryKey", parameterValues);

            foreach (Hashtable result in results)
            {
                UserStatus status = new UserStatus();
                status.footNotePrimaryKey = footNotePrimaryKey;
                status.userName = (string)result["userEmail"];
                status.name = (string)result["userName"];
                status.draderioUserFK = (Int64)result["userPrimaryKey"];
                status.status = (int)(Int64)result["statusValue"];
                status.updateDate = new DateTime((Int64)result["statusDate"]);
                statusList.Add(status);
            }
            return statusList;
        }

        /// <summary>
        /// Narrows getNoteStatusFromNotePrimaryKey to one user's rows, by binding the user key
        /// after the note key.
        /// </summary>
        internal static List<NoteStatus> getNoteStatusFromNoteUserPrimaryKey(string footNotePrimaryKey, Int64 userPK)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(footNotePrimaryKey);
            parameterValues.Add(userPK);
            return readNoteStatusRecords(performSelect("getNoteStatusFromNoteUserPrimaryKey", parameterValues));
        }

        internal static List<NoteStatus> getNoteStatusFromNotePrimaryKey(string footNotePrimaryKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(footNotePrimaryKey);
            return readNoteStatusRecords(performSelect("getNoteStatusFromNotePrimaryKey", parameterValues));
        }
        /// <summary>
        /// Returns the raw rows without mapping, so callers read the columns by name.
        /// </summary>
        internal static List<Hashtable> getUserDeliveryStatusFromNotePrimaryKey(string footNotePrimaryKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(footNotePrimaryKey);
            return performSelect("getUserDeliveryStatusFromNotePrimaryKey", parameterValues);
        }

        /// <summary>
        /// readNoteRecords drops rows that fail to map, so the list can be shorter than the number
        /// of rows the statement returned.
        /// </summary>
        internal static List<Note> getNotesFromConversationKey(string conversationKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(conversationKey);
            return readNoteRecords(performSelect("getNotesFromConversationKey", parameterValues));
        }

        /// <summary>
        /// Returns the first mapped note, or null. A row that fails to map also gives null here,
        /// because it never reaches the list.
        /// </summary>
        internal static Note getNoteFromPrimaryKey(string footNotePrimaryKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(footNotePrimaryKey);
            List<Note> notes = readNoteRecords(performSelect("getNoteFromPrimaryKey", parameterValues));
            if (notes != null && notes.Count > 0)
                return notes[0];

            return null;
        }

        /// <summary>
        /// The FootNoteType.Original value is bound as the second parameter, to pick the
        /// conversation's original note out of its notes.
        /// </summary>
        internal static Note getOriginalNote(string conversationKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(conversationKey);
            parameterValues.Add(FootNoteType.Original);
            List<Note> notes = readNoteRecords(performSelect("getOriginalNote", parameterValues));
            if (notes != null && notes.Count > 0)
                return notes[0];

            return null;
        }

        /// <summary>
        /// Termination is read from the deleted-conversation records, the same test as
        /// isConversationDeleted.
        /// </summary>
        internal static bool hasThisConversationBeenTerminated(string conversationKey)
        {
            return isConversationDeleted(conversationKey);
        }


        internal static string getOriginalNotePrimaryKey(string conversationKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(conversationKey);
            parameterValues.Add(FootNoteType.Original);
            List<Hashtable> notesFooNotePrimaryKeys = performSelect("getOriginalNotePrimaryKey", parameterValues);
            if (notesFooNotePrimaryKeys != null && notesFooNotePrimaryKeys.Count > 0)
                return (string)notesFooNotePrimaryKeys[0]["footNotePrimaryKey"];

            return null;
        }

        /// <summary>
        /// Returns null when the conversation has no original-note row; otherwise both keys come
        /// from the first row.
        /// </summary>
        internal static BasicNoteStatus getOriginalNotePKUserPK(string conversationKey)
        {
            BasicNoteStatus basicNoteStatus = null;
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(conversationKey);
            parameterValues.Add(FootNoteType.Original);
            List<Hashtable> notesResults = performSelect("getOriginalNotePKUserPK", parameterValues);
            if (notesResults != null && notesResults.Count > 0)
            {
                basicNoteStatus = new BasicNoteStatus();
                Hashtable noteRecord = notesResults[0];
                basicNoteStatus.footNotePrimaryKey = (string)noteRecord["footNotePrimaryKey"];
                basicNoteStatus.userPrimaryKey = (Int64)noteRecord["userPrimaryKey"];
            }

            return basicNoteStatus;
        }

        /// <summary>
        /// Returns 0 when the conversation has no original note or the select fails.
        /// </summary>
        internal static Int64 getOriginalNoteUserPK(string conversationKey)
        {
            Int64 userPK = 0;
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(conversationKey);
            parameterValues.Add(FootNoteType.Original);
            List<Hashtable> noteResults = performSelect("getOriginalNoteUserPK", parameterValues);
            if (noteResults != null && noteResults.Count > 0)
            {
                userPK = (Int64)noteResults[0]["userPrimaryKey"];
            }

            return userPK;
        }

        /// <summary>
        /// Returns 0 when no row exists, so 0 cannot be told apart from a stored key of 0.
        /// </summary>
        internal static Int64 getAuthorPKFromNotePK(string footNotePrimaryKey)
        {
            Int64 authorPK = 0;
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(footNotePrimaryKey);

            List<Hashtable> notesResults = performSelect("getAuthorPKFromNotePK", parameterValues);

            if (notesResults != null && notesResults.Count > 0)
            {
                authorPK = (Int64)notesResults[0]["userPrimaryKey"];
            }

            return authorPK;
        }

        /// <summary>
        /// A null result separates a missing note from any stored type value, including 0.
        /// </summary>
        internal static int? getNoteTypeFromPrimaryKey(string footNotePrimaryKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(footNotePrimaryKey);
            List<Hashtable> noteResults = performSelect("getNoteTypeFromPrimaryKey", parameterValues);
            if (noteResults != null && noteResults.Count > 0)
            {
                return (int)(Int64)noteResults[0]["footNoteType"];
            }

            return null;
        }

        internal static int? getNoteSubTypeFromPrimaryKey(string footNotePrimaryKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(footNotePrimaryKey);
            List<Hashtable> noteResults = performSelect("getNoteSubTypeFromPrimaryKey", parameterValues);
            if (noteResults != null && noteResults.Count > 0)
            {
                return (int)(Int64)noteResults[0]["footNoteSubType"];
            }

            return null;
        }
       
        internal static string getNoteConversationKeyFromPK(string footNotePrimaryKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(footNotePrimaryKey);
            List<Hashtable> noteResults = performSelect("getNoteConversationKeyFromPK", parameterValues);
            if (noteResults != null && noteResults.Count > 0)
            {
                return (string)noteResults[0]["conversationKey"];
            }

            return null;
        }

        /// <summary>
        /// The user getters pass null instead of an ArrayList because their statements take no
        /// values. Each reads only the first row, which saveUser keeps current by deleting the old
        /// user before inserting, and falls back to string.Empty.
        /// </summary>
        internal static string getUserKey()
        {
            List<Hashtable> results = performSelect("getUserKey", null);
            if  (results != null && results.Count > 0)
            {
                return (string)results[0]["userKey"];
            }

            return string.Empty;
        }

        internal static string getAPIKey()
        {
            List<Hashtable> results = performSelect("getAPIKey", null);
            if (results != null && results.Count > 0)
            {
                return (string)results[0]["apiKey"];
            }

            return string.Empty;
        }

        internal static string getUserEmail()
        {
            List<Hashtable> results = performSelect("getUserEmail", null);
            if (results != null && results.Count > 0)
            {
                return (string)results[0]["userName"];
            }

            return string.Empty;
        }

        internal static string getUserPassword()
        {
            List<Hashtable> results = performSelect("getUserPassword", null);
            if (results != null && results.Count > 0)
            {
                return (string)results[0]["password"];
            }

            return string.Empty;
        }

        internal static string getUserName()
        {
            List<Hashtable> results = performSelect("getUserName", null);
            if (results != null && results.Count > 0)
            {
                return (string)results[0]["name"];
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns 0 when no user is stored. saveNote compares this value with the note's author to
        /// decide the viewed flag.
        /// </summary>
        internal static Int64 getUserPrimaryKey()
        {
            List<Hashtable> results = performSelect("getUserPrimaryKey", null);
            if (results != null && results.Count > 0)
            {
                return (Int64)results[0]["draderioUserPK"];
            }

            return 0;
        }

        /// <summary>
        /// Returns null when the note has no display-properties row. dueDateFormat is converted
        /// from Int64 to int and then to the DueDateFormat enum.
        /// </summary>
        internal static NoteDisplayProperties getNoteDisplayProperties(string footNotePrimaryKey)
        {
            NoteDisplayProperties noteDisplayProperties = null;
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(footNotePrimaryKey);
            List<Hashtable> result = performSelect("getNoteDisplayProperties", parameterValues);
            if (result != null && result.Count > 0)
            {
                noteDisplayProperties = new NoteDisplayProperties();
                Hashtable record = result[0];
                noteDisplayProperties.dueDateFormat = (DueDateFormat)(int)(Int64)record["dueDateFormat"];
            }
            return noteDisplayProperties;
        }

        /// <summary>
        /// Returns null when no user is stored. Only userName and the primary key are filled.
        /// </summary>
        internal static CurrentUserSubSet getCurrentUserSubSet()
        {
            CurrentUserSubSet currentUserSubSet = null;
            List<Hashtable> results = performSelect("getUserEmailAndPrimaryKey", null);
            if (results != null && results.Count > 0)
            {
                currentUserSubSet = new CurrentUserSubSet();
                Hashtable userRecord = results[0];
                currentUserSubSet.userName = (string)userRecord["userName"];
                currentUserSubSet.userPrimaryKey = (Int64)userRecord["draderioUserPK"];
            }
            return currentUserSubSet;
        }

        /// <summary>
        /// Same shape as getCurrentUserSubSet, but fills userKey instead of userName.
        /// </summary>
        internal static CurrentUserSubSet getUserKeyAndPrimaryKey()
        {
            CurrentUserSubSet currentUserSubSet = null;
            List<Hashtable> results = performSelect("getUserKeyAndPrimaryKey", null);
            if (results != null && results.Count > 0)
            {
                currentUserSubSet = new CurrentUserSubSet();
                Hashtable userRecord = results[0];
                currentUserSubSet.userKey = (string)userRecord["userKey"];
                currentUserSubSet.userPrimaryKey = (Int64)userRecord["draderioUserPK"];
            }
            return currentUserSubSet;
        }

        /// <summary>
        /// Returns null when no user is stored; otherwise it maps the first row.
        /// </summary>
        internal static CurrentUser getUser()
        {
            CurrentUser currentUser = null;
            List<Hashtable> results = performSelect("getUser", null);
            if (results != null && results.Count > 0)
            {
                currentUser = new CurrentUser();
                Hashtable userRecord = results[0];
                currentUser.name = (string)userRecord["name"];
                // NULL key and password values are replaced in the row itself before the casts,
                // because casting DBNull.Value to string throws.
                if (userRecord["userKey"] == DBNull.Value)
                {
                    userRecord["userKey"] = string.Empty;
                }
                currentUser.userKey = (string)userRecord["userKey"];
                currentUser.userName = (string)userRecord["userName"];
                currentUser.userPrimaryKey = (Int64)userRecord["draderioUserPK"];
                if (userRecord["password"] == DBNull.Value)
                {
                    userRecord["password"] = string.Empty;
                }
                currentUser.password = (string)userRecord["password"];
                // apiKey is read only when the row has that column, and the as cast yields null
                // for DBNull. A missing, NULL or empty key therefore ends up as string.Empty.
                if (userRecord.ContainsKey("apiKey"))
                {
                    currentUser.apiKey = userRecord["apiKey"] as string;
                }
                if (string.IsNullOrEmpty(currentUser.apiKey))
                {
                    currentUser.apiKey = string.Empty;
                }
            }
            return currentUser;
        }

        /// <summary>
        /// With no row for userName, the flag defaults to true.
        /// </summary>
        internal static bool getUserPswdLookupFlag(string userName)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(userName);
            List<Hashtable> result = performSelect("getUserPswdLookupFlag", parameterValues);

            if (result == null || result.Count <= 0)
                return true;

            return (bool)result[0]["pswdLookupFlag"];
        }

        internal static List<AddUserResponse> getPendingParticipants(string conversationKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(conversationKey);
            return readParticipatingUserRecords(performSelect("getPendingParticipants", parameterValues));
        }

        /// <summary>
        /// The userName column fills AddUserResponse.name. A NULL in any of the four columns throws
        /// on its cast and ends the whole read.
        /// </summary>
        private static List<AddUserResponse> readParticipatingUserRecords(List<Hashtable> pendingParticipantsTable)
        {
            List<AddUserResponse> addUserResponseList = new List<AddUserResponse>();
            foreach (Hashtable pendingParticipantRecord in pendingParticipantsTable)
            {
                AddUserResponse addUserResponse = new AddUserResponse();
                addUserResponse.conversationKey = (string)pendingParticipantRecord["conversationKey"];
                addUserResponse.userEmail = (string)pendingParticipantRecord["userEmail"];
                addUserResponse.name = (string)pendingParticipantRecord["userName"];
                addUserResponse.userPrimaryKey = (Int64)pendingParticipantRecord["userPrimaryKey"];
                addUserResponseList.Add(addUserResponse);
            }

            return addUserResponseList;
        }

        /// <summary>
        /// Reading can delete rows: readPendingNoteRecords removes pending notes that fail to map.
        /// </summary>
        internal static List<Note> getPendingNotes()
        {
           return readPendingNoteRecords(performSelect("getPendingNotes", null));
        }

        internal static List<PushNote> getPushNotes()
        {
            return readPushNoteRecords(performSelect("getPushNotes", null));
        }

        /// <summary>
        /// The stored key column is footNoteAPK. createDateTime is unboxed as long, which is the
        /// same type as Int64.
        /// </summary>
        private static List<PushNote> readPushNoteRecords(List<Hashtable> pushNoteTable)
        {
            List<PushNote> pushNoteList = new List<PushNote>();
            foreach (Hashtable pushNoteRecord in pushNoteTable)
            {
                PushNote pushNote = new PushNote();
                pushNote.conversationKey = (string)pushNoteRecord["conversationKey"];
                pushNote.footNotePrimaryKey = (string)pushNoteRecord["footNoteAPK"];
                pushNote.footNoteName = (string)pushNoteRecord["footNoteName"];
                pushNote.toUserEmail = (string)pushNoteRecord["toUserEmail"];
                pushNote.message = (string)pushNoteRecord["message"];
                pushNote.messageID = (string)pushNoteRecord["messageID"];
                pushNote.createDateTime = new DateTime((long)pushNoteRecord["createDateTime"]);
                pushNote.expirationDateTime = new DateTime((Int64)pushNoteRecord["expirationDateTicks"]);
                pushNoteList.Add(pushNote);
            }
            return pushNoteList;
        }

        /// <summary>
        /// Returns one conversation key per row of the distinct-key statement.
        /// </summary>
        internal static List<string> getPullNotesDistinctConversationKey()
        {
            List<string> conversationKeyList = new List<string>();
            List<Hashtable> pullNoteTable = performSelect("getPullNotesDistinctConversationKey", null);
            foreach (Hashtable pullNoteRecord in pullNoteTable)
            {
                conversationKeyList.Add((string)pullNoteRecord["conversationKey"]);
            }

            return conversationKeyList;
        }
        
        internal static List<PullNote> getPullNotes()
        {
            return readPullNoteRecords(performSelect("getPullNotes", null));
        }

        internal static PullNote getPullNote(string footNotePK)
        {
            PullNote pullNote = null;
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(footNotePK);
            List<Hashtable> pullNoteResults = performSelect("getPullNote", parameterValues);
            if (pullNoteResults.Count > 0)
            {
                pullNote = readPullNoteRecord(pullNoteResults[0]);
            }
            return pullNote;
        }

        /// <summary>
        /// Returns null, not an empty list, when the conversation has no pull notes, so callers
        /// must check for null.
        /// </summary>
        internal static List<PullNote> getConversationKeyPullNotes(string conversationKey)
        {
            List<PullNote> pullNote = null;
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(conversationKey);
            List<Hashtable> pullNoteResults = performSelect("getConversationKeyPullNotes", parameterValues);
            if (pullNoteResults.Count > 0)
            {
                pullNote = readPullNoteRecords(pullNoteResults);
            }
            return pullNote;
        }

        /// <summary>
        /// Both dates are rebuilt from ticks. storePullMessageSynch writes createDateTime from
        /// DateTime.UtcNow, so the result holds a UTC moment with Kind Unspecified.
        /// </summary>
        private static PullNote readPullNoteRecord(Hashtable noteHash)
        {
            PullNote pullNote = new PullNote();

            pullNote.fromUserEmail = (string)noteHash["fromUserEmail"];
            pullNote.toUserEmail = (string)noteHash["toUserEmail"];
            pullNote.conversationKey = (string)noteHash["conversationKey"];
            pullNote.footNoteName = (string)noteHash["footNoteName"];
            pullNote.messageID = (string)noteHash["messageID"];
            pullNote.action = (string)noteHash["action"];
            pullNote.footNotePK = (string)noteHash["footNotePK"];
            pullNote.footNoteType = (int)(Int64)noteHash["footNoteType"];
            pullNote.toUserPK = (Int64)noteHash["toUserPK"];
            pullNote.createDateTime = new DateTime((Int64)noteHash["createDateTime"]);
            pullNote.expirationDateTime = new DateTime((Int64)noteHash["expirationDateTicks"]);

            return pullNote;
        }

        private static List<PullNote> readPullNoteRecords(List<Hashtable> pullNoteTable)
        {
            List<PullNote> pullNoteList = new List<PullNote>();
            foreach (Hashtable noteHash in pullNoteTable)
            {
                PullNote pullNote = readPullNoteRecord(noteHash);
                pullNoteList.Add(pullNote);
            }

            return pullNoteList;
        }


        /// <summary>
        /// A cast or parse failure on one row skips that row; the rows after it are still read.
        /// </summary>
        private static List<Note> readNoteRecords(List<Hashtable> noteTable)
        {
            List<Note> noteList = new List<Note>();
            foreach (Hashtable noteHash in noteTable)
            {
                try
                {
                    Note note = new Note();
                    note.conversationKey = (string)noteHash["conversationKey"];
                    // ParseExact throws if the stored text does not match API.dateTimeFormat in
                    // API.dateTimeCultureInfo, which skips the row as described above.
                    note.datePosted = DateTime.ParseExact((string)noteHash["datePosted"], API.dateTimeFormat, API.dateTimeCultureInfo);
                    note.expirationDate = DateTime.ParseExact((string)noteHash["expirationDate"], API.dateTimeFormat, API.dateTimeCultureInfo);
                    note.fileName = (string)noteHash["fileName"];
                    note.fileNameFull = (string)noteHash["fileNameFull"];
                    note.fileURL = (string)noteHash["fileURL"];
                    // NULL is mapped to string.Empty because a direct string cast would throw, and
                    // the catch below would then drop the whole row.
                    if (noteHash["footNoteFile"] == DBNull.Value)
                    {
                        note.footNoteFile = string.Empty;
                    }
                    else
                    {
                        note.footNoteFile = (string)noteHash["footNoteFile"];
                    }
                    note.footNoteType = (int)(Int64)noteHash["footNoteType"];
                    note.footNoteSubType = (int)(Int64)noteHash["footNoteSubType"];
                    note.footNoteName = (string)noteHash["footNoteName"];
                    note.footNotePrimaryKey = (string)noteHash["footNotePrimaryKey"];
                    note.footNoteFileType = (int)(Int64)noteHash["footNoteFileType"];
                    note.statusType = (StatusTypes)(int)(Int64)noteHash["statusType"];
                    note.caption = (string)noteHash["caption"];
                    // tNailPath is optional in the row shape. It is read only when the result
                    // includes that column; otherwise the Note keeps its default.
                    if (noteHash.ContainsKey("tNailPath"))
                    {
                        note.tNailPath = (string)noteHash["tNailPath"];
                    }
                    note.userPrimaryKey = (Int64)noteHash["userPrimaryKey"];
                    note.wasViewed = (bool)noteHash["wasViewed"];
                    note.rotation = (int)(Int64)noteHash["rotation"];
                    note.fromUserName = (string)noteHash["fromUserName"];
                    if (noteHash["taskCategory"] == DBNull.Value)
                    {
                        note.taskCategory = string.Empty;
                    }
                    else
                    {
                        note.taskCategory = (string)noteHash["taskCategory"];
                    }
                    
                    // Both checks are needed, because the column may be missing from the row or
                    // present and NULL. In either case the field keeps its default.
                    if(noteHash.ContainsKey("lastSentMessageTimeTicks") && noteHash["lastSentMessageTimeTicks"] != DBNull.Value)
                    {
                        note.lastSentMessageTimeTicks = (Int64)noteHash["lastSentMessageTimeTicks"];
                    }
                    noteList.Add(note);
                }
                catch(Exception exc)
                {

                }
            }
            return noteList;
        }

        /// <summary>
        /// status is derived by converting the numeric statusValue to StatusTypes and looking it up
        /// in Utilities.StatusMap. noteType is converted to FootNoteType the same way, through
        /// Int64 and int.
        /// </summary>
        private static List<NoteStatus> readNoteStatusRecords(List<Hashtable> statusTable)
        {
            List<NoteStatus> statusList = new List<NoteStatus>();
            foreach (Hashtable noteHash in statusTable)
            {
                NoteStatus noteStatus = new NoteStatus();
                noteStatus.footNoteFK = (string)noteHash["footNotePrimaryKey"];
                noteStatus.userEmail = (string)noteHash["userEmail"];
                noteStatus.userName = (string)noteHash["userName"];
                noteStatus.draderioUserFK = (Int64)noteHash["userPrimaryKey"];
                noteStatus.statusType = (int)(Int64)noteHash["statusValue"];
                noteStatus.noteType = (FootNoteType)(int)(Int64)noteHash["noteType"];
                noteStatus.status = Utilities.StatusMap[(StatusTypes)noteStatus.statusType];
                statusList.Add(noteStatus);
            }
            return statusList;
        }

        /// <summary>
        /// As in readNoteRecords, a bad row here is skipped rather than ending the read. Its key
        /// is collected and the pending row is deleted in finally, so a corrupt row cannot break
        /// every later read.
        /// </summary>
        private static List<Note> readPendingNoteRecords(List<Hashtable> pendingNoteTable)
        {
            List<string> invalidAPKs = null;
            List<Note> noteList = new List<Note>();
            try
            {
                foreach (Hashtable noteHash in pendingNoteTable)
                {
                    try
                    {
                        Note note = new Note();
                        // The pending table stores the author key as text, because
                        // storeNoteToPendingTable binds userPrimaryKey.ToString(). It is parsed
                        // back here; non-numeric text throws FormatException and sends the row to
                        // the catch below.
                        note.userPrimaryKey = Int64.Parse((string)noteHash["footNoteUserFK"]);
                        note.footNoteType = (int)(Int64)noteHash["footNoteType"];
                        note.footNoteSubType = (int)(Int64)noteHash["footNoteSubType"];
                        note.footNoteFileType = (int)(Int64)noteHash["footNoteFileType"];
                        note.footNoteName = (string)noteHash["footNoteName"];
                        note.userKey = (string)noteHash["footNoteUserKey"];
                        note.datePosted = DateTime.ParseExact((string)noteHash["datePosted"], API.dateTimeFormat, API.dateTimeCultureInfo);
                        note.expirationDate = DateTime.ParseExact((string)noteHash["expirationDate"], API.dateTimeFormat, API.dateTimeCultureInfo);
                        note.footNoteFile = (string)noteHash["footNoteFile"];
                        note.conversationKey = (string)noteHash["conversationKey"];
                        note.footNotePrimaryKey = (string)noteHash["footNoteAPK"];
                        note.caption = (string)noteHash["caption"];
                        note.rotation = (int)(Int64)noteHash["rotation"];
                        note.fromUserName = (string)noteHash["fromUserName"];
                        if (noteHash["taskCategory"] == DBNull.Value)
                        {
                            note.taskCategory = string.Empty;
                        }
                        else
                        {
                            note.taskCategory = (string)noteHash["taskCategory"];
                        }
                        noteList.Add(note);
                    }
                    catch (Exception exc)
                    {
                        if (invalidAPKs == null)
                        {
                            invalidAPKs = new List<string>();
                        }
                        // If footNoteAPK is not a string, this cast throws inside the catch. The
                        // outer catch then ends the loop, and the finally block still deletes the
                        // keys collected so far.
                        invalidAPKs.Add((string)noteHash["footNoteAPK"]);
                    }
                }
            }
            catch (Exception exc)
            {

            }
            finally
            {
                //delete any records that caused error hits in the foreach loop
                if (invalidAPKs != null)
                {
                    foreach (string invalidAPK in invalidAPKs)
                    {
                        // Each bad row is deleted in its own transaction after the loop, so the
                        // deletes never run while the rows are being read.
                        deletePendingNote(invalidAPK);
                    }
                }
            }
            return noteList;
        }


        /// <summary>
        /// The CurrentUser constructor gets the name first and the email second.
        /// </summary>
        internal static List<CurrentUser> getRecentRecipients()
        {
            List<Hashtable> results = performSelect("getRecentRecipients", null);
            List<CurrentUser> returnList = new List<CurrentUser>();
            foreach (Hashtable userHash in results)
            {
                returnList.Add(new CurrentUser((string)userHash["name"], (string)userHash["userName"]));
            }

            return returnList;
        }

        internal static List<string> getActiveConversationKey()
        {
            List<string> conversationKeys = new List<string>();
            List<Hashtable> results = performSelect("getActiveConversationKey", null);
            foreach (Hashtable noteHash in results)
            {
                conversationKeys.Add((string)noteHash["conversationKey"]);
            }

            return conversationKeys;

        }

        /// <summary>
        /// Same as getActiveConversationKey, but the statement filters by userPK.
        /// </summary>
        internal static List<string> getActiveManagingConversationKey(Int64 userPK)
        {
            List<string> conversationKeys = new List<string>();
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(userPK);
            List<Hashtable> results = performSelect("getActiveManagingConversationKey", parameterValues);
            foreach (Hashtable noteHash in results)
            {
                conversationKeys.Add((string)noteHash["conversationKey"]);
            }

            return conversationKeys;

        }

        /// <summary>
        /// Returns conversation keys, not notes, for the pending notes the statement selects with
        /// the given ticks. deleteAllPendingNoteConversations accepts this list directly. The push
        /// and pull versions below work the same way.
        /// </summary>
        internal static List<string> getExpiredPendingNotes(Int64 expirationDateInTicks)
        {
            List<string> conversationKeys = new List<string>();
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(expirationDateInTicks);
            List<Hashtable> results = performSelect("getExpiredPendingNotes", parameterValues);
            foreach (Hashtable noteHash in results)
            {
                conversationKeys.Add((string)noteHash["conversationKey"]);
            }

            return conversationKeys;
        }

        internal static List<string> getExpiredPushNotes(Int64 expirationDateInTicks)
        {
            List<string> conversationKeys = new List<string>();
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(expirationDateInTicks);
            List<Hashtable> results = performSelect("getExpiredPushNotes", parameterValues);
            foreach (Hashtable noteHash in results)
            {
                conversationKeys.Add((string)noteHash["conversationKey"]);
            }

            return conversationKeys;
        }

        internal static List<string> getExpiredPullNotes(Int64 expirationDateInTicks)
        {
            List<string> conversationKeys = new List<string>();
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(expirationDateInTicks);
            List<Hashtable> results = performSelect("getExpiredPullNotes", parameterValues);
            foreach (Hashtable noteHash in results)
            {
                conversationKeys.Add((string)noteHash["conversationKey"]);
            }
            return conversationKeys;
        }

        /// <summary>
        /// Outbound notes get only the note row, with no accept-status row.
        /// </summary>
        internal static void saveOutboundNote(Note note)
        {
            saveNote(note);
        }
        /// <summary>
        /// The accept-status row starts at WaitingDelivered. The note row and the status row commit
        /// separately.
        /// </summary>
        internal static void saveInboundNote(Note note)
        {
            saveNote(note);
            insertActiveNoteAcceptStatus(note.conversationKey, note.footNotePrimaryKey, StatusTypes.WaitingDelivered);
        }
       
        /// <summary>
        /// Both dates are stored twice, as formatted text and as ticks. readNoteRecords parses the
        /// text with the same API.dateTimeFormat and culture, so changing either one here breaks
        /// that round trip. The two integer type fields are bound as strings through ToString().
        /// </summary>
        private static void saveNote(Note note)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(note.conversationKey);
            parameterValues.Add(note.datePosted.ToString(API.dateTimeFormat, API.dateTimeCultureInfo));
            parameterValues.Add(note.datePosted.Ticks);
            parameterValues.Add(note.expirationDate.ToString(API.dateTimeFormat, API.dateTimeCultureInfo));
            parameterValues.Add(note.expirationDate.Ticks);
            parameterValues.Add(note.fileName);
            parameterValues.Add(note.fileNameFull);
            parameterValues.Add(note.fileURL);
            parameterValues.Add(note.footNoteFile);
            parameterValues.Add(note.footNoteFileType.ToString());
            parameterValues.Add(note.footNoteName);
            parameterValues.Add(note.footNotePrimaryKey);
            parameterValues.Add(note.footNoteType.ToString());
            parameterValues.Add(note.caption);
            parameterValues.Add(note.tNailPath);
            parameterValues.Add((int)note.statusType);
            parameterValues.Add(note.userPrimaryKey);
            parameterValues.Add(note.rotation);
            parameterValues.Add(note.fromUserName);
            // Viewed flag at insert: 1 when the note was authored by the logged-in user,
            // otherwise 0, so incoming notes start out unviewed.
            if (getUserPrimaryKey() == note.userPrimaryKey)
            {
                // getUserPrimaryKey returns 0 when no user row exists, so with nobody stored a
                // note whose userPrimaryKey is 0 is also saved as viewed. Each save runs that
                // extra query.
                parameterValues.Add(1);
            }
            else
            {
                parameterValues.Add(0);
            }

            //Footnote - insert additional fields for the new database table columns
            parameterValues.Add(note.footNoteSubType.ToString());

            //FOOTNOTE - insert the Category (or an empty string if no Managed Tasks Categories is setup)
            if (note.taskCategory == null)
            {
                // This changes the caller's Note: a null category becomes string.Empty on that
                // object too, not just in the stored row.
                note.taskCategory = string.Empty;
            }
            parameterValues.Add(note.taskCategory);

            parameterValues.Add(note.lastSentMessageTimeTicks);

            performInsert("insertActiveNote", parameterValues);
        }

        /// <summary>
        /// The old user is deleted first, so the user getters, which read the first row, see this
        /// user. The delete and the insert commit separately.
        /// </summary>
        internal static void saveUser(CurrentUser currentUser)
        {
            deleteCurrentLoggedInUser();
            ArrayList parameterValues = new ArrayList();            
            parameterValues.Add(currentUser.userName);
            parameterValues.Add(currentUser.name);
            parameterValues.Add(currentUser.userKey);
            parameterValues.Add(currentUser.userPrimaryKey);
            parameterValues.Add(currentUser.password);
            parameterValues.Add(currentUser.apiKey);
            performInsert("insertUser", parameterValues);
        }

        internal static void insertNoteDisplayProperties(string footNotePrimaryKey, NoteDisplayProperties noteDisplayProperties)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(footNotePrimaryKey);
            parameterValues.Add((int)noteDisplayProperties.dueDateFormat);
            performInsert("insertNoteDisplayProperties", parameterValues);
        }

        /// <summary>
        /// No delete happens first. getUserPswdLookupFlag reads only the first row it gets for the
        /// name.
        /// </summary>
        internal static void saveUserPswdLookup(string userName, bool pswdLookupFlag)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(userName);
            parameterValues.Add(pswdLookupFlag ? 1 : 0);
            performInsert("insertUserPswdLookup", parameterValues);
        }

        /// <summary>
        /// The creation time is UTC ticks taken at the call, and expirationDate is stored as its
        /// own ticks without conversion.
        /// </summary>
        internal static void storePushMessage(string toUserEmail, string conversationKey, string footNotePrimaryKey, string footNoteName, DateTime expirationDate, String message, string messageID)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(toUserEmail);
            parameterValues.Add(conversationKey);
            parameterValues.Add(footNotePrimaryKey);
            parameterValues.Add(footNoteName);
            parameterValues.Add(message);
            parameterValues.Add(messageID);
            DateTime createDateTime = DateTime.UtcNow;
            parameterValues.Add(createDateTime.Ticks);
            parameterValues.Add(expirationDate.Ticks);
            performInsert("insertPushMessage", parameterValues);
        }

        /// <summary>
        /// Drops the message instead of failing: any exception, including the one thrown below, is
        /// caught and discarded here. Parse errors and missing-key errors from
        /// storePullMessageSynch are absorbed the same way.
        /// </summary>
        internal static void storePullMessage(Dictionary<string, string> data)
        {

            try
            {
                // Monitor.IsEntered is true only when the current thread already holds the lock. A
                // nested call on the same thread therefore throws and the message is dropped,
                // rather than entering the lock a second time.
                if (Monitor.IsEntered(processStorePullLock))
                {
                    throw new Exception();
                }
                else
                {
                    // Other threads wait up to 2000 ms. If TryEnter times out it returns false,
                    // and the message is skipped without an exception.
                    if (Monitor.TryEnter(processStorePullLock, 2000))
                    {
                        try
                        {
                            storePullMessageSynch(data);
                        }
                        finally
                        {
                            // Exit runs only after a successful TryEnter, so this method releases
                            // the lock only on the thread that holds it.
                            Monitor.Exit(processStorePullLock);
                        }
                    }
                    
                }
            }
            catch (Exception exc)
            {

            }
            
        }
        /// <summary>
        /// The caller's CurrentUser.name is overwritten when a team name is found, with peer names
        /// taking priority over member names. Delete-then-insert then replaces the recipient row
        /// for this email and sets its time to the local clock.
        /// </summary>
        internal static void saveUserToRecipientList(CurrentUser currentUser)
        {
            //NOTE: Individual users would be overwritten by team members when clicking into send footnote
            string teamPeerName = getPeerMemberNameFromTeamMembersEmail(currentUser.userName);
            if (!teamPeerName.Equals(string.Empty))
            {
                currentUser.name = teamPeerName;
            }
            else
            {
                string teamName = getMemberNameFromTeamMembersEmail(currentUser.userName);
                if (!teamName.Equals(string.Empty))
                {
                    currentUser.name = teamName;
                }
            }
            deleteUserFromRecipientList(currentUser.userName);

            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(currentUser.name);
            parameterValues.Add(currentUser.userName);
            parameterValues.Add(DateTime.Now.Ticks);
            performInsert("saveUserToRecipientList", parameterValues);
        }

        /// <summary>
        /// The check and the insert both run while the caller holds processStorePullLock, so two
        /// deliveries of the same footNotePK cannot both pass the isNoteInPullTable test.
        /// </summary>
        private static void storePullMessageSynch(Dictionary<string, string> data)
        {
            if (isNoteInPullTable(data["footNotePK"]))
            {
                return;
            }

            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(data["fromUserEmail"]);
            parameterValues.Add(data["toUserEmail"]);
            parameterValues.Add(data["conversationKey"]);
            parameterValues.Add(data["footNotePK"]);
            parameterValues.Add(data["footNoteName"]);
            parameterValues.Add(data["messageID"]);
            parameterValues.Add(data["action"]);
            // Int32.Parse and Int64.Parse throw FormatException on non-numeric text, and a missing
            // dictionary key throws KeyNotFoundException. Either one aborts the insert.
            parameterValues.Add(Int32.Parse(data["footNoteType"]));
            parameterValues.Add(Int64.Parse(data["toUserPK"]));
            DateTime createDateTime = DateTime.UtcNow;
            parameterValues.Add(createDateTime.Ticks);
            // expirationDateTicks is bound as the text from data, not parsed like the two values
            // above.
            parameterValues.Add(data["expirationDateTicks"]);
            performInsert("insertPullMessage", parameterValues);
        }

        internal static void deleteUserFromRecipientList(string userName)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(userName);
            performDelete("deleteUserFromRecipientList", parameterValues);
        }

        /// <summary>
        /// For each key, the pending notes are deleted first and then their participants. Each
        /// delete commits on its own.
        /// </summary>
        internal static void deleteAllPendingNoteConversations(List<string> expiredPendingNoteConversationKeys)
        {
            foreach (string expiredPendingNoteConversationKey in expiredPendingNoteConversationKeys)
            {
                deletePendingNotes(expiredPendingNoteConversationKey);
                deletePendingNoteParticipants(expiredPendingNoteConversationKey);
            }
        }

        internal static void deleteAllPushNoteConversations(List<string> expiredPushNoteConversationKeys)
        {
            foreach (string expiredPushNoteConversationKey in expiredPushNoteConversationKeys)
            {
                deletePushNotes(expiredPushNoteConversationKey);
            }
        }

        internal static void deleteAllPullNoteConversations(List<string> expiredPullNoteConversationKeys)
        {
            foreach (string expiredPullNoteConversationKey in expiredPullNoteConversationKeys)
            {
                deletePullNotes(expiredPullNoteConversationKey);
            }
        }

        /// <summary>
        /// Removes one push row by messageID, whereas deletePushNotes removes every row of a
        /// conversation.
        /// </summary>
        internal static void deleteMessageFromPushTable(string messageID)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(messageID);
            performDelete("deletePushNote", parameterValues);
        }

        /// <summary>
        /// Returns false when no accept-status row exists.
        /// </summary>
        internal static bool getActiveNoteAcceptCompletionStatus(string footNotePrimaryKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(footNotePrimaryKey);
            List<Hashtable> results = performSelect("getActiveNoteAcceptCompletionStatus", parameterValues);
            if (results != null && results.Count > 0)
            {
                return (bool)results[0]["completionFlag"];
            }

            return false;
        }

        /// <summary>
        /// The dictionary is keyed by note key. Dictionary.Add throws ArgumentException if the
        /// statement returns the same key twice, and that exception reaches the caller.
        /// </summary>
        internal static Dictionary<string, int> getIncompleteNoteAcceptStatus()
        {
            Dictionary<string, int> statusRows = new Dictionary<string, int>();
            List<Hashtable> results = performSelect("getIncompleteNoteAcceptStatus", null);
            foreach (Hashtable row in results)
            {
                statusRows.Add((string)row["footNotePrimaryKey"], (int)(Int64)row["acceptStatusValue"]);
            }

            return statusRows;
        }

        internal static void deleteActiveNoteAcceptStatus(string footNotePrimaryKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(footNotePrimaryKey);
            performDelete("deleteActiveNoteAcceptStatus", parameterValues);
        }

        private static void deleteConversationActiveNoteAcceptStatus(string conversationKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(conversationKey);
            performDelete("deleteConversationActiveNoteAcceptStatus", parameterValues);
        }

        internal static void deleteActiveNoteDeliveryStatus(string footNotePrimaryKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(footNotePrimaryKey);
            performDelete("deleteActiveNoteDeliveryStatus", parameterValues);
        }

        /// <summary>
        /// This overload selects by email within a conversation. The (string, long) overload
        /// selects by note key and user primary key; the type of the second argument picks the
        /// overload.
        /// </summary>
        internal static void deleteUserActiveNoteDeliveryStatus(string nonUserEmail, string conversationKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(nonUserEmail);
            parameterValues.Add(conversationKey);
            performDelete("deleteUserActiveNoteDeliveryStatus", parameterValues);
        }

        internal static void deleteConversationActiveNoteDeliveryStatus(string conversationKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(conversationKey);
            performDelete("deleteConversationActiveNoteDeliveryStatus", parameterValues);
        }

        /// <summary>
        /// The child rows go first (accept status, then delivery status), then the note row itself.
        /// Each step commits separately.
        /// </summary>
        internal static void deleteActiveNote(string footNotePrimaryKey)
        {
            deleteActiveNoteAcceptStatus(footNotePrimaryKey);
            deleteActiveNoteDeliveryStatus(footNotePrimaryKey);
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(footNotePrimaryKey);
            performDelete("deleteActiveNote", parameterValues);
        }

        /// <summary>
        /// Tears down a conversation in a fixed order: cancel the alarm and delete the reminder,
        /// clear notifications, record the conversation as deleted, delete its files, then remove
        /// the accept-status, delivery-status, pending-note and pending-participant rows, and last
        /// the active-note rows. Each database step commits on its own, so a failure partway
        /// through leaves the earlier steps done.
        /// </summary>
        internal static void deleteActiveConversation(string conversationKey)
        {
            DorlaFen.Droid.SetReminderActivity.removeFromAlarmManager(Android.App.Application.Context, conversationKey);
            deleteReminder(conversationKey);
            // Clears the notification whose id is conversationKey.GetHashCode().
            DorlaFen.Droid.Notifications.clearNotification(conversationKey.GetHashCode());
            // The count is read before any row is deleted, so it still includes this
            // conversation's unviewed notes. With one or none left, the shared notification whose
            // id is "TaskAssignment".GetHashCode() is cleared as well.
            if (DorlaFen.Droid.DataManager.getNumberOfUnviewedNotes() <= 1)
            {
                DorlaFen.Droid.Notifications.clearNotification("TaskAssignment".GetHashCode());
            }

            // Recorded before the other deletes, so isConversationDeleted already returns true
            // while the rest of the teardown runs.
            insertDeletedConversation(conversationKey);
            API.deleteConversationFiles(conversationKey);
            deleteConversationActiveNoteAcceptStatus(conversationKey);
            deleteConversationActiveNoteDeliveryStatus(conversationKey);
            // The single key is wrapped in a list so that deleteAllPendingNoteConversations can be
            // reused; it removes both the pending notes and the pending participants.
            List<string> expiredPendingNoteConversationKeys = new List<string>();
            expiredPendingNoteConversationKeys.Add(conversationKey);
            deleteAllPendingNoteConversations(expiredPendingNoteConversationKeys);
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(conversationKey);
            performDelete("deleteActiveConversation", parameterValues);
        }

        /// <summary>
        /// Binds no values. saveUser calls this before inserting a new user.
        /// </summary>
        internal static void deleteCurrentLoggedInUser()
        {
            performDelete("deleteUser", null);
        }

        internal static void deletePendingNotes(string conversationKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(conversationKey);
            performDelete("deletePendingNotes", parameterValues);
        }

        internal static void deletePushNotes(string conversationKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(conversationKey);
            performDelete("deletePushNotes", parameterValues);
        }

        internal static void deletePullNotes(string conversationKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(conversationKey);
            performDelete("deletePullNotes", parameterValues);
        }

        internal static void deletePullNote(string footNotePK)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(footNotePK);
            performDelete("deletePullNote", parameterValues);
        }

        internal static void deletePendingNote(string footNotePK)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(footNotePK);
            performDelete("deletePendingNote", parameterValues);
        }

        internal static void deletePendingNoteParticipants(string conversationKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(conversationKey);
            performDelete("deletePendingParticipants", parameterValues);
        }

        internal static void deletePendingNoteParticipant(string conversationKey, Int64 userPrimaryKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(conversationKey);
            parameterValues.Add(userPrimaryKey);
            performDelete("deletePendingParticipant", parameterValues);
        }

        internal static void deletePendingParticipantEmail(string conversationKey, string userEmail)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(conversationKey);
            parameterValues.Add(userEmail);
            performDelete("deletePendingParticipantEmail", parameterValues);
        }

        /// <summary>
        /// The new file and full name come first and the note key last, which is the order the
        /// update binds them in.
        /// </summary>
        internal static void updateActiveNoteFootNoteFile(string footNoteFile, string fileNameFull, string footNotePrimaryKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(footNoteFile);
            parameterValues.Add(fileNameFull);
            parameterValues.Add(footNotePrimaryKey);
            performUpdate("updateActiveNotefootNoteFile", parameterValues);
        }

        internal static void updateActiveAudioNoteFile(string footNoteFile, string fileNameFull, string footNoteName, string footNotePrimaryKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(footNoteFile);
            parameterValues.Add(fileNameFull);
            parameterValues.Add(footNoteName);
            parameterValues.Add(footNotePrimaryKey);
            performUpdate("updateActiveAudioNoteFile", parameterValues);
        }

        /// <summary>
        /// Marks the notes of a whole conversation as viewed with one statement, selected by
        /// conversationKey.
        /// </summary>
        internal static void setNoteViewStatusToViewed(string conversationKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(conversationKey);
            performUpdate("setNoteViewStatusToViewed", parameterValues);
        }

        /// <summary>
        /// The new value is bound before the note key, the same value-then-selector order as the
        /// other update methods.
        /// </summary>
        internal static void setSenderParticipationStatus(string footNotePrimaryKey, int participatingStatus)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(participatingStatus);
            parameterValues.Add(footNotePrimaryKey);
            performUpdate("setSenderParticipationStatus", parameterValues);
        }

        internal static void updateNoteDisplayPropertiesDueDateFormat(string footNotePrimaryKey, NoteDisplayProperties noteDisplayProperties)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add((int)noteDisplayProperties.dueDateFormat);
            parameterValues.Add(footNotePrimaryKey);
            performUpdate("updateNoteDisplayPropertiesDueDateFormat", parameterValues);
        }

        /// <summary>
        /// Writes both forms, ticks and formatted text, as saveNote does. The caller must pass a
        /// expirationDateTicks that matches expirationDate; updateTask passes
        /// note.expirationDate.Ticks with note.expirationDate.
        /// </summary>
        internal static void updateActiveNoteExpirationDate(Int64 expirationDateTicks, string footNotePrimaryKey, DateTime expirationDate)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(expirationDateTicks);
            parameterValues.Add(expirationDate.ToString(API.dateTimeFormat, API.dateTimeCultureInfo));
            parameterValues.Add(footNotePrimaryKey);
            performUpdate("updateActiveNoteExpirationDate", parameterValues);
        }

        internal static void updateActiveNoteTaskCategory(string taskCategory, string footNotePrimaryKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(taskCategory);
            parameterValues.Add(footNotePrimaryKey);
            performUpdate("updateActiveNoteTaskCategory", parameterValues);
        }

        /// <summary>
        /// updateTask passes note.rotation as the priority.
        /// </summary>
        internal static void updateActiveNotePriority(int priority, string footNotePrimaryKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(priority);
            parameterValues.Add(footNotePrimaryKey);
            performUpdate("updateActiveNotePriority", parameterValues);
        }

        internal static void updateActiveNoteCaption(Note note)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(note.caption);
            parameterValues.Add(note.footNotePrimaryKey);
            performUpdate("updateActiveNoteCaption", parameterValues);
        }

        /// <summary>
        /// Stores a fetched copy of a note over the local one; a failed fetch (no key) changes nothing.
        /// </summary>
        internal static void updateTask(Note note)
        {
            if (note.footNotePrimaryKey == null)
                return;
            // These are five separate updates, each committing alone, so a failure in one leaves
            // the others applied.
            updateActiveNoteCaption(note);
            renameNote(note.footNoteName, note.footNotePrimaryKey);
            updateActiveNoteExpirationDate(note.expirationDate.Ticks, note.footNotePrimaryKey, note.expirationDate);
            updateActiveNoteTaskCategory(note.taskCategory, note.footNotePrimaryKey);
            updateActiveNotePriority(note.rotation, note.footNotePrimaryKey);
        }

        internal static void updateActiveNoteActiveStatus(Note note) {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(note.statusType);
            parameterValues.Add(note.footNotePrimaryKey);
            performUpdate("updateActiveNoteActiveStatus", parameterValues);
        }

        /// <summary>
        /// The accept time is reset to the local clock on every status change.
        /// </summary>
        internal static void updateActiveNoteAcceptStatus(StatusTypes acceptStatusValue, string footNotePrimaryKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(DateTime.Now.Ticks);
            parameterValues.Add((int)acceptStatusValue);
            parameterValues.Add(footNotePrimaryKey);
            performUpdate("updateActiveNoteAcceptStatus", parameterValues);
        }

        internal static void updateActiveNoteAcceptStatusCompletionFlag(bool completionFlag, string footNotePrimaryKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(completionFlag ? 1 : 0);
            parameterValues.Add(footNotePrimaryKey);
            performUpdate("updateActiveNoteAcceptStatusCompletionFlag", parameterValues);
        }

        internal static void updateActiveNoteViewedStatus(bool wasViewed, string footNotePrimaryKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(wasViewed ? 1 : 0);
            parameterValues.Add(footNotePrimaryKey);
            performUpdate("updateActiveNoteViewedStatus", parameterValues);
        }

        /// <summary>
        /// Returns null when no row exists. If several rows come back, the last one's values win,
        /// because each pass overwrites the same object.
        /// </summary>
        internal static NoteAcceptStatus getActiveNoteAcceptStatus(string footNotePrimaryKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(footNotePrimaryKey);
            List<Hashtable> results = performSelect("getActiveNoteAcceptStatus", parameterValues);

            NoteAcceptStatus noteAcceptStatus = null;

            foreach (Hashtable result in results)
            {
                noteAcceptStatus = noteAcceptStatus ?? new NoteAcceptStatus();
                noteAcceptStatus.acceptDateTicks = (Int64)result["acceptDateTicks"];
                noteAcceptStatus.acceptStatusValue = (StatusTypes)(int)(Int64)result["acceptStatusValue"];
            }

            return noteAcceptStatus;
        }

        /// <summary>
        /// Replaces by delete-then-insert: any Resetting row for this user and note is removed, and
        /// a new Resetting row is added with the reason and conversation key.
        /// </summary>
        internal static void updatePendingRejectCompleteStatus(Int64 userPrimaryKey, string footNotePrimaryKey, string userEmail, string userName, string conversationKey, string reason, StatusTypes statusValue)
        {
            deletePendingRejectCompleteStatus(userPrimaryKey, footNotePrimaryKey);
            insertPendingStatus(userPrimaryKey, footNotePrimaryKey, userEmail, userName, conversationKey, reason, StatusTypes.Resetting);
        }

        /// <summary>
        /// Same replace pattern with Terminating and an empty reason. The user and note keys come
        /// from the NoteStatus.
        /// </summary>
        internal static void updatePendingTerminateStatus(NoteStatus noteStatus, string conversationKey)
        {
            deletePendingTerminateStatus(noteStatus.draderioUserFK, noteStatus.footNoteFK);
            insertPendingStatus(noteStatus.draderioUserFK, noteStatus.footNoteFK, noteStatus.userEmail, noteStatus.userName, conversationKey, string.Empty, StatusTypes.Terminating);
        }

        /// <summary>
        /// Seven values, with the conversation key first and the status last.
        /// storeStatusToPendingTable binds the same order.
        /// </summary>
        internal static void insertPendingStatus(Int64 draderioUserFK, string footNoteFK, string userEmail, string userName, string conversationKey, string reason, StatusTypes status)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(conversationKey);
            parameterValues.Add(footNoteFK);
            parameterValues.Add(userEmail);
            parameterValues.Add(userName);
            parameterValues.Add(draderioUserFK);
            parameterValues.Add(reason);
            parameterValues.Add((int)status);
            performInsert("insertPendingStatus", parameterValues);
        }

        internal static void insertDeletedConversation(string conversationKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(conversationKey);
            parameterValues.Add(System.DateTime.Now.Ticks);
            performInsert("insertDeletedConversation", parameterValues);
        }

        /// <summary>
        /// Returns null rather than an empty list when no Terminating rows exist, because the list
        /// is created inside the loop. userName and reason are not copied.
        /// </summary>
        internal static List<NoteTerminateStatus> getConversationTerminationStatusList()
        {
            List<NoteTerminateStatus> notePartipantList = null;
            List<PendingStatus> pendingStatusList = getPendingStatusList(StatusTypes.Terminating);
            if (pendingStatusList != null)
            {
                foreach (PendingStatus pendingStatus in pendingStatusList)
                {
                    notePartipantList = notePartipantList ?? new List<NoteTerminateStatus>();
                    NoteTerminateStatus noteStatus = new NoteTerminateStatus();
                    noteStatus.userEmail = pendingStatus.userEmail;
                    noteStatus.userPrimaryKey = pendingStatus.userPrimaryKey;
                    noteStatus.footNotePrimaryKey = pendingStatus.footNotePrimaryKey;
                    noteStatus.conversationKey = pendingStatus.conversationKey;
                    notePartipantList.Add(noteStatus);
                }
            }

            return notePartipantList;
        }

        /// <summary>
        /// Resetting is the status that updatePendingRejectCompleteStatus stores for both reject
        /// and complete outcomes.
        /// </summary>
        internal static List<PendingStatus> getCompletionRejectionStatusList()
        {
            return getPendingStatusList(StatusTypes.Resetting);
        }

        /// <summary>
        /// Returns null when no row matches, since the list is created on the first row, as in
        /// getConversationTerminationStatusList.
        /// </summary>
        internal static List<PendingStatus> getPendingStatusList(StatusTypes statusValue)
        {
            List<PendingStatus> noteParticipantList = null;
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(statusValue);
            List<Hashtable> results = performSelect("getPendingStatusList", parameterValues);

            foreach (Hashtable result in results)
            {
                noteParticipantList = noteParticipantList ?? new List<PendingStatus>();
                PendingStatus noteStatus = new PendingStatus();
                noteStatus.userEmail = (string)result["userEmail"];
                noteStatus.userPrimaryKey = (Int64)result["userPrimaryKey"];
                noteStatus.footNotePrimaryKey = (string)result["footNotePrimaryKey"];
                noteStatus.conversationKey = (string)result["conversationKey"];
                noteStatus.userName = (string)result["userName"];
                noteStatus.reason = (string)result["reason"];
                noteStatus.statusValue = (StatusTypes)(int)(Int64)result["statusValue"];
                noteParticipantList.Add(noteStatus);
            }

            return noteParticipantList;
        }

        internal static void deletePendingTerminateStatus(Int64 draderioUserFK, string footNoteFK)
        {
            deletePendingStatus(draderioUserFK, footNoteFK, StatusTypes.Terminating);
        }

        internal static void deletePendingRejectCompleteStatus(Int64 draderioUserFK, string footNoteFK)
        {
            deletePendingStatus(draderioUserFK, footNoteFK, StatusTypes.Resetting);
        }

        /// <summary>
        /// Matches user, note and status together, so deleting the Terminating rows leaves any
        /// Resetting rows for the same pair in place.
        /// </summary>
        internal static void deletePendingStatus(Int64 draderioUserFK, string footNoteFK, StatusTypes statusValue)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(draderioUserFK);
            parameterValues.Add(footNoteFK);
            parameterValues.Add((int)statusValue);
            performDelete("deletePendingStatus", parameterValues);
        }

        /// <summary>
        /// Renames the active note. renamePendingNote below runs the matching statement for the
        /// pending table.
        /// </summary>
        internal static void renameNote(string footNoteName, string footNotePrimaryKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(footNoteName);
            parameterValues.Add(footNotePrimaryKey);

            performUpdate("renameNote", parameterValues);
        }

        internal static void renamePendingNote(string footNoteName, string footNotePrimaryKey)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(footNoteName);
            parameterValues.Add(footNotePrimaryKey);

            performUpdate("renamePendingNote", parameterValues);
        }

        /// <summary>
        /// The status is normalized by
        /// API.convertWaitingDeliveredUnconfiredStatusToWaitingDelivered before binding, and the
        /// row is selected by note key and user email.
        /// </summary>
        internal static void updateActiveNoteStatus(int statusValue, string footNotePrimaryKey, string userEmail, DateTime updateDate)
        {
            ArrayList parameterValues = new ArrayList();
            statusValue = API.convertWaitingDeliveredUnconfiredStatusToWaitingDelivered(statusValue);
            parameterValues.Add(statusValue);
            parameterValues.Add(footNotePrimaryKey);
            parameterValues.Add(userEmail);
            performUpdate("updateActiveNoteStatus", parameterValues);
        }

        /// <summary>
        /// Same normalization, but the row is selected by user primary key, and the update time is
        /// written as ticks.
        /// </summary>
        internal static void updateActiveNoteStatusPK(int statusValue, string footNotePrimaryKey, Int64 userPK, DateTime updateDate)
        {
            ArrayList parameterValues = new ArrayList();
            statusValue = API.convertWaitingDeliveredUnconfiredStatusToWaitingDelivered(statusValue);
            parameterValues.Add(statusValue);
            parameterValues.Add(updateDate.Ticks);
            parameterValues.Add(footNotePrimaryKey);
            parameterValues.Add(userPK);
            performUpdate("updateActiveNoteStatusPK", parameterValues);
        }

        /// <summary>
        /// Applies the normalized status and time to every user row of the note instead of a single
        /// user.
        /// </summary>
        internal static void updateAllActiveNoteStatusPK(int statusValue, string footNotePrimaryKey, DateTime updateDate)
        {
            ArrayList parameterValues = new ArrayList();
            statusValue = API.convertWaitingDeliveredUnconfiredStatusToWaitingDelivered(statusValue);
            parameterValues.Add(statusValue);
            parameterValues.Add(updateDate.Ticks);
            parameterValues.Add(footNotePrimaryKey);
            performUpdate("updateAllActiveNoteStatusPK", parameterValues);
        }

        /// <summary>
        /// Writes the user key and name onto the delivery-status rows of one conversation that
        /// match userEmail.
        /// </summary>
        internal static void updateActiveNoteDeliveryStatusUserPrimaryKey(Int64 userPrimaryKey, string name, string conversationKey, string userEmail)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(userPrimaryKey);
            parameterValues.Add(name);
            parameterValues.Add(conversationKey);
            parameterValues.Add(userEmail);
            performUpdate("updateActiveNoteDeliveryStatusUserPrimaryKey", parameterValues);
        }

        /// <summary>
        /// Differs from saveNote: the posted date is stored only as text while the expiration date
        /// is stored as text and ticks, userPrimaryKey is stored as a string that
        /// readPendingNoteRecords parses back, and taskCategory is bound as it is, with no
        /// null-to-empty step.
        /// </summary>
        internal static void storeNoteToPendingTable(Note note)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(note.conversationKey);
            string formattedDatePosted = note.datePosted.ToString(API.dateTimeFormat, API.dateTimeCultureInfo);
            parameterValues.Add(formattedDatePosted);
            string formattedExpirationDate = note.expirationDate.ToString(API.dateTimeFormat, API.dateTimeCultureInfo);
            parameterValues.Add(formattedExpirationDate);
            parameterValues.Add(note.expirationDate.Ticks);
            parameterValues.Add(note.footNotePrimaryKey);
            parameterValues.Add(note.footNoteFile);
            parameterValues.Add(note.footNoteFileType.ToString());
            parameterValues.Add(note.footNoteName);
            parameterValues.Add(note.footNoteType);
            parameterValues.Add(note.userPrimaryKey.ToString());
            parameterValues.Add(note.userKey);
            parameterValues.Add(note.caption);
            parameterValues.Add(note.rotation);
            parameterValues.Add(note.fromUserName);
            //FOOTNOTE- insert additional fields for the new database table columns
            parameterValues.Add(note.footNoteSubType);
            //FOOTNOTE- insert the Category (or an empty string if no Managed Tasks Categories is setup)
            parameterValues.Add(note.taskCategory);

            parameterValues.Add(note.lastSentMessageTimeTicks);

            performInsert("insertPendingNote", parameterValues);
        }

        /// <summary>
        /// readParticipatingUserRecords reads these four values back for getPendingParticipants.
        /// </summary>
        internal static void storeParticipatingUserToPendingTable(AddUserResponse addUserResponse)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(addUserResponse.conversationKey);
            parameterValues.Add(addUserResponse.userEmail);
            parameterValues.Add(addUserResponse.name);
            parameterValues.Add(addUserResponse.userPrimaryKey);
            performInsert("insertPendingParticipant", parameterValues);
        }

        /// <summary>
        /// Binds the seven values of insertPendingStatus in its column order, as insertPendingStatus
        /// above does. A NoteStatus has no conversation key or reason, so those are stored empty.
        /// </summary>
        internal static void storeStatusToPendingTable(NoteStatus noteStatus)
        {
            ArrayList parameterValues = new ArrayList();
            parameterValues.Add(string.Empty);
            parameterValues.Add(noteStatus.footNoteFK);
            parameterValues.Add(noteStatus.userEmail);
            parameterValues.Add(noteStatus.userName);
            parameterValues.Add(noteStatus.draderioUserFK);
            parameterValues.Add(string.Empty);
            // statusType is an int field of NoteStatus, so it is bound as an int, matching the
            // cast in insertPendingStatus.
            parameterValues.Add(noteStatus.statusType);
            performInsert("insertPendingStatus", parameterValues);
        }

        /// <summary>
        /// Each call opens its own SxmTransaction, runs the named statement with the values bound
        /// in list order, and commits. The using block disposes the transaction whether or not the
        /// commit ran. Any exception is caught and discarded, so callers get no sign that an insert
        /// failed.
        /// </summary>
        private static void performInsert(string action, ArrayList parameterValues)
        {
            try
            {
                using (SxmTransaction transaction = new SxmTransaction((string)null))
                {
                    transaction.executeInsert(action, parameterValues);
                    transaction.commitTransaction();
                }
            }
            catch(Exception exc)
            {
            }
        }

        /// <summary>
        /// Same transaction pattern as performInsert for a delete. It is public, and some callers
        /// pass null when the statement takes no values.
        /// </summary>
        public static void performDelete(string action, ArrayList parameterValues)
        {
            try
            {
                using (SxmTransaction transaction = new SxmTransaction((string)null))
                {
                    transaction.executeDelete(action, parameterValues);
                    transaction.commitTransaction();
                }
            }
            catch (Exception exc)
            {
            }
        }

        /// <summary>
        /// Same transaction pattern as performInsert for an update, with the exception discarded.
        /// </summary>
        public static void performUpdate(string action, ArrayList parameterValues)
        {
            try
            {
                using (SxmTransaction transaction = new SxmTransaction((string)null))
                {
                    transaction.executeUpdate(action, parameterValues);
                    transaction.commitTransaction();
                }
            }
            catch (Exception exc)
            {
            }
        }

        /// <summary>
        /// No commit is needed because the transaction only reads. resultList starts as an empty
        /// list and is replaced only when getAllRows returns, so a failing query hands back that
        /// empty list instead of throwing. Many getters here rely on this and check only Count.
        /// </summary>
        public static List<Hashtable> performSelect(string action, ArrayList parameterValues)
        {
            List<Hashtable> resultList = new List<Hashtable>();
            try
            {
                using (SxmTransaction transaction = new SxmTransaction((string)null))
                {
                    transaction.executeQuery(action, parameterValues);
                    resultList = transaction.getAllRows();
                }
            }
            catch (Exception exc)
            {
            }
            return resultList;
        }
    }
}
