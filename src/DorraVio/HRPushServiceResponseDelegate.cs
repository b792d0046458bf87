/*
 * Declares a callback type receiving one HRPushServiceResponse argument.
 */
namespace DorraVio
{
	public delegate void PushRequestDelegate(HRPushServiceResponse hrPushServiceResponse);
}
