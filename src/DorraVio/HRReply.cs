/*
 * Holds one deserialised backend reply and turns its raw field lists into DatabaseRecord objects
 * for the response classes. Records stay as HRField lists until a getter asks for one, so each
 * call to getRecord or toRecord builds a new DatabaseRecord.
 */
using System.Collections.Generic;

namespace DorraVio
{
    /// <summary>
    /// A service reply as the backend sends it (JSON); the response classes read from it.
    /// </summary>
    internal class HRReply
    {
        public int resultCode;
        public string resultText;
        public string resultMessage;
        /// <summary>
        /// Starts empty, so getRecord and record counts still work when the JSON has no records
        /// property.
        /// </summary>
        public List<List<HRField>> records = new List<List<HRField>>();
        public List<HRField> regRecord;
        public string recordID;
        public string editPassword;
        public bool moreRecords;
        public int page;
        public string session;
        public string endpoint;
        public long contentLength;

        internal ResultDetails getResultDetails()
        {
            return new ResultDetails { ResultText = resultText, ResultMessage = resultMessage };
        }

        /// <summary>
        /// Records are numbered from 1; a number outside the reply gives null.
        /// </summary>
        internal DatabaseRecord getRecord(int recordNumber)
        {
            // With three records, numbers 1 to 3 map to indexes 0 to 2, and 0 or 4 gives null.
            return recordNumber >= 1 && recordNumber <= records.Count ? toRecord(records[recordNumber - 1]) : null;
        }

        internal static DatabaseRecord toRecord(List<HRField> fields)
        {
            // A reply without a regRecord reaches here as null, and the caller then gets null
            // instead of an empty record.
            if (fields == null)
            {
                return null;
            }
            DatabaseRecord databaseRecord = new DatabaseRecord(fields.Count);
            foreach (HRField field in fields)
            {
                FieldInfo fieldInfo = new FieldInfo();
                // A field with no values becomes a FieldInfo with DataCount 0, so callers that
                // test DataCount before indexing, such as getDatePosted, read nothing.
                List<string> values = field.values ?? new List<string>();
                fieldInfo.allocateFieldData(values.Count);
                for (int i = 0; i < values.Count; i++)
                {
                    fieldInfo[i] = values[i];
                }
                fieldInfo.FieldName = field.name;
                fieldInfo.DataCount = values.Count;
                fieldInfo.FileLinkURL = field.fileLink;
                fieldInfo.IsPicture = field.isPicture;
                fieldInfo.ThumbnailLinkURL = field.thumbnailLink;
                databaseRecord.add(fieldInfo);
            }
            return databaseRecord;
        }
    }

    /// <summary>
    /// One field of a record as it appears in the JSON; values can hold several entries, which are
    /// copied in order into FieldInfo indexes.
    /// </summary>
    internal class HRField
    {
        public string name;
        public List<string> values;
        public string fileLink;
        public bool isPicture;
        public string thumbnailLink;
    }
}
