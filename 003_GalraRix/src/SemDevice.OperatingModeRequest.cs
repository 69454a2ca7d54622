using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Management;
using System.IO.Ports;
using System.Linq;

namespace GalraRix
{
  public sealed partial class SemDevice
  {
    // Backing fields of the events below.
    private EventHandler<SemSummaryDataEventArgs> SummaryDataRecorded;
    private EventHandler<ECGSemMessageEventArgs> ECGSampleRecorded;
    private EventHandler<AccelerometerSemMessageEventArgs> AccelerometerSampleRecorded;
    private EventHandler<SemMessageEventArgs> RawMessageRecorded;
    private EventHandler<UnparsedSemDataEventArgs> UnparsedDataRecorded;
    private EventHandler<ImpedanceRespirationEventArgs> ImpedanceRespirationWaveformSampleRecorded;
    private EventHandler<BeltSensorEventArgs> BeltSensorSampleRecorded;
    private EventHandler<SkinTemperatureEventArgs> SkinTemperatureRecorded;

    /// <summary>
    /// Request the specified operating mode.
    /// </summary>
    /// <param name="op">The operating mode to query.</param>
    /// <param name="req">The way to request information back from the Sensor.</param>
    /// <returns>
    /// An array of the register values associated with the requested operating mode, or <c>null</c>.
    /// </returns>
    private int[] RequestOperatingMode(SemOperatingModeType op, RequestOperatingModeModel req)
    {
      IndicationType? indication;
      // No work callback, no explicit response count and no indications are passed, so this
      // overload cannot be used with NotifyAsync. That combination throws.
      return RequestOperatingMode(op, null, req, null, out indication, new IndicationType[0]);
    }

    /// <summary>
    /// Request the specified operating mode, optionally executing work before the request is written.
    /// </summary>
    /// <exception cref="IllegalSynchronousOperationException">If the request model is not allowed in the current context.</exception>
    private int[] RequestOperatingMode(SemOperatingModeType op, Action work, RequestOperatingModeModel req, int? expectedResponseCount, out IndicationType? indication, IndicationType[] indications)
    {
      indication = null;

      // The only case when the parameter op is ignored is in RequestOperatingModeModel.NotifyAsync.
      if (op == SemOperatingModeType.Undefined && req != RequestOperatingModeModel.NotifyAsync)
        return null;

      // Only TimedSession may be issued from a context that needs async invocation. Every other
      // model blocks the calling thread while it waits.
      if (AsyncInvokeRequired && req != RequestOperatingModeModel.TimedSession)
        throw new IllegalSynchronousOperationException("Async calls are not supported.");

      // We support a synchronous request-respond cycle when Echo Full is set by user. 
      if (req == RequestOperatingModeModel.EchoTermination && !m_operationModeCompleteReceived)
        throw new IllegalSynchronousOperationException("'EchoTermination' requires that 'EnableEchoOptions.Full' is selected explicitly.");

      if (req == RequestOperatingModeModel.NotifyAsync)
      {
        if (indications == null || indications.Length == 0)
          throw new IllegalSynchronousOperationException("Calls with null work only supported in asynchronous mode.");
      }

      if( req == RequestOperatingModeModel.Automatic )
      {
        // Automatic resolves to EchoTermination when m_operationModeCompleteReceived is set, otherwise to ResponseCounter. It
        // never stays Automatic, so the branches below never see that value.
        req = (m_operationModeCompleteReceived ? RequestOperatingModeModel.EchoTermination : RequestOperatingModeModel.ResponseCounter );
      }

      // The requested mode is only written while in command mode with a live connection that
      // expects responses. Otherwise the method returns null without writing anything.
      if (DeviceState != SemDeviceOperationState.CommandMode)
        return null;

      if (ConnectionState == SemDeviceConnectionState.Disconnected || !IsConnected)
        return null;

      if (!Connection.ResponseExpected)
        return null;

      // An explicit count overrides the per-mode table in reportTable. Modes missing from reportTable expect 0
      // replies, which makes the request fire and forget.
      int respCount = expectedResponseCount ?? ( reportTable.ContainsKey(op) ? reportTable[op] : 0 );
      int opMode = (int)op;

      // When Lock fails, nothing is sent and the method returns null.
      if (Lock())
      {
        try
        {
          lock (state_lock)
          {
            // This branch is checked before the retry loop, so a negative count writes the mode
            // exactly once and never waits for replies.
            if (req != RequestOperatingModeModel.NotifyAsync && respCount < 0)
            {
              // a negative response count sends the request without awaiting any responses
              DebugOutputFilter.Log(DebugOutputFilter.SemRequestResponse, GetLogPrefix(SensorId, m_logInstance) + ": Request " + op);
              if (work != null)
                work.Invoke();
              Write('m', (uint)opMode);
              return null;
            }

            m_indications = (req == RequestOperatingModeModel.NotifyAsync ? indications : null);
            m_lastIndication = null;
            List<int> result = new List<int>();
            bool succeeded = false;

            // At most three attempts are made. An early return, a cache hit or a break ends the
            // loop sooner.
            for (int i = 0; !succeeded && i < 3; ++i)
            {
              succeeded = false;
              m_requestedMode = opMode;

              if (op == SemOperatingModeType.Undefined && req == RequestOperatingModeModel.NotifyAsync)
                DebugOutputFilter.Log(
                  DebugOutputFilter.SemRequestResponse,
                  GetLogPrefix(SensorId, m_logInstance) + ": Notify request " + req + " " +
                  (i > 0 ? (" (attempt " + (i + 1) + ")") : string.Empty)
                  );
              else
                DebugOutputFilter.Log(
                  DebugOutputFilter.SemRequestResponse,
                  GetLogPrefix(SensorId, m_logInstance) + ": Request " + req + " " + op +
                  (i > 0 ? (" (attempt " + (i + 1) + ")") : string.Empty)
                  );

              if (req == RequestOperatingModeModel.EchoTermination || req == RequestOperatingModeModel.ResponseCounter)
              {
                lock (response_lock)
                {
                  if (m_operatingModeValues != null && m_operatingModeValues.ContainsKey(op))
                  {
                    // A cached array is returned as is, with no request sent and no retry. Callers
                    // share the same array instance that is stored in m_operatingModeValues.
                    int[] cached = m_operatingModeValues[op];
                    DebugOutputFilter.Log(DebugOutputFilter.SemRequestResponse, GetLogPrefix(SensorId, m_logInstance) + ": Cached response(s): " + cached.Length);
                    return cached;
                  }
                }
              }

              if (req == RequestOperatingModeModel.EchoTermination || (req == RequestOperatingModeModel.TimedSession && m_operationModeCompleteReceived))
              {
                lock (response_queue)
                {
                  response_queue.Clear();
                  m_expectedResponseCount = respCount;
                  if (work != null)
                    work.Invoke();
                  Write('m', (uint)opMode);
                  // When the connection is not shared the first wait is capped at 200 ms so that a
                  // stalled reply can be nudged before the full timeout is spent. On a shared
                  // connection the whole timeout is used at once.
                  bool res = Monitor.Wait(response_queue, IsConnectionShared ? OperationModeResponseTimeout : Math.Min(200, OperationModeResponseTimeout));

                  if (!IsConnectionShared && !res && OperationModeResponseTimeout > 200)
                  {
                    DebugOutputFilter.Log(DebugOutputFilter.SemRequestResponse, GetLogPrefix(SensorId, m_logInstance) + ": Received " + respCount
                      + " when " + ((SemOperatingModeType)m_requestedMode) + " response expected"
                      );

                    // Sends "q" and waits for whatever remains of the timeout. With a timeout of
                    // 1000 ms the total wait is 200 + 800 ms, so the overall timeout is kept.
                    Write("q");
                    res = Monitor.Wait(response_queue, OperationModeResponseTimeout - 200);
                  }

                  if (!res)
                  {
                    DebugOutputFilter.Log(DebugOutputFilter.SemRequestResponse, GetLogPrefix(SensorId, m_logInstance) + ": Received " + respCount
                      + " when " + ((SemOperatingModeType)m_requestedMode) + " response expected and only " + response_queue.Count + " message(s) fit in queue"
                      );
                  }

                  // TimedSession and a zero response count return null even when the wait
                  // succeeded. For them only the side effect of sending the request matters.
                  if (req == RequestOperatingModeModel.TimedSession || respCount == 0)
                    return null;

                  if (res)
                  {
                    // Success needs both the mode that was answered (m_completedMode) to match the mode that
                    // was requested (m_requestedMode) and at least respCount replies. Extra replies are trimmed
                    // later, keeping the last ones.
                    if (m_requestedMode == m_completedMode && response_queue.Count >= respCount)
                    {
                      DebugOutputFilter.Log(DebugOutputFilter.SemRequestResponse, GetLogPrefix(SensorId, m_logInstance) + ": Expected response count reached: " + response_queue.Count);
                      succeeded = true;
                    }
                    else if (IsConnectionShared && m_requestedMode == m_completedMode && response_queue.Count == 0)
                    {
                      // the current mode has been requested but no responses were received
                      break;
                    }
                    else
                      DebugOutputFilter.Log(DebugOutputFilter.SemRequestResponse, GetLogPrefix(SensorId, m_logInstance) + ": Expected " + respCount + " message(s) when entering '" + ((SemOperatingModeType)m_requestedMode) + "' but received response count " + response_queue.Count + " and the mode we must change into was " + ((SemOperatingModeType)m_completedMode));
                  }
                }
              }
              else
              {
                lock (responses_ready_lock)
                {
                  lock (response_queue)
                  {
                    response_queue.Clear();
                    m_expectedResponseCount = respCount;
                    // On a shared connection the request is written only on the first attempt.
                    // Later attempts just wait again for replies that another client's request may
                    // produce.
                    if (i == 0 || !IsConnectionShared)
                    {
                      if (work != null)
                        work.Invoke();
                      if (opMode > 0)
                        Write('m', (uint)opMode);
                    }

                    if (req == RequestOperatingModeModel.TimedSession || respCount == 0)
                    {
                      DebugOutputFilter.Log(DebugOutputFilter.SemRequestResponse, GetLogPrefix(SensorId, m_logInstance) + ": No waiting for respond messages.");
                      return null;
                    }
                  }

                  // The wait is on responses_ready_lock, not response_queue. response_queue is released before waiting so that the receive
                  // side can fill the queue while this thread blocks.
                  bool res = Monitor.Wait(responses_ready_lock, OperationModeResponseTimeout);
                  if (req == RequestOperatingModeModel.NotifyAsync)
                  {
                    if (!res)
                    {
                      DebugOutputFilter.Log(DebugOutputFilter.SemRequestResponse, GetLogPrefix(SensorId, m_logInstance) + ": Failed to complete operation.");
                      return null;
                    }
                    else if (respCount >= 0 && response_queue.Count != respCount)
                    {
                      DebugOutputFilter.Log(DebugOutputFilter.SemRequestResponse, GetLogPrefix(SensorId, m_logInstance) + ": Expected " + respCount + " message(s) when entering '" + ((SemOperatingModeType)m_requestedMode) + "' but received " + response_queue.Count + "; ignoring response messages.");
                      return null;
                    }
                    else
                    {
                      indication = m_lastIndication;
                    }
                  }
                  else if (response_queue.Count < respCount)
                  {
                    DebugOutputFilter.Log(DebugOutputFilter.SemRequestResponse, GetLogPrefix(SensorId, m_logInstance) + ": Expected " + respCount + " message(s) when entering '" + ((SemOperatingModeType)m_requestedMode) + "' but received " + response_queue.Count + "; ignoring response messages.");
                    // Too few replies causes a retry, up to three attempts in total. If all three
                    // fall short, succeeded stays false and the method returns null.
                    continue;
                  }
                }

                DebugOutputFilter.Log(DebugOutputFilter.SemRequestResponse, GetLogPrefix(SensorId, m_logInstance) + ": Ready, responses received: " + response_queue.Count);
                succeeded = true;
              }
            }

            if (succeeded && respCount > 0 && opMode > 0 && req != RequestOperatingModeModel.TimedSession)
            {
              lock (response_queue)
              {
                // Only the last respCount replies are kept. For example, with 5 queued and
                // respCount 3, iFirst is 2, so the first two are dequeued and dropped and three
                // are returned. The queue is always drained completely.
                int iFirst = response_queue.Count - respCount;

                for (int p = 0, pLen = response_queue.Count; p < pLen; p++)
                {
                  int reg = response_queue.Dequeue();
                  if (p < iFirst)
                    continue; // iFirst-p responses are ignored

                  result.Add(reg);
                }
                int[] res = result.ToArray();

                // Only EchoTermination replies on a non-shared connection are cached, and modes
                // listed in dirtyCacheExclusionTable are never cached. Later EchoTermination or ResponseCounter requests
                // for the same op return the cached array without writing to the device.
                if (req == RequestOperatingModeModel.EchoTermination && !IsConnectionShared)
                {
                  lock (response_lock)
                  {
                    if (m_operatingModeValues != null && !dirtyCacheExclusionTable.Contains(op))
                      m_operatingModeValues[op] = res; // cache the response for next time
                  }
                }
                return res;
              }
            }
          } // lock (state_lock)
        } // try
        finally
        {
          // These are cleared on every exit, including the early returns and exceptions. This
          // keeps a stale indication filter or result from leaking into the next request.
          m_indications = null;
          m_lastIndication = null;
          Unlock();
        }
      }
      return null;
    }

    /// <summary>
    /// Gets or sets a value indicating whether to produce summary data output every minute.
    /// </summary>
    public SemSummaryReportingMode SummaryReportingMode
    {
      get { return m_summaryReportingMode; }
      set { m_summaryReportingMode = value; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether an incomplete first summary message is suppressed.
    /// </summary>
    public bool SuppressIncompleteFirstSummaryMessage
    {
      get { return m_suppressIncompleteFirstSummaryMessage; }
      set { m_suppressIncompleteFirstSummaryMessage = value; }
    }

    /// <summary>
    /// Sets the HSI algorithm version.
    /// </summary>
    /// <param name="version">Version to utilize.</param>
    public static void SetHSIAlgorithmVersion(Int16 version)
    {
      // This is static, so the selected version applies to every device instance.
      CTE.SelectAlgorithmVersion(version);
    }

    /// <summary>
    /// Gets or sets a value indicating whether to automatically reset the CTE algorithm.
    /// </summary>
    public bool HSIAutoResetOnConnectionStartEnabled
    {
      get { return m_hsiAutoResetOnConnectionStart; }
      set { m_hsiAutoResetOnConnectionStart = value; }
    }

    /// <summary>
    /// Reset the HSI algorithm.
    /// </summary>
    public void ResetHSIAlgorithm()
    {
      if (cte != null)
        cte.ResetAll(m_hsiPredictionMinutes, HSIStateFlags.Explicit, HSICorePillFilterId);
    }

    /// <summary>
    /// Gets the hardware type of the circulation module.
    /// </summary>
    public DeviceHardwareType? SensorType
    {
      get
      {
        if (!SensorTypeId.HasValue)
          return null;

        switch (SensorTypeId.Value)
        {
          case 0:
            return DeviceHardwareType.EQ01;
          case 1:
            return DeviceHardwareType.EQ02;
          case 2:
            return DeviceHardwareType.EQ02_GiantGecko;
          case 3:
            return DeviceHardwareType.EQ02_Atmel;
          default:
            break;
        }
        // Ids outside 0 to 3 map to Undefined. Only a missing id gives null.
        return DeviceHardwareType.Undefined;
      }
    }

    /// <summary>
    /// Gets the unique identifier of the module circulation.
    /// </summary>
    public byte? SensorTypeId
    {
      get
      {
        return m_sensorTypeId;
      }
    }

    /// <summary>
    ///   Gets the variant tag the current hardware.
    /// </summary>
    public byte? SensorTypeVariantId
    {
      get
      {
        return m_sensorTypeVariantId;
      }      
    }

    /// <summary>
    ///   Gets the safety tag of the current hardware.
    /// </summary>
    public bool? SensorTypeVariantSafeFlag
    {
      get
      {
        return m_sensorTypeVariantSafeFlag;
      }
    }

    /// <summary>
    /// Gets or sets the amount of time in milliseconds to wait for the operation mode response messages.
    /// </summary>
    public int OperationModeResponseTimeout
    {
      get { return m_operationModeResponseTimeout; }
      set {
        m_operationModeResponseTimeout = value; 
      }
    }

    /// <summary>
    /// Gets the unique identifier of the previous sensor module (if any).
    /// </summary>
    public string PreviousSensorId
    {
      get
      {
        return m_previousSensorId;
      }
    }

    /// <summary>
    ///   Stores the given sensor ID as the previous sensor ID.
    /// </summary>
    /// <param name="sensorId">SensorId to store</param>
    void SaveSensorId(string sensorId)
    {
      m_previousSensorId = sensorId;
    }    

    /// <summary>
    /// Gets the statistics for the session in progress.
    /// </summary>
    /// <remarks>
    /// <para>
    ///   Note that the details are very much dependent on the Operating Mode.
    /// </para>
    /// </remarks>
    public SemSummaryInfo SummaryData
    {
      get
      {
        if (!EnableSummaryData || !IsConnected)
          return null;

        // it seems not to be possible to aquire summary data, while subscribed
        ISemOnDemandDataConnection onDemandConn = Connection as ISemOnDemandDataConnection;
        if (onDemandConn != null)
        {
          if (!onDemandConn.IsDataStreamAcquired)
          {
            // GetSummaryInfo is called at most once every 5000 ms. In between, and whenever the
            // data stream is acquired, the previously fetched summaryData is returned, which may be stale
            // or null.
            if (summaryData == null || Environment.TickCount - m_lastSummaryFetchTick > 5000)
            {
              summaryData = onDemandConn.GetSummaryInfo();
              m_lastSummaryFetchTick = Environment.TickCount;
            }
          }
        }

        // This runs on every read. The clock is set once the summary's session time is unverified
        // and the real-time clock has become verified.
        if (summaryData != null && !summaryData.IsSessionTimeVerified && SessionInformation.IsRealTimeClockVerified)
          UpdateDateTimeInfo();

        return summaryData;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the raw data stream should be enabled.
    /// </summary>
    public bool EnableDataSubscription
    {
      get
      {
        if (!IsConnected)
          return false;

        ISemOnDemandDataConnection onDemandConn = Connection as ISemOnDemandDataConnection;
        if (onDemandConn != null)
        {
            return onDemandConn.IsDataStreamAcquired;
        }
        else
          return m_dataSubscriptionEnabled.HasValue ? m_dataSubscriptionEnabled.Value : true;
      }
      set
      {
        if(IsConnected)
        {
          ISemOnDemandDataConnection onDemandConn = Connection as ISemOnDemandDataConnection;
          if( onDemandConn != null )
          {
            if (value)
            {
              onDemandConn.DataStreamSubscribe();
              // If the clock is not yet verified, m_inMeasurement marks that the time meta message is still
              // owed. Unsubscribing clears m_inMeasurement so a pending message is not logged later.
              if (SessionInformation.IsRealTimeClockVerified)
                LogData(SessionTimer.CreateDTMetaMessage(SessionInformation.CurrentTime));
              else  //queue to set DT after session time is initialized.
                m_inMeasurement = true;
            }
            else
            {
              m_inMeasurement = false;
              onDemandConn.DataStreamUnsubscribe();
            }
        
            // m_dataSubscriptionEnabled is only updated on on-demand connections. Other connections report m_dataSubscriptionEnabled, and
            // default to true until it is set.
            m_dataSubscriptionEnabled = value;
          }  
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether the current connection is shared with another application.
    /// </summary>
    public bool IsSharedConnectionSubscribed
    {
      get
      {
        if( !IsConnected )
          return false;
        
        ISemOnDemandDataConnection onDemandConn = Connection as ISemOnDemandDataConnection;
        if (onDemandConn != null)
        {
            return onDemandConn.IsDataStreamAcquired;
        }
        return false;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the summary data should be enabled.
    /// </summary>
    public bool EnableSummaryData
    {
      get
      {
        return m_enableSummaryData;
      }
      set
      {
        if (value != m_enableSummaryData)
        {
          // HSI is initialised with the current algorithm version only when summary data turns on
          // with HSI enabled and cte present. Every other change passes -1. summaryData is dereferenced here
          // without a null check.
          if ( value && EnableHSI && cte != null ) // initilaize algoritm
          {
            summaryData.HSI.Reset(CTE.CurrentVersion);
          }
          else
          {
            summaryData.HSI.Reset(-1);       // invalidate
          }

          m_enableSummaryData = value;
          // m_flag9 is cleared on every change of this setting.
          m_flag9 = false;
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether Haemo State Index data should be computed and device owner notified via <see cref="ECGDataReceived"/> event.
    /// </summary>
    public bool EnableHSI
    {
      get { return m_enableHSI; }
      set
      {
        if (value == m_enableHSI)
          return;

        // Enabling HSI needs a valid "HSI" license extension and throws otherwise. Disabling HSI
        // needs no check.
        if( value && !License.ValidateExtension("HSI") )
          throw new BadLicenseException("EnableHSI");

        m_enableHSI = value;
        // Any change resets the algorithm state as a new session.
        if (cte != null)
          cte.ResetAll(m_hsiPredictionMinutes, HSIStateFlags.NewSession, HSICorePillFilterId);
      }
    }

    /// <summary>
    /// Occurs when new summary data packages are available for processing.
    /// </summary>
    public event EventHandler<SemSummaryDataEventArgs> SummaryDataUpdated
    {
      add { SummaryDataRecorded += value; }
      remove { SummaryDataRecorded -= value; }
    }

    /// <summary>
    /// Occurs when new ECG data packages are available for processing.
    /// </summary>
    public event EventHandler<ECGSemMessageEventArgs> ECGDataReceived
    {
      add { ECGSampleRecorded += value; }
      remove { ECGSampleRecorded -= value; }
    }

    /// <summary>
    /// Occurs when new accelerometer data packages are available for processing.
    /// </summary>
    public event EventHandler<AccelerometerSemMessageEventArgs> AccelerometerDataReceived
    {
      add { AccelerometerSampleRecorded += value; }
      remove { AccelerometerSampleRecorded -= value; }
    }

    /// <summary>
    /// Occurs when new raw data packages are available for processing.
    /// </summary>
    public event EventHandler<SemMessageEventArgs> RawDataReceived
    {
      add { RawMessageRecorded += value; }
      remove { RawMessageRecorded -= value; }
    }

    /// <summary>
    /// Occurs when new unparsed raw data packages are available for processing.
    /// </summary>
    public event EventHandler<UnparsedSemDataEventArgs> UnparsedDataReceived
    {
      add { UnparsedDataRecorded += value; }
      remove { UnparsedDataRecorded -= value; }
    }

    /// <summary>
    /// Occurs when new impedance respiration data packages are available for processing.
    /// </summary>
    public event EventHandler<ImpedanceRespirationEventArgs> ImpedanceRespirationDataReceived
    {
      add { ImpedanceRespirationWaveformSampleRecorded += value; }
      remove { ImpedanceRespirationWaveformSampleRecorded -= value; }
    }

    /// <summary>
    /// Occurs when a new belt sensor data package is available for processing.
    /// </summary>
    public event EventHandler<BeltSensorEventArgs> BeltSensorDataReceived
    {
      add { BeltSensorSampleRecorded += value; }
      remove { BeltSensorSampleRecorded -= value; }
    }

    /// <summary>
    ///   Occurs when a new skin temperature data package is available for processing.
    /// </summary>
    public event EventHandler<SkinTemperatureEventArgs> SkinTemperatureDataReceived
    {
      add { SkinTemperatureRecorded += value; }
      remove { SkinTemperatureRecorded -= value; }
    }
  }
}
