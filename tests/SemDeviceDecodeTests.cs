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

        [Fact]
        public void RecordedFileRaisesItsEventsAndSummaries()
        {
            string path = WriteRecording(
                ('{', 2345), ('}', 1),                        // sensor id 1 << 12 | 2345
                ('e', 612), ('c', 400),             // ECG pair, sequence 0
                ('e', (1 << 10) | 620), ('c', 410), // sequence 1
                ('v', 100), ('l', 4096 - 50), ('w', 256),      // accelerometer
                ('f', 1234),                                   // belt
                ('t', 365),                                    // skin 36.5
                ('h', 700), ('h', 725));                       // heart rate: the first summary is held back

            var device = Licensed.Device();
            device.EnableSummaryData = true;
            var ecg = new List<ECGSemMessageEventArgs>();
            var accel = new List<AccelerometerSemMessageEventArgs>();
            var belt = new List<ushort>();
            var rates = new List<double>();
            var summaries = new List<SemSummaryInfo>();
            string sensorId = null;
            device.ECGDataReceived += (s, e) => ecg.Add(e);
            device.AccelerometerDataReceived += (s, e) => accel.Add(e);
            device.BeltSensorDataReceived += (s, e) => belt.Add(e.BeltSensor);
            device.HeartRateDataReceived += (s, e) => rates.Add(e.BeatsPerMinute);
            device.SensorIdDataReceived += (s, e) => sensorId = e.SensorId;
            device.SummaryDataUpdated += (s, e) => summaries.Add(e.Summary);

            device.StartAndWait(SemFileConnection.CreateConnection(path));
            device.Stop();

            Assert.Equal("6441", sensorId);
            Assert.Equal(new[] { 612, 620 }, ecg.Select(e => (int)e.LeadOneRaw));
            Assert.Equal(new[] { 400, 410 }, ecg.Select(e => (int)e.LeadTwoRaw));
            Assert.Equal(new[] { 0, 1 }, ecg.Select(e => (int)e.SequenceNumber));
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
