using System;
using System.Reflection;
using System.Runtime.Serialization;
using GalraRix;

// The licence state (SemDevice.License) is static and the stand-in devices are shared: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Tests begin behind the licence check: runs SemDevice's real constructor on an uninitialised
    /// instance and lets only its closing BadLicenseException pass, so the device is set up as a
    /// licensed run would have it, with the extension codes such a licence carries (none unless a
    /// test names them). No licence is made or accepted anywhere.
    /// </summary>
    internal static class Licensed
    {
        public static SemDevice Device(string extensionCodes = "")
        {
            typeof(SDKLicense).GetField("extCode", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(SemDevice.License, extensionCodes);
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
