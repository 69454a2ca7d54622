/*
 * Wraps one message as an SpO2 reading, taking the raw data value as the percentage with no
 * scaling.
 */
using System;

namespace GalraRix
{
    /// <summary>
    /// SpO2 event args class
    /// </summary>
    public sealed class SpO2EventArgs : SemMessageEventArgs
    {
        #region Private variables
        private UInt16 _spo2 = 0;
        private String _source;
        #endregion

        #region Constructors
        public SpO2EventArgs( SemMessage msg )
        {
            this.SpO2 = msg.Data;
            this.MessageInfo = new[] { msg };
        }
        #endregion

        #region Properties
        public UInt16 SpO2 { get { return this._spo2; } set { this._spo2 = value; } }
        /// <summary>
        /// Not set by the constructor, so it stays null until a caller assigns it.
        /// </summary>
        public String Source { get { return this._source; } set { this._source = value; } }
        #endregion

        #region Public methods
        public override String ToString()
        {
            return "SpO2(%): " + this.SpO2;
        }
        #endregion
    }
}
