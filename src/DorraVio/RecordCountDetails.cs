namespace DorraVio
{
    /// <summary>
    /// The number of records in one page of a search reply.
    /// </summary>
    public class RecordCountDetails
    {
        private int recordCount;

        public int RecordCount { get => recordCount; set => recordCount = value; }
    }
}
