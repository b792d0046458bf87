namespace DorraVio
{
    /// <summary>
    /// Reply to an insert or update: the records as stored, with their server keys.
    /// </summary>
    public class HRInsertResponse
    {
        private readonly HRReply reply;

        internal HRInsertResponse(HRReply reply)
        {
            this.reply = reply;
        }

        public int getResultCode() { return reply.resultCode; }

        public ResultDetails getResultDetails() { return reply.getResultDetails(); }

        public DatabaseRecord getInsertData() { return reply.getRecord(1); }

        public DatabaseRecord getRecord(int recordNumber) { return reply.getRecord(recordNumber); }

        /// <summary>
        /// The record's post date in ticks (hsp-dateposted), 0 when nothing was stored.
        /// </summary>
        public long getDatePosted()
        {
            FieldInfo fieldInfo = getInsertData()?.getFieldInfo("hsp-dateposted");
            return fieldInfo != null && fieldInfo.DataCount > 1 ? long.Parse(fieldInfo[1]) : 0;
        }
    }
}
