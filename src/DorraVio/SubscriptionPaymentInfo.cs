/*
 * Records one payment: amount, service plan, processor, transaction ID, date and currency. All are
 * strings, so amounts and dates carry no numeric or date type here, and each is null until set.
 */
namespace DorraVio
{
    public class SubscriptionPaymentInfo
    {
	    private string paymentAmount;
	    private string servicePlan;
	    private string paymentProcessor;
	    private string transactionID;
	    private string transactionDate;
        private string currency;

        public string PaymentAmount { get => paymentAmount; set => paymentAmount = value; }
        public string ServicePlan { get => servicePlan; set => servicePlan = value; }
        public string PaymentProcessor { get => paymentProcessor; set => paymentProcessor = value; }
        public string TransactionID { get => transactionID; set => transactionID = value; }
        public string TransactionDate { get => transactionDate; set => transactionDate = value; }
        public string Currency { get => currency; set => currency = value; }
    }
}
