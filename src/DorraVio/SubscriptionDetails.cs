/*
 * Groups a subscription's plan, account status, balance, daily rate and usage and storage
 * restrictions. Money amounts are kept as strings, so RemainingDaysActive is the only numeric
 * member.
 */
namespace DorraVio
{
    public class SubscriptionDetails
    {
	    private string servicePlan;
	    private string accountStatus;
	    /// <summary>
	    /// Whole days as an int, 0 until set, while every string member starts as null.
	    /// </summary>
	    private int remainingDaysActive;
	    private string currentAccountBalance;
	    private string dailyRate;
	    private string usageRestrictions;
        private string recordStorageRestriction;

        public string ServicePlan { get => servicePlan; set => servicePlan = value; }
        public string AccountStatus { get => accountStatus; set => accountStatus = value; }
        public int RemainingDaysActive { get => remainingDaysActive; set => remainingDaysActive = value; }
        public string CurrentAccountBalance { get => currentAccountBalance; set => currentAccountBalance = value; }
        public string DailyRate { get => dailyRate; set => dailyRate = value; }
        public string UsageRestrictions { get => usageRestrictions; set => usageRestrictions = value; }
        public string RecordStorageRestriction { get => recordStorageRestriction; set => recordStorageRestriction = value; }
    }
}
