/*
 * Wraps a key-delete reply and exposes only its result code and a ResultDetails built from that
 * reply.
 */
namespace DorraVio
{
    public class HRDeleteResponse
    {
        private readonly HRReply reply;

        internal HRDeleteResponse(HRReply reply)
        {
            this.reply = reply;
        }

        public int getResultCode() { return reply.resultCode; }

        public ResultDetails getResultDetails() { return reply.getResultDetails(); }
    }
}
