/*
 * Turns decoded SemMessage values from the device into typed event-args objects, folds selected
 * readings and alarm flags into the shared summaryData record, and passes them on to subscribers
 * and, for some sample types, to dataCollector. Each handler reads its event field into a local
 * once and builds event args only when a subscriber, summary data or HSI tracking will use them.
 * Heart-rate and PWI-confidence messages can trigger RaiseSummaryData, depending on
 * SummaryReportingMode. RaiseSummaryData publishes the accumulated summary and then resets the
 * per-report acceleration ranges and the unlatched panic alarm. The accelerometerMultiplier field
 * is shared by the two accelerometer handlers, and each one sets it before using it.
 */
namespace GalraRix
{
	using System;
	using System.IO.Ports;
	using System.Management;

	public sealed partial class SemDevice
	{
		#region Message Handlers

		/// <summary>
		/// Builds one accelerometer sample from three consecutive messages, widens the summary's
		/// acceleration min/max window, and passes the sample to subscribers and to the data
		/// collector.
		/// </summary>
		private void HandleAccelerometerMessage(SemMessage previous, SemMessage current, SemMessage subsequent)
		{
			// Events are read into locals once, so the null check and the invoke below use the
			// same delegate even if a handler is removed in between.
			EventHandler<AccelerometerSemMessageEventArgs> raiseAccelerometerSample = this.AccelerometerSampleRecorded;
			bool raiseRaw = this.DataFramePacketReceived != null;
			// The multiplier is shared with the high-resolution handler, which sets it to 256. It
			// is reset here on every call so this handler's collector call always passes 25.6.
			this.accelerometerMultiplier = 25.6D;

			// When no summary, no sample subscriber and no raw-frame subscriber would use the
			// result, the message is not decoded at all.
			if (this.EnableSummaryData || raiseAccelerometerSample != null || raiseRaw)
			{
				// The encoding depends on the sensor type: SensorTypeId 0 or below decodes as
				// eight-bit two's complement, and 1 or above decodes as six-bit.
				var message = new AccelerometerSemMessageEventArgs(previous, current, subsequent, this.SensorTypeId < 1 ? AccelerometerEncodingType.EightBitTwosComplement : AccelerometerEncodingType.SixBitTwosComplement);
				if (this.EnableSummaryData)
				{
					// RaiseSummaryData sets each min and max back to 0 after every report, so each
					// window starts from 0. For example, lateral samples of 120 and 300 mG give
					// Max 300 while Min stays 0, because no sample went below 0.
					if (this.summaryData.AccelerationRange.MaxLateral < message.Lateral_mG)
					{
						this.summaryData.AccelerationRange.MaxLateral = message.Lateral_mG;
					}
					if (this.summaryData.AccelerationRange.MinLateral > message.Lateral_mG)
					{
						this.summaryData.AccelerationRange.MinLateral = message.Lateral_mG;
					}
					if (this.summaryData.AccelerationRange.MaxVertical < message.Vertical_mG)
					{
						this.summaryData.AccelerationRange.MaxVertical = message.Vertical_mG;
					}
					if (this.summaryData.AccelerationRange.MinVertical > message.Vertical_mG)
					{
						this.summaryData.AccelerationRange.MinVertical = message.Vertical_mG;
					}
					if (this.summaryData.AccelerationRange.MaxLongitudinal < message.Longitudinal_mG)
					{
						this.summaryData.AccelerationRange.MaxLongitudinal = message.Longitudinal_mG;
					}
					if (this.summaryData.AccelerationRange.MinLongitudinal > message.Longitudinal_mG)
					{
						this.summaryData.AccelerationRange.MinLongitudinal = message.Longitudinal_mG;
					}
				}
				if (raiseAccelerometerSample != null)
				{
					raiseAccelerometerSample(this, message);
				}
				// Samples go to the collector only when someone listens for raw data frames and a
				// collector exists. The multiplier passed is the 25.6 set above.
				if (raiseRaw && this.dataCollector != null)
				{
					this.dataCollector.Add(message, this.accelerometerMultiplier);
				}
			}
		}

		/// <summary>
		/// Handles 12-bit accelerometer samples. Unlike the standard handler, it leaves the summary
		/// acceleration ranges untouched.
		/// </summary>
		private void HandleHighResolutionAccelerometerMessage(SemMessage previous, SemMessage current, SemMessage subsequent)
		{
			// This is set before the collector call below, so this 12-bit sample is always added
			// with 256. The 5-bit handler sets 25.6 back before its own collector call.
			this.accelerometerMultiplier = 256D;

			EventHandler<AccelerometerSemMessageEventArgs> raiseAccelerometerSample = this.HighResolutionAccelerometerDataReceived;
			EventHandler<SemDataFrameReceivedEventArgs> raiseRaw = this.DataFramePacketReceived;

			if (raiseAccelerometerSample != null || raiseRaw != null)
			{
				var message = new AccelerometerSemMessageEventArgs(previous, current, subsequent, AccelerometerEncodingType.TwelveBitTwosComplement);
				if (raiseAccelerometerSample != null)
				{
					raiseAccelerometerSample(this, message);
				}

				if (raiseRaw != null && this.dataCollector != null)
				{
					this.dataCollector.Add(message, this.accelerometerMultiplier);
				}
			}
		}

		/// <summary>
		/// Decodes impedance waveform samples only when a waveform subscriber exists. They never
		/// reach the summary or the data collector.
		/// </summary>
		private void HandleImpedanceRespirationMessage(SemMessage current)
		{
			EventHandler<ImpedanceRespirationEventArgs> raiseRaw = this.ImpedanceRespirationWaveformSampleRecorded;
			if (raiseRaw != null)
			{
				var message = new ImpedanceRespirationEventArgs(current);
				// The date/time info is refreshed before subscribers run, so they observe the
				// updated session timing.
				this.UpdateDateTimeInfo();
				raiseRaw(this, message);
			}
		}

		/// <summary>
		/// Belt samples are decoded for sample subscribers and for the collector. Nothing is
		/// written to the summary.
		/// </summary>
		void HandleBeltSensorSampleMessage(SemMessage current)
		{
			EventHandler<SemDataFrameReceivedEventArgs> raiseRawData = this.DataFramePacketReceived;
			EventHandler<BeltSensorEventArgs> raiseSample = this.BeltSensorSampleRecorded;

			if (raiseSample != null || raiseRawData != null)
			{
				var message = new BeltSensorEventArgs(current);
				if (raiseSample != null)
				{
					raiseSample(this, message);
				}

				if (raiseRawData != null && this.dataCollector != null)
				{
					this.dataCollector.Add(message);
				}
			}
		}

		private void HandleSkinTemperatureMessage(SemMessage current)
		{
			EventHandler<SkinTemperatureEventArgs> raiseSample = this.SkinTemperatureRecorded;
			// The summary skin temperature is written whenever the message is decoded. That
			// includes the case where only a subscriber exists and EnableSummaryData is off.
			if(raiseSample != null || this.EnableSummaryData)
			{
				var message = new SkinTemperatureEventArgs(current);

				this.summaryData.Temperature.Skin = message.TemperatureDeg;
				this.UpdateDateTimeInfo();

				if(raiseSample != null)
				{
					raiseSample(this, message);
				}
			}
		}

		/// <summary>
		/// RR intervals go to subscribers and the collector, with no summary update.
		/// </summary>
		private void HandleRRIntervalMessage(SemMessage current)
		{
			EventHandler<SemDataFrameReceivedEventArgs> raiseRaw = this.DataFramePacketReceived;
			EventHandler<RRIntervalEventArgs> raiseSample = this.RRIntervalRecorded;

			if (raiseSample != null || raiseRaw != null)
			{
				var message = new RRIntervalEventArgs(current);
				if (raiseSample != null)
				{
					raiseSample(this, message);
				}

				if (raiseRaw != null && this.dataCollector != null)
				{
					this.dataCollector.Add(message);
				}
			}
		}

		private void HandleFaultMessage(SemMessage current)
		{
			EventHandler<FaultEventArgs> raiseSample = this.FaultDataReceived;
			if(raiseSample != null || this.EnableSummaryData)
			{
				var message = new FaultEventArgs(current);
				// HandleFaultEvent processes the fault before subscribers are notified, so they
				// see state that already reflects it.
				this.HandleFaultEvent(message);

				this.UpdateDateTimeInfo();
				if(raiseSample != null)
				{
					raiseSample(this, message);
				}
			}
		}

		/// <summary>
		/// The HSI summary is reset on a Reset flag whatever the HSI setting is. The version passed
		/// is CTE.CurrentVersion while HSI is active with a CTE instance, and -1 otherwise.
		/// </summary>
		private void OnHSIStateReset(object sender, HSIStateArgs e)
		{
			if((e.Flags & HSIStateFlags.Reset) == HSIStateFlags.Reset)
			{
				this.summaryData.HSI.Reset(this.EnableHSI && this.cte != null ? CTE.CurrentVersion : (short)-1);
			}

			if(this.EnableHSI && this.cte != null)
				this.HSIStateUpdated?.Invoke(this, e);
		}

		/// <summary>
		/// Forwards CTE threshold changes only while HSI is enabled and a CTE instance is present.
		/// </summary>
		private void OnCTEResetTemperatureThresholdChanged(object sender, CTEResetTemperatureEventArgs e)
		{
			if(!this.EnableHSI || this.cte == null)
				return;

			// Forward it on to any listeners.
			EventHandler<CTEResetTemperatureEventArgs> raiseReset = this.CTEResetTemperatureThresholdChanged;
			if(raiseReset == null)
				return;
			raiseReset(this, e);
		}

		private void HandleHeartRateMessage(SemMessage current)
		{
			EventHandler<HeartRateEventArgs> raiseHeartRate = this.HeartRateRecorded;
			EventHandler<HSIEventArgs> raiseHSIUpdate = this.HSIUpdated;
			// The heart rate is suppressed only when the device reports unclean mode and
			// IgnoreHeartRateInUncleanMode is set. Both conditions are needed.
			bool unmanagedUncleanMode = this.summaryData.Alarms.IsUncleanMode && this.IgnoreHeartRateInUncleanMode;

			if ((raiseHeartRate != null) || this.EnableSummaryData || this.EnableHSI)
			{
				bool hsiUpdated = false;
				var message = new HeartRateEventArgs(current);
				// A suppressed rate is stored as -1 instead of the decoded value, and
				// HeartRateRecorded is not raised for it below.
				this.summaryData.HeartRate.ECGRate = unmanagedUncleanMode ? -1D : message.BeatsPerMinute;
				this.UpdateDateTimeInfo();

				// The CTE update runs after ECGRate is stored, so it is given the summary holding
				// the rate just decoded.
				if(this.EnableHSI && this.cte != null)
					hsiUpdated = this.cte?.Update(this.summaryData, 60f, 180f) ?? false;

				if(raiseHeartRate != null && !unmanagedUncleanMode)
				{
					raiseHeartRate(this, message);
				}
				// HSIUpdated fires only when the CTE reports that this update changed its data.
				if(raiseHSIUpdate != null && hsiUpdated)
				{
					var args = new HSIEventArgs(this.cte.CurrentData);
					raiseHSIUpdate(this, args);
				}
			}

			// Summary reporting is decided even when the message was not decoded above. In
			// Adaptive mode, if a PWI report is pending, only hsiReportingPending is set and no
			// report is raised.
			switch(this.SummaryReportingMode)
			{
				case SemSummaryReportingMode.OnECGHeartRate:
					this.RaiseSummaryData();
					break;

				case SemSummaryReportingMode.Adaptive:
					if(!this.pWIReportingPending)
						this.RaiseSummaryData();
					else
						this.hsiReportingPending = true;
					break;
			}
		}

		/// <summary>
		/// Publishes the current summary when summary data is enabled, and then clears the values
		/// that only apply to a single report.
		/// </summary>
		private void RaiseSummaryData()
		{
			if(this.EnableSummaryData)
			{
				// If the CTE says its data is not viable at the current session time, the HSI part
				// of the summary is reset before publishing, so stale HSI values are not reported.
				if(this.cte != null && this.EnableHSI && !this.cte.IsViableData(this.summaryData.SessionTime))
				{
					this.summaryData.HSI.Reset(CTE.CurrentVersion);
				}

				// The first report is skipped only when it is the first call, the connection is
				// not shared and SuppressIncompleteFirstSummaryMessage is on. For example, in that
				// case the first call publishes nothing, and the second call publishes.
				if(this.summaryDataGenerated || this.IsConnectionShared || !this.SuppressIncompleteFirstSummaryMessage)
				{
					var raiseEvent = this.SummaryDataRecorded;
					if(raiseEvent != null)
					{
						SemSummaryInfo data = this.SummaryData;
						if (data != null)
         				{
							// Subscribers receive the CreateClone result together with the
							// session's current time, not the live summary instance.
							raiseEvent(this, new SemSummaryDataEventArgs(data.CreateClone(), this.SessionInformation.CurrentTime));
						}
					}
				}

				// The acceleration window is cleared only after the report has been built, so each
				// report covers the samples since the previous report.
				this.summaryData.AccelerationRange.MaxLateral = this.summaryData.AccelerationRange.MinLateral = 0D;
				this.summaryData.AccelerationRange.MaxVertical = this.summaryData.AccelerationRange.MinVertical = 0D;
				this.summaryData.AccelerationRange.MaxLongitudinal = this.summaryData.AccelerationRange.MinLongitudinal = 0D;

				// A latched panic alarm survives reports. Otherwise it is cleared here, because
				// UpdateAlarmProperty only ever sets it.
				if(this.LatchUserPanicAlarm == false)
				{
					this.ClearUserPanicAlarm();
				}
			}

			// This is set even when summary data is disabled, so the first-report suppression
			// applies at most once.
			this.summaryDataGenerated = true;
		}

		/// <summary>
		/// Stores a BodyCap core-pill reading in the summary by pill id and raises it to
		/// subscribers. Readings that fail the checks produce no event.
		/// </summary>
		private void ProcessBodyCapData(MelbeLio.BodyCapDataMerger.BodyCapMetaData message, DateTime time)
		{
			if(message == null)
				return;

			EventHandler<BodyCapCorePillDataEventArgs> raiseCorePillData = this.BodyCapCorePillDataRecorded;
			if(raiseCorePillData == null && !this.EnableSummaryData)
				return;

			// The reading is rejected when pill id is 0, when the temperature is negative or NaN
			// (the !(x >= 0) form catches NaN), or when a filter id other than null or 0 names a
			// different pill. For example, filter 5 with pill 7 is dropped.
			if(message.PillId == 0 || !(message.TemperatureDegC >= 0) || (this.CorePillFilterId != null && this.CorePillFilterId != 0 && this.CorePillFilterId != message.PillId))
			{
				return;
			}

			// Entries are keyed by pill id, so each pill keeps only its latest reading.
			this.summaryData.Temperature.BodyCapCorePill[message.PillId] = new BodyCapPillInfo
																				  {
																					  SerialId = message.PillId,
																					  Temperature = message.TemperatureDegC,
																					  LastUpdatedTime = time
																				  };
			this.UpdateDateTimeInfo();

			if(raiseCorePillData != null)
			{
				var args = new BodyCapCorePillDataEventArgs(message.PillId, message.TemperatureDegC, time);
				raiseCorePillData(this, args);
			}
		}

		/// <summary>
		/// Decodes a core-pill temperature from three messages. The summary is updated only for
		/// accepted readings, but subscribers are called either way.
		/// </summary>
		private void HandleCorePillTemperatureMessage(SemMessage previous, SemMessage current, SemMessage subsequent)
		{
			EventHandler<CorePatchTemperatureEventArgs> raiseSample = this.PillCorePatchTemperatureRecorded;
			if(raiseSample != null || this.EnableSummaryData || this.EnableHSI)
			{
				var args = new CorePatchTemperatureEventArgs(previous, current, subsequent);
				// A filter id that is null, below 1 or above 4095 disables filtering. For example,
				// a filter of 5000 accepts every pill, while a filter of 12 accepts only serial
				// 12.
				if(args.SerialNumber != 0 && args.TemperatureDeg > 0 &&
						(this.CorePillFilterId == null || this.CorePillFilterId < 1 || this.CorePillFilterId > 4095 || this.CorePillFilterId == args.SerialNumber))
				{
					this.summaryData.Temperature.CorePill[(int)args.SerialNumber] = new CorePatchInfo
					{
						SerialId = args.SerialNumber,
						Temperature = args.TemperatureDeg,
						LastUpdatedTime = args.SessionTime
					};
					this.UpdateDateTimeInfo();
				}

				if(raiseSample != null)
				{
					raiseSample(this, args);
				}
			}
		}

		/// <summary>
		/// For dermal patches only a zero serial or a zero temperature is rejected. Negative
		/// temperatures are stored, and no pill filter applies.
		/// </summary>
		private void HandleDermalPatchTemperatureMessage(SemMessage previous, SemMessage current, SemMessage subsequent)
		{
			EventHandler<CorePatchTemperatureEventArgs> raiseSample = this.DermalPatchTemperatureDataRecevied;
			if(raiseSample != null || this.EnableSummaryData)
			{
				var args = new CorePatchTemperatureEventArgs(previous, current, subsequent);
				if(args.SerialNumber != 0 && args.TemperatureDeg != 0)
				{
					this.summaryData.Temperature.DermalPatch[(int)args.SerialNumber] = new CorePatchInfo
					{
						SerialId = args.SerialNumber,
						Temperature = args.TemperatureDeg,
						LastUpdatedTime = args.SessionTime
					};
				}
				// Unlike the core-pill handler, the date/time info is refreshed here even when the
				// reading was rejected.
				this.UpdateDateTimeInfo();

				if(raiseSample != null)
				{
					raiseSample(this, args);
				}
			}
		}

		/// <summary>
		/// One handler serves three respiration-rate sources. The message type selects both the
		/// event to raise and the summary field to write.
		/// </summary>
		private void HandleRespirationRateMessage(SemMessage current)
		{
			EventHandler<RespirationRateEventArgs> raiseRespirationRate = null;
			// For types not listed, the event stays null. The message is still decoded when
			// summary data is on, but no summary field matches.
			switch(current.Message)
			{
				case SemMessageType.EDRRespirationRate:
					raiseRespirationRate = this.EDRRespirationRateRecorded;
					break;

				case SemMessageType.BeltRespirationRate:
					raiseRespirationRate = this.BeltSensorRespirationRateRecorded;
					break;

				case SemMessageType.ImpedanceRespirationRate:
					raiseRespirationRate = this.ImpedanceRespirationRateRecorded;
					break;
			}
			if(raiseRespirationRate != null || this.EnableSummaryData)
			{
				var message = new RespirationRateEventArgs(current);
				if(current.Message == SemMessageType.BeltRespirationRate)
				{
					this.summaryData.BreathingRate.BeltSensorRate = message.BreathsPerMinute;
				}
				if(current.Message == SemMessageType.EDRRespirationRate)
				{
					this.summaryData.BreathingRate.ECGDerivedRate = message.BreathsPerMinute;
				}
				if(current.Message == SemMessageType.ImpedanceRespirationRate)
				{
					this.summaryData.BreathingRate.ImpedanceRate = message.BreathsPerMinute;
				}
				this.UpdateDateTimeInfo();

				if(raiseRespirationRate != null)
				{
					raiseRespirationRate(this, message);
				}
			}
		}

		/// <summary>
		/// Maps each quality or confidence message type to its own event and to its own percentage
		/// field in the summary's QualityConfidence.
		/// </summary>
		private void HandleSignalQualityConfidenceMessage(SemMessage current)
		{
			EventHandler<QualityConfidenceEventArgs> raiseSignalQuality = null;
			switch(current.Message)
			{
				case SemMessageType.ECGSignalQuality:
					raiseSignalQuality = this.ECGSignalQualityRecorded;
					break;

				case SemMessageType.HeartRateConfidence:
					raiseSignalQuality = this.ECGConfidenceRecorded;
					break;

				case SemMessageType.BeltRespirationSignalQuality:
					raiseSignalQuality = this.BeltSensorSignalQualityRecorded;
					break;

				case SemMessageType.ImpedanceRespirationSignalQuality:
					raiseSignalQuality = this.ImpedanceSignalQualityRecorded;
					break;

				case SemMessageType.PhysiologicalWelfareIndexConfidence:
					raiseSignalQuality = this.PwiConfidenceRecorded;
					break;

				case SemMessageType.EDRSignalQuality:
					raiseSignalQuality = this.EDRSignalQualityRecorded;
					break;
				case SemMessageType.BreathingRateConfidence:
					raiseSignalQuality = this.RespirationConfidenceRecorded;
					break;
			}
			if(raiseSignalQuality != null || this.EnableSummaryData)
			{
				var message = new QualityConfidenceEventArgs(current);
				if(current.Message == SemMessageType.ImpedanceRespirationSignalQuality)
				{
					this.summaryData.QualityConfidence.ImpedanceQuality = message.Percentage;
				}
				if(current.Message == SemMessageType.PhysiologicalWelfareIndexConfidence)
				{
					this.summaryData.QualityConfidence.PWIConfidence = message.Percentage;
				}
				if(current.Message == SemMessageType.ECGSignalQuality)
				{
					this.summaryData.QualityConfidence.ECGQuality = message.Percentage;
				}
				if(current.Message == SemMessageType.HeartRateConfidence)
				{
					this.summaryData.QualityConfidence.HeartRateConfidence = message.Percentage;
				}
				if(current.Message == SemMessageType.BeltRespirationSignalQuality)
				{
					this.summaryData.QualityConfidence.BeltQuality = message.Percentage;
				}
				if(current.Message == SemMessageType.EDRSignalQuality)
				{
					this.summaryData.QualityConfidence.EDRQuality = message.Percentage;
				}
				if(current.Message == SemMessageType.BreathingRateConfidence)
				{
					this.summaryData.QualityConfidence.BreathingRateConfidence = message.Percentage;
				}

				this.UpdateDateTimeInfo();
				if(raiseSignalQuality != null)
				{
					raiseSignalQuality(this, message);
				}
			}
			// In OnSummaryBlock mode, the PWI confidence message marks the end of a summary block
			// and triggers a report unless a PWI report is pending. This runs even when the
			// message was not decoded above.
			if(current.Message == SemMessageType.PhysiologicalWelfareIndexConfidence && this.SummaryReportingMode == SemSummaryReportingMode.OnSummaryBlock && !this.pWIReportingPending)
			{
				this.RaiseSummaryData();
			}
		}

		private void HandleBatteryVoltageMessage(SemMessage current)
		{
			EventHandler<BatteryVoltageEventArgs> raiseBatterVoltage = this.InternalBatteryVoltageRecorded;
			if(raiseBatterVoltage != null || this.EnableSummaryData)
			{
				// The false argument marks this as the internal battery, as opposed to the
				// external one handled below.
				var message = new BatteryVoltageEventArgs(current, false);
				this.summaryData.Battery.Voltage = message.Charge_mV;
				this.UpdateDateTimeInfo();

				if(raiseBatterVoltage != null)
				{
					raiseBatterVoltage(this, message);
				}
			}
		}

		private void HandleExternalBatteryVoltageMessage(SemMessage current)
		{
			EventHandler<BatteryVoltageEventArgs> raiseBatterVoltage = this.ExternalBatteryVoltageRecorded;
			if(raiseBatterVoltage != null || this.EnableSummaryData)
			{
				var message = new BatteryVoltageEventArgs(current, true);
				this.summaryData.Battery.ExternalVoltage = message.Charge_mV;
				// The single-message external battery form is recorded as type V1, which has no
				// regulated voltage, so that value is set to 0.
				this.summaryData.Battery.ExternalType = ExternalBatteryType.V1;
				this.summaryData.Battery.ExternalRegulatedVoltage = 0;
				this.UpdateDateTimeInfo();

				if(raiseBatterVoltage != null)
				{
					raiseBatterVoltage(this, message);
				}
			}
		}

		/// <summary>
		/// The two-message external battery form, with its low and high parts, is recorded as type
		/// V2 and includes a regulated voltage.
		/// </summary>
		private void HandleExternalBatteryVoltageMessage(SemMessage lsb, SemMessage msb)
		{
			EventHandler<BatteryVoltageEventArgs> raiseBatterVoltage = this.ExternalBatteryVoltageRecorded;
			if(raiseBatterVoltage != null || this.EnableSummaryData)
			{
				var message = new BatteryVoltageEventArgs(lsb, msb);
				this.summaryData.Battery.ExternalVoltage = message.Charge_mV;
				this.summaryData.Battery.ExternalType = ExternalBatteryType.V2;
				// Regulated_mV must hold a value here. Reading .Value on an empty nullable throws
				// InvalidOperationException.
				this.summaryData.Battery.ExternalRegulatedVoltage = message.Regulated_mV.Value;
				this.UpdateDateTimeInfo();

				if(raiseBatterVoltage != null)
				{
					raiseBatterVoltage(this, message);
				}
			}
		}

		private void HandleExternalBatteryDetectedStatusMessage(SemMessage current)
		{
			EventHandler<ExternalBatteryDetectStatusEventArgs> raiseDetectStatus = this.ExternalBatteryDetectStatusRecorded;
			if(raiseDetectStatus != null || this.EnableSummaryData)
			{
				var message = new ExternalBatteryDetectStatusEventArgs(current);
				this.summaryData.Battery.ExternalStatus = message.Status;
				this.UpdateDateTimeInfo();

				if(raiseDetectStatus != null)
				{
					raiseDetectStatus(this, message);
				}
			}
		}

		/// <summary>
		/// Note the parameter order, current before previous. The value is stored under its
		/// threshold type, so a later disclosure of the same type replaces it.
		/// </summary>
		private void HandleThresholdDisclosureMessage(SemMessage current, SemMessage previous)
		{
			EventHandler<ThresholdDisclousreEventArgs> raiseThresholdDisclosure = this.ThreshContentsDisclosureRecorded;
			if(raiseThresholdDisclosure != null || this.EnableSummaryData)
			{
				var message = new ThresholdDisclousreEventArgs(current, previous);
				this.summaryData.Thresholds[message.Type] = message.Value;
				this.UpdateDateTimeInfo();

				if (raiseThresholdDisclosure != null)
				{
					raiseThresholdDisclosure(this, message);
				}
			}
		}

		/// <summary>
		/// Applies one indication to the summary alarm flags: when clear is false it sets the
		/// matching bit, and when clear is true it removes it. Types that are not listed leave the
		/// summary unchanged.
		/// </summary>
		private void UpdateAlarmProperty(IndicationType type, bool clear)
		{
			switch(type)
			{
				case IndicationType.ECGHeartRateTooHigh:
					if(!clear)
					{
						this.summaryData.Alarms.Subject |= SubjectAlarm.HeartRateHigh_ECG;
					}
					else
					{
						this.summaryData.Alarms.Subject &= ~SubjectAlarm.HeartRateHigh_ECG;
					}
					break;

				case IndicationType.ECGHeartRateTooLow:
					if(!clear)
					{
						this.summaryData.Alarms.Subject |= SubjectAlarm.HeartRateLow_ECG;
					}
					else
					{
						this.summaryData.Alarms.Subject &= ~SubjectAlarm.HeartRateLow_ECG;
					}
					break;

				case IndicationType.BeltRespirationTooHigh:
					if(!clear)
					{
						this.summaryData.Alarms.Subject |= SubjectAlarm.BreathingRateHigh_BeltSensor;
					}
					else
					{
						this.summaryData.Alarms.Subject &= ~SubjectAlarm.BreathingRateHigh_BeltSensor;
					}
					break;

				case IndicationType.BeltRespirationTooLow:
					if(!clear)
					{
						this.summaryData.Alarms.Subject |= SubjectAlarm.BreathingRateLow_BeltSensor;
					}
					else
					{
						this.summaryData.Alarms.Subject &= ~SubjectAlarm.BreathingRateLow_BeltSensor;
					}
					break;

				case IndicationType.ApneaWarningBelt:
					if(!clear)
					{
						this.summaryData.Alarms.Subject |= SubjectAlarm.BreathingRateApnea_BeltSensor;
					}
					else
					{
						this.summaryData.Alarms.Subject &= ~SubjectAlarm.BreathingRateApnea_BeltSensor;
					}
					break;

				case IndicationType.ECGSaturation:
					if(!clear)
					{
						this.summaryData.Alarms.Sensor |= EquipmentAlarm.ECGSaturation;
					}
					else
					{
						this.summaryData.Alarms.Sensor &= ~EquipmentAlarm.ECGSaturation;
					}
					break;

				case IndicationType.ImpedanceRespirationRateTooHigh:
					if(!clear)
					{
						this.summaryData.Alarms.Subject |= SubjectAlarm.BreathingRateHigh_Impedance;
					}
					else
					{
						this.summaryData.Alarms.Subject &= ~SubjectAlarm.BreathingRateHigh_Impedance;
					}
					break;

				case IndicationType.ImpedanceRespirationRateTooLow:
					if(!clear)
					{
						this.summaryData.Alarms.Subject |= SubjectAlarm.BreathingRateLow_Impedance;
					}
					else
					{
						this.summaryData.Alarms.Subject &= ~SubjectAlarm.BreathingRateLow_Impedance;
					}
					break;

				case IndicationType.EDRRateTooHigh:
					// While IgnoreEDRAlerts is true, even a raising indication goes to the else
					// branch and removes the EDR bit, so EDR alarms never appear.
					if(!clear && this.IgnoreEDRAlerts == false)
					{
						this.summaryData.Alarms.Subject |= SubjectAlarm.BreathingRateHigh_EDR;
					}
					else
					{
						this.summaryData.Alarms.Subject &= ~SubjectAlarm.BreathingRateHigh_EDR;
					}
					break;

				case IndicationType.EDRRateTooLow:
					if(!clear && this.IgnoreEDRAlerts == false)
					{
						this.summaryData.Alarms.Subject |= SubjectAlarm.BreathingRateLow_EDR;
					}
					else
					{
						this.summaryData.Alarms.Subject &= ~SubjectAlarm.BreathingRateLow_EDR;
					}
					break;

				case IndicationType.IrregularRhythm:
					if(!clear)
					{
						this.summaryData.Alarms.Subject |= SubjectAlarm.HeartRateIrregularRhythm;
					}
					else
					{
						this.summaryData.Alarms.Subject &= ~SubjectAlarm.HeartRateIrregularRhythm;
					}

					break;

				// The fall indications ignore clear=true. The suspected fall bit is replaced by
				// the detected fall bit on confirmation, and both are removed on a cancel.
				case IndicationType.ConfirmingFall:
					if(!clear)
					{
						this.summaryData.Alarms.Subject |= SubjectAlarm.FallSuspected;
					}
					break;

				case IndicationType.FallConfirmed:
					if(!clear)
					{
						this.summaryData.Alarms.Subject |= SubjectAlarm.FallDetected;
						this.summaryData.Alarms.Subject &= ~SubjectAlarm.FallSuspected;
					}
					break;

				case IndicationType.NoFallOrFallCancel:
					if(!clear)
					{
						this.summaryData.Alarms.Subject &= ~SubjectAlarm.FallSuspected;
						this.summaryData.Alarms.Subject &= ~SubjectAlarm.FallDetected;
					}
					break;

				case IndicationType.ApneaWarningImpedance:
					if(!clear)
					{
						this.summaryData.Alarms.Subject |= SubjectAlarm.BreathingRateApnea_Impedance;
					}
					else
					{
						this.summaryData.Alarms.Subject &= ~SubjectAlarm.BreathingRateApnea_Impedance;
					}
					break;

				case IndicationType.SpO2_SensorAlarm:
					if(!clear)
					{
						this.summaryData.Alarms.OxygenSaturation |= SpO2Alarm.SensorAlarm;
					}
					else
					{
						this.summaryData.Alarms.OxygenSaturation &= ~SpO2Alarm.SensorAlarm;
					}
					break;

				case IndicationType.SpO2_OutOfTrack:
					if(!clear)
					{
						this.summaryData.Alarms.OxygenSaturation |= SpO2Alarm.OutOfTrack;
					}
					else
					{
						this.summaryData.Alarms.OxygenSaturation &= ~SpO2Alarm.OutOfTrack;
					}
					break;

				case IndicationType.SpO2_BadPulse:
					if(!clear)
					{
						this.summaryData.Alarms.OxygenSaturation |= SpO2Alarm.BadPulse;
					}
					else
					{
						this.summaryData.Alarms.OxygenSaturation &= ~SpO2Alarm.BadPulse;
					}
					break;

				case IndicationType.SpO2_SensorDisconnected:
					if(!clear)
					{
						this.summaryData.Alarms.OxygenSaturation |= SpO2Alarm.SensorDisconnected;
					}
					else
					{
						this.summaryData.Alarms.OxygenSaturation &= ~SpO2Alarm.SensorDisconnected;
					}
					break;

				case IndicationType.SpO2_MarginalPerfusion_Format1Only:
					if(!clear)
					{
						this.summaryData.Alarms.OxygenSaturation |= SpO2Alarm.MarginalPerfusion;
					}
					else
					{
						this.summaryData.Alarms.OxygenSaturation &= ~SpO2Alarm.MarginalPerfusion;
					}
					break;

				case IndicationType.SpO2_LowPerfusion_Format1Only:
					if(!clear)
					{
						this.summaryData.Alarms.OxygenSaturation |= SpO2Alarm.LowPerfusion;
					}
					else
					{
						this.summaryData.Alarms.OxygenSaturation &= ~SpO2Alarm.LowPerfusion;
					}
					break;

				case IndicationType.BroadPulseTachycardiaAlarm:
					if(!clear)
					{
						this.summaryData.Alarms.Subject |= SubjectAlarm.HeartRateHigh_BroadComplex;
					}
					else
					{
						this.summaryData.Alarms.Subject &= ~SubjectAlarm.HeartRateHigh_BroadComplex;
					}

					break;

				case IndicationType.BatteryLow:
					if(!clear)
					{
						this.summaryData.Alarms.Sensor |= EquipmentAlarm.LowBattery;
						this.summaryData.Battery.LowIndication = true;
					}
					else
					{
						this.summaryData.Alarms.Sensor &= ~EquipmentAlarm.LowBattery;
						this.summaryData.Battery.LowIndication = false;
					}

					break;

				case IndicationType.LowSpO2Alarm:
					if(!clear)
					{
						this.summaryData.Alarms.Subject |= SubjectAlarm.SpO2Low;
					}
					else
					{
						this.summaryData.Alarms.Subject &= ~SubjectAlarm.SpO2Low;
					}

					break;

				// The panic bit is only ever set here. It is removed by ClearUserPanicAlarm after
				// a summary report unless LatchUserPanicAlarm is on.
				case IndicationType.UserGeneratedPanicAlarm:
					if(!clear)
					{
						this.summaryData.Alarms.Subject |= SubjectAlarm.PanicButton;
					}

					break;

				case IndicationType.SpO2_GreenPerfusion_Format2Only:
				case IndicationType.SpO2_RedPerfusion_Format2Only:
					break;

				case IndicationType.RTCUpdateSuccess:
					this.summaryData.IsSessionTimeErroneous = false;
					break;

				case IndicationType.RTCUpdateInvalid:
				case IndicationType.RTCUpdateImpossible:
					this.summaryData.IsSessionTimeErroneous = true;
					break;

				case IndicationType.SubjectMovingSlowly:
				case IndicationType.SubjectMovingFast:
				case IndicationType.SubjectStationary:
					// Set by caller.
					break;

				case IndicationType.SynchronisationMessage:
				case IndicationType.Serial0Overflow:
					break;

				case IndicationType.SmartDockDectection:
					// The smart-dock, full-charge and external-low flags are set to the negation
					// of clear instead of being toggled as bits.
					this.summaryData.Battery.SmartChargeDockDetected = clear == false;
					break;

				case IndicationType.UncleanModeActivated:
					if(!clear)
					{
						this.summaryData.Alarms.Sensor |= EquipmentAlarm.UncleanMode;
						if(this.IgnoreHeartRateInUncleanMode)
						{
							// Clearing unclean mode does not restore ECGRate. The value stays -1
							// until the next heart-rate message writes a new rate.
							this.summaryData.HeartRate.ECGRate = -1D;
						}
					}
					else
					{
						this.summaryData.Alarms.Sensor &= ~EquipmentAlarm.UncleanMode;
					}

					break;

				case IndicationType.BatteryFullyCharged:
					this.summaryData.Battery.FullIndication = clear == false;
					break;

				case IndicationType.ExternalBatteryLowCondition:
					this.summaryData.Battery.ExternalLowIndication = clear == false;
					break;

				case IndicationType.RTCUpdateSuspicious:
					break;

				case IndicationType.SessionPartialDisclosureModeSet:
				case IndicationType.SessionFullDisclosureModeSet:
					// Not handled by the core decoder.
					break;

				case IndicationType.CorePillPowerStatus:
				case IndicationType.BluetoothPowerState:
					// Intentionally ignored at the moment.
					break;
			}
		}

		/// <summary>
		/// Maps the three motion indications onto the summary motion state. Any other type leaves
		/// the previous motion unchanged.
		/// </summary>
		private void UpdateActivityProperty(IndicationType type)
		{
			switch(type)
			{
				case IndicationType.SubjectStationary:
					this.summaryData.Motion = MotionType.Stationary;
					break;

				case IndicationType.SubjectMovingFast:
					this.summaryData.Motion = MotionType.MovingFast;
					break;

				case IndicationType.SubjectMovingSlowly:
					this.summaryData.Motion = MotionType.MovingSlowly;
					break;
			}
		}

		#endregion Message Handlers
	}
}
