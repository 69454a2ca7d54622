using System;

namespace GalraRix
{
    /// <summary>
    /// Wraps a logger failure when SemDevice.LogThrowExceptions is set.
    /// </summary>
    public class LoggingException : Exception
    {
        public LoggingException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
