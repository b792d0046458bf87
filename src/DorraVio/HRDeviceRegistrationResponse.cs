namespace DorraVio
{
    public class HRDeviceRegistrationResponse
    {
        private readonly HRReply reply;

        internal HRDeviceRegistrationResponse(HRReply reply)
        {
            this.reply = reply;
        }

        public int getResultCode() { return reply.resultCode; }

        public ResultDetails getResultDetails() { return reply.getResultDetails(); }

        /// <summary>
        /// The SNS platform endpoint ARN made for the device token.
        /// </summary>
        public string getSNSDeviceEndpoint() { return reply.endpoint; }
    }
}
