using System;

namespace DorraVio
{
    /// <summary>
    /// Every failure of a service call. The kind of failure is kept in Data["exceptionType"].
    /// </summary>
    public class HotRiotException : Exception
    {
        public HotRiotException(string exceptionType) : this(exceptionType, null) { }

        public HotRiotException(string exceptionType, Exception innerException)
            : base(innerException != null ? innerException.Message : exceptionType, innerException)
        {
            Data["exceptionType"] = exceptionType;
        }
    }
}
