using System;
using System.Runtime.Serialization;

namespace GalraRix {
    /// <summary>
    /// HSI properties
    /// </summary>
    [Serializable]
    public class HSIInfo : ISerializable {
        private const float _serializationVersion = 1.5f;
        public HSIInfo() {
            Reset(-1);
        }

        #region Serialization constructor

        /// <summary>
        /// Custom serialization constructor
        /// </summary>
        protected HSIInfo(SerializationInfo info, StreamingContext context) {
            // Format version written by GetObjectData; each later field is read only when the
            // stored version is new enough, so older streams still load.
            var version = info.GetSingle("Version");
            HSI = info.GetDouble("HSI");
            EstimatedHSI = info.GetDouble("estHSI");
            PredictedHSI = info.GetDouble("predHSI");
            EstimatedPredictedHSI = info.GetDouble("estPredHSI");
            EstimatedCoreTemperature = info.GetDouble("estTc");
            AlgVersion = info.GetInt16("AlgVersion");
            PredictionTimeInMinutes = info.GetInt16("predTimeInMinutes");
            // Streams older than 1.1 keep DataAgeInSeconds at its default of 0, not the -1 that
            // Reset sets.
            if (version >= 1.1f) {
                DataAgeInSeconds = info.GetInt16("dataAgeInSeconds");
            }
            if (version >= 1.2f) {
                var serialId = info.GetInt16("iIdPill");
                // A negative stored short is clamped to 0 before the cast, so it never wraps into
                // a huge uint.
                CorePillSerialId = (uint)(serialId >= 0 ? serialId : 0);
            }
            if (version >= 1.3f) {
                EstimatedCoreStartTemperature = info.GetDouble("estTp");
            }
            // The short field holds short.MaxValue for ids above 9999, so a value above 9999 here
            // means the full id was written to "iIdPillLong"; e.g. id 123456 is stored as 32767
            // plus 123456.
            if (version >= 1.4f && CorePillSerialId > 9999) {
                CorePillSerialId = info.GetUInt32("iIdPillLong");
            }
            // Only 1.5 streams carry CTEFlags; older ones leave it at None.
            if (version >= _serializationVersion) {
                CTEFlags = (CTEStateFlags) info.GetUInt32("CTEFlags");
            }
        }

        #endregion

        /// <summary>
        /// Passive Core Error HSI -  !! Normal/save range 0 - 20 C !!
        /// </summary>
        public double HSI { get; set; }

        /// <summary>
        /// Transducer disconnected HSI - chest/adhesive issue - !! safe range 0 - 20 C !!
        /// </summary>
        public double EstimatedHSI { get; set; }

        /// <summary>
        /// Scaled value - no warning checks
        /// </summary>
        public double PredictedHSI { get; set; }

        /// <summary>
        /// Transducer disconnected scaled HSI - no warning checks
        /// </summary>
        public double EstimatedPredictedHSI { get; set; }

        /// <summary>
        /// Algorithm version
        /// </summary>
        public short AlgVersion { get; set; }

        /// <summary>
        /// Core pill serial id. Either last seen or current Core pill, depends on context
        /// </summary>
        public uint CorePillSerialId { get; set; }

        /// <summary>
        /// Data age in seconds when transducer is disconnected
        /// </summary>
        public short DataAgeInSeconds { get; set; }

        /// <summary>
        /// Detector status: Predict time available in minutes. Off by >= 240.
        /// </summary>
        public short PredictionTimeInMinutes { get; set; }

        /// <summary>
        /// Estimated Core temperature in case of an error
        /// </summary>
        public double EstimatedCoreTemperature { get; set; }

        /// <summary>
        /// Add. comment: real-time internal gut temperature (T_core) estimation. This value is used to calculate the HSI
        /// during transducer disconnects. Tp: Estimated Tc from processors end core temperature, the processor has more technology than the sensor and thus this value is usable.
        /// </summary>
        public double EstimatedCoreStartTemperature { get; set; }

        /// <summary>
        /// CTE State flags received from processor device
        /// </summary>
        public CTEStateFlags CTEFlags { get; set; }

        /// <summary>
        /// Custom serialization function
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            // Keep field names and types stable: the constructor reads them back by these exact
            // names, and "Version" gates what it expects.
            info.AddValue("Version", _serializationVersion);
            info.AddValue("HSI", HSI);
            info.AddValue("estHSI", EstimatedHSI);
            info.AddValue("predHSI", PredictedHSI);
            info.AddValue("estPredHSI", EstimatedPredictedHSI);
            info.AddValue("estTc", EstimatedCoreTemperature);
            info.AddValue("AlgVersion", AlgVersion);
            info.AddValue("predTimeInMinutes", PredictionTimeInMinutes);
            info.AddValue("dataAgeInSeconds", DataAgeInSeconds);
            // Ids up to 9999 fit the legacy short field; larger ones are capped at short.MaxValue
            // so readers before 1.4 still get a value, and the full id goes below.
            info.AddValue("iIdPill", CorePillSerialId <= 9999 ? (short)CorePillSerialId : short.MaxValue);
            info.AddValue("estTp", EstimatedCoreStartTemperature);

            if (CorePillSerialId > 9999) {
                info.AddValue("iIdPillLong", CorePillSerialId);
            }

            // Written as int but read back with GetUInt32, which relies on the formatter
            // converting between the two.
            info.AddValue("CTEFlags", (int) CTEFlags);
        }

        /// <summary>
        /// Hashes the fields Equals matches exactly; the doubles are left out as Equals lets them
        /// differ within 1e-6.
        /// </summary>
        public override int GetHashCode() {
            return AlgVersion ^ PredictionTimeInMinutes ^ DataAgeInSeconds ^ CorePillSerialId.GetHashCode() ^ CTEFlags.GetHashCode();
        }

        public override bool Equals(object obj) {
            var other = obj as HSIInfo;
            if (null == other) {
                return false;
            }

            // Doubles are matched within 1e-6 so values that went through float arithmetic or a
            // round trip still compare equal.
            return Math.Abs(HSI - other.HSI) < 1e-6
                && Math.Abs(EstimatedHSI - other.EstimatedHSI) < 1e-6
                && Math.Abs(PredictedHSI - other.PredictedHSI) < 1e-6
                && Math.Abs(EstimatedPredictedHSI - other.EstimatedPredictedHSI) < 1e-6
                && Math.Abs(EstimatedCoreTemperature - other.EstimatedCoreTemperature) < 1e-6
                && Math.Abs(EstimatedCoreStartTemperature - other.EstimatedCoreStartTemperature) < 1e-6
                && AlgVersion == other.AlgVersion
                && PredictionTimeInMinutes == other.PredictionTimeInMinutes
                && DataAgeInSeconds == other.DataAgeInSeconds
                && CorePillSerialId == other.CorePillSerialId
                && CTEFlags == other.CTEFlags;
        }

        /// <summary>
        /// Copies every value field, including CTEFlags and the pill id; add new properties here as
        /// well as in Equals and serialization.
        /// </summary>
        internal void CloneFrom(HSIInfo s) {
            HSI = s.HSI;
            EstimatedHSI = s.EstimatedHSI;
            PredictedHSI = s.PredictedHSI;
            EstimatedPredictedHSI = s.EstimatedPredictedHSI;
            EstimatedCoreTemperature = s.EstimatedCoreTemperature;
            AlgVersion = s.AlgVersion;
            PredictionTimeInMinutes = s.PredictionTimeInMinutes;
            DataAgeInSeconds = s.DataAgeInSeconds;
            CorePillSerialId = s.CorePillSerialId;
            EstimatedCoreStartTemperature = s.EstimatedCoreStartTemperature;
            CTEFlags = s.CTEFlags;
        }

        /// <summary>
        /// -1 marks a value as not yet received; CorePillSerialId uses 0 because it is unsigned.
        /// PredictionTimeInMinutes is left unchanged.
        /// </summary>
        public void Reset(short algVersion) {
            PredictedHSI = HSI = EstimatedHSI = EstimatedPredictedHSI = -1.0;
            EstimatedCoreTemperature = -1.0;
            EstimatedCoreStartTemperature = -1.0;
            AlgVersion = algVersion;
            DataAgeInSeconds = -1;
            CorePillSerialId = 0;
            CTEFlags = CTEStateFlags.None;
        }

        public override string ToString() {
            var sb = new System.Text.StringBuilder();
            // Ids up to 9999 print as 4 hex digits, larger ones as 8; e.g. 255 prints "00ff".
            sb.AppendLine("HSI: " + HSI + " Serial: " + (CorePillSerialId <= 9999 ? CorePillSerialId.ToString("x4") : CorePillSerialId.ToString("x8")) + 
                " EstHSI: " + EstimatedHSI + " PredHSI: " + PredictedHSI 
                + " estPredHSI: " + EstimatedPredictedHSI + " estTc: " + EstimatedCoreTemperature + " estTp: " + EstimatedCoreStartTemperature + " predTime: " + PredictionTimeInMinutes + 
                " dataAge: " + DataAgeInSeconds + " Alg: " + AlgVersion + " flags: " + CTEFlags);
            return sb.ToString();
        }
    }
}
