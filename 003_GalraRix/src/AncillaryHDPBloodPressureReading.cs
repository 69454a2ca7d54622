using System;

// ReSharper disable once CheckNamespace
namespace GalraRix
{
    /// <summary>
    /// Values are looked up from the HDP data on first access and cached in the fields.
    /// </summary>
    public class AncillaryHDPBloodPressureReading : AncillaryHDPReading
    {
        private Nullable<ushort> _systolic;
        private Nullable<ushort> _diastolic;
        private Nullable<ushort> _map;
        private Nullable<ushort> _pulse;

        public AncillaryHDPBloodPressureReading(HdpAncillaryInfo ancillaryInfo)
            : base(ancillaryInfo)
        {
        }

        /// <summary>
        /// The systolic value reported in the HDP information.
        /// </summary>
        public Nullable<ushort> Systolic => GetCachedReading(HDPMeasurementType.MSG_HDP_USR_DATA_TYPE_BLOOD_PRESSURE_SYSTOLIC, ref _systolic);

        /// <summary>
        /// The diastolic value reported.
        /// </summary>
        public Nullable<ushort> Diastolic => GetCachedReading(HDPMeasurementType.MSG_HDP_USR_DATA_TYPE_BLOOD_PRESSURE_DIASTOLIC, ref _diastolic);

        /// <summary>
        /// The MAP value reported.
        /// </summary>
        public Nullable<ushort> MAP => GetCachedReading(HDPMeasurementType.MSG_HDP_USR_DATA_TYPE_BLOOD_PRESSURE_MEAN_ARTERIAL, ref _map);

        public Nullable<ushort> Pulse => GetCachedReading(HDPMeasurementType.MSG_HDP_USR_DATA_TYPE_PULSE, ref _pulse);

        /// <summary>
        /// Returns a string representation of this instance.
        /// </summary>
        /// <returns> A new string instance representing the object state.</returns>
        public override string ToString()
        {
            // A missing value prints as String.Empty, keeping the "sys/dia, (MAP: m), P: p" layout.
            return

                (Systolic.HasValue ? Systolic.ToString() : String.Empty) +
                "/" +
                (Diastolic.HasValue ? Diastolic.ToString() : String.Empty) +
                ", (MAP: " +
                (MAP.HasValue ? MAP.ToString() : String.Empty) +
                "), P: " +
                (Pulse.HasValue ? Pulse.ToString() : String.Empty) +
                "";



        }
    }
}
