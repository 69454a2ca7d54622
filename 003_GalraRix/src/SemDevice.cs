/*
 * Wraps one sensor connection, turning the connection's state and traffic into device state,
 * license checks, cached operating mode responses and logging. The static constructor fills a
 * shared License, and each instance constructor then runs ValidateLicense and throws unless the
 * license status it sets matches the per-instance key. ProcessSensorId turns each sensor id reply
 * into a Connected, DeviceChanged or serial-number-updated event, clearing caches when the device
 * changes. Write sends bytes to the connection and first removes cached responses that a matching
 * set command makes stale, under response_lock. Stop wakes threads waiting on the response locks,
 * detaches the connection handlers, raises Disconnected and then releases any firmware
 * acknowledgement waiter.
 */
using MelbeLio.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;

namespace GalraRix
{
    /// <summary>
    /// Every SDK object is one of these.
    /// </summary>
    public sealed partial class SemDevice
    {
        /// <summary>
        /// Single-character symbols, one for each bootloader kind; they are public so callers can
        /// compare against them.
        /// </summary>
        public const string BOOTLOADER_EQ02_SYMBOL = "@";
        public const string BOOTLOADER_GG_SYMBOL = "#";
        public const string BOOTLOADER_ATMEL_SYMBOL = "$";

        /// <summary>
        /// Static, so one buffer pool is shared by every SemDevice in the process.
        /// </summary>
        private static readonly MemoryBufferPool memoryPool = new MemoryBufferPool();
        /// <summary>
        /// Static and shared by all instances, keyed by sensor id; ClearLoggingSensorID locks the
        /// dictionary itself before removing an entry because several devices can reach it at once.
        /// </summary>
        private static Dictionary<string, string> locationDictionary = new Dictionary<string, string>();
        private static int sm_value1 = 0;
        private static readonly RadioProtocolParser radioProtocolParser = new RadioProtocolParser();
        // radio state
        private           ISemConnection m_connection;
        /// <summary>
        /// Disposed and set to null by Stop, so a stopped device holds no running timer.
        /// </summary>
        private           Timer m_streamTransferTimer;
        private           int m_lastStateChangeTick;
        private           bool m_transparentMode;
        private           int m_lastDataReceivedTick;
        private           int m_lastParseTick;
        private           byte m_hsiPredictionMinutes;
        private           int m_partialMessageLength;
        private           byte[] m_joinedBuffer;
        /// <summary>
        /// Fixed 1024-byte store, made once per instance and never reallocated.
        /// </summary>
        private readonly  byte[] m_partialMessage = new byte[1024];
        private           int m_decodingThreadId;
        private           uint m_decoderChunkSize;
        private           bool m_inMeasurement;
        private           int m_blockNumber;
        private           bool m_isConnectionStatic;
        private           bool m_isConnectionShared;
        /// <summary>
        /// Stop clears this field before it signals the event, so each event is signalled once by
        /// the stop that takes it.
        /// </summary>
        private              ManualResetEvent m_playbackStopped;
        private              long m_expectedDataLength;
        private              StreamWriter LogFileWriter;
        private              bool? m_dataSubscriptionEnabled;
        private              CTE cte;
        private              int m_value1;
        internal              object ReservedState { get; set; }
        private              long m_iTotalBytesReceived = 0;



        /// <summary>
        ///  Gets the total number of bytes read by Read operations on the current object.<para/>
        ///  Primarily used for diagnostics information on nework read rate.
        /// </summary>
        public long TotalBytesReceived { get { return m_iTotalBytesReceived; } }

        /// <summary>
        /// Private setter, so callers can read the byte count but not reset it.
        /// </summary>
        private void SetTotalBytesReceived(long value) { this.m_iTotalBytesReceived = value; }
        private byte whichFailurePacket = 0xf;
        private readonly byte[] FailurePacket = new byte[256];
        private uint speedOverride = 0xffff;
        /// <summary>
        /// Stays null until SetFullDisclosureTelemetry stores a value, so null means not yet known
        /// rather than false.
        /// </summary>
        private  System.Nullable<bool> m_IsFullDisclosureTelemetry = null;
        public  System.Nullable<bool> IsFullDisclosureTelemetry { get { return m_IsFullDisclosureTelemetry; } }
        private void SetFullDisclosureTelemetry(System.Nullable<bool> value) { this.m_IsFullDisclosureTelemetry = value; }
        private SessionTimer m_session;
        public SessionTimer SessionInformation { get { return m_session; } }
        private void SetSessionInformation(SessionTimer value) { this.m_session = value; }

        public              ISemConnection Connection { get { return m_connection; } }
        /// <summary>
        /// False whenever no connection is attached, so nothing here dereferences a null
        /// connection.
        /// </summary>
        public              bool IsConnected { get { return m_connection != null ? m_connection.IsConnected : false; } }

        // state fields
        private                 int m_iDevKey;
        private                 int m_iLicStatus;
        private                 bool rseqInProgress;
        private                 bool m_integrityFaultActive;
        private                 string m_surrogateId;
        private                 bool m_overrideTime;
        /// <summary>
        /// Guards the decoding steps, which can be entered from the connection's data events.
        /// </summary>
        private readonly        object decode_lock = new object();
        private                 bool m_preventConnectedStateChanges;
        /// <summary>
        /// Emptied by Stop after the log output is disposed.
        /// </summary>
        private readonly        Queue<MemoryBuffer> log_queue = new Queue<MemoryBuffer>();
        private                 bool m_hsiResetFlag;
        private                 object file_lock = new object();
        private                 bool LogFileEnabled;
        private                 bool ParseBufferCheckEnabled;
        private                 bool m_logThrowExceptions;
        private                 ISemLogger m_logOutput;
        private                 object state_lock = new object();
        /// <summary>
        /// Operating mode tables are taken from SemOperatingModeTypeUtility; the fields refer to
        /// those shared instances, so changing their contents here would be seen by other devices
        /// too.
        /// </summary>
        private                 Dictionary<SemOperatingModeType, int> reportTable = SemOperatingModeTypeUtility.ReportTable;
        /// <summary>
        /// Keyed by the ASCII text of a command; Write looks up the bytes it sends here to find
        /// which cached reports that command makes stale.
        /// </summary>
        private                 Dictionary<string, SemOperatingModeType[]> dirtyCacheTable = SemOperatingModeTypeUtility.DirtyCacheTable;
        private                 List<SemOperatingModeType> dirtyCacheExclusionTable = SemOperatingModeTypeUtility.DirtyCacheExclusionTable;
        private                 List<SemOperatingModeType> commonReportTable = SemOperatingModeTypeUtility.CommonReportTable;
        /// <summary>
        /// Used as a monitor; Stop pulses it so threads waiting for a response wake up and return.
        /// </summary>
        private                 Queue<int> response_queue = new Queue<int>();
        private                 int m_requestedMode;
        private                 int m_completedMode;
        /// <summary>
        /// Another monitor that Stop pulses, releasing threads waiting for data.
        /// </summary>
        private                 object responses_ready_lock = new object();
        private                 int m_expectedResponseCount;
        private                 bool m_operationModeCompleteReceived;
        /// <summary>
        /// Cache of operating mode responses; null means caching is off, which is how
        /// ResponseCacheEnabled reports its value.
        /// </summary>
        private                 Dictionary<SemOperatingModeType, int[]> m_operatingModeValues;
        /// <summary>
        /// Taken whenever the response cache is read, cleared or pruned, by ClearResponseCache and
        /// Write.
        /// </summary>
        private                 object response_lock = new object();
        private                 bool m_flag6;
        private                 bool m_flag7;
        private                 bool m_flag8;
        private                 int m_value5;
        private                 uint? m_optionalValue1;
        private                 uint? m_optionalValue2;
        private                 SemSummaryInfo summaryData;
        private                 bool m_flag9;
        private                 bool m_enableSummaryData;
        private                 bool m_enableHSI;
        private                 SemMessage m_primaryECGMessage;
        private                 SemMessage m_accelerometerVerticalMessage;
        private                 SemMessage m_accelerometerLateralMessage;
        private                 SemMessage m_fastAccelerometerVerticalMessage;
        private                 SemMessage m_fastAccelerometerLateralMessage;
        private                 SemMessage m_corePillSerialNumberMessage;
        private                 SemMessage m_coreTemperatureMessage;
        private                 SemMessage m_sensorIdLSBMessage;
        private                 SemMessage m_btOverflowTimeLSBMessage;
        private                 SemMessage m_altimeterPressureMessage;
        private                 SemMessage m_predictedCoreTemperatureMessage;
        private                 SemMessage m_dermalPatchTemperatureMessage;
        private                 SemMessage m_unknownSourceTemperatureMessage;
        private                 SemMessage m_sensorTypeInformationMessage;
        private                 SemMessage m_stepCountMessage;
        private                 SemMessage m_coreTemperatureEstimateMessage;
        private                 SemMessage m_dateTimeHourMinuteMessage;
        private                 SemMessage m_dateTimeSecondDayMessage;
        private                 SemMessage m_spo2PlethMessage;
        private                 SemMessage m_thresholdReportingTypeMessage;
        private                 SemMessage m_externalBatteryRawVoltageMessage;
        private                 string SensorIdCache = null;
        private                 byte? m_sensorTypeId;
        private                 byte? m_sensorTypeVariantId;
        /// <summary>
        /// Starts as true rather than null.
        /// </summary>
        private                 bool? m_sensorTypeVariantSafeFlag = new bool?(true);
        private                 int m_lastSummaryFetchTick;
        private                 double accelerometerMultiplier = 25.6;
        private                 int m_accelerometerMessageCount;
        private                 int m_lastSyncCounter = -1;
        /// <summary>
        /// Starts at the tick count when the object is made, so two devices made at different ticks
        /// get different values.
        /// </summary>
        private                 int m_logInstance = Environment.TickCount;
        private                 SemSummaryReportingMode m_summaryReportingMode;
        private                 bool m_suppressIncompleteFirstSummaryMessage;
        private                 bool m_hsiAutoResetOnConnectionStart = true;
        private                 int m_operationModeResponseTimeout;
        private                 string m_previousSensorId;
        private                 bool m_flag13;
        private                 bool m_radioProtocolEnabled;
        /// <summary>
        /// A 256-byte buffer made once per device and kept for its lifetime.
        /// </summary>
        private readonly        MemoryBuffer m_parseBuffer = new MemoryBuffer(256);
        /// <summary>
        /// Pool that creates a new SemMessage only when none is free to reuse.
        /// </summary>
        private readonly        Pool<SemMessage> m_messagePool = new Pool<SemMessage>(() => new SemMessage());
        private                 bool m_flag15;
        public                  StringBuilder _sbBLValidator = new StringBuilder();
        private                 SemWaveformInfo dataCollector = new SemWaveformInfo();
        private                 bool m_ecgFrameDropped;
        /// <summary>
        /// Starts at -1, before any ECG sequence number has been stored.
        /// </summary>
        private                 int m_lastECGSequenceNumber = -1;
        private                 bool m_flag17;
        private                 bool m_summaryBlockOpen;
        private                 IndicationType? m_lastIndication;
        private                 IndicationType[] m_indications;
        private                 bool summaryDataGenerated;
        private                 bool pWIReportingPending;
        private                 bool hsiReportingPending;

        private FirmwareInfo m_firmware;
        public FirmwareInfo Firmware { get { return m_firmware; } set { m_firmware = value; } }

        #region Device State

        /// <summary>
        /// Works out the operation state from the connection each time it is read, rather than from
        /// a stored value.
        /// </summary>
        public SemDeviceOperationState DeviceState
        {
            get
            {
                // With no connection, or one that is not connected, the device is Offline whatever
                // the other fields hold.
                if (IsConnected == false) return SemDeviceOperationState.Offline;

                // A connection that does not offer file transfer operations can only be in command
                // mode.
                ISemFileTransferOperations operations = m_connection as ISemFileTransferOperations;
                if (operations == null)
                {
                    return SemDeviceOperationState.CommandMode; // command mode
                }
                switch (operations.TransferMode)
                {
                    case SemFileTransferOperationMode.Command:
                        // Command transfer mode is split again by m_transparentMode, so one
                        // connection mode maps to two device states.
                        if (m_transparentMode == false) return SemDeviceOperationState.CommandMode;
                        else return SemDeviceOperationState.TransparentMode;
                    case SemFileTransferOperationMode.FileTransfer:
                        return SemDeviceOperationState.FileTransferMode;
                    // Both firmware transfer variants map to the same FirmwareTransferMode state.
                    case SemFileTransferOperationMode.FirmwareTransfer01:
                        return SemDeviceOperationState.FirmwareTransferMode;
                    case SemFileTransferOperationMode.FirmwareTransfer02:
                        return SemDeviceOperationState.FirmwareTransferMode;
                }
                // A transfer mode not listed in the switch is reported as Offline.
                return SemDeviceOperationState.Offline; // unknown
            }
        }

        #endregion

        /// <summary>
        /// Runs once per process before the first SemDevice is used, so every instance shares this
        /// License object.
        /// </summary>
        static SemDevice()
        {
            License = new SDKLicense();
            // The application name is the file name of the current process's main module.
            License.ApplicationName = Process.GetCurrentProcess().MainModule.ModuleName;
            License.DeveloperName = Resources.developer_name;
            // Starts with no license code; with an empty code ValidateLicense has no block to
            // decrypt and sets no status.
            License.LicenseCode = string.Empty;
        }

        /// <summary>
        /// Constructs a new SemDevice object.
        /// </summary>
        public SemDevice()
        {
            // Random key for this instance; ValidateLicense must set m_iLicStatus to exactly twice
            // this value for the constructor to finish.
            m_iDevKey = new Random().Next();
            summaryData = new SemSummaryInfo();
            // Every new device starts Disconnected, before any connection is attached.
            SetConnectionState(SemDeviceConnectionState.Disconnected);
            EnableSummaryData = false;

            // Must run before the check at the end of the constructor, which compares the status
            // it sets.
            ValidateLicense();

            // Defaults in milliseconds for the operating mode response wait and the connection
            // lock wait.
            OperationModeResponseTimeout = 1000;
            DefaultConnectionLockTimeout = 1000; // 1 second by default.

            m_session = new SessionTimer();
            // Enabling creates an empty response cache dictionary.
            ResponseCacheEnabled = true; // enabled by default
            SummaryReportingMode = SemSummaryReportingMode.OnECGHeartRate; // default to heart rate summary reporting
            SuppressIncompleteFirstSummaryMessage = true;

            // Any failed step in ValidateLicense leaves the status unequal to twice the key, so
            // construction fails here with BadLicenseException.
            if (m_iLicStatus != m_iDevKey * 2)
            {
                throw new BadLicenseException(); // wrong license
            }
        }

        #region Connection State

        /// <summary>
        /// Changed only through SetConnectionState, so outside code can read it but not set it.
        /// </summary>
        private SemDeviceConnectionState m_connectionState;
        /// <summary>
        /// Gets the connection state of the radio.
        /// </summary>
        public SemDeviceConnectionState ConnectionState { get { return m_connectionState; } }
        private void SetConnectionState(SemDeviceConnectionState value) { this.m_connectionState = value; }
        #endregion

        #region Events for Connection State Changing

        /// <summary>
        /// Public events for callers; the internal events below them are for the SDK's own
        /// lifecycle steps.
        /// </summary>
        public event            EventHandler<SemDeviceConnectionStateChangedEventArgs> ConnectionStateChanged;
        public event            EventHandler<SemDeviceSerialNumberUpdatedEventArgs> SerialNumberUpdated;

        // semdevice lifecycle events:
        internal event EventHandler ConnectionInitialized;
        internal event EventHandler<SemDeviceConnectionStateChangingEventArgs>  ConnectionStateChanging;
        internal event EventHandler<SemDeviceConnectionInitializingEventArgs> ConnectionInitializing;

        public event EventHandler<SemIdleConnectionEventArgs> ConnectionIdle;
        public event EventHandler<SemDeviceDataBlockEventArgs> DataBlockReceived;

        #endregion

        /// <summary>
        /// Static, so one license covers all instances; only code inside this assembly can replace
        /// it.
        /// </summary>
        public static SDKLicense License { get; internal set; }

        /// <summary>
        /// Shared counter, changed only through Interlocked in NextSurrogateNumber.
        /// </summary>
        private static int sm_lastSurrogateNumber = 0;

        /// <summary>
        /// Decrypts License.LicenseCode with the public key in the resources, checks its fields,
        /// and on success sets m_iLicStatus to twice m_iDevKey; every failure just returns and
        /// leaves the status unset.
        /// </summary>
        private void ValidateLicense()
        {
            // A zero key is replaced, since twice zero would equal the unset status of zero.
            if (this.m_iDevKey == 0)
            {
                this.m_iDevKey = new Random().Next();
            }

            int keySize = 1024;
            RSAEncryption rSAEncryption = new RSAEncryption();
            try
            {
                rSAEncryption.LoadPublicFromXmlString(Resources.pk);
                // Length in characters of one Base64 block for a 1024-bit key: 1024 / 8 = 128
                // bytes, 128 % 3 = 2, so 128 / 3 * 4 + 4 = 42 * 4 + 4 = 172 characters.
                int blockSize = keySize / 8 % 3 != 0 ? keySize / 8 / 3 * 4 + 4 : keySize / 8 / 3 * 4;
                // Whole blocks only: a 344-character code gives two blocks, and a tail shorter
                // than 172 characters is ignored.
                int num = License.LicenseCode.Length / blockSize;
                List<byte> list = new List<byte>();
                for (int i = 0; i < num; i++)
                {
                    // Each block is Base64-decoded, decrypted with the public key, and its bytes
                    // appended in order to form one plain text.
                    byte[] bytes = Convert.FromBase64String(License.LicenseCode.Substring(blockSize * i, blockSize));
                    byte[] array = rSAEncryption.PublicDecryption(bytes);
                    list.AddRange(array);
                }

                // The plain text is read as UTF-8 and split on commas into fields.
                string text = Encoding.UTF8.GetString(list.ToArray());
                string[] array2 = text.Split(new char[]
                {
                    ','
                });
                // Needs at least four fields, and field 2 must equal the license_version resource;
                // otherwise nothing is set.
                if (array2.Length >= 4 && array2[2] == MelbeLio.Properties.Resources.license_version)
                {
                    // Fields 0 and 1 are the highest allowed major and minor version; a field that
                    // is not a number makes int.Parse throw, which the catch below swallows.
                    int num2 = int.Parse(array2[0]);
                    int num3 = int.Parse(array2[1]);
                    Version version = typeof(SemDevice).Assembly.GetName().Version;
                    // Example: license 2,5 with assembly 2.3 passes (2 <= 2, 3 <= 5); license 2,0
                    // with assembly 1.9 passes because 1 < 2 even though 9 > 0; assembly 3.0
                    // fails. Field 3 must also compare equal to the developer name.
                    if (version.Major <= num2 &&
                        (version.Minor <= num3 || version.Major < num2) &&
                        array2[3].CompareTo(License.DeveloperName) == 0)
                    {
                        // The status the constructor checks for.
                        this.m_iLicStatus = m_iDevKey * 2;
                        if (array2.Length > 4)
                        {
                            // An optional fifth field is kept on the license as the extension
                            // code.
                            License.ExtensionCode = array2[4];
                            // When HSI is enabled, the extension code must validate against the
                            // HSI extension resource.
                            if (EnableHSI)
                            {
                                if (!License.ValidateExtension(MelbeLio.Properties.Resources.hsiextension))
                                {
                                    // Doubling leaves the status at four times the key, so the
                                    // constructor's check fails.
                                    this.m_iLicStatus *= 2;
                                }
                            }
                        }
                    }
                }

                // Returning without setting the status is how every failed check is reported.
                return;
            }
            catch
            {
                // Decoding, decryption and parse errors all end here silently; the constructor's
                // status check then throws.
                return;
            }
            finally
            {
                ((IDisposable)rSAEncryption).Dispose();
            }
        }

        /// <summary>
        /// returns a threadsafe incrementing integer value
        /// </summary>
        /// <returns>0 to infinite</returns>
        private static int NextSurrogateNumber()
        {
            // Interlocked keeps concurrent callers from getting the same number; the first call
            // returns 1.
            return Interlocked.Increment(ref sm_lastSurrogateNumber);
        }

        /// <summary>
        /// Stores the newly reported sensor id and picks the connection state to raise by comparing
        /// it with the previous id.
        /// </summary>
        private void ProcessSensorId(SensorIdEventArgs response)
        {
            var existingSerialNumber = this.SensorIdCache;
            this.SensorIdCache = response.SensorId; //save the new returned value

            ClearLoggingSensorID(null);

            SemSummaryInfo summaryInfo = this.summaryData;
            if (EnableSummaryData && summaryInfo != null)
            {
                summaryInfo.SensorId = response.SensorId;
            }

            // No earlier id means this is the first id on the connection, so the device becomes
            // Connected.
            if (existingSerialNumber == null)
            {
                // new connection
                this.onDeviceConnectionStateChanged(SemDeviceConnectionState.Connected);
            }
            else if (existingSerialNumber != this.SensorIdCache)
            {
                // new device
                if (this.rseqInProgress == false)
                {
                    this.ClearLoggingSensorID(existingSerialNumber);
                    ClearResponseCache();
                    this.onDeviceConnectionStateChanged(SemDeviceConnectionState.DeviceChanged);
                }
                else
                {
                    // Inside a reset session a new id is a serial number update of the same
                    // device, so the flag is cleared, SerialNumberUpdated carries both ids, and
                    // the state stays Connected.
                    this.rseqInProgress = false;
                    this.SerialNumberUpdated?.Invoke(this, new SemDeviceSerialNumberUpdatedEventArgs() { SensorId = this.SensorIdCache, PreviousSensorId = existingSerialNumber });
                    this.onDeviceConnectionStateChanged(SemDeviceConnectionState.Connected);
                }
            }
            else
            {
                // The same id again leaves the cache alone and raises Connected.
                this.onDeviceConnectionStateChanged(SemDeviceConnectionState.Connected);
            }
        }

        /// <summary>
        /// Closes the radio connection(s) and releases memory. Does nothing otherwise.  Safe to call multiple times.
        /// </summary>
        public void Stop()
        {
            Stop(true);
        }

        /// <summary>
        /// Stops all SEM operations
        /// </summary>
        public void Stop(bool closeConnection)
        {
            // A device that never had a connection has nothing to stop.
            if (m_connection == null)
            {
                return;
            }

            // Subscription is turned off first, before timers and handlers are taken down.
            this.EnableDataSubscription = false;

            // The HSI handlers are detached so a stopped device no longer reacts to cte events.
            if (this.cte?.OnStateChanged != null)
            {
                this.cte.OnStateChanged -= this.OnHSIStateReset;
            }

            if (this.cte?.OnCTEResetTemperature != null)
            {
                this.cte.OnCTEResetTemperature -= this.OnCTEResetTemperatureThresholdChanged;
            }

            if (m_streamTransferTimer != null)
            {
                m_streamTransferTimer.Dispose();
                m_streamTransferTimer = null;
            }
            // PulseAll wakes every thread waiting on the response queue so it can see the stop and
            // leave.
            lock (response_queue)
            {
                Monitor.PulseAll(response_queue);
            }

            // Prematurely exit any convers() calls.
            lock (responses_ready_lock)
            {
                Monitor.PulseAll(responses_ready_lock); // Prematurely exit any waitForData() calls.
            }
            // With closeConnection false the connection stays open, but its data and close
            // handlers are still detached below.
            if (closeConnection) { LogStateDataOut("-Operation Completed", true); m_connection.Close(); }

            // Taken under file_lock so log output is not disposed while another thread writes to
            // it.
            lock (file_lock)
            {
                if (LogOutput != null) LogOutput.Dispose();
                LogOutput = null;
            }

            log_queue.Clear();

            // Detaching these handlers stops further data and close events reaching this device.
            m_connection.DataReceived -= new EventHandler<SemDataReceivedEventArgs>(Port_DataReceived);
            m_connection.ConnectionClosed -= Port_Disconnected;

            // Raised after queues and handlers are cleared, so listeners see a
            // fully stopped device.
            onDeviceConnectionStateChanged(SemDeviceConnectionState.Disconnected);

            // Errors while closing the log file are ignored so they cannot stop the rest of Stop.
            try { if (LogFileWriter != null) { LogFileWriter.Dispose(); LogFileWriter = null; } }
            catch { }

            // Copied to a local so the field can be cleared before the event is set.
            ManualResetEvent ack = m_playbackStopped;
            if (ack != null)
            {
                // Release anyone waiting on a firmware-transfer acknowledgement only once the stop
                // is complete, and drop the field first, so a waiter that starts again at once
                // gets a device this stop no longer touches.
                m_playbackStopped = null;
                ack.Set();
            }
        }

        /// <summary>
        /// Place the Sem into repower mode
        /// </summary>
        /// <param name="softRestartOnly"></param>
        public void Reboot(bool softRestartOnly)
        {
            // True asks for a soft restart, false for a full restart.
            this.SetOperatingMode(softRestartOnly ? SemOperatingModeType.SoftRestart : SemOperatingModeType.Restart);
        }

        internal bool IsValidSerialNumberRange(string SN)
        {
            int num = 0;
            // Both bounds are exclusive and the text must parse as an int: "109001" passes,
            // "109000" and "5300000" fail, and "ABC" fails.
            return int.TryParse(SN, out num) && (num > 109000 && num < 5300000);
        }

        /// <summary>
        /// Gets or sets the core pill serial number whose readings are stored; null or 0 takes every pill.
        /// </summary>
        public uint? CorePillFilterId { get; set; }

        /// <summary>
        /// Gets or sets the core pill serial number the HSI algorithm is reset to.
        /// </summary>
        public uint? HSICorePillFilterId { get; set; }

        /// <summary>
        /// Gets or sets whether the heart rate is ignored while the sensor reports unclean mode.
        /// </summary>
        public bool IgnoreHeartRateInUncleanMode { get; set; }

        /// <summary>
        /// Gets or sets whether EDR alerts are left out of the summary alarms.
        /// </summary>
        public bool IgnoreEDRAlerts { get; set; }

        /// <summary>
        /// Gets or sets whether the user panic alarm stays set after a summary report.
        /// </summary>
        public bool LatchUserPanicAlarm { get; set; }

        /// <summary>
        /// Gets or sets the time in milliseconds a connection lock is waited for.
        /// </summary>
        public int DefaultConnectionLockTimeout { get; set; }

        /// <summary>
        /// Gets or sets whether operating mode responses are cached.
        /// </summary>
        public bool ResponseCacheEnabled
        {
            // Enabling keeps an existing dictionary with its entries; disabling sets it to null
            // and drops them all.
            get { return m_operatingModeValues != null; }
            set { m_operatingModeValues = value ? (m_operatingModeValues ?? new Dictionary<SemOperatingModeType, int[]>()) : null; }
        }

        /// <summary>
        /// Empties the operating mode response cache.
        /// </summary>
        public void ClearResponseCache()
        {
            lock (response_lock)
            {
                // Does nothing when caching is off.
                m_operatingModeValues?.Clear();
            }
        }

        /// <summary>
        /// Clears the user panic alarm of the summary.
        /// </summary>
        public void ClearUserPanicAlarm()
        {
            // Nothing happens when there is no summary data.
            summaryData?.Alarms.ClearPanicAlarm();
        }

        /// <summary>
        /// Forgets the log location kept for a sensor; null forgets none.
        /// </summary>
        private void ClearLoggingSensorID(string sensorId)
        {
            // A null id leaves the shared dictionary untouched.
            if (sensorId == null)
            {
                return;
            }

            lock (locationDictionary)
            {
                locationDictionary.Remove(sensorId);
            }
        }

        /// <summary>
        /// Locks the connection for a command exchange.
        /// </summary>
        private bool Lock()
        {
            // Returns false without trying when no connection is attached.
            return m_connection != null && m_connection.Lock();
        }

        /// <summary>
        /// Releases the connection lock.
        /// </summary>
        private void Unlock()
        {
            m_connection?.Unlock();
        }

        /// <summary>
        /// Writes bytes to the connection; a set command first drops the cached reports it makes stale.
        /// </summary>
        public bool Write(byte[] data)
        {
            SemOperatingModeType[] staleReports;
            // The bytes are read as ASCII and looked up as a command; for a match, every report it
            // lists is removed from the cache under response_lock, even if no connection is
            // attached.
            if (dirtyCacheTable.TryGetValue(Encoding.ASCII.GetString(data), out staleReports))
            {
                lock (response_lock)
                {
                    foreach (SemOperatingModeType report in staleReports)
                        m_operatingModeValues?.Remove(report);
                }
            }
            // The write result is false when there is no connection.
            return m_connection != null && m_connection.Write(data);
        }

        /// <summary>
        /// Writes text to the connection.
        /// </summary>
        public bool Write(string data)
        {
            // Text is passed on directly, without the stale-report check that the byte overload
            // does.
            return m_connection != null && m_connection.Write(data);
        }

        /// <summary>
        /// Writes one message of the given type and value to the connection.
        /// </summary>
        public bool Write(char messageType, uint data)
        {
            return Write(SemUtility.EncodeMessageData(messageType, data));
        }

        /// <summary>
        /// Writes a line of text to the connection.
        /// </summary>
        public bool WriteLine(string data)
        {
            // Ends the line with a carriage return only.
            return Write(data + "\r");
        }

        /// <summary>
        /// Reads the sensor's real time clock, from the session clock when it is verified.
        /// </summary>
        public DateTime? GetRealTimeClock()
        {
            // False is passed to the overload with the flag, which
            // ConnectionInitialization.InitializeClock calls with true.
            return GetRealTimeClock(false);
        }

        /// <summary>
        /// The prefix of request and response log lines.
        /// </summary>
        private string GetLogPrefix(string sensorId, int instance)
        {
            // Example: sensorId null and instance 7 give "[unknown@#7]".
            return "[" + (sensorId ?? "unknown@") + "#" + instance + "]";
        }

        /// <summary>
        /// Saves a state message into the debug output, with the time when asked.
        /// </summary>
        internal void LogStateDataOut(string messageToLog, bool addTimeStamp)
        {
            // The timestamp uses yy-MM-dd HH:mm:ss followed by a space, and is left out when
            // addTimeStamp is false.
            DebugOutputFilter.Log(DebugOutputFilter.SemDeviceGeneral, (addTimeStamp ? DateTime.Now.ToString("yy-MM-dd HH:mm:ss ") : string.Empty) + messageToLog);
        }

        /// <summary>
        /// Saves raw data into the debug output.
        /// </summary>
        internal void LogStateDataOut(byte[] data)
        {
            // Logs the whole array, from index 0 to its length.
            DebugOutputFilter.Log(DebugOutputFilter.SemDeviceGeneral, data, 0, data.Length);
        }

        /// <summary>
        /// Opens the radio message log file when it is not open yet.
        /// </summary>
        private void OpenLogFile()
        {
            if (LogFileWriter == null)
            {
                // One file per process in the temp folder, opened for appending, so devices in the
                // same process write to the same file name and earlier runs with the same process
                // id are kept.
                LogFileWriter = new StreamWriter(Path.Combine(Path.GetTempPath(), "GalraRix_" + Process.GetCurrentProcess().Id + ".log"), true);
            }
        }

        /// <summary>
        /// Writes the new connection state to the radio message log file.
        /// </summary>
        private void LogConnectionState()
        {
            try
            {
                OpenLogFile();
                // Writes the time, the sensor id or "unknown@", and the state text, then flushes
                // so the line is on disk at once.
                LogFileWriter.WriteLine("[" + DateTime.Now.ToString("yy-MM-dd HH:mm:ss") + " State {" + (SensorId ?? "unknown@") + "} " + connectionStateAsString());
                LogFileWriter.Flush();
            }
            catch
            {
                // Logging never stops a state change.
            }
        }

        private sealed partial class ConnectionInitialization
        {
            /// <summary>
            /// Reads the sensor's clock so the session clock is verified, after locking the session
            /// to the computer's time when a clock setting is asked for, then raises the completion handler.
            /// </summary>
            internal void InitializeClock(object state)
            {
                // The state argument must be a SetRealTimeClock value; any value other than None
                // locks the session to the computer's time before the clock is read.
                if ((SetRealTimeClock)state != SetRealTimeClock.None)
                {
                    device.SetOverrideTimeToCurrent(true);
                }

                // The completion handler is raised only after the clock read returns.
                device.GetRealTimeClock(true);
                connectionInitialized?.Invoke(device, new EventArgs());
            }
        }

        #region rseq [reset session] related state
        /// <summary>
        /// Read-only view of the surrogate id used for the reset session state.
        /// </summary>
        internal string SurrogateId { get { return this.m_surrogateId; } }
        #endregion
    }
}
