/*
 * Wraps an HdpAncillaryInfo and turns its string measurement data into numbers on request.
 * Subclasses pass a measurement type and a reference to their own nullable field to
 * GetCachedReading. GetCachedReading calls LookupReading only while that field is empty and stores
 * a value once one is found.
 */
using System;
using System.Linq;

namespace GalraRix
{
    public class AncillaryHDPReading
    {
        /// <summary>
        /// Set once in the constructor and never null afterwards.
        /// </summary>
        HdpAncillaryInfo _info;

        public AncillaryHDPReading(HdpAncillaryInfo ancillaryInfo)
        {
            if (ancillaryInfo == null)
            {
                throw new ArgumentNullException();
            }

            _info = ancillaryInfo;
        }

        #region Properties

        public DateTime DateStamp => _info.MeasurementTimeInSemTime;

        public string SystemId => _info.SystemId;

        #endregion

        protected Nullable<double> LookupReading(HDPMeasurementType readingType)
        {
            if (_info != null)
            {
                // An empty or null measurement list yields no reading instead of throwing.
                if (_info.Measurements != null && _info.Measurements.Count > 0)
                {
                    // Only the first measurement of the requested type is used, and later
                    // duplicates are ignored.
                    HDPMeasurementInfo m = _info.Measurements.FirstOrDefault(x => x.DataType == readingType);

                    if (m != null)
                    {
                        if (!string.IsNullOrWhiteSpace(m.Data))
                        {
                            // Data with a hex prefix is parsed as base 16, so "0x1F" gives 31;
                            // invalid digits or values beyond 32 bits give null.
                            if (m.Data.StartsWith("0x") || m.Data.StartsWith("0X"))
                            {
                                try
                                {
                                    return new Nullable<double>(Convert.ToInt32(m.Data, 16));
                                }
                                catch
                                {
                                    return default(Nullable<double>);
                                }
                            }

                            // Other data is parsed as a decimal with the current culture, so
                            // "72.5" gives 72.5. A parse failure falls through to the null return
                            // below.
                            try
                            {
                                return new Nullable<double>(Convert.ToDouble(m.Data));
                            }
                            catch { }
                        }
                    }
                }
            }

            return default(Nullable<double>);
        }

        /// <summary>
        /// Only a found value is cached, so a missing reading is looked up again on every access.
        /// The cast drops the fraction, so 72.9 is stored as 72.
        /// </summary>
        protected Nullable<ushort> GetCachedReading(HDPMeasurementType type, ref Nullable<ushort> variable)
        {
            if(!variable.HasValue)
            {
                var val = LookupReading(type);

                if(val.HasValue)
                {
                    variable = (ushort)val.Value;
                }
            }

            return variable;
        }

        protected Nullable<double> GetCachedReading(HDPMeasurementType type, ref Nullable<double> variable)
        {
            if (!variable.HasValue)
            {
                var val = LookupReading(type);

                if (val.HasValue)
                {
                    variable = val.Value;
                }
            }

            return variable;
        }

        /// <summary>
        /// As the ushort overload, the int cast truncates, so -3.7 becomes -3.
        /// </summary>
        protected Nullable<int> GetCachedReading(HDPMeasurementType type, ref Nullable<int> variable)
        {
            if (!variable.HasValue)
            {
                var val = LookupReading(type);

                if (val.HasValue)
                {
                    variable = (int)val.Value;
                }
            }

            return variable;
        }
    }
}
