//--------------------------------------------------------------------------------------------
// File: HeartRateInfo.cs
//
// Contents: Heart Rate data
//--------------------------------------------------------------------------------------------

namespace GalraRix
{
    using System;
    using System.Runtime.Serialization;
    using System.Text;

    /// <summary>
    /// A class to hold data returned from one heart rate message.
    /// </summary>
    [Serializable]
    public class HeartRateInfo : ISerializable
    {
        /// <summary>
        /// Written into the stream as "Version"; the deserializing constructor reads it but does
        /// not check it.
        /// </summary>
        private const float _serializationVersion = 1.0f;
        private double ecgRate;
        private double noninRate;

        /// <summary> 
        /// Initializes a new instance of the GalraRix.HeartRateInfo class
        /// </summary>
        public HeartRateInfo()
        {
            // -1 marks a rate that has not been set.
            this.ECGRate = -1;
            this.NoninRate = -1;
        }

        /// <summary>
        /// Initializes a new instance of the GalraRix.HeartRateInfo class
        /// </summary>
        /// <param name="info">Indicates the Serialization information</param>
        /// <param name="context">Indicates the Serialization context</param>
        protected HeartRateInfo(SerializationInfo info, StreamingContext context)
        {
            // The version is read only to consume the entry; its value is discarded.
            info.GetSingle("Version");
            this.ECGRate = info.GetDouble("ECGRate");
            this.NoninRate = info.GetDouble("NoninRate");
        }

        /// <summary> 
        /// Gets or sets a value indicating the ECG heart rate
        /// </summary>
        public double ECGRate
        {
            get
            {
                return this.ecgRate;
            }

            set
            {
                this.ecgRate = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the heart rate from the Nonin pulse oximeter
        /// </summary>
        public double NoninRate
        {
            get
            {
                return this.noninRate;
            }

            set
            {
                this.noninRate = value;
            }
        }

        /// <summary>
        /// Implements the ISerializable interface needed for serialization process
        /// </summary>
        /// <param name="info">Indicates the serialization information</param>
        /// <param name="context">Indicates the serialization context</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Version", _serializationVersion);
            info.AddValue("ECGRate", this.ECGRate);
            info.AddValue("NoninRate", this.NoninRate);
        }

        /// <summary> 
        /// Gets the hashcode for this object.
        /// </summary>
        /// <returns>Returns the hashecode for this object.</returns>
        public override int GetHashCode()
        {
            return this.ECGRate.GetHashCode() ^ this.NoninRate.GetHashCode();
        }

        /// <summary> 
        /// Tests this object with the object passed for equality.
        /// </summary>
        /// <param name="obj">the object to test for equality</param>
        /// <returns>returns true if the two are equal </returns>
        public override bool Equals(object obj)
        {
            // Null and any other type compare unequal.
            if (null == (obj as HeartRateInfo))
            {
                return false;
            }
            HeartRateInfo t = (HeartRateInfo)obj;

            // Exact double comparison, so NaN rates never compare equal, not even to themselves.
            return this.ECGRate == t.ECGRate && this.NoninRate == t.NoninRate;
        }

        /// <summary> 
        /// Copies values from another instance into our self. </summary>
        /// <param name="s"> HeartRateInfo to copy from. </param>
        internal void CloneFrom(HeartRateInfo s)
        {
            this.ECGRate = s.ECGRate;
            this.NoninRate = s.NoninRate;
        }

        /// <summary> 
        /// Convers the object to a string representation
        /// </summary>
        /// <returns>Returns the string representation of the object</returns>
        public override string ToString()
        {
            StringBuilder msg = new StringBuilder();
            msg.AppendLine("ECGRate=" + this.ECGRate + " NoninRate=" + this.NoninRate);
            return msg.ToString();
        }
    }
}
