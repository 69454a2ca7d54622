/*
 * Turns a stream of per-sample summaries into a core temperature estimate and a heat strain index
 * (HSI) for each session, and writes the results back onto the sample. Update is the entry point:
 * it checks the sample, restarts the session when the sensor changes, time goes backwards or 20
 * minutes pass without updates, buffers the last minute of heart rate and pill temperature, and
 * steps the calculator once per minute. CTEState holds all per-session data, and the two HSI
 * methods read its start temperature. Listeners learn about resets through OnStateChanged and can
 * supply a start temperature through OnCTEResetTemperature.
 */
namespace GalraRix
{
    using System;
    using System.Linq;
    using System.Collections.Generic;

    class CTE
    {
        #region Internal Constants

        /// <summary>
        /// The EST limits bound the calculator's estimate when it is turned into an HSI; outside
        /// 36.5 to 40.99 the estimated HSI is reported as missing.
        /// </summary>
        internal const float EST_TEMPERATURE_LOW_LIMIT = 36.5f;
        internal const float EST_TEMPERATURE_HIGH_LIMIT = 40.99f;
        /// <summary>
        /// The CORE limits filter raw pill readings before buffering, and bound the one-minute pill
        /// average when the measured HSI is computed.
        /// </summary>
        internal const float CORE_TEMPERATURE_LOW_LIMIT = 35.0f;
        internal const float CORE_TEMPERATURE_HIGH_LIMIT = 42.0f;

        /// <summary>
        /// From version 2 onward this is the fixed start temperature of the HSI scale, replacing
        /// the tracked minimum estimate.
        /// </summary>
        internal const float BASE_TEMP_HSI = 36.5f;

        #endregion

        #region Public Static Members

        /// <summary>
        /// The version is static, so selecting one changes the behaviour of every CTE instance,
        /// including ones already running.
        /// </summary>
        public const short MAX_ALGO_VERSION = 4;
        private static short currentVersion = MAX_ALGO_VERSION;
        public static short CurrentVersion { get { return currentVersion; } }
        private static void SetCurrentVersion(short value) { currentVersion = value; }
        /// <summary>
        /// Accepts 1 to MAX_ALGO_VERSION inclusive. Existing instances pick up the new version on
        /// their next reset of currentData.
        /// </summary>
        public static void SelectAlgorithmVersion(short inVersion) {
            if ((inVersion < 1) || (inVersion > CTE.MAX_ALGO_VERSION))
            {
                throw new ArgumentOutOfRangeException("Invalid CTE Algorithm version");
            }

            SetCurrentVersion(inVersion);
        }


        #endregion

        #region Public Members

        /// <summary>
        /// OnStateChanged is raised on every reset. OnCTEResetTemperature is raised just before the
        /// calculator is restarted, and its event args are then read for the start temperature and
        /// its TTL.
        /// </summary>
        public EventHandler<HSIStateArgs> OnStateChanged { get { return onStateChanged; } set { onStateChanged = value; } }
        public EventHandler<CTEResetTemperatureEventArgs> OnCTEResetTemperature { get { return onCTEResetTemperature; } set { onCTEResetTemperature = value; } }
        public CoreTempEstimationData CurrentData { get { return currentData; } }

        /// <summary>
        /// Clears both the published data and the session state, and sets how many minutes ahead
        /// the predicted HSI looks. Update also calls this when the sensor changes or time runs
        /// backwards, passing the current period and pill id so they are kept.
        /// </summary>
        public void ResetAll(byte minToPredict, HSIStateFlags extraFlags, uint? knownCorePillId) {
            hsiPredictionPeriod = minToPredict;
            currentData.Reset(CTE.CurrentVersion);
            currentCteState.Reset();
            corePillId = knownCorePillId;

            // Fire StateChanged event so that listeners reset their own state also.
            RaiseStateChanged(HSIStateFlags.Reset | extraFlags);
        }

        // Determines if the data contained is 'viable' when compared to the time that the caller
        // is interested in using it for.
        public bool IsViableData(DateTime? when)
        {
            // The window is half open. If the last update was at t, a request for t+90s is viable,
            // but t+2min or anything before t is not.
            if (!when.HasValue)
                return false;

            if (!currentCteState.LastCTEUpdateTimestamp.HasValue)
                return false;

            DateTime dataWhen = when.Value;

            DateTime cteData = currentCteState.LastCTEUpdateTimestamp.Value;

            if (dataWhen >= cteData)
            {
                return dataWhen < cteData.AddMinutes(2);
            }

            return false;
        }

        #endregion

        #region  Private Members

        // Members
        private EventHandler<HSIStateArgs> onStateChanged;
        private EventHandler<CTEResetTemperatureEventArgs> onCTEResetTemperature;
        /// <summary>
        /// When set, the pill is always looked up by this serial. When null, the pill is chosen
        /// from recent buffered samples.
        /// </summary>
        private uint? corePillId;

        // Reset parameters
        private byte hsiPredictionPeriod = 15;

        // Per update data
        private readonly CoreTempEstimationData currentData = new CoreTempEstimationData(CurrentVersion);
        /// <summary>
        /// Created once and reset in place, so the heart rate list object can survive resets and is
        /// only emptied.
        /// </summary>
        private readonly CTEState currentCteState = new CTEState();

        #region Private Classes

        /// <summary>
        /// One buffered sample. Either value may be null, but a sample is only stored when at least
        /// one of them is set.
        /// </summary>
        sealed class HRBuffer
        {
            private DateTime timestamp;
            private double? heartRate;
            private double? coreTemperature;
            private uint pillSerialId;
            /// <summary>
            /// Used to detect a pill reading that is already buffered, so the same reading is not
            /// counted twice in the average.
            /// </summary>
            private DateTime pillLastUpdatedTime;

            public DateTime Time { get { return timestamp; } set { timestamp = value; } }
            // HR from the ECG
            public double? HeartRate { get { return heartRate; } set { heartRate = value; } }
            // Core temperature from the pill
            public double? CoreTemperature { get { return coreTemperature; } set { coreTemperature = value; } }
            public uint PillSerialId { get { return pillSerialId; } set { pillSerialId = value; } }
            public DateTime PillLastUpdatedTime { get { return pillLastUpdatedTime; } set { pillLastUpdatedTime = value; } }
        }

        #endregion

        #endregion

        /// <summary>
        /// Copies the delegate to a local first, so the null check and the call use the same
        /// delegate.
        /// </summary>
        private void RaiseStateChanged(HSIStateFlags state)
        {
            EventHandler<HSIStateArgs> handler = OnStateChanged;
            if (handler != null)
                handler(this, new HSIStateArgs(state));
        }

        /// <summary>
        /// Holds everything that belongs to one session. Update replaces it wholesale through Reset
        /// when a session restarts.
        /// </summary>
        sealed class CTEState
        {
            private DateTime? cteUpdateTimestamp;

            private DateTime? firstHeartRateValueTimestamp;
            private EstimatedCoreTempCalculator cteCalculator;

            // This is all the data that's valid over the last minute.
            private List<HRBuffer> hrBuffers;
            /// <summary>
            /// Only EstimateHSI writes this, and only under version 1. It keeps the lowest estimate
            /// above 36.0 that fell within the limits.
            /// </summary>
            private float? minCoreTempEstimate;

            // If this ever changes (on sensor detection), reset all calculated data.
            private string sensorId;

            public DateTime? LastCTEUpdateTimestamp { get { return cteUpdateTimestamp; } set { cteUpdateTimestamp = value; } }
            public DateTime? FirstHeartRateValueTimestamp { get { return firstHeartRateValueTimestamp; } set { firstHeartRateValueTimestamp = value; } }
            public EstimatedCoreTempCalculator Calculator { get { return cteCalculator; } set { cteCalculator = value; } }
            public List<HRBuffer> HeartRateBuffers { get { return hrBuffers; } set { hrBuffers = value; } }
            public float? MinimumCTEStartTemp { get { return minCoreTempEstimate; } set { minCoreTempEstimate = value; } }
            public string SensorId { get { return sensorId; } set { sensorId = value; } }

            /// <summary>
            /// Update only reuses the stored calculator when both a last update time and a
            /// calculator exist; otherwise it starts fresh.
            /// </summary>
            public bool IsInitialized()
            {
                if (!cteUpdateTimestamp.HasValue)
                    return false;

                if (Calculator == null)
                    return false;

                return true;
            }

            /// <summary>
            /// Nulling SensorId means the next Update adopts the sensor id of the incoming sample
            /// instead of treating it as a sensor change.
            /// </summary>
            public void Reset()
            {
                SensorId = null;
                cteUpdateTimestamp = null;
                firstHeartRateValueTimestamp = null;
                MinimumCTEStartTemp = null;
                Calculator = null;
                if (HeartRateBuffers != null)
                    HeartRateBuffers.Clear();
            }

            /// <summary>
            /// Averages heart rates at or above zero whose time is strictly after when minus one
            /// minute, rounded to 2 decimals. For example, 90, 95 and 100 give 95. It returns -1
            /// when there is no session or no qualifying sample, and callers treat that as no heart
            /// rate.
            /// </summary>
            public float SMA(DateTime when)
            {
                try
                {
                    if (HeartRateBuffers == null || cteUpdateTimestamp == null)
                        return -1;

                    DateTime lastOneMinute = when.AddMinutes(-1);
                    HRBuffer[] items = HeartRateBuffers.Where(s => s.HeartRate.HasValue && s.HeartRate.Value >= 0 && s.Time > lastOneMinute).ToArray();

                    if (items.Length == 0)
                        return -1;

                    return (float)Math.Round(items.Where(item => item.HeartRate.HasValue == true).Average(item => item.HeartRate.Value), 2, MidpointRounding.AwayFromZero);
                }
                catch(ArgumentOutOfRangeException)
                {                    
                    return -1;
                }                                              
            }

            public TempDataForHistoryStore GetLatest1MinAverageCT(DateTime when)
            {
                try
                {
                    if (HeartRateBuffers == null || cteUpdateTimestamp == null)
                        return null;

                    DateTime lastOneMinute = when.AddMinutes(-1);
                    // Same one-minute window as SMA, but over pill temperatures. For example,
                    // 37.10 and 37.30 average to 37.2.
                    HRBuffer[] items = HeartRateBuffers.Where(s => s.CoreTemperature.HasValue && s.CoreTemperature.Value >= 0 && s.Time > lastOneMinute).ToArray();

                    if (items.Length == 0)
                        return null;

                    // Samples are inserted at the front, so First is the newest qualifying sample,
                    // and its pill serial is the one reported.
                    return new TempDataForHistoryStore()
                    {
                        pillSerialId = items.First().PillSerialId,
                        temperature = (float)Math.Round(items.Average(item => item.CoreTemperature.Value), 2, MidpointRounding.AwayFromZero)
                    };
                }
                catch (ArgumentOutOfRangeException)
                {
                    return null;
                }
            }

            /// <summary>
            /// Result of GetLatest1MinAverageCT: the rounded one-minute average and the serial of
            /// the pill that supplied the newest sample.
            /// </summary>
            public sealed class TempDataForHistoryStore
            {
                public float temperature;
                public uint pillSerialId;
            }
        }

        // Internal Methods

        // HSI evaluation
        private float EstimateHSI(CTEState cteState, float cteEstimate, float minEstLimit, float maxEstLimit, float averageHeartRate, float minHR, float maxHR)
        {
            // Version 1 starts from the running minimum kept in the state; version 2 and later
            // always start from BASE_TEMP_HSI.
            float? minCteTemp = cteState.MinimumCTEStartTemp;

            if (CTE.CurrentVersion >= 2)
                minCteTemp = CTE.BASE_TEMP_HSI;

            // Returns -1 when the estimate is outside the limits, when there is no positive start
            // temperature, or when the heart rate is negative. Update treats any negative result
            // as missing.
            if ((cteEstimate >= minEstLimit) && (cteEstimate <= maxEstLimit))
            {
                if ((CTE.CurrentVersion < 2) && (cteEstimate > 36.0f))
                {
                    if (!minCteTemp.HasValue || minCteTemp > cteEstimate)
                    {
                        minCteTemp = cteEstimate;
                        // Persisted so later calls under version 1 keep the lowest start
                        // temperature seen in the session.
                        cteState.MinimumCTEStartTemp = minCteTemp;
                    }
                }

                // If we don't have a valid start temperature or heart rate, don't bother calculating the HSI.
                if ((minCteTemp == null) || (minCteTemp <= 0.0f) || (averageHeartRate < 0))
                    return -1;

                // Temperature rise from the start temperature up to 39.5 and heart rate rise between the limits
                // each contribute up to 5, the result is kept between 0 and 12.
                int heartRateRise = (int)(averageHeartRate - minHR);
                // The rise is truncated to whole beats before scaling. Tracing version 4 with
                // estimate 38.0, heart rate 120 and limits 60 to 180: the heart rate part is
                // 5*60/120 = 2.5, the temperature part is 5*(38.0-36.5)/(39.5-36.5) = 2.5, and the
                // HSI is 5.0.
                float hsiFromHeartRate = 5f * heartRateRise / (maxHR - minHR);

                float hsi = 5f * (cteEstimate - minCteTemp.Value) / (39.5f - minCteTemp.Value);

                hsi += hsiFromHeartRate;

                return (float)Math.Min(12, Math.Max(0, Math.Round(hsi, 2, MidpointRounding.AwayFromZero)));
            }
            else
                return -1.0f;
        }

        /// <summary>
        /// Projects the HSI numMins minutes ahead. A separate calculator, seeded with the current
        /// estimate and variance, is stepped once per minute with the heart rate held constant, and
        /// the HSI formula is applied to the final estimate.
        /// </summary>
        private float EstimatePredictedHSI(CTEState cteState, float cteEstimate, float minEstLimit, float maxEstLimit, float averageHeartRate, float minHR, float maxHR, int numMins, float cteVariance)
        {
            float? minCteTemp = cteState.MinimumCTEStartTemp;

            if (CTE.CurrentVersion >= 2)
                minCteTemp = CTE.BASE_TEMP_HSI;


            // A new calculator is used so the projection never advances the session's own
            // calculator.
            EstimatedCoreTempCalculator calc = new EstimatedCoreTempCalculator(CTE.CurrentVersion, cteEstimate, cteVariance, averageHeartRate);

            for (int i = 0; i < numMins; i++)
            {
                calc.StepBuller(averageHeartRate, null);

                cteEstimate = calc.CoreTempEstimate;
                // Here the limits only decide whether a stepped estimate can lower the version 1
                // start temperature. That minimum stays local and is not written back to the
                // state.
                if ((cteEstimate >= minEstLimit) && (cteEstimate <= maxEstLimit))
                {
                    if ((CTE.CurrentVersion < 2) && (cteEstimate > 36.0f))
                    {
                        if (!minCteTemp.HasValue || minCteTemp > cteEstimate)
                        {
                            minCteTemp = cteEstimate;
                        }
                    }
                }
            }

            // If we don't have a valid start temperature or heart rate, don't bother calculating the HSI.
            if ((minCteTemp == null) || (minCteTemp <= 0.0f) || (averageHeartRate < 0))
                return -1;

            // Same scaling as in EstimateHSI, so the current and predicted values can be compared
            // directly.
            int heartRateRise = (int)(averageHeartRate - minHR);
            float hsiFromHeartRate = 5f * heartRateRise / (maxHR - minHR);

            float hsi = 5f * (cteEstimate - minCteTemp.Value) / (39.5f - minCteTemp.Value);

            hsi += hsiFromHeartRate;

            return (float)Math.Min(12, Math.Max(0, Math.Round(hsi, 2, MidpointRounding.AwayFromZero)));
        }

        /// <summary>
        /// Appends the newest heart rate and pill temperature to the buffer, then drops anything
        /// one minute old or older. It runs on every accepted Update, including the first one after
        /// a restart.
        /// </summary>
        private void StoreLast30sCoreTempAndHR(SemSummaryInfo estData)
        {
            //Caller is free to catch the exception
            if ((currentCteState == null) || (estData == null))
                throw new ArgumentNullException();

            DateTime currentTimestamp;
            // A sample without a session time is ignored, so the buffer is not pruned either.
            if (estData.SessionTime == null)
                return;
            currentTimestamp = estData.SessionTime ?? new DateTime();

            CorePillReading currentPill = null;

            // Minimum heart rate confidence for a beat rate to be buffered: 80 from version 3
            // onward, 75 before.
            double hrConf = CurrentVersion >= 3 ? 80 : 75;

            if (corePillId.HasValue)
            {
                currentPill = estData.Temperature.GetPillById(corePillId.Value);
            }
            else
            {
                // Without a known pill id, the pill that supplied the newest buffered temperature
                // within the last minute is preferred. The latest pill reported is used only when
                // no such temperature is buffered at all.
                HRBuffer firstTempBuffer = currentCteState.HeartRateBuffers == null ? null : currentCteState.HeartRateBuffers.FirstOrDefault(x => (x.CoreTemperature != null) && (x.Time > currentTimestamp.AddMinutes(-1)));

                if (firstTempBuffer != null)
                {
                    currentPill = estData.Temperature.GetPillById(firstTempBuffer.PillSerialId);
                }

                if ((currentPill == null) && (firstTempBuffer == null))
                {
                    currentPill = estData.Temperature.LatestCorePill;
                }
            }

            // Treat the pill reading as stale if it is too far from the session time.
            if (currentPill != null)
            {
                // For example, a pill reading 20 seconds away from the session time, before or
                // after, is dropped, while one 10 seconds away is kept.
                if (Math.Abs((currentPill.LastUpdatedTime - currentTimestamp).TotalSeconds) > 15)
                {
                    currentPill = null;
                }
            }


            // Don't store data if the belt is off.
            if ((estData.Alarms.Sensor & EquipmentAlarm.BeltOff) == 0)
            {
                // Every sample in the buffer carries the session time, which the one-minute
                // windows and pruning compare against.
                HRBuffer front = new HRBuffer();
                front.Time = currentTimestamp;

                // HR 

                if (((estData.Alarms.Sensor & EquipmentAlarm.LeadOff) == 0)
                    && ((estData.QualityConfidence.HeartRateConfidence >= hrConf) && (estData.HeartRate.ECGRate >= 0)))
                {
                    front.HeartRate = estData.HeartRate.ECGRate;
                }

                var corePill = currentPill;
                if ((corePill != null) && (corePill.TemperatureDegC > 0.0f))
                {
                    // A pill reading is stored at most once, keyed by its update time, because the
                    // same reading can arrive with several consecutive samples.
                    if (currentCteState.HeartRateBuffers == null || currentCteState.HeartRateBuffers.All(x => x.PillLastUpdatedTime != currentPill.LastUpdatedTime))
                    {
                        // Readings outside 35 to 42 are not buffered; the heart rate part of the
                        // sample can still be stored.
                        if ((currentPill.TemperatureDegC >= CTE.CORE_TEMPERATURE_LOW_LIMIT) &&
                            (currentPill.TemperatureDegC <= CTE.CORE_TEMPERATURE_HIGH_LIMIT))
                        {
                            front.CoreTemperature = currentPill.TemperatureDegC;
                            front.PillLastUpdatedTime = currentPill.LastUpdatedTime;
                            front.PillSerialId = currentPill.SerialId;
                        }
                    }
                }

                // Only buffer when we have a value of HR or CT
                if (front.HeartRate.HasValue || front.CoreTemperature.HasValue)
                {
                    if (currentCteState.HeartRateBuffers == null)
                        currentCteState.HeartRateBuffers = new List<HRBuffer>();

                    // Inserting at index 0 keeps the list newest first, which FirstOrDefault here
                    // and First in GetLatest1MinAverageCT rely on.
                    currentCteState.HeartRateBuffers.Insert(0, front);
                }
            }

            // prune older ones... whatever may be the reason for not being able to create a buffer above
            if (currentCteState.HeartRateBuffers != null)
                currentCteState.HeartRateBuffers = currentCteState.HeartRateBuffers.Where(x => x.Time > currentTimestamp.AddMinutes(-1)).ToList();
        }

        /// <summary>
        /// Returns true only when this call advanced the estimate and moved the start of the next
        /// minute. minHR and maxHR set the heart rate range that maps onto 0 to 5 in the HSI.
        /// Whatever path is taken, the finally block writes currentData into estimatedData.HSI.
        /// </summary>
        public bool Update(SemSummaryInfo estimatedData, float minHR = 60, float maxHR = 180)
        {
            bool estimateUpdated = false;
            CTEState.TempDataForHistoryStore latest1MinAverageCoreTemp = null;

            DateTime? now;
            now = estimatedData.SessionTime;

            try
            {
                // An unverified or missing time, or a blank sensor id, leaves all state untouched.
                // The outputs are still written from the previous results.
                if (!now.HasValue || String.IsNullOrWhiteSpace(estimatedData.SensorId) || !estimatedData.IsSessionTimeVerified)
                {
                    return false;
                }

                EstimatedCoreTempCalculator calc = null;
                if (currentCteState.IsInitialized())
                {
                    calc = currentCteState.Calculator;
                    latest1MinAverageCoreTemp = currentCteState.GetLatest1MinAverageCT(now.Value);
                }

                if (currentCteState.SensorId == null)
                {
                    // We don't know the sensor for the current pairing yet.
                    currentCteState.SensorId = estimatedData.SensorId;
                }

                // When this check fails, the reset also clears SensorId, so the next sample adopts
                // its sensor id and starts the new session.
                if (currentCteState.SensorId != estimatedData.SensorId)
                {
                    // Sensor has changed. Yet another new session.
                    ResetAll(hsiPredictionPeriod, HSIStateFlags.NewSession, corePillId);

                    // No updates. It is a reset in any case.
                    return false;
                }

                if (currentCteState.LastCTEUpdateTimestamp.HasValue)
                {
                    // Timestamp must be increasing, otherwise the session time was reset.
                    if (now <= currentCteState.LastCTEUpdateTimestamp)
                    {
                        ResetAll(hsiPredictionPeriod, HSIStateFlags.NewSession, corePillId);

                        // No updates. It is a reset in any case.
                        return false;
                    }
                }

                // Keeps the calculator's last average, and becomes -1 whenever the session
                // restarts below.
                float sma = calc == null ? -1 : calc.AverageHeartRateLastMinute;

                bool recomputedState = false;

                // Calculator == null means that it's a fresh calculation; also start over after 20 minutes without updates.
                if ((calc == null) || (currentCteState.LastCTEUpdateTimestamp == null) || (now > currentCteState.LastCTEUpdateTimestamp.Value.AddMinutes(20)) || ((calc.LastUpdated != null) && (now > calc.LastUpdated.Value.AddMinutes(20))))
                {
                    // Listeners may fill in the start temperature and its TTL on these args before
                    // the calculator is built or reset from them.
                    var @event = OnCTEResetTemperature;
                    var eventArgs = new CTEResetTemperatureEventArgs();

                    if (@event != null)
                    {
                        @event(this, eventArgs);
                    }

                    if (calc == null)
                    {
                        calc = new EstimatedCoreTempCalculator(CurrentVersion, eventArgs.StartTemperature, eventArgs.StartTemperatureTTL);
                    }

                    calc.Reset(eventArgs.StartTemperature, eventArgs.StartTemperatureTTL);

                    // Resetting the state clears the calculator, so the calculator has to be
                    // attached again afterwards. The last update time and the first heart rate
                    // time both start at this sample.
                    currentCteState.Reset();
                    currentCteState.Calculator = calc;
                    currentCteState.LastCTEUpdateTimestamp = estimatedData.SessionTime;
                    currentCteState.FirstHeartRateValueTimestamp = estimatedData.SessionTime;
                    if (currentCteState.HeartRateBuffers != null)
                        currentCteState.HeartRateBuffers.Clear();

                    currentData.Reset(CTE.CurrentVersion);
                    currentData.CTEStartTemperature = calc.CTEStartTemperature;
                    currentData.CTEVariance = calc.CoreTempVariance;
                    // The published data shows Initializing until the first full minute has
                    // passed.
                    currentData.CTEFlags = CTEStateFlags.Initializing;

                    StoreLast30sCoreTempAndHR(estimatedData);
                    // No minute has passed yet in the new session, so there is no average to feed
                    // the HSI.
                    latest1MinAverageCoreTemp = null;
                    sma = -1;

                    RaiseStateChanged(HSIStateFlags.Reset | HSIStateFlags.TimeOut);
                }
                else
                {
                    StoreLast30sCoreTempAndHR(estimatedData);

                    // The calculator advances at most once per call and only after a full minute
                    // since the last step. For example, samples 20 seconds apart trigger a step on
                    // every third sample.
                    if (estimatedData.SessionTime >= currentCteState.LastCTEUpdateTimestamp.Value.AddMinutes(1))
                    {
                        latest1MinAverageCoreTemp = currentCteState.GetLatest1MinAverageCT(estimatedData.SessionTime.Value);
                        sma = currentCteState.SMA(estimatedData.SessionTime.Value);

                        // A step needs a valid heart rate average. Without one, the variance and
                        // estimate are left as they are, but the minute boundary still moves
                        // forward below.
                        if (sma >= 0)
                        {
                            if (currentCteState.FirstHeartRateValueTimestamp != null)
                            {
                                // Get the number of missed minutes, rounded, and step the variance for them.
                                DateTime now1 = estimatedData.SessionTime.Value;
                                DateTime last = currentCteState.FirstHeartRateValueTimestamp.Value.AddMinutes(1);
                                // The gap is counted from one minute after the first heart rate
                                // time. For example, a first time 0 and now 3 minutes 40 seconds
                                // later gives 2 minutes 40 seconds, which rounds to 3 missed
                                // minutes.
                                int numMissedMinutes = (int)Math.Round((now1 - last).TotalMinutes, MidpointRounding.AwayFromZero);
                                if (numMissedMinutes > 0)
                                {
                                    calc.StepVariance(numMissedMinutes);
                                }
                            }
                            calc.StepBuller(sma, now);
                        }

                        currentData.CTEVariance = calc.CoreTempVariance;
                        currentCteState.LastCTEUpdateTimestamp = estimatedData.SessionTime;
                        currentData.CTEFlags = calc.Flags;

                        // Version 1 always restarts the minute count. Later versions restart it
                        // only after a real step, so gaps without a heart rate are added to the
                        // missed minutes on the next step.
                        if (CurrentVersion < 2 || sma >= 0)
                            recomputedState = true;

                        if (recomputedState)
                        {
                            currentCteState.FirstHeartRateValueTimestamp = now;
                        }

                    }

                    // The estimate and its age are published only once the calculator has a heart
                    // rate average. The age is measured from the start of the current minute
                    // count.
                    if (calc.AverageHeartRateLastMinute >= 0)
                    {
                        if (currentCteState.FirstHeartRateValueTimestamp != null)
                        {
                            currentData.CoreTemperatureEstimate = calc.CoreTempEstimate;
                            currentData.DataAgeInSeconds = (int)(now - currentCteState.FirstHeartRateValueTimestamp).Value.TotalSeconds;
                        }
                    }
                }

                currentData.HSIPredictionPeriodInMins = hsiPredictionPeriod;

                // The estimated pair is built from the calculator's estimate and variance, and is
                // checked against the EST limits.
                if (calc.AverageHeartRateLastMinute >= 0)
                {
                    float estimatedHSI = EstimateHSI(currentCteState, calc.CoreTempEstimate, CTE.EST_TEMPERATURE_LOW_LIMIT, CTE.EST_TEMPERATURE_HIGH_LIMIT, calc.AverageHeartRateLastMinute, minHR, maxHR);
                    currentData.EstimatedHSI = (estimatedHSI < 0) ? (float?)null : estimatedHSI;

                    float estimatedPredictHSI = EstimatePredictedHSI(currentCteState, calc.CoreTempEstimate, CTE.EST_TEMPERATURE_LOW_LIMIT, CTE.EST_TEMPERATURE_HIGH_LIMIT, calc.AverageHeartRateLastMinute, minHR, maxHR, hsiPredictionPeriod, calc.CoreTempVariance);
                    currentData.EstimatedPredictedHSI = ((estimatedHSI < 0) || (estimatedPredictHSI < 0)) ? (float?)null : estimatedPredictHSI;
                }

                // The measured pair uses the one-minute pill average with zero variance, so its
                // projection follows only the heart rate. It also reports which pill supplied the
                // data.
                if ((latest1MinAverageCoreTemp != null) && (calc.AverageHeartRateLastMinute >= 0))
                {
                    float hsi = EstimateHSI(currentCteState, latest1MinAverageCoreTemp.temperature, CTE.CORE_TEMPERATURE_LOW_LIMIT, CTE.CORE_TEMPERATURE_HIGH_LIMIT, calc.AverageHeartRateLastMinute, minHR, maxHR);
                    currentData.HSI = (hsi < 0) ? (float?)null : hsi;

                    float predictedHSI = EstimatePredictedHSI(currentCteState, latest1MinAverageCoreTemp.temperature, CTE.CORE_TEMPERATURE_LOW_LIMIT, CTE.CORE_TEMPERATURE_HIGH_LIMIT, calc.AverageHeartRateLastMinute, minHR, maxHR, hsiPredictionPeriod, 0f);
                    currentData.PredictedHSI = ((hsi < 0) || (predictedHSI < 0)) ? (float?)null : predictedHSI;

                    currentData.CorePillSerialId = latest1MinAverageCoreTemp.pillSerialId;
                }

                // Don't return predicted HSI if it is negative at any point in time.
                if ((currentData.PredictedHSI == null) || (currentData.PredictedHSI < 0.0f))
                    currentData.HSI = currentData.PredictedHSI = null;

                if ((currentData.EstimatedPredictedHSI == null) || (currentData.EstimatedPredictedHSI < 0.0f))
                    currentData.EstimatedHSI = currentData.EstimatedPredictedHSI = null;

                estimateUpdated = recomputedState;
            }
            finally
            {
                // Values that are missing are written out as -1 (0 for the pill serial), and the
                // rest are rounded to 2 decimals. The data age is narrowed to a short.
                estimatedData.HSI.CorePillSerialId = currentData.CorePillSerialId ?? 0;
                estimatedData.HSI.AlgVersion = currentData.AlgorithmVersion;
                estimatedData.HSI.DataAgeInSeconds = (short)(CurrentData.DataAgeInSeconds ?? -1);
                estimatedData.HSI.PredictionTimeInMinutes = currentData.HSIPredictionPeriodInMins;
                estimatedData.HSI.EstimatedCoreTemperature = currentData.CoreTemperatureEstimate == null ? -1 : Math.Round(currentData.CoreTemperatureEstimate.Value, 2, MidpointRounding.AwayFromZero);
                estimatedData.HSI.HSI = currentData.HSI == null ? -1 : Math.Round(currentData.HSI.Value, 2, MidpointRounding.AwayFromZero);
                estimatedData.HSI.PredictedHSI = currentData.PredictedHSI == null ? -1 : Math.Round(currentData.PredictedHSI.Value, 2, MidpointRounding.AwayFromZero);
                estimatedData.HSI.EstimatedHSI = currentData.EstimatedHSI == null ? -1 : Math.Round(currentData.EstimatedHSI.Value, 2, MidpointRounding.AwayFromZero);
                estimatedData.HSI.EstimatedPredictedHSI = currentData.EstimatedPredictedHSI == null ? -1 : Math.Round(currentData.EstimatedPredictedHSI.Value, 2, MidpointRounding.AwayFromZero);
                estimatedData.HSI.EstimatedCoreStartTemperature = currentData.CTEStartTemperature == null ? -1 : Math.Round(currentData.CTEStartTemperature.Value, 2, MidpointRounding.AwayFromZero);
                estimatedData.HSI.CTEFlags = currentData.CTEFlags;
            }

            return estimateUpdated;
        }
    }
}
