/*
 * Holds one parsed message from a byte stream. Its type comes from the first byte, and for
 * extended messages a subtype comes from the second. A data value is read by
 * SemUtility.ReadMessageData, and a private copy of the raw bytes is kept. Clone rebuilds a new
 * message from a copy of those bytes, so the two share no buffer.
 */
using System;

namespace GalraRix
{
    public class SemMessage : ICloneable
    {
        internal SemMessage()
        {
        }

        internal SemMessage(byte[] dataToCopy, int offset, DateTime sessionTime)
        {
            this.InitMessage(dataToCopy, offset, sessionTime);
        }

        internal void InitMessage(byte[] dataToCopy, int offset, DateTime sessionTime)
        {
            this.SessionTimeValue = sessionTime;

            // Normal messages are 3 bytes long and extended ones 4, so the caller must supply that
            // many bytes from offset; for an extended message the subtype byte shifts the data
            // read by one position.
            int byte0 = dataToCopy[offset];

            this.MessageType = (SemMessageType)byte0;

            // Reset so that a re-initialised instance does not keep an old subtype.
            this.subType = SemMessageSubType.None;
            
            // Extended message?

            if (this.MessageType == SemMessageType.ExtendedMessage)
            {
                int byte1 = dataToCopy[offset + 1];
                
                this.subType = (SemMessageSubType)byte1;
            }

            // Get the data portion of the message

            this.data = SemUtility.ReadMessageData(dataToCopy, offset + (this.MessageType == SemMessageType.ExtendedMessage ? 1 : 0));

            // Make a copy of the entire message

            int messageLength = this.MessageType == SemMessageType.ExtendedMessage ? 4 : 3;

            this.rawBuffer = new byte[messageLength];

            Buffer.BlockCopy(dataToCopy, offset, this.rawBuffer, 0, this.MessageType == SemMessageType.ExtendedMessage ? 4 : 3);
        }

        public SemMessageType Message { get { return this.MessageType; } }
        public SemMessageSubType SubMessage { get { return this.subType; } }
        /// <summary>
        /// The data is stored as an int and cut to its low 16 bits here.
        /// </summary>
        public ushort Data { get { return (ushort)(this.data); } }
        public byte[] RawBuffer { get { return (this.rawBuffer); } }
        public DateTime SessionTime { get { return (this.SessionTimeValue); } }

        public object Clone()
        {
            int length = this.rawBuffer.Length;

            byte[] copy = new byte[length];

            Buffer.BlockCopy(this.rawBuffer, 0, copy, 0, length);

            return new SemMessage(copy, 0, this.SessionTimeValue);
        }

        private SemMessageType MessageType;
        private SemMessageSubType subType;
        private int data;
        private byte[] rawBuffer;
        private DateTime SessionTimeValue;
    }
}
