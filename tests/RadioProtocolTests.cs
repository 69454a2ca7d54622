using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using GalraRix;
using Xunit;

namespace Tests
{
    [Collection("SemDevice")]
    public class RadioProtocolTests
    {
        private static byte[] Encode(string sensorId, float heartRate, SubjectAlarm alarms)
        {
            var args = new SemRadioProtocolEventArgs(3);
            typeof(SemRadioProtocolEventArgs).GetProperty("SensorId").SetValue(args, sensorId);
            typeof(SemRadioProtocolEventArgs).GetProperty("SessionTime").SetValue(args, new DateTime(2021, 3, 5, 14, 7, 9));
            typeof(SemRadioProtocolEventArgs).GetProperty("HeartRate").SetValue(args, (float?)heartRate);
            typeof(SemRadioProtocolEventArgs).GetProperty("SubjectAlarms").SetValue(args, (SubjectAlarm?)alarms);
            typeof(SemRadioProtocolEventArgs).GetProperty("PWI").SetValue(args, (PhysiologicalWelfareIndexType?)PhysiologicalWelfareIndexType.Red);
            return (byte[])typeof(SemRadioProtocolEventArgs).GetMethod("Encode", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(args, null);
        }

        [Fact]
        public void FramesInRadioModeComeBackAsEventsAndABadChecksumIsDropped()
        {
            byte[] good = Encode("123456", 72.5f, SubjectAlarm.FallDetected | SubjectAlarm.BreathingRateApnea_BeltSensor);
            byte[] bad = Encode("654321", 60f, SubjectAlarm.None);
            bad[bad.Length - 2] ^= 0x01;
            byte[] stream = new byte[] { 0x55 }.Concat(bad).Concat(good).ToArray();
            int split = bad.Length + 7;

            var link = SemRelayConnection.CreateConnection(false);
            var sensor = new StandInSensor(link);
            var device = Licensed.Device();
            var received = new List<SemRadioProtocolEventArgs>();
            var heartRate = new ManualResetEventSlim();
            device.RadioProtocolDataReceived += (s, e) => received.Add(e);
            device.HeartRateDataReceived += (s, e) => heartRate.Set();
            try
            {
                device.Start((ISemConnection)link);
                // The start-up clock read runs on the thread pool; it ends before radio mode begins.
                Assert.True(SpinWait.SpinUntil(() => device.SessionInformation.IsRealTimeClockVerified, 3000));
                Assert.True(device.EnableRadioProtocol(true));
                long before = device.TotalBytesReceived;
                link.RelayIn(stream, 0, split);
                Assert.True(SpinWait.SpinUntil(() => device.TotalBytesReceived == before + split, 2000));
                link.RelayIn(stream, split, stream.Length - split);
                Assert.True(SpinWait.SpinUntil(() => device.TotalBytesReceived == before + stream.Length, 2000));

                device.DisableRadioProtocolMode();
                Assert.False(device.IsRadioProtocolEnabled);
                link.RelayIn(SemUtility.EncodeMessageData('h', 700));
                Assert.True(heartRate.Wait(2000));
                Assert.Contains(SemOperatingModeType.EnableRadioProtocolMode, sensor.Commands);
            }
            finally
            {
                device.Stop();
            }

            var args = Assert.Single(received);
            Assert.Equal(3, args.Version);
            Assert.Equal("123456", args.SensorId);
            Assert.Equal(new DateTime(2021, 3, 5, 14, 7, 9), args.SessionTime);
            Assert.Equal(72.5f, args.HeartRate);
            Assert.Equal(SubjectAlarm.FallDetected | SubjectAlarm.BreathingRateApnea_BeltSensor, args.SubjectAlarms);
            Assert.Equal(PhysiologicalWelfareIndexType.Red, args.PWI);
            Assert.Null(args.RespirationRate);
        }
    }
}
