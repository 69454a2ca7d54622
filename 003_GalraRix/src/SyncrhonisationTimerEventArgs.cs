/*
 * Wraps one message as a synchronisation timer event; TimeStamp holds the raw data value,
 * unconverted, and ToString prints it as is.
 */
using System;

namespace GalraRix
{
    /// <summary>
    /// SyncrhonisationTimerEventArgs event args class
    /// </summary>
    public sealed class SyncrhonisationTimerEventArgs : SemMessageEventArgs
    {
        #region Private variables
        private UInt16 _timeStamp = 0;
        #endregion

        #region Constructors
        public SyncrhonisationTimerEventArgs( SemMessage msg )
        {
            this.TimeStamp = msg.Data;
            this.MessageInfo = new[] { msg };
        }
        #endregion

        #region Properties
        /// <summary>
        /// The setter lets handlers overwrite the value read from the message, while MessageInfo
        /// still holds the original message.
        /// </summary>
        public UInt16 TimeStamp { get { return this._timeStamp; } set { this._timeStamp = value; } }
        #endregion

        #region Public methods
        public override String ToString()
        {
            return "SyncrhonisationTimer: " + this.TimeStamp;
        }
        #endregion
    }
}
