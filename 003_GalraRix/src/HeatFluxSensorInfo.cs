//--------------------------------------------------------------------------------------------
// File: HeatFluxSensorInfo.cs
//
// Contents: Implementation of the HeatFluxSensorInfo class.
//--------------------------------------------------------------------------------------------

namespace GalraRix
{
    using System;
    using System.Text;
    using System.Runtime.Serialization;

    /// <summary>
    /// A class to hold data returned from one heat-flux sensor probe message.
    /// </summary>
    [Serializable]
    public class HeatFluxSensorInfo : ISerializable
    {
        /// <summary>
        /// Stored as "Version" on serialization and read back without being checked.
        /// </summary>
        private const float _serializationVersion = 1.0f;

        private double sensor1;
        private double sensor2;
        private double thermistorTemp;

        /// <summary> Initializes a new instance of the HeatFluxSensorInfo class.</summary>
        public HeatFluxSensorInfo()
        {
            // -1 marks a reading that has not been set.
            this.Sensor1 = -1;
            this.Sensor2 = -1;
            this.ThermistorTemp = -1;
        }

        /// <summary> Initializes a new instance of the HeatFluxSensorInfo class.</summary>
        /// <param name="info">indicates the serialization information</param>
        /// <param name="context">indicates the serialization context</param>
        protected HeatFluxSensorInfo(SerializationInfo info, StreamingContext context)
        {
            // The stored version is consumed but ignored.
            info.GetSingle("Version");
            this.Sensor1 = info.GetDouble("Sensor1");
            this.Sensor2 = info.GetDouble("Sensor2");
            this.ThermistorTemp = info.GetDouble("ThermistorTemp");
        }

        /// <summary>
        /// Gets or sets a value indicating reading of the first heat flux sensor
        /// </summary>
        public double Sensor1
        {
            get
            {
                return this.sensor1;
            }

            set
            {
                this.sensor1 = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the reading of the second heat flux sensor
        /// </summary>
        public double Sensor2
        {
            get
            {
                return this.sensor2;
            }

            set
            {
                this.sensor2 = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the thermistor's temperature
        /// </summary>
        public double ThermistorTemp
        {
            get
            {
                return this.thermistorTemp;
            }

            set
            {
                this.thermistorTemp = value;
            }
        }

        /// <summary>
        /// Implements the GetObjectData function needed for serialization process
        /// </summary>
        /// <param name="info">indicates the serialization information</param>
        /// <param name="context">indicates the serialization context</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Version", _serializationVersion);
            info.AddValue("Sensor1", this.Sensor1);
            info.AddValue("Sensor2", this.Sensor2);
            info.AddValue("ThermistorTemp", this.ThermistorTemp);
        }

        /// <summary> 
        /// Gets the hashcode for this object.
        /// </summary>
        /// <returns>returns the hashecode for this object.</returns>
        public override int GetHashCode()
        {
            return this.Sensor1.GetHashCode() ^ this.Sensor2.GetHashCode() ^ this.ThermistorTemp.GetHashCode();
        }

        /// <summary> 
        /// Tests this object with the object passed for equality.
        /// </summary>
        /// <param name="obj">the object to test for equality</param>
        /// <returns>returns true if the two are equal </returns>
        public override bool Equals(object obj)
        {
            if (null == (obj as HeatFluxSensorInfo))
            {
                return false;
            }

            HeatFluxSensorInfo t = (HeatFluxSensorInfo)obj;

            // Exact double comparison of all three readings; a NaN in any of them makes the result
            // false.
            return this.Sensor1 == t.Sensor1 && this.Sensor2 == t.Sensor2 && this.ThermistorTemp == t.ThermistorTemp;
        }

        /// <summary> 
        /// Copies values from another instance into our self. </summary>
        /// <param name="s"> HeatFluxSensorInfo to copy from. </param>
        internal void CloneFrom(HeatFluxSensorInfo s)
        {
            this.Sensor1 = s.Sensor1;
            this.Sensor2 = s.Sensor2;
            this.ThermistorTemp = s.ThermistorTemp;
        }

        /// <summary>
        /// Returns a string representation of the class
        /// </summary>
        /// <returns>Returns a string representation of the class</returns>
        public override string ToString()
        {
            StringBuilder msg = new StringBuilder();
            msg.AppendLine("Sensor1=" + this.Sensor1 + " Sensor2=" + this.Sensor2 + " Thermistor=" + this.ThermistorTemp);

            return msg.ToString();
        }
    }
}
