/*
 * Wraps one SemMessage as an event argument whose Request is the message's Data value taken
 * unchanged. The source message stays in MessageInfo, and ToString prints the value.
 */
namespace GalraRix
{
    public sealed class OperationModeCompleteEventArgs : SemMessageEventArgs
    {
        private int _request;

        public OperationModeCompleteEventArgs(SemMessage msg)
        {
            Request = msg.Data;
            MessageInfo = new[] {msg};
        }

        public int Request
        {
            get { return _request; }
            set { _request = value; }
        }

        public override string ToString()
        {
            return "Operation Mode Complete = " + Request;
        }
    }
}
