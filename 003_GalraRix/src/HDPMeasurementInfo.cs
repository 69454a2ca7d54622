using System;
using System.Runtime.Serialization;

namespace GalraRix
{

    [Serializable]
    public class HDPMeasurementInfo : ISerializable
    {
        #region Members

        HDPMeasurementType _dataType;
        String _data;

        private const float _serializationVersion = 1.0f;

        #endregion

        #region Constructors
        public HDPMeasurementInfo() : base()
        {
            DataType = HDPMeasurementType.None;
            Data = null;
        }

        // Serialization constructor and method (implementation of ISerializable)
        protected HDPMeasurementInfo(SerializationInfo info, StreamingContext context)
        {
            // The version is read and discarded, but reading it makes a stream without key "l21"
            // throw.
            info.GetSingle("l21");
            this.DataType = (HDPMeasurementType)info.GetInt32("b");
            this.Data = info.GetString("c");
        }

        #endregion

        #region Properties


        /// <summary>
        /// Type of data recieved from an Lanratia HDP working message.  If the value of this
        /// is None, it implies that the transport layer wasn't able to send this message.
        /// </summary>
        public HDPMeasurementType DataType
        {
            get { return _dataType; }
            set { _dataType = value; }
        }

        /// <summary>
        /// String representation of the data received from the sensor.  For data types the
        /// client isn't interested in, the client should ignore this value.  If DataType
        /// is None, this data is also not usable.
        /// </summary>
        public String Data
        {
            get { return _data; }
            set { _data = value; }
        }

        /// <summary>
        /// False when DataType is None, i.e. the transport layer could not send this message.
        /// </summary>
        public bool IsValid
        {
            get { return DataType != HDPMeasurementType.None; }
        }

        #endregion

        #region ISerializable Implementation

        /// <summary>
        /// Serialize this object
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Inject serialization version for messaging between remotable clients
            info.AddValue("l21", _serializationVersion);

            // The enum is stored as an Int32, so renumbering HDPMeasurementType would break
            // existing serialized data.
            info.AddValue("b", (Int32)DataType);
            info.AddValue("c", Data);
        }
        #endregion

        #region System.Object Overrides
        public override int GetHashCode()
        {
            // The hash is taken from the type and data Equals compares.
            return (this.DataType.GetHashCode() ^ (this.Data == null ? 0 : this.Data.GetHashCode()));
        }

        public override bool Equals(Object obj)
        {
            HDPMeasurementInfo compare = obj as HDPMeasurementInfo;
            if (compare == null)
            {
                return false;
            }
            return (this.SafeEquals(this.Data, compare.Data) && (this.DataType == compare.DataType));
        }

        private bool SafeEquals(Object a, Object b, bool compare = true)
        {
            if (a == null && b == null)
            {
                return true;
            }

            if (a == null || b == null)
            {
                return false;
            }

            return (compare ? (a.Equals(b)) : true);
        }

        public override String ToString()
        {
            return "(DATA) Type: " + DataType.ToString() + " Raw Data -- { " + this.Data + " }";
        }


        #endregion
    }
}
