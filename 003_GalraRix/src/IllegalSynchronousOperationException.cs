using System;

namespace GalraRix
{
    /// <summary>
    /// Thrown when a request is made in a mode that does not allow it.
    /// </summary>
    public class IllegalSynchronousOperationException : Exception
    {
        public IllegalSynchronousOperationException(string message) : base(message)
        {
        }
    }
}
