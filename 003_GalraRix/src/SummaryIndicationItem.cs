using System;
using System.Runtime.Serialization;

namespace GalraRix
{
    /// <summary>
    /// Single row item for indication, <see cref="IndicationSet"/> flag and an associated timestamp where available.
    /// For trending to calculate such measurements, timespans between sessions which indicated the same type
    /// of event can be calculated by taking it's time difference. It most simplified form, the number of times 
    /// the individual indication had been reported over time.
    /// </summary>
    [Serializable]
    public class SummaryIndicationItem : ISerializable
    {
        private const  Single _serializationVersion = 1.0f;

        private DateTime _timeStamp;
        private Boolean  _indicationSet;
        private IndicationType _indicationCode;
        private Int16 _syncMarker;

        public SummaryIndicationItem()
        {
            this.TimeStamp = DateTime.MinValue;
            this.IndicationSet = false;
            this.IndicationCode = IndicationType.Unknown;
            this.SyncMarker = -1;
        }

        /// <summary>
        /// The field names must match GetObjectData exactly. "Ver" is read but ignored, so only the
        /// field set decides compatibility.
        /// </summary>
        protected SummaryIndicationItem( SerializationInfo info, StreamingContext context )
        {
            info.GetSingle( "Ver" ); //unused
            this.TimeStamp = info.GetDateTime( "dt" );
            this.IndicationSet = info.GetBoolean( "B" ); //IndicationSet
            this.IndicationCode = (IndicationType)info.GetUInt16( "I" );
            this.SyncMarker = info.GetInt16( "S" );
        }

        public DateTime TimeStamp { get { return this._timeStamp; } set { this._timeStamp = value; } }
        public Boolean IndicationSet { get { return this._indicationSet; } set { this._indicationSet = value; } }
        public IndicationType IndicationCode { get { return this._indicationCode; } set { this._indicationCode = value; } }
        public Int16 SyncMarker { get { return this._syncMarker; } set { this._syncMarker = value; } }

        #region ISerializable interface
        public void GetObjectData( SerializationInfo info, StreamingContext context )
        {
            info.AddValue( "Ver", _serializationVersion ); //unused
            info.AddValue( "dt", this.TimeStamp );
            info.AddValue( "B", IndicationSet ); //IndicationSet
            // The enum is stored as UInt16 and cast back when read, so IndicationType values must
            // fit in 0 to 65535.
            info.AddValue( "I", (UInt16)this.IndicationCode );
            info.AddValue( "S", this.SyncMarker );
        }
        #endregion

        #region BASE OVERRIDES -------------------------------
        public override int GetHashCode()
        {
            // The hash is taken from the four fields Equals compares.
            return ( this.TimeStamp.GetHashCode() ^ this.IndicationSet.GetHashCode()
                    ^ this.IndicationCode.GetHashCode() ^ this.SyncMarker.GetHashCode() );
        }

        public override bool Equals( object obj )
        {
            SummaryIndicationItem _castItem = null;

            // Any non-SummaryIndicationItem, including null, is unequal. Derived types are
            // accepted.
            if ( null == ( _castItem = obj as SummaryIndicationItem ) )
            {
                return false;
            }

            return ( this.TimeStamp == _castItem.TimeStamp
                    && this.IndicationSet == _castItem.IndicationSet
                    && this.IndicationCode == _castItem.IndicationCode
                    && this.SyncMarker == _castItem.SyncMarker
                );
        }

        public override String ToString()
        {
            return "{TS: " + this.TimeStamp.ToString() + "." + this.TimeStamp.Millisecond
                + " : SN: " + this.SyncMarker + " : Set?: " + this.IndicationSet.ToString()
                + " : Code: " + this.IndicationCode.ToString() + "}";
        }
        #endregion
    }
}
