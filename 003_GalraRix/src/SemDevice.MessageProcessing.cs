namespace GalraRix
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text;
  using System.Threading;
  using Microsoft.Win32.SafeHandles;
  using System.IO.Ports;
  using System.Management;
  using System.Diagnostics;
  using System.Diagnostics.CodeAnalysis;


    /// <summary>
    /// Describes a SemDevice.
    /// </summary>
    public sealed partial class SemDevice
    {
    /// <summary>
    /// Sets the summary body orientation based on incoming indications.
    /// </summary>
    private void HandleOrientationIndication(IndicationType indication)
    {
      switch (indication)
      {
        case IndicationType.OrientationUpright:
              summaryData.Orientation = BodyPositionType.Upright;
              break;

        case IndicationType.OrientationProne:
              summaryData.Orientation = BodyPositionType.Prone;
              break;

        case IndicationType.OrientationSupine:
              summaryData.Orientation = BodyPositionType.Supine;
              break;

        case IndicationType.OrientationInverted:
              summaryData.Orientation = BodyPositionType.Inverted;
              break;

        case IndicationType.OrientationSide:
              summaryData.Orientation = BodyPositionType.Side;
              break;

        case IndicationType.OrientationUnknown:
              summaryData.Orientation = BodyPositionType.Unknown;
              break;
      }
    }

    /// <summary>
    /// Handles PWI indications for update purposes.
    /// </summary>
    private void HandlePhysiologicalWelfareIndexIndication(IndicationType indication)
    {
      switch (indication)
      {
        case IndicationType.VitalSignGreen:
              summaryData.PhysiologicalWelfareIndex = PhysiologicalWelfareIndexType.Green;
              break;

        case IndicationType.VitalSignYellow:
              summaryData.PhysiologicalWelfareIndex = PhysiologicalWelfareIndexType.Yellow;
              break;

        case IndicationType.VitalSignRed:
              summaryData.PhysiologicalWelfareIndex = PhysiologicalWelfareIndexType.Red;
              break;

        case IndicationType.VitalSignGrey:
              summaryData.PhysiologicalWelfareIndex = PhysiologicalWelfareIndexType.Grey;
              break;

        case IndicationType.VitalSignBlue:
              summaryData.PhysiologicalWelfareIndex = PhysiologicalWelfareIndexType.Blue;
              break;
      }
    }

    /// <summary>
    /// Handle Fault Event.
    /// </summary>
    private void HandleFaultEvent(FaultEventArgs e)
    {
      FaultEventArgs.SensorFaultType faultType = e.SensorFault;
      FaultEventArgs.GeneralFaultType generalType = e.GeneralFault;

                    // The tests read e.SensorFault and not faultType, so clearing bits from
                    // faultType never changes a later test. Each alarm is set or cleared on every
                    // fault event, which makes the summary follow the latest fault word and not a
                    // latched history.
                    if ((e.SensorFault & FaultEventArgs.SensorFaultType.BeltOff) == FaultEventArgs.SensorFaultType.BeltOff)
                    {
                        summaryData.Alarms.Sensor |= EquipmentAlarm.BeltOff;
                        faultType &= ~FaultEventArgs.SensorFaultType.BeltOff;
                    }
                    else
                    {
                        summaryData.Alarms.Sensor &= ~EquipmentAlarm.BeltOff;
                    }

                    if ((e.SensorFault & FaultEventArgs.SensorFaultType.CannedDataMode) == FaultEventArgs.SensorFaultType.CannedDataMode)
                    {
                        summaryData.Alarms.Sensor |= EquipmentAlarm.CannedDataMode;
                        faultType &= ~FaultEventArgs.SensorFaultType.CannedDataMode;
                    }
                    else
                    {
                        summaryData.Alarms.Sensor &= ~EquipmentAlarm.CannedDataMode;
                    }

                    // Any one of the three lead-off bits raises the single LeadOff alarm. For
                    // example, with only LeadOffAmber set, LeadOff is raised and all three bits
                    // are cleared from the leftover mask.
                    if ((e.SensorFault &
                        (FaultEventArgs.SensorFaultType.LeadOffSensor | FaultEventArgs.SensorFaultType.LeadOffAmber | FaultEventArgs.SensorFaultType.LeadOffRed)) != 0)
                    {
                        summaryData.Alarms.Sensor |= EquipmentAlarm.LeadOff;
                        faultType &=
                            ~(FaultEventArgs.SensorFaultType.LeadOffSensor | FaultEventArgs.SensorFaultType.LeadOffAmber | FaultEventArgs.SensorFaultType.LeadOffRed);
                    }
                    else
                    {
                        summaryData.Alarms.Sensor &= ~EquipmentAlarm.LeadOff;
                    }

                    // Any of the three accelerometer axes raises the single Accelerometer alarm,
                    // and all three axis bits are then cleared from the leftover mask.
                    if ((e.SensorFault &
                        (FaultEventArgs.SensorFaultType.LateralAccelerometer | FaultEventArgs.SensorFaultType.VerticalAccelerometer | FaultEventArgs.SensorFaultType.LongitudinalAccelerometer)) !=
                        0)
                    {
                        summaryData.Alarms.Sensor |= EquipmentAlarm.Accelerometer;
                        faultType &= ~(FaultEventArgs.SensorFaultType.LateralAccelerometer | FaultEventArgs.SensorFaultType.VerticalAccelerometer | FaultEventArgs.SensorFaultType.LongitudinalAccelerometer);
                    }
                    else
                    {
                        summaryData.Alarms.Sensor &= ~EquipmentAlarm.Accelerometer;
                    }

                    // Only the low three general-fault bits are tested here, and all three are
                    // reported together as a single BufferOverflow alarm. Each of them is then
                    // cleared from generalType, so on their own they do not also raise the
                    // catch-all SensorFault.
                    if (((int) e.GeneralFault & 0x7) > 0)
                    {
                        summaryData.Alarms.Sensor |= EquipmentAlarm.BufferOverflow;
                        generalType &= ~(FaultEventArgs.GeneralFaultType.BufferUnderflow | FaultEventArgs.GeneralFaultType.BufferOverflow | FaultEventArgs.GeneralFaultType.OxygenFirmwareCorrupt);
                    }
                    else
                    {
                        summaryData.Alarms.Sensor &= ~EquipmentAlarm.BufferOverflow;
                    }

                    // faultType and generalType start as copies of the incoming flags, and each
                    // bit already mapped to a specific alarm has been cleared from them. Whatever
                    // bits remain set raise the generic SensorFault, so any new specific mapping
                    // above must also clear its bits here, or the fault is reported twice.
                    if (generalType == 0 && faultType == 0)
                    {
                        this.summaryData.Alarms.Sensor &= ~EquipmentAlarm.SensorFault;
                    }
                    else
                    {
                        summaryData.Alarms.Sensor |= EquipmentAlarm.SensorFault;
                    }
                    }


    /// <summary>
    /// Process Messages that Indications.
    /// </summary>
    private void ProcessIndicationMessages(SemMessage message)
    {
      var args = new IndicationEventArgs(message);

      // If connection is static, we expect SFDM to be in effect.  This will not be set via
      // discrete mode commands as will be the case with mobile units.
      if (!this.IsConnectionStatic)
      {
        // A Clear state on FullDisclosureModeSet means the same as an explicit session partial
        // indication, and both enter partial disclosure mode.
        if ((args.Code == IndicationType.FullDisclosureModeSet && args.State == IndicationEventArgs.IndicationState.Clear) || args.Code == IndicationType.SessionPartialDisclosureModeSet)
        {
          this.SetFullDisclosureTelemetry(false);

          // Reset the timers for a midstream change. When PDM, we currently have
          // one of four scenarios; 1) all data already fresh, 2) partial frame ACC,
          // 3) partial frame ECG, or 4) partial frame BP. To reset all timers would cause
          // us to needlessly flush existing data that is not partially invalid.
          // The BP timer is only reset with the ACC on periodic.  The case scenario
          // is when we are in PDM and switch to periodic mode where our data is
          // as expected and if we reset the BP timer we lose it.
          this.SessionInformation.TimerACC = 0;
          // Only the ACC and ECG timers are reset on entering partial mode. The BP timer is left
          // alone so that data which is still valid is kept.
          this.SessionInformation.TimerECG = 0;

          // Setting this to -1 is also done after every synchronisation timer message.
          this.m_lastECGSequenceNumber = -1;
          this.LogStateDataOut("[PDM] - Entering Partial Disclosure Mode", true);
          // summaryData is checked for null here, but the summary block further down dereferences summaryData
          // without a check. So summaryData must be non-null whenever a handler is attached or
          // EnableSummaryData is set.
          if (this.summaryData != null)
          {
            this.summaryData.DisclosureMode = SemDataDisclosureMode.Partial;
          }

          DebugOutputFilter.Log(DebugOutputFilter.SemDeviceGeneral, "Partial Disclosure Mode");
        }

        // A Set state on FullDisclosureModeSet, or an explicit session full indication, enters
        // full disclosure mode. This runs after the partial check, but the two conditions cannot
        // both be true for one message.
        if ((args.Code == IndicationType.FullDisclosureModeSet && args.State == IndicationEventArgs.IndicationState.Set) || args.Code == IndicationType.SessionFullDisclosureModeSet)
        {
          this.SetFullDisclosureTelemetry(true);

          if (this.summaryData != null)
          {
            this.summaryData.DisclosureMode = SemDataDisclosureMode.Full;
          }

          DebugOutputFilter.Log(DebugOutputFilter.SemDeviceGeneral, "Full Disclosure Mode");
        }
            }

      if (args.Code == IndicationType.AmbulatoryModeSet)
      {
        if (this.summaryData != null)
        {
          this.summaryData.ECGFilterMode = args.State == IndicationEventArgs.IndicationState.Set
                           ? SemECGFilterMode.Ambulatory
                           : SemECGFilterMode.Diagnostic;
        }
      }

      // BPTA time is controlled incrementally by the HDP unless sessions or gateway lie in the middle.
      if (args.Code == IndicationType.BroadPulseTachycardiaAlarm && !this.IsConnectionShared && this.ConnectionState == SemDeviceConnectionState.Connected && this.IsEQ01)
      {
        this.SessionInformation.TimerBPTA += 5000;
      }

      // Data value 170 is a user button press. It is recorded and also raised as an event marker
      // at the message's session time.
      if (args.Code == IndicationType.UserGeneratedPanicAlarm)
      {
        this.HandleUserButtonMarker(message);
        this.OnEventMarker(message.SessionTime, SemEventMarkerEventArgs.Type.UserButton);
      }

      // The seed is picked so that the next synchronisation delta is not read as a counter reset.
      if (args.Code == IndicationType.SynchronisationMessage)
      {
        // Pre-seed this value so the decoder does not treat this as a reset wraparound event.
        this.m_lastSyncCounter = 3599;
      }

      // When expected indication codes are registered, a matching indication is stored in m_lastIndication and
      // the waiting thread is woken. The lock on responses_ready_lock must be held for Monitor.Pulse.
      if (this.AreIndicationResponseTypesPopulated                         &&
          this.m_indications.Contains(args.Code))
      {
        lock (this.responses_ready_lock)
        {
          DebugOutputFilter.Log(DebugOutputFilter.SemRequestResponse, this.GetLogPrefix(this.SensorId, this.m_logInstance) + "[Indication Response] : " + args.Code);
          this.m_lastIndication = args.Code;
          Monitor.Pulse(this.responses_ready_lock);
        }
      }

            // The handler is copied to a local first so that an unsubscribe on another thread
            // between the null check and the call cannot cause a null reference.
            EventHandler<IndicationEventArgs> handler = this.IndicationRecorded;

            // If the device is being queried for configuration, chances are someone needs to know the data, summary or otherwise.
            if (handler != null || this.EnableSummaryData)
            {
        // Process and store summary information such as alarms and operational mode state.
        this.UpdateAlarmProperty(args.Code, args.State == IndicationEventArgs.IndicationState.Clear);
              // The handlers below run in sequence. Each one only acts on its own indication codes
              // and ignores all the others.
              this.UpdateActivityProperty(args.Code);
              this.HandleOrientationIndication(args.Code);
              this.HandlePhysiologicalWelfareIndexIndication(args.Code);
              this.HandleDesignationIndication(args.Code);

              // The date and time info is updated before the indication is logged, so that
              // SessionTime is current when the log entry is added.
              this.UpdateDateTimeInfo();

              // Add this change to change list if timestamp is verified.
        if (this.summaryData.IsSessionTimeVerified)
        {
          // Indications are logged only once the session time is verified. Indications that arrive
          // before that update the summary fields but are not kept in the list.
          this.summaryData.Indications.Add(new SummaryIndicationItem()
                    {
                    TimeStamp = this.summaryData.SessionTime.Value,
                      IndicationCode = args.Code,
                      SyncMarker = this.summaryData.LastSyncMarker,
                      IndicationSet = args.State == IndicationEventArgs.IndicationState.Set,
                    });
        }
              if (handler != null)
              {
                  handler(this, args);
              }
            }

      // A summary block is bracketed by a Set and then a Clear. The summary is processed only on a
      // Clear that follows a Set, so a stray Clear with no Set before it is ignored.
      if (args.Code == IndicationType.Summary15SecondBlock)
      {
        if (args.State == IndicationEventArgs.IndicationState.Set)
        {
          this.m_summaryBlockOpen = true;
        }
        else if (this.m_summaryBlockOpen)
        {
          if (this.SummaryReportingMode == SemSummaryReportingMode.OnSummaryBlock)
          {
            this.RaiseSummaryData();
          }
          else if (this.SummaryReportingMode == SemSummaryReportingMode.Adaptive && this.m_flag17)
          {
            this.RaiseSummaryData();
            this.m_flag17 = false;
          }

          this.m_summaryBlockOpen = false;
        }
      }
    }

    /// <summary>
    /// Handle Designation change.
    /// </summary>
    private void HandleDesignationIndication(IndicationType indication)
    {
      switch (indication)
      {
        case IndicationType.DesignationUnknown:
              summaryData.Designation = DeviceDesignation.Unknown;
              break;
        case IndicationType.DesignationCustom:
              summaryData.Designation = DeviceDesignation.Custom;
              break;
        case IndicationType.DesignationActivity:
              summaryData.Designation = DeviceDesignation.Activity;
              break;
        case IndicationType.DesignationFactoryDefault:
              summaryData.Designation = DeviceDesignation.FactoryDefault;
              break;
        case IndicationType.Designation4:
              summaryData.Designation = DeviceDesignation.Reserved4;
              break;
        case IndicationType.Designation5:
              summaryData.Designation = DeviceDesignation.Reserved5;
              break;
        case IndicationType.Designation6:
              summaryData.Designation = DeviceDesignation.Reserved6;
              break;
        case IndicationType.Designation7:
              summaryData.Designation = DeviceDesignation.Reserved7;
              break;
        case IndicationType.Designation8:
              summaryData.Designation = DeviceDesignation.Reserved8;
              break;
        case IndicationType.Designation9:
              summaryData.Designation = DeviceDesignation.Reserved9;
              break;
      }
    }

    /// <summary>
    /// The process sensor identification message.
    /// </summary>
    private void ProcessSensorIdentificationMessage(SemMessage message, SemMessage slip, SemMessage serialOne)
    {
      // The serial identification is always updated, even when no handler is subscribed.
      var args = new SensorIdEventArgs(message, slip, serialOne);
      this.ProcessSensorId(args);

            EventHandler<SensorIdEventArgs> handler = this.SensorIdDataReceived;
            if (handler != null)
            {
                handler(this, args);
            }
    }

    /// <summary>
    /// Process Activity Count portion of the Summary Block.
    /// </summary>
    private void ProcessActivityCountMessage(SemMessage smem)
    {
            EventHandler<ActivityCountEventArgs> handler = this.ActivityCountDataReceived;

            // If the device is being queried for configuration, chances are someone needs to know the data, summary or otherwise.
            if (handler != null || this.EnableSummaryData)
            {
                var activity = new ActivityCountEventArgs(smem);

                switch (activity.Type)
                {
                    case ActivityCountEventArgs.ActivityCountType.Integration:
              summaryData.ActivityCount.Integration = activity.ActivityCount;
                        break;

                    case ActivityCountEventArgs.ActivityCountType.TimeAbove:
                summaryData.ActivityCount.TimeAbove = activity.ActivityCount;
                        break;

                    case ActivityCountEventArgs.ActivityCountType.ZeroCrossing:
                summaryData.ActivityCount.ZeroCrossing = activity.ActivityCount;
                        break;
                }

        this.UpdateDateTimeInfo();
                if (handler != null)
                {
                    handler(this, activity);
                }
            }
    }

    /// <summary>
    /// Process step count portion of the summary block.
    /// </summary>
    private void ProcessStepCountMessage(SemMessage smem, SemMessage slsb)
    {
            EventHandler<StepCountEventArgs> handler = this.StepCountDataReceived;

            // If the device is being queried for configuration, chances are someone needs to know the data, summary or otherwise.
            if (handler != null || this.EnableSummaryData)
            {
                var step = new StepCountEventArgs(smem, slsb);
                this.summaryData.StepCount = step.Count;

        this.UpdateDateTimeInfo();
                if (handler != null)
                {
                    handler(this, step);
                }
            }
    }

    /// <summary>
    /// Process estimated core temp portion of the summary block.
    /// </summary>
    private void ProcessCoreTemperatureEstimateMessage(SemMessage isitg, SemMessage isithfg)
    {
            EventHandler<CoreTemperatureEstimateEventArgs> handler = this.CoreTemperatureEstimateDataReceived;

            // If the device is being queried for configuration, chances are someone needs to know the data, summary or otherwise.
            if (handler != null || this.EnableSummaryData)
            {
                var core = new CoreTemperatureEstimateEventArgs(isitg, isithfg);
        this.summaryData.Temperature.EstimatedCore = core.EstimatedTemp;

        this.UpdateDateTimeInfo();
                if (handler != null)
                {
                    handler(this, core);
                }
            }
    }

    /// <summary>
    /// The process physiological strain index message.
    /// </summary>
    private void ProcessPhysiologicalStrainIndexMessage(SemMessage message)
    {
            EventHandler<PhysiologicalStrainIndexEventArgs> handler = this.PhysiologicalStrainIndexDataReceived;

            // If the device is being queried for configuration, chances are someone needs to know the data, summary or otherwise.
            if (handler != null || this.EnableSummaryData)
            {
                var psi = new PhysiologicalStrainIndexEventArgs(message);
        this.summaryData.PhysiologicalStrainIndex = psi.PSI;

        this.UpdateDateTimeInfo();
                if (handler != null)
                {
                    handler(this, psi);
                }
            }
    }

    /// <summary>
    /// The process estimated physiological strain index message.
    /// </summary>
    private void ProcessEstimatedPhysiologicalStrainIndexMessage(SemMessage message)
    {
            EventHandler<PhysiologicalStrainIndexEventArgs> handler = this.EstimatedPhysiologicalStrainIndexDataReceived;

            // If the device is being queried for configuration, chances are someone needs to know the data, summary or otherwise.
            if (handler != null || this.EnableSummaryData)
            {
                var psi = new PhysiologicalStrainIndexEventArgs(message);
        this.summaryData.EstimatedPhysiologicalStrainIndex = psi.PSI;

        this.UpdateDateTimeInfo();
                if (handler != null)
                {
                    handler(this, psi);
                }
            }
    }

    /// <summary>
    /// Handle device configuration response messages.
    /// </summary>
    private void ProcessConfigurationResponse(SemMessage message)
    {
      // The public handler runs before the response is queued for the waiting request thread.
      ConfigurationResponseEventArgs args = new ConfigurationResponseEventArgs(message);

      DebugOutputFilter.Log(DebugOutputFilter.SemRequestResponse, this.GetLogPrefix(this.SensorId, this.m_logInstance) + "[Data Response] : " + message.Data);

            // Execute the handler for anyone interested.
            EventHandler<ConfigurationResponseEventArgs> handler = this.ConfigurationResponseRecorded;
            if (handler != null)
            {
                handler(this, args);
            }

            // Then notify the update thread that a response arrived if we are not in async processing mode.
            lock (this.response_queue)
            {
                // Every response is queued. In synchronous mode the waiter is woken only once the
                // queue holds at least m_expectedResponseCount items.
                this.response_queue.Enqueue(args.Response);

                // If we are not processing requests asynchronously, notify thread that something arrived.
          if (!this.AreIndicationResponseTypesPopulated)
                {
                    // Pulse the wait pattern thread.
                    lock (this.responses_ready_lock)
                    {
                        // The response_queue lock is taken before responses_ready_lock here. Any other code that holds both
                        // locks must take them in the same order, or the two threads can deadlock.
                        if (this.response_queue.Count >= this.m_expectedResponseCount)
                        {
                            Monitor.Pulse(this.responses_ready_lock);
                        }
                    }
                }
            }
    }

    /// <summary>
    /// The are indication response types populated.
    /// </summary>
    private bool AreIndicationResponseTypesPopulated
    {
      get
      {
        // The property is false for both a null array and an empty array.
        return this.m_indications != null && this.m_indications.Length > 0;
      }
    }

    /// <summary>
    /// Handle Operation mode responses.
    /// </summary>
    private void ProcessOperationModeResponse(SemMessage message)
    {
      // m_operationModeCompleteReceived is set before the lock is taken, so a waiter that wakes up sees the mode change as
      // finished.
      this.m_operationModeCompleteReceived = true;

      if (!this.AreIndicationResponseTypesPopulated)
        {
            lock (this.response_queue)
            {
                this.m_completedMode = message.Data;
        DebugOutputFilter.Log(DebugOutputFilter.SemRequestResponse, this.GetLogPrefix(this.SensorId, this.m_logInstance) + "[Operation Mode Complete] : set: " + (SemOperatingModeType)message.Data + ".  Queued response size: " + this.response_queue.Count);

                // give control back to the requesting thread.
                Monitor.Pulse(this.response_queue);
            }
        }

      // Queue event args.
            // This mimics other event driven semantics for handshake style asynchronous operation.
            EventHandler<OperationModeCompleteEventArgs> handler = this.OperationModeCompleteRecorded;
            if (handler != null)
            {
                OperationModeCompleteEventArgs completeArgs = new OperationModeCompleteEventArgs(message);
                handler(this, completeArgs);
            }
    }

    /// <summary>
    /// Send SPO2 variables to subscribers.
    /// </summary>
    private void ProcessSpO2Message(SemMessage message)
    {
            EventHandler<SpO2EventArgs> handler = this.SpO2DataReceived;

            // If the device is being queried for configuration, chances are someone needs to know the data, summary or otherwise.
            if (handler != null || this.EnableSummaryData)
            {
                var spo2 = new SpO2EventArgs(message);
        this.summaryData.OxygenSaturation = spo2.SpO2;

        this.UpdateDateTimeInfo();
                if (handler != null)
                {
                    handler(this, spo2);
                }
            }
    }

    /// <summary>
    /// Handle Nonin heart rate.
    /// </summary>
    private void ProcessNoninHeartRateMessage(SemMessage message)
    {
            EventHandler<NoninHREventArgs> handler = this.NoninHRDataReceived;

            // If the device is being queried for configuration, chances are someone needs to know the data, summary or otherwise.
            if (handler != null || this.EnableSummaryData)
            {
                var nonin = new NoninHREventArgs(message);
        this.summaryData.HeartRate.NoninRate = nonin.NoninRate;

        this.UpdateDateTimeInfo();
                if (handler != null)
                {
                    handler(this, nonin);
                }
            }
    }

    /// <summary>
    /// Serial overflow.
    /// </summary>
    private void ProcessSerialOverflowMessage(SemMessage isof, SemMessage idof)
    {
      var eso = new SerialOverflowEventArgs(isof, idof);

            EventHandler<SerialOverflowEventArgs> handler = this.SerialOverflowDataReceived;
            if (handler != null)
            {
                handler(this, eso);
            }
    }

    /// <summary>
    /// Syncronization timer event
    /// </summary>
    private void ProcessSyncrhonisationTimerMessage(SemMessage isync)
    {
      // Both counters are cast to short before the delta is computed, so only their low 16 bits
      // are compared.
      int syncDelta = SemUtility.CalculateSyncDelta((short)this.m_lastSyncCounter, (short)isync.Data);
      this.m_lastSyncCounter = isync.Data;
      // Each synchronisation message adds 1000 to TimerSYNC, even when some ticks were lost.
      this.SessionInformation.TimerSYNC += 1000;

      // A positive delta means synchronisation ticks were lost. The real-time clock is then marked
      // unverified, and the gap is logged in milliseconds. For example, a delta of 2 is logged as
      // 2000.
      if (syncDelta > 0)
      {
        this.SessionInformation.IsRealTimeClockVerified = false;
        this.OnDataIntegrityChanged(SemDataIntegrityEventArgs.IntegrityReason.DropCoarse, syncDelta * 1000);
      }
      else if (this.m_integrityFaultActive && !this.m_ecgFrameDropped)
      {
        this.OnDataIntegrityChanged(SemDataIntegrityEventArgs.IntegrityReason.Restored, null);
                }

      this.m_ecgFrameDropped = false;
      this.m_lastECGSequenceNumber = -1;

      EventHandler<SyncrhonisationTimerEventArgs> handler = this.SynchronisationTimerDataReceived;

      // If the device is being queried for configuration, chances are someone needs to know the data, summary or otherwise.
      if (handler != null || this.EnableSummaryData)
            {
        var sync = new SyncrhonisationTimerEventArgs(isync);

        this.UpdateDateTimeInfo();
        // The sync timestamp is truncated to short to match the type of LastSyncMarker.
        // Indications logged after this point carry this marker.
        this.summaryData.LastSyncMarker = (short)sync.TimeStamp;

        if (handler != null)
                {
                    handler(this, sync);
                }
            }
    }

    /// <summary>
    /// Send predictive temp results.
    /// </summary>
    private void ProcessPredictedCoreTemperatureMessage(SemMessage ipt, SemMessage ist)
    {
            EventHandler<PredictedCoreTemperatureEventArgs> handler = this.PredictedCoreTemperatureDataReceived;
            if (handler != null)
            {
                PredictedCoreTemperatureEventArgs pct = new PredictedCoreTemperatureEventArgs(ipt, ist);
                handler(this, pct);
            }
    }

    /// <summary>
    /// Process heatflux messages.
    /// </summary>
    private void ProcessHeatFluxSensor(SemMessage message)
    {
            EventHandler<HeatFluxSensorEventArgs> handler = this.HeatFluxSensorDataReceived;

            // If the device is being queried for configuration, chances are someone needs to know the data, summary or otherwise.
            if (handler != null || this.EnableSummaryData)
            {
                var hfs = new HeatFluxSensorEventArgs(message);
                // Any sensor number other than 1 is stored as Sensor2.
                if (hfs.SensorNumber == 1)
                {
          summaryData.Temperature.HeatFluxSensor.Sensor1 = hfs.Reading_Wm2;
                }
                else
                {
          summaryData.Temperature.HeatFluxSensor.Sensor2 = hfs.Reading_Wm2;
                }

        this.UpdateDateTimeInfo();
                if (handler != null)
                {
                    handler(this, hfs);
                }
            }
    }

    /// <summary>
    /// Process Thermistor messages.
    /// </summary>
    private void ProcessThermistorValue(SemMessage message)
    {
            EventHandler<ThermistorEventArgs> handler = this.ThermistorDataRecevied;

            // If the device is being queried for configuration, chances are someone needs to know the data, summary or otherwise.
            if (handler != null || this.EnableSummaryData)
            {
                var therm = new ThermistorEventArgs(message);
        summaryData.Temperature.HeatFluxSensor.ThermistorTemp = therm.Temperature;

        this.UpdateDateTimeInfo();
                if (handler != null)
                {
                    handler(this, therm);
                }
            }
    }

    /// <summary>
    /// Process galvanic skin resitance.
    /// </summary>
    private void ProcessGalvanicSkinResistance(SemMessage message)
    {
            EventHandler<GalvanicSkinResistanceEventArgs> handler = this.GalvanicSkinResistanceDataReceived;

            // If the device is being queried for configuration, chances are someone needs to know the data, summary or otherwise.
            if (handler != null || this.EnableSummaryData)
            {
                var gsht = new GalvanicSkinResistanceEventArgs(message);
        this.summaryData.GalvanicSkinResistance = gsht.Reading100MicroSiemens;

        this.UpdateDateTimeInfo();
                if (handler != null)
                {
                    handler(this, gsht);
                }
            }
    }

    /// <summary>
    /// Process Altimeter measures.
    /// </summary>
    private void ProcessAltimeterPressure(SemMessage ialtr, SemMessage ialtl)
    {
            EventHandler<AltimeterPressureEventArgs> handler = this.AltimeterPressureDataRecevied;

            // If the device is being queried for configuration, chances are someone needs to know the data, summary or otherwise.
            if (handler != null || this.EnableSummaryData)
            {
                var alti = new AltimeterPressureEventArgs(ialtr, ialtl);
        this.summaryData.Pressure = alti.Pressure;

        this.UpdateDateTimeInfo();
                if (handler != null)
                {
                    handler(this, alti);
                }
            }
    }

    /// <summary>
    /// Process diagnostic temps.
    /// </summary>
    private void ProcessDiagnosticTemps(SemMessage msb, SemMessage lsb)
    {
            EventHandler<UnknownTemperatureEventArgs> handler = this.UnknownTemperatureDataReceived;
            if (handler != null)
            {
                UnknownTemperatureEventArgs ote = new UnknownTemperatureEventArgs(msb, lsb);
                handler(this, ote);
            }
    }

    /// <summary>
    /// Process ambient temps messages.
    /// </summary>
    private void ProcessAmbientTemperatureValue(SemMessage message)
    {
            EventHandler<AmbientTemperatureEventArgs> handler = this.AmbientTemperatureDataReceived;

            // If the device is being queried for configuration, chances are someone needs to know the data, summary or otherwise.
            if (handler != null || this.EnableSummaryData)
            {
                var ambient = new AmbientTemperatureEventArgs(message);
                // An ambient source type outside these three is still raised to the handler but
                // does not update the summary.
                switch (ambient.SourceType)
                {
                    case AmbientTemperatureEventArgs.TempType.IRThermometer:
              summaryData.Temperature.Ambient.IR = ambient.TemperatureDeg;
                        break;

                    case AmbientTemperatureEventArgs.TempType.Thermistor1:
              summaryData.Temperature.Ambient.Thermistor1 = ambient.TemperatureDeg;
                        break;

                    case AmbientTemperatureEventArgs.TempType.Thermistor2:
              summaryData.Temperature.Ambient.Thermistor2 = ambient.TemperatureDeg;
                        break;
                }

        this.UpdateDateTimeInfo();
                if (handler != null)
                {
                    handler(this, ambient);
                }
            }
    }

    /// <summary>
    /// Background thread for setting the real time clock.
    /// </summary>
    private void SetRealTimeClockThreadProcess(object state)
    {
      // A state that is null or of another type makes the method return without reading the clock.
      Action<DateTime?> callBackEventHandler = state as Action<DateTime?>;

      // If there is no Action<DateTime?> provided, nothing to do so exit.
      if (callBackEventHandler == null)
      {
        return;
      }

      // This runs on a background thread, so the callback also runs on that thread and not on the
      // caller's thread.
      var realTimeClockTime = this.GetRealTimeClock();
      callBackEventHandler(realTimeClockTime);
    }

    /// <summary>
    /// Generically handle radio protocol messages.
    /// </summary>
    private void OnSemRadioProtocolEvent(SemRadioProtocolEventArgs args)
    {
      EventHandler<SemRadioProtocolEventArgs> handler = this.RadioProtocolMessageRecorded;
      if (handler == null)
      {
        return;
      }

      handler(this, args);
    }

    #region Nested Types

    /// <summary>
    /// Different ways to configure measurement encoding in advanced accelerometer data.
    /// </summary>
    public enum AccelerometerEncodingType
    {
      /// <summary>
      /// The ten bit absolute.
      /// </summary>
      TenBitAbsolute,

      /// <summary>
      /// The twelve bit twos complement.
      /// </summary>
      TwelveBitTwosComplement,

      /// <summary>
      /// The eight bit twos complement, converted as twos complement like the twelve bit samples.
      /// </summary>
      EightBitTwosComplement = TwelveBitTwosComplement,

      /// <summary>
      /// The six bit twos complement, converted as twos complement like the twelve bit samples.
      /// </summary>
      SixBitTwosComplement = TwelveBitTwosComplement,

      /// <summary>
      /// The ten bit zero centered.
      /// </summary>
      TenBitZeroCentered
    }

    /// <summary>
    /// The disclosure mode.
    /// </summary>
    public enum DisclosureMode
    {
      /// <summary>
      /// The partial.
      /// </summary>
      Partial,

      /// <summary>
      /// The full.
      /// </summary>
      Full
    }

    /// <summary>
    /// The request operating mode model.
    /// </summary>
    public enum RequestOperatingModeModel
    {
      /// <summary>
      /// The none.
      /// </summary>
      None,

      /// <summary>
      /// The automatic.
      /// </summary>
      Automatic,

      /// <summary>
      /// The response counter.
      /// </summary>
      ResponseCounter,

      /// <summary>
      /// The echo termination.
      /// </summary>
      EchoTermination,

      /// <summary>
      /// The notify async.
      /// </summary>
      NotifyAsync,

      /// <summary>
      /// The timed session.
      /// </summary>
      TimedSession
    }

    /// <summary>
    /// Processing Mode for the Decoder.
    /// </summary>
    public enum DecoderProcessingMode
    {
      /// <summary>
      /// The synchronous default.
      /// </summary>
      SynchronousDefault = 0,

      /// <summary>
      /// The asynchronous.
      /// </summary>
      Asynchronous
    }

    #endregion
  }

  /// <summary>
  /// Represents an event raised when the state is about to transition.
  /// </summary>
  internal sealed class SemDeviceConnectionInitializingEventArgs : EventArgs
  {
    /// <summary>
    /// Gets or sets a value indicating whether handled.
    /// </summary>
    public bool Handled { get; set; }
  }

  /// <summary>
  /// Defines a EventArgs derived class describing the changing SemDeviceConnection Event.
  /// </summary>
  public sealed class SemDeviceConnectionStateChangedEventArgs : EventArgs
  {
    /// <summary>
    /// Gets or sets the state.
    /// </summary>
    public SemDeviceConnectionState State { get; set; }

    /// <summary>
    /// Gets or sets the previous state.
    /// </summary>
    public SemDeviceConnectionState PreviousState { get; set; }
  }

  /// <summary>
  /// Represents an event raised when the state is about to transition.
  /// </summary>
  internal sealed class SemDeviceConnectionStateChangingEventArgs : EventArgs
  {
    /// <summary>
    /// Gets or sets the state.
    /// </summary>
    public SemDeviceConnectionState State { get; set; }

    /// <summary>
    /// Gets or sets the previous state.
    /// </summary>
    public SemDeviceConnectionState PreviousState { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether handled.
    /// </summary>
    public bool Handled { get; set; }
  }

  /// <summary>
  /// Describes event args for data block notifications.
  /// </summary>
  public sealed class SemDeviceDataBlockEventArgs : EventArgs
  {
    /// <summary>
    /// Gets or sets the block number.
    /// </summary>
    public int BlockNumber { get; set; }

    /// <summary>
    /// Gets or sets the block size.
    /// </summary>
    public int BlockSize { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether cancel operation.
    /// </summary>
    public bool CancelOperation { get; set; }
  }

  /// <summary>
  /// Represents an event raised when one of the key class members are modified.
  /// </summary>
  public sealed class SemDeviceSerialNumberUpdatedEventArgs : EventArgs
  {
    /// <summary>
    /// Gets or sets the sensor id.
    /// </summary>
    public string SensorId { get; set; }

    /// <summary>
    /// Gets or sets the previous sensor id.
    /// </summary>
    public string PreviousSensorId { get; set; }
  }
}
