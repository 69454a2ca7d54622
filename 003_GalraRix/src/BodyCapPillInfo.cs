/*
 * Holds one pill's latest temperature, serial id and update time, and round-trips them through
 * ISerializable: GetObjectData writes the values under fixed string keys along with a format
 * version, and the protected constructor reads the same keys back. Equals compares temperatures
 * within a tolerance and the other two fields exactly, so GetHashCode uses only the two exact
 * fields and equal objects still hash alike.
 */
using System;
using System.Runtime.Serialization;
    
namespace GalraRix
{
	/// <summary>
	/// Summary description for BodyCapPillInfo.
	/// 
    /// Internal body temperature sensor, ValnotraBand, serial number, temperature
	/// </summary>
    [Serializable()]
    public class BodyCapPillInfo : ISerializable
	{
        private const float _serializationVersion = 1F;

		private double _temperature;
        private uint _serialId;
        private DateTime _lastUpdatedTime;

		/// <summary>
		/// Starts at temperature -1.0, serial 0 and an update time of DateTime.MinValue.
		/// </summary>
		public BodyCapPillInfo()
		{
            Temperature = -1.0; ;
            SerialId = 0;
            LastUpdatedTime = DateTime.MinValue;
		}


        protected BodyCapPillInfo(SerializationInfo info, StreamingContext context) {
            // Key names here must stay identical to those written in GetObjectData, since a key
            // absent from the stream makes its getter throw a SerializationException.
            float sv = info.GetSingle("ver");
            Temperature = info.GetDouble("Temperature");
            SerialId = info.GetUInt32("SerialId");
            LastUpdatedTime = info.GetDateTime("LastUpdatedTime");
        }

        /// <summary>
        /// Temperature in degree C.
        /// </summary>
        public double Temperature
        {
            get { return _temperature; }
            set { _temperature = value; }
        }

        /// <summary>
        /// The serial number of the device.
        /// </summary>
        public UInt32 SerialId
        {
            get { return _serialId; }
            set { _serialId = value; }
        }

        public DateTime LastUpdatedTime
        {
            get { return _lastUpdatedTime; }
            set { _lastUpdatedTime = value; }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ver", _serializationVersion);       // serialization format version
            info.AddValue("Temperature", Temperature);
            info.AddValue("SerialId", SerialId);
            info.AddValue("LastUpdatedTime", LastUpdatedTime);
        }


        /// <summary>
        /// Hashes the serial and update time only, as Equals lets temperatures differ within 1e-6.
        /// </summary>
        public override int GetHashCode()
        {
            return SerialId.GetHashCode() ^ LastUpdatedTime.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            BodyCapPillInfo p2 = obj as BodyCapPillInfo;
            if (p2 == null)
                return false;
            // Example: temperatures 37.0000004 and 37.0000009 differ by 5e-7 and count as equal,
            // while 37.0 and 37.00001 differ by 1e-5 and do not; serial and update time must match
            // exactly.
            return  (Math.Abs(this.Temperature - p2.Temperature) < 0.000001) &&
                    (this.SerialId == p2.SerialId) &&
                    (this.LastUpdatedTime == p2.LastUpdatedTime);
        }


        public override string ToString()
        {
            // The serial is shown as eight hex digits.
            return "[BodyPatchInfo: SerialId:" + SerialId.ToString("x8") + ", " +
                      "Temperature:" + Temperature + ", " +
                      "LastUpdatedTime:" + LastUpdatedTime + ", " +
                    "]";
        }

    }
}
