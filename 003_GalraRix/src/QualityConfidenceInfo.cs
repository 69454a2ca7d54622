/*
 * Holds seven quality and confidence values for ECG, belt, EDR, impedance, PWI, breathing rate and
 * heart rate, all starting at -1. It round-trips through ISerializable: GetObjectData writes a
 * version number and each value under a string key, and the protected constructor reads them back
 * by the same keys. Equals and GetHashCode both cover all seven values, and CloneFrom copies them
 * from another instance in place.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

namespace GalraRix
{
    [Serializable]
    public class QualityConfidenceInfo : ISerializable
    {
        private const float _serializationVersion = 1f;
        private double _ECGQuality;
        private double _ECGQuality_BeltMetric;
        private double _EDRQuality;

        private double _ImpedanceQuality;
        private double _PWIConfidence;
        private double _BreathingRatetConfidence;
        private double _HeartRateConfidence;

        public QualityConfidenceInfo()
        {
            // In this chained assignment the belt and EDR fields are set directly and the other
            // two through their properties, all to -1.
            ECGQuality = _ECGQuality_BeltMetric = _EDRQuality = ImpedanceQuality = -1;
            PWIConfidence = -1;
            BreathingRateConfidence = -1;
            HeartRateConfidence = -1;
        }

        /// <summary>
        /// The formatter calls this when deserializing. Every key read here must have been written
        /// by GetObjectData, because GetDouble throws a SerializationException for a missing key,
        /// so renaming a key on only one side makes deserialization fail.
        /// </summary>
        protected QualityConfidenceInfo(SerializationInfo info, StreamingContext context)
        {
            float ver = info.GetSingle("Version"); // ignore warning
            ECGQuality = info.GetDouble("ECGQuality");
            // The belt value travels under the key "ECGQuality_BeltMetric", not under its property
            // name BeltQuality.
            _ECGQuality_BeltMetric = info.GetDouble("ECGQuality_BeltMetric");
            _EDRQuality = info.GetDouble("EDRQuality");
            _ImpedanceQuality = info.GetDouble("ImpedanceQuality");
            _PWIConfidence = info.GetDouble("PWIConfidence");
            _BreathingRatetConfidence = info.GetDouble("BreathingRateConfidence");
            _HeartRateConfidence = info.GetDouble("HeartRateConfidence");
        }

        public double ECGQuality
        {
            get { return _ECGQuality; }
            set { _ECGQuality = value; }
        }

        public double BeltQuality
        {
            get { return _ECGQuality_BeltMetric; }
            set { _ECGQuality_BeltMetric = value; }
        }

        public double EDRQuality
        {
            get { return _EDRQuality; }
            set { _EDRQuality = value; }
        }

        public double ImpedanceQuality
        {
            get { return _ImpedanceQuality; }
            set { _ImpedanceQuality = value; }
        }

        public double PWIConfidence
        {
            get { return _PWIConfidence; }
            set { _PWIConfidence = value; }
        }

        public double BreathingRateConfidence
        {
            get { return _BreathingRatetConfidence; }
            set { _BreathingRatetConfidence = value; }
        }

        public double HeartRateConfidence
        {
            get { return _HeartRateConfidence; }
            set { _HeartRateConfidence = value; }
        }

        #region ISerializable Members

        /// <summary>
        /// Values are looked up by name when read, so the order of these AddValue calls need not
        /// match the constructor's order of reads.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Version", _serializationVersion);
            info.AddValue("ECGQuality", ECGQuality);
            info.AddValue("ECGQuality_BeltMetric", BeltQuality);
            info.AddValue("EDRQuality", EDRQuality);
            info.AddValue("PWIConfidence", PWIConfidence);
            info.AddValue("ImpedanceQuality", ImpedanceQuality);
            info.AddValue("BreathingRateConfidence", BreathingRateConfidence);
            info.AddValue("HeartRateConfidence", HeartRateConfidence);
        }

        #endregion

        /// <summary>
        /// The hash is taken from the seven values Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            // XOR ignores order, so swapping two values between fields yields the same hash, while
            // Equals still tells such instances apart.
            return ECGQuality.GetHashCode() ^ BeltQuality.GetHashCode() ^ EDRQuality.GetHashCode() ^
                   PWIConfidence.GetHashCode() ^ ImpedanceQuality.GetHashCode() ^
                   BreathingRateConfidence.GetHashCode() ^ HeartRateConfidence.GetHashCode();
        }

        /// <summary>
        /// Returns false for null or for an object that is not a QualityConfidenceInfo. Otherwise
        /// it compares all seven doubles with ==, so two instances that differ in any one value are
        /// unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            QualityConfidenceInfo rhs = obj as QualityConfidenceInfo;
            if (rhs == null)
                return false;

            return ECGQuality == rhs.ECGQuality &&
                   BeltQuality == rhs.BeltQuality &&
                   EDRQuality == rhs.EDRQuality &&
                   PWIConfidence == rhs.PWIConfidence &&
                   ImpedanceQuality == rhs.ImpedanceQuality &&
                   BreathingRateConfidence == rhs.BreathingRateConfidence &&
                   HeartRateConfidence == rhs.HeartRateConfidence;
        }

        /// <summary>
        /// Overwrites all seven values of this instance with those of s through the properties; a
        /// null s throws a NullReferenceException.
        /// </summary>
        internal void CloneFrom(QualityConfidenceInfo s)
        {
            ECGQuality = s.ECGQuality;
            BeltQuality = s.BeltQuality;
            EDRQuality = s.EDRQuality;
            PWIConfidence = s.PWIConfidence;
            ImpedanceQuality = s.ImpedanceQuality;
            BreathingRateConfidence = s.BreathingRateConfidence;
            HeartRateConfidence = s.HeartRateConfidence;
        }

        /// <summary>
        /// Produces two lines, each ending with a newline from AppendLine: the four quality values
        /// first, then the three confidence values.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("ECGQuality = " + ECGQuality + ", ECGQuality_BeltMetric = " + BeltQuality +
                          ", EDRQuality= " + EDRQuality + ", ImpedanceQuality= " + ImpedanceQuality);
            sb.AppendLine("PWIConfidence = " + PWIConfidence + ", BreathingRateConfidence = " +
                          BreathingRateConfidence + ", HeartRateConfidence = " + HeartRateConfidence);
            return sb.ToString();
        }
    }
}
