/*
 * Holds decoded SEM channel buffers behind unmanaged pointers and records the first sample time of
 * each sensor as decoder events arrive. StartSEMStream runs the decoder on the file connection,
 * and the event handlers fill the first-sample times during that run. CloseSEMStream records the
 * GSR rate and shuts the stream down. PadSEMStreamData then calls a padding routine for each
 * sensor that produced data, and Dispose releases the unmanaged buffers.
 */
using System;
using System.Collections.Generic;
using GalraRix;

internal partial class SEMFileDecoder : IDisposable
{
	/// <summary>
	/// Unmanaged buffer handed out by GetSEMData and deleted in FreeChannelData, so a pointer
	/// obtained earlier must not be used after Dispose.
	/// </summary>
	public unsafe SemChannelData* mSEMChannelData;

	public unsafe SemChannelData* mSEMLowAccData;

	public ValueType mRecordStartTimeDate;

	public double mGSRrate;

	private unsafe SelectedChannelList* mSelectedChannelsList;

	private ISemConnection mSEMFileConnection;

	private SemDevice mSEMDecoder;

	private readonly List<DateTime> mECGSampleTimes;

	private readonly List<DateTime> mSEMFileStartTimes;

	private readonly List<DateTime> mSEMFileEndTimes;

	/// <summary>
	/// One entry is appended per CloseSEMStream call, taken from mGSRrate at that moment.
	/// </summary>
	private readonly List<double> mSemGsrRates;

	/// <summary>
	/// Reference point for GetNumTickRateSamplesBefore; other sensors' first times are measured
	/// against it.
	/// </summary>
	private DateTime mFirstECGSampleTime;

	/// <summary>
	/// These first-sample times use DateTime.MinValue to mean no sample seen yet; the handlers set
	/// each only once, and PadSEMStreamData checks them.
	/// </summary>
	private DateTime mFirstBeltSensorSampleTime;

	private DateTime mFirstPillTempSampleTime;

	private DateTime mFirstPatchTempSampleTime;

	private DateTime mFirstAncillaryBPSampleTime;

	private DateTime mFirstAncillaryNoninSampleTime;

	private DateTime mFirstGSRsampleTime;

	private DateTime mFirstWiredSPO2sampleTime;

	private DateTime mFirstPlethysSampleTime;

	private DateTime mLastPillTempSampleTime;

	private DateTime mLastPatchTempSampleTime;

	private DateTime mLastSysBPsampleTime;

	private DateTime mLastDiaBPsampleTime;

	private DateTime mLastMAPsampleTime;

	private DateTime mLastWirelessSPO2sampleTime;

	private DateTime mLastWirelessPulseSampleTime;

	private DateTime mLastGSRsampleTime;

	private DateTime mLastWiredSPO2sampleTime;

	private DateTime mLastPlethysSampleTime;

	private short mLastBeltdata;

	private double mLastPillTempData;

	private double mLastPatchTempData;

	private double mLastSysBPdata;

	private double mLastDiaBPdata;

	private double mLastMapBPdata;

	private double mLastWirelessSPO2data;

	private double mLastWirelessPulsedata;

	private double mLastGSRdata;

	private double mLastWiredSPO2data;

	private double mLastPlethysData;

	private int mSEMFileInd;

	private int mSEMChanInd;

	private int mECGOneDataIdx;

	private int mECGTwoDataIdx;

	private int mHighAccXdataIdx;

	private int mHighAccYdataIdx;

	private int mHighAccZdataIdx;

	private int mLowAccXdataIdx;

	private int mLowAccYdataIdx;

	private int mLowAccZdataIdx;

	private int mChestDataIdx;

	private int mSkinTempDataIdx;

	private int mPillTempDataIdx;

	private int mPatchTempDataIdx;

	private int mSysBPdataIdx;

	private int mDiaBPdataIdx;

	private int mMapBPdataIdx;

	private int mWirelessSPO2dataIdx;

	private int mWirelessPulsedataIdx;

	private int mGSRDataIdx;

	private int mWiredSPO2dataIdx;

	private int mPlethysDataIdx;

	private int mPatchSerial;

	private int mPillSerial;

	private int NaNafterMissedSamps;

	private long mPillSampTimeDiff;

	private long mPatchSampTimeDiff;

	private long mSysSampTimeDiff;

	private long mDiaSampTimeDiff;

	private long mMapSampTimeDiff;

	private long mWirelessSPO2SampTimeDiff;

	private long mWirelessPulseSampTimeDiff;

	private long mGsrSampTimeDiff;

	private long mWiredSPO2SampTimeDiff;

	private double mPlethysSampTimeDiff;

	private long kMaxGSRPeriod16Hz;

	private long kMaxGSRPeriod8Hz;

	private long kMaxGSRPeriod4Hz;

	private long kMaxGSRPeriod2Hz;

	private double k256HzPeriodTicks;

	private double k76Hz8PeriodTicks;

	private long k25Hz6PeriodTicks;

	private long kSummaryDataPeriodTicks;

	private long kSPO2PulseDataPeriodTicks;

	private unsafe void FreeChannelData()
	{
		// Each pointer is cleared before being deleted, then nulled, so a second call skips it
		// instead of deleting it twice.
		if (mSEMChannelData != null)
		{
			SEMDataStorage.Clear(mSEMChannelData);
			SEMDataStorage.Delete(mSEMChannelData);
			mSEMChannelData = null;
		}
		if (mSEMLowAccData != null)
		{
			SEMDataStorage.Clear(mSEMLowAccData);
			SEMDataStorage.Delete(mSEMLowAccData);
			mSEMLowAccData = null;
		}
	}

	public void StartSEMStream()
	{
		// If no decoder is set, nothing starts.
		mSEMDecoder?.StartAndWait(mSEMFileConnection);
	}

	public void CloseSEMStream()
	{
		// The rate is stored before stopping, so each closed stream leaves one entry in
		// mSemGsrRates.
		mSemGsrRates.Add(mGSRrate);
		mSEMDecoder.Stop(false);
		mSEMFileConnection.Close();
	}

	public void PadSEMStreamData()
	{
		// The MinValue check skips every sensor that never reported during the stream, so only
		// sensors with data reach their padding routine.
		if (!mFirstPatchTempSampleTime.Equals(DateTime.MinValue))
		{
			PadPatchTempLessData();
		}
		if (!mFirstPillTempSampleTime.Equals(DateTime.MinValue))
		{
			PadPillTempLessData();
		}
		if (!mFirstAncillaryBPSampleTime.Equals(DateTime.MinValue))
		{
			PadAncilBPlessData();
		}
		if (!mFirstAncillaryNoninSampleTime.Equals(DateTime.MinValue))
		{
			PadNoninO2LessData();
		}
		if (!mFirstGSRsampleTime.Equals(DateTime.MinValue))
		{
			PadGsrLessData();
		}
		if (!mFirstWiredSPO2sampleTime.Equals(DateTime.MinValue))
		{
			PadWiredSPO2LessData();
		}
		if (!mFirstPlethysSampleTime.Equals(DateTime.MinValue))
		{
			PadPlethysLessData();
		}
	}

	public unsafe SemChannelData* GetSEMData()
	{
		return mSEMChannelData;
	}

	private int GetNumTickRateSamplesBefore(DateTime firstSampleTime)
	{
		// Ticks are 100 ns units, so dividing by 10,000,000 gives seconds and multiplying by 256
		// gives samples. For example, a first sample 0.5 s after the first ECG sample gives
		// 5,000,000 ticks, which is 0.5 s and 128 samples.
		int samplesBefore = (int)Math.Floor((firstSampleTime.Ticks - mFirstECGSampleTime.Ticks) / 10000000.0 * 256.0);
		int result;
		// A sensor that started before the first ECG sample gives a negative count, which is
		// clamped to 0.
		if (samplesBefore < 0)
		{
			result = 0;
		}
		else
		{
			result = samplesBefore;
		}
		return result;
	}

	private void OnBeltSensorTimeDataReceived(object sender, BeltSensorEventArgs e)
	{
		// Only the first belt event sets the time; later events leave it unchanged.
		if (mFirstBeltSensorSampleTime.Equals(DateTime.MinValue))
		{
			mFirstBeltSensorSampleTime = e.SessionTime;
		}
	}

	private void OnHdpAncillaryTimeDataReceived(object sender, HdpDataEventArgs e)
	{
		// Only the first measurement's type picks the branch, and types other than NIBP and SPO2
		// are ignored.
		switch (e.HdpData.Measurements[0].DataType)
		{
		case HDPMeasurementType.HDP_NIBP:
		{
			if (mFirstAncillaryBPSampleTime.Equals(DateTime.MinValue))
			{
				// The measurement time in SEM time places the first blood pressure sample, as the
				// stored readings are placed.
				mFirstAncillaryBPSampleTime = e.HdpData.MeasurementTimeInSemTime;
			}
			break;
		}
		case HDPMeasurementType.HDP_SPO2:
		{
			if (mFirstAncillaryNoninSampleTime.Equals(DateTime.MinValue))
			{
				mFirstAncillaryNoninSampleTime = e.HdpData.MeasurementTimeInSemTime;
			}
			break;
		}
		}
	}

	protected virtual void Dispose(bool disposing)
	{
		// Channel buffers are freed only on the explicit Dispose path, not when disposing is
		// false.
		if (disposing)
		{
			FreeChannelData();
		}
	}

	public void Dispose()
	{
		Dispose(true);
		// Disposal is already done here, so finalization is suppressed.
		GC.SuppressFinalize(this);
	}
}
