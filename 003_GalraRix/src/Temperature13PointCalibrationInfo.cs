/*
 * Holds thirteen optional integer calibration points, each null until set, behind a range-checked
 * indexer, and formats them as one comma-separated line.
 */
using System;
using System.Text;

namespace GalraRix
{
    public sealed class Temperature13PointCalibrationInfo
    {
        private Int32?[] _calibrationPoints = new Int32?[13];

        public Int32? this[ Int32 index ]
        {
            get
            {
                // Both accessors reject indexes outside 0 to 12 with IndexOutOfRangeException
                // before touching the array.
                if ( index < 0 || index > 12 )
                {
                    throw new IndexOutOfRangeException("Index 0-12 inclusive");
                }

                return this._calibrationPoints[index];
            }
            set
            {
                if ( index < 0 || index > 12 )
                {
                    throw new IndexOutOfRangeException("Index 0-12 inclusive");
                }

                this._calibrationPoints[index] = value;
            }
        }

        public override String ToString()
        {
            StringBuilder _sb = new StringBuilder("Split by Commas: ");
            // Unset points print as UNSET. With only point 0 set to 5, the output is "Split by
            // Commas: 5, UNSET, ..." with twelve UNSET entries and no trailing separator.
            for ( Int32 _i = 0; _i < 13; _i++ )
            {
                Nullable<Int32> _temp = this[_i];
                String _val = ( _temp.HasValue ? ( _temp = this[_i] ).ToString() : "UNSET" );
                _sb.Append( _val );
                if ( _i < 12 )
                {
                    _sb.Append(", ");
                }
            }
            return _sb.ToString();
        }
    }
}
