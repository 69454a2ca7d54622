using System;

namespace GalraRix
{
    /// <summary>
    /// Thrown when the licence code (or a licensed extension) is not valid.
    /// </summary>
    public class BadLicenseException : Exception
    {
        public BadLicenseException()
        {
        }

        public BadLicenseException(string message) : base(message)
        {
        }
    }
}
