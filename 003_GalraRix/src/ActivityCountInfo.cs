/*
 * Holds three integer accelerometer counts and carries them through .NET's ISerializable
 * mechanism. GetObjectData writes a version number plus the keys "zero-crossing", "integration"
 * and "time-above", and the protected constructor reads the same keys back. Equals and GetHashCode
 * both use all three counts, so instances can serve as dictionary keys. CloneFrom overwrites an
 * existing instance in place.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

namespace GalraRix
{
    /// <summary>
    ///  A collections of measurement from an accelerometer. Care must be taken
    ///  to ensure all fields roughly are measurements from the same time.
    /// </summary>
    [Serializable()]
    public class ActivityCountInfo : System.Runtime.Serialization.ISerializable
    {
        /// <summary>
        /// Written on serialization but not acted on when reading, so a change to the keys also
        /// needs version handling in the deserializing constructor.
        /// </summary>
        private const float _serializationVersion = 1.0f;

        private int _zeroCrossing;
        private int _integration;
        private int _timeAbove;

        public ActivityCountInfo()
        {
            // Each count starts at -1, not 0, so a fresh instance differs from one holding real
            // zero counts.
            ZeroCrossing = -1;
            Integration = -1;
            TimeAbove = -1;
        }

        protected ActivityCountInfo(SerializationInfo info, StreamingContext context)
        {
            // The value is read and discarded, but GetSingle still throws if the "version" key is
            // absent.
            info.GetSingle("version"); // could switch on different versions for backward compatibility

            // These keys must match those in GetObjectData exactly, and GetInt32 throws when a key
            // is missing.
            ZeroCrossing = info.GetInt32("zero-crossing");
            Integration = info.GetInt32("integration");
            TimeAbove = info.GetInt32("time-above");
        }

        /// <summary>
        ///  The ActivityCount 'Zero Crossing' measurement in counts.
        /// </summary>
        public int ZeroCrossing
        {
            get { return (_zeroCrossing); }
            set { _zeroCrossing = value; }
        }

        /// <summary>
        ///  The ActivityCount 'Integration' measurement in counts.
        /// </summary>
        public int Integration
        {
            get { return (_integration); }
            set { _integration = value; }
        }

        /// <summary>
        ///  The ActivityCount 'TimeAbove' measurement in counts.
        /// </summary>
        public int TimeAbove
        {
            get { return (_timeAbove); }
            set { _timeAbove = value; }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("version", _serializationVersion);

            info.AddValue("zero-crossing", ZeroCrossing);
            info.AddValue("integration", Integration);
            info.AddValue("time-above", TimeAbove);
        }

        public override int GetHashCode()
        {
            // XOR keeps equal objects on equal hashes, but order is lost: counts (1, 2, 3) and (3,
            // 2, 1) both hash to 0.
            return (Integration ^ ZeroCrossing ^ TimeAbove);
        }

        public override bool Equals(object obj)
        {
            // The as cast also accepts derived types, so a subclass instance with the same three
            // counts compares equal.
            ActivityCountInfo other = obj as ActivityCountInfo;

            if (other == null)
            {
                return (false);
            }

            return (this.Integration == other.Integration &&
                    this.ZeroCrossing == other.ZeroCrossing &&
                    this.TimeAbove == other.TimeAbove);
        }

        /// <summary>
        /// Copies into this instance, so other references to it see the new values; a null argument
        /// throws NullReferenceException.
        /// </summary>
        internal void CloneFrom(ActivityCountInfo s)
        {
            this.Integration = s.Integration;
            this.ZeroCrossing = s.ZeroCrossing;
            this.TimeAbove = s.TimeAbove;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // AppendLine ends every line with a newline, including the last.
            sb.AppendLine("Zero-Crossing:   " + ZeroCrossing);
            sb.AppendLine("Integration:     " + Integration);
            sb.AppendLine("Time-Above:      " + TimeAbove);

            return (sb.ToString());
        }
    }
}
