using System;

// ReSharper disable once CheckNamespace
namespace GalraRix
{
    public class AncillaryHDPOxygenSaturationReading : AncillaryHDPReading
    {
        private Nullable<ushort> _sats;
        private Nullable<ushort> _pulse;

        public AncillaryHDPOxygenSaturationReading(HdpAncillaryInfo ancillaryInfo)
            : base(ancillaryInfo)
        {
        }

        public Nullable<ushort> Saturation => GetCachedReading(HDPMeasurementType.MSG_HDP_USR_DATA_TYPE_OXIMETRY_SATURATION, ref _sats);

        public Nullable<ushort> Pulse => GetCachedReading(HDPMeasurementType.MSG_HDP_USR_DATA_TYPE_OXIMETRY_PULSE, ref _pulse);

        /// <summary>
        /// Returns a string representation of this instance.
        /// </summary>
        /// <returns> A new string instance representing the object state.</returns>
        public override string ToString()
        {
            // A missing value prints as String.Empty while keeping the "sat, (P: p)" layout.
            return
                (Saturation.HasValue ? Saturation.ToString() : String.Empty) +
                ", (P: " +
                (Pulse.HasValue ? Pulse.ToString() : String.Empty) +
                ")";
        }
    }
}
