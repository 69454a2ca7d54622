using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using GalraRix;
using Lanratia.DongleExtension;

namespace Tests
{
    /// <summary>
    /// Test helper for the App tests: sets up the stand-in USB dongles (stubs/siusbxp) through their
    /// environment setting, with a SEM recording of 500 ECG pairs, and builds dongle managers behind
    /// the licence check.
    /// </summary>
    static class AppStandIn
    {
        public static readonly byte[] Recording;

        static AppStandIn()
        {
            string path = SemDeviceDecodeTests.WriteRecording(Enumerable.Range(0, 500)
                .SelectMany(i => new[] { ('e', (uint)((i & 3) << 10 | 512 + i % 100)), ('c', (uint)((i & 12) << 8 | 512)) }).ToArray());
            Recording = File.ReadAllBytes(path);
            Environment.SetEnvironmentVariable("SIUSBXP_RECORDING", path);
            Environment.SetEnvironmentVariable("SIUSBXP_DONGLES", "DNG-A,DNG-B");
            Environment.SetEnvironmentVariable("SIUSBXP_SENSORS",
                "DNG-A|00:07:80:00:00:01|LANRATIA 1;DNG-B|00:07:80:00:00:02|LANRATIA 2;DNG-B|00:07:80:00:00:03|PHONE 3");
        }

        /// <summary>
        /// The manager as a licensed run has it: its constructor runs up to the licence check,
        /// then its own set-up lines are completed here; it becomes LanratiaDongleManager.Instance.
        /// </summary>
        public static LanratiaDongleManager NewManager()
        {
            var manager = Licensed.Construct<LanratiaDongleManager>(5000, SemConnectionAcceptancePolicy.Reject);
            manager.DefaultAcceptancePolicy = SemConnectionAcceptancePolicy.Reject;
            manager.PollFrequency = 250;
            manager.PollRetryFrequency = 5000;
            Set(manager, "sensors", new List<LanratiaBluetoothSensorInfo>());
            foreach (string name in new[] { "sensorLock", "pollLock", "sessions", "retryTimes", "acceptedPorts", "rejectedPorts" })
                Set(manager, name, Activator.CreateInstance(Field(name).FieldType));
            Field("instance").SetValue(null, manager);
            return LanratiaDongleManager.Instance;
        }

        public static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 200; i++, Thread.Sleep(50))
            {
                try { if (condition()) return true; } catch (InvalidOperationException) { }
            }
            return false;
        }

        public static FieldInfo Field(string name) =>
            typeof(LanratiaDongleManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);

        static void Set(object target, string name, object value) => Field(name).SetValue(target, value);
    }
}
