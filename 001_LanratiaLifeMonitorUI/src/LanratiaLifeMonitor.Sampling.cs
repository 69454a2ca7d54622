using System;

/// <summary>Where ReadLine is in its read cycle (see IncrementReadState).</summary>
internal enum LanratiaReadState
{
    Samples,
    Reset,
    Finished
}

/// <summary>A point in time of the ECG data, kept in mECGDataTimePoints.</summary>
internal struct TimePoint
{
}

/// <summary>The state of the sampler's timing, kept in mTimingState.</summary>
internal enum TTimingState
{
}

internal unsafe partial class LanratiaLifeMonitor
{
    private partial class Channel
    {
        /// <summary>
        /// Tick-paced channels output one sample per mTicksPerSample ECG ticks, e.g. 39062.5 / 3906.25
        /// = 10 for the accelerometer. Belt and GSR repeat their last sample when none is buffered;
        /// the accelerometer channels wait for theirs.
        /// </summary>
        public Channel(int chan)
        {
            double ecgInterval, interval;
            this.mChan = chan;
            if (GetSamplingInterval(0, &ecgInterval) && GetSamplingInterval(chan, &interval))
            {
                this.mTicksPerSample = (int)(interval / ecgInterval);
            }
            this.mAllowStepInterpolation = chan == 5 || chan == 13;
        }
    }

    /// <summary>
    /// Tick-paced channels buffer the sample for EnqueueTick, the others output it at once. A null
    /// time marks a filler sample (a NaN written as 0), which leaves the channel's last sample
    /// invalid.
    /// </summary>
    private void EnqueueSample(int channel, int sample, DateTime? time)
    {
        Channel c = this.GetChannel((uint)channel);
        if (c != null)
        {
            if (this.IsEnqueueTickChannel(channel))
            {
                c.BufferSample(sample);
            }
            else
            {
                c.EnqueueSample(sample);
            }
            c.mIsLastSampleValid = time.HasValue;
        }
    }

    /// <summary>
    /// The sampler's clock. Session time skipped since the last ECG sample is lost data: e.g. 4 ×
    /// 3.90625 ms since the last sample means 3 missing ticks, which are run first as filler ticks
    /// (the paced channels pay them off as zero samples).
    /// </summary>
    private void ECGDataReceivedHandler(object sender, GalraRix.ECGSemMessageEventArgs e)
    {
        if (mIsSampling)
        {
            DateTime timeOfDay = e.SessionTime;
            if (!this.mIsFirstECGData)
            {
                this.mECGNansToAdd = (int)Math.Round((timeOfDay - this.mLastECGSampleTime).TotalMilliseconds / 3.90625) - 1;
                for (int i = 0; i < 16 && this.mECGNansToAdd > 0; i++)
                {
                    this.mChannels[i].SetNanTicksToAdd(this.mECGNansToAdd);
                }
            }
            this.mIsFirstECGData = false;
            this.mLastECGSampleTime = timeOfDay;
            for (; this.mECGNansToAdd > 0; this.mECGNansToAdd--)
            {
                this.SampleTick(0, 0, null);
            }
            this.SampleTick(e.LeadOneRaw, e.LeadTwoRaw, timeOfDay);
        }
    }

    /// <summary>
    /// One ECG tick: channels 0 and 1 and the paced channels; every 256 ticks (1 s) the summary
    /// channels get the last summary, or zeros (NaNs) before the first one and for filler ticks,
    /// and wired SpO2 its last reading; GSR every 16 ticks (16 Hz) and pleth 75 times per 256
    /// ticks (75 Hz) from their last readings.
    /// </summary>
    private void SampleTick(int leadOne, int leadTwo, DateTime? time)
    {
        EnqueueSample(0, leadOne, time);
        EnqueueSample(1, leadTwo, time);
        EnqueueTick();
        int count = ++this.mECGSampleCount - this.mECGSampleCountAtStartSampling;
        if (--this.mSummaryDataCountdown <= 0)
        {
            this.mSummaryDataCountdown = 256;
            GalraRix.SemSummaryInfo summary = this.mLastSummary;
            if (summary != null && time.HasValue)
            {
                ProcessSummary(summary);
            }
            else
            {
                ProcessSummaryNans();
            }
        }
        if (count - this.mECGSampleCountAtLastWiredSpO2Output >= 256)
        {
            this.mECGSampleCountAtLastWiredSpO2Output = count;
            EnqueueSample(14, this.mLastWiredSpO2Reading, time);
        }
        if (count - this.mECGSampleCountAtLastGSROutput >= 16)
        {
            this.mECGSampleCountAtLastGSROutput = count;
            EnqueueSample(13, (int)this.mLastGSRReading100MicroSiemens, time);
        }
        if (count * 75 / 256 != this.mECGSampleCountAtLastPlethOutput * 75 / 256)
        {
            this.mECGSampleCountAtLastPlethOutput = count;
            EnqueueSample(15, this.mLastPlethysReading, time);
        }
    }

    /// <summary>Keeps the summary for the summary channels, and its battery percentage once the battery has been read.</summary>
    private void OnSummaryDataUpdated(object sender, GalraRix.SemSummaryDataEventArgs e)
    {
        this.mLastSummary = e.Summary;
        if (e.Summary.Battery.Voltage >= 0)
        {
            this.mLastBatteryPercentage = e.Summary.Battery.ChargePercentage;
        }
    }

    /// <summary>
    /// Connected names the sensor. Disconnected while a connection is held (Close lets go of it
    /// first) means the connection dropped: the monitor has failed, and the error is queued for
    /// the host.
    /// </summary>
    private void ConnectionStateChangedHandler(object sender, GalraRix.SemDeviceConnectionStateChangedEventArgs e)
    {
        if (e.State == GalraRix.SemDeviceConnectionState.Connected)
        {
            this.mSensorName = this.mDecoder.SensorId;
        }
        else if (e.State == GalraRix.SemDeviceConnectionState.Disconnected && this.mConnection != null)
        {
            this.mConnection = null;
            this.mHasFailed = true;
            this.mLastError = "Lost the connection to LifeMonitor " + this.mSensorName;
            this.mAsyncCommands.Enqueue(this.mLastError);
        }
    }

    /// <summary>
    /// Copies whole samples (4-byte integers) from the channel's output queue while they fit and
    /// some of the count being read remain; returns the pointer past the last one. Chan 16, past
    /// the last channel, has nothing to read.
    /// </summary>
    private sbyte* ReadIntegerSamples(int chan, sbyte* buffer, int maxBytes, ref uint remaining)
    {
        Channel c = this.GetChannel((uint)chan);
        int sample;
        while (c != null && remaining > 0 && maxBytes >= sizeof(int) && c.mOutBuffer.TryDequeue(out sample))
        {
            *(int*)buffer = sample;
            buffer += sizeof(int);
            maxBytes -= sizeof(int);
            remaining--;
        }
        return buffer;
    }

    /// <summary>Copies the next async command (or error message) as a 0-terminated text, cut to fit.</summary>
    private void ReadAsyncCommand(sbyte* readBuffer, int maxBytes)
    {
        string command;
        if (maxBytes > 0 && this.mAsyncCommands.TryDequeue(out command))
        {
            int length = Math.Min(command.Length, maxBytes - 1);
            for (int i = 0; i < length; i++)
            {
                readBuffer[i] = (sbyte)command[i];
            }
            readBuffer[length] = 0;
        }
    }

    /// <summary>Takes over a resolved connection and decodes it, with summaries for the summary channels and the battery.</summary>
    public void Connect(GalraRix.ISemConnection connection)
    {
        this.mConnection = connection;
        this.mDecoder.EnableSummaryData = true;
        this.mDecoder.Start(connection);
    }

    /// <summary>
    /// Flushes the read buffer and restarts the sampler's clock: the first summary sample comes
    /// one second in.
    /// </summary>
    public void StartSampling()
    {
        this.FlushReadBuffer();
        this.mIsFirstECGData = true;
        this.mSummaryDataCountdown = 256;
        this.mECGSampleCountAtStartSampling = this.mECGSampleCount;
        this.mECGSampleCountAtLastWiredSpO2Output = this.mECGSampleCountAtLastGSROutput = this.mECGSampleCountAtLastPlethOutput = 0;
        this.mIsSampling = true;
    }

    public void StopSampling()
    {
        this.mIsSampling = false;
    }

    /// <summary>Stops sampling and decoding and closes the connection.</summary>
    public void Close()
    {
        this.mIsSampling = false;
        this.mConnection = null;
        this.mDecoder.Stop();
    }
}
