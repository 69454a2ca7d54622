using System;

namespace GalraRix
{
    /// <summary>
    /// Sensor id event args: the id is the MSB message's 12 bits above the LSB message's 12 bits,
    /// as a decimal number.
    /// </summary>
    public sealed class SensorIdEventArgs : SemMessageEventArgs
    {
        #region Constructors
        /// <param name="message">The SensorIdMSB message</param>
        /// <param name="slip">The SensorIdLSB message</param>
        /// <param name="serialOne">The sensor type information message, or null</param>
        public SensorIdEventArgs( SemMessage message, SemMessage slip, SemMessage serialOne )
        {
            this.SensorId = ( ( message.Data << 12 ) | slip.Data ).ToString();
            this.MessageInfo = serialOne != null ? new[] { message, slip, serialOne } : new[] { message, slip };
        }
        #endregion

        #region Properties
        public String SensorId { get; private set; }
        #endregion
    }
}
