using System;

namespace GalraRix
{
    public sealed class CorePatchTemperatureEventArgs : SemMessageEventArgs
    {
        private double _temperatureDeg;
        private ushort _serialNumber;
        private TempType _sourceType;
        public enum TempType
        {
            CorePill,
            DermalPatch,
        }
        public CorePatchTemperatureEventArgs(SemMessage serialNumber, SemMessage tempHigh, SemMessage tempLow)
        {
            // Only a CoreTemperature high byte marks a pill; any other message type is treated as
            // a dermal patch.
            SourceType = tempHigh.Message == SemMessageType.CoreTemperature ? TempType.CorePill : TempType.DermalPatch;
            // Serial Number of CorePill Sensor
            SerialNumber = serialNumber.Data;
            // Calculate the temperature value
            TemperatureDeg = (tempHigh.Data & 0xFF) * 256 + (tempLow.Data & 0xFF);
            // 0x7FFF (32767) is the no-reading marker and becomes -1.00 after the divide below.
            if (TemperatureDeg == Int16.MaxValue)
                TemperatureDeg = -100;
            // Raw value is hundredths of a degree: high 0x0E, low 0x74 gives 3700, which is 37.00.
            TemperatureDeg /= 100;
            // Order of the source frames is serial number, high byte, low byte.
            MessageInfo = new[] { serialNumber, tempHigh, tempLow };
        }
        /// <summary>
        /// Temperate in celsius
        /// </summary>
        public double TemperatureDeg
        {
            get { return _temperatureDeg; }
            set { _temperatureDeg = value; }
        }
        /// <summary>
        ///unique 20bit core sensor id 
        /// </summary>
        public ushort SerialNumber
        {
            get { return _serialNumber; }
            set { _serialNumber = value; }
        }
        /// <summary>
        /// Common property between CT and HR, Core5.0 CorePill use the 0x07, while DP use the 0x97 PatchDataSubframe;
        /// </summary>
        public TempType SourceType
        {
            get { return _sourceType; }
            set { _sourceType = value; }
        }

        /// <summary>
        /// For Debugging
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "Type = " + SourceType + " Temperature = " + TemperatureDeg +
                " SerialNumber = " + SerialNumber;
        }

    }
}
