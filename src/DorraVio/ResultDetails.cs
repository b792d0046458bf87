/*
 * Text and message of a service reply, copied out of HRReply by each response's getResultDetails.
 */
namespace DorraVio
{
    public class ResultDetails
    {
        private string resultText;
        private string resultMessage;

        public string ResultText { get => resultText; set => resultText = value; }
        public string ResultMessage { get => resultMessage; set => resultMessage = value; }
    }
}
