using System;

namespace GalraRix
{
    /// <summary>
    /// Converts three accelerometer samples (vertical, lateral, longitudinal) into milli-g values
    /// and their combined magnitude.
    /// </summary>
    public sealed class AccelerometerSemMessageEventArgs : SemMessageEventArgs
    {
        private double _vertical_mG;
        private double _lateral_mG;
        private double _longitudinal_mG;
        private double _resultant_mG;
        private short _verticalRaw;
        private short _lateralRaw;
        private short _longitudinalRaw;
        private SemDevice.AccelerometerEncodingType _encodingFormat;

        public AccelerometerSemMessageEventArgs(SemMessage vMessage, SemMessage lMessage, SemMessage wMessage, SemDevice.AccelerometerEncodingType encodingFormat)
            : base()
        {
            // The raw fields are always filled through the two's-complement conversion, whichever
            // encoding is in use.
            this.VerticalRaw = SemUtility.TwosComplement(vMessage.Data);
            this.LateralRaw = SemUtility.TwosComplement(lMessage.Data);
            this.LongitudinalRaw = SemUtility.TwosComplement(wMessage.Data);
            this.EncodingFormat = encodingFormat;

            // An unrecognised encoding leaves all three axis values at 0, so the resultant is 0 as
            // well.
            switch (encodingFormat)
            {
                case SemDevice.AccelerometerEncodingType.TenBitZeroCentered:
                    // Firmware currently (version 3.3.x) encodes the acceleromter counts relative to zero.  
                    // A zero G signal (at least what we experience now) seems to hover around 548 
                    // The Git hub version makes obvious the fact that the scale value (x9.12) is in milliGs
                    this.Vertical_mG = (vMessage.Data - 548) * 9.12;
                    // Uses the unconverted Data minus an offset of 548; for example, 600 gives
                    // (600-548)*9.12 = 474.24 mG.
                    this.Lateral_mG = (lMessage.Data - 548) * 9.12;
                    this.Longitudinal_mG = (wMessage.Data - 548) * 9.12;
                    break;
                case SemDevice.AccelerometerEncodingType.TwelveBitTwosComplement:
                    // Firmware currently transmits 12-bit data as two's complement encoding  
                    // The Git hub version makes obvious the fact that the scale value (x3.90) is in milliGs
                    this.Vertical_mG = (this.VerticalRaw) * 3.9000000953674316;
                    // This constant is the single-precision value of 3.9 carried as a double; for
                    // example, raw -256 gives about -998.4 mG.
                    this.Lateral_mG = (this.LateralRaw) * 3.9000000953674316;
                    this.Longitudinal_mG = (this.LongitudinalRaw) * 3.9000000953674316;
                    break;
                default:
                    break;
            }

            // Vector magnitude, computed after the per-axis values are set; for example, 300, 400
            // and 0 give 500 mG.
            this.Resultant_mG = Math.Sqrt((this.Vertical_mG * this.Vertical_mG) + (this.Lateral_mG * this.Lateral_mG) + (this.Longitudinal_mG * this.Longitudinal_mG));

            // Holds the source messages in vertical, lateral, longitudinal order.
            this.MessageInfo = new SemMessage[] { vMessage, lMessage, wMessage };
        }

        /// <summary>
        /// Overrides the object's ToString method to provide a meaningful message of the instance's
        /// current state
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "AccelerometerSemMessageEventArgs: VertRaw=" + this.VerticalRaw + " LatRaw=" + this.LateralRaw + " LongRaw=" + this.LongitudinalRaw +
                " Vert_mG=" + this.Vertical_mG + " Lat_mG=" + this.Lateral_mG + " Long_mG=" + this.Longitudinal_mG;
        }

        public double Vertical_mG
        {
            get { return _vertical_mG; }
            set { _vertical_mG = value; }
        }

        public double Lateral_mG
        {
            get { return _lateral_mG; }
            set { _lateral_mG = value; }
        }

        public double Longitudinal_mG
        {
            get { return _longitudinal_mG; }
            set { _longitudinal_mG = value; }
        }

        public double Resultant_mG
        {
            get { return _resultant_mG; }
            set { _resultant_mG = value; }
        }

        public SemDevice.AccelerometerEncodingType EncodingFormat
        {
            get { return _encodingFormat; }
            set { _encodingFormat = value; }
        }

        public short VerticalRaw
        {
            get { return _verticalRaw; }
            set { _verticalRaw = value; }
        }

        public short LateralRaw
        {
            get { return _lateralRaw; }
            set { _lateralRaw = value; }
        }

        public short LongitudinalRaw
        {
            get { return _longitudinalRaw; }
            set { _longitudinalRaw = value; }
        }
    }
}
