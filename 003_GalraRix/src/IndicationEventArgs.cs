//--------------------------------------------------------------------------------------------
// File: IndicationEventArgs.cs
//
// Description:
// Contains the implementation of the IndicationEventArgs class
//--------------------------------------------------------------------------------------------

using System;
namespace GalraRix
{
    /// <summary>
    /// Implements the GalraRix.IndicationEventArgs class
    /// </summary>
    public sealed class IndicationEventArgs : SemMessageEventArgs
    {
        private IndicationType indicationCode;
        private IndicationState indicationState;
        /// <summary>
        /// Inherits from EventArgs to provide typed properties for HDP indications
        /// </summary>
        /// <param name="msg">The message received to parse</param>
        public IndicationEventArgs(SemMessage msg)
        {
            // Codes with no matching IndicationType member map to Unknown instead of an undefined
            // enum value.
            if (Enum.IsDefined(typeof(IndicationType), (int)msg.Data))
                this.Code = (IndicationType)msg.Data;
            else
                this.Code = IndicationType.Unknown;
            // Only the Indication message type means Set; every other message type is taken as
            // Clear.
            this.State = (msg.Message == SemMessageType.Indication) ? IndicationEventArgs.IndicationState.Set : IndicationEventArgs.IndicationState.Clear;
            this.MessageInfo = new SemMessage[] { msg };
        }

        /// <summary>
        /// Gets the indication code
        /// </summary>
        public IndicationType Code
        {
            get
            {
                return this.indicationCode;
            }

            set
            {
                this.indicationCode = value;
            }
        }

        /// <summary>
        /// Gets the indication state
        /// </summary>
        public IndicationState State 
        {
            get
            {
                return this.indicationState;
            }

            set
            {
                this.indicationState = value;
            }
        }

        /// <summary>
        /// Contains a string representation of the GalraRix.IndicationEventArgs class
        /// </summary>
        /// <returns>Returns a string representation of the GalraRix.IndicationEventArgs</returns>
        public override string ToString()
        {
            // The raw code is printed as well, so an Unknown code can still be identified.
            return "Indication: code=" + this.Code + " value=" + (int)MessageInfo[0].Data + " State=" + this.State;
        }

        /// <summary>
        /// Iindicate the set or clear state of the flag
        /// </summary>
        public enum IndicationState
        {
            /// <summary>
            /// Indicates the flag is cleared
            /// </summary>
            Clear,
            /// <summary>
            /// Indicates the flag is set
            /// </summary>
            Set
        }
    }

    /// <summary>
    /// Implements the GalraRix.LeadOffLevelInfo class.
    /// </summary>
    public sealed class LeadOffLevelInfo
    {
        /// <summary>
        /// Each threshold is nullable; null means that threshold was not supplied, and ToString
        /// prints "null" for it.
        /// </summary>
        private int? amberToGreen;
        private int? greenToAmber;
        private int? downgradeFromRed;
        private int? elevateToRed;

        /// <summary>
        /// Gets or sets a value indicating the GalraRix.Command.SetDeviceConfig s_lessEqual value that the HDP device shall advance to AMBER state. As soon as the devices goes BELOW this value, the state is upgraded
        /// </summary>
        public int? AmberToGreen
        {
            get
            {
                return this.amberToGreen;
            }

            set
            {
                this.amberToGreen = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the GalraRix.Command.SetDeviceConfig s_lessEqual value that the HDP device shall advance to GREEN state (contact is good)
        /// </summary>
        public int? GreenToAmber
        {
            get
            {
                return this.greenToAmber;
            }

            set
            {
                this.greenToAmber = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the GalraRix.Command.SetDeviceConfig s_higherEqual value that the HDP device shall advance from RED state (contact is bad) to AMBER state (unkonwn, continue monitoring)
        /// </summary>
        public int? DowngradeFromRed
        {
            get
            {
                return this.downgradeFromRed;
            }

            set
            {
                this.downgradeFromRed = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating GalraRix.Command.SetDeviceConfig s_higherEqual value that the HDP device shall advance to RED state (contact is bad) AS SOON AS possible. This shall happen regardless of the current device state
        /// </summary>
        public int? ElevateToRed
        {
            get
            {
                return this.elevateToRed;
            }

            set
            {
                this.elevateToRed = value;
            }
        }

        /// <summary>
        /// Returns a string representation of the GalraRix.LeadOffLevelInfo class
        /// </summary>
        /// <returns>Returens a string representation of the GalraRix.LeadOffLevelInfo class </returns>
        public override string ToString()
        {
            string result = "Green to Amber=" + ((this.GreenToAmber != null) ? this.GreenToAmber.ToString() : "null") + " Elevate to Red=" +
                    ((this.ElevateToRed != null) ? this.ElevateToRed.ToString() : "null") + " Downgrade from Red=" + 
                    ((this.DowngradeFromRed != null) ? this.DowngradeFromRed.ToString() : "null") + " Amber to Green=" +
                    ((this.AmberToGreen != null) ? this.AmberToGreen.ToString() : "null");

            return result;
        }
    }
}
