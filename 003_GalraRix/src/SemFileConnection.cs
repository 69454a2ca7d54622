/*
 * Replays a byte range of a file as if it were live data from a device connection. The constructor
 * validates the range once, and Start queues SendData on the thread pool. SendData reads the file
 * in chunks of up to 65535 bytes, raising DataReceived for each chunk and ConnectionClosed once at
 * the end. Close only sets a flag that the read loop checks between chunks, so a replay stops
 * after the chunk in progress. Writing is not supported.
 */
namespace GalraRix
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;

    public sealed class SemFileConnection : SemNonSharedLockableConnection, ISemConnection, IStaticSemConnection
    {
        /// <summary>
        /// An endOffset of -1 means read to end of file; otherwise it is exclusive, so bytes from
        /// startOffset up to endOffset - 1 are replayed.
        /// </summary>
        internal SemFileConnection(string pathName, long startOffset = 0, long endOffset = -1)
        {
            this.FilePath = pathName;

            if (pathName == null)
                throw new ArgumentNullException("pathName");
            
            if (File.Exists(pathName) == false)
                throw new ArgumentException("The file specified does not exist!");

            this.lastModified = File.GetLastWriteTime(this.FilePath);

            this.totalFileSize = new FileInfo(pathName).Length;

            this.beginReading = startOffset;
            this.stopReadingAt = endOffset;
            // An end at or past the file length is treated as no end, so the replay runs to end of
            // file.
            if (this.stopReadingAt >= this.totalFileSize)
                this.stopReadingAt = -1;

            // A real end must lie after the start; for example, start 100 and end 100 would replay
            // nothing and is rejected.
            if ((this.stopReadingAt >= 0) && (this.stopReadingAt <= this.beginReading))
                throw new ArgumentOutOfRangeException("Start and End offsets into the file do not make sense!");

            // A start of 0 is accepted even on an empty file, while any positive start must fall
            // inside the file.
            if ((this.beginReading < 0) || ((this.beginReading > 0) && (this.beginReading >= this.totalFileSize)))
                throw new ArgumentOutOfRangeException("Start and/or End offsets specified are beyond the EOF for the file specified!");
        }

        public static ISemConnection CreateConnection(string pathName)
        {
            return CreateConnection(pathName, 0, -1);
        }

        /// <summary>
        /// Returns null instead of throwing when the file is missing; bad offsets still throw from
        /// the constructor.
        /// </summary>
        public static ISemConnection CreateConnection(string pathName, long startOffset, long endOffset = -1)
        {
            if (File.Exists(pathName) == false)
                return null;

            return new SemFileConnection(pathName, startOffset, endOffset);
        }

        /// <summary>
        /// Gets the time the file was last written.
        /// </summary>
        public DateTime SessionTime
        {
            get 
            {
                if (File.Exists(this.FilePath) == false)
                    throw new InvalidOperationException("Cannot get SessionTime from a file connection that doesn't exist anymore!");
                
                // The value was captured in the constructor and is not re-read, so later writes to
                // the file do not change it.
                return this.lastModified; 
            }
        }

        /// <summary>
        /// File connections have no manager, so this is always null.
        /// </summary>
        public ISemConnectionManager Manager { get { return (null); } }

        /// <summary>
        /// Gets the byte length of data in this connection.
        /// </summary>
        public long DataLength
        {
            // Length of the whole file measured at construction, not of the selected range.
            get { return this.totalFileSize; }
        }

        /// <summary>
        /// Gets a value indicating whether this connection is active.
        /// </summary>
        public bool IsConnected
        {
            get { return this.isConnected; }
        }

        /// <summary>
        /// Signaled when the connection is closed.
        /// </summary>
        public event EventHandler ConnectionClosed
        {
            // Lock-free subscription: combine with the current list and retry the compare-exchange
            // until no other thread replaced the list in between; remove and the DataReceived
            // accessors follow the same pattern.
            add
            {
                EventHandler temp = this.ConnectionClosedEvent;
                EventHandler comparand;
                do
                {
                    comparand = temp;
                    EventHandler value2 = (EventHandler)Delegate.Combine(comparand, value);
                    temp = Interlocked.CompareExchange(ref this.ConnectionClosedEvent, value2, comparand);
                }
                while (temp != comparand);
            }
            remove
            {
                EventHandler temp = this.ConnectionClosedEvent;
                EventHandler comparand;
                do
                {
                    comparand = temp;
                    EventHandler value2 = (EventHandler)Delegate.Remove(comparand, value);
                    temp = Interlocked.CompareExchange(ref this.ConnectionClosedEvent, value2, comparand);
                } 
                while (temp != comparand);
            }
        }

        /// <summary>
        /// Signalled when new data is received.
        /// </summary>
        public event EventHandler<SemDataReceivedEventArgs> DataReceived
        {
            add
            {
                EventHandler<SemDataReceivedEventArgs> temp = this.DataReceivedEvent;
                EventHandler<SemDataReceivedEventArgs> comparand;
                do
                {
                    comparand = temp;
                    EventHandler<SemDataReceivedEventArgs> value2 = (EventHandler<SemDataReceivedEventArgs>)Delegate.Combine(comparand, value);
                    temp = Interlocked.CompareExchange(ref this.DataReceivedEvent, value2, comparand);
                }
                while (temp != comparand);
            }
            remove
            {
                EventHandler<SemDataReceivedEventArgs> temp = this.DataReceivedEvent;
                EventHandler<SemDataReceivedEventArgs> comparand;
                do
                {
                    comparand = temp;
                    EventHandler<SemDataReceivedEventArgs> value2 = (EventHandler<SemDataReceivedEventArgs>)Delegate.Remove(comparand, value);
                    temp = Interlocked.CompareExchange(ref this.DataReceivedEvent, value2, comparand);
                }
                while (temp != comparand);
            }
        }

        /// <summary>
        /// Used to signal that the work thread should exit.
        /// </summary>
        public void Close()
        {
            // Only sets a flag; SendData sees it before its next read, and Start clears it again.
            this.closeRequested = true;
        }

        /// <summary>
        /// Starts the connection thread to send data.
        /// </summary>
        public void Start()
        {
            // Early exit without the lock; the check is repeated inside the lock so two racing
            // calls queue only one worker.
            if (this.isConnected == true)
                throw new InvalidOperationException("Cannot call start if this connection is already running!");

            lock (this.lockStart)
            {
                if (this.isConnected == false)
                {
                    this.isConnected = true;
                    // A Close before this Start must not end the new replay.
                    this.closeRequested = false;
                    ThreadPool.QueueUserWorkItem(this.SendData);
                }
            }
        }

        /// <summary>
        /// This connection only replays; both Write overloads discard the data and report failure.
        /// </summary>
        public bool Write(byte[] dataToWrite)
        {
            return false;
        }

        public bool Write(string dataToWrite)
        {
            return false;
        }

        /// <summary>
        /// Function to handle sending data to the SEM dll
        /// </summary>
        /// <param name="state"></param>
        private void SendData(object state)
        {
            try
            {
                using (FileStream fileData = new FileStream(this.FilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // Worked example: a 1000-byte file with start 100 and end 600 gives 1000 -
                    // (1000 - 600) = 600, then 600 - 100 = 500 bytes, file positions 100 to 599.
                    long totalSize = fileData.Length;

                    if (this.stopReadingAt >= 0)
                        totalSize = totalSize - (fileData.Length - this.stopReadingAt);

                    if (this.beginReading > 0)
                    {
                        fileData.Seek(this.beginReading, SeekOrigin.Begin);
                        totalSize -= this.beginReading;
                    }

                    while ((totalSize > 0) && (this.closeRequested == false))
                    {
                        // Each read asks for at most the buffer size or the bytes left, so the
                        // last chunk never runs past the end offset.
                        int n = fileData.Read(this.buffer, 0, (int)Math.Min(this.buffer.Length, totalSize));

                        // If the file has become shorter than expected, a read of zero bytes ends
                        // the loop here instead of spinning.
                        if (n <= 0)
                            break;

                        // The same buffer is passed for every chunk, so handlers must use or copy
                        // the bytes before returning, as the next read overwrites them.
                        if (this.DataReceivedEvent != null)
                            this.DataReceivedEvent(this, new SemDataReceivedEventArgs { Data = this.buffer, Offset = 0, Count = n });

                        totalSize -= n;
                    }
                }
            }
            catch (IOException)
            {
            }
            
            // An IOException while opening or reading is swallowed and ends the replay like end of
            // data. Either way the connection is marked inactive before ConnectionClosed is
            // raised, so handlers see IsConnected as false and may call Start again.
            this.isConnected = false;

            if (this.ConnectionClosedEvent != null)
                this.ConnectionClosedEvent(this, new EventArgs());
        }

        public string ConnectionInfo
        {
            get { return "File name is " + this.FilePath + "."; }
        }

        public string Address
        {
            get { return this.FilePath; }
        }

        private object lockStart = new object();
        private EventHandler ConnectionClosedEvent;
        private EventHandler<SemDataReceivedEventArgs> DataReceivedEvent;
        private DateTime lastModified = DateTime.UtcNow;
        private long totalFileSize;
        private bool isConnected;
        private bool closeRequested;
        private string FilePath;
          
        private long beginReading;
        private long stopReadingAt = -1;

        /// <summary>
        /// Chunk buffer reused by every read of a replay.
        /// </summary>
        private readonly byte[] buffer = new byte[0xffff];
    }
}
