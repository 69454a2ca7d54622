using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using GalraRix;
using Lanratia.DongleExtension;
using LanratiaLifeMonitorUI;

/// <summary>
/// Does the host's part for the plug-in: licence, scan (with the dialog), channel set-up,
/// sampling, status, close, and decodes a recorded SEM file. Usage: LanratiaLifeMonitorExample
/// [licence code [sensor address [SEM file]]], or LANRATIA_LICENCE_CODE, LANRATIA_SENSOR and
/// LANRATIA_SEM_FILE in the environment.
/// </summary>
static unsafe class Program
{
    static int Main(string[] args)
    {
        SemDevice.License.LicenseCode = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("LANRATIA_LICENCE_CODE") ?? "";
        try
        {
            string semFile = args.Length > 2 ? args[2] : Environment.GetEnvironmentVariable("LANRATIA_SEM_FILE");
            if (semFile != null)
            {
                using (var decoder = new SEMFileDecoder(new[] { semFile }, null))
                {
                    decoder.PadSEMStreamData();
                    Console.WriteLine("{0}: {1} ECG samples", semFile, decoder.GetSEMData()->ECGOne.Count);
                }
            }

            // The receiver's dialog belongs to this thread, which runs its messages while waiting.
            var receiver = LanratiaLifeMonitorBackgroundReceiver.Instance;
            string sensor = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("LANRATIA_SENSOR");
            if (sensor != null)
                LanratiaDongleManager.Instance.AddBluetoothConnectableDevice(new LanratiaBluetoothSensorInfo(sensor));
            receiver.Scan();
            for (int i = 0; i < 600 && receiver.Monitors.Count == 0; i++, Thread.Sleep(100))
                Application.DoEvents();
            LanratiaLifeMonitor monitor = receiver.Monitors.Values.FirstOrDefault();
            if (monitor == null)
            {
                Console.WriteLine("No LifeMonitor found.");
                LanratiaDongleManager.Instance.Terminate();
                return 1;
            }

            double interval;
            for (int channel = 0; channel < 16; channel++)
                monitor.SetChannelEnabled(channel, LanratiaLifeMonitor.GetSamplingInterval(channel, &interval) && monitor.SetChannelSamplingInterval(channel, interval));
            monitor.StartSampling();
            var buffer = new int[4096];
            for (int second = 0; second < 5; second++)
            {
                Thread.Sleep(1000);
                // One call per enabled channel, an empty one ending the samples, then the queued
                // messages as text; false ends the cycle. Unwritten ints keep int.MinValue.
                for (int call = 0; ; call++)
                {
                    for (int i = 0; i < buffer.Length; i++)
                        buffer[i] = int.MinValue;
                    fixed (int* p = buffer)
                    {
                        if (!monitor.ReadLine((sbyte*)p, buffer.Length * 4, 1000))
                            break;
                        if (call < 16)
                            Console.WriteLine("channel {0}: {1}", call, string.Join(" ", buffer.TakeWhile(v => v != int.MinValue)));
                        else if (call > 16)
                            Console.WriteLine("message: {0}", new string((sbyte*)p));
                    }
                }
            }
            monitor.StopSampling();

            int percent;
            Console.WriteLine("connected: {0}, failed: {1}, battery: {2}", monitor.IsConnected(), monitor.IsFailed(), monitor.GetBatteryPercentage(&percent) ? percent + " %" : "unknown");
            if (monitor.IsFailed())
                Console.WriteLine("last error: {0}", monitor.GetLastError());
            monitor.Dispose();
            LanratiaDongleManager.Instance.Terminate();
            return 0;
        }
        catch (BadLicenseException e)
        {
            Console.WriteLine(e);
            return 2;
        }
    }
}
