namespace DorlaFen.Droid
{
    /// <summary>
    /// Processing codes of a server response (HRResponse.processingCode); an int constant, as callers
    /// compare it with and without a cast.
    /// </summary>
    public static class ProcessingCode
    {
        public const int Success = 0;
    }

    public enum HotRiotCodes { Success = ProcessingCode.Success };

    /// <summary>
    /// The extras flags passed with a new note; None is the 0 the API passes itself.
    /// </summary>
    public enum TaskHandling { None = 0 };
}
