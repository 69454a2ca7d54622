/*
 * Wraps an array of messages raised together, reports the session time of the last one, and can
 * freeze its messages by replacing each with an independent clone.
 */
namespace GalraRix
{
	using System;
	using System.Text;

	/// <summary>
	/// Carries the SEM messages of an event.
	/// </summary>
	public class SemMessageEventArgs : EventArgs
	{
        public SemMessage[] MessageInfo { get { return (this.MessageInfoValue); } set { this.MessageInfoValue = value; } }

        public DateTime SessionTime
        {
            get 
            {
                // An empty array yields DateTime's default value rather than throwing.
                int length = this.MessageInfoValue.Length;

                if (length > 0)
                    return (this.MessageInfoValue[length - 1].SessionTime);
                
                return (new DateTime());
            }
        }

        public override string ToString()
        {
            StringBuilder info = new StringBuilder();

            foreach (SemMessage message in this.MessageInfo)
            {
                // The raw bytes are shown as ASCII text, so any byte above 127 appears as a
                // question mark.
                info.AppendLine("Message = " + message.Message + ", SubMessage = " + message.SubMessage + ", Data = " + message.Data + ", RawData = " + (message.RawBuffer != null ? Encoding.ASCII.GetString(message.RawBuffer) : String.Empty));
            }

            return (info.ToString());
        }

        public void Freeze()
        {
            // Entries are replaced in place, so any other holder of the same MessageInfo array
            // also sees the clones.
            for (int i = 0, length = this.MessageInfo.Length; i < length; i++)
                this.MessageInfo[i] = this.MessageInfo[i].Clone() as SemMessage;
        }

        private SemMessage[] MessageInfoValue;
    }
}
