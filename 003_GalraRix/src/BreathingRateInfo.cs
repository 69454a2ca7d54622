/*
 * Holds three breathing rates per minute, each -1.0 until set, and round-trips them through
 * ISerializable under fixed keys with a format version. Equals compares the three doubles exactly,
 * and GetHashCode XORs the hashes of those same three values, so equal objects hash alike.
 * CloneFrom copies all three rates from another instance into this one, updating an existing
 * object in place rather than creating a new one.
 */
using System;
using System.Text;
using System.Runtime.Serialization;

namespace GalraRix
{
	/// <summary>
	/// Summary description for BreathingRateInfo.
	/// 
    /// Breathing rate information, calculated from belt stretch sensor, ECG signal analysis, and electrical impedance measurement. 
	/// </summary>
    [Serializable()]
    public class BreathingRateInfo : ISerializable
    {
        private const float _serializationVersion = 1F;
        // breathing rate in #/min
        private double _beltSensorRate;
        private double _ECGDerivedRate;
        private double _impedanceRate;

        public BreathingRateInfo()
        {
            // -1.0 means not available
            BeltSensorRate = -1.0;
            ECGDerivedRate = -1.0;
            ImpedanceRate = -1.0;
        }


        /// <summary>
        /// Key names must stay identical to those in GetObjectData, or deserialization throws on
        /// the key it cannot find.
        /// </summary>
        protected BreathingRateInfo(SerializationInfo info, StreamingContext context) {
            float sv = info.GetSingle("ver");
            BeltSensorRate = info.GetDouble("BeltSensorRate");
            ECGDerivedRate = info.GetDouble("ECGDerivedRate");
            ImpedanceRate = info.GetDouble("ImpedanceRate");
        }

        public double BeltSensorRate
        {
            get { return _beltSensorRate; }
            set { _beltSensorRate = value; }
        }

        public double ECGDerivedRate
        {
            get { return _ECGDerivedRate; }
            set { _ECGDerivedRate = value; }
        }

        public double ImpedanceRate
        {
            get { return _impedanceRate; }
            set { _impedanceRate = value; }
        }


        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ver", _serializationVersion);       // serialization format version
            info.AddValue("BeltSensorRate", BeltSensorRate);
            info.AddValue("ECGDerivedRate", ECGDerivedRate);
            info.AddValue("ImpedanceRate", ImpedanceRate);
        }

        /// <summary>
        /// The hash is taken from the three rates Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            return BeltSensorRate.GetHashCode() ^ ECGDerivedRate.GetHashCode() ^ ImpedanceRate.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            BreathingRateInfo p2 = obj as BreathingRateInfo;
            if (p2 == null)
                return false;
            // Exact comparison: 12.0 and 12.0000001 are unequal, while two instances whose rates
            // are all still -1.0 are equal.
            return (this.BeltSensorRate == p2.BeltSensorRate) &&
                    (this.ECGDerivedRate == p2.ECGDerivedRate) &&
                    (this.ImpedanceRate == p2.ImpedanceRate);
        }

        /// <summary>
        /// Overwrites every rate of this instance with the values from s; a null s throws
        /// NullReferenceException on the first read.
        /// </summary>
        internal void CloneFrom(BreathingRateInfo s)
        {
            this.BeltSensorRate = s.BeltSensorRate;
            this.ECGDerivedRate = s.ECGDerivedRate;
            this.ImpedanceRate = s.ImpedanceRate;
        }


        public override string ToString()
        {
            var sb = new StringBuilder();

            // AppendLine ends the text with a newline, unlike the single-line ToString output of
            // the other types.
            sb.AppendLine("Breathing rates: belt= " + BeltSensorRate + ", ECG= " + ECGDerivedRate + ", impedance= " + ImpedanceRate);

            return sb.ToString();
        }

    }
}
