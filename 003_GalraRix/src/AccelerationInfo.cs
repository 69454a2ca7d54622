/*
 * Keeps the highest and lowest G value seen on the vertical, lateral and longitudinal axes, and
 * lets them travel through .NET serialization. GetObjectData writes a version number and the six
 * extents under fixed string keys, and the protected constructor reads the same keys back, so the
 * two must change together. Equals and GetHashCode compare by the six values, CloneFrom copies
 * them into an existing instance, and ToString prints one line per axis.
 */
using System;
using System.Text;
using System.Runtime.Serialization;

namespace GalraRix
{
    /// <summary>
    /// Marking the class [Serializable] and implementing ISerializable makes the formatter call
    /// GetObjectData and the protected constructor instead of copying the fields directly.
    /// </summary>
    [Serializable]
    public class AccelerationInfo : ISerializable
    {
        #region Fields (7)

        private double _maxVerticalG = 0.0;
        private double _minVerticalG = 0.0;

        private double _maxLateralG = 0.0;
        private double _minLateralG = 0.0;

        private double _maxLongitudinalG = 0.0;
        private double _minLongitudinalG = 0.0;

        /// <summary>
        /// Change this when we need to revise the user properties
        /// </summary>
        private const float _serializationVersion = 1.0F;

        #endregion Fields

        #region Properties (6)

        public double MaxVertical
        {
            get { return _maxVerticalG; }
            set { _maxVerticalG = value; }
        }

        public double MinVertical
        {
            get { return _minVerticalG; }
            set { _minVerticalG = value; }
        }

        public double MaxLateral
        {
            get { return _maxLateralG; }
            set { _maxLateralG = value; }
        }

        public double MinLateral
        {
            get { return _minLateralG; }
            set { _minLateralG = value; }
        }

        public double MaxLongitudinal
        {
            get { return _maxLongitudinalG; }
            set { _maxLongitudinalG = value; }
        }

        public double MinLongitudinal
        {
            get { return _minLongitudinalG; }
            set { _minLongitudinalG = value; }
        }

        #endregion Properties

        #region Methods (7)

        public AccelerationInfo()
        {
            // Chained assignment runs right to left, so each setter receives 0.0, the same value
            // as the field initializers.
            MaxVertical = MinVertical = MaxLateral = MinLateral = MaxLongitudinal = MinLongitudinal = 0.0;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The version is written first, as a float, and the deserializing constructor reads it
            // back under the same key.
            info.AddValue("SerializationVersion_Data", _serializationVersion);

            info.AddValue("MaxVertical_Data", this.MaxVertical);
            info.AddValue("MinVertical_Data", this.MinVertical);
            info.AddValue("MaxLateral_Data", this.MaxLateral);
            info.AddValue("MinLateral_Data", this.MinLateral);
            info.AddValue("MaxLongitudinal_Data", this.MaxLongitudinal);
            info.AddValue("MinLongitudinal_Data", this.MinLongitudinal);
        }
        /// <summary>
        /// The hash is taken from the six extents Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            // The six hashes are combined with XOR, so equal instances get equal hashes because
            // Equals tests the same six values.
            return MaxVertical.GetHashCode() ^ MinVertical.GetHashCode() ^ MaxLateral.GetHashCode() ^
                MinLateral.GetHashCode() ^ MaxLongitudinal.GetHashCode() ^ MinLongitudinal.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            AccelerationInfo ai = obj as AccelerationInfo;
            if (ai == null)
                return false;

            // Doubles are compared exactly, so extents of 1.0 and 1.0000001 make two instances
            // unequal.
            return this.MaxVertical == ai.MaxVertical &&
                this.MinVertical == ai.MinVertical &&
                this.MaxLateral == ai.MaxLateral &&
                this.MinLateral == ai.MinLateral &&
                this.MaxLongitudinal == ai.MaxLongitudinal &&
                this.MinLongitudinal == ai.MinLongitudinal;
        }

        /// <summary>
        /// The formatter calls this constructor when deserializing, and if a key written by
        /// GetObjectData is not present, the matching Get call throws a SerializationException.
        /// </summary>
        protected AccelerationInfo(SerializationInfo info, StreamingContext context)
        {
            float v = info.GetSingle("SerializationVersion_Data");

            MaxVertical = info.GetDouble("MaxVertical_Data");
            MinVertical = info.GetDouble("MinVertical_Data");

            MaxLateral = info.GetDouble("MaxLateral_Data");
            MinLateral = info.GetDouble("MinLateral_Data");

            MaxLongitudinal = info.GetDouble("MaxLongitudinal_Data");
            MinLongitudinal = info.GetDouble("MinLongitudinal_Data");
        }

        /// <summary>
        /// Overwrites all six extents on this instance with those of s, and a null s throws a
        /// NullReferenceException at the first read.
        /// </summary>
        internal void CloneFrom(AccelerationInfo s)
        {
            this.MaxVertical = s.MaxVertical;
            this.MinVertical = s.MinVertical;

            this.MaxLateral = s.MaxLateral;
            this.MinLateral = s.MinLateral;

            this.MaxLongitudinal = s.MaxLongitudinal;
            this.MinLongitudinal = s.MinLongitudinal;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Each axis gets its own line ending in a newline, so a vertical max of 1.5 and min of
            // -0.5 gives "Vertical Max/Min=1.5/-0.5G".
            sb.AppendLine("Vertical Max/Min=" + this.MaxVertical + "/" + this.MinVertical + "G");
            sb.AppendLine("Lateral Max/Min=" + this.MaxLateral + "/" + this.MinLateral + "G");
            sb.AppendLine("Longitudinal Max/Min=" + this.MaxLongitudinal + "/" + this.MinLongitudinal + "G");

            return sb.ToString();
        }

        #endregion Methods
    }
}
