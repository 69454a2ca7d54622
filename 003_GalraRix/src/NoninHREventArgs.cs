/*
 * Wraps one SemMessage as an event argument whose NoninRate is the message's Data value taken
 * unchanged, keeping the message itself in MessageInfo.
 */
namespace GalraRix
{
    public sealed class NoninHREventArgs : SemMessageEventArgs
    {
        private ushort _noninrate;

        public NoninHREventArgs(SemMessage msg)
        {
            NoninRate = msg.Data;
            MessageInfo = new[] {msg};
        }

        public ushort NoninRate
        {
            get { return _noninrate; }
            set { _noninrate = value; }
        }

        public override string ToString()
        {
            return "NoninHR = " + NoninRate;
        }
    }
}
