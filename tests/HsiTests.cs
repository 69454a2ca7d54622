using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalraRix;
using Xunit;

namespace Tests
{
    // One collection with the other SemDevice tests here: they share the licence's extension code.
    [Collection("SemDevice")]
    public class HsiTests
    {
        [Fact]
        public void RisingHeartRateRaisesTheCoreTemperatureEstimateAndAResetStartsItOver()
        {
            Assert.Throws<BadLicenseException>(() => Licensed.Device().EnableHSI = true);
            Assert.Throws<ArgumentOutOfRangeException>(() => SemDevice.SetHSIAlgorithmVersion(5));

            // Sensor id, the sensor's clock, then one second each: synchronisation counter,
            // heart rate confidence 100 %, heart rate rising from 120 bpm by 0.2 bpm a second.
            var start = new DateTime(2024, 6, 7, 13, 45, 30);
            var recording = new List<byte[]>
            {
                SemUtility.EncodeMessageData('{', 2345), SemUtility.EncodeMessageData('}', 1),
                SemUtility.EncodeExtendedMessageData('(', (uint)(start.Hour | start.Minute << 5)),
                SemUtility.EncodeExtendedMessageData(')', (uint)(start.Second | start.Day << 6)),
                SemUtility.EncodeExtendedMessageData('*', (uint)(start.Month | (start.Year - 2000) << 4)),
            };
            for (uint second = 0; second < 300; second++)
            {
                recording.Add(SemUtility.EncodeExtendedMessageData('E', second));
                recording.Add(SemUtility.EncodeMessageData('g', 100));
                recording.Add(SemUtility.EncodeMessageData('h', 1200 + 2 * second));
            }
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, recording.SelectMany(m => m).ToArray());

            var device = Licensed.Device("[HSI[HSIReliabilityTester[");
            device.EnableSummaryData = true;
            device.EnableHSI = true;
            var estimates = new List<double>();
            var summaries = new List<SemSummaryInfo>();
            var states = new List<HSIStateFlags>();
            int resetAt = -1, startTemperatureAsked = 0;
            device.HSIDataReceived += (s, e) => estimates.Add(e.Data.CoreTemperatureEstimate.Value);
            device.HSIStateChanged += (s, e) => states.Add(e.Flags);
            device.CTEResetTemperature += (s, e) => startTemperatureAsked++;
            device.SummaryDataUpdated += (s, e) =>
            {
                summaries.Add(e.Summary);
                if (estimates.Count == 3 && resetAt < 0)
                {
                    device.ResetHSIAlgorithm();
                    resetAt = summaries.Count;
                }
            };

            device.StartAndWait(SemFileConnection.CreateConnection(path));
            device.Stop();

            Assert.True(37.1 < estimates[0] && estimates[0] < estimates[1] && estimates[1] < estimates[2], string.Join(" ", estimates));
            Assert.Contains(HSIStateFlags.Reset | HSIStateFlags.Explicit, states);
            Assert.Equal(2, startTemperatureAsked);
            Assert.Equal(37.1, summaries[0].HSI.EstimatedCoreStartTemperature, 2);
            Assert.Equal(-1, summaries[0].HSI.EstimatedCoreTemperature);
            Assert.Equal(summaries[0].HSI, summaries[resetAt].HSI);
        }
    }
}
