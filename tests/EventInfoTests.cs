using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using GalraRix;
using Xunit;

namespace Tests
{
    public class EventInfoTests
    {
        [Fact]
        public void EqualValuesAreOneKeyInAHashSet()
        {
            Func<AccelerationInfo> accel = () => new AccelerationInfo { MaxVertical = 1.5, MinLateral = -0.25 };
            Func<ActivityCountInfo> counts = () => new ActivityCountInfo { ZeroCrossing = 3, Integration = 40, TimeAbove = 7 };
            Func<HDPMeasurementInfo> hdp = () => new HDPMeasurementInfo { DataType = HDPMeasurementType.Weight, Data = "72.5" };
            Func<SummaryIndicationItem> item = () => new SummaryIndicationItem { TimeStamp = new DateTime(2020, 1, 2), IndicationSet = true, SyncMarker = 5 };

            Assert.Single(new HashSet<object> { accel(), accel() });
            Assert.Single(new HashSet<object> { counts(), counts() });
            Assert.Single(new HashSet<object> { hdp(), hdp() });
            Assert.Single(new HashSet<object> { item(), item() });
        }

        /// <summary>A TemperatureInfo read from a stream that the given version wrote.</summary>
        static TemperatureInfo Load(float version, bool nullBodyCapTable)
        {
            var info = new SerializationInfo(typeof(TemperatureInfo), new FormatterConverter());
            info.AddValue("ver", version);
            info.AddValue("_skinTemperature", 33.5);
            info.AddValue("_heatFlux", new HeatFluxSensorInfo());
            info.AddValue("_ambient", new AmbientTemperatureInfo());
            info.AddValue("_corePill", new Dictionary<int, CorePatchInfo>());
            info.AddValue("_dermalPatch", new Dictionary<int, CorePatchInfo>());
            info.AddValue("_estimatedCore", -1.0);
            if (nullBodyCapTable)
                info.AddValue("_BodyCapCorePill", null);
            return (TemperatureInfo)typeof(TemperatureInfo).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null,
                new[] { typeof(SerializationInfo), typeof(StreamingContext) }, null).Invoke(new object[] { info, new StreamingContext() });
        }

        [Fact]
        public void TemperatureFromAnOlderStreamCanBeReadAndCompared()
        {
            var old = Load(1.1f, false);
            Assert.Null(old.LatestCorePill);
            Assert.Null(old.GetPillById(7));
            Assert.Contains("SKIN TEMPERATURE: 33.5", old.ToString());

            // A 1.2 stream that carries no body-cap table, as one saved again after loading a 1.1 stream.
            var current = new TemperatureInfo { Skin = 33.5 };
            Assert.False(current.Equals(Load(1.2f, true)));
        }

        [Fact]
        public void FirmwareVersionHasATwoDigitMinorBuild()
        {
            var firmware = new FirmwareInfo { MajorRelease = 1, MinorBuild = 1 };
            Assert.Equal(1.01f, firmware.Version);
        }

        [Fact]
        public void RecordedPlethReportsPerfusionColours()
        {
            Func<uint, uint[]> sample = code => new uint[] { 0x800 | 0x12, code << 8 | 0x34 };
            string path = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllBytes(path, new uint[] { 1, 2, 3 }.SelectMany(sample)
                .SelectMany(d => SemUtility.EncodeExtendedMessageData((char)SemMessageSubType.SPO2Pleth, d)).ToArray());

            var device = Licensed.Device();
            var pleth = new List<SemPlethEventArgs>();
            device.PlethDataReceived += (s, e) => pleth.Add(e);
            device.StartAndWait(SemFileConnection.CreateConnection(path));
            device.Stop();

            Assert.Equal(new[] { SemPlethEventArgs.PerfusionState.GreenPerfusion, SemPlethEventArgs.PerfusionState.YellowPerfusion,
                SemPlethEventArgs.PerfusionState.RedPerfusion }, pleth.Select(e => e.Perfusion).ToArray());
            Assert.All(pleth, e => Assert.Equal(0x1234, e.PPG));
        }

        [Fact]
        public void AlarmTextNamesEachAlarm()
        {
            var alarms = new ValnotraAlarms { Subject = SubjectAlarm.HeartRateHigh_BroadComplex | SubjectAlarm.SpO2Low, Sensor = EquipmentAlarm.UncleanMode };
            Assert.Equal("Subject Alarms: HR High Broad Complex, SpO2 Low", alarms.SubjectAlarmsInfo);
            Assert.Equal("Equipment Alarms: Unclean Sensor", alarms.SensorAlarmsInfo);
        }
    }
}
