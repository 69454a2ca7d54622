/*
 * Builds a predicted core temperature from two SemMessages, using the low byte of each as the high
 * and low bytes of a 16-bit value in hundredths of a degree.
 */
namespace GalraRix
{
    public sealed class PredictedCoreTemperatureEventArgs : SemMessageEventArgs
    {
        private double _tempdeg;

        public PredictedCoreTemperatureEventArgs(SemMessage tempHigh, SemMessage tempLow)
        {
            // For example, high Data 14 and low Data 116 give 14*256+116 = 3700, which becomes
            // 37.0 after the division below; results range from 0 to 655.35.
            TemperatureDeg = (tempHigh.Data & 0xFF)*256 + (tempLow.Data & 0xFF);
            TemperatureDeg /= 100.0f;
            MessageInfo = new[] {tempHigh, tempLow};
        }

        public double TemperatureDeg
        {
            get { return _tempdeg; }
            set { _tempdeg = value; }
        }

        public override string ToString()
        {
            return "PredictedCoreTemperature = " + TemperatureDeg;
        }
    }
}
