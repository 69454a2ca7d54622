/*
 * Builds a skin temperature event from one message and keeps that message in MessageInfo.
 */
using System;

namespace GalraRix
{
    /// <summary>
    /// Skin temperature in Deg.C event args
    /// </summary>
    public sealed class SkinTemperatureEventArgs : SemMessageEventArgs
    {
        #region Private variables
        private Double _temperature = 0;
        #endregion

        #region Constructors
        public SkinTemperatureEventArgs( SemMessage msg )
        {
            // The raw value is in tenths of a degree: a TwosComplement result of 365 gives 36.5.
            this.TemperatureDeg = SemUtility.TwosComplement( msg.Data ) / 10.0;
            this.MessageInfo = new[] { msg };
        }
        #endregion

        #region Properties
        public Double TemperatureDeg { get { return this._temperature; } set { this._temperature = value; } }
        #endregion

        #region Public methods
        public override String ToString()
        {
            return "Skin Temperature (Deg.C): " + TemperatureDeg;
        }
        #endregion
    }
}
