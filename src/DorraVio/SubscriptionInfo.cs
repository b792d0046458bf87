/*
 * Pairs a logged-in status with a subscription status, both as strings that nothing here
 * validates.
 */
namespace DorraVio
{
    public class SubscriptionInfo
    {
        private string loggedInStatus;
        private string subscriptionStatus;

        public string LoggedInStatus { get => loggedInStatus; set => loggedInStatus = value; }
        public string SubscriptionStatus { get => subscriptionStatus; set => subscriptionStatus = value; }
    }
}
