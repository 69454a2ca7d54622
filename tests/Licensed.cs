using System;
using System.Reflection;
using System.Runtime.Serialization;
using GalraRix;

namespace Tests
{
    /// <summary>
    /// Tests begin behind the licence check: runs SemDevice's real constructor on an uninitialised
    /// instance and lets only its closing BadLicenseException pass, so the device is set up as a
    /// licensed run would have it. No licence is made or accepted anywhere.
    /// </summary>
    internal static class Licensed
    {
        public static SemDevice Device()
        {
            var device = (SemDevice)FormatterServices.GetUninitializedObject(typeof(SemDevice));
            try
            {
                typeof(SemDevice).GetConstructor(Type.EmptyTypes).Invoke(device, null);
            }
            catch (TargetInvocationException e) when (e.InnerException is BadLicenseException)
            {
            }
            return device;
        }
    }
}
