//--------------------------------------------------------------------------------------------
// File: ImpedanceRespirationEventArgs.cs
//
// Description:
// Contains the implementation of the ImpedanceRespirationEventArgs class.
//--------------------------------------------------------------------------------------------
namespace GalraRix
{
    /// <summary>
    /// Contains the implementation of the ImpedanceRespirationEventArgs class
    /// </summary>
    public sealed class ImpedanceRespirationEventArgs : SemMessageEventArgs
    {
        private ushort impedance;
        /// <summary>
        /// Initialize a new instance of the GalraRix.ImpedanceRespirationEventArgs class
        /// </summary>
        /// <param name="msg">The message that was received</param>
        public ImpedanceRespirationEventArgs(SemMessage msg)
        {
            // The cast keeps only the low 16 bits of Data.
            this.Impedance = msg.Data;
            // The originating message is kept as the single entry of MessageInfo.
            this.MessageInfo = new SemMessage[] { msg };
        }

        /// <summary>
        /// Gets the impedance
        /// </summary>
        public ushort Impedance
        {
            get
            {
                return this.impedance;
            }

            set
            {
                this.impedance = value;
            }
        }

        /// <summary>
        /// Returns a string representation for the GalraRix.ImpedanceRespirationEventArgs class
        /// </summary>
        /// <returns>Returns a string represenation for the GalraRix.ImpedanceRespirationEventArgs class</returns>
        public override string ToString()
        {
            return "Impedance Respiration Value=" + this.Impedance;
        }
    }
}
