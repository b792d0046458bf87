namespace DorraVio
{
    /// <summary>
    /// Reply of the push service, handed to a PushRequestDelegate; nothing in the app reads it.
    /// </summary>
    public class HRPushServiceResponse
    {
    }
}
