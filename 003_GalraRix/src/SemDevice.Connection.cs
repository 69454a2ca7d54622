using System;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace GalraRix
{
    /// <summary>
    /// Facilitates connection and communication with a prototype sensor
    /// </summary>
    /// <remarks>
    /// For each sensor that is to be connected with, an instance of SemDevice must
    /// be created.
    /// 
    /// Throws ArgumentNullException if <see cref="ISemConnection"/> isn't specified
    /// and ArgumentException if Start is invoked while already connected.
    /// </remarks>
    /// <example>
    /// // -- Start the device (sensor will be in communication mode)
    /// mySensorDevice.Start(port);
    /// </example>
    public sealed partial class SemDevice
    {
        /// <summary>
        /// The state change small timeout duration
        /// </summary>
        private const int GoodToNextStateSmallDuration = 50;

        /// <summary>
        /// The idle timeout from data receipt duration
        /// </summary>
        private const int IdleTimeoutFromDataReceiptDuration = 60000;

        /// <summary>
        /// The idle timeout from successful connection duration
        /// </summary>
        private const int IdleTimeoutFromSuccessfulConnectionDuration = 20000;

        /// <summary>
        /// The idle timeout from last parser duration
        /// </summary>
        private const int IdleTimeoutFromLastParserDuration = 60000;

        /// <summary>
        /// The timer timeout data receive millisecond duration
        /// </summary>
        private const int TimerTimeoutDataReceiveDuration = 1000;

        /// <summary>
        /// Clears parser states
        /// </summary>
        private void clearParserState()
        {
            this.m_blockNumber = 0;
            this.response_queue.Clear();
            this.summaryData = new SemSummaryInfo();
            this.m_flag9 = false;
            this.m_transparentMode = false;
            this.m_lastECGSequenceNumber = -1;
            this.m_ecgFrameDropped = false;
            this.m_integrityFaultActive = false;
            this.SetFullDisclosureTelemetry(null);
            this.m_accelerometerMessageCount = 0;

            this.SessionInformation.Reset();
            this.LogStateDataOut("Session information reset.", true);

            radioProtocolParser.Reset();

            this.m_primaryECGMessage = null;
            this.m_accelerometerVerticalMessage = null;
            this.m_accelerometerLateralMessage = null;
            this.m_corePillSerialNumberMessage = null;
            this.m_coreTemperatureMessage = null;
            this.m_sensorIdLSBMessage = null;
            this.m_btOverflowTimeLSBMessage = null;
            this.m_altimeterPressureMessage = null;
            this.m_dermalPatchTemperatureMessage = null;
            this.m_unknownSourceTemperatureMessage = null;
            this.m_sensorTypeInformationMessage = null;
            this.m_dateTimeHourMinuteMessage = null;
            this.m_dateTimeSecondDayMessage = null;
            this.m_spo2PlethMessage = null;

            this.rseqInProgress = false;
            this.m_flag15 = false;

            this.accelerometerMultiplier = 25.6;

            // Clean out cached responses
            this.ClearResponseCache();
            this.m_dataSubscriptionEnabled = null;

            this.SetTotalBytesReceived(0L);

            // All three timestamps start from the same tick so that the stall, connection and
            // parser idle windows are measured from this reset rather than from a previous
            // session.
            this.m_lastDataReceivedTick = Environment.TickCount;
            this.m_lastStateChangeTick = Environment.TickCount;
            this.m_lastParseTick = Environment.TickCount;

            // Setup system idle timer to detect lost connection
            this.m_streamTransferTimer = new Timer((a) =>
            {
                this.m_value1 = this.m_value1 + 1;

                if ((this.m_value1 % 12) == 0)
                {
                    this.m_iDevKey = 0;
                    this.m_iLicStatus = 0;
                    this.ValidateLicense();
                }

                if (this.m_iLicStatus != (this.m_iDevKey * 2))
                {
                    this.Stop();
                    throw new BadLicenseException();
                }

                //
                // Periodic driven stalled, timeout and idle checks
                //
                if (this.IsConnected && (this.m_transparentMode == false))
                {
                    try
                    {
                        int currentTime = Environment.TickCount;

                        // Environment.TickCount wraps, but subtracting two ticks still gives the
                        // right elapsed time for gaps under about 24.8 days.
                        int periodicRuntimeDuration = currentTime - this.m_lastDataReceivedTick;

                        // on firmware update, the sensor will not respond with data until later resulting in a stalled state.
                        if ((this.DeviceState != SemDeviceOperationState.FirmwareTransferMode) && (periodicRuntimeDuration >= TimerTimeoutDataReceiveDuration))
                        {
                            // Signal a stall in receiving data from the sensor
                            this.OnDataIntegrityChanged(SemDataIntegrityEventArgs.IntegrityReason.Stalled, null);
                        }

                        // Timeout in which data hasn't been seen
                        if ((this.DeviceState != SemDeviceOperationState.FirmwareTransferMode) && (periodicRuntimeDuration >= IdleTimeoutFromDataReceiptDuration))
                        {
                            // The connection is closed only when the idle handler returns true.
                            // When nobody handles the event, it returns true.
                            if (this.onDeviceConnectionIdle(SemIdleConnectionEventArgs.SemIdleReason.FailedToReceiveData, periodicRuntimeDuration))
                            {
                                // Disconnect
                                this.m_connection.Close();
                            }
                        }
                        else if ((periodicRuntimeDuration >= (TimerTimeoutDataReceiveDuration * 5)) && (this.IsConnectionStatic == false) && (this.DeviceState != SemDeviceOperationState.FirmwareTransferMode))
                        {
                            // Check connectivity with the sensor
                            this.Ping();
                        }

                        // The connection and parser idle checks only run while the sensor is in
                        // command mode.
                        if (this.DeviceState == SemDeviceOperationState.CommandMode)
                        {
                            // Idle timeout
                            int diff = currentTime - this.m_lastStateChangeTick;

                            switch (this.ConnectionState)
                            {
                                case SemDeviceConnectionState.Established:
                                case SemDeviceConnectionState.DeviceChanged:
                                    // A connection that stays Established or DeviceChanged for
                                    // more than 20000 ms without reaching Connected is treated as
                                    // failed. Setting PreventConnectedStateChanges holds this
                                    // check off.
                                    if ((diff > IdleTimeoutFromSuccessfulConnectionDuration) && (this.IsConnectionStatic == false) && (this.PreventConnectedStateChanges == false))
                                    {
                                        // Time out as a required connection requirement wasn't established
                                        if (this.onDeviceConnectionIdle(SemIdleConnectionEventArgs.SemIdleReason.FailedToConnect, diff))
                                        {
                                            // Disconnect
                                            this.m_connection.Close();
                                        }

                                        // Returning here skips the parser idle check on this tick,
                                        // so one tick never raises two idle events.
                                        return;
                                    }

                                    break;
                            }

                            diff = currentTime - this.m_lastParseTick;

                            // The parser idle handler runs only after 60000 ms without a parse.
                            // Because of the && operator, the handler is not called at all before
                            // then.
                            if ((diff >= IdleTimeoutFromLastParserDuration) && (this.onDeviceConnectionIdle(SemIdleConnectionEventArgs.SemIdleReason.FailedToParseData, diff)))
                            {
                                this.m_connection.Close();
                            }
                        }
                    }
                    catch
                    {
                        // Keep this thread alive for the application...
                    }
                }
            }, null, GoodToNextStateSmallDuration * 100, TimerTimeoutDataReceiveDuration * 5);
        }

        /// <summary>
        /// Method to set the override time to current using session timer.
        /// </summary>
        /// <param name="overrideTime">Whether time is overriden or not</param>
        public void SetOverrideTimeToCurrent(bool overrideTime)
        {
            // The session timer is locked first and then reset. A disabled override resets the
            // timer without a time, while an enabled one resets it to the current UTC time.
            this.m_overrideTime = overrideTime;
            
            this.SessionInformation.LockToCurrent(overrideTime);
            
            if (overrideTime == false)
            {
                this.SessionInformation.Reset();
            }
            else
            {
                this.SessionInformation.Reset(DateTime.UtcNow);
            }
        }

        /// <summary>
        /// Starts the data transfer with the specified connection asynchronously
        /// </summary>
        /// <param name="connectedDevice">Supplies the actual serial port</param>
        public void Start(ISemConnection connectedDevice)
        {
            this.Internal_Start(connectedDevice, false, UInt16.MaxValue, false);
        }

        /// <summary>
        /// Internal overload to start a device
        /// </summary>
        /// <param name="connectedDevice">Supplies the connected device to work with</param>
        /// <param name="setHSIResetFlag">Supplies the flag to be done by device timer, not calling thread!</param>
        private void Internal_Start(ISemConnection connectedDevice, bool setHSIResetFlag)
        {
            this.Internal_Start(connectedDevice, setHSIResetFlag, UInt16.MaxValue, false);
        }

        /// <summary>
        /// Internal overload to start a device
        /// </summary>
        /// <param name="connectedDevice">Supplies the connected device to work with</param>
        /// <param name="setHSIResetFlag">Supplies the flag to be done by device timer, not calling thread!</param>
        /// <param name="filterId">Supplies the global filter ID to set when a new connection is made</param>
        private void Internal_Start(ISemConnection connectedDevice, bool setHSIResetFlag, uint filterId)
        {
            this.Internal_Start(connectedDevice, setHSIResetFlag, filterId, false);
        }

        /// <summary>
        /// Starts the data transfer with the specified connection synchronously
        /// </summary>
        /// <param name="connectedDevice">Supplies the actual connection</param>
        public void StartAndWait(ISemConnection connectedDevice)
        {
            this.Internal_Start(connectedDevice, false, UInt16.MaxValue, true);
        }

        /// <summary>
        /// Backwards compatibility methods to routines already implemented
        /// </summary>
        /// <param name="connectedDevice">Supplies the custom connection</param>
        /// <param name="setHSIResetFlag">Supplies the boolean flag</param>
        private void StartAndWait(ISemConnection connectedDevice, bool setHSIResetFlag)
        {
            this.Internal_Start(connectedDevice, setHSIResetFlag, UInt16.MaxValue, true);
        }

        /// <summary>
        /// Backwards compatibility methods to routines already implemented
        /// </summary>
        /// <param name="connectedDevice">Supplies the custom connection</param>
        /// <param name="setHSIResetFlag">Supplies the boolean flag</param>
        /// <param name="filterId">Supplies the HSI global filter ID</param>
        private void StartAndWait(ISemConnection connectedDevice, bool setHSIResetFlag, uint filterId)
        {
            this.Internal_Start(connectedDevice, setHSIResetFlag, filterId, true);
        }

        /// <summary>
        /// Starts the data transfer with the specified connection
        /// </summary>
        /// <param name="connectedDevice">Supplies the actual serial port</param>
        /// <param name="setHSIResetFlag">Supplies the flag to be done by device timer, not calling thread!</param>
        /// <param name="filterId">Supplies the global filter ID to set when a new connection is made</param>
        /// <param name="autoBlocking">Supplies the boolean flag to block the thread until the transfer stops</param>
        private void Internal_Start(ISemConnection connectedDevice, bool setHSIResetFlag, uint filterId, bool autoBlocking)
        {
            // Every start clears any time override left over from a previous session.
            this.SetOverrideTimeToCurrent(false);

            IStaticSemConnection staticConnection = null;
            IStaticSemConnectionEx staticConnectionEx = (connectedDevice as IStaticSemConnectionEx);

            // A connection that implements the extended interface counts as static only when its
            // IsStaticProvider flag is set. Any other connection counts as static whenever it
            // implements IStaticSemConnection.
            if ((staticConnectionEx == null) || staticConnectionEx.IsStaticProvider)
            {
                staticConnection = (connectedDevice as IStaticSemConnection);
            }

            if (autoBlocking && (staticConnection == null))
            {
                throw new ArgumentException("Static connections do not support automatic blocking.");
            }

            if (connectedDevice == null)
            {
                throw new ArgumentNullException("Connected device");
            }
            else if (this.IsConnected == true)
            {
                // A second Start without Stop is rejected, so event handlers are never attached
                // twice.
                throw new ArgumentException("Start command already invoked - invoke Stop first");
            }

            this.m_isConnectionStatic = false;
            this.SetEnabledRadioProtocol(false);
            this.m_flag13 = false;

            DebugOutputFilter.Log(DebugOutputFilter.SemDeviceGeneral, "Connected to sensor: " + connectedDevice.ConnectionInfo);

            // Determine if logging is enabled
            try
            {
                RegistryHelper reg = new RegistryHelper(RegistryHelper.RegistryPath);
                string modName;

                // Three registry values are tried in turn: the lowercased module name, then that
                // name without ".vshost", then that name without spaces. For example, "My
                // App.vshost.exe" tries "my app.vshost.exe", then "my app.exe", then "myapp.exe".
                if ((this.LogFileEnabled = reg.GetBoolean(modName = Process.GetCurrentProcess().MainModule.ModuleName.ToLower(), false)) == false)
                {
                    if ((this.LogFileEnabled = reg.GetBoolean(modName = modName.Replace(".vshost", string.Empty), false)) == false)
                    {
                        this.LogFileEnabled = reg.GetBoolean(modName.Replace(" ", string.Empty), false);
                    }
                }

                if (this.LogFileEnabled)
                {
                    // The second flag is only read when logging is enabled. Otherwise it keeps its
                    // previous value.
                    this.ParseBufferCheckEnabled = reg.GetBoolean("Enable key search enhancim", false);
                }
            }
            catch
            {
                // Keep this thread alive for the application...
            }

            // The filter ID also sets the decoder chunk size used in Port_DataReceived and the
            // size of the buffer allocated below. The public Start passes UInt16.MaxValue, which
            // is 65535.
            this.m_decoderChunkSize = filterId;

            this.m_hsiResetFlag = setHSIResetFlag;

            this.m_operationModeCompleteReceived = false;

            this.m_completedMode = 0;
            this.m_expectedResponseCount = 0;

            this.Firmware = new FirmwareInfo();

            // The reliability tester object is created only when the extension validates. Its
            // handlers are removed and it is dropped otherwise, so a restart never doubles them.
            if (License.ValidateExtension("HSIReliabilityTester"))
            {
                if (this.cte == null)
                {
                    this.cte = new CTE();
                }

                this.cte.OnStateChanged += this.OnHSIStateReset;
                this.cte.OnCTEResetTemperature += this.OnCTEResetTemperatureThresholdChanged;
            }
            else
            {
                if (this.cte != null)
                {
                    this.cte.OnStateChanged -= this.OnHSIStateReset;
                    this.cte.OnCTEResetTemperature -= this.OnCTEResetTemperatureThresholdChanged;
                }

                this.cte = null;
            }

            // Clear variables
            this.clearParserState();

            if (this.HSIAutoResetOnConnectionStartEnabled)
            {
                (this.cte)?.ResetAll(this.m_hsiPredictionMinutes, HSIStateFlags.NewSession, this.HSICorePillFilterId);
            }

            this.CorePillFilterId = null;

            this.m_surrogateId = string.Format("unknown (wire: P{0:N02})", NextSurrogateNumber());

            // Setup and start
            this.m_playbackStopped = null;
            this.m_expectedDataLength = 0;

            this.m_inMeasurement = false;

            // The buffer holds one full decoder chunk plus the suffix, which matches the chunking
            // in Port_DataReceived.
            this.m_joinedBuffer = new byte[this.m_decoderChunkSize + this.m_partialMessage.Length];

            this.SensorIdCache = null;
            this.m_sensorTypeId = null;
            this.m_sensorTypeVariantId = null;

            this.m_summaryBlockOpen = false;

            this.m_flag17 = false;

            this.m_isConnectionShared = connectedDevice.IsSharedConnection;
            this.m_connection = connectedDevice;

            // The handlers are attached before any command is written, so replies to the start-up
            // sequence are not missed.
            this.m_connection.ConnectionClosed += this.Port_Disconnected;
            this.m_connection.DataReceived += this.Port_DataReceived;

            this.m_dataSubscriptionEnabled = this.EnableDataSubscription;

            if (staticConnection != null)
            {
                // Playback of static data
                this.m_isConnectionStatic = true;
                this.m_inMeasurement = true;

                DebugOutputFilter.Log(DebugOutputFilter.SemDeviceGeneral, "Reading data from static file.  Session time: " + staticConnection.SessionTime.ToString("T"));

                // Reclaim old time to be played back
                this.SessionInformation.StartTime = new DateTime(1980, 1, 1, 0, 0, 0);
                // Static data is reported as Establishing before playback starts. Only in blocking
                // mode is the expected data length recorded and a stop event created to wait on.
                this.onDeviceConnectionStateChanged(SemDeviceConnectionState.Establishing);

                if (autoBlocking)
                {
                    this.m_playbackStopped = new ManualResetEvent(false);
                    this.m_expectedDataLength = staticConnection.DataLength;
                }

                staticConnection.Start();
            }
            else
            {
                this.m_isConnectionStatic = false;

                // Serial port connection
                this.onDeviceConnectionStateChanged(SemDeviceConnectionState.Establishing);

                // On a shared connection, or when the lock can't be taken, no start-up commands
                // are sent. The connection then only receives data.
                if ((this.IsConnectionShared == false) && Lock())
                {
                    byte[] cancelByte = new byte[1] { 24 };

                    // The byte is sent three times before any command text so that the sensor can
                    // act on it first. The 50 ms pause below gives it time to respond.
                    for (int i = 0; i < 3; i++)
                    {
                        this.Write(cancelByte);
                    }

                    // Give the sensor time to act on lock response.
                    Thread.Sleep(50);

                    // Put sensor into command mode
                    this.Write("$PSEM,DISABLE_RADIOPROTOCOLMODE\r");
                    Thread.Sleep(25);

                    // This can still be in a state unexpected, calling twice is sufficient.
                    this.Write("!\r");
                    this.Write("!\r");

                    // Configure this instance
                    this.SetOperatingMode(SemOperatingModeType.AbortPowerOnSelfTest);
                    this.SetOperatingMode(SemOperatingModeType.UARTOutputSuppressionOff);
                    this.SetOperatingMode(SemOperatingModeType.DisableRadioProtocolMode);

                    this.Ping();

                    SemDeviceConnectionInitializingEventArgs initArgs = new SemDeviceConnectionInitializingEventArgs() { Handled = false };
                    EventHandler<SemDeviceConnectionInitializingEventArgs> dele = this.ConnectionInitializing;

                    if (dele != null)
                    {
                        dele(this, initArgs);
                    }

                    // A subscriber that sets Handled takes over initialization, and the default
                    // RTC setup is then skipped.
                    if (initArgs.Handled == false)
                    {
                        this.InitializeConnection(true, SetRealTimeClock.None);
                    }

                    Unlock();
                }
            }

            if (autoBlocking)
            {
                // Wait for a stopped event
                ManualResetEvent ack = this.m_playbackStopped;
                if (ack != null)
                {
                    ack.WaitOne();
                    this.Stop();

                    // Wait for connection to be no more...
                    while (this.IsConnected)
                    {
                        Thread.Sleep(10);
                    }
                }
            }
        }

        /// <summary>
        /// Gets information of the sensor
        /// </summary>
        public string SensorInfo
        {
            get
            {
                // With no sensor ID, the text starts with " unknown@". With no connection, "none"
                // is appended right after the ID, with no space between them.
                string sensorId = (this.SensorId ?? " unknown@"), portInfo = ((this.m_connection != null) ? (" using " + m_connection.ConnectionInfo) : "none");

                return sensorId + portInfo;
            }
        }

        /// <summary>
        /// Initializes a connection
        /// </summary>
        /// <param name="initFromUI">Supplies a flag whether the call was from the UI</param>
        /// <param name="rtcConfig">Supplies the rtc configuration</param>
        internal void InitializeConnection(bool initFromUI, SetRealTimeClock rtcConfig)
        {
            ConnectionInitialization callbackState = new ConnectionInitialization();
            callbackState.device = this;
            callbackState.initFromUI = initFromUI;
            callbackState.connectionInitialized = this.ConnectionInitialized;

            // A shared connection sends no RTC commands; only the completion handler is raised.
            if (this.IsConnectionShared == false)
            {
                this.LogStateDataOut("RTC: " + ((initFromUI) ? "forcing initialization..." : "setting to system time only...") + " (device re-configured)", true);

                // Sensors need to adapt to the time change and then expect commands
                WaitCallback signalStart = new WaitCallback(callbackState.InitializeClock);
                
                // A UI call runs the initialization on the thread pool so the caller isn't blocked
                // while the sensor adapts to the time change. Other callers run it on the current
                // thread.
                if (initFromUI)
                {
                    ThreadPool.QueueUserWorkItem(signalStart, rtcConfig);
                }
                else
                {
                    signalStart(rtcConfig);
                }
            }
            else
            {
                if (callbackState.connectionInitialized != null)
                {
                    callbackState.connectionInitialized(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Pings the sensor to check the connection.
        /// </summary>
        public void Ping()
        {
            // Pings are never sent on a connection that is not connected or is shared, or during a
            // firmware transfer, because a reply there would disturb the transfer.
            if ((this.IsConnected == false) || (this.IsConnectionShared == true) || (this.DeviceState == SemDeviceOperationState.FirmwareTransferMode))
            {
                return;
            }

            if (Lock())
            {
                DebugOutputFilter.Log(DebugOutputFilter.SemDeviceGeneral, "Status check on " + (this.SensorId ?? "unknown@") + " - heartbeat?");

                if (this.DeviceState == SemDeviceOperationState.CommandMode)
                {
                    // When this flag is false, command mode is re-entered before the ping, with
                    // the same 25 ms gap used during start-up.
                    if (this.m_flag15 == false)  
                    {
                        this.Write("!\r");
                        Thread.Sleep(25); 
                        this.Write("$PSEM,DISABLE_RADIOPROTOCOLMODE\r");
                    }

                    this.Write('y', 0);
                }
                else if (this.DeviceState == SemDeviceOperationState.FileTransferMode)
                {
                    // Force the file transfer to echo...
                    this.WriteLine("G,6,0,{0}");
                }

                Unlock();
            }
        }

        /// <summary>
        /// Determines the state of the wired connection.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [is connection wired]; otherwise, <c>false</c>.
        /// </value>
        public bool IsConnectionWired
        {
            get
            {
                ISemWiredConnection wired = (this.m_connection as ISemWiredConnection);

                if (wired != null)
                {
                    return wired.IsWired;
                }

                return false;
            }
        }

        /// <summary>
        /// Method to take necessary actions, when an idle condition occurs
        /// </summary>
        /// <param name="idleReason">Reason for idling of connection</param>
        /// <param name="elapsed">Time elapsed in Ms</param>
        /// <returns>Whether to disconnect idle device</returns>
        private bool onDeviceConnectionIdle(SemIdleConnectionEventArgs.SemIdleReason idleReason, long elapsed)
        {
            // With no idle subscriber, the result is always to disconnect. With a subscriber, the
            // default is to disconnect only when the connection is not static.
            bool result = true;
            EventHandler<SemIdleConnectionEventArgs> evIdle = this.ConnectionIdle;

            if (evIdle != null)
            {
                SemIdleConnectionEventArgs ev = new SemIdleConnectionEventArgs()
                {
                    DisconnectDevice = !this.IsConnectionStatic,
                    Reason = idleReason,
                    TimeIdle = elapsed
                };

                evIdle(this, ev);

                result = ev.DisconnectDevice;
            }

            DebugOutputFilter.Log(DebugOutputFilter.SemDeviceGeneral, "Status check on " + this.SensorId + " - connection has been idle: " + idleReason + " " + elapsed + "ms. Auto disconnect: " + result.ToString());

            return result;
        }

        /// <summary>
        /// Handles the ConnectionClosed event of the port.
        /// </summary>
        private void Port_Disconnected(object sender, EventArgs e)
        {
            this.onDeviceConnectionStateChanged(SemDeviceConnectionState.Disconnected);
        }

        /// <summary>
        /// Handles the DataReceived event of the port.
        /// </summary>
        private void Port_DataReceived(object sender, SemDataReceivedEventArgs e)
        {
            // The receive time is updated before the empty-data check, so even an empty
            // notification resets the stall and idle timers.
            this.m_lastDataReceivedTick = Environment.TickCount;
            this.SetTotalBytesReceived(TotalBytesReceived + e.Count);

            if (e.Data != null && e.Data.Length > 0)
            {
                if (this.LogFileEnabled == true)
                {
                    this.LogReceivedData(e);
                }

                if (this.DeviceState == SemDeviceOperationState.CommandMode)
                {
                    // Decoding holds this lock and records the thread ID for the duration, so
                    // AsyncInvokeRequired is true only on the thread that is decoding. The ID goes
                    // back to 0 afterwards.
                    lock (this.decode_lock)
                    {
                        this.m_decodingThreadId = Thread.CurrentThread.ManagedThreadId;

                        int dataLength = e.Count;
                        int absOffset = e.Offset;

                        while (dataLength > 0)
                        {
                            // We must remain below the buffer size of our decoder (including suffix)
                            int length = Math.Min(dataLength, (int) this.m_decoderChunkSize);
                            this.ParseReceivedData(e.Data, absOffset, length);
                            absOffset += length;
                            dataLength -= length;
                        }

                        this.m_decodingThreadId = 0;
                    }

                    // Block numbers count up from 0 after each parser reset, one for each
                    // notification received in command mode.
                    SemDeviceDataBlockEventArgs cancelEvent = new SemDeviceDataBlockEventArgs()
                    {
                        BlockNumber = this.m_blockNumber++,
                        BlockSize = e.Count,
                        CancelOperation = false
                    };

                    EventHandler<SemDeviceDataBlockEventArgs> evDD = this.DataBlockReceived;

                    if (evDD != null)
                    {
                        evDD(this, cancelEvent);
                    }

                    // A cancel request is honored only in blocking static playback. Elsewhere it
                    // is ignored.
                    if ((this.m_playbackStopped != null) && cancelEvent.CancelOperation)
                    {
                        this.Stop();
                    }
                }
            }
        }

        /// <summary>
        /// Prevents the connected state changes
        /// </summary>
        /// <value>
        ///   <c>true</c> if [prevent connectivity]; otherwise, <c>false</c>.
        /// </value>
        internal bool PreventConnectedStateChanges
        {
            get
            {
                return this.m_preventConnectedStateChanges;
            }

            set
            {
                if (value != this.m_preventConnectedStateChanges)
                {
                    // Reset the state so we keep the connection alive...
                    this.m_lastStateChangeTick = Environment.TickCount;

                    // Releasing the hold reports Connected again, but only if connection data
                    // exists and the state is not Disconnected.
                    if ((this.m_preventConnectedStateChanges = value) == false)
                    {
                        // Verify we are still connected...
                        if ((this.SensorIdCache != null) && (this.ConnectionState != SemDeviceConnectionState.Disconnected))
                        {
                            this.onDeviceConnectionStateChanged(SemDeviceConnectionState.Connected);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Triggers a state change in the device
        /// </summary>
        /// <param name="newState">Supplies the new state to signal to the device</param>
        private void onDeviceConnectionStateChanged(SemDeviceConnectionState newState)
        {
            SemDeviceConnectionState oldState = this.ConnectionState;

            SemDeviceConnectionStateChangingEventArgs ev = new SemDeviceConnectionStateChangingEventArgs()
            {
                PreviousState = oldState,
                State = newState,
                Handled = false
            };

            // This comparison uses the requested state, before any suppression. When Connected is
            // held back, the events still fire, but newState has been replaced with the unchanged
            // current state.
            bool changeConnectionState = (ConnectionState != newState);

            if (this.PreventConnectedStateChanges && (newState == SemDeviceConnectionState.Connected))
            {
                newState = this.ConnectionState;
            }
            else
            {
                this.SetConnectionState(newState);
            }

            if (changeConnectionState == true)
            {
                if (this.LogFileEnabled == true)
                {
                    this.LogConnectionState();
                }

                this.m_lastStateChangeTick = Environment.TickCount;

                EventHandler<SemDeviceConnectionStateChangingEventArgs> evc = this.ConnectionStateChanging;

                evc?.Invoke(this, ev);

                EventHandler<SemDeviceConnectionStateChangedEventArgs> evr = this.ConnectionStateChanged;

                // A changing-event subscriber that sets Handled suppresses the changed event. The
                // Disconnected handling below still runs.
                if (evr != null && (ev.Handled == false))
                {
                    evr(this, new SemDeviceConnectionStateChangedEventArgs()
                    {
                        PreviousState = oldState,
                        State = newState
                    });
                }

                if (newState == SemDeviceConnectionState.Disconnected)
                {
                    // A transition into Disconnected always stops the device, whichever event
                    // handlers ran before.
                    this.Stop(false);
                }
            }
        }

        /// <summary>
        /// Indicates if a device is a shared connection
        /// </summary>
        public bool IsConnectionShared
        {
            get
            {
                return this.m_isConnectionShared;
            }
        }

        /// <summary>
        /// Indicates if a sensor is an EQ-01
        /// </summary>
        public bool IsEQ01
        {
            get
            {
                if (SensorTypeId.HasValue)
                {
                    // A missing type ID counts as EQ-01, and so does any type ID below 1.
                    return (SensorTypeId ?? 0) < 1;
                }

                return true;
            }
        }

        /// <summary>
        /// Indicates if a device is a static connection
        /// </summary>
        public bool IsConnectionStatic
        {
            get
            {
                return this.m_isConnectionStatic;
            }
        }

        /// <summary>
        /// Retrieves the ID of the thread currently decoding received data
        /// </summary>
        private int DecodingThreadId
        {
            get
            {
                return this.m_decodingThreadId;
            }
        }

        /// <summary>
        /// Gets whether an async call to an Invoke method is required or not.
        /// </summary>
        public bool AsyncInvokeRequired
        {
            get
            {
                // Managed thread IDs are never 0, so this is false outside decoding.
                return this.DecodingThreadId == Thread.CurrentThread.ManagedThreadId;
            }
        }

        /// <summary>
        /// Gets or sets whether exceptions should be thrown when a logger exception occurs.
        /// </summary>
        public bool LogThrowExceptions
        {
            get
            {
                return this.m_logThrowExceptions;
            }
            set
            {
                this.m_logThrowExceptions = value;
            }
        }

        /// <summary>
        /// Gets or sets an ISemLogger to receive log output.
        /// </summary>
        public ISemLogger LogOutput
        {
            get
            {
                return this.m_logOutput;
            }
            set
            {
                // The previous logger is disposed before the new one is stored, and both steps
                // happen under the same lock as LogData.
                lock (this.file_lock)
                {
                    if (value != this.m_logOutput)
                    {
                        if (this.m_logOutput != null)
                        {
                            this.m_logOutput.Dispose();
                        }

                        //
                        // Force new session, regardless of what may or may not happen below
                        //
                        this.m_inMeasurement = false;

                        this.m_logOutput = value;

                        // Dump the DT message out since we know what time it is from the RTC
                        if (this.SessionInformation.IsRealTimeClockVerified != false)
                        {
                            this.LogData(SessionTimer.CreateDTMetaMessage(SessionInformation.CurrentTime));
                        }
                        else
                        {
                            // Time to update
                            this.m_inMeasurement = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Logs the data supplied to this LogOutput
        /// </summary>
        /// <param name="data">Supplies the custom data to be logged to the specified stream</param>
        /// <returns>True on success, false otherwise</returns>
        public bool LogData(string data)
        {
            return this.LogData(Encoding.ASCII.GetBytes(data));
        }

        /// <summary>
        /// Logs the data supplied to this LogOutput
        /// </summary>
        /// <param name="data">Supplies the custom data to be logged to the specified stream</param>
        /// <returns>True on success, false otherwise</returns>
        public bool LogData(byte[] data)
        {
            return this.LogData(data, 0, data.Length);
        }

        /// <summary>
        /// Logs custom data with an offset
        /// </summary>
        /// <param name="data">Supplies the data buffer</param>
        /// <param name="startOffset">Supplies the starting buffer offset position to log</param>
        /// <param name="dataLength">Supplies the amount of bytes beyond the specified starting offset</param>
        /// <returns>Returns true if able to log specified data</returns>
        public bool LogData(byte[] data, int startOffset, int dataLength)
        {
            lock (this.file_lock)
            {
                // Empty or null input is rejected and returns false. Accepted data is copied into
                // a pooled buffer and queued rather than written immediately.
                if (dataLength > 0 && null != data)
                {
                    var buffer = memoryPool.GetBuffer(dataLength);

                    buffer.AddRange(data, startOffset, dataLength);

                    this.log_queue.Enqueue(buffer);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Logs sensor data to the LogOutput
        /// </summary>
        /// <param name="data">Supplies the data buffer</param>
        /// <param name="dataIndex">Supplies the starting index</param>
        /// <param name="dataCount">Supplies the length of bytes to seek from the starting index</param>
        private void LogSensorData(byte[] data, int dataIndex, int dataCount)
        {
            // Nothing is written until a time-valid session has been flagged, so logged data
            // always carries a meaningful session time.
            if (this.m_inMeasurement == false)
            {
                return;
            }

            lock (this.file_lock)
            {
                ISemLogger logOutput = this.LogOutput;

                if (logOutput != null)
                {
                    try
                    {
                        logOutput.Write(this.SessionInformation.CurrentTime, data, dataIndex, dataCount);
                    }
                    catch (Exception e)
                    {
                        // Logger failures are swallowed unless LogThrowExceptions is set, in which
                        // case they are wrapped in a LoggingException.
                        if (this.LogThrowExceptions)
                        {
                            throw new LoggingException("Logging failed", e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets a string that corresponds with the current ConnectionState value
        /// </summary>
        /// <returns>Returns the connection state as a string</returns>
        private string connectionStateAsString()
        {
            switch (ConnectionState)
            {
                case SemDeviceConnectionState.Connected:

                    return "Connected";

                case SemDeviceConnectionState.DeviceChanged:

                    return "Device Changed";

                case SemDeviceConnectionState.Disconnected:

                    return "Disconnected";

                case SemDeviceConnectionState.Establishing:

                    return "Establishing";

            }

            return "[error retrieving state]";
        }

        /// <summary>
        /// Logs communication in relation to the radio packet stream
        /// </summary>
        /// <param name="e">Supplies the data read notification event arguments</param>
        private void LogReceivedData(SemDataReceivedEventArgs e)
        {
            if (this.LogFileEnabled == false)
            {
                return;
            }

            try
            {
                this.OpenLogFile();

                if (this.LogFileWriter == null)
                {
                    return;
                }

                // In command and transparent modes only the first 32 bytes are logged, with "..."
                // marking truncation. Other modes log the full text and a hex dump, for example
                // bytes 0x41 0x0A become "0x41 0x0A".
                if ((this.DeviceState == SemDeviceOperationState.CommandMode) || (this.DeviceState == SemDeviceOperationState.TransparentMode))
                {
                    string stString = Encoding.ASCII.GetString(e.Data, e.Offset, Math.Min(32, e.Count));

                    if (e.Count > 32)
                    {
                        stString += "...";
                    }

                    this.LogFileWriter.WriteLine("[" + DateTime.Now.ToString("yy-MM-dd HH:mm:ss") + " ByteFC {" + (this.SensorId ?? "unknown@") + "} (" + (this.ConnectionState + ")] " + stString));
                }
                else
                {
                    string srcMsg = Encoding.ASCII.GetString(e.Data, e.Offset, e.Count);

                    StringBuilder msg = new StringBuilder();

                    bool first = true;

                    for (int i = 0; i < e.Count; i++)
                    {
                        if (!first)
                        {
                            msg.Append(' ');
                        }

                        msg.Append(string.Format("0x{0:X02}", e.Data[i + e.Offset]));

                        first = false;
                    }

                    this.LogFileWriter.WriteLine("[" + DateTime.Now.ToString("yy-MM-dd HH:mm:ss") + " Str {" + (this.SensorId ?? "unknown@") + "} - " + srcMsg);
                    this.LogFileWriter.WriteLine("[" + DateTime.Now.ToString("yy-MM-dd HH:mm:ss") + " MemDmp {" + (this.SensorId ?? "unknown@") + "}  " + msg.ToString());
                }

                this.LogFileWriter.Flush();
            }
            catch
            {
                // Allow this method to receive bytes without worry of time delay
            }
        }

        /// <summary>
        /// Gets the call stack.
        /// </summary>
        /// <value>
        /// The call stack.
        /// </value>
        internal static string CallStack
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                System.Diagnostics.StackTrace frame = new System.Diagnostics.StackTrace();
                
                string methodName = string.Empty;

                // Frames 0 and 1 (this getter and its immediate caller) are skipped, and at most
                // six frames are walked. Adjacent repeats of the same method name are collapsed
                // into one entry.
                for (int i = 2; i < System.Math.Min(frame.FrameCount, 8); i++)
                {
                    var method = frame.GetFrame(i).GetMethod();

                    if (methodName != method.Name)
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append(">");
                        }

                        methodName = method.Name;

                        sb.Append(methodName);
                    }
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Saves stream data into log file
        /// </summary>
        /// <param name="messageToLog">The message to be logged in a file</param>
        internal void LogStateDataOut(string messageToLog)
        {
            this.LogStateDataOut(messageToLog, false);
        }

        /// <summary>
        /// Carries the state handed to the connection initialization callback
        /// </summary>
        private sealed partial class ConnectionInitialization
        {
            internal SemDevice device;

            internal EventHandler connectionInitialized;

            internal bool initFromUI;
        }
    }
}
