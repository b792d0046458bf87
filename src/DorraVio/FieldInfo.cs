/*
 * Describes one field of a record: its name, data type, source database, sort and file links and
 * picture flag, plus an array of string values reached through the indexer.
 */
namespace DorraVio
{
    public class FieldInfo
    {
        private string[] fieldData;

        /// <summary>
        /// Reads and writes the value array by position, so allocateFieldData must run first and i
        /// must lie from 0 to size minus 1.
        /// </summary>
        public string this[int i]
        {
            get
            {
                return fieldData[i];
            }
            set
            {
                fieldData[i] = value;
            }
        }

        /// <summary>
        /// Replaces any earlier values with a new array of size null entries; DataCount is not set
        /// here and must be kept in step by the caller if needed.
        /// </summary>
        internal void allocateFieldData(int size)
        {
            this.fieldData = new string[size];
        }

        private string dataType;

        private int dataCount;

        private string sortLink;

        private string fieldName;

        private string databaseName;

        private string fileLinkURL;

        private bool isPicture;

        private string thumbnailLinkURL;

        public string DataType { get => dataType; set => dataType = value; }
        public int DataCount { get => dataCount; set => dataCount = value; }
        public string SortLink { get => sortLink; set => sortLink = value; }
        public string FieldName { get => fieldName; set => fieldName = value; }
        public string DatabaseName { get => databaseName; set => databaseName = value; }
        public string FileLinkURL { get => fileLinkURL; set => fileLinkURL = value; }
        public bool IsPicture { get => isPicture; set => isPicture = value; }
        public string ThumbnailLinkURL { get => thumbnailLinkURL; set => thumbnailLinkURL = value; }
    }
}
