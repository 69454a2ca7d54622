using System;
using System.IO;
using System.Linq;
using System.Reflection;
using GalraRix;
using Xunit;

namespace Tests
{
    public class SemFileDecoderTests
    {
        /// <summary>
        /// The decoder as a licensed run has it: its constructor runs up to the SemDevice it makes,
        /// then its own set-up lines are completed here (a licensed device, the handlers these tests
        /// read, each file decoded in turn).
        /// </summary>
        static SEMFileDecoder Decoder(params string[] files)
        {
            var decoder = Licensed.Construct<SEMFileDecoder>(files, null);
            SemDevice device = Licensed.Device();
            Set(decoder, "mSEMDecoder", device);
            device.ECGDataReceived += Handler<ECGSemMessageEventArgs>(decoder, "OnECGDataReceived");
            device.CoreTemperatureDataReceived += Handler<CorePatchTemperatureEventArgs>(decoder, "OnPillTemperatureDataReceived");
            foreach (string file in files)
            {
                Set(decoder, "mSEMFileConnection", SemFileConnection.CreateConnection(file));
                decoder.StartSEMStream();
                decoder.CloseSEMStream();
            }
            return decoder;
        }

        static void Set(SEMFileDecoder decoder, string field, object value) =>
            typeof(SEMFileDecoder).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(decoder, value);

        static EventHandler<T> Handler<T>(SEMFileDecoder decoder, string method) =>
            (EventHandler<T>)Delegate.CreateDelegate(typeof(EventHandler<T>), decoder, method);

        static (char, uint)[] Ecg(int from, int to) =>
            Enumerable.Range(from, to - from).SelectMany(i => new[] { ('e', (uint)i % 1024), ('c', (uint)(i + 500) % 1024) }).ToArray();

        static (char, uint)[] Pill(uint hundredths) => new[] { ('s', 7u), ('y', 2048 | hundredths >> 8), ('y', hundredths & 0xFF) };

        [Fact]
        public unsafe void FilesDecodeInTurnAndPadToTheEcgTimeBase()
        {
            // A 1 Hz pill temperature in the first file, 256 ECG samples apart: it comes with ECG
            // sample 99, then 355.
            string first = SemDeviceDecodeTests.WriteRecording(Ecg(0, 100).Concat(Pill(3700)).Concat(Ecg(100, 356)).Concat(Pill(3750)).Concat(Ecg(356, 600)).ToArray());
            string second = SemDeviceDecodeTests.WriteRecording(Ecg(600, 620));
            SEMFileDecoder decoder = Decoder(first, second);

            decoder.PadSEMStreamData();
            SemChannelData* data = decoder.GetSEMData();

            Assert.Equal(Enumerable.Range(0, 620).Select(i => (double)(i % 1024)), Samples(data->ECGOne));
            Assert.Equal(Enumerable.Range(0, 620).Select(i => (double)((i + 500) % 1024)), Samples(data->ECGTwo));
            Assert.Equal(Enumerable.Repeat(double.NaN, 99).Concat(Enumerable.Repeat(37.0, 256)).Concat(Enumerable.Repeat(37.5, 265)), Samples(data->PillTemp));
            decoder.Dispose();
            Assert.True(decoder.GetSEMData() == null && decoder.mSEMLowAccData == null);
        }

        [Fact]
        public unsafe void BloodPressurePadsFromItsMeasurementTimeOnTheSemClock()
        {
            // The reading arrives one second after the first ECG sample and was measured as it arrived.
            SEMFileDecoder decoder = Decoder(SemDeviceDecodeTests.WriteRecording(Ecg(0, 600)));
            var firstEcg = (DateTime)typeof(SEMFileDecoder).GetField("mFirstECGSampleTime", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(decoder);
            var reading = new HdpDataEventArgs("HD:2026-12-13 10:00:00.000:2026-12-13 10:00:00.000:BP1:3:120:4:80:5:93:", firstEcg.AddSeconds(1));
            Handler<HdpDataEventArgs>(decoder, "OnHdpAncillaryTimeDataReceived")(null, reading);
            Handler<HdpDataEventArgs>(decoder, "OnHdpAncillaryDataReceived")(null, reading);

            decoder.PadSEMStreamData();

            Assert.Equal(Enumerable.Repeat(double.NaN, 256).Concat(Enumerable.Repeat(120.0, 344)), Samples(decoder.GetSEMData()->SysBP));
            decoder.Dispose();
        }

        [Fact]
        public void MissingFileIsRejectedByTheDecoder()
        {
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sem");
            // CreateConnection gives null for it, which StartSEMStream's StartAndWait refuses.
            Assert.Equal("Static connections do not support automatic blocking.", Assert.Throws<ArgumentException>(() => Decoder(missing)).Message);
        }

        static unsafe double[] Samples(SemChannelArray channel) =>
            Enumerable.Range(0, channel.Count).Select(i => channel.Samples[i]).ToArray();
    }
}
