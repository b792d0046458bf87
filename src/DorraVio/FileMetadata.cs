namespace DorraVio
{
    /// <summary>
    /// Result code 9 means the record has no stored file yet.
    /// </summary>
    public class FileMetadata
    {
        private long contentLength;
        private int resultCode;

        public long ContentLength { get => contentLength; set => contentLength = value; }
        public int ResultCode { get => resultCode; set => resultCode = value; }
    }
}
