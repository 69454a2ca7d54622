/*
 * Stores three ambient temperature readings in °C, from an IR sensor and two thermistors, and
 * serializes them through ISerializable. The serialized form carries a version so that data
 * written before the second thermistor existed can still be read. ThermistorTop and
 * ThermistorBottom only alias Thermistor1 and Thermistor2. Equals and GetHashCode use all three
 * readings.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

namespace GalraRix
{
    /// <summary>
    ///  An ambient temperature measurement from the device in °C.
    /// </summary>
    [Serializable()]
    public class AmbientTemperatureInfo : System.Runtime.Serialization.ISerializable
    {
        /// <summary>
        /// Version 1.1 writes the "thermistor-2" key, and the deserializing constructor checks for
        /// a version of at least 1.1 before reading it.
        /// </summary>
        private const float _serializationVersion = 1.1f;

        private double _ir;
        private double _thermistor1;
        private double _thermistor2;

        public AmbientTemperatureInfo()
        {
            // Each reading starts at -1 in the default constructor only.
            IR = -1;
            Thermistor1 = -1;
            Thermistor2 = -1;
        }

        protected AmbientTemperatureInfo(SerializationInfo info, StreamingContext context)
        {
            // The stored version decides which keys are present in the data.
            float version = info.GetSingle("version"); // could switch on different versions for backward compatibility

            IR = info.GetDouble("ir");
            Thermistor1 = info.GetDouble("thermistor-1");
            // For data written at version 1.0, Thermistor2 is not read and keeps the field default
            // of 0.0, not -1, because this constructor does not run the default constructor.
            if (version >= 1.1f) // ThermistorBottom added in version 1.1.
            {
                Thermistor2 = info.GetDouble("thermistor-2");
            }
        }

        public double IR
        {
            get { return (_ir); }
            set { _ir = value; }
        }

        public double Thermistor1
        {
            get { return (_thermistor1); }
            set { _thermistor1 = value; }
        }

        public double Thermistor2
        {
            get { return (_thermistor2); }
            set { _thermistor2 = value; }
        }

        // Assumption - thermistor 1 is always at the top.
        public double ThermistorTop { get { return (Thermistor1); } set { Thermistor1 = value; } }

        // Assumption - thermistor 2 is always at the bottom.
        public double ThermistorBottom { get { return (Thermistor2); } set { Thermistor2 = value; } }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("version", _serializationVersion);

            info.AddValue("ir", IR);
            info.AddValue("thermistor-1", Thermistor1);
            info.AddValue("thermistor-2", Thermistor2);
        }

        public override int GetHashCode()
        {
            // Combines the three double hashes by XOR, so readings that match Equals share a hash.
            return (IR.GetHashCode() ^ Thermistor1.GetHashCode() ^ Thermistor2.GetHashCode());
        }

        public override bool Equals(object obj)
        {
            AmbientTemperatureInfo other = obj as AmbientTemperatureInfo;

            if (other == null)
            {
                return (false);
            }

            // Doubles are compared exactly with ==, so 21.0 and 21.000001 count as different.
            return (this.IR == other.IR &&
                    this.Thermistor1 == other.Thermistor1 &&
                    this.Thermistor2 == other.Thermistor2);
        }

        /// <summary>
        /// Overwrites this instance in place, so every holder of the reference sees the copied
        /// readings.
        /// </summary>
        internal void CloneFrom(AmbientTemperatureInfo s)
        {
            this.IR = s.IR;
            this.Thermistor1 = s.Thermistor1;
            this.Thermistor2 = s.Thermistor2;
        }

        /// <summary>
        /// Returns a string representation of this instance.
        /// </summary>
        /// <returns> A new string instance representing the object state.</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // All three readings go on one line, and AppendLine adds a trailing newline.
            sb.AppendLine("IR: " + IR + " Thermistor-1: " + Thermistor1 + " Thermistor-2: " + Thermistor2);

            return (sb.ToString());
        }
    }
}
