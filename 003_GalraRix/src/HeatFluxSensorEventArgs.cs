//--------------------------------------------------------------------------------------------
// File: HeatFluxSensorEventArgs.cs
//
// Contents: Implementation of the HeatFluxSensorEventArgs class.
//--------------------------------------------------------------------------------------------

namespace GalraRix
{
    /// <summary>
    /// Contains event handler data for the heat flux sensor parser
    /// </summary>
    public sealed class HeatFluxSensorEventArgs : SemMessageEventArgs
    {
        private int readingWm2;
        private short sensorNumber;

        /// <summary>
        /// Initializes a new instance of the HeatFluxSensorEventArgs class
        /// </summary>
        /// <param name="msg">The message received to parse</param>
        public HeatFluxSensorEventArgs(SemMessage msg)
        {
            // Data carries an offset of 1000, so a raw 1250 gives 250 W/m2 and a raw 900 gives
            // -100.
            this.Reading_Wm2 = (msg.Data - 1000);
            // Any sub-type other than HeatFluxSensor1 is reported as sensor 2.
            this.SensorNumber = (msg.SubMessage == SemMessageSubType.HeatFluxSensor1) ? (short)1 : (short)2;

            this.MessageInfo = new SemMessage[] { msg };
        }

        /// <summary>
        /// Gets or sets the reading in watts per square meter
        /// </summary>
        public int Reading_Wm2
        {
            get
            {
                return this.readingWm2;
            }

            set
            {
                this.readingWm2 = value;
            }
        }

        /// <summary>
        /// Gets or sets the sensor number
        /// </summary>
        public short SensorNumber
        {
            get
            {
                return this.sensorNumber;
            }

            set
            {
                this.sensorNumber = value;
            }
        }

        /// <summary>
        /// Returns a string representation for the GalraRix.HeatFluxSensorEventArgs class
        /// </summary>
        /// <returns>Returns a string representation for the GalraRix.HeatFluxSensorEventArgs class</returns>
        public override string ToString()
        {
            return "Heat Flux Sensor=" + this.Reading_Wm2 + "(W/m2) Sensor=" + this.SensorNumber;
        }
    }
}
