using System;

namespace GalraRix
{
    /// <summary>
    /// This class implements the Heitmann-Buller filter to estimate the core temperature of an individual.
    /// 
    /// The filter works on the simple premise that heart-rate reflects the cardiac output of an individual
    /// and thus is directly proportional to the amount of heat being produced by the body at any time.
    /// A Kalman filter is stepped with each heart rate measurement to update the estimate and its variance.
    /// </summary>
    internal class EstimatedCoreTempCalculator
    {
        #region Members

        private float _coreTemp = 0.0f;
        private float _variance = 0.0f; //This is the uncertainty, when we start we know nothing so variance is undefined
        private float _avgHeartRate = 0.0f;
        private DateTime? _lastUpdated = null;

        private readonly float _qcc;
        private readonly float _rcc;

        private short _version = 1; //Default to version SEM 01

        private Boolean _isStale = false;

        private float _cteStartTemperature = 37.1f;

        public float CoreTempEstimate
        {
            get { return _coreTemp; }
            private set { _coreTemp = value; }
        }

        public float CoreTempVariance
        {
            get { return _variance; }
            private set { _variance = value; }
        }

        public float AverageHeartRateLastMinute
        {
            get { return _avgHeartRate; }
            private set { _avgHeartRate = value; }
        }

        /// <summary>
        /// Time that this estimate was made as reported by the driver.  Note the driver
        /// can't generate this estimate unless there has been a heart rate measurement.
        /// this does not handle the nullability of this value.  If no value is present,
        /// the value is null and should be handled by the client
        /// </summary>
        public DateTime? LastUpdated
        {
            get { return _lastUpdated; }
            private set { _lastUpdated = value; }
        }

        public short Version
        {
            get { return _version; }
            private set { _version = value; }
        }

        /// <summary>
        /// This property is shorthand for IsStale in the StateFlags enumeration.
        /// This should be true when there's some other state that is defining the readings
        /// of the CTE engine such as the target is not wearing the device, the device is disconnected, etc.
        /// </summary>
        public Boolean IsStale
        {
            get { return _isStale; }
            private set { _isStale = value; }
        }

        /// <summary>
        /// This property returns the state of this engine at the current time so that a client
        /// can understand why the engine is in the state that it's in at any given time.
        /// This is a flag enumeration so it can support more than one state at once.
        /// </summary>
        public CTEStateFlags Flags
        {
            get
            {
                // Versions below 4 never report any state flags, not even Initializing.
                if (Version < 4)
                {
                    return CTEStateFlags.None;
                }

                DateTime? lastUpdated = LastUpdated;
                // No heart-rate step has happened since the last reset, so the estimate is still
                // the start value.
                if (!lastUpdated.HasValue)
                {
                    return CTEStateFlags.Initializing;
                }

                CTEStateFlags retVal = CTEStateFlags.None;

                if (IsStale)
                {
                    retVal |= CTEStateFlags.Stale;
                }

                if (this.CoreTempVariance > MaximumAllowableErrorLevel)
                {
                    retVal |= CTEStateFlags.LowQuality;
                }

                return retVal;

            }

        }

        private float MaximumAllowableErrorLevel
        {
            // 25% of the model uncertainty: 0.05 for version 4, 0.005 below it.
            get { return this.StdSdevModelUncertainity / 100f * 25f; }
        }


        private float StdSdevModelUncertainity
        {
            get { return this.Version < 4 ? 0.02f : 0.2f; }
        }


        internal float CTEStartTemperature
        {
            get { return _cteStartTemperature; }
            private set { _cteStartTemperature = value; }
        }

        #endregion

        public EstimatedCoreTempCalculator(short sensorAPIVersion, float fStart, float fVariance, float fAvgHeartRate)
        {
            this.CalculateSensorConstants(sensorAPIVersion, out _qcc, out _rcc);

            this.CalculateEstimate(fStart, fVariance, fAvgHeartRate);
        }

        public EstimatedCoreTempCalculator(short sensorAPIVersion, float? startingTemp, int? stepAheadValue)
        {
            this.CalculateSensorConstants(sensorAPIVersion, out _qcc, out _rcc);

            // Version 1, or a caller-supplied start, begins with zero variance; otherwise the
            // default start is treated as uncertain at the model uncertainty.
            this.CalculateEstimate(startingTemp ?? 37.1f, (this.Version == 1 || startingTemp.HasValue) ? 0.0f : StdSdevModelUncertainity, -1.0f);

            // Values of 20 or more add no variance; smaller values count as missed steps up to 20,
            // for example 5 gives 15.
            if (stepAheadValue.HasValue && stepAheadValue.Value < 20)
            {
                // StepVariance marks the estimate stale, so the assignment below is needed to
                // clear it again.
                this.StepVariance(20 - stepAheadValue.Value);
            }

            this.IsStale = false;
        }


        public void Reset(Single? startingTemp, Int32? stepAheadValue)
        {
            Single temp = startingTemp ?? 37.1f;

            this.CalculateEstimate(temp, (this.Version == 1 || startingTemp.HasValue) ? 0.0f : StdSdevModelUncertainity, -1.0f);

            if (stepAheadValue.HasValue && stepAheadValue.Value < 20)
            {
                this.StepVariance(20 - stepAheadValue.Value);
            }

            this.IsStale = false;
        }

        public void StepBuller(float heartRate, DateTime? timeStamp)
        {
            // The incoming value is stored as the average heart rate and fed to the filter as the
            // heart-rate measurement.
            this.AverageHeartRateLastMinute = heartRate;
            // N of 0 runs exactly one filter iteration.
            this.StepKalmanFilter(heartRate, 0);

            this.LastUpdated = timeStamp; //Last updated tracked by last valid step

            this.IsStale = false;
        }

        /// <summary>
        /// This function will slide the variance towards the model uncertainty assuming
        /// no heart rate messages were received over the period that this function
        /// is called.  It also marks the estimate as stale.  Sensor API versions
        /// below 4 are not affected.
        /// </summary>
        /// <param name="N">The number of missed heart rate messages since the last step</param>
        public void StepVariance(int N)
        {
            if (this.Version < 4)
            {
                return;
            }

            // Staleness is set even when N is zero or negative, before the early return.
            this.IsStale = true;

            if (N <= 0)
            {
                return;
            }

            // Moves the variance linearly toward the model uncertainty, saturating at 20 steps;
            // from 0 with N = 5 on version 4 this gives 0.2 / 20 * 5 = 0.05.
            this.CoreTempVariance = this.CoreTempVariance + (this.StdSdevModelUncertainity - this.CoreTempVariance) / 20f * Math.Min(20, N);
        }

        private void StepKalmanFilter(float fHeartRate, int N)
        {
            int i = 0;
            while (i < (N + 1))
            {
                float x_old = this.CoreTempEstimate;

                //This is a linearization of an emperical model for heat load factors based on heart rate
                var a_old = -4.5714f * (x_old * x_old) + 384.4286f * x_old + -7887.1f;
                // g is the derivative of the quadratic in the line above with respect to x_old,
                // which makes it the observation slope of the linearised model.
                float g = ( -9.1428f * x_old ) + 384.4286f;

                //Predicted core temperature variance
                float var_c_old = this.CoreTempVariance + _qcc;

                //Define the Kalman gain
                float den = g * g * var_c_old + _rcc;

                // Kalman gain K = P g / (g^2 P + R), where P is the predicted variance and R is
                // _rcc.
                float cteGain = var_c_old * g / den;

                //Calculate the updated state variables
                var x_filtered = x_old + cteGain * (fHeartRate - a_old);

                //Calculate the updated variance
                var var_c_filtered = (1 - cteGain * g) * var_c_old;

                //Save estimate and variance for next iteration
                CoreTempEstimate = x_filtered;
                CoreTempVariance = var_c_filtered;

                i++;
            }
        }

        private void CalculateSensorConstants(short sensorAPIVersion, out float qcc, out float rcc)
        {
            // Only versions 1 to 4 are accepted; this also sets Version, which later branches
            // depend on.
            if ((sensorAPIVersion < 1) || (sensorAPIVersion > 4))
            {
                throw new ArgumentException("Unknown sensor API version");
            }

            this.Version = sensorAPIVersion;

            if (this.Version >= 2)
            {
                //SEM 02
                qcc = 0.000484f;
                rcc = 356.4544f;
            }
            else
            {
                //Sem 01
                qcc = 0.000529f;
                rcc = 361f;
            }
        }

        private void CalculateEstimate(float fStart, float fVariance, float fAvgHeartRate)
        {
            // The start temperature is clamped to 36.5..40.99, so an out-of-range or default input
            // still yields a bounded estimate.
            this.CoreTempEstimate = Math.Max(CTE.EST_TEMPERATURE_LOW_LIMIT, Math.Min(CTE.EST_TEMPERATURE_HIGH_LIMIT, fStart));

            this.CTEStartTemperature = this.CoreTempEstimate;

            this.CoreTempVariance = fVariance;

            //Avg HR for first time
            this.AverageHeartRateLastMinute = fAvgHeartRate;

            // Clearing LastUpdated makes Flags report Initializing until the next StepBuller.
            this.LastUpdated = null;
        }
    }
}
