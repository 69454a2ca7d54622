using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GalraRix;
using Xunit;

namespace Tests
{
    public class RadioProtocolParserTests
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
        public void EncodedFramesComeBackAndBadChecksumIsDropped()
        {
            byte[] good = Encode("123456", 72.5f, SubjectAlarm.FallDetected | SubjectAlarm.BreathingRateApnea_BeltSensor);
            byte[] bad = Encode("654321", 60f, SubjectAlarm.None);
            bad[bad.Length - 2] ^= 0x01;
            byte[] stream = new byte[] { 0x55 }.Concat(bad).Concat(good).ToArray();

            var received = new List<SemRadioProtocolEventArgs>();
            var parser = new RadioProtocolParser();
            int split = bad.Length + 7;
            parser.Parse(stream, 0, split, received.Add);
            parser.Parse(stream, split, stream.Length - split, received.Add);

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
