using System;

namespace GalraRix
{
    /// <summary>
    /// Please note that GSR is inverse relationship to GSR Value
    /// Larger the value (on raw scale), smaller the GSR 
    /// value (in Siemens)
    /// </summary>
    public sealed class GalvanicSkinResistanceEventArgs : SemMessageEventArgs
    {
        #region Members
        Int32 _nReading;

        #endregion

        #region Constructors
        /// <summary>
        /// Accept the galvanic skin resistance reading from the sensor.
        /// </summary>
        public GalvanicSkinResistanceEventArgs(SemMessage msg)
        {
            this.Reading = msg.Data;

            MessageInfo = new SemMessage[] { msg };
        }

        #endregion

        #region Properties
        public Int32 Reading
        {
            get { return _nReading; }
            set { _nReading = value; }
        }

        public Double Reading100MicroSiemens
        {
            get
            {
                // Zero would divide by zero, so -1 is returned as an out-of-range marker.
                if (Reading == 0)
                {
                    return (-1);
                }

                Double nume = 1;
                // The scaling chain gives 1e8 * 0.00000742 * 3.778 / (0.00293 * Reading); larger
                // raw readings yield smaller conductance.
                Double denom = Reading * 0.00293; //KOhms
                denom /= 3.778; // meter
                denom /= 0.00000742; // meter per microSiemen
                Double result = nume / denom;
                result *= 100000000; // Returning 1/10th of a microSiemen instead of per microSiemen
                return result;
            }
        }
        #endregion

        public override string ToString()
        {
            return "GSR: " + this.Reading + "\nGSR Siemes: " + this.Reading100MicroSiemens;
        }
    }
}
