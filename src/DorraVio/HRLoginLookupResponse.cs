/*
 * Wraps a lost-login reply and exposes only its result code and the text and message in
 * ResultDetails.
 */
namespace DorraVio
{
    public class HRLoginLookupResponse
    {
        private readonly HRReply reply;

        internal HRLoginLookupResponse(HRReply reply)
        {
            this.reply = reply;
        }

        public int getResultCode() { return reply.resultCode; }

        public ResultDetails getResultDetails() { return reply.getResultDetails(); }
    }
}
