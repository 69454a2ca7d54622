using System;
using System.Collections.Generic;

internal unsafe partial class LanratiaLifeMonitor : IDisposable
{
    private partial class Channel
    {
        public System.Collections.Concurrent.ConcurrentQueue<int> mInBuffer;
        public System.Collections.Concurrent.ConcurrentQueue<int> mOutBuffer;

        public int mLastSample;
        public int mChan;
        public int mTicksPerSample;
        public int mTicksTilSample;
        public int mNanTicksToAdd;
        public bool isEnabled;
        public bool mSentFirstSampleTime;
        public bool mIsLastSampleValid;
        public bool mAllowStepInterpolation;

        /// <summary>
        /// Resets per-session state; the queues are replaced rather than cleared, so a reader still
        /// holding the old queue cannot see new samples.
        /// </summary>
        public void PrepareForSampling()
        {
            // The first tick-driven output comes one full interval after sampling starts.
            this.mTicksTilSample = this.mTicksPerSample;
            this.mIsLastSampleValid = false;
            this.mSentFirstSampleTime = false;
            this.mNanTicksToAdd = 0;
            this.mOutBuffer = new System.Collections.Concurrent.ConcurrentQueue<int>();
            this.mInBuffer = new System.Collections.Concurrent.ConcurrentQueue<int>();
        }

        public void SetNanTicksToAdd(int nanTicksToAdd)
        {
            this.mNanTicksToAdd = nanTicksToAdd;
        }

        /// <summary>
        /// Stores an input sample for the tick-driven output; a disabled channel drops it and
        /// returns false.
        /// </summary>
        public bool BufferSample(int sample)
        {
            if (this.isEnabled)
            {
                this.mInBuffer.Enqueue(sample);
                this.mIsLastSampleValid = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Called once per tick on tick-paced channels; when the countdown reaches zero it emits
        /// one output sample, first paying off any gap ticks with zero samples.
        /// </summary>
        public bool EnqueueTick()
        {
            if (this.isEnabled)
            {
                if (--this.mTicksTilSample <= 0)
                {
                    int nanTicks = this.mNanTicksToAdd;
                    if (nanTicks > 0)
                    {
                        int ticksInSample = this.mTicksPerSample;
                        // A gap of at least half a sample interval is written out as one zero
                        // sample; e.g. with 10 ticks per sample a gap of 5 emits a zero, a gap of
                        // 4 does not.
                        if (nanTicks >= ticksInSample / 2)
                        {
                            this.mOutBuffer.Enqueue(0);
                            this.mTicksTilSample += this.mTicksPerSample;
                            ticksInSample = this.mTicksPerSample;
                        }

                        // The gap shrinks by one interval per due sample; an overshoot, e.g. a gap
                        // of 4 against 10 ticks, leaves -6, and the next sample is pushed 6 ticks
                        // later to keep the timing.
                        int nanTicksLeft = (this.mNanTicksToAdd -= ticksInSample);
                        if (nanTicksLeft < 0)
                        {
                            this.mTicksTilSample = this.mTicksTilSample - nanTicksLeft;
                            this.mNanTicksToAdd = 0;
                        }
                    }
                    else
                    {
                        int outSample;
                        if (this.mInBuffer.TryDequeue(out outSample))
                        {
                            this.mLastSample = outSample;
                        }
                        else if (!this.mAllowStepInterpolation)
                        {
                            return true;
                        }
                        // With step interpolation on, an empty input queue repeats the last sample
                        // so the output stays at the fixed rate.
                        this.mOutBuffer.Enqueue(this.mLastSample);
                        this.mTicksTilSample += this.mTicksPerSample;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Bypasses the tick pacing and writes straight to the output queue.
        /// </summary>
        public bool EnqueueSample(int sample)
        {
            if (this.isEnabled)
            {
                this.mOutBuffer.Enqueue(sample);
                return true;
            }
            return false;
        }
    }

    private string mLastError = "An unknown error occured";
    private LanratiaReadState mReadState;
    private uint mReadRemaining;
    private System.Collections.Concurrent.ConcurrentQueue<string> mAsyncCommands;
    private System.Collections.Concurrent.ConcurrentQueue<TimePoint> mECGDataTimePoints;

    private int mECGSampleCount = 0;
    private int mECGSampleCountAtStartSampling;
    private int mECGSamplesOnLastSummary = 0;
    private int mSummaryNansToOutput = 0;
    private int mSummaryDataCountdown = 0;
    private long mFirstHostTickNative = -1L;
    private long mFirstECGSampleTickInSession = 0L;
    private long mFirstECGSampleTickAfterStart = 0L;
    private long mLastECGDataPCTimeNative = -1L;
    private long mLastSummaryDataPCTimeNative = -1L;
    private long mLatestHostTimePointNative = -1L;
    private double mLastECGDataSessionTicks = -1.0;
    private double mLastValidECGDataSessionTicks = -1.0;
    private double mECGDataSessionOffsetms = 0.0;
    private double mLastSummaryDataSessionms = -1.0;
    private double mLastGSRReading100MicroSiemens = 0.0;
    private int mLastWiredSpO2Reading = 0;
    private int mLastPlethysReading;
    private int mECGSampleCountAtLastGSROutput = 0;
    private int mECGSampleCountAtLastWiredSpO2Output;
    private int mECGSampleCountAtLastPlethOutput;
    private DateTime mLastGSRReadingSessionTime;
    private DateTime mLastWiredSpO2SessionTime;
    private DateTime mLastPlethysSessionTime;
    private int mECGNansToAdd = 0;
    private int mNumInvalidTimeSamples = 0;
    private long mNContiguousGoodTimeTicks = 0L;
    private TTimingState mTimingState;

    private readonly List<int> mBufferedECGSamples1 = new List<int>();
    private readonly List<int> mBufferedECGSamples2 = new List<int>();

    private bool mSentAllChannelsFirstSampleTime = false;
    private volatile bool mIsSamplerStopping = false;
    /// <summary>
    /// mIsSampling gates every data handler that checks it; events arriving before sampling starts
    /// are dropped.
    /// </summary>
    private bool mIsSampling = false, mHasFailed = false, mIsFirstECGData = true, mIsFirstAccData = true, mLastRtClockAndDeltaOk = false;

    private DateTime mLastECGSampleTime;

    private string mSensorName = "";

    /// <summary>Holds a collection of configuration settings per channel.</summary>
    private Channel[] mChannels;

    private int mNextReadChannelIndex = -1;

    private GalraRix.SemDevice mDecoder;
    private GalraRix.ISemConnection mConnection = null;
    private volatile GalraRix.SemSummaryInfo mLastSummary;
    private IADILCCProxy* mDeviceProxy;
    private int mLastBatteryPercentage = -1;

    /// <summary>
    /// Returns null for indices of 16 or more, so callers must check the result.
    /// </summary>
    private Channel GetChannel(uint chan)
    {
        return chan < 16U ? this.mChannels[chan] : null;
    }

    /// <summary>Sets 'mNextReadChannelIndex' to the next channel index. (Disabled channels in between are ignored.)</summary>
    private void SetNextReadChannel()
    {
        int nextReadChannelIndex = this.mNextReadChannelIndex;
        // An out-of-range index is reset to -1 so the scan starts again from channel 0.
        if (nextReadChannelIndex < -1 || nextReadChannelIndex >= 16)
        {
            this.mNextReadChannelIndex = -1;
        }
        if (this.mNextReadChannelIndex < 16)
        {
            // Moves to the next enabled channel; ending at 16 means all channels have been read.
            do
            {
                nextReadChannelIndex = this.mNextReadChannelIndex + 1;
                this.mNextReadChannelIndex = nextReadChannelIndex;
                if (nextReadChannelIndex == 16)
                {
                    return;
                }
            } while (!this.mChannels[nextReadChannelIndex].isEnabled && nextReadChannelIndex < 16);
        }
    }

    /// <summary>
    /// Read cycle: Samples goes channel by channel, then Reset, then Finished, which starts a new
    /// Samples pass at channel -1.
    /// </summary>
    private void IncrementReadState()
    {
        LanratiaReadState readState = this.mReadState;
        if (readState == LanratiaReadState.Samples)
        {
            SetNextReadChannel();
            int nextReadChannelIndex = this.mNextReadChannelIndex;
            if (nextReadChannelIndex == 16)
            {
                this.mReadState = LanratiaReadState.Reset;
                return;
            }
            // Only the count present at this moment is read, so samples that arrive during the
            // read wait for the next pass.
            this.mReadRemaining = (uint)this.mChannels[nextReadChannelIndex].mOutBuffer.Count;
        }
        else if (readState == LanratiaReadState.Reset)
        {
            this.mReadState = LanratiaReadState.Finished;
        }
        else if (readState == LanratiaReadState.Finished)
        {
            this.mReadState = LanratiaReadState.Samples;
            this.mNextReadChannelIndex = -1;
            this.mReadRemaining = 0U;
        }
    }

    /// <summary>
    /// Channels 2 to 5 and 13 are paced by EnqueueTick; the rest are written directly.
    /// </summary>
    private bool IsEnqueueTickChannel(int chan)
    {
        return chan >= 2 && chan <= 5 || chan == 13;
    }

    private void EnqueueTick()
    {
        for (int i = 0; i < 16; ++i)
        {
            if (IsEnqueueTickChannel(i))
            {
                Channel c = GetChannel((uint)i);
                if (c != null)
                {
                    c.EnqueueTick();
                }
            }
        }
    }

    private void BufferSample(int channel, int sample)
    {
        if ((uint)channel < 16U)
        {
            this.mChannels[channel].BufferSample(sample);
        }
    }

    private void EnqueueSample(int channel, int sample)
    {
        EnqueueSample(channel, sample, null);
    }

    private void OnBeltSensorDataReceived(object sender, GalraRix.BeltSensorEventArgs e)
    {
        if (mIsSampling)
        {
            DateTime timeOfDay = e.SessionTime;
            EnqueueSample(5, (int)e.BeltSensor, timeOfDay);
        }
    }

    private void ProcessSummary(GalraRix.SemSummaryInfo summary)
    {
        if (summary != null)
        {
            int diastolic;
            int systolic;
            int map;
            double patchTemperature;
            double clampedPatchTemperature;
            double pillTemperature;
            double clampedPillTemperature;
            int saturation;
            DateTime timeOfDay = summary.SessionTime.Value;
            double skinTemperatureDegC = summary.Temperature.Skin;
            // Negative temperatures are clamped to 0; values are stored in hundredths of a degree,
            // e.g. 36.57 °C becomes 3657.
            double clampedSkinTemperature = skinTemperatureDegC < 0.0 ? 0.0 : skinTemperatureDegC;
            EnqueueSample(6, (int)(clampedSkinTemperature * 100.0), timeOfDay);
            var latestCorePill = summary.Temperature.LatestCorePill;
            // 0 is written when no core pill reading exists, so the channel still gets one sample
            // per summary.
            int pillSample = 0;
            if (latestCorePill != null)
            {
                pillTemperature = latestCorePill.TemperatureDegC;
                clampedPillTemperature = pillTemperature < 0.0 ? 0.0 : pillTemperature;
                pillSample = (int)(clampedPillTemperature * 100.0);
            }
            EnqueueSample(7, pillSample, timeOfDay);
            var latestDermalPatch = summary.Temperature.LatestDermalPatch;
            int patchSample = 0;
            if (latestDermalPatch != null)
            {
                patchTemperature = latestDermalPatch.Temperature;
                clampedPatchTemperature = patchTemperature < 0.0 ? 0.0 : patchTemperature;
                patchSample = (int)(clampedPatchTemperature * 100.0);
            }
            EnqueueSample(8, patchSample, timeOfDay);
            diastolic = 0;
            systolic = 0;
            map = 0;
            // Any failure reading blood pressure still leaves zeros to enqueue, keeping channels 9
            // to 11 in step with the other summary channels.
            try
            {
                if (summary.LatestAHDPBloodPressureReading != null)
                {
                    if (summary.LatestAHDPBloodPressureReading.Diastolic.HasValue)
                    {
                        diastolic = summary.LatestAHDPBloodPressureReading.Diastolic.Value;
                    }
                    if (summary.LatestAHDPBloodPressureReading.Systolic.HasValue)
                    {
                        systolic = summary.LatestAHDPBloodPressureReading.Systolic.Value;
                    }
                    if (summary.LatestAHDPBloodPressureReading.MAP.HasValue)
                    {
                        map = summary.LatestAHDPBloodPressureReading.MAP.Value;
                    }
                }
            }
            catch (Exception)
            {
            }
            EnqueueSample(9, diastolic, timeOfDay);
            EnqueueSample(10, systolic, timeOfDay);
            EnqueueSample(11, map, timeOfDay);
            saturation = 0;

            try
            {
                if (summary.LatestAHDPOxygenSaturationReading != null)
                {
                    if (summary.LatestAHDPOxygenSaturationReading.Saturation.HasValue)
                    {
                        saturation = summary.LatestAHDPOxygenSaturationReading.Saturation.Value;
                    }
                }
            }
            catch (Exception)
            {
            }
            EnqueueSample(12, saturation, timeOfDay);
        }
    }

    /// <summary>Processes summary data that is filled with NANs</summary>
    private void ProcessSummaryNans()
    {
        EnqueueSample(6, 0, null);
        EnqueueSample(7, 0, null);
        EnqueueSample(8, 0, null);
        EnqueueSample(9, 0, null);
        EnqueueSample(10, 0, null);
        EnqueueSample(11, 0, null);
        EnqueueSample(12, 0, null);
    }

    private void AccelerometerDataReceivedHandler(object sender, GalraRix.AccelerometerSemMessageEventArgs e)
    {
        if (mIsSampling)
        {
            DateTime timeOfDay = e.SessionTime;
            EnqueueSample(2, (int)e.Lateral_mG, timeOfDay);
            EnqueueSample(3, (int)e.Longitudinal_mG, timeOfDay);
            EnqueueSample(4, (int)e.Vertical_mG, timeOfDay);
        }
    }

    private void OnWiredSPO2DataReceived(object sender, GalraRix.SpO2EventArgs e)
    {
        int spO2 = e.SpO2;
        // Out-of-range SpO2 values are replaced by the previous valid reading, which starts at 0.
        if (spO2 > 100 || spO2 < 0)
        {
            spO2 = mLastWiredSpO2Reading;
        }
        mLastWiredSpO2Reading = spO2;
        mLastWiredSpO2SessionTime = e.SessionTime;
    }

    private void OnPlethysDataReceived(object sender, GalraRix.SemPlethEventArgs e)
    {
        mLastPlethysReading = e.PPG;
        mLastPlethysSessionTime = e.SessionTime;
    }

    private void ConnectionIdleEventHandler(object sender, GalraRix.SemIdleConnectionEventArgs e)
    {
    }

    /// <summary><c>GalvanicSkinResistanceDataReceived</c> event handler. </summary>
    private void OnGalvanicSkinResistanceDataReceived(object sender, GalraRix.GalvanicSkinResistanceEventArgs e)
    {
        // Read even when not sampling; only used in the debug output.
        double sessionms = mDecoder.SessionInformation.SessionMilliseconds;

        if (mIsSampling)
        {
            mLastGSRReading100MicroSiemens = e.Reading100MicroSiemens;
            mLastGSRReadingSessionTime = e.SessionTime;
            System.Diagnostics.Debug.WriteLine("GSRVal: {0}, Summary: {1}, Sessionms = {2}", e.Reading100MicroSiemens, e.SessionTime.ToString("HH:mm:ss.fff"), sessionms);
        }
    }

    public LanratiaLifeMonitor()
    {
        this.mReadState = LanratiaReadState.Samples;
        this.mReadRemaining = 0;

        // Init channels
        this.mChannels = new Channel[16];
        for (int i = 0; i < 16; i++)
        {
            // Channels start disabled; the host must enable each one it wants.
            this.mChannels[i] = new Channel(i);
            this.mChannels[i].isEnabled = false;
        }

        this.mECGDataTimePoints = new System.Collections.Concurrent.ConcurrentQueue<TimePoint>();

        this.mDecoder = new GalraRix.SemDevice();
        this.mDecoder.ECGDataReceived += new EventHandler<GalraRix.ECGSemMessageEventArgs>(this.ECGDataReceivedHandler);
        this.mDecoder.AccelerometerDataReceived += new EventHandler<GalraRix.AccelerometerSemMessageEventArgs>(this.AccelerometerDataReceivedHandler);
        this.mDecoder.BeltSensorDataReceived += new EventHandler<GalraRix.BeltSensorEventArgs>(this.OnBeltSensorDataReceived);
        this.mDecoder.GalvanicSkinResistanceDataReceived += new EventHandler<GalraRix.GalvanicSkinResistanceEventArgs>(this.OnGalvanicSkinResistanceDataReceived);
        this.mDecoder.SpO2DataReceived += new EventHandler<GalraRix.SpO2EventArgs>(this.OnWiredSPO2DataReceived);
        this.mDecoder.PlethDataReceived += new EventHandler<GalraRix.SemPlethEventArgs>(this.OnPlethysDataReceived);
        this.mDecoder.SummaryDataUpdated += new EventHandler<GalraRix.SemSummaryDataEventArgs>(this.OnSummaryDataUpdated);
        this.mDecoder.ConnectionStateChanged += new EventHandler<GalraRix.SemDeviceConnectionStateChangedEventArgs>(this.ConnectionStateChangedHandler);
        this.mDecoder.ConnectionIdle += new EventHandler<GalraRix.SemIdleConnectionEventArgs>(this.ConnectionIdleEventHandler);

        this.mSensorName = this.mDecoder.SensorId;
        // Creates the per-channel queues and the async command queue, which ReadLine needs before
        // any read.
        this.FlushReadBuffer();
    }

    public bool IsConnected()
    {
        return this.mConnection != null;
    }

    public virtual bool Initialise()
    {
        return true;
    }

    /// <summary>Tries to set the system timer tick at sampling start. (Always fails)</summary>
    /// <param name="tickNative">A pointer to a long long that is the tick after sampling starts.</param>
    public bool GetSysTimerTickAtSamplingStart(long* tickNative)
    {
        return false;
    }

    public bool IsFailed()
    {
        return this.mHasFailed;
    }

    /// <summary>
    /// Always reports 16 channels, which matches the fixed size of mChannels.
    /// </summary>
    public bool GetNumAnalogChannels(int* naChans)
    {
        *naChans = 16;
        return true;
    }

    public bool SetChannelEnabled(int channel, bool isEnabled)
    {
        if ((uint)channel <= 15u)
        {
            this.mChannels[channel].isEnabled = isEnabled;
            return true;
        }
        return false;
    }

    public bool ChannelIsEnabled(int channel)
    {
        if ((uint)channel <= 15u)
        {
            return this.mChannels[channel].isEnabled;
        }
        return false;
    }

    /// <summary>
    /// Only checks that the requested interval matches the fixed rate within 1 unit; no rate is
    /// ever changed.
    /// </summary>
    public bool SetChannelSamplingInterval(int channel, double interval)
    {
        double fixedInterval = 0.0;
        switch (channel)
        {
        case 0:
        case 1:
            fixedInterval = 3906.25;
            break;
        case 2:
        case 3:
        case 4:
        case 5:
            fixedInterval = 39062.5;
            break;
        case 6:
        case 7:
        case 8:
        case 9:
        case 10:
        case 11:
        case 12:
        case 14:
            fixedInterval = 1000000.0;
            break;
        case 13:
            fixedInterval = 62500.0;
            break;
        case 15:
            fixedInterval = 13333.333333333334;
            break;
        default:
            break;
        }
        // e.g. channel 13 accepts any interval strictly between 62499 and 62501.
        return fixedInterval > interval - 1.0 && fixedInterval < interval + 1.0;
    }

    public bool GetBatteryPercentage(int* percent)
    {
        int percentage = this.mLastBatteryPercentage;
        if (percentage == -1)
        {
            return false;
        }
        *percent = percentage;
        return true;
    }

    public string GetLastError()
    {
        return this.mLastError;
    }

    /// <summary>
    /// The intervals are fixed per channel and must match SetChannelSamplingInterval.
    /// </summary>
    public static bool GetSamplingInterval(int channel, double* interval)
    {
        switch (channel)
        {
        case 0:
        case 1:
            *interval = 3906.25;
            return true;
        case 2:
        case 3:
        case 4:
        case 5:
            *interval = 39062.5;
            return true;
        case 6:
        case 7:
        case 8:
        case 9:
        case 10:
        case 11:
        case 12:
        case 14:
            *interval = 1000000.0;
            return true;
        case 13:
            *interval = 62500.0;
            return true;
        case 15:
            *interval = 13333.333333333334;
            return true;
        default:
            return false;
        }
    }

    /// <summary>
    /// Fills the host buffer from the channel queues, one channel per pass; async commands are
    /// returned only between full read cycles.
    /// </summary>
    public bool ReadLine(sbyte* readBuffer, int maxBytes, int timeOutMsecs)
    {
        int bytesLeft = maxBytes;
        sbyte* currentPtr = readBuffer;
        *readBuffer = 0;

        // Read out asynchronous messages
        if (this.mAsyncCommands.Count > 0 && this.mReadState == LanratiaReadState.Finished)
        {
            this.ReadAsyncCommand(readBuffer, maxBytes);
            return true;
        }

        if (maxBytes > 0)
        {
            do
            {
                // Limit up the max bytes to read
                int bytesToRead = (bytesLeft >= 2048) ? 2048 : bytesLeft;

                // Now copy the samples out of the channel buffers
                LanratiaReadState state = this.mReadState;
                sbyte* previousPtr = currentPtr;
                switch (state)
                {
                case LanratiaReadState.Samples:
                    if (this.mNextReadChannelIndex == -1)
                        this.IncrementReadState();
                    currentPtr = this.ReadIntegerSamples(this.mNextReadChannelIndex, currentPtr, bytesToRead, ref this.mReadRemaining);
                    break;

                case LanratiaReadState.Finished:
                    // Finished returns false once so the host sees the end of the cycle; the next
                    // call starts a new cycle.
                    this.IncrementReadState();
                    return false;
                }

                // bytesLeft is reduced by the bytes just written, since currentPtr moved forward
                // from previousPtr.
                bytesLeft = (int)(previousPtr - currentPtr + bytesLeft);
                // Stop when the channel is drained or nothing was copied, and move on to the next
                // channel for the next call.
                if (this.mReadRemaining == 0 || previousPtr == currentPtr)
                {
                    this.IncrementReadState();
                    return true;
                }
                if (this.mReadState == LanratiaReadState.Reset)
                {
                    this.IncrementReadState();
                    // Reports success only if some bytes were written in this call.
                    return maxBytes != bytesLeft;
                }
            } while (bytesLeft > 0);
        }

        return true;
    }

    /// <summary>
    /// Must run before sampling starts so stale samples and read positions from a previous session
    /// are dropped.
    /// </summary>
    public void FlushReadBuffer()
    {
        // Reset channels
        for (int i = 0; i < 16; ++i)
            this.mChannels[i].PrepareForSampling();
        mSentAllChannelsFirstSampleTime = false;

        // Clear async commands/err messages
        this.mAsyncCommands = new System.Collections.Concurrent.ConcurrentQueue<string>();
        this.mNextReadChannelIndex = -1;
        this.mReadState = LanratiaReadState.Samples;
        this.mReadRemaining = 0U;
        mLastSummary = null;
        mSummaryNansToOutput = 0;
        mLastGSRReading100MicroSiemens = 0;
    }

    public int SetControllingProxy(IADILCCProxy* deviceProxy)
    {
        mDeviceProxy = deviceProxy;
        return 0;
    }

    private void CloseMonitor()
    {
        this.Close();
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            this.CloseMonitor();
        }
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
}
