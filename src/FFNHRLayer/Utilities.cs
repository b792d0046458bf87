using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace FFNHRLayer
{
    /// <summary>
    /// Note factories, keys, hashes and shared constants. The push and share members are in the
    /// other part of this class.
    /// </summary>
    public static partial class Utilities
    {
        public const long oneDayInMillies = 86400000;
        public const int messageIDLength = 20;
        public const int thumbnailSize = 200;
        public const int fullImageSize = 1024;
        public const int jpgEncoderQualityLevel = 80;

        /// <summary>
        /// The text of each StatusTypes value; a value with two names keeps the first declared.
        /// </summary>
        public static readonly Dictionary<StatusTypes, string> StatusMap = createStatusMap();

        private static Dictionary<StatusTypes, string> createStatusMap()
        {
            Dictionary<StatusTypes, string> statusMap = new Dictionary<StatusTypes, string>();
            foreach (System.Reflection.FieldInfo field in typeof(StatusTypes).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
            {
                statusMap.TryAdd((StatusTypes)field.GetValue(null), field.Name);
            }
            return statusMap;
        }

        /// <summary>
        /// A text note keeps its text as the caption and in a text file in the note folder.
        /// </summary>
        public static Note createTextNote(string text, Note parentNote, long millisecondsTillExpiration, FootNoteSubType subType, int extras = 0, string taskCategory = "")
        {
            string textFilePath = API.getNotePath() + GuidGenerator.getSortedTimeBasedGUID() + ".txt";
            File.WriteAllText(textFilePath, text ?? string.Empty);
            return createNote(textFilePath, text, parentNote, millisecondsTillExpiration, FootNoteFileType.Text, subType, extras, taskCategory);
        }

        public static Note createAudioNote(string audioFilePath, string caption, Note parentNote, long millisecondsTillExpiration, FootNoteSubType subType, int extras, string taskCategory)
        {
            return createNote(audioFilePath, caption, parentNote, millisecondsTillExpiration, FootNoteFileType.Audio, subType, extras, taskCategory);
        }

        public static Note createPictureNote(string pictureFilePath, string caption, Note parentNote, long millisecondsTillExpiration, FootNoteSubType subType, int extras, string taskCategory)
        {
            return createNote(pictureFilePath, caption, parentNote, millisecondsTillExpiration, FootNoteFileType.Picture, subType, extras, taskCategory);
        }

        public static Note createVideoNote(string videoFilePath, string caption, Note parentNote, long millisecondsTillExpiration, FootNoteSubType subType, int extras, string taskCategory)
        {
            return createNote(videoFilePath, caption, parentNote, millisecondsTillExpiration, FootNoteFileType.Video, subType, extras, taskCategory);
        }

        /// <summary>
        /// A note with a parent is a reply in the parent's conversation. Keys, dates and sender
        /// are set when the note is posted. extras go into rotation, whose low bits are the
        /// priority.
        /// </summary>
        private static Note createNote(string filePath, string caption, Note parentNote, long millisecondsTillExpiration, FootNoteFileType fileType, FootNoteSubType subType, int extras, string taskCategory)
        {
            Note note = new Note();
            note.footNoteFile = filePath;
            note.footNoteName = Path.GetFileName(filePath);
            note.caption = caption;
            note.lifetimeInMillis = millisecondsTillExpiration;
            note.footNoteFileType = (int)fileType;
            note.footNoteSubType = (int)subType;
            note.rotation = extras;
            note.taskCategory = taskCategory;
            if (parentNote != null)
            {
                note.conversationKey = parentNote.conversationKey;
            }
            return note;
        }

        /// <summary>
        /// The accept status of the conversation's original note; Owner when there is none, as
        /// for the author.
        /// </summary>
        public static StatusTypes getConversationAcceptStatus(string conversationKey)
        {
            NoteAcceptStatus noteAcceptStatus = FFNDB.getActiveNoteAcceptStatus(FFNDB.getOriginalNotePrimaryKey(conversationKey));
            return noteAcceptStatus == null ? StatusTypes.Owner : noteAcceptStatus.acceptStatusValue;
        }

        /// <summary>
        /// True once the user has rejected the conversation.
        /// </summary>
        public static bool amIOutOfThisConversation(string conversationKey)
        {
            StatusTypes acceptStatus = getConversationAcceptStatus(conversationKey);
            return acceptStatus == StatusTypes.Rejecting || acceptStatus == StatusTypes.Rejected;
        }

        public static bool hasThisConversationBeenTerminated(string conversationKey)
        {
            return FFNDB.hasThisConversationBeenTerminated(conversationKey);
        }

        /// <summary>
        /// A random key of letters and digits; upperCase limits it to capitals and digits.
        /// </summary>
        public static string GetUniqueKey(int length, bool upperCase)
        {
            string characters = upperCase ? "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789"
                                          : "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            StringBuilder key = new StringBuilder(length);
            for (int i = 0; i < length; i++)
            {
                key.Append(characters[RandomNumberGenerator.GetInt32(characters.Length)]);
            }
            return key.ToString();
        }

        /// <summary>
        /// A hash that is the same in every process (unlike string.GetHashCode).
        /// </summary>
        public static long GetInt64HashCode(string text)
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(text));
            return BitConverter.ToInt64(hash, 0);
        }

        public static string SHA1Token(string text)
        {
            return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
        }
    }
}
