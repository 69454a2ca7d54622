using System;
using System.Linq;
using GalraRix;
using Xunit;

namespace Tests
{
    [Collection("SemDevice")]
    public class LiveSensorTests
    {
        [Fact]
        public void ModesAreSetAndReadBackAndAnUnansweredRequestGivesNull()
        {
            var link = SemRelayConnection.CreateConnection(false);
            var sensor = new StandInSensor(link);
            var device = Licensed.Device();
            try
            {
                device.Start((ISemConnection)link);
                DateTime? clock = device.GetRealTimeClock();
                Assert.InRange(clock.Value, DateTime.UtcNow.AddSeconds(-5), DateTime.UtcNow.AddSeconds(5));
                Assert.True(device.SessionInformation.IsRealTimeClockVerified);

                Assert.Equal(0, device.GetOperatingMode(SemOperatingModeType.ReportExternal2V7PSU));
                device.SetOperatingMode(SemOperatingModeType.TurnOnExternal2V7PSU);
                Assert.Equal(1, device.GetOperatingMode(SemOperatingModeType.ReportExternal2V7PSU));
                Assert.True(device.SetCalibrationParameter(SemCalibrationParameterType.HRHighThreshold, 190, SemOperatingModeType.ReportHRHighThreshold, 0));
                device.CreateEventMarker();
                device.Reboot(true);
                Assert.Equal(new[] { SemOperatingModeType.AbortPowerOnSelfTest, SemOperatingModeType.UARTOutputSuppressionOff, SemOperatingModeType.DisableRadioProtocolMode },
                    sensor.Commands.Take(3).ToArray());
                Assert.Contains(SemOperatingModeType.SendEventMarker, sensor.Commands);
                Assert.Contains(SemOperatingModeType.SoftRestart, sensor.Commands);

                sensor.Answering = false;
                device.OperationModeResponseTimeout = 200;
                Assert.Null(device.GetOperatingMode(SemOperatingModeType.ReportHRLowThreshold));
            }
            finally
            {
                device.Stop();
            }
        }
    }
}
