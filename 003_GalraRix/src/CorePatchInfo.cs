using System;
using System.Runtime.Serialization;

namespace GalraRix
{
    /// <summary>
    /// Custom serialization is used so that readings written before LastUpdatedTime was added can
    /// still be read back.
    /// </summary>
    [Serializable]
    public class CorePatchInfo : ISerializable
    {
        /// <summary>
        /// Streams written with a lower version have no "LLPDateTime" entry, so the deserialization
        /// ctor rebuilds the time from the tick stamp.
        /// </summary>
        private const float _serializationVersion = 1.1f;
        private double _temperature;
        private int _serialId;
        private DateTime _lastUpdatedTime;

        //Keep this last serialized because older version of Serialization does not have this value
        //and Ticks were exceeding the uint maximum value. so in deserialization incase if class object
        //is used to deserialize an older version of serialized object

        /// <summary>
        /// Time when the last CorePill info was updated in PillEntries of 
        /// CorePatchTemperatureControlData Instance. In Milliseconds
        /// </summary>
        private int _timeStamp;
        /// <summary>
        /// Default Ctor
        /// </summary>
        public CorePatchInfo()
        {
            Temperature = -1;
            SerialId = -1;
            LastUpdatedTime = DateTime.MinValue;
            _timeStamp = Environment.TickCount;
        }

        /// <summary>
        /// Custom Deserialization Ctor
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected CorePatchInfo(SerializationInfo info, StreamingContext context)
        {
            // Default stamp in case the stored value cannot be read; the next line replaces it.
            _timeStamp = Environment.TickCount;
            var version = info.GetSingle("version");
            Temperature = info.GetDouble("temperature");
            SerialId = info.GetInt32("serialId");            
            _timeStamp = info.GetInt32("timeStamp");
            // Older streams carry only a TickCount stamp. If 5000 ms passed between stamp and
            // load, LastUpdatedTime becomes now minus 5 seconds; across a restart the offset has
            // no meaning.
            if (version >= _serializationVersion)
                LastUpdatedTime = info.GetDateTime("LLPDateTime");
            else
                LastUpdatedTime = DateTime.Now.AddMilliseconds(_timeStamp - Environment.TickCount);

        }

        /// <summary>
        /// Core Temp in celsius
        /// </summary>
        public double Temperature
        {
            get { return _temperature; }
            set { _temperature = value; }
        }
        /// <summary>
        ///unique 20bit core sensor id 
        /// </summary>
        public int SerialId
        {
            get { return _serialId; }
            set { _serialId = value; }
        }

        /// <summary>
        /// ms since last update
        /// </summary>
        [Obsolete("Use LastUpdatedTime to be consistent between both live, replay and accelerated parsing")]
        public int LastUpdated
        {
            get { return Environment.TickCount - _timeStamp; }
        }

        /// <summary>        
        /// Time when the last CorePill info was updated in PillEntries of CorePatchTemperatureControlData Instance
        /// </summary>
        public DateTime LastUpdatedTime
        {
            get { return _lastUpdatedTime; }
            set { _lastUpdatedTime = value; }
        }

        /// <summary>
        /// Serializiing the class object
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            //keep seralization varaible first so incase if this object is used to 
            //Deserialized an ojbect which is serialized before this class was versioned
            //default values wont break which could occur if seralized values order is not maintained
            info.AddValue("version", _serializationVersion); //serializion version
            // Key names must stay unchanged or older serialized readings will no longer load.
            info.AddValue("temperature", Temperature);
            info.AddValue("serialId", SerialId);
            info.AddValue("timeStamp", _timeStamp);
            info.AddValue("LLPDateTime", LastUpdatedTime);
        }

        /// <summary>
        /// Hashes the fields Equals matches exactly; the temperature is left out as Equals lets it
        /// differ within 0.000001.
        /// </summary>
        public override int GetHashCode()
        {
            return SerialId ^ _timeStamp ^ LastUpdatedTime.GetHashCode();
        }
        /// <remarks>
        /// This method is overloaded due to the GetHashCode method always gets overloaded
        /// </remarks>
        public override bool Equals(object obj)
        {
            //Check for null and compare run-time types.
            var compareObj = obj as CorePatchInfo;

            // Temperatures within 0.000001 count as equal; the tick stamp and time must also match
            // exactly.
            if (compareObj == null) return false;
            // Using a 0.000001 value for temp variable because temperatures is precise upto
            // 6 digits after the decimal           
            return Math.Abs(Temperature - compareObj.Temperature) < 0.000001
                && SerialId == compareObj.SerialId && _timeStamp == compareObj._timeStamp &&
                LastUpdatedTime == compareObj.LastUpdatedTime;
        }
        /// <summary>
        /// For Debugging 
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "SerialId = " + SerialId + " Temperature = " + Temperature +
                " LastUpdatedTime = " + LastUpdatedTime;
        }

    }
}
