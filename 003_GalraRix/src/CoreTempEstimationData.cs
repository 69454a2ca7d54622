/*
 * Holds one set of core temperature estimation results, most of them nullable so that a missing
 * value is not mistaken for zero. The constructor and Reset both put every field back to that
 * empty state with a given algorithm version. CreateDTO builds a fresh object from the current
 * values, with the estimate and the HSI values rounded to two decimal places.
 */
using System;

namespace GalraRix
{
    /// <summary>
    ///  Holds the CTE Calculations Data
    /// </summary>
    public class CoreTempEstimationData
    {
        /// <summary>
        /// Delegates to Reset, so a new object and a reset one start from exactly the same state.
        /// </summary>
        internal CoreTempEstimationData(short version)
        {
            Reset(version);
        }

        /// <summary>
        /// Algorithm Version
        /// </summary>
        public short AlgorithmVersion { get; set; }

        /// <summary>
        /// Prediction Period In Mins
        /// </summary>
        public short HSIPredictionPeriodInMins { get; set; }

        /// <summary>
        /// CoreTemperature Estimate
        /// </summary>
        public double? CoreTemperatureEstimate { get; set; }

        /// <summary>
        /// Age In Seconds
        /// </summary>
        public int? DataAgeInSeconds { get; set; }

        /// <summary>
        /// CorePillSerial Id
        /// </summary>
        public uint? CorePillSerialId { get; set; }

        /// <summary>
        /// Estimated HSI
        /// </summary>
        public double? EstimatedHSI { get; set; }

        /// <summary>
        /// HSI
        /// </summary>
        public double? HSI { get; set; }

        /// <summary>
        /// Estimated Predicted HSI
        /// </summary>
        public double? EstimatedPredictedHSI { get; set; }

        /// <summary>
        /// Predicted HSI
        /// </summary>
        public double? PredictedHSI { get; set; }

        /// <summary>
        /// CTE Start Temp
        /// </summary>
		public double? CTEStartTemperature { get; set; }

        /// <summary>
        /// CTE Variance
        /// </summary>
		public double? CTEVariance { get; set; }

        /// <summary>
        /// CTE Flags
        /// </summary>
        public CTEStateFlags CTEFlags { get; set; }

        /// <summary>
        /// Returns a separate object, and every field is a value type, so later changes or Reset
        /// calls on this instance leave the copy as it was.
        /// </summary>
        internal CoreTempEstimationData CreateDTO()
        {
            // The constructor's Reset runs first, then the initializer overwrites each listed
            // field. A null stays null and any other rounded value goes to two places with
            // midpoints away from zero, e.g. 37.125 becomes 37.13 and -1.125 becomes -1.13. The -1
            // fallback is never reached because the null check comes first. CTEStartTemperature
            // and CTEVariance are copied unrounded.
            var dto = new CoreTempEstimationData(AlgorithmVersion)
            {
                CoreTemperatureEstimate = CoreTemperatureEstimate == null ? (double?)null : Math.Round(CoreTemperatureEstimate ?? -1, 2, MidpointRounding.AwayFromZero),
                DataAgeInSeconds = DataAgeInSeconds,
                EstimatedHSI = EstimatedHSI == null ? (double?)null : Math.Round(EstimatedHSI ?? -1, 2, MidpointRounding.AwayFromZero),
                HSI = HSI == null ? (double?)null : Math.Round(HSI ?? -1, 2, MidpointRounding.AwayFromZero),
                PredictedHSI = PredictedHSI == null ? (double?)null : Math.Round(PredictedHSI ?? -1, 2, MidpointRounding.AwayFromZero),
                EstimatedPredictedHSI = EstimatedPredictedHSI == null ? (double?)null : Math.Round(EstimatedPredictedHSI ?? -1, 2, MidpointRounding.AwayFromZero),
                HSIPredictionPeriodInMins = HSIPredictionPeriodInMins,
                CorePillSerialId = CorePillSerialId,
                CTEStartTemperature = CTEStartTemperature,
                CTEVariance = CTEVariance,
                CTEFlags = CTEFlags
            };
            return dto;
        }

        /// <summary>
        /// HSIPredictionPeriodInMins is not nullable, so -1 marks it as unset. The nullable fields
        /// go to null and the flags to None.
        /// </summary>
        internal void Reset(short version)
        {
            CoreTemperatureEstimate = HSI = PredictedHSI = null;
            DataAgeInSeconds = null;
            EstimatedHSI = EstimatedPredictedHSI = null;
            AlgorithmVersion = version;
            HSIPredictionPeriodInMins = -1;
            CorePillSerialId = null;
            CTEStartTemperature = null;
            CTEVariance = null;
            CTEFlags = CTEStateFlags.None;
        }
    }
}
