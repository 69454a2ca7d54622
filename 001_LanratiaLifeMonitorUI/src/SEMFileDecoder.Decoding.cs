using System;
using System.Collections.Generic;
using GalraRix;

internal partial class SEMFileDecoder
{
	/// <summary>
	/// Decodes each SEM file in turn into the channel storage; the host then pads and reads it.
	/// </summary>
	public unsafe SEMFileDecoder(string[] semFileNames, SelectedChannelList* selectedChannels)
	{
		mECGSampleTimes = new List<DateTime>();
		mSEMFileStartTimes = new List<DateTime>();
		mSEMFileEndTimes = new List<DateTime>();
		mSemGsrRates = new List<double>();
		// Periods in DateTime ticks, 10,000,000 a second. A GSR sample period up to a
		// kMaxGSRPeriod counts as that rate; each limit lies halfway to the next slower rate.
		k256HzPeriodTicks = 10000000.0 / 256.0;
		k76Hz8PeriodTicks = 10000000.0 / 76.8;
		k25Hz6PeriodTicks = 390625L;
		kSummaryDataPeriodTicks = 10000000L;
		kSPO2PulseDataPeriodTicks = 10000000L;
		kMaxGSRPeriod16Hz = 937500L;
		kMaxGSRPeriod8Hz = 1875000L;
		kMaxGSRPeriod4Hz = 3750000L;
		kMaxGSRPeriod2Hz = 7500000L;
		// Until a channel has two samples, its sample period is the nominal one.
		mPillSampTimeDiff = mPatchSampTimeDiff = mSysSampTimeDiff = mDiaSampTimeDiff = mMapSampTimeDiff = kSummaryDataPeriodTicks;
		mGsrSampTimeDiff = mWiredSPO2SampTimeDiff = kSummaryDataPeriodTicks;
		mWirelessSPO2SampTimeDiff = mWirelessPulseSampTimeDiff = kSPO2PulseDataPeriodTicks;
		mPlethysSampTimeDiff = k76Hz8PeriodTicks;
		mSelectedChannelsList = selectedChannels;
		mSEMChannelData = SEMDataStorage.Allocate();
		mSEMLowAccData = SEMDataStorage.Allocate();
		mSEMDecoder = new SemDevice();
		mSEMDecoder.ECGDataReceived += OnECGDataReceived;
		mSEMDecoder.HighResolutionAccelerometerDataReceived += OnHighAccDataReceived;
		mSEMDecoder.AccelerometerDataReceived += OnLowAccDataReceived;
		mSEMDecoder.BeltSensorDataReceived += OnBeltSensorDataReceived;
		mSEMDecoder.BeltSensorDataReceived += OnBeltSensorTimeDataReceived;
		mSEMDecoder.SkinTemperatureDataReceived += OnSkinTemperatureDataReceived;
		mSEMDecoder.CoreTemperatureDataReceived += OnPillTemperatureDataReceived;
		mSEMDecoder.DermalPatchTemperatureDataRecevied += OnPatchTemperatureDataReceived;
		mSEMDecoder.HdpAncillaryDataReceived += OnHdpAncillaryTimeDataReceived;
		mSEMDecoder.HdpAncillaryDataReceived += OnHdpAncillaryDataReceived;
		mSEMDecoder.GalvanicSkinResistanceDataReceived += OnGalvanicSkinResistanceDataReceived;
		mSEMDecoder.SpO2DataReceived += OnWiredSPO2DataReceived;
		mSEMDecoder.PlethDataReceived += OnPlethysDataReceived;
		mSEMDecoder.DateStampMetaMessageReceived += OnFileStartTimeReceived;
		mSEMDecoder.ConnectionStateChanged += OnFileEndTimeReceived;
		for (mSEMFileInd = 0; mSEMFileInd < semFileNames.Length; mSEMFileInd++)
		{
			mSEMFileConnection = SemFileConnection.CreateConnection(semFileNames[mSEMFileInd]);
			StartSEMStream();
			CloseSEMStream();
		}
	}

	/// <summary>
	/// ECG sets the time base: one entry per sample in both leads and in the sample times.
	/// </summary>
	private unsafe void OnECGDataReceived(object sender, ECGSemMessageEventArgs e)
	{
		DateTime sessionTime = e.SessionTime;
		if (mFirstECGSampleTime.Equals(DateTime.MinValue))
		{
			mFirstECGSampleTime = sessionTime;
		}
		mECGSampleTimes.Add(sessionTime);
		SEMDataStorage.Set(&mSEMChannelData->SampleTimes, mECGOneDataIdx, (sessionTime - mFirstECGSampleTime).TotalSeconds);
		SEMDataStorage.Set(&mSEMChannelData->ECGOne, mECGOneDataIdx++, e.LeadOneRaw);
		SEMDataStorage.Set(&mSEMChannelData->ECGTwo, mECGTwoDataIdx++, e.LeadTwoRaw);
	}

	private unsafe void OnHighAccDataReceived(object sender, AccelerometerSemMessageEventArgs e)
	{
		SEMDataStorage.Set(&mSEMChannelData->HighAccX, mHighAccXdataIdx++, e.Lateral_mG);
		SEMDataStorage.Set(&mSEMChannelData->HighAccY, mHighAccYdataIdx++, e.Longitudinal_mG);
		SEMDataStorage.Set(&mSEMChannelData->HighAccZ, mHighAccZdataIdx++, e.Vertical_mG);
	}

	/// <summary>
	/// Low-resolution accelerometer samples go to their own storage, mSEMLowAccData.
	/// </summary>
	private unsafe void OnLowAccDataReceived(object sender, AccelerometerSemMessageEventArgs e)
	{
		SEMDataStorage.Set(&mSEMLowAccData->LowAccX, mLowAccXdataIdx++, e.Lateral_mG);
		SEMDataStorage.Set(&mSEMLowAccData->LowAccY, mLowAccYdataIdx++, e.Longitudinal_mG);
		SEMDataStorage.Set(&mSEMLowAccData->LowAccZ, mLowAccZdataIdx++, e.Vertical_mG);
	}

	private unsafe void OnBeltSensorDataReceived(object sender, BeltSensorEventArgs e)
	{
		mLastBeltdata = (short)e.BeltSensor;
		SEMDataStorage.Set(&mSEMChannelData->Chest, mChestDataIdx++, mLastBeltdata);
	}

	private unsafe void OnSkinTemperatureDataReceived(object sender, SkinTemperatureEventArgs e)
	{
		SEMDataStorage.Set(&mSEMChannelData->SkinTemp, mSkinTempDataIdx++, e.TemperatureDeg);
	}

	private unsafe void OnPillTemperatureDataReceived(object sender, CorePatchTemperatureEventArgs e)
	{
		if (mFirstPillTempSampleTime.Equals(DateTime.MinValue))
		{
			mFirstPillTempSampleTime = e.SessionTime;
		}
		mPillSerial = e.SerialNumber;
		StoreLessData(&mSEMChannelData->PillTemp, ref mPillTempDataIdx, ref mLastPillTempSampleTime, ref mLastPillTempData, ref mPillSampTimeDiff, e.SessionTime, e.TemperatureDeg);
	}

	private unsafe void OnPatchTemperatureDataReceived(object sender, CorePatchTemperatureEventArgs e)
	{
		if (mFirstPatchTempSampleTime.Equals(DateTime.MinValue))
		{
			mFirstPatchTempSampleTime = e.SessionTime;
		}
		mPatchSerial = e.SerialNumber;
		StoreLessData(&mSEMChannelData->PatchTemp, ref mPatchTempDataIdx, ref mLastPatchTempSampleTime, ref mLastPatchTempData, ref mPatchSampTimeDiff, e.SessionTime, e.TemperatureDeg);
	}

	/// <summary>
	/// Stores blood pressure or wireless SpO2 readings; their first-sample times are kept by
	/// OnHdpAncillaryTimeDataReceived. A value the reading lacks is stored as NaN.
	/// </summary>
	private unsafe void OnHdpAncillaryDataReceived(object sender, HdpDataEventArgs e)
	{
		DateTime measurementTime = e.HdpData.MeasurementTimeInSemTime;
		switch (e.HdpData.Measurements[0].DataType)
		{
		case HDPMeasurementType.HDP_NIBP:
		{
			AncillaryHDPBloodPressureReading bp = new AncillaryHDPBloodPressureReading(e.HdpData);
			StoreLessData(&mSEMChannelData->SysBP, ref mSysBPdataIdx, ref mLastSysBPsampleTime, ref mLastSysBPdata, ref mSysSampTimeDiff, measurementTime, bp.Systolic ?? double.NaN);
			StoreLessData(&mSEMChannelData->DiaBP, ref mDiaBPdataIdx, ref mLastDiaBPsampleTime, ref mLastDiaBPdata, ref mDiaSampTimeDiff, measurementTime, bp.Diastolic ?? double.NaN);
			StoreLessData(&mSEMChannelData->MapBP, ref mMapBPdataIdx, ref mLastMAPsampleTime, ref mLastMapBPdata, ref mMapSampTimeDiff, measurementTime, bp.MAP ?? double.NaN);
			break;
		}
		case HDPMeasurementType.HDP_SPO2:
		{
			AncillaryHDPOxygenSaturationReading o2 = new AncillaryHDPOxygenSaturationReading(e.HdpData);
			StoreLessData(&mSEMChannelData->WirelessSPO2, ref mWirelessSPO2dataIdx, ref mLastWirelessSPO2sampleTime, ref mLastWirelessSPO2data, ref mWirelessSPO2SampTimeDiff, measurementTime, o2.Saturation ?? double.NaN);
			StoreLessData(&mSEMChannelData->WirelessPulse, ref mWirelessPulsedataIdx, ref mLastWirelessPulseSampleTime, ref mLastWirelessPulsedata, ref mWirelessPulseSampTimeDiff, measurementTime, o2.Pulse ?? double.NaN);
			break;
		}
		}
	}

	/// <summary>
	/// Also sets the GSR rate from the sample period: up to kMaxGSRPeriod16Hz is 16 Hz, and so on
	/// down to 1 Hz.
	/// </summary>
	private unsafe void OnGalvanicSkinResistanceDataReceived(object sender, GalvanicSkinResistanceEventArgs e)
	{
		if (mFirstGSRsampleTime.Equals(DateTime.MinValue))
		{
			mFirstGSRsampleTime = e.SessionTime;
		}
		StoreLessData(&mSEMChannelData->GSR, ref mGSRDataIdx, ref mLastGSRsampleTime, ref mLastGSRdata, ref mGsrSampTimeDiff, e.SessionTime, e.Reading100MicroSiemens);
		mGSRrate = mGsrSampTimeDiff <= kMaxGSRPeriod16Hz ? 16.0 : mGsrSampTimeDiff <= kMaxGSRPeriod8Hz ? 8.0 : mGsrSampTimeDiff <= kMaxGSRPeriod4Hz ? 4.0 : mGsrSampTimeDiff <= kMaxGSRPeriod2Hz ? 2.0 : 1.0;
	}

	private unsafe void OnWiredSPO2DataReceived(object sender, SpO2EventArgs e)
	{
		if (mFirstWiredSPO2sampleTime.Equals(DateTime.MinValue))
		{
			mFirstWiredSPO2sampleTime = e.SessionTime;
		}
		StoreLessData(&mSEMChannelData->WiredSPO2, ref mWiredSPO2dataIdx, ref mLastWiredSPO2sampleTime, ref mLastWiredSPO2data, ref mWiredSPO2SampTimeDiff, e.SessionTime, e.SpO2);
	}

	private unsafe void OnPlethysDataReceived(object sender, SemPlethEventArgs e)
	{
		DateTime sessionTime = e.SessionTime;
		if (mFirstPlethysSampleTime.Equals(DateTime.MinValue))
		{
			mFirstPlethysSampleTime = sessionTime;
		}
		else
		{
			mPlethysSampTimeDiff = sessionTime.Ticks - mLastPlethysSampleTime.Ticks;
		}
		mLastPlethysSampleTime = sessionTime;
		mLastPlethysData = e.PPG;
		SEMDataStorage.Set(&mSEMChannelData->Plethys, mPlethysDataIdx++, mLastPlethysData);
	}

	/// <summary>
	/// A file's date stamp is its start time; the first one is the record's start.
	/// </summary>
	private void OnFileStartTimeReceived(object sender, SemFileDateTimeMarkerEventArgs e)
	{
		if (mRecordStartTimeDate == null)
		{
			mRecordStartTimeDate = e.TimeMarker;
		}
		mSEMFileStartTimes.Add(e.TimeMarker);
	}

	/// <summary>
	/// A file ends when the decoder disconnects from it, at its last session time.
	/// </summary>
	private void OnFileEndTimeReceived(object sender, SemDeviceConnectionStateChangedEventArgs e)
	{
		if (e.State == SemDeviceConnectionState.Disconnected)
		{
			mSEMFileEndTimes.Add(mSEMDecoder.SessionInformation.CurrentTime);
		}
	}

	/// <summary>
	/// Stores one sample of a channel that PadSEMStreamData later spreads onto the ECG time base;
	/// from its second sample on, the time since the channel's last sample is its sample period.
	/// </summary>
	private unsafe void StoreLessData(SemChannelArray* channel, ref int dataIdx, ref DateTime lastSampleTime, ref double lastData, ref long sampTimeDiff, DateTime sampleTime, double data)
	{
		if (!lastSampleTime.Equals(DateTime.MinValue))
		{
			sampTimeDiff = sampleTime.Ticks - lastSampleTime.Ticks;
		}
		lastSampleTime = sampleTime;
		lastData = data;
		SEMDataStorage.Set(channel, dataIdx++, data);
	}

	/// <summary>
	/// Spreads a channel's stored samples onto the ECG time base, in place from the end: the
	/// samples before its first one are NaN, each stored sample is held for the channel's sample
	/// period (at least one ECG sample), and the last value up to the last ECG sample. Returns the
	/// new length, the ECG sample count.
	/// </summary>
	private unsafe int PadLessData(SemChannelArray* channel, DateTime firstSampleTime, double lastData, double sampTimeDiff)
	{
		int before = GetNumTickRateSamplesBefore(firstSampleTime);
		double ecgSamplesPerSample = Math.Max(1.0, sampTimeDiff / k256HzPeriodTicks);
		int count = channel->Count;
		for (int i = mECGOneDataIdx - 1; i >= 0; i--)
		{
			int sample = (int)((i - before) / ecgSamplesPerSample);
			SEMDataStorage.Set(channel, i, i < before ? double.NaN : sample < count ? channel->Samples[sample] : lastData);
		}
		channel->Count = mECGOneDataIdx;
		return mECGOneDataIdx;
	}

	private unsafe void PadPatchTempLessData()
	{
		mPatchTempDataIdx = PadLessData(&mSEMChannelData->PatchTemp, mFirstPatchTempSampleTime, mLastPatchTempData, mPatchSampTimeDiff);
	}

	private unsafe void PadPillTempLessData()
	{
		mPillTempDataIdx = PadLessData(&mSEMChannelData->PillTemp, mFirstPillTempSampleTime, mLastPillTempData, mPillSampTimeDiff);
	}

	private unsafe void PadAncilBPlessData()
	{
		mSysBPdataIdx = PadLessData(&mSEMChannelData->SysBP, mFirstAncillaryBPSampleTime, mLastSysBPdata, mSysSampTimeDiff);
		mDiaBPdataIdx = PadLessData(&mSEMChannelData->DiaBP, mFirstAncillaryBPSampleTime, mLastDiaBPdata, mDiaSampTimeDiff);
		mMapBPdataIdx = PadLessData(&mSEMChannelData->MapBP, mFirstAncillaryBPSampleTime, mLastMapBPdata, mMapSampTimeDiff);
	}

	private unsafe void PadNoninO2LessData()
	{
		mWirelessSPO2dataIdx = PadLessData(&mSEMChannelData->WirelessSPO2, mFirstAncillaryNoninSampleTime, mLastWirelessSPO2data, mWirelessSPO2SampTimeDiff);
		mWirelessPulsedataIdx = PadLessData(&mSEMChannelData->WirelessPulse, mFirstAncillaryNoninSampleTime, mLastWirelessPulsedata, mWirelessPulseSampTimeDiff);
	}

	private unsafe void PadGsrLessData()
	{
		mGSRDataIdx = PadLessData(&mSEMChannelData->GSR, mFirstGSRsampleTime, mLastGSRdata, mGsrSampTimeDiff);
	}

	private unsafe void PadWiredSPO2LessData()
	{
		mWiredSPO2dataIdx = PadLessData(&mSEMChannelData->WiredSPO2, mFirstWiredSPO2sampleTime, mLastWiredSPO2data, mWiredSPO2SampTimeDiff);
	}

	private unsafe void PadPlethysLessData()
	{
		mPlethysDataIdx = PadLessData(&mSEMChannelData->Plethys, mFirstPlethysSampleTime, mLastPlethysData, mPlethysSampTimeDiff);
	}
}
