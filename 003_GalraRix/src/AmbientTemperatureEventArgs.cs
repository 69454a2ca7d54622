using System;

namespace GalraRix
{
    /// <summary>
    ///  Stores Ambient temperature readings from the SEM device.
    /// </summary>
    public sealed class AmbientTemperatureEventArgs : SemMessageEventArgs
    {
        private double _temperature;
        private TempType _tempType;

        /// <summary>
        ///  Enum for identifying the source type of the temperature reading.
        /// </summary>
        public enum TempType
        {
            Thermistor1,
            Thermistor2,
            IRThermometer
        }

        public AmbientTemperatureEventArgs(SemMessage ambientTemp)
        {
            // An unmatched sub-type leaves SourceType at its default, Thermistor1.
            switch (ambientTemp.SubMessage)
            {
                case SemMessageSubType.AmbientTemperatureTopThermistor:
                    SourceType = TempType.Thermistor1;
                    break;
                case SemMessageSubType.AmbientTemperatureBottomThermister:
                    SourceType = TempType.Thermistor2;
                    break;
                case SemMessageSubType.AmbientTemperatureIR:
                    SourceType = TempType.IRThermometer;
                    break;
                default:
                    break;
            }

            // Data is read as a 12-bit signed value in tenths of a degree: 0xFF6 is -10, so -1.0.
            TemperatureDeg = SemUtility.DecodeTwosComplement(ambientTemp.Data, 12) / 10.0;

            MessageInfo = new SemMessage[] { ambientTemp };
        }

        public double TemperatureDeg { get { return (_temperature); } set { _temperature = value; } }

        public TempType SourceType { get { return (_tempType); } set { _tempType = value; } }

        /// <summary>
        /// Returns a string representation of the AmbientTemperatureEventArgs instance. 
        /// </summary>
        /// <returns>A new string instance representing the object state.</returns>
        public override string ToString()
        {
            return ("Ambient Temperature (" + SourceType + "): " + TemperatureDeg);
        }
    }
}
