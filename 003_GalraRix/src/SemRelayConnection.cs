/*
 * Runs an in-process connection with no device behind it. Bytes given to RelayIn are queued in a
 * CyclicBuffer. A thread-pool worker started by Start pulls them out in chunks of up to the
 * buffer's capacity and raises DataReceived. Bytes given to Write leave through the RelayOut event
 * instead. Close stops RelayIn from accepting input; the worker then drains what is still queued,
 * marks the connection disconnected and raises ConnectionClosed. Start and the worker hand over
 * through syncRoot, so a restart waits for the previous worker to finish.
 */
using eqo;
using System;
using System.Text;
using System.Threading;

namespace GalraRix
{
  public sealed class SemRelayConnection : SemNonSharedLockableConnection, ISemConnection, ISemRelayConnection
  {
    /// <summary>
    /// Differs from isRunning only during the drain after Close: isRunning is already false there,
    /// while this stays true until the worker ends.
    /// </summary>
    private bool isConnected;
    private EventHandler connectionClosed;
    private EventHandler<SemDataReceivedEventArgs> dataReceived;
    private EventHandler<SemDataReceivedEventArgs> relayOut;
    /// <summary>
    /// Guards the handover between Start and the worker, and is held for each read together with
    /// its DataReceived callback.
    /// </summary>
    private object syncRoot = new object();
    /// <summary>
    /// Reused for every read, so the next chunk overwrites what a DataReceived handler was given;
    /// handlers must copy any bytes they keep after returning.
    /// </summary>
    private byte[] readBuffer;
    private string name = ad.amv(-1462843297);
    private bool isRunning;
    /// <summary>
    /// Holds bytes between RelayIn and the read loop; it is created with the same capacity as
    /// readBuffer, so one read can ask for as many bytes as the buffer was created to hold.
    /// </summary>
    private CyclicBuffer buffer;

    public bool IsConnected
    {
      get
      {
        return this.isConnected;
      }
    }

    public string ConnectionInfo
    {
      get
      {
        return string.Format(ad.amv(-1462843311), (object) this.name, (object) this.buffer.CapacityPercentage);
      }
    }

    public ISemConnectionManager Manager
    {
      get
      {
        return null;
      }
    }

    public string Address
    {
      get
      {
        return this.name;
      }
    }

    public event EventHandler ConnectionClosed
    {
      // Each accessor builds the new delegate and swaps it in with Interlocked.CompareExchange,
      // retrying if another thread changed the field meanwhile, so concurrent adds and removes
      // never drop each other's handlers; the other accessors below use the same loop.
      add
      {
        EventHandler eventHandler = this.connectionClosed;
        EventHandler comparand;
        do
        {
          comparand = eventHandler;
          EventHandler value2 = (EventHandler) Delegate.Combine(comparand, value);
          eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.connectionClosed, value2, comparand);
        }
        while (eventHandler != comparand);
      }
      remove
      {
        EventHandler eventHandler = this.connectionClosed;
        EventHandler comparand;
        do
        {
          comparand = eventHandler;
          EventHandler value2 = (EventHandler) Delegate.Remove(comparand, value);
          eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.connectionClosed, value2, comparand);
        }
        while (eventHandler != comparand);
      }
    }

    public event EventHandler<SemDataReceivedEventArgs> DataReceived
    {
      add
      {
        EventHandler<SemDataReceivedEventArgs> eventHandler = this.dataReceived;
        EventHandler<SemDataReceivedEventArgs> comparand;
        do
        {
          comparand = eventHandler;
          EventHandler<SemDataReceivedEventArgs> value2 = (EventHandler<SemDataReceivedEventArgs>) Delegate.Combine(comparand, value);
          eventHandler = Interlocked.CompareExchange<EventHandler<SemDataReceivedEventArgs>>(ref this.dataReceived, value2, comparand);
        }
        while (eventHandler != comparand);
      }
      remove
      {
        EventHandler<SemDataReceivedEventArgs> eventHandler = this.dataReceived;
        EventHandler<SemDataReceivedEventArgs> comparand;
        do
        {
          comparand = eventHandler;
          EventHandler<SemDataReceivedEventArgs> value2 = (EventHandler<SemDataReceivedEventArgs>) Delegate.Remove(comparand, value);
          eventHandler = Interlocked.CompareExchange<EventHandler<SemDataReceivedEventArgs>>(ref this.dataReceived, value2, comparand);
        }
        while (eventHandler != comparand);
      }
    }

    public event EventHandler<SemDataReceivedEventArgs> RelayOut
    {
      add
      {
        EventHandler<SemDataReceivedEventArgs> eventHandler = this.relayOut;
        EventHandler<SemDataReceivedEventArgs> comparand;
        do
        {
          comparand = eventHandler;
          EventHandler<SemDataReceivedEventArgs> value2 = (EventHandler<SemDataReceivedEventArgs>) Delegate.Combine(comparand, value);
          eventHandler = Interlocked.CompareExchange<EventHandler<SemDataReceivedEventArgs>>(ref this.relayOut, value2, comparand);
        }
        while (eventHandler != comparand);
      }
      remove
      {
        EventHandler<SemDataReceivedEventArgs> eventHandler = this.relayOut;
        EventHandler<SemDataReceivedEventArgs> comparand;
        do
        {
          comparand = eventHandler;
          EventHandler<SemDataReceivedEventArgs> value2 = (EventHandler<SemDataReceivedEventArgs>) Delegate.Remove(comparand, value);
          eventHandler = Interlocked.CompareExchange<EventHandler<SemDataReceivedEventArgs>>(ref this.relayOut, value2, comparand);
        }
        while (eventHandler != comparand);
      }
    }

    internal SemRelayConnection(bool readOnly, uint capacity, string connectionName)
      : base(readOnly)
    {
      // Capacity below 1024 is raised to 1024, e.g. 100 gives 1024-byte buffers, while 32768 is
      // kept as is.
      capacity = Math.Max(1024U, capacity);
      this.readBuffer = new byte[(int) capacity];
      this.buffer = new CyclicBuffer(capacity);
      this.name = string.IsNullOrWhiteSpace(connectionName) ? ad.amv(-1462843297) : connectionName;
      // The worker is queued before the constructor returns, so a new instance is already running
      // and connected.
      this.Start();
    }

    public static ISemRelayConnection CreateConnection(bool readOnly)
    {
      // Uses a 32768-byte buffer and the default name.
      return (ISemRelayConnection) new SemRelayConnection(readOnly, 32768U, ad.amv(-1462843297));
    }

    public static ISemRelayConnection CreateConnection(bool readOnly, uint capacity, string name)
    {
      return (ISemRelayConnection) new SemRelayConnection(readOnly, capacity, name);
    }

    public void Close()
    {
      // Only ends the loop and releases any read waiting on the buffer; the worker still drains
      // queued bytes and raises ConnectionClosed on its own thread, so IsConnected can still be
      // true when Close returns.
      this.isRunning = false;
      this.buffer.ReleaseWaitingReads();
    }

    public void Start()
    {
      // A second Start while running throws; after Close it is allowed.
      if (this.isRunning)
        throw new InvalidOperationException(ad.amv(-1462839989));
      object syncRoot = this.syncRoot;
      bool lockTaken = false;
      try
      {
        Monitor.Enter(syncRoot, ref lockTaken);
        // A worker still draining after Close is waited for, so two workers never run at once.
        while (this.isConnected && !this.isRunning)
          Monitor.Wait(syncRoot);
        // Rechecked under the lock: if another Start won the race while this one waited, no second
        // worker is queued.
        if (!this.isRunning)
        {
          this.isRunning = true;
          this.isConnected = true;
          ThreadPool.QueueUserWorkItem(new WaitCallback(this.RunReadLoop), null);
        }
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit(syncRoot);
      }
    }

    public bool Write(byte[] dataToWrite)
    {
      // Outgoing data never enters the buffer; it goes straight to RelayOut subscribers, and only
      // when the base class's ResponseExpected is true. The result is then true even with no
      // subscriber, and false otherwise.
      if (this.ResponseExpected)
      {
        EventHandler<SemDataReceivedEventArgs> handler = this.relayOut;
        if (handler != null)
          handler(this, new SemDataReceivedEventArgs()
          {
            Data = dataToWrite,
            Offset = 0,
            Count = dataToWrite.Length
          });
        return true;
      }
      return false;
    }

    public bool Write(string dataToWrite)
    {
      // Encoding.ASCII turns every non-ASCII character into '?' before relaying.
      return this.Write(Encoding.ASCII.GetBytes(dataToWrite));
    }

    private void RunReadLoop(object state)
    {
      // IsConnected is true from Start until this worker ends. It turns false before
      // ConnectionClosed is raised, so a handler may call Start again.
      while (this.isRunning)
        this.ReadOnce();
      // Bytes queued before Close are still delivered: reading continues until BytesAvailable
      // reaches 0.
      while (this.buffer.BytesAvailable > 0)
        this.ReadOnce();
      lock (this.syncRoot)
      {
        this.isConnected = false;
        // Wakes any Start waiting in Monitor.Wait for this worker to finish.
        Monitor.PulseAll(this.syncRoot);
      }
      // Raised on the worker thread after syncRoot is released, not from within Close.
      EventHandler handler = this.connectionClosed;
      if (handler != null)
        handler(this, new EventArgs());
    }

    private void ReadOnce()
    {
      object syncRoot = this.syncRoot;
      bool lockTaken = false;
      try
      {
        Monitor.Enter(syncRoot, ref lockTaken);
        // Waits up to 5000 ms for data while holding syncRoot, so a concurrent Start blocks at
        // Monitor.Enter until the wait ends. A count of 0 delivers nothing, and the caller's loop
        // rechecks its condition.
        int count = this.buffer.WaitRead(this.readBuffer, 0, (uint) this.readBuffer.Length, 5000);
        if (count > 0)
        {
          EventHandler<SemDataReceivedEventArgs> handler = this.dataReceived;
          // The handler runs on the worker thread with syncRoot held and receives readBuffer
          // itself, at offset 0.
          if (handler != null)
            handler(this, new SemDataReceivedEventArgs()
            {
              Data = this.readBuffer,
              Offset = 0,
              Count = count
            });
          // Pauses 1 ms after each delivered chunk, still holding the lock.
          Thread.Sleep(1);
        }
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit(syncRoot);
      }
    }

    public bool RelayIn(byte[] dataToWrite)
    {
      // The shorter overloads pass a timeout of 0 to WaitWrite.
      return this.RelayIn(dataToWrite, 0, dataToWrite.Length, 0U);
    }

    public bool RelayIn(byte[] dataToWrite, int startOffset, int dataLength)
    {
      return this.RelayIn(dataToWrite, startOffset, dataLength, 0U);
    }

    public bool RelayIn(byte[] dataToWrite, int startOffset, int dataLength, uint timeOutPeriod)
    {
      // After Close, input is refused with false and the buffer is not touched; otherwise
      // WaitWrite's result is returned.
      if (!this.isRunning)
        return false;
      return this.buffer.WaitWrite(dataToWrite, startOffset, (uint) dataLength, (int) timeOutPeriod);
    }
  }
}
