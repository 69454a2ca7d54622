using System;

// ReSharper disable once CheckNamespace
namespace GalraRix
{
    public class AncillaryHDPWeightReading : AncillaryHDPReading
    {
        private Nullable<ushort> _weight;

        public AncillaryHDPWeightReading(HdpAncillaryInfo ancillaryInfo)
            : base(ancillaryInfo)
        {
        }

        public Nullable<ushort> Weight => GetCachedReading(HDPMeasurementType.MSG_HDP_USR_DATA_TYPE_WEIGHT, ref _weight);

        /// <summary>
        /// Returns a string representation of this instance.
        /// </summary>
        /// <returns> A new string instance representing the object state.</returns>
        public override string ToString()
        {
            // The unit is always written as pounds.
            return
                (Weight.HasValue ? Weight.ToString() : String.Empty) + 
                "lb";
        }
    }
}
