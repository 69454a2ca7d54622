/*
 * Manages USB serial dongle sessions from one poll thread, which Start starts and Terminate stops.
 * Each pass drops expired retry marks, waits, opens sessions for attached ports that pass the
 * accept and reject lists, and closes sessions whose ports vanished or were filtered out. It then
 * lets connected sessions try to acquire sensors. Sessions, retry marks, the sensor list and
 * diagnostics each have their own lock, and sessions call back into the manager to pick sensors,
 * report diagnostics and add connections. Discovery runs on the least loaded connected session,
 * and its results are passed on as events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using App.Interop;
using GalraRix;

namespace Lanratia.DongleExtension {
    /// <summary>
    /// The only instance is reached through Instance, since the constructor is private. Sessions
    /// are keyed by port name. A port is marked in retryTimes when a session for it is created, so
    /// the poll loop does not try that port again until PollRetryFrequency milliseconds have
    /// passed.
    /// </summary>
    public sealed class LanratiaDongleManager : SemConnectionManager {
        public override void Terminate() {
            Log(StringTable.GetString(-1843112006));

            // Setting the flag under pollLock and pulsing wakes a poll loop waiting in
            // Monitor.Wait at once, so the loop sees terminating instead of sleeping out
            // PollFrequency. The thread is not joined here; its close-down disconnects the
            // sessions.
            lock (pollLock) {
                terminating = true;

                Monitor.PulseAll(pollLock);
            }

            Log(StringTable.GetString(-1843111971));
        }

        /// <summary>
        /// Only a change into Disconnected from another state counts as a close; a repeated
        /// Disconnected report is ignored.
        /// </summary>
        private void OnSessionStateChanged(object sender, WrapDeviceConnectionStateChangedEventArgs e) {
            this.Log(StringTable.GetString(-1843111945) + e.State);
            if (e.PreviousState != SemDeviceConnectionState.Disconnected && e.State == SemDeviceConnectionState.Disconnected) {
                this.OnSessionClosed(sender, e);
            }
        }

        /// <summary>
        /// Open sessions keyed by port name; every access locks on this dictionary.
        /// </summary>
        private readonly Dictionary<string, SensorSession> sessions;
        /// <summary>
        /// Maps a port name to Environment.TickCount at its first open attempt; the dictionary is
        /// also its own lock.
        /// </summary>
        private readonly Dictionary<string, int> retryTimes;

        /// <summary>
        /// Counts, under the sessions lock, only sessions whose device state is Connected, not
        /// every session held.
        /// </summary>
        public int ConnectedIWrapDeviceCount {
            get {
                lock (this.sessions) {
                    return (from entry in this.sessions
                            where entry.Value.GetDeviceState() == SemDeviceConnectionState.Connected
                            select entry).Count();
                }
            }
        }

        private Thread pollThread;

        /// <summary>
        /// Volatile, so the poll thread sees a Terminate or Start from another thread without
        /// taking pollLock.
        /// </summary>
        private volatile bool terminating;
        /// <summary>
        /// Guards the poll step and is the monitor Terminate pulses to cut the wait short.
        /// </summary>
        private object pollLock;
        /// <summary>
        /// Last acquisition result logged by the poll loop, so that only changes are logged.
        /// </summary>
        private bool sensorAcquired;
        /// <summary>
        /// Sensors that sessions may be given. ReplaceBluetoothConnectableDevices swaps the whole
        /// list, and the poll loop and NextAvailableSensor read it under sensorLock.
        /// </summary>
        private IList<LanratiaBluetoothSensorInfo> sensors;

        /// <summary>
        /// The poll loop uses this only when both port lists are empty; Reject then opens no port
        /// at all.
        /// </summary>
        public SemConnectionAcceptancePolicy DefaultAcceptancePolicy {
            get {
                return this.defaultAcceptancePolicy;
            }
            set { this.defaultAcceptancePolicy = value; }
        }

        private SemConnectionAcceptancePolicy defaultAcceptancePolicy;

        /// <summary>
        /// An empty list admits every port, and a non-empty one admits only the names it holds. The
        /// list object itself is returned, so callers change filtering by editing it.
        /// </summary>
        public List<string> AcceptedPorts {
            get {
                return this.acceptedPorts;
            }
        }

        private void SetAcceptedPorts(List<string> ports) {
            this.acceptedPorts = ports;
        }

        /// <summary>
        /// A port in a non-empty reject list is skipped, and its session is closed on the next
        /// pass, even if the port is also accepted.
        /// </summary>
        public List<string> RejectedPorts {
            get {
                return this.rejectedPorts;
            }
        }

        private void SetRejectedPorts(List<string> ports) {
            this.rejectedPorts = ports;
        }

        private List<string> acceptedPorts;
        private List<string> rejectedPorts;

        /// <summary>
        /// Milliseconds the poll loop waits between passes.
        /// </summary>
        private int pollFrequency;
        /// <summary>
        /// Milliseconds a port stays marked as attempted before the loop may open it again.
        /// </summary>
        private int pollRetryFrequency;
        /// <summary>
        /// Round-robin position in sensors for NextAvailableSensor; it is wrapped by the list size
        /// when read.
        /// </summary>
        private int nextSensorIndex;
        private object sensorLock;

        private static LanratiaDongleManager instance;

        /// <summary>
        /// The license check runs before any field is set. The defaults are a 5000 ms poll wait, a
        /// 5000 ms retry window and the Reject policy.
        /// </summary>
        private LanratiaDongleManager(int pollFrequency = 5000, SemConnectionAcceptancePolicy defaultPolicy = SemConnectionAcceptancePolicy.Reject) {
            if (!SemDevice.License.ValidateExtension(StringTable.GetString(-1843112162))) {
                throw new BadLicenseException(StringTable.GetString(-1843112183));
            }

            this.DefaultAcceptancePolicy = defaultPolicy;
            this.PollFrequency = pollFrequency;
            this.PollRetryFrequency = 5000;
            this.sensors = new List<LanratiaBluetoothSensorInfo>();
            this.sensorLock = new object();
            this.pollLock = new object();

            this.sessions = new Dictionary<string, SensorSession>();
            this.retryTimes = new Dictionary<string, int>();

            this.SetAcceptedPorts(new List<string>());
            this.SetRejectedPorts(new List<string>());
        }

        public int PollFrequency {
            get {
                return this.pollFrequency;
            }
            set { this.pollFrequency = value; }
        }

        public int PollRetryFrequency {
            get {
                return this.pollRetryFrequency;
            }
            set { this.pollRetryFrequency = value; }
        }

        /// <summary>
        /// The first read builds the instance with the constructor defaults. A failed license check
        /// surfaces as a BadLicenseException from this getter, and since instance stays null the
        /// next read tries again.
        /// </summary>
        public static LanratiaDongleManager Instance {
            get {
                if (LanratiaDongleManager.instance == null) {
                    LanratiaDongleManager.instance = new LanratiaDongleManager();
                }

                return LanratiaDongleManager.instance;
            }
        }

        /// <summary>
        /// Returns early while a poll thread runs that Terminate has not stopped. After Terminate,
        /// Start waits for the stopped thread to finish its close-down, so it cannot see
        /// terminating cleared and poll on beside the new one. IsBackground is false, so the
        /// process waits for the loop to end.
        /// </summary>
        public override void Start() {
            if (this.pollThread != null) {
                if (!this.terminating) return;
                this.pollThread.Join();
            }

            this.terminating = false;

            this.pollThread = new Thread(this.PollPorts);
            this.pollThread.IsBackground = false;
            this.pollThread.Start();
        }

        /// <summary>
        /// Runs on the poll thread until terminating is set. An exception in one pass is logged and
        /// the next pass starts; the outer catch logs a failure of the close-down after the loop.
        /// </summary>
        private void PollPorts() {
            try {
                // Shared empty list used when nothing should be opened or the device list comes
                // back null; nothing is ever added to it.
                List<string> noPorts = new List<string>();
                // The first pass skips the wait, so sessions open right after Start.
                bool firstPass = true;

                while (!this.terminating) {
                    try {
                        Dictionary<string, int> retryLock = this.retryTimes;
                        bool retryLockTaken = false;
                        try {
                            Monitor.Enter(retryLock, ref retryLockTaken);

                            // Keys are copied first because entries are removed while looping.
                            // Example with the 5000 ms window: a port marked at tick 10000 is kept
                            // at tick 14000 and dropped at tick 15500, so that pass may open it
                            // again.
                            string[] attemptedPorts = (from attempt in this.retryTimes
                                select attempt.Key).ToArray();

                            foreach (string attemptedPort in attemptedPorts) {
                                if (Environment.TickCount - this.retryTimes[attemptedPort] > this.PollRetryFrequency) {
                                    this.retryTimes.Remove(attemptedPort);
                                }
                            }
                        }
                        finally {
                            if (retryLockTaken) {
                                Monitor.Exit(retryLock);
                            }
                        }

                        bool anySessionConnected = false;
                        bool sensorAcquiredNow = false;

                        object pollLockObject = this.pollLock;
                        bool pollLockTaken = false;
                        try {
                            Monitor.Enter(pollLockObject, ref pollLockTaken);
                            if (!firstPass) {
                                Monitor.Wait(this.pollLock, PollFrequency);
                            }

                            // When there are no accept or reject lists the policy alone decides:
                            // Accept takes every port, Reject none, so the device list is not
                            // queried and the empty list then also causes every open session
                            // to be closed below.
                            bool rejectAll = this.AcceptedPorts.Count == 0 && this.RejectedPorts.Count == 0 && this.DefaultAcceptancePolicy == SemConnectionAcceptancePolicy.Reject;

                            firstPass = false;

                            // When Terminate woke the wait, listing, opening and closing are
                            // skipped. Connected sessions still run their acquisition step below,
                            // and the loop ends after this pass.
                            if (!this.terminating) {
                                try {
                                    IList<string> ports = rejectAll ? noPorts : (SiUsbSerialPort.ListDeviceNames() ?? noPorts);
                                    foreach (string port in ports) {
                                        if (port == null) continue;

                                        // && binds tighter than ||, so a port is skipped when a
                                        // non-empty accept list lacks it or a non-empty reject
                                        // list holds it.
                                        if (this.AcceptedPorts.Count > 0 && !this.AcceptedPorts.Contains(port) || this.RejectedPorts.Count > 0 && this.RejectedPorts.Contains(port)) {
                                            continue;
                                        }

                                        lock (this.retryTimes) {
                                            // A port marked within the retry window is skipped,
                                            // whether its last attempt failed or a session for it
                                            // is open.
                                            if (this.retryTimes.ContainsKey(port)) continue;
                                        }

                                        // The device number is the port's index in the list
                                        // from ListDeviceNames, which is what SI_Open takes, so
                                        // skipped, filtered or retried ports keep their index.
                                        this.OpenPort((uint)ports.IndexOf(port), port);
                                    }

                                    // Session keys are copied under the lock, and each ClosePort
                                    // call then takes the lock again by itself.
                                    List<string> openPorts = new List<string>();

                                    lock (this.sessions) {
                                        foreach (KeyValuePair<string, SensorSession> entry in this.sessions) {
                                            openPorts.Add(entry.Key);
                                        }
                                    }

                                    // A session is closed and removed when its port is no longer
                                    // listed, is now rejected, or is missing from a non-empty
                                    // accept list.
                                    foreach (string openPort in openPorts) {
                                        if (!ports.Contains(openPort)) {
                                            this.ClosePort(openPort, true);
                                        } else if (this.RejectedPorts.Count > 0 && this.RejectedPorts.Contains(openPort)) {
                                            this.ClosePort(openPort, true);
                                        } else if (this.AcceptedPorts.Count > 0 && !this.AcceptedPorts.Contains(openPort)) {
                                            this.ClosePort(openPort, true);
                                        } else {
                                            var matches = from candidate in ports where candidate == openPort select true;
                                            if (matches == null || matches.Count() == 0) {
                                                this.ClosePort(openPort, true);
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex) {
                                    // A failure in listing, opening or closing is logged, and the
                                    // pass goes on to sensor acquisition and diagnostics.
                                    DebugOutputFilter.Log(DebugOutputFilter.IWrapDeviceConnection, StringTable.GetString(-1843112424) + ex.Message + StringTable.GetString(-1843112442));
                                }
                            }

                            // Connected sessions are visited in order of fewest connections, so
                            // the least loaded dongle gets the first chance to acquire a sensor.
                            // Every connected session is still visited, because |= does not
                            // short-circuit. They are copied under the sessions lock, as a session
                            // that closes removes itself from its own thread.
                            SensorSession[] connectedSessions;
                            lock (this.sessions) {
                                connectedSessions = this.sessions.Where(pair => pair.Value.GetDeviceState() == SemDeviceConnectionState.Connected).OrderBy(pair => pair.Value.GetConnectionCount()).Select(pair => pair.Value).ToArray();
                            }

                            foreach (SensorSession session in connectedSessions) {
                                sensorAcquiredNow |= session.TryAcquireSensor();
                                anySessionConnected = true;
                            }
                        }
                        finally {
                            if (pollLockTaken) {
                                Monitor.Exit(pollLockObject);
                            }
                        }

                        DebugOutputFilter.Log(DebugOutputFilter.IWrapDeviceConnection && this.terminating, StringTable.GetString(-1843112387));

                        // Diagnostics are refreshed per named sensor from this pass's results,
                        // under sensorLock with the diagnostics lock taken inside it.
                        object sensorLockObject = this.sensorLock;
                        bool sensorLockTaken = false;
                        try {
                            Monitor.Enter(sensorLockObject, ref sensorLockTaken);
                            foreach (LanratiaBluetoothSensorInfo sensor in this.sensors) {
                                if (sensor == null || sensor.Name == null) continue;
                                DiagnosticsEntry diagnostic;
                                bool known;
                                lock (this.diagnostics) {
                                    known = this.diagnostics.TryGetValue(sensor.Name, out diagnostic);
                                }

                                if (known) {
                                    var status = diagnostic.Status;
                                    if (status != SemConnectionDiagnosticsStatus.Unknown) {
                                        if (status == SemConnectionDiagnosticsStatus.ConnectionServiceFauled || status == SemConnectionDiagnosticsStatus.DeviceConnectionFailed) {
                                            // A failure status falls back to Unknown once the
                                            // minutes part of the time since its last change is
                                            // above zero: 90 seconds gives 1 and resets it, while
                                            // 40 seconds gives 0 and keeps it. Statuses other than
                                            // Unknown and these two failures are left as they are.
                                            if ((DateTime.Now - diagnostic.LastChangedAt).Minutes > 0) {
                                                this.SetDiagnostic(sensor.Name, SemConnectionDiagnosticsStatus.Unknown, StringTable.GetString(-1843112354));
                                            }
                                        }
                                    } else if (!anySessionConnected) {
                                        // An Unknown entry is rewritten every pass with a message
                                        // chosen by the pass: no session connected, a sensor
                                        // acquired, or sessions connected but none acquired. Each
                                        // rewrite fires a status event and stamps a new time.
                                        this.SetDiagnostic(sensor.Name, SemConnectionDiagnosticsStatus.Unknown, StringTable.GetString(-1843112334));
                                    } else if (sensorAcquiredNow) {
                                        this.SetDiagnostic(sensor.Name, SemConnectionDiagnosticsStatus.Unknown, StringTable.GetString(-1843112354));
                                    } else {
                                        this.SetDiagnostic(sensor.Name, SemConnectionDiagnosticsStatus.Unknown, StringTable.GetString(-1843112270));
                                    }
                                }
                                else {
                                    // A sensor with no entry yet gets an Unknown one, so from the
                                    // next pass it takes the Unknown path above.
                                    this.SetDiagnostic(sensor.Name, SemConnectionDiagnosticsStatus.Unknown, StringTable.GetString(-1843112354));
                                }
                            }
                        }
                        finally {
                            if (sensorLockTaken) Monitor.Exit(sensorLockObject);
                        }

                        // The flag changes and is logged only in a pass with a connected session.
                        // With none connected, the last value stays, so a reconnect logs only a
                        // real change.
                        if (anySessionConnected && this.sensorAcquired != sensorAcquiredNow) {
                            if (sensorAcquiredNow) {
                                this.Log(StringTable.GetString(-1843112623));
                            } else {
                                this.Log(StringTable.GetString(-1843112593));
                            }

                            this.sensorAcquired = sensorAcquiredNow;
                        }
                    }
                    catch (Exception ex) {
                        DebugOutputFilter.Log(DebugOutputFilter.IWrapDeviceConnection, ex.Message);
                    }
                }

                // Close-down after the loop: every session is disconnected and the dictionary
                // cleared under its lock. OnSessionClosed skips its removal while terminating, so
                // a close reported now does not alter the dictionary being enumerated.
                lock (this.sessions) {
                    foreach (KeyValuePair<string, SensorSession> entry in this.sessions) {
                        entry.Value.Disconnect(true);
                    }

                    this.sessions.Clear();
                }

                DebugOutputFilter.Log(DebugOutputFilter.IWrapDeviceConnection, StringTable.GetString(-1843112515));
            }
            catch (Exception ex) {
                DebugOutputFilter.Log(DebugOutputFilter.IWrapDeviceConnection, ex.Message);
            }
        }

        /// <summary>
        /// Returns true only for a new session that connected and was stored. An existing session
        /// is never replaced here: if it is Disconnected it is closed and removed, and a new one
        /// can come only on a later pass once the retry mark expires.
        /// </summary>
        private bool OpenPort(uint index, string port) {
            SensorSession session = null;
            lock (this.sessions) {
                if (this.sessions.ContainsKey(port))
                    session = this.sessions[port];
            }

            if (session != null) {
                if (session.GetDeviceState() == SemDeviceConnectionState.Disconnected) {
                    this.ClosePort(port, true);
                }

                return false;
            }

            this.Log(port + StringTable.GetString(-1843112508));
            DebugOutputFilter.Log(DebugOutputFilter.IWrapDeviceConnection, port + StringTable.GetString(-1843112508));

            session = new SensorSession(index, port, this);
            // The mark is set before Connect, so a port whose connect fails is also left alone for
            // PollRetryFrequency milliseconds.
            this.MarkPortAttempted(port);
            // The handler is attached before Connect, so a state change during connecting already
            // reaches the manager.
            session.AddStateChangedHandler(this.OnSessionStateChanged);

            // A failed session is not stored; only its retry mark remains.
            if (!session.Connect()) {
                this.Log(port + StringTable.GetString(-1843112472));
                return false;
            }

            lock (this.sessions) {
                this.sessions[port] = session;
            }

            return true;
        }

        /// <summary>
        /// An existing mark is kept, so the retry window counts from the first attempt and repeated
        /// calls do not extend it.
        /// </summary>
        private void MarkPortAttempted(string port) {
            Dictionary<string, int> retryLock = this.retryTimes;
            bool lockTaken = false;
            try {
                Monitor.Enter(retryLock, ref lockTaken);
                if (this.retryTimes.ContainsKey(port)) return;

                this.retryTimes[port] = Environment.TickCount;
            }
            finally {
                if (lockTaken) Monitor.Exit(retryLock);
            }
        }

        /// <summary>
        /// Detaches the handler, then removes the session by device name. It does not remove while
        /// the poll thread is shutting down, because that close-down clears the dictionary itself.
        /// </summary>
        private void OnSessionClosed(object sender, EventArgs e) {
            SensorSession session = sender as SensorSession;

            if (session != null && this.sessions.ContainsKey(session.GetDeviceName())) {
                session.RemoveClosedHandler(this.OnSessionClosed);

                lock (this.sessions) {
                    this.Log(session.GetDeviceName() + StringTable.GetString(-1843112938));
                    DebugOutputFilter.Log(DebugOutputFilter.IWrapDeviceConnection, session.GetDeviceName() + StringTable.GetString(-1843112938));

                    if (!this.terminating) {
                        this.sessions.Remove(session.GetDeviceName());
                    }
                }
            }
        }

        /// <summary>
        /// With remove false the session is disconnected but stays in the dictionary; the poll loop
        /// always passes true.
        /// </summary>
        private void ClosePort(string port, bool remove) {
            SensorSession session = null;
            lock (this.sessions) {
                // A session that closed itself since its key was read is gone already.
                this.sessions.TryGetValue(port, out session);
            }

            if (session != null) {
                session.Disconnect(true);

                if (remove) {
                    lock (this.sessions) {
                        this.sessions.Remove(port);
                    }
                }
            }
        }

        /// <summary>
        /// Disconnects every session with false rather than the true used elsewhere, and keeps them
        /// in the dictionary. They leave it through OnSessionClosed, or when the poll loop's
        /// OpenPort finds them Disconnected.
        /// </summary>
        public void FastSuspend() {
            lock (this.sessions) {
                SensorSession[] openSessions = this.sessions.Values.ToArray();

                for (int i = 0; i < openSessions.Length; i++) {
                    openSessions[i].Disconnect(false);
                }
            }
        }

        /// <summary>
        /// Matches the address against AddressNoBrackets, ignoring case. It falls back to the
        /// address itself when no sensor matches or the match has a blank name, so an unknown
        /// address comes back unchanged.
        /// </summary>
        internal string GetSensorName(string address) {
            LanratiaBluetoothSensorInfo sensor = this.sensors.FirstOrDefault(candidate => candidate.AddressNoBrackets.Equals(address, StringComparison.InvariantCultureIgnoreCase));

            if (sensor != null && !string.IsNullOrWhiteSpace(sensor.Name)) {
                return sensor.Name;
            }

            return address;
        }

        /// <summary>
        /// Uses the same match as GetSensorName and returns null when no sensor has that address.
        /// </summary>
        internal LanratiaBluetoothSensorInfo FindSensorByAddress(string address) {
            return
                this.sensors.FirstOrDefault(candidate => candidate.AddressNoBrackets.Equals(address, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Round-robin search from nextSensorIndex for a sensor that no session holds as its
        /// candidate or lists among its sensor names; each sensor is tried at most once. Example
        /// with three sensors and nextSensorIndex 2: if sensor 2 is taken and sensor 0 is free,
        /// sensor 0 is returned and the index becomes 1. If all three are taken, null is returned
        /// and the index is back at 2. Locks are taken sensorLock first, then sessions.
        /// </summary>
        internal LanratiaBluetoothSensorInfo NextAvailableSensor() {
            LanratiaBluetoothSensorInfo candidate = null;

            lock (this.sensorLock) {
                // Any exception inside is swallowed, and candidate is returned as it stood at that
                // point.
                try {
                    int index = this.nextSensorIndex;

                    int count = this.sensors.Count;
                    if (count == 0)
                        return null;

                    // The stored index may exceed count after the list was replaced by a shorter
                    // one, so it is wrapped first.
                    index = index % count;

                    int attempts = 0;
                    do {
                        attempts++;
                        candidate = this.sensors[index];
                        lock (this.sessions) {
                            foreach (KeyValuePair<string, SensorSession> entry in this.sessions) {
                                if (entry.Value.GetCandidateSensor() == candidate || entry.Value.GetSensorNames().Contains(candidate.AddressNoBrackets)) {
                                    candidate = null;
                                    break;
                                }
                            }
                        }

                        index++;

                        if (index >= count) {
                            index = 0;
                        }
                    }
                    while (candidate == null && attempts < count);

                    this.nextSensorIndex = index;
                }
                catch {
                }
            }

            return candidate;
        }

        /// <summary>
        /// Appends under sensorLock, so it does not overlap the poll loop's diagnostics pass or
        /// NextAvailableSensor.
        /// </summary>
        public void AddBluetoothConnectableDevice(LanratiaBluetoothSensorInfo deviceToAdd) {
            lock (sensorLock) {
                sensors.Add(deviceToAdd);
            }
        }

        /// <summary>
        /// Swaps in the new list, then makes every open session drop the sensors whose addresses
        /// the new list lacks. A dropped sensor is passed as its entry from the old list when one
        /// matches, otherwise by address alone.
        /// </summary>
        public void ReplaceBluetoothConnectableDevices(IList<LanratiaBluetoothSensorInfo> replacementDevices) {
            // Read before the swap, so dropped sensors can still be found by their old entries.
            IList<LanratiaBluetoothSensorInfo> previousSensors = this.sensors;

            lock (this.sensorLock) {
                sensors = replacementDevices;
            }

            SensorSession[] openSessions;
            lock (this.sessions) {
                openSessions = this.sessions.Values.ToArray();
            }

            foreach (SensorSession session in openSessions) {
                foreach (string address in session.GetSensorNames()) {
                    if (!sensors.Any(sensor => sensor.AddressNoBrackets == address)) {
                        var previous = previousSensors.FirstOrDefault(sensor => sensor.AddressNoBrackets == address);
                        if (previous != null) {
                            session.DropSensor(previous);
                        } else {
                            session.DropSensorByAddress(address, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Subscribes before raising the added event, so the manager also hears the close of a
        /// connection that closes during that event.
        /// </summary>
        internal void AddConnection(DongleConnection connection) {
            connection.ConnectionClosed += this.OnConnectionClosed;
            base.OnConnectionAdded(new SemConnectionEventArgs() {Connection = connection});
        }

        /// <summary>
        /// Unsubscribes, so each connection raises one removed event; senders that are not
        /// ISemConnection are ignored.
        /// </summary>
        private void OnConnectionClosed(object sender, EventArgs e) {
            ISemConnection connection;

            if ((connection = (sender as ISemConnection)) != null) {
                connection.ConnectionClosed -= this.OnConnectionClosed;
                base.OnConnectionRemoved(new SemConnectionEventArgs() {Connection = connection});
            }
        }

        /// <summary>
        /// Picks the connected session with the fewest connections; on a tie the first one found in
        /// the dictionary wins, because the comparison is strict. Both handlers are attached before
        /// DiscoverDevices starts, so no result is missed.
        /// </summary>
        public void DiscoverDevicesAsync() {
            SensorSession best = null;
            int fewestConnections = int.MaxValue;

            lock (this.sessions) {
                foreach (KeyValuePair<string, SensorSession> entry in this.sessions) {
                    SensorSession session = entry.Value;
                    if (session.GetDeviceState() == SemDeviceConnectionState.Connected && session.GetConnectionCount() < fewestConnections) {
                        best = session;
                        fewestConnections = session.GetConnectionCount();
                    }
                }
            }

            if (best != null) {
                this.Log(StringTable.GetString(-1843112899) + best.GetDeviceName());

                best.AddDisconnectHandler(this.OnDiscoveryComplete);
                best.AddSensorInfoHandler(this.OnSensorFound);
                best.DiscoverDevices(12);
            }
            else {
                // With no connected session, completion is raised at once with the manager as
                // sender, so subscribers still get SensorDiscoveryComplete.
                this.Log(StringTable.GetString(-1843112889));
                this.OnDiscoveryComplete(this, EventArgs.Empty);
            }
        }

        private void OnSensorFound(object sender, LanratiaBluetoothInfoEventArgs e) {
            // The delegate is copied first, so an unsubscribe between the null check and the call
            // cannot leave a null handler.
            var handler = this.LanratiaSensorFound;
            if (handler != null) {
                handler(sender, e);
            }
        }

        private void OnDiscoveryComplete(object sender, EventArgs e) {
            // A finished discovery lets go of its session, so the next one reports and completes once.
            SensorSession session = sender as SensorSession;
            if (session != null) {
                session.RemoveDisconnectHandler(this.OnDiscoveryComplete);
                session.RemoveSensorInfoHandler(this.OnSensorFound);
            }
            var handler = this.SensorDiscoveryComplete;
            if (handler != null) {
                handler(sender, e);
            }
        }

        public event EventHandler<LanratiaBluetoothInfoEventArgs> LanratiaSensorFound;

        public event EventHandler SensorDiscoveryComplete;

        /// <summary>
        /// Latest status per sensor name, written by session reports and the poll loop and locked
        /// on itself.
        /// </summary>
        private readonly Dictionary<string, DiagnosticsEntry> diagnostics = new Dictionary<string, DiagnosticsEntry>();


        public override void UpdateDiagnosticStatus() {
            // Copied under its lock, as session threads report diagnostics meanwhile.
            KeyValuePair<string, DiagnosticsEntry>[] entries;
            lock (this.diagnostics) {
                entries = this.diagnostics.ToArray();
            }

            foreach (KeyValuePair<string, DiagnosticsEntry> entry in entries) {
                // Connected entries are always fired again; any other status fires only while its
                // last change is under five minutes old. Example: a failure set 3 minutes ago
                // fires, while one set 6 minutes ago does not.
                if (entry.Value.Status != SemConnectionDiagnosticsStatus.Connected) {
                    DateTime changedAt = entry.Value.LastChangedAt;
                    DateTime now = DateTime.Now;
                    if (changedAt <= now.AddMinutes(-5)) continue;
                }

                this.FireStatusEvent(StringTable.GetString(-1843112814), entry.Key, entry.Value.Status);
            }
        }

        /// <summary>
        /// Fires the status event, logs the name, message and detail, then records the status with
        /// the current time. A null name does nothing.
        /// </summary>
        internal void ReportDiagnostic(string sensorName, SemConnectionDiagnosticsStatus status, string message, string detail) {
            if (sensorName == null) {
                return;
            }

            FireStatusEvent(StringTable.GetString(-1843112814), sensorName, status, message);
            Log(String.Format(StringTable.GetString(-1843112830), sensorName, message, detail));
            lock (this.diagnostics) {
                this.diagnostics[sensorName] = new DiagnosticsEntry(status);
            }
        }

        /// <summary>
        /// Works like the overload above, but the log line has no detail.
        /// </summary>
        internal void ReportDiagnostic(string sensorName, SemConnectionDiagnosticsStatus status, string message) {
            if (sensorName == null) {
                return;
            }

            FireStatusEvent(StringTable.GetString(-1843112814), sensorName, status, message);
            Log(String.Format(StringTable.GetString(-1843112743), sensorName, message));
            lock (this.diagnostics) {
                this.diagnostics[sensorName] = new DiagnosticsEntry(status);
            }
        }

        /// <summary>
        /// Used by the poll loop; it fires and records like ReportDiagnostic but writes no log
        /// line.
        /// </summary>
        private void SetDiagnostic(string sensorName, SemConnectionDiagnosticsStatus status, string message) {
            if (sensorName == null) {
                return;
            }

            FireStatusEvent(StringTable.GetString(-1843112814), sensorName, status, message);
            lock (this.diagnostics) {
                this.diagnostics[sensorName] = new DiagnosticsEntry(status);
            }
        }

        /// <summary>
        /// Stamps the time when created. Every write builds a new entry, so LastChangedAt is the
        /// time of the last write, even when the status did not change.
        /// </summary>
        private struct DiagnosticsEntry {
            public DiagnosticsEntry(SemConnectionDiagnosticsStatus status) {
                this.Status = status;
                this.LastChangedAt = DateTime.Now;
            }

            public DateTime LastChangedAt;
            public SemConnectionDiagnosticsStatus Status;
        }
    }
}
