/*
 * Turns one sensor message about external battery detection into event arguments, keeping the
 * message's data as an ExternalBatteryDetectStatus value along with the message itself.
 */
namespace GalraRix
{
    public sealed class ExternalBatteryDetectStatusEventArgs : SemMessageEventArgs
    {
        #region Members
        ExternalBatteryDetectStatus _status;

        #endregion

        #region Constructors
        /// <summary>
        /// Accept the external battery detect status message from the sensor.
        /// </summary>
        public ExternalBatteryDetectStatusEventArgs(SemMessage msg)
        {
            // The raw data is cast with no range check, so a value that matches no named status is
            // kept as a plain number and prints as that number.
            Status = (ExternalBatteryDetectStatus)msg.Data;

            // The single source message is kept as a one-element array, as the other message-based
            // event args here do.
            MessageInfo = new SemMessage[] { msg };
        }

        #endregion

        #region Properties
        public ExternalBatteryDetectStatus Status
        {
            get { return _status; }
            set { _status = value; }
        }
        #endregion

        public override string ToString()
        {
            return "Battery State: " + Status;
        }
    }
}
