using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Text;

namespace GalraRix
{
    /// <summary>
    /// This is a file connection that enables playback of SEM files in "real time".
    /// </summary>
    public sealed class SemRealTimeFileConnection : SemNonSharedLockableConnection, ISemConnection, IStaticSemConnection
    {
        private object m_connectionControlLock = new object();
        private double m_paceFrequency;
        private string m_paceMarker;
        private DateTime m_sessionTime = DateTime.UtcNow;
        private int? m_hrOverride;
        private int? m_hrConfidenceOverride;
        private EventHandler m_connectionClosed;
        private EventHandler<SemDataReceivedEventArgs> m_dataReceived;
        private bool m_started = false;
        private string m_fileName;
        private bool m_shouldExit = false;
        private long m_fileSize;
        private uint m_eventIndex;
        private bool m_createDynamicSyncMarkers;
        private List<byte[]> m_passthruDataOnNextCall = new List<byte[]>();
        private object m_threadLock = new object();
        private string m_sensorIdString = null;

        /// <summary>
        /// Create a new file connection from the specified file path. If null then this will connect to the internal
        /// resource stream.
        /// </summary>
        internal SemRealTimeFileConnection(string fileName)
        {
            this.m_fileName = fileName;
            // Null selects the embedded recording. A missing file throws here, while
            // CreateConnection returns null before reaching this constructor.
            if (fileName != null)
            {
                if (!File.Exists(fileName))
                {
                    throw new ArgumentException("The specified file does not exist!");
                }
            }
            if (this.m_fileName != null)
            {
                // File session time is taken from the last-write time in local time. The embedded
                // recording uses the current UTC time.
                this.m_sessionTime = File.GetLastWriteTime(this.m_fileName);
                this.m_fileSize = new FileInfo(fileName).Length;
            }
            else
            {
                this.m_sessionTime = DateTime.UtcNow;
                // The embedded recording loops until Close, so its length is reported as the
                // largest long value.
                this.m_fileSize = Int64.MaxValue; // infinite
            }
        }

        /// <summary>
        /// Create a file connection to an internal resource. The data will be read at the rate at which it was recorded.
        /// </summary>
        public static ISemConnection CreateConnection()
        {
            return CreateConnection(null, true, SemMessageSubType.SynchronisationTimeCounter, 1000.0);
        }

        /// <summary>
        /// See <see cref="CreateConnection()"/>
        /// </summary>
        public static ISemConnection CreateConnection(bool createDynamicSyncMarkers)
        {
            return CreateConnection(null, createDynamicSyncMarkers, SemMessageSubType.SynchronisationTimeCounter, 1000.0);
        }

        /// <summary>
        /// See <see cref="CreateConnection()"/>
        /// </summary>
        public static ISemConnection CreateConnection(string pathName)
        {
            // Dynamic counter markers are only turned on for the embedded recording.
            return CreateConnection(pathName, pathName == null, SemMessageSubType.SynchronisationTimeCounter, 1000.0);
        }

        /// <summary>
        /// Create a file connection from the specified path name.If path name is null, it will take the internal
        /// resource stream. Data will be read at the rate that it was recorded at.
        /// </summary>
        /// <param name="createDynamicSyncMarkers">Included in case SEM files were recorded with a former version of the interface software. 
        /// The EDGE headset used to send out a different kind of marker.
        /// If no markers are to be found in the SEM file at all, you can create new counter markers using this parameter.
        /// If the file contains at least one counter marker, this parameter will be ignored.</param>
        public static ISemConnection CreateConnection(string pathName, bool createDynamicSyncMarkers)
        {
            return CreateConnection(pathName, createDynamicSyncMarkers, SemMessageSubType.SynchronisationTimeCounter, 1000.0);
        }

        /// <summary>
        /// Create a file connection from the specified path name.If path name is null, it will take the internal
        /// resource stream. Data will be read back at the specified frequency.
        /// </summary>
        /// <param name="createDynamicSyncMarkers">Included in case SEM files were recorded with a former version of the interface software. 
        /// The EDGE headset used to send out a different kind of marker.
        /// If no markers are to be found in the SEM file at all, you can create new counter markers using this parameter.
        /// If the file contains at least one counter marker, this parameter will be ignored.</param>
        /// <param name="paceMessage">The type of message to pace at. Must be a standard SEM message. Cannot be a 
        /// synchronisation message. To pace at extended message counts, use the other overload of this method.</param>
        public static ISemConnection CreateConnection(string pathName, bool createDynamicSyncMarkers, SemMessageType paceMessage, double paceFrequencyMs)
        {
            // A missing file gives null instead of the ArgumentException the constructor would
            // throw.
            if (pathName != null)
            {
                if (!File.Exists(pathName))
                {
                    return null;
                }
            }

            SemRealTimeFileConnection conn = new SemRealTimeFileConnection(pathName);
            conn.SetGenerateDynamicCounterMarkers(createDynamicSyncMarkers);
            conn.SetPaceFrequency(paceFrequencyMs);
            // A standard message type paces on its single character.
            conn.SetPaceMarker(((char)paceMessage).ToString() ?? string.Empty);

            return conn;
        }

        /// <summary>
        /// Create a file connection from the specified path name.If path name is null, it will take the internal
        /// resource stream. Data will be read back at the specified frequency.
        /// </summary>
        /// <param name="createDynamicSyncMarkers">Included in case SEM files were recorded with a former version of the interface software. 
        /// The EDGE headset used to send out a different kind of marker.
        /// If no markers are to be found in the SEM file at all, you can create new counter markers using this parameter.
        /// If the file contains at least one counter marker, this parameter will be ignored.</param>
        /// <param name="paceMessage">The type of message to pace at. This indicates a extended SEM message. Cannot be a standard SEM
        /// message or a synchronisation message.</param>
        public static ISemConnection CreateConnection(string pathName, bool createDynamicSyncMarkers, SemMessageSubType paceMessage, double paceFrequencyMs)
        {
            var newConn = CreateConnection(pathName, createDynamicSyncMarkers, SemMessageType.ExtendedMessage, paceFrequencyMs) as SemRealTimeFileConnection;
            if (newConn == null)
            {
                return null;
            }

            // An extended pace marker is the extended-message character followed by the subtype
            // character. It is set after the base overload has stored the single character.
            newConn.SetPaceMarker(newConn.PaceMarker + ((char)paceMessage));
            return newConn;
        }

        /// <summary>
        /// The frequency at which synchronisation messages are sent out
        /// </summary>
        public double PaceFrequency => this.m_paceFrequency;

        private void SetPaceFrequency(double frequency)
        {
            this.m_paceFrequency = frequency;
        }

        /// <summary>
        /// The pace marker that is being looked for in the connection. 
        /// </summary>
        public string PaceMarker => this.m_paceMarker;

        private void SetPaceMarker(string sessionMarker)
        {
            this.m_paceMarker = sessionMarker;
        }

        /// <summary>
        /// The start time of the record session. This is the timestamp of the first data key. Zero if there is no
        /// key.
        /// </summary>
        public DateTime SessionTime
        {
            get
            {
                if (this.m_fileName != null)
                {
                    // The time was read in the constructor. Here the file only needs to still
                    // exist.
                    if (!File.Exists(this.m_fileName))
                    {
                        throw new InvalidOperationException("Cannot retrieve the record time from the specified file, " +
                                                            "because it does not exist!");
                    }
                }
                return m_sessionTime;
            }
        }

        /// <summary>
        /// Always null for this connection type.
        /// </summary>
        public ISemConnectionManager Manager => null;

        /// <summary>
        /// A length that is representative of the data being sent over the connection.
        /// </summary>
        public long DataLength => this.m_fileSize;

        /// <summary>
        /// True while the playback is running.
        /// </summary>
        public bool IsConnected => m_started;

        /// <summary>
        /// Access the predefined heart rate value. Returns the predefined value if there is. Null if otherwise.
        /// </summary>
        public int? HeartRateOverride
        {
            get { return this.m_hrOverride; }
            set { this.m_hrOverride = value; }
        }

        /// <summary>
        /// Access the predefined heart rate confidence value. Returns the predefined value if there is. Null
        /// if otherwise.
        /// </summary>
        public int? HeartRateConfidenceOverride
        {
            get { return this.m_hrConfidenceOverride; }
            set { this.m_hrConfidenceOverride = value; }
        }

        /// <summary>
        /// This event is fired when the playback has finished or was stopped.
        /// </summary>
        public event EventHandler ConnectionClosed
        {
            add
            {
                // Lock-free add: retry until no other thread has replaced the delegate between the
                // read and the swap.
                EventHandler comparand, result = this.m_connectionClosed;
                do
                {
                    comparand = result;
                    EventHandler value2 = (EventHandler)Delegate.Combine(comparand, value);
                    result = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.m_connectionClosed, value2, comparand);
                } while (result != comparand);
            }
            remove
            {
                // Lock-free remove, using the same compare-and-swap retry as add.
                EventHandler comparand, result = this.m_connectionClosed;
                do
                {
                    comparand = result;
                    EventHandler value2 = (EventHandler)Delegate.Remove(comparand, value);
                    result = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.m_connectionClosed, value2, comparand);
                } while (result != comparand);
            }
        }

        /// <summary>
        /// The event thrown when the connection receives a data blob and extracts it.
        /// </summary>
        public event EventHandler<SemDataReceivedEventArgs> DataReceived
        {
            add
            {
                // Same lock-free compare-and-swap pattern as ConnectionClosed.
                EventHandler<SemDataReceivedEventArgs> comparand, result = this.m_dataReceived;
                do
                {
                    comparand = result;
                    var value2 = (EventHandler<SemDataReceivedEventArgs>)Delegate.Combine(comparand, value);
                    result = System.Threading.Interlocked.CompareExchange(ref this.m_dataReceived, value2, comparand);
                } while (result != comparand);
            }
            remove
            {
                EventHandler<SemDataReceivedEventArgs> comparand, result = this.m_dataReceived;
                do
                {
                    comparand = result;
                    var value2 = (EventHandler<SemDataReceivedEventArgs>)Delegate.Remove(comparand, value);
                    result = System.Threading.Interlocked.CompareExchange(ref this.m_dataReceived, value2, comparand);
                } while (result != comparand);
            }
        }

        private bool generateDynamicCounterMarkers
        {
            get { return m_createDynamicSyncMarkers; }
        }

        private void SetGenerateDynamicCounterMarkers(bool value)
        {
            m_createDynamicSyncMarkers = value;
        }

        /// <summary>
        /// This method signals the connection to stop playback as soon as possible.
        /// </summary>
        public void Close()
        {
            // This only sets a flag. Playback stops at the next parcel step, and ConnectionClosed
            // fires afterwards from the playback thread.
            this.m_shouldExit = true;
        }

        /// <summary>
        /// Start the playback.
        /// </summary>
        public void Start()
        {
            // The first check fails fast without locking. The second check inside the lock makes
            // sure only one playback worker is queued when Start races itself.
            if (this.m_started == true)
            {
                throw new InvalidOperationException("The connection is already started!");
            }

            lock (this.m_connectionControlLock)
            {
                if (this.m_started == false)
                {
                    this.m_started = true;
                    // A Close before this Start must not end the new playback.
                    this.m_shouldExit = false;
                    // Playback runs on a thread-pool thread. Start returns at once.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(this.StartInternal), null);
                }
            }
        }

        /// <summary>
        /// Passes data on to the receivers, either together with the next paced block or right away.
        /// </summary>
        internal void WritePassthru(string data, bool thread)
        {
            this.WritePassthru(Encoding.ASCII.GetBytes(data), thread);
        }

        /// <summary>
        /// Passes data on to the receivers, either together with the next paced block or right away.
        /// </summary>
        internal void WritePassthru(byte[] data, bool thread)
        {
            // With thread set, data waits until the next paced chunk is sent. Otherwise it is
            // raised at once on the calling thread, under the lock shared with playback.
            if (thread == true)
            {
                lock (this.m_threadLock)
                {
                    m_passthruDataOnNextCall.Add(data);
                }
            }
            else
            {
                // Data is dropped when no handler is attached. Queued data stays queued until a
                // chunk is sent.
                EventHandler<SemDataReceivedEventArgs> dataRecEvent = this.m_dataReceived;
                if (dataRecEvent != null)
                {
                    lock (this.m_threadLock)
                    {
                        dataRecEvent(this, new SemDataReceivedEventArgs
                        {
                            Data = data,
                            Offset = 0,
                            Count = data.Length
                        });
                    }
                }
            }
        }

        /// <summary>
        /// The ID of the sensor that this pretends to connect to.
        /// </summary>
        internal string SensorId
        {
            get
            {
                return m_sensorIdString;
            }
            set
            {
                // uint.Parse throws for text that is not a non-negative number. The value is split
                // into two 12-bit halves: for example, 4097 gives idA = 1 (high) and idB = 1
                // (low). Bits above 24 are dropped.
                uint numVal = uint.Parse(value);
                uint idA = (numVal >> 12) & 0xFFFu;
                uint idB = (numVal & 0xFFFu);

                // The stored string is the '{' message with the low half, followed by the '}'
                // message with the high half. ProcessStream copies it byte for byte into the data.
                m_sensorIdString = Encoding.ASCII.GetString(SemUtility.EncodeMessageData('{', idB))
                    + Encoding.ASCII.GetString(SemUtility.EncodeMessageData('}', idA));
            }
        }

        /// <summary>
        /// This function always returns false, since this connection does not communicate back to the SEMs.
        /// </summary>
        public bool Write(byte[] dataToWrite)
        {
            return false;
        }

        /// <summary>
        /// This function always returns false, since this connection does not communicate back to the SEMs.
        /// </summary>
        public bool Write(string dataToWrite)
        {
            return false;
        }

        /// <summary>
        /// This method will iterate the buffer/stream looking for the "pace marker", which is just another set of 
        /// special markers used to synchronise data according to the recorded timestamps.
        /// </summary>
        private int ProcessStream(byte[] buffer, int length, Stopwatch watch, ref long prevTick, ref double prevRemainder)
        {
            // Sleeping 1 ms per step for pace intervals under 10 ms and 3 ms otherwise keeps short
            // intervals from being overshot, while longer ones use less CPU.
            int sleepMilliseconds = this.PaceFrequency < 10.0 ? 1 : 3;
            byte[] staticSensorIdData = this.SensorId != null ? Encoding.ASCII.GetBytes(this.SensorId) : null;
            int index = 0, offset = 0;
            int? hr = null, confidence = null;
            // buf is an ASCII snapshot taken before any rewrite below. Every search runs on the
            // original bytes, so replacing a character in buffer never hides or creates a later
            // match.
            string buf = Encoding.ASCII.GetString(buffer, 0, length);
            // With a sensor ID set, the encoded ID is copied over each RR interval message,
            // starting at its type byte. The alternate counter subtype is also turned into 'B'
            // here, and again further down in every case.
            if (staticSensorIdData != null)
            {
                // A match at position 0 is rewritten too. A message cut off at the end of the
                // buffer is not; this applies to every rewrite loop in this class.
                while ((index = buf.IndexOf((char)SemMessageType.RRIntervalTimeDifference, offset)) >= 0 && index + staticSensorIdData.Length <= length)
                {
                    System.Buffer.BlockCopy(staticSensorIdData, 0, buffer, index, staticSensorIdData.Length);
                    offset = index + 1;
                }

                offset = 0;
                while ((index = buf.IndexOf((char)SemMessageSubType.SynchronisationTimeCounterAlternate, offset)) >= 0)
                {
                    buffer[index] = (byte)'B';
                    offset = index + 1;
                }
            }

            offset = 0;
            // Counter subtypes are rewritten to 'Z' and alternate counters to 'B', so receivers
            // see a single marker letter for each counter kind.
            while ((index = buf.IndexOf((char)SemMessageSubType.SynchronisationTimeCounter, offset)) >= 0)
            {
                buffer[index] = (byte)'Z';
                offset = index + 1;
            }

            offset = 0;
            while ((index = buf.IndexOf((char)SemMessageSubType.SynchronisationTimeCounterAlternate, offset)) >= 0)
            {
                buffer[index] = (byte)'B';
                offset = index + 1;
            }

            // Each battery/status message gets bytes 2 and 3 replaced with an 'E' extended
            // counter. The counter runs 0 to 3599 and then wraps to 0. It is not reset between
            // buffers or loops of the embedded recording.
            if (this.generateDynamicCounterMarkers)
            {
                offset = 0;
                // The markders aren't actually sent at the resolution supported by the event counters, so we need to do some
                // fudging where we overwrite with the correct counter.
                while ((index = buf.IndexOf((char)SemMessageSubType.BatteryAndDeviceStatus, offset)) >= 0 && index + 2 < length)
                {
                    byte[] extCounter = SemUtility.EncodeExtendedMessageData((char)SemMessageSubType.SynchronisationTimeCounter, m_eventIndex);
                    buffer[index + 1] = extCounter[2];
                    buffer[index + 2] = extCounter[3];
                    // Reset the message counter index if necessary.
                    offset = index + 1;
                    m_eventIndex += 1;
                    if (m_eventIndex >= 3600u)
                    {
                        m_eventIndex = 0;
                    }
                }
            }

            // hr and confidence start as null, so any override that is already set gets applied
            // before the first parcel. The heart rate is scaled by ten, so 72 is written as 720.
            // Confidence is written unscaled.
            if (hr != HeartRateOverride)
            {
                hr = HeartRateOverride;
                PerformHeartRateOverride(buffer, buf, (char)SemMessageType.HeartRate, (uint?)(hr * 10));
            }
            if (confidence != HeartRateConfidenceOverride)
            {
                confidence = HeartRateConfidenceOverride;
                PerformHeartRateOverride(buffer, buf, (char)SemMessageType.HeartRateConfidence, (uint?)confidence);
            }

            // completed is the offset just past the last parcel that was fully sent. It is what
            // the method returns, so the caller resumes reading from that point.
            int completed = 0;
            int nextIndex = -1;
            do
            {
                try
                {
                    if (this.m_shouldExit == true)
                    {
                        // Returning 0 on Close means the caller does not advance. Its loop then
                        // ends on m_shouldExit.
                        return 0;
                    }
                    // Overrides are checked again before each parcel. A value changed during
                    // playback then reaches bytes that have not been sent yet; a cleared one puts
                    // the recorded values back there.
                    if (hr != HeartRateOverride)
                    {
                        hr = HeartRateOverride;
                        PerformHeartRateOverride(buffer, buf, (char)SemMessageType.HeartRate, (uint?)(hr * 10));
                    }
                    if (confidence != HeartRateConfidenceOverride)
                    {
                        confidence = HeartRateConfidenceOverride;
                        PerformHeartRateOverride(buffer, buf, (char)SemMessageType.HeartRateConfidence, (uint?)confidence);
                    }
                    // A parcel reaches from completed to the end of the next pace marker, plus two
                    // data bytes. It is spread out over PaceFrequency milliseconds.
                    nextIndex = buf.IndexOf(this.m_paceMarker, completed);
                    // A marker whose data bytes are cut off at the end of the buffer is left for
                    // the next read.
                    if (nextIndex + (this.m_paceMarker.Length + 2) > length)
                    {
                        nextIndex = -1;
                    }
                    if (nextIndex >= 0)
                    {
                        // We have to emulate the hardware with a loop, calculating how much time has expired in between
                        // and trying to pace the data out by that amount. This is the most straightforward approach.
                        double updatedSent = 0;
                        int sent = 0;
                        // Example: completed = 100, marker found at 396, marker length 2. The
                        // parcel is 396 + 4 - 100 = 300 bytes. At 1000 ms that is 0.3 bytes per
                        // ms.
                        int totalParcelSize = nextIndex + (this.m_paceMarker.Length + 2) - completed;
                        double unitsPerMs = totalParcelSize / this.PaceFrequency;
                        while (sent < totalParcelSize && this.m_shouldExit == false)
                        {
                            long currentTick = watch.ElapsedMilliseconds;
                            long diff = currentTick - prevTick;
                            // prevTick and prevRemainder are passed by ref, so timing carries on
                            // across calls and buffers. Time that was not used on one parcel is
                            // charged to the next one.
                            prevTick += diff;
                            double offsetToDo = unitsPerMs * diff + prevRemainder;
                            double leftToPass = (totalParcelSize - updatedSent);
                            // Any time beyond what this parcel needs is kept as prevRemainder for
                            // the next parcel. For example, 0.3 bytes/ms over 20 ms with 4 bytes
                            // left gives 6 - 4 = 2 units carried.
                            prevRemainder = Math.Max(0, offsetToDo - leftToPass);
                            double nextAmount = Math.Min(leftToPass, offsetToDo);
                            updatedSent += nextAmount;
                            // updatedSent is fractional, but only whole bytes are emitted. The
                            // fraction builds up until at least one byte is due.
                            int writeSize = (int)(updatedSent - sent);

                            if (writeSize > 0)
                            {
                                EventHandler<SemDataReceivedEventArgs> dataRecEvent = this.m_dataReceived;
                                if (dataRecEvent != null)
                                {
                                    // Queued passthru data goes out right after each paced chunk,
                                    // under the same lock that WritePassthru uses to add to the
                                    // queue. Items leave in the order they were queued.
                                    lock (this.m_threadLock)
                                    {
                                        dataRecEvent(this, new SemDataReceivedEventArgs
                                        {
                                            Data = buffer,
                                            Offset = completed + sent,
                                            Count = writeSize
                                        });
                                        while (this.m_passthruDataOnNextCall.Count > 0)
                                        {
                                            dataRecEvent(this, new SemDataReceivedEventArgs
                                            {
                                                Data = this.m_passthruDataOnNextCall[0],
                                                Offset = 0,
                                                Count = this.m_passthruDataOnNextCall[0].Length
                                            });
                                            this.m_passthruDataOnNextCall.RemoveAt(0);
                                        }
                                    }
                                }
                                sent += writeSize;
                            }
                            // This results in jittery ticking because the stopwatch has millisecond resolution.
                            Thread.Sleep(sleepMilliseconds);
                        }
                        // completed only advances when a whole parcel was sent. A marker cut off
                        // at the end of the buffer is therefore read again from the file on the
                        // next call.
                        completed = nextIndex + (this.m_paceMarker.Length + 2);
                    }
                }
                catch (Exception)
                {
                    // An exception, e.g. from a subscriber, ends the playback as Close does, so the
                    // rest of the buffer is not passed on unpaced below.
                    this.m_shouldExit = true;
                }
            } while (this.m_shouldExit == false && nextIndex >= 0);
            // If no pace marker was found, pass the whole buffer on at once.
            if (completed == 0 && this.m_shouldExit == false)
            {
                EventHandler<SemDataReceivedEventArgs> dataRecEvent = this.m_dataReceived;
                if (dataRecEvent != null)
                {
                    dataRecEvent(this, new SemDataReceivedEventArgs
                    {
                        Data = buffer,
                        Offset = 0,
                        Count = length
                    });
                }
                completed = length;
            }
            return completed;
        }

        /// <summary>
        /// Each occurrence of the message letter has bytes 1 and 2 replaced with the encoded value,
        /// or with the recorded bytes again when there is no value (a cleared override).
        /// Only the positions found in the original snapshot buf are changed.
        /// </summary>
        private void PerformHeartRateOverride(byte[] buffer, string buf, char messageType, uint? heartRate)
        {
            int nextIndex = 0;
            while ((nextIndex = buf.IndexOf(messageType, nextIndex)) >= 0 && nextIndex + 2 < buf.Length)
            {
                byte[] encodedHeartRate = heartRate.HasValue ? SemUtility.EncodeMessageData(messageType, heartRate.Value) : Encoding.ASCII.GetBytes(buf.Substring(nextIndex, 3));
                buffer[nextIndex + 1] = encodedHeartRate[1];
                buffer[nextIndex + 2] = encodedHeartRate[2];
                nextIndex = nextIndex + 1;
            }
        }

        /// <summary>
        /// Internal method for starting the file emulation.
        /// </summary>
        private void StartInternal(object state)
        {
            long streamBase = 0; // start at first index
            // Only one buffer of up to 128000 bytes is read from the embedded recording. Anything
            // beyond that is not played.
            int bufferSize = 128000;
            byte[] buffer = new byte[bufferSize];

            // additional time handling
            Stopwatch globalStopwatch;

            FileStream sourceStream;
            Stream resourceStream = null;

            int length = 0;

            long prevTick = 0;
            double prevRemainder = 0;

            // Read the embedded recording if no file was given.
            if (this.m_fileName == null)
            {
                string[] arr = Assembly.GetExecutingAssembly().GetManifestResourceNames();
                // Every resource ending in ".sem" is read into the same buffer, so the last one
                // listed is the one played.
                foreach (string name in arr)
                {
                    if (name.EndsWith(".sem", StringComparison.InvariantCultureIgnoreCase))
                    {
                        resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
                        using (resourceStream)
                        {
                            length = resourceStream.Read(buffer, 0, buffer.Length);
                        }
                    }
                }
            }

            globalStopwatch = new Stopwatch();
            globalStopwatch.Start();

            if (this.m_fileName == null)
            {
                // The embedded buffer is replayed from its start on every pass until Close is
                // called. Each pass gets a copy, since ProcessStream rewrites the markers it paces on.
                while (this.m_shouldExit == false)
                {
                    ProcessStream((byte[])buffer.Clone(), length, globalStopwatch, ref prevTick, ref prevRemainder);
                }
            }
            else
            {
                sourceStream = new FileStream(this.m_fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                using (sourceStream)
                {
                    var size = sourceStream.Length;
                    while (streamBase < size && this.m_shouldExit == false)
                    {
                        // Each pass seeks to streamBase, the end of the last fully paced parcel,
                        // so partial parcels are read again together with the following data.
                        sourceStream.Seek(streamBase, SeekOrigin.Begin);
                        length = sourceStream.Read(buffer, 0, buffer.Length);
                        // A zero-byte read ends playback, even before size is reached.
                        if (length == 0)
                            break;
                        streamBase += ProcessStream(buffer, length, globalStopwatch, ref prevTick, ref prevRemainder);
                    }
                }
            }

            globalStopwatch.Stop();

            // m_started is cleared before ConnectionClosed is raised, so a handler may call Start
            // again.
            m_started = false;
            EventHandler connClosedEvent = this.m_connectionClosed;
            if (connClosedEvent != null)
            {
                connClosedEvent(this, new EventArgs());
            }
        }

        /// <summary>
        /// Human readable connection information.
        /// </summary>
        public string ConnectionInfo => "File (" + this.m_fileName + ")";

        /// <summary>
        /// The address of the device that the connection is currently connected to.
        /// </summary>
        public string Address => this.m_fileName;
    }
}
