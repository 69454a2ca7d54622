/*
 * Turns temperature-related SemMessage values into event argument objects and keeps a snapshot of
 * temperature readings. Each event args constructor copies message Data, derives a value from it
 * and stores the source messages in MessageInfo. TemperatureInfo holds skin, estimated core, heat
 * flux and ambient readings plus three keyed tables of pill and patch readings, and saves and
 * loads itself through ISerializable with a version number so older streams still load. Its
 * lookups pick the newest reading by LastUpdatedTime across the two pill tables and cache the
 * CorePillReading wrapper between calls. ApplyCorePillFilter prunes those tables down to one pill
 * id.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace GalraRix
{
    #region TEMPERATURE_EVENTS
    public sealed class ThermistorEventArgs : SemMessageEventArgs
    {
        public ThermistorEventArgs(SemMessage msg)
            : base()
        {
            this.Raw = msg.Data;
            // Must follow the Raw assignment, since GetTempDeg reads Raw; swapping the two lines
            // would always give 0.
            this.Temperature = this.GetTempDeg();
            this.MessageInfo = new SemMessage[]{msg};
        }

        private int _raw = 0;
        /// <summary>
        /// Setting Raw after construction does not recompute Temperature; the two are linked only
        /// in the constructor.
        /// </summary>
        public int Raw
        {
            get { return _raw; }
            set { _raw = value; }
        }

        private double _tempDeg = 0;
        public double Temperature
        {
            get { return _tempDeg; }
            set { _tempDeg = value; }
        }

        public override string ToString()
        {
            return "[THERMISTOR]VALUE("+this.Raw.ToString()+")"+"TEMP("+this.Temperature.ToString();
        }

        /// <summary>
        /// Raw is in tenths of a degree, as the other temperature messages: 365 gives 36.5.
        /// </summary>
        private double GetTempDeg()
        {
            return this.Raw / 10.0;
        }

    }

    public sealed class ThresholdDisclousreEventArgs : SemMessageEventArgs
    {
        /// <summary>
        /// The first message's Data gives the threshold kind and the second's Data its value; both
        /// are kept in MessageInfo in that order.
        /// </summary>
        public ThresholdDisclousreEventArgs(SemMessage type, SemMessage value)
            : base()
        {
            // The Data value is cast to SemThresholdType without a range check, so a number with
            // no matching member is kept as that number.
            this.Type = (SemThresholdType)type.Data;
            this.Value = value.Data;
            this.MessageInfo = new SemMessage[] { type, value };
        }

        private SemThresholdType _type = SemThresholdType.UNKNOWN;
        public SemThresholdType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        private int _value = -1;
        public int Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public override string ToString()
        {
            return "[THRESHOLD]TYPE("+this.Type.ToString()+")"+"VALUE("+this.Value.ToString();
        }
    }

    public sealed class UnknownTemperatureEventArgs : SemMessageEventArgs
    {
        public UnknownTemperatureEventArgs(SemMessage tempHigh, SemMessage tempLow)
            : base()
        {
            // Only the low byte of each message's Data is used, high byte first, and the 16-bit
            // result is in hundredths of a degree: high 14 and low 66 give 14*256+66 = 3650, which
            // the next step turns into 36.50. The largest possible value is 655.35.
            this.TemperatureDeg = ((tempHigh.Data & 0xFF) * 256) + (tempLow.Data & 0xFF);
            this.TemperatureDeg /= 100.0;
            this.MessageInfo = new SemMessage[]{tempHigh,tempLow};
        }



        private double _tempDeg = 0.0;
        public double TemperatureDeg
        {
            get { return _tempDeg; }
            set { _tempDeg = value; }
        }

        public override string ToString()
        {
            string result = "[TEMPEARTURE_EVENT]TEMPERATURE("+this.TemperatureDeg;
            return result;
        }
    }

    public sealed class UnparsedSemDataEventArgs : EventArgs
    {
        /// <summary>
        /// endOffset is inclusive: start 4 and end 9 copy six bytes. An endOffset one below
        /// startOffset gives an empty array; anything lower makes a negative length and the array
        /// allocation throws.
        /// </summary>
        public UnparsedSemDataEventArgs(byte[] rawBuffer, int startOffset, int endOffset) : base()
        {
            int dataLength = endOffset - startOffset + 1;
            this.UnparsedData = new byte[dataLength];
            // Copies out of rawBuffer, so later reuse of that buffer does not change UnparsedData.
            Buffer.BlockCopy(rawBuffer, startOffset, this.UnparsedData,0, dataLength);
        }

        private byte[] _unparsedData = null;
        public byte[] UnparsedData
        {
            get { return _unparsedData; }
            set { _unparsedData = value; }
        }
        
        public override string ToString()
        {
            string ret = "[UNPARSED]";
            string value = string.Empty;
            
            // Bytes are decoded as ASCII, so any byte above 127 comes out as '?'.
            if (this.UnparsedData != null)
                 value= Encoding.ASCII.GetString(this.UnparsedData);
            else
                value=string.Empty;
            return ret+value;
        }
    }

    #endregion

    #region TEMPERATURE_INFO
    /// <summary>
    /// Holds up to 17 calibration values by position 0 to 16; a null slot means no value has been
    /// set, which is the state of every slot after construction.
    /// </summary>
    public sealed class Temperature17PointCalibrationInfo
    {
        const int SUPPORTED_POINT_COUNT = 17;
        private int?[] calibrationPoints = new int?[SUPPORTED_POINT_COUNT];

        public Temperature17PointCalibrationInfo()
        {
        }

        public int? this[int index]
        {
            get
            {
                // Throws for any index outside 0..16, so callers get this exception instead of the
                // array's own; index 17, for example, throws here.
                if (index < 0 || index > SUPPORTED_POINT_COUNT - 1) throw new IndexOutOfRangeException("index");
                return  calibrationPoints[index];
            }
            set
            {
                if (index < 0 || index > SUPPORTED_POINT_COUNT - 1) throw new IndexOutOfRangeException("index");
                this.calibrationPoints[index] = value;
            }
        }

        public override string ToString()
        {
            int? i = null;
            StringBuilder sb = new StringBuilder("{");
            // Writes every slot in order, with unset slots as the word null and a comma and space
            // between them, for example {12, null, 30.
            for (int j = 0; j < SUPPORTED_POINT_COUNT; j++ )
            {
                i = this[j];
                sb.Append(i.HasValue ? i.ToString() : "null");
                if (j < SUPPORTED_POINT_COUNT - 1) sb.Append(", ");
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// The names written by GetObjectData must match those the protected constructor reads, or
    /// saved data will not load.
    /// </summary>
    [Serializable]
    public class TemperatureInfo : System.Runtime.Serialization.ISerializable
    {
        /// <summary>
        /// Written as "ver" by GetObjectData and checked by the reading constructor; raising it is
        /// how a newly added field is marked as present in a stream.
        /// </summary>
        const float _serializationVersion = 1.2f;

        private double _skinTemperature = -1;
        private HeatFluxSensorInfo _heatFlux = null;
        private AmbientTemperatureInfo _ambient = null;
        private Dictionary<int, CorePatchInfo> __CorePill = null;
        private Dictionary<uint, BodyCapPillInfo> __BodyCapCorePill = null;
        private Dictionary<int, CorePatchInfo> __DermalPatch = null;
        private double _estimatedCore = 0;

        /// <summary>
        /// Cached wrappers for GetPillById and LatestCorePill. Each reuses its own cached object
        /// while that object still Equals the chosen pill info, so repeated calls on unchanged data
        /// return the same instance.
        /// </summary>
        CorePillReading _lastCorePillReading = null;
        CorePillReading _latestCorePillReading = null;

        /// <summary>
        /// Sets -1 for Skin and EstimatedCore and creates empty tables and sensor objects, because
        /// the lookup, filter and ToString members dereference them without null checks.
        /// </summary>
        public TemperatureInfo()
            : base()
        {
            this.Skin = -1;
            this.HeatFluxSensor = new HeatFluxSensorInfo();
            this.Ambient = new AmbientTemperatureInfo();
            this.CorePill = new Dictionary<int, CorePatchInfo>();
            this.BodyCapCorePill = new Dictionary<uint, BodyCapPillInfo>();
            this.DermalPatch = new Dictionary<int, CorePatchInfo>();
            this.EstimatedCore = -1;
        }

        protected TemperatureInfo(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            // Fields added after the first save format are read only when the stored "ver" is new
            // enough. An old stream still loads: its missing fields get the values the public
            // constructor gives them. Any new field needs a new version
            // number and its own guard here.
            float ver = info.GetSingle("ver");
            this.Skin = info.GetDouble("_skinTemperature");
            this.HeatFluxSensor = (HeatFluxSensorInfo)info.GetValue("_heatFlux", typeof(HeatFluxSensorInfo));
            this.Ambient = (AmbientTemperatureInfo)info.GetValue("_ambient", typeof(AmbientTemperatureInfo));
            this.CorePill = (Dictionary<int, CorePatchInfo>)info.GetValue("_corePill", typeof(Dictionary<int, CorePatchInfo>));
            this.DermalPatch = (Dictionary<int, CorePatchInfo>)info.GetValue("_dermalPatch", typeof(Dictionary<int, CorePatchInfo>));

            // This 1.1 threshold differs from _serializationVersion, which is 1.2; testing against
            // the constant here would drop EstimatedCore from 1.1 streams.
            if (ver >= 1.1f)
            {
                this._estimatedCore = info.GetDouble("_estimatedCore");
            }
            else
            {
                this._estimatedCore = -1;
            }

            // Streams older than 1.2 start with an empty BodyCapCorePill and streams older than
            // 1.1 with EstimatedCore -1, as the public constructor sets them.
            if (ver >= _serializationVersion)
            {
                this.BodyCapCorePill = (Dictionary<uint, BodyCapPillInfo>)info.GetValue("_BodyCapCorePill", typeof(Dictionary<uint, BodyCapPillInfo>));
            }
            else
            {
                this.BodyCapCorePill = new Dictionary<uint, BodyCapPillInfo>();
            }
        }

        public double Skin
        {
            get { return _skinTemperature; }
            set { _skinTemperature = value; }
        }

        public HeatFluxSensorInfo HeatFluxSensor
        {
            get { return _heatFlux; }
            private set { _heatFlux = value; }
        }

        public AmbientTemperatureInfo Ambient
        {
            get { return _ambient; }
            private set { _ambient = value; }
        }

        public Dictionary<int, CorePatchInfo> CorePill
        {
            get { return __CorePill; }
            internal set { __CorePill = value; }
        }

        public Dictionary<uint, BodyCapPillInfo> BodyCapCorePill
        {
            get { return __BodyCapCorePill; }
            internal set { __BodyCapCorePill = value; }
        }

        public Dictionary<int, CorePatchInfo> DermalPatch
        {
            get { return __DermalPatch; }
            internal set { __DermalPatch = value; }
        }

        public double EstimatedCore
        {
            get { return this._estimatedCore; }
            set { this._estimatedCore = value; }
        }

        /// <summary>
        /// Always writes the current version and every field, so a stream written here passes both
        /// version guards in the reading constructor. The names are the keys that constructor looks
        /// up, not the field names: CorePill, for example, is stored as "_corePill".
        /// </summary>
        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            info.AddValue("ver", _serializationVersion);
            info.AddValue("_skinTemperature",this.Skin);
            info.AddValue("_heatFlux",this.HeatFluxSensor);
            info.AddValue("_ambient",this.Ambient);
            info.AddValue("_corePill",this.CorePill);
            info.AddValue("_dermalPatch",this.DermalPatch);
            info.AddValue("_estimatedCore", this.EstimatedCore);
            info.AddValue("_BodyCapCorePill", this.BodyCapCorePill);
        }

        /// <summary>
        /// Hashes the table sizes and the readings Equals matches exactly; the temperatures are left
        /// out as Equals lets them differ within 1e-6.
        /// </summary>
        public override int GetHashCode()
        {
            return (this.CorePill == null ? 0 : this.CorePill.Count) ^ (this.DermalPatch == null ? 0 : this.DermalPatch.Count << 8) ^
                (this.BodyCapCorePill == null ? 0 : this.BodyCapCorePill.Count << 16) ^
                (this.HeatFluxSensor == null ? 0 : this.HeatFluxSensor.GetHashCode()) ^ (this.Ambient == null ? 0 : this.Ambient.GetHashCode());
        }

        // compare multiple core pill data
        public override bool Equals(object obj)
        {
            // Tables are compared by null-ness first, then by count and per key with Equals on
            // each value. Skin and EstimatedCore match within 1e-6, so 36.5 and 36.5000004 count
            // as equal. The sensor objects use their own Equals.
            TemperatureInfo other = obj as TemperatureInfo;
            if (other == null) { return false; }

            // With compare false, this call only checks that both tables are null or both are set,
            // so the later count checks can read the other object's table.
            if (!SafeEquals(this.CorePill, other.CorePill, false))
            {
                return false;
            }

            if (!SafeEquals(this.DermalPatch, other.DermalPatch, false))
            {
                return false;
            }

            if (!SafeEquals(this.BodyCapCorePill, other.BodyCapCorePill, false))
            {
                return false;
            }

            if (this.CorePill != null)
            {
                // Equal counts plus every key of this table found in the other mean the key sets
                // are identical, so no reverse pass is needed.
                if (this.CorePill.Count != other.CorePill.Count)
                    return false;

                foreach (var item in this.CorePill)
                {
                    CorePatchInfo OpatchData;

                    if (other.CorePill.TryGetValue(item.Key, out OpatchData))
                    {
                        if (SafeEquals(OpatchData, item.Value)) { continue; }
                        else { return false; }
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            if (this.DermalPatch != null)
            {
                if (this.DermalPatch.Count != other.DermalPatch.Count)
                    return false;

                foreach (var item in this.DermalPatch)
                {
                    CorePatchInfo OpatchData;

                    if (other.DermalPatch.TryGetValue(item.Key, out OpatchData))
                    {
                        if (SafeEquals(OpatchData, item.Value)) { continue; }
                        else { return false; }
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            // compare body cap core pill
            if (this.BodyCapCorePill != null)
            {
                if (this.BodyCapCorePill.Count != other.BodyCapCorePill.Count)
                    return false;

                foreach (var item in this.BodyCapCorePill)
                {
                    BodyCapPillInfo OpatchData;

                    if (other.BodyCapCorePill.TryGetValue(item.Key, out OpatchData))
                    {
                        if (SafeEquals(OpatchData, item.Value)) { continue; }
                        else { return false; }
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return Math.Abs(this.Skin - other.Skin) < 0.000001 &&
                 SafeEquals(this.HeatFluxSensor, other.HeatFluxSensor) &&
                 SafeEquals(this.Ambient, other.Ambient) &&
                 Math.Abs(this.EstimatedCore - other.EstimatedCore) < 0.000001;
        }

        /// <summary>
        /// Two nulls match and a single null fails. When both are set, the result is true if
        /// compare is false and a.Equals(b) otherwise: (null, x, true) is false, and (x, y, false)
        /// is true whatever x and y hold.
        /// </summary>
        private bool SafeEquals(object a, object b, bool compare = true)
        {
            if (a == null && b == null || (a != null && b != null)) {} else{return false;}
            if (a == null) { return true; }
            if (!compare) { return true; } else { return a.Equals(b); }
        }

        /// <summary>
        /// Refills the existing tables in place rather than replacing them, so a caller holding one
        /// of these dictionaries sees the copied entries. A null table is replaced with a new empty
        /// one first.
        /// </summary>
        internal void CloneFrom(TemperatureInfo s)
        {
            if (this.CorePill != null) { this.CorePill.Clear(); } else { this.CorePill = new Dictionary<int, CorePatchInfo>(); }
            if (s.CorePill != null) { foreach (KeyValuePair<int, CorePatchInfo> item in s.CorePill) { this.CorePill.Add(item.Key, item.Value); } }
            if (this.DermalPatch != null) { this.DermalPatch.Clear(); } else { this.DermalPatch = new Dictionary<int, CorePatchInfo>(); }
            if (s.DermalPatch != null) { foreach (KeyValuePair<int, CorePatchInfo> item in s.DermalPatch) { this.DermalPatch.Add(item.Key, item.Value); } }

            if (this.BodyCapCorePill != null) { this.BodyCapCorePill.Clear(); } else { this.BodyCapCorePill = new Dictionary<uint, BodyCapPillInfo>(); }
            if (s.BodyCapCorePill != null) { foreach (KeyValuePair<uint, BodyCapPillInfo> item in s.BodyCapCorePill) { this.BodyCapCorePill.Add(item.Key, item.Value); } }
            this.Skin = s.Skin;
            // Copies into the current sensor objects, so this.HeatFluxSensor and this.Ambient must
            // not be null.
            this.HeatFluxSensor.CloneFrom(s.HeatFluxSensor);
            this.Ambient.CloneFrom(s.Ambient);
            this.EstimatedCore = s.EstimatedCore;
        }

        /// <summary>
        /// Returns null without touching the cache when both pill tables are empty. Otherwise it
        /// looks the id up in both tables, picks one match and wraps it through the cache field.
        /// </summary>
        public CorePillReading GetPillById(uint pillId)
        {
            if (this.CorePill.Count == 0 && this.BodyCapCorePill.Count == 0) { return null; }
            CorePatchInfo latestPill = null;
            BodyCapPillInfo latestBodyCapPill = null;

            // CorePill is searched only for ids 1 to 4094, which fit its int keys, while
            // BodyCapCorePill is searched for any id above 0. Id 0 therefore ends with a null
            // result and a cleared cache when either table has entries.
            if (pillId > 0)
            {
                if (pillId < 4095)
                {
                    if (this.CorePill.ContainsKey((int)pillId))
                    {
                        latestPill = this.CorePill[(int)pillId];
                    }
                }
            }

            if (pillId > 0)
            {
                if (this.BodyCapCorePill.ContainsKey(pillId))
                {
                    latestBodyCapPill = this.BodyCapCorePill[pillId];
                }
            }
            // With no match the cache is dropped, so the next hit builds a new CorePillReading.
            if (latestPill == null && latestBodyCapPill == null) { this._lastCorePillReading = null; }
            else if (latestPill == null && latestBodyCapPill != null) 
            {
                   this._lastCorePillReading = this._lastCorePillReading != null
                                                && this._lastCorePillReading.Equals(latestBodyCapPill) ? this._lastCorePillReading : new CorePillReading(latestBodyCapPill); 
            }
            else if (latestPill != null && latestBodyCapPill == null)
            {
                this._lastCorePillReading = this._lastCorePillReading != null && this._lastCorePillReading.Equals(latestPill) ?
                this._lastCorePillReading : new CorePillReading(latestPill);
            }
            else
            {
                // When both tables hold the id, the later LastUpdatedTime wins; on a tie the
                // CorePill entry is used.
                if (latestPill.LastUpdatedTime < latestBodyCapPill.LastUpdatedTime)
                {
                    this._lastCorePillReading = this._lastCorePillReading != null && this._lastCorePillReading.Equals(latestBodyCapPill) ? this._lastCorePillReading : new CorePillReading(latestBodyCapPill);
                }
                else
                {
                    this._lastCorePillReading = this._lastCorePillReading != null && this._lastCorePillReading.Equals(latestPill) ?
                this._lastCorePillReading : new CorePillReading(latestPill);
                }
            }
            return this._lastCorePillReading;
        }

        /// <summary>
        /// Finds the newest entry in each pill table, then takes the newer of the two, with ties
        /// going to CorePill. Within one table the strict &gt; keeps the first entry met among
        /// equal times, which depends on dictionary order. This property uses its own cache,
        /// separate from GetPillById's.
        /// </summary>
        public CorePillReading LatestCorePill
        {
            get
            {
                if (this.CorePill.Count == 0 && this.BodyCapCorePill.Count == 0) { return null; }
                CorePatchInfo latestPill = null;
                BodyCapPillInfo latestBodyCapPill = null;

                foreach (KeyValuePair<int, CorePatchInfo> p in this.CorePill)
                {
                    if (latestPill == null || p.Value.LastUpdatedTime > latestPill.LastUpdatedTime)
                    {
                        latestPill = p.Value;
                    }
                }

                foreach (var p in this.BodyCapCorePill)
                {
                    if (latestBodyCapPill == null || p.Value.LastUpdatedTime > latestBodyCapPill.LastUpdatedTime)
                    {
                        latestBodyCapPill = p.Value;
                    }
                }
                if (latestPill == null && latestBodyCapPill == null) { this._latestCorePillReading = null; }
                else if (latestPill == null && latestBodyCapPill != null)
                {
                    this._latestCorePillReading = this._latestCorePillReading != null
                                                && this._latestCorePillReading.Equals(latestBodyCapPill) ? this._latestCorePillReading : new CorePillReading(latestBodyCapPill);
                }
                else if (latestPill != null && latestBodyCapPill == null)
                {
                    this._latestCorePillReading = this._latestCorePillReading != null && this._latestCorePillReading.Equals(latestPill) ?
                    this._latestCorePillReading : new CorePillReading(latestPill);
                }
                else
                {
                    if (latestPill.LastUpdatedTime < latestBodyCapPill.LastUpdatedTime)
                    {
                        this._latestCorePillReading = this._latestCorePillReading != null && this._latestCorePillReading.Equals(latestBodyCapPill) ? 
                                                    this._latestCorePillReading : new CorePillReading(latestBodyCapPill);
                    }
                    else
                    {
                        this._latestCorePillReading = this._latestCorePillReading != null && this._latestCorePillReading.Equals(latestPill) ?
                    this._latestCorePillReading : new CorePillReading(latestPill);
                    }
                }
                return _latestCorePillReading;
            }
        }

        /// <summary>
        /// Keeps only the entry whose key equals filterId in each table. CorePill is pruned only
        /// for ids 1 to 4095, BodyCapCorePill for any id above 0, and id 0 leaves both untouched.
        /// Example: CorePill keys 5 and 12 with filterId 12 keep only 12, while filterId 5000
        /// leaves CorePill as it is and cuts BodyCapCorePill to key 5000 or to nothing.
        /// </summary>
        public void ApplyCorePillFilter(uint filterId)
        {
            if (this.CorePill.Count > 0 && filterId > 0 && filterId <= 4095)
            {
                // Keys are gathered first and removed after the loop, because removing from a
                // Dictionary while enumerating it throws.
                List<int> keyList = new List<int>();
                foreach (KeyValuePair<int, CorePatchInfo> p in this.CorePill)
                {
                    // int and uint both widen to long for this comparison, so the keys match
                    // filterId by numeric value.
                    if (p.Key == filterId)
                        continue;
                    keyList.Add(p.Key);
                }
                foreach (int k in keyList)
                {
                    this.CorePill.Remove(k);
                }
            }

            //filter to same body cap pill
            if (this.BodyCapCorePill.Count > 0 && filterId > 0) 
            {
                List<uint> keyList = new List<uint>();
                foreach (KeyValuePair<uint, BodyCapPillInfo> p in this.BodyCapCorePill)
                {
                    if (p.Key != filterId)
                        keyList.Add(p.Key);
                }
                foreach (uint k in keyList)
                {
                    this.BodyCapCorePill.Remove(k);
                }
            }
        }


        /// <summary>
        /// Returns the stored patch info itself, not a wrapper, or null when the table is empty.
        /// Among equal times the first entry enumerated wins.
        /// </summary>
        public CorePatchInfo LatestDermalPatch
        {
            get
            {
                if (this.DermalPatch.Count == 0) { return null; }
                CorePatchInfo latest = null;
                foreach (KeyValuePair<int, CorePatchInfo> d in this.DermalPatch)
                {
                    if (latest == null || d.Value.LastUpdatedTime > latest.LastUpdatedTime)
                    {
                        latest = d.Value;
                    }
                }
                return latest;
            }
        }

        /// <summary>
        /// Lists pill and patch entries only when a table is non-empty. Each entry and sensor is
        /// appended with its own ToString, and no separator is added between them.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SKIN TEMPERATURE: " + this.Skin);

            if (this.CorePill.Count > 0 || this.BodyCapCorePill.Count > 0)
            {
                sb.AppendLine("CORE PILL(s):");
                foreach (KeyValuePair<int, CorePatchInfo> p in this.CorePill)
                {
                    sb.Append(p.Value);
                }
                foreach (KeyValuePair<uint, BodyCapPillInfo> p in this.BodyCapCorePill)
                {
                    sb.Append(p.Value);
                }
            }

            if (this.DermalPatch.Count > 0)
            {
                sb.AppendLine("Dermal Patch(s):");
                foreach (KeyValuePair<int, CorePatchInfo> d in this.DermalPatch)
                {
                    sb.Append(d.Value);
                }
            }

            sb.Append(this.HeatFluxSensor);
            sb.Append(this.Ambient);
            sb.AppendLine("ESTIMATED CORE: "+this.EstimatedCore);
            return sb.ToString();
        }
    }
    #endregion
}
