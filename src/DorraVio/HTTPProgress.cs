namespace DorraVio
{
    /// <summary>
    /// Progress of a file download; TotalBytesToProcess is -1 when the server sends no length.
    /// </summary>
    public class HTTPProgress
    {
        private long totalBytesProcessed;
        private long totalBytesToProcess;

        public long TotalBytesProcessed { get => totalBytesProcessed; set => totalBytesProcessed = value; }
        public long TotalBytesToProcess { get => totalBytesToProcess; set => totalBytesToProcess = value; }
    }
}
