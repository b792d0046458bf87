// Stands in for the HotRiot backend record service that DorraVio.HotRiot talks to (tables, named searches, login, files, SNS device registration)
using System.Globalization;
using System.Security.Cryptography;

namespace Server
{
    /// <summary>
    /// Records are kept only in memory, one Table per known table name, and every endpoint runs
    /// under one lock. Uploaded files go to a per-process temp folder, and links to them are built
    /// from the request's scheme and host. Sessions created at login are stored, but no request
    /// shown here checks them.
    /// </summary>
    public class HrFile
    {
        public string name { get; set; }
        public string fullName { get; set; }
        public string data { get; set; }
    }

    public class HrRequest
    {
        public string app { get; set; }
        public string table { get; set; }
        public string search { get; set; }
        public Dictionary<string, List<string>> fields { get; set; }
        public Dictionary<string, List<string>> criteria { get; set; }
        public Dictionary<string, HrFile> files { get; set; }
        public string keyField { get; set; }
        public string keyValue { get; set; }
        public bool insert { get; set; }
        public string recordID { get; set; }
        public string editPassword { get; set; }
        public int page { get; set; }
        public string session { get; set; }
        public string deviceToken { get; set; }
        public string platform { get; set; }
    }

    public class HrField
    {
        public string name { get; set; }
        public List<string> values { get; set; }
        public string fileLink { get; set; }
        public bool isPicture { get; set; }
        public string thumbnailLink { get; set; }
    }

    public class HrReply
    {
        public int resultCode { get; set; }
        public string resultText { get; set; } = "Success";
        public string resultMessage { get; set; } = "The request was processed.";
        public List<List<HrField>> records { get; set; } = new();
        public List<HrField> regRecord { get; set; }
        public string recordID { get; set; }
        public string editPassword { get; set; }
        public bool moreRecords { get; set; }
        public int page { get; set; }
        public string session { get; set; }
        public string endpoint { get; set; }
        public long contentLength { get; set; }
    }

    public static class Records
    {
        const int PageSize = 50;
        const string DateFormat = "MM/dd/yyyy h:mm:ss tt";
        static readonly object gate = new object();
        static readonly string filesFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dorlafen-files-" + Guid.NewGuid().ToString("N"))).FullName;
        static readonly string[] pictureTypes = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp" };

        // The 14 tables, each with the fields whose values must be unique.
        static readonly Dictionary<string, string[]> tables = new()
        {
            ["team"] = new[] { "editKey", "teamID" },
            ["teamMembers"] = new[] { "editKey" },
            ["draderioUser"] = new[] { "userName", "userKey", "apiKey" },
            ["invitation"] = new[] { "invitedUserEmail" },
            ["invitationConversationList"] = new[] { "invitationCKEM" },
            ["footNoteA"] = new[] { "footNotePK" },
            ["conversationParticipants"] = new string[0],
            ["feedback"] = new string[0],
            ["status"] = new[] { "userFKNoteFKKey" },
            ["rejectAlways"] = new[] { "sha1Token" },
            ["draderioUserAndroidDeviceIDs"] = new[] { "userKey" },
            ["draderioUseriOSDeviceIDs"] = new[] { "userKey" },
            ["alexaUserMapping"] = new string[0],
            ["alexaUser"] = new string[0],
        };

        // Named searches: the table and the fields matched ("name*" matches the start of the value).
        static readonly Dictionary<string, (string table, string[] fields)> searches = new()
        {
            ["getMyTeams"] = ("team", new[] { "teamOwnerUserKey" }),
            ["getTeamFromTeamPK"] = ("team", new[] { "teamPK" }),
            ["findTeamByTeamID"] = ("team", new[] { "teamID" }),
            ["getJoinedTeams"] = ("teamMembers", new[] { "memberFK" }),
            ["getTeamMembersFromTeamPK"] = ("teamMembers", new[] { "teamFK", "visibility" }),
            ["getAllTeamMembersFromTeamPK"] = ("teamMembers", new[] { "teamFK" }),
            ["draderioUserLogin"] = ("draderioUser", new[] { "userName", "password" }),
            ["draderioUserLoginLookup"] = ("draderioUser", new[] { "userName" }),
            ["getInvitationFromEmailAddress"] = ("invitation", new[] { "invitedUserEmail" }),
            ["getUserFromEmail"] = ("draderioUser", new[] { "userName" }),
            ["getUserKeyInfo"] = ("draderioUser", new[] { "userName" }),
            ["getUserNotParticipation"] = ("conversationParticipants", new[] { "conversationKey", "draderioUserFK" }),
            ["getAllMyConversations"] = ("conversationParticipants", new[] { "userKey" }),
            ["getAllFootNotePKForConversation"] = ("footNoteA", new[] { "conversationKey" }),
            ["getMyStatusForFootNote"] = ("status", new[] { "userFKNoteFKKey" }),
            ["getMyStatusForFootNoteCombined"] = ("status", new[] { "userFKNoteFKKey" }),
            ["getAllFootNoteForConversation"] = ("footNoteA", new[] { "conversationKey" }),
            ["getExpirationDate"] = ("footNoteA", new[] { "conversationKey" }),
            ["getUsersParticipatingInConversation"] = ("conversationParticipants", new[] { "conversationKey" }),
            ["getUserFromPK"] = ("draderioUser", new[] { "draderioUserPK" }),
            ["getUserFromKey"] = ("draderioUser", new[] { "userKey" }),
            ["getFootNoteByPK"] = ("footNoteA", new[] { "footNotePK" }),
            ["getUserAndroidDeviceIDs"] = ("draderioUserAndroidDeviceIDs", new[] { "draderioUserFK" }),
            ["getUseriOSDeviceIDs"] = ("draderioUseriOSDeviceIDs", new[] { "draderioUserFK" }),
            ["getWaitingInTransitStatus"] = ("status", new[] { "draderioUserFK", "status" }),
            ["getNoteList"] = ("footNoteA", new[] { "footNotePK" }),
            ["getInvitationListFromConversationKey"] = ("invitationConversationList", new[] { "conversationKey" }),
            ["getDeviceFromEmail"] = ("draderioUser", new[] { "userName" }),
            ["getAllStatusForNote"] = ("status", new[] { "footNoteFK" }),
            ["getUserListFromPK"] = ("draderioUser", new[] { "draderioUserPK" }),
            ["getAlexaMappingRecord"] = ("alexaUserMapping", new[] { "taskAssigneeFK", "taskAssignerFK" }),
            ["getAllMappedAlexaUsers"] = ("alexaUserMapping", new[] { "taskAssignerFK" }),
            ["getAlexaUser"] = ("alexaUser", new[] { "userPK" }),
            ["isAlexaPassPhraseAvailable"] = ("alexaUser", new[] { "userName*", "phraseHash" }),
        };

        class Rec { public int id; public string editPassword; public Dictionary<string, List<string>> fields = new(); }
        class Table { public int lastID; public List<Rec> recs = new(); public List<string> fieldNames = new(); public HashSet<string> fileFields = new(); }

        static readonly Dictionary<string, Table> data = new();
        static readonly HashSet<string> sessions = new();
        static readonly Dictionary<string, string> endpointTokens = new();
        public static readonly List<string> LoginLookupsSent = new();

        /// <summary>The device token an SNS endpoint ARN was registered for, or null.</summary>
        public static string DeviceTokenForEndpoint(string arn)
        {
            lock (gate) return arn != null && endpointTokens.TryGetValue(arn, out string token) ? token : null;
        }

        public static void Map(WebApplication app)
        {
            app.MapPost("/hr/insert", (HrRequest r, HttpRequest h) => Run(() => Insert(r, h)));
            app.MapPost("/hr/keyUpdate", (HrRequest r, HttpRequest h) => Run(() => KeyUpdate(r, h)));
            app.MapPost("/hr/keyDelete", (HrRequest r, HttpRequest h) => Run(() => KeyDelete(r)));
            app.MapPost("/hr/update", (HrRequest r, HttpRequest h) => Run(() => Update(r, h)));
            app.MapPost("/hr/search", (HrRequest r, HttpRequest h) => Run(() => Search(r, h)));
            app.MapPost("/hr/lostLogin", (HrRequest r, HttpRequest h) => Run(() => LostLogin(r)));
            app.MapPost("/hr/logout", (HrRequest r, HttpRequest h) => Run(() => { sessions.Remove(r.session ?? ""); return new HrReply(); }));
            app.MapPost("/hr/recordFiles", (HrRequest r, HttpRequest h) => Run(() => RecordFiles(r)));
            app.MapPost("/hr/deviceRegistration", (HrRequest r, HttpRequest h) => Run(() => RegisterDevice(r)));
            app.MapGet("/hr/files/{name}", (string name) => File.Exists(FilePath(name)) ? Results.File(FilePath(name), "application/octet-stream") : Results.NotFound());
            app.MapGet("/hr/files/{name}/thumbnail", (string name) => File.Exists(FilePath(name)) ? Results.File(FilePath(name), "application/octet-stream") : Results.NotFound());
            app.MapGet("/hr/files/{name}/metadata", (string name) => File.Exists(FilePath(name))
                ? new HrReply { contentLength = new FileInfo(FilePath(name)).Length }
                : Fail(9, "File not found", "The record has no file " + name + "."));
        }

        static IResult Run(Func<HrReply> op)
        {
            lock (gate) return Results.Json(op());
        }

        static string FilePath(string name) => Path.Combine(filesFolder, Path.GetFileName(name));

        static HrReply Fail(int code, string text, string message) => new HrReply { resultCode = code, resultText = text, resultMessage = message };

        static Table TableOf(string name)
        {
            if (name == null || !tables.ContainsKey(name)) return null;
            if (!data.TryGetValue(name, out Table t))
            {
                data[name] = t = new Table();
                t.fieldNames.Add(name + "PK");
                t.fieldNames.Add("hsp-dateposted");
            }
            return t;
        }

        static string First(Rec rec, string field) => rec.fields.TryGetValue(field, out var v) && v.Count > 0 ? v[0] : null;

        static bool Matches(Rec rec, string field, List<string> values)
        {
            bool prefix = field.EndsWith("*");
            string value = First(rec, field.TrimEnd('*'));
            return value != null && values.Any(v => v != null && (prefix ? value.StartsWith(v, StringComparison.Ordinal) : value == v));
        }

        static HrReply NotUnique(Table t, string table, Dictionary<string, List<string>> fields, IEnumerable<Rec> except)
        {
            foreach (string field in tables[table])
            {
                if (fields == null || !fields.TryGetValue(field, out var v) || v == null || v.Count == 0 || v[0] == null) continue;
                if (t.recs.Any(rec => !except.Contains(rec) && First(rec, field) == v[0]))
                    return Fail(4, "Not unique data exception", "A record with this " + field + " already exists.");
            }
            return null;
        }

        static void Apply(Table t, Rec rec, Dictionary<string, List<string>> fields)
        {
            foreach (var f in fields ?? new())
            {
                if (!t.fieldNames.Contains(f.Key)) t.fieldNames.Add(f.Key);
                rec.fields[f.Key] = (f.Value ?? new()).Where(v => v != null).ToList();
            }
        }

        static void StoreFiles(Table t, Rec rec, Dictionary<string, HrFile> files)
        {
            foreach (var f in files ?? new())
            {
                if (string.IsNullOrEmpty(f.Value?.name)) continue;
                string fullName = Guid.NewGuid().ToString("N") + Path.GetExtension(f.Value.name);
                if (!t.fieldNames.Contains(f.Key)) t.fieldNames.Add(f.Key);
                t.fileFields.Add(f.Key);
                rec.fields[f.Key] = new List<string> { Path.GetFileName(f.Value.name), fullName };
                if (f.Value.data != null) File.WriteAllBytes(FilePath(fullName), Convert.FromBase64String(f.Value.data));
            }
        }

        static List<HrField> Serialize(Table t, Rec rec, HttpRequest h)
        {
            string fileBase = h.Scheme + "://" + h.Host + "/hr/files/";
            return t.fieldNames.Select(name =>
            {
                var field = new HrField { name = name, values = rec.fields.TryGetValue(name, out var v) ? v : new List<string>() };
                if (t.fileFields.Contains(name) && field.values.Count > 1)
                {
                    field.fileLink = fileBase + field.values[1];
                    field.isPicture = pictureTypes.Contains(Path.GetExtension(field.values[1]).ToLowerInvariant());
                    if (field.isPicture) field.thumbnailLink = field.fileLink + "/thumbnail";
                }
                return field;
            }).ToList();
        }

        static HrReply Answer(Table t, IEnumerable<Rec> recs, HttpRequest h)
        {
            var reply = new HrReply();
            foreach (Rec rec in recs) reply.records.Add(Serialize(t, rec, h));
            return reply;
        }

        static HrReply Insert(HrRequest r, HttpRequest h)
        {
            Table t = TableOf(r.table);
            if (t == null) return Fail(1, "Invalid request", "Unknown table " + r.table + ".");
            HrReply notUnique = NotUnique(t, r.table, r.fields, new Rec[0]);
            if (notUnique != null) return notUnique;
            DateTime posted = DateTime.UtcNow;
            var rec = new Rec { id = ++t.lastID, editPassword = Convert.ToHexString(RandomNumberGenerator.GetBytes(8)) };
            rec.fields[r.table + "PK"] = new List<string> { rec.id.ToString() };
            rec.fields["hsp-dateposted"] = new List<string> { posted.ToString(DateFormat, CultureInfo.GetCultureInfo("en-US")), posted.Ticks.ToString() };
            Apply(t, rec, r.fields);
            StoreFiles(t, rec, r.files);
            t.recs.Add(rec);
            return Answer(t, new[] { rec }, h);
        }

        static HrReply KeyUpdate(HrRequest r, HttpRequest h)
        {
            Table t = TableOf(r.table);
            if (t == null) return Fail(1, "Invalid request", "Unknown table " + r.table + ".");
            var found = t.recs.Where(rec => First(rec, r.keyField) == r.keyValue).ToList();
            if (found.Count == 0)
            {
                if (!r.insert) return Fail(9, "No records found", "No " + r.table + " record has " + r.keyField + " " + r.keyValue + ".");
                r.fields ??= new();
                if (r.keyField != r.table + "PK" && !r.fields.ContainsKey(r.keyField)) r.fields[r.keyField] = new List<string> { r.keyValue };
                return Insert(r, h);
            }
            HrReply notUnique = NotUnique(t, r.table, r.fields, found);
            if (notUnique != null) return notUnique;
            foreach (Rec rec in found) Apply(t, rec, r.fields);
            return Answer(t, found, h);
        }

        static HrReply KeyDelete(HrRequest r)
        {
            Table t = TableOf(r.table);
            if (t == null) return Fail(1, "Invalid request", "Unknown table " + r.table + ".");
            var found = t.recs.Where(rec => r.criteria != null && r.criteria.Count > 0 && r.criteria.All(c => Matches(rec, c.Key, c.Value ?? new()))).ToList();
            if (found.Count == 0) return Fail(9, "No records found", "No " + r.table + " record matches.");
            foreach (Rec rec in found)
            {
                t.recs.Remove(rec);
                foreach (string field in t.fileFields)
                    if (rec.fields.TryGetValue(field, out var v) && v.Count > 1) File.Delete(FilePath(v[1]));
            }
            return new HrReply();
        }

        static HrReply Update(HrRequest r, HttpRequest h)
        {
            Table t = TableOf(r.table);
            if (t == null) return Fail(1, "Invalid request", "Unknown table " + r.table + ".");
            Rec rec = t.recs.FirstOrDefault(x => x.id.ToString() == r.recordID);
            if (rec == null) return Fail(9, "No records found", "No " + r.table + " record " + r.recordID + ".");
            if (rec.editPassword != r.editPassword) return Fail(2, "Invalid edit password", "The edit password does not match the record.");
            HrReply notUnique = NotUnique(t, r.table, r.fields, new[] { rec });
            if (notUnique != null) return notUnique;
            Apply(t, rec, r.fields);
            return Answer(t, new[] { rec }, h);
        }

        static List<Rec> Find(string search, Dictionary<string, List<string>> criteria, out Table t)
        {
            t = null;
            if (search == null || !searches.TryGetValue(search, out var def)) return null;
            t = TableOf(def.table);
            return t.recs.Where(rec => def.fields.All(f => criteria == null || !criteria.TryGetValue(f.TrimEnd('*'), out var v) || v == null || Matches(rec, f, v))).ToList();
        }

        static HrReply Search(HrRequest r, HttpRequest h)
        {
            var found = Find(r.search, r.criteria, out Table t);
            if (found == null) return Fail(1, "Invalid request", "Unknown search " + r.search + ".");
            bool login = r.search == "draderioUserLogin";
            if (login && (r.criteria == null || !r.criteria.ContainsKey("userName") || !r.criteria.ContainsKey("password"))) found.Clear();
            if (found.Count == 0)
                return login ? Fail(9, "Invalid login", "The email address or password is not valid.")
                             : Fail(9, "No records found", "No records match the search.");
            int page = Math.Max(r.page, 1);
            HrReply reply = Answer(t, found.Skip((page - 1) * PageSize).Take(PageSize), h);
            reply.page = page;
            reply.moreRecords = found.Count > page * PageSize;
            Rec first = found.Skip((page - 1) * PageSize).FirstOrDefault();
            if (first != null)
            {
                reply.recordID = first.id.ToString();
                reply.editPassword = first.editPassword;
            }
            else reply.resultCode = 9;
            if (login)
            {
                reply.regRecord = reply.records[0];
                sessions.Add(reply.session = Guid.NewGuid().ToString("N"));
            }
            return reply;
        }

        static HrReply LostLogin(HrRequest r)
        {
            var found = Find(r.search, r.criteria, out Table t);
            if (found == null) return Fail(1, "Invalid request", "Unknown search " + r.search + ".");
            if (found.Count == 0) return Fail(9, "No records found", "No registration exists for this email address.");
            // No email is sent here. The looked-up user name is only added to LoginLookupsSent.
            LoginLookupsSent.Add(First(found[0], "userName"));
            return new HrReply { resultMessage = "The login credentials were sent to the registered email address." };
        }

        static HrReply RecordFiles(HrRequest r)
        {
            Table t = TableOf(r.table);
            if (t == null) return Fail(1, "Invalid request", "Unknown table " + r.table + ".");
            foreach (var f in r.files ?? new())
            {
                Rec rec = t.recs.FirstOrDefault(x => x.fields.TryGetValue(f.Key, out var v) && v.Count > 1 && v[1] == f.Value?.fullName);
                if (rec == null) return Fail(9, "No records found", "No " + r.table + " record holds the file " + f.Value?.fullName + ".");
                File.WriteAllBytes(FilePath(f.Value.fullName), Convert.FromBase64String(f.Value.data ?? ""));
            }
            return new HrReply();
        }

        static HrReply RegisterDevice(HrRequest r)
        {
            if (string.IsNullOrEmpty(r.deviceToken)) return Fail(1, "Invalid request", "No device token.");
            string arn = endpointTokens.FirstOrDefault(e => e.Value == r.deviceToken).Key;
            if (arn == null)
            {
                // The endpoint ARN is made up locally with a fixed account number and a random id,
                // instead of being created by SNS. A token that is already registered gets its
                // earlier ARN back.
                arn = "arn:aws:sns:us-east-1:000000000000:endpoint/" + (r.platform == "ios" ? "APNS" : "GCM") + "/" + (r.app ?? "dorlafen") + "/" + Guid.NewGuid();
                endpointTokens[arn] = r.deviceToken;
            }
            return new HrReply { endpoint = arn };
        }
    }
}
