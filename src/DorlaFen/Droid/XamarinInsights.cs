/*
 * Declares an internal class holding one constant string, ApiKey.
 */
namespace DorlaFen.Droid
{
    internal class XamarinInsights
    {
        public const string ApiKey = "YOUR_INSIGHTS_API_KEY";
    }
}
