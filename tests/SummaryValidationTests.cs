using GalraRix;
using Xunit;

namespace Tests
{
    public class SummaryValidationTests
    {
        [Fact]
        public void HandedOutCloneKeepsItsValuesAndLowHeartRateConfidenceIsAWarning()
        {
            // SemDevice hands subscribers a clone of the running summary, which then keeps changing.
            var running = new SemSummaryInfo { IsSessionTimeVerified = true };
            running.HeartRate.ECGRate = 72;
            running.QualityConfidence.BreathingRateConfidence = 90;
            running.QualityConfidence.HeartRateConfidence = 50;
            var handedOut = running.CreateClone();

            running.Alarms.Sensor |= EquipmentAlarm.LeadOff;
            running.QualityConfidence.HeartRateConfidence = 95;

            var validator = new ValnotraDefaultDataValidator();
            Assert.Equal(ValnotraDataValidatorStatus.HRDataWarning, validator.Validate(handedOut));
            Assert.Equal(ValnotraDataValidatorStatus.Invalid, validator.Validate(running));
        }

        [Fact]
        public void StatusTextNamesOnlyTheWarningsSet()
        {
            Assert.Equal("Invalid: Low Heart Rate Confidence Warning",
                (ValnotraDataValidatorStatus.Invalid | ValnotraDataValidatorStatus.HRDataWarning).ToFriendlyString());
            Assert.Equal("Invalid", ValnotraDataValidatorStatus.Invalid.ToFriendlyString());
        }
    }
}
