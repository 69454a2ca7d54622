/*
 * Decodes one SemMessage into an RR interval. Data carries a 3-bit sequence number in bits 9 to 11
 * and a 9-bit interval, in units of 1/256 second, in bits 0 to 8.
 */
namespace GalraRix
{
    public sealed class RRIntervalEventArgs : SemMessageEventArgs
    {
        private double _milliseconds;
        private int _sequenceNumber;
        private int _rawData;

        public RRIntervalEventArgs(SemMessage msg)
        {
            // For example, Data 704 (0x2C0) masks to 512, giving SequenceNumber 1, and to 192 for
            // Raw, so 192*1000/256 = 750 ms; Raw tops out at 511, about 1996 ms.
            SequenceNumber = (msg.Data & 0xE00)/512;
            Raw = (msg.Data & 0x1FF);
            Milliseconds = Raw*1000/256.0;
            MessageInfo = new[] {msg};
        }

        public double Milliseconds
        {
            get { return _milliseconds; }
            set { _milliseconds = value; }
        }

        public int SequenceNumber
        {
            get { return _sequenceNumber; }
            set { _sequenceNumber = value; }
        }

        public int Raw
        {
            get { return _rawData; }
            set { _rawData = value; }
        }

        public override string ToString()
        {
            return "MS = " + Raw + ", Ms = " + Milliseconds + ", SEQ = " + SequenceNumber;
        }
    }
}
