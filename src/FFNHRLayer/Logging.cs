/*
 * Formats messages and writes them with the prefix "FFNHRLayer: " to System.Diagnostics.Debug,
 * whose WriteLine calls are compiled only when DEBUG is defined. Objects pass through toJson,
 * which never throws and falls back to plain text.
 */
using System;
using Newtonsoft.Json;

namespace FFNHRLayer
{
    /// <summary>
    /// Writes backend responses and live-message traffic to the debug output.
    /// </summary>
    public static class Logging
    {
        /// <summary>
        /// Ignore skips a reference that points back into an object already being written instead
        /// of throwing on the cycle.
        /// </summary>
        private static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore };

        public static void logResponse(object response, string declaringType, object[] args)
        {
            write(declaringType + " " + toJson(args) + " -> " + toJson(response));
        }

        public static void logSigRMessageRequest(SigRMessagePacket sigRMessagePacket, string utcTimestamp)
        {
            write("SigR request " + utcTimestamp + " " + toJson(sigRMessagePacket));
        }

        public static void logGeneralMessage(string message)
        {
            write(message);
        }

        public static void logSigRMessageProcess(string json)
        {
            write("SigR message " + json);
        }

        public static void logExtendedSigRMessage(Exception exception)
        {
            write("SigR error " + exception);
        }

        private static string toJson(object value)
        {
            try
            {
                return JsonConvert.SerializeObject(value, jsonSettings);
            }
            catch (Exception e)
            {
                // If serialising fails, for example because a property getter throws, the object's
                // ToString text is logged followed by the error message in parentheses.
                return value + " (" + e.Message + ")";
            }
        }

        private static void write(string message)
        {
            System.Diagnostics.Debug.WriteLine("FFNHRLayer: " + message);
        }
    }
}
