using System.Collections.Specialized;
using System.Threading.Tasks;

namespace DorraVio
{
    /// <summary>
    /// One page of a search reply. Records are numbered from 1 to getRecordCountInfo().RecordCount.
    /// </summary>
    public class HRSearchResponse
    {
        private readonly HotRiot hotRiot;
        private readonly string searchName;
        private readonly NameValueCollection searchCriteria;
        private readonly HRReply reply;

        internal HRSearchResponse(HotRiot hotRiot, string searchName, NameValueCollection searchCriteria, HRReply reply)
        {
            this.hotRiot = hotRiot;
            this.searchName = searchName;
            this.searchCriteria = searchCriteria;
            this.reply = reply;
        }

        public int getResultCode() { return reply.resultCode; }

        public ResultDetails getResultDetails() { return reply.getResultDetails(); }

        public RecordCountDetails getRecordCountInfo() { return new RecordCountDetails { RecordCount = reply.records.Count }; }

        public DatabaseRecord getRecord() { return reply.getRecord(1); }

        public DatabaseRecord getRecord(int recordNumber) { return reply.getRecord(recordNumber); }

        /// <summary>
        /// The registration record of the user a login search signed in.
        /// </summary>
        public DatabaseRecord getRegRecord() { return HRReply.toRecord(reply.regRecord); }

        public bool moreRecords() { return reply.moreRecords; }

        public Task<HRSearchResponse> getNextPage() { return hotRiot.submitSearch(searchName, searchCriteria, reply.page + 1); }

        /// <summary>
        /// Record ID and edit password of the first record, as submitUpdateRecord takes them.
        /// </summary>
        public string getRecordID() { return reply.recordID; }

        public string getEditRecordPassword() { return reply.editPassword; }
    }
}
