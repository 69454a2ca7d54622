using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using GalraRix;

// The licence state (SemDevice.License) is static and the stand-in devices are shared: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Tests begin behind the licence check: runs a guarded type's real constructor on an
    /// uninitialised instance and lets only the licence check's BadLicenseException pass. SemDevice
    /// checks last, so its device is set up as a licensed run would have it, with the extension
    /// codes such a licence carries (none unless a test names them); callers of Construct complete
    /// what a constructor skipped after the check. No licence is made or accepted anywhere.
    /// </summary>
    internal static class Licensed
    {
        public static SemDevice Device(string extensionCodes = "")
        {
            typeof(SDKLicense).GetField("extCode", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(SemDevice.License, extensionCodes);
            return Construct<SemDevice>();
        }

        public static T Construct<T>(params object[] args)
        {
            var obj = (T)FormatterServices.GetUninitializedObject(typeof(T));
            try
            {
                typeof(T).GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                    .First(c => c.GetParameters().Length == args.Length).Invoke(obj, args);
            }
            catch (TargetInvocationException e) when (e.InnerException is BadLicenseException)
            {
            }
            return obj;
        }
    }
}
