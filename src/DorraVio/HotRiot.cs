/*
 * Sends each backend operation as a compact JSON POST built by post, which adds the app name, and
 * turns the JSON reply into an HRReply that a response class wraps. send, saveFile and readFile
 * turn network, status and parsing failures into a HotRiotException whose exceptionType names the
 * kind. init keeps one static instance per app name, and that instance holds the session a login
 * search returns until submitLogout. A record's files go inline as base64, or with fileUploadAsync
 * the record is posted first and the files follow through submitRecordFiles.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DorraVio
{
    /// <summary>
    /// Client of the HotRiot backend: records, named searches, login, files and device registration.
    /// Every request is a JSON POST to {base}/hr/{operation}; the base URL is DORLAFEN_HOTRIOT_URL
    /// when set. Every failure surfaces as a HotRiotException.
    /// </summary>
    public class HotRiot
    {
        private const string defaultServiceURL = "https://www.hotriot.com";
        /// <summary>
        /// One HttpClient is shared by all instances and calls, so connections are reused instead
        /// of opened per request.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient();
        /// <summary>
        /// The instance that init made last; getHotRiotInstance returns null until init has been
        /// called.
        /// </summary>
        private static HotRiot hotRiot;

        private readonly string appName;
        /// <summary>
        /// Set by submitSearch when a reply carries a session and cleared by submitLogout, which is
        /// its only reader.
        /// </summary>
        private string sessionID;

        private HotRiot(string appName)
        {
            this.appName = appName;
        }

        public static HotRiot init(string appName)
        {
            // A different app name replaces the shared instance with a new one and drops the old
            // instance's session; the same name returns the existing instance.
            if (hotRiot == null || hotRiot.appName != appName)
            {
                hotRiot = new HotRiot(appName);
            }
            return hotRiot;
        }

        public static HotRiot getHotRiotInstance { get { return hotRiot; } }

        internal static string serviceURL
        {
            get
            {
                // Read on every request, so a change to the variable applies from the next call;
                // trailing slashes are trimmed so joining with "/hr/" gives a single slash.
                string url = Environment.GetEnvironmentVariable("DORLAFEN_HOTRIOT_URL");
                return (string.IsNullOrEmpty(url) ? defaultServiceURL : url).TrimEnd('/');
            }
        }

        public async Task<HRInsertResponse> submitRecord(string tableName, NameValueCollection recordData)
        {
            return await submitRecord(tableName, recordData, null, null);
        }

        /// <summary>
        /// files maps a file field to a local path. A path that does not exist throws a
        /// HotRiotException whose InnerException is a FileNotFoundException.
        /// </summary>
        public async Task<HRInsertResponse> submitRecord(string tableName, NameValueCollection recordData, NameValueCollection files, ServiceRequestOptions serviceRequestOptions)
        {
            // With fileUploadAsync on, file contents are left out of the insert request and sent
            // afterwards.
            bool uploadLater = serviceRequestOptions != null && serviceRequestOptions.fileUploadAsync;
            JObject filesJson = new JObject();
            if (files != null)
            {
                foreach (string fieldName in files.AllKeys)
                {
                    string path = files[fieldName];
                    // Entries with a null key or an empty path are skipped. fileJson still checks
                    // each remaining path, so a missing file throws before anything is sent, even
                    // when uploading later.
                    if (fieldName != null && !string.IsNullOrEmpty(path))
                    {
                        filesJson[fieldName] = fileJson(path, null, !uploadLater);
                    }
                }
            }
            JObject request = new JObject { ["table"] = tableName, ["fields"] = toJson(recordData), ["files"] = filesJson };
            HRInsertResponse response = new HRInsertResponse(await post("insert", request));

            // The background upload starts only after a successful insert (result code 0) that
            // named at least one file, and the caller gets the response without waiting for it.
            if (uploadLater && response.getResultCode() == 0 && filesJson.Count > 0)
            {
                // Any failure inside this task is caught and dropped, so it never reaches the
                // caller or changes the returned response.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        NameValueCollection storedFiles = new NameValueCollection();
                        foreach (var file in filesJson)
                        {
                            // Each field gets two values in this order: the local path, then the
                            // stored name at index 1 of that field in the inserted record. This is
                            // the pair submitRecordFiles reads.
                            storedFiles.Add(file.Key, files[file.Key]);
                            storedFiles.Add(file.Key, response.getInsertData().getFieldInfo(file.Key)[1]);
                        }
                        await submitRecordFiles(tableName, storedFiles, null);
                    }
                    catch (Exception) { }
                });
            }
            return response;
        }

        /// <summary>
        /// Uploads the files of a stored record again: each file field has two values, the local
        /// path and the stored (full) file name of the record's file.
        /// </summary>
        public async Task<HRInsertResponse> submitRecordFiles(string tableName, NameValueCollection files, ServiceRequestOptions serviceRequestOptions)
        {
            JObject filesJson = new JObject();
            foreach (string fieldName in files.AllKeys)
            {
                string[] values = files.GetValues(fieldName);
                // A field needs at least two values, the local path and the stored name. Extra
                // values are ignored, shorter entries are skipped, and the file contents are
                // always sent inline.
                if (fieldName != null && values != null && values.Length > 1)
                {
                    filesJson[fieldName] = fileJson(values[0], values[1], true);
                }
            }
            return new HRInsertResponse(await post("recordFiles", new JObject { ["table"] = tableName, ["files"] = filesJson }));
        }

        /// <summary>
        /// Updates the records whose keyField holds keyValue; result code 9 when there is none.
        /// </summary>
        public async Task<HRInsertResponse> submitKeyUpdateRecord(string tableName, string keyField, string keyValue, NameValueCollection recordData)
        {
            return await keyUpdate(tableName, keyField, keyValue, recordData, false);
        }

        /// <summary>
        /// Updates the record whose keyField holds keyValue, or inserts one when there is none.
        /// </summary>
        public async Task<HRInsertResponse> submitKeyUpdateInsertRecord(string tableName, string keyField, string keyValue, NameValueCollection recordData)
        {
            return await keyUpdate(tableName, keyField, keyValue, recordData, true);
        }

        private async Task<HRInsertResponse> keyUpdate(string tableName, string keyField, string keyValue, NameValueCollection recordData, bool insert)
        {
            // The insert flag is the only difference between the two public key-update methods.
            JObject request = new JObject { ["table"] = tableName, ["keyField"] = keyField, ["keyValue"] = keyValue, ["fields"] = toJson(recordData), ["insert"] = insert };
            return new HRInsertResponse(await post("keyUpdate", request));
        }

        /// <summary>
        /// Deletes the records matching every criterion (a repeated criterion matches any of its values).
        /// </summary>
        public async Task<HRDeleteResponse> submitKeyDeleteRecord(string tableName, NameValueCollection criteria)
        {
            return new HRDeleteResponse(await post("keyDelete", new JObject { ["table"] = tableName, ["criteria"] = toJson(criteria) }));
        }

        public async Task<HRInsertResponse> submitUpdateRecord(string tableName, string recordID, string editPassword, NameValueCollection recordData)
        {
            // recordID and editPassword are the values HRSearchResponse returns from getRecordID
            // and getEditRecordPassword.
            JObject request = new JObject { ["table"] = tableName, ["recordID"] = recordID, ["editPassword"] = editPassword, ["fields"] = toJson(recordData) };
            return new HRInsertResponse(await post("update", request));
        }

        /// <summary>
        /// Runs a named search. A repeated criterion matches any of its values. A login search
        /// signs the user in until submitLogout.
        /// </summary>
        public Task<HRSearchResponse> submitSearch(string searchName, NameValueCollection criteria)
        {
            // Public searches start at page 1; HRSearchResponse.getNextPage calls the internal
            // overload with the next page and the same criteria.
            return submitSearch(searchName, criteria, 1);
        }

        internal async Task<HRSearchResponse> submitSearch(string searchName, NameValueCollection criteria, int page)
        {
            HRReply reply = await post("search", new JObject { ["search"] = searchName, ["criteria"] = toJson(criteria), ["page"] = page });
            // A reply without a session keeps the current one, so only a search that returns a
            // session changes the stored sign-in.
            if (reply.session != null)
            {
                sessionID = reply.session;
            }
            return new HRSearchResponse(this, searchName, criteria, reply);
        }

        /// <summary>
        /// Has the login credentials of a registered address sent to it; code 9 for an unknown address.
        /// </summary>
        public async Task<HRLoginLookupResponse> submitLostLoginLookup(string searchName, NameValueCollection criteria)
        {
            return new HRLoginLookupResponse(await post("lostLogin", new JObject { ["search"] = searchName, ["criteria"] = toJson(criteria) }));
        }

        public async Task submitLogout()
        {
            string session = sessionID;
            // The session is cleared before the request, so the client is signed out locally even
            // if the logout post throws.
            sessionID = null;
            await post("logout", new JObject { ["session"] = session });
        }

        public async Task<HRDeviceRegistrationResponse> submitSNSDeviceIDRegistrationRequest(string deviceToken, string platform, string customUserData)
        {
            JObject request = new JObject { ["deviceToken"] = deviceToken, ["platform"] = platform, ["customUserData"] = customUserData };
            return new HRDeviceRegistrationResponse(await post("deviceRegistration", request));
        }

        /// <summary>
        /// Downloads a file link to localPath, reporting the bytes received.
        /// </summary>
        public async Task saveFile(string fileURL, string localPath, IProgress<HTTPProgress> progress, CancellationToken cancellationToken)
        {
            try
            {
                // ResponseHeadersRead returns once the headers arrive, so the body is streamed to
                // disk chunk by chunk instead of buffered whole in memory.
                using (HttpResponseMessage response = await httpClient.GetAsync(fileURL, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
                {
                    response.EnsureSuccessStatusCode();
                    // -1 marks a reply without Content-Length; progress then reports bytes done
                    // but no total.
                    long total = response.Content.Headers.ContentLength ?? -1;
                    using (Stream input = await response.Content.ReadAsStreamAsync())
                    using (FileStream output = File.Create(localPath))
                    {
                        byte[] buffer = new byte[81920];
                        long done = 0;
                        int read;
                        while ((read = await input.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
                        {
                            await output.WriteAsync(buffer, 0, read, cancellationToken);
                            done += read;
                            // Each report carries the running total. For example, a 200000-byte
                            // file gives 81920, 163840, then 200000 when every read fills the
                            // buffer.
                            progress?.Report(new HTTPProgress { TotalBytesProcessed = done, TotalBytesToProcess = total });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // HTTP errors, file errors and cancellation all arrive here and become type
                // "WebException", so callers find the original failure in InnerException.
                throw new HotRiotException("WebException", ex);
            }
        }

        public async Task<FileMetadata> getFileMetadata(string fileURL)
        {
            // The metadata reply has the same JSON shape as other replies and goes through send,
            // so its errors are wrapped the same way; only contentLength and resultCode are kept.
            HRReply reply = await send(() => httpClient.GetAsync(fileURL + "/metadata"));
            return new FileMetadata { ContentLength = reply.contentLength, ResultCode = reply.resultCode };
        }

        public async Task<byte[]> readFile(string fileURL)
        {
            try
            {
                // The whole file is read into memory in one piece.
                return await httpClient.GetByteArrayAsync(fileURL);
            }
            catch (Exception ex)
            {
                throw new HotRiotException("WebException", ex);
            }
        }

        private static JObject fileJson(string path, string storedName, bool withData)
        {
            // Checked before any read, so a missing path gives the FileNotFoundException inner
            // exception and no request is made.
            if (!File.Exists(path))
            {
                throw new HotRiotException("FileNotFoundException", new FileNotFoundException("File not found: " + path, path));
            }
            // name keeps only the last part of the path, so a path ending in "docs/photo.jpg"
            // gives "photo.jpg". fullName is JSON null when storedName is null, and data is JSON
            // null when withData is false.
            return new JObject
            {
                ["name"] = Path.GetFileName(path),
                ["fullName"] = storedName,
                ["data"] = withData ? Convert.ToBase64String(File.ReadAllBytes(path)) : null
            };
        }

        private static JObject toJson(NameValueCollection values)
        {
            JObject json = new JObject();
            if (values != null)
            {
                foreach (string key in values.AllKeys)
                {
                    if (key != null)
                    {
                        // Every key becomes an array, even with one value: adding tag=x and then
                        // tag=y gives {"tag":["x","y"]}. Null keys are skipped, and a null
                        // collection gives {}.
                        json[key] = new JArray(values.GetValues(key) ?? new string[0]);
                    }
                }
            }
            return json;
        }

        private Task<HRReply> post(string operation, JObject request)
        {
            // The request object is changed in place, so a JObject passed in here comes back with
            // an "app" property.
            request["app"] = appName;
            string body = request.ToString(Formatting.None);
            // The request is started inside a lambda so that send's try block also catches
            // failures thrown while starting it.
            return send(() => httpClient.PostAsync(serviceURL + "/hr/" + operation, new StringContent(body, Encoding.UTF8, "application/json")));
        }

        private static async Task<HRReply> send(Func<Task<HttpResponseMessage>> request)
        {
            try
            {
                using (HttpResponseMessage response = await request())
                {
                    // A non-success HTTP status throws here and is reported as a WebException.
                    response.EnsureSuccessStatusCode();
                    return JsonConvert.DeserializeObject<HRReply>(await response.Content.ReadAsStringAsync());
                }
            }
            catch (JsonException ex)
            {
                // This clause has to stay ahead of the general one, or JSON parse failures would
                // be reported as WebException.
                throw new HotRiotException("InvalidDataException", ex);
            }
            catch (Exception ex)
            {
                throw new HotRiotException("WebException", ex);
            }
        }
    }
}
