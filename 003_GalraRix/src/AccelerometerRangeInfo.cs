using System.Linq;

namespace GalraRix
{
    /// <summary>
    /// This class is used to store min and max extents for 3-D (three axis) accelerometers
    /// </summary>
    public sealed class AccelerometerRangeInfo
    {
        /*************
         * This class contains six fields that store the previously observed (if any) extents for a
         * three-axis accelerometer.  In the current hardware implementation the unit will record
         * the min and max +/- G values on the vertical, lateral, and longitudinal axes.
         * The reason for the distinction between min and max for each axis is that the 3.5.X
         * firmware stored the data as a 10-bit two's complement number which overflows between +511
         * and -511.  If during the course of a start log event, the data value went from 510 to -511, you
         * wind up with a start and end on the same value, which is a problem when you go to create your
         * summary.  Keeping the max and min values on each axis guards against this possible overflow
         * ***********/
        private int? _lateralMax = null;
        /// <summary>
        /// Each value stays null until an extent has been observed, so "not yet seen" is kept apart
        /// from a real zero.
        /// </summary>
        private int? _lateralMin = null;

        private int? _verticalMax = null;
        private int? _verticalMin = null;
        
        private int? _longitudinalMax = null;
        private int? _longitudinalMin = null;

        public int? LateralMax
        {
            get { return _lateralMax; }
            set { _lateralMax = value; }
        }

        public int? LateralMin
        {
            get { return _lateralMin; }
            set { _lateralMin = value; }
        }

        public int? VerticalMax
        {
            get { return _verticalMax; }
            set { _verticalMax = value; }
        }

        public int? VerticalMin
        {
            get { return _verticalMin; }
            set { _verticalMin = value; }
        }

        public int? LongitudinalMax
        {
            get { return _longitudinalMax; }
            set { _longitudinalMax = value; }
        }

        public int? LongitudinalMin
        {
            get { return _longitudinalMin; }
            set { _longitudinalMin = value; }
        }

        public override string ToString()
        {
            // Every extent is printed as Max/Min, with "null" standing for an extent that has not
            // been recorded.
            return "AccelerometerRangeInfo: Lat=" + (!(this.LateralMax.HasValue) ? "null" : this.LateralMax.ToString()) + "/" + (!(this.LateralMin.HasValue) ? "null" : this.LateralMin.ToString()) +
                " Vert=" + (!(this.VerticalMax.HasValue) ? "null" : this.VerticalMax.ToString()) + "/" + (!(this.VerticalMin.HasValue) ? "null" : this.VerticalMin.ToString()) +
                " Long=" + (!(this.LongitudinalMax.HasValue) ? "null" : this.LongitudinalMax.ToString()) + "/" + (!(this.LongitudinalMin.HasValue) ? "null" : this.LongitudinalMin.ToString());
        }
    }
}
