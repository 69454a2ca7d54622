using System;

namespace GalraRix
{
    public sealed class FaultEventArgs : SemMessageEventArgs
    {
        #region Members
        SensorFaultType _sensorFaultType;
        GeneralFaultType _generalFaultType;

        /// <summary>
        /// Bit flags; several sensor faults can be set at once and must fit in the low 11 bits.
        /// </summary>
        [Flags]
        public enum SensorFaultType
        {
            None = 0,
            BatteryVoltageHigh = 1,
            TemperatureSensor = 2,
            LeadOffSensor = 4,
            CannedDataMode = 8,
            LateralAccelerometer = 0x10,
            VerticalAccelerometer = 0x20,
            LongitudinalAccelerometer = 0x40,
            BeltOff = 0x80,
            CrystalFrequency = 0x100,
            LeadOffAmber = 0x200,
            LeadOffRed = 0x400
        }

        public enum GeneralFaultType
        {
            None = 0,
            ECGSensorBufferOverflow = 1,
            AccelerometerBufferOverflow = 2,
            ImpedanceRespirationBufferOverflow = 3,
            BeltRespirationBufferOverflow = 4,
            MultipleECGSensorBufferOverflows = 5,
            // The low three bits, read as single flags by the summary's BufferOverflow alarm.
            BufferUnderflow = 1,
            BufferOverflow = 2,
            OxygenFirmwareCorrupt = 4
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Accept the fault status line from the sensor. This should
        /// be a single line of the type @"^2,510,18:00:20,0,514,2,998;";
        /// </summary>
        public FaultEventArgs(SemMessage msg)
        {
            // The bit value 2048 signifies that the fault type is "sensor" rather
            // than "general"; the lower 11 bits then hold the sensor fault flags
            if ((msg.Data & 0x800) == 0x800)
            {
                // Masking to 0x7FF drops the selector bit 0x800 and anything above it before the
                // cast.
                int data = msg.Data & 0x7FF;
                SensorFault = (SensorFaultType)data;
            }
            else
            {
                // The general fault is a plain code, not flags; only one of SensorFault and
                // GeneralFault is set per message, and the other stays None.
                GeneralFault = (GeneralFaultType)msg.Data;
            }

            MessageInfo = new SemMessage[] { msg };
        }

        #endregion

        #region Properties
        public SensorFaultType SensorFault
        {
            get { return _sensorFaultType; }
            set { _sensorFaultType = value; }
        }

        public GeneralFaultType GeneralFault
        {
            get { return _generalFaultType; }
            set { _generalFaultType = value; }
        }
        #endregion

        public override string ToString()
        {
            return "SENSOR FAULT: " + this.SensorFault + "\nGENERAL FAULT: " + this.GeneralFault;
        }
    }
}
