using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalraRix;
using Xunit;

namespace Tests
{
    public class SemDeviceDecodeTests
    {
        /// <summary>A SEM recording built with the SDK's own encoders.</summary>
        internal static string WriteRecording(params (char type, uint data)[] messages)
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, messages.SelectMany(m => SemUtility.EncodeMessageData(m.type, m.data)).ToArray());
            return path;
        }

        /// <summary>An ECG pair: lead one carries sequence bits 0-1, lead two bits 2-3.</summary>
        static (char, uint)[] Ecg(int sequence, uint leadOne, uint leadTwo) =>
            new[] { ('e', (uint)(sequence & 3) << 10 | leadOne), ('c', (uint)(sequence >> 2) << 10 | leadTwo) };

        [Fact]
        public void RecordedFileRaisesItsEventsAndSummaries()
        {
            string path = WriteRecording(new[] {
                new[] { ('{', 2345u), ('}', 1u) },              // sensor id 1 << 12 | 2345
                Ecg(14, 612, 400), Ecg(15, 620, 410),          // ECG pairs: the sequence wraps 15 -> 0,
                Ecg(0, 630, 420), Ecg(2, 640, 430),            // then sequence 1 is missing
                new[] { ('v', 100u), ('l', 4096u - 50), ('w', 256u) }, // accelerometer
                new[] { ('f', 1234u) },                         // belt
                new[] { ('t', 365u) },                          // skin 36.5
                new[] { ('h', 700u), ('h', 725u) },             // heart rate: the first summary is held back
            }.SelectMany(m => m).ToArray());

            var device = Licensed.Device();
            device.EnableSummaryData = true;
            var ecg = new List<ECGSemMessageEventArgs>();
            var accel = new List<AccelerometerSemMessageEventArgs>();
            var belt = new List<ushort>();
            var rates = new List<double>();
            var summaries = new List<SemSummaryInfo>();
            var integrity = new List<(SemDataIntegrityEventArgs.IntegrityReason, int)>();
            string sensorId = null;
            device.ECGDataReceived += (s, e) => ecg.Add(e);
            device.AccelerometerDataReceived += (s, e) => accel.Add(e);
            device.BeltSensorDataReceived += (s, e) => belt.Add(e.BeltSensor);
            device.HeartRateDataReceived += (s, e) => rates.Add(e.BeatsPerMinute);
            device.SensorIdDataReceived += (s, e) => sensorId = e.SensorId;
            device.DataIntegrityChanged += (s, e) => integrity.Add((e.Reason, ecg.Count));
            device.SummaryDataUpdated += (s, e) => summaries.Add(e.Summary);

            device.StartAndWait(SemFileConnection.CreateConnection(path));
            device.Stop();

            Assert.Equal("6441", sensorId);
            Assert.Equal(new[] { 612, 620, 630, 640 }, ecg.Select(e => (int)e.LeadOneRaw));
            Assert.Equal(new[] { 400, 410, 420, 430 }, ecg.Select(e => (int)e.LeadTwoRaw));
            Assert.Equal(new[] { 14, 15, 0, 2 }, ecg.Select(e => (int)e.SequenceNumber));
            // The drop is reported with the fourth frame (sequence 2), not at the wrap.
            Assert.Equal((SemDataIntegrityEventArgs.IntegrityReason.DropFine, 3), Assert.Single(integrity));
            Assert.Equal(100 * 3.9, accel.Single().Vertical_mG, 3);
            Assert.Equal(-50 * 3.9, accel.Single().Lateral_mG, 3);
            Assert.Equal(new ushort[] { 1234 }, belt);
            Assert.Equal(new[] { 70.0, 72.5 }, rates);
            var summary = summaries.Single();
            Assert.Equal(72.5, summary.HeartRate.ECGRate);
            Assert.Equal(36.5, summary.Temperature.Skin, 3);
            Assert.Equal("6441", summary.SensorId);
        }
    }
}
