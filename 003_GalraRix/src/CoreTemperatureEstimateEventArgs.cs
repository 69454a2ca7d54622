/*
 * Turns a pair of estimated core temperature messages into degrees by joining two data bytes into
 * hundredths.
 */
namespace GalraRix
{
    public sealed class CoreTemperatureEstimateEventArgs : SemMessageEventArgs
    {
        public CoreTemperatureEstimateEventArgs(SemMessage estimatedCoreHigh, SemMessage estimatedCoreLow)
        {
            // Calculate the temperature value
            EstimatedTemp = ((estimatedCoreHigh.Data & 0xFF) << 8) + (estimatedCoreLow.Data & 0xFF);
            // High byte 0x0E and low byte 0x74 give 3700, which is 37.00 degrees; dividing the
            // stored double keeps the fraction.
            EstimatedTemp /= 100;
            MessageInfo = new[] { estimatedCoreHigh, estimatedCoreLow };
        }

        public double EstimatedTemp { get; set; }

        public override string ToString()
        {
            return "EstimatedTemp = " + EstimatedTemp;
        }
    }
}
