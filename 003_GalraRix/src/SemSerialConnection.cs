/*
 * Drives a serial port as a connection. Connect takes a SemSerialPort and sets 38400 baud, no
 * handshake, no parity, one stop bit and a 100 ms write timeout. It then opens the port and
 * subscribes OnPortDataReceived, which reads the waiting bytes into one shared buffer and raises
 * DataReceived. Writes go out under writeLock, and TransferMode retunes baud rate and handshake
 * for file or firmware transfer. Write failures, read failures and Close all end in ClosePort,
 * which detaches, discards, closes and nulls the port under closeLock. It raises ConnectionClosed
 * only for the call that found a port.
 */
using eqo;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace GalraRix
{
  public sealed class SemSerialConnection : SemNonSharedLockableConnection, ISemConnection, ISemFileTransferOperations, ISemWiredConnection
  {
    private SemSerialPort port;
    /// <summary>
    /// Stays true until Connect asks SemSerialPort.IsWiredConnection, so before that ConnectionInfo
    /// picks its first string.
    /// </summary>
    private bool isWired = true;
    private ISemConnectionManager manager;
    private object writeLock = new object();
    private SemFileTransferOperationMode transferMode;
    private Stack<int> channelIds;
    /// <summary>
    /// Counts consecutive timeouts of Write(string); its successful writes reset it, and
    /// Write(byte[]) never touches it.
    /// </summary>
    private int writeTimeoutCount;
    private string portName;
    private EventHandler<SemDataReceivedEventArgs> dataReceived;
    private EventHandler connectionClosed;
    /// <summary>
    /// Serializes ClosePort, so each port is closed, and ConnectionClosed raised for it, at most
    /// once.
    /// </summary>
    private object closeLock = new object();
    /// <summary>
    /// One 65535-byte array is reused by every read; DataReceived handlers get this array and must
    /// copy any bytes they keep.
    /// </summary>
    private byte[] readBuffer = new byte[65535];

    public bool IsWired
    {
      get
      {
        return this.isWired;
      }
    }

    public ISemConnectionManager Manager
    {
      get
      {
        return this.manager;
      }
    }

    public SemFileTransferOperationMode TransferMode
    {
      get
      {
        return this.transferMode;
      }
      set
      {
        // Setting the current mode again does nothing: no pause and no port changes.
        if (this.transferMode == value)
          return;
        this.transferMode = value;
        // Every change pauses the calling thread 500 ms, then sets baud rate and handshake.
        // Command and FirmwareTransfer02 use 38400 with none, FirmwareTransfer01 uses 38400 with
        // XOn/XOff, and FileTransfer uses 2,000,000 with RTS/CTS hardware handshake. Other values
        // only update the stored mode.
        switch (value)
        {
          case SemFileTransferOperationMode.Command:
            Thread.Sleep(500);
            this.port.BaudRate = 38400;
            this.port.Handshake = Handshake.None;
            DebugOutputFilter.Log(DebugOutputFilter.SerialConnection, this.portName + ad.amv(-1462843272));
            break;
          case SemFileTransferOperationMode.FileTransfer:
            Thread.Sleep(500);
            this.port.BaudRate = 2000000;
            this.port.Handshake = Handshake.RequestToSend;
            DebugOutputFilter.Log(DebugOutputFilter.SerialConnection, this.portName + ad.amv(-1462843346));
            break;
          case SemFileTransferOperationMode.FirmwareTransfer01:
            Thread.Sleep(500);
            this.port.BaudRate = 38400;
            this.port.Handshake = Handshake.XOnXOff;
            DebugOutputFilter.Log(DebugOutputFilter.SerialConnection, this.portName + ad.amv(-1462842936));
            break;
          case SemFileTransferOperationMode.FirmwareTransfer02:
            Thread.Sleep(500);
            this.port.BaudRate = 38400;
            this.port.Handshake = Handshake.None;
            DebugOutputFilter.Log(DebugOutputFilter.SerialConnection, this.portName + ad.amv(-1462842936));
            break;
        }
      }
    }

    public bool IsConnected
    {
      get
      {
        // False before Connect is given a port and after ClosePort, which nulls it.
        if (this.port == null)
          return false;
        return this.port.IsOpen;
      }
    }

    public string ConnectionInfo
    {
      get
      {
        // Only the isWired choice varies with state; the rest is fixed text around the port name.
        string str = this.isWired ? ad.amv(-1462842645) : ad.amv(-1462842681);
        return str + ad.amv(-1462837971) + this.portName + ad.amv(-1462838266);
      }
    }

    public string Address
    {
      get
      {
        // portName survives ClosePort, so the address stays available after closing; it is null
        // only until Connect is given a port.
        if (this.portName == null)
          return null;
        return this.portName.Replace(ad.amv(-1462842635), string.Empty);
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

    public event EventHandler ConnectionClosed
    {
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

    internal SemSerialConnection(ISemConnectionManager manager)
    {
      this.manager = manager;
    }

    public static ISemConnection CreateConnection(string portName)
    {
      // Creates a connection with no manager and returns null when Connect reports failure.
      SemSerialConnection connection = new SemSerialConnection(null);
      if (connection.Connect(new SemSerialPort(portName)))
        return connection;
      return null;
    }

    internal SemSerialPort Port
    {
      get
      {
        return this.port;
      }
    }

    internal string PortName
    {
      get
      {
        return this.portName;
      }
    }

    public void Close()
    {
      // Takes the same path as a failed write or read, so ConnectionClosed is raised here too when
      // a port was open.
      this.ClosePort();
    }

    public bool Write(byte[] dataToWrite)
    {
      // The whole array is logged as ASCII and written while holding writeLock, so concurrent
      // Write calls go out one after another.
      try
      {
        object lockObject = this.writeLock;
        bool lockTaken = false;
        try
        {
          Monitor.Enter(lockObject, ref lockTaken);
          DebugOutputFilter.Log(DebugOutputFilter.SerialConnection, ad.amv(-1462842882) + Encoding.ASCII.GetString(dataToWrite, 0, dataToWrite.Length));
          this.port.Write(dataToWrite, 0, dataToWrite.Length);
        }
        finally
        {
          if (lockTaken)
            Monitor.Exit(lockObject);
        }
        return true;
      }
      catch (TimeoutException)
      {
        // A timeout leaves the port open and returns false; unlike Write(string), it does not
        // count toward closing.
        DebugOutputFilter.Log(DebugOutputFilter.SerialConnection, ad.amv(-1462842993) + this.portName + ad.amv(-1462842984) + Encoding.ASCII.GetString(dataToWrite, 0, dataToWrite.Length));
      }
      catch (Exception ex)
      {
        // Any other failure closes the port, raising ConnectionClosed if a port was open.
        DebugOutputFilter.Log(DebugOutputFilter.SerialConnection, ad.amv(-1462842946) + ex.Message);
        this.Close();
      }
      return false;
    }

    public bool Write(string dataToWrite)
    {
      try
      {
        object lockObject = this.writeLock;
        bool lockTaken = false;
        try
        {
          Monitor.Enter(lockObject, ref lockTaken);
          DebugOutputFilter.Log(DebugOutputFilter.SerialConnection, ad.amv(-1462842882) + dataToWrite);
          this.port.Write(dataToWrite);
          // A successful string write clears the run of timeouts.
          this.writeTimeoutCount = 0;
        }
        finally
        {
          if (lockTaken)
            Monitor.Exit(lockObject);
        }
        return true;
      }
      catch (TimeoutException)
      {
        DebugOutputFilter.Log(DebugOutputFilter.SerialConnection, ad.amv(-1462842993) + this.portName + ad.amv(-1462842984) + dataToWrite);
        // Three timeouts in a row close the port. For example, two timeouts leave the count at 2
        // and each returns false; the third reaches 3 and calls Close. Any success in between
        // starts again from 0.
        int timeouts = this.writeTimeoutCount + 1;
        this.writeTimeoutCount = timeouts;
        if (timeouts >= 3)
          this.Close();
      }
      catch (Exception ex)
      {
        DebugOutputFilter.Log(DebugOutputFilter.SerialConnection, ad.amv(-1462842946) + ex.Message);
        this.Close();
      }
      return false;
    }

    internal bool Connect(SemSerialPort serialPort)
    {
      // The port is stored even when null, so IsConnected then reports false.
      this.port = serialPort;
      if (serialPort == null)
        return false;
      this.channelIds = new Stack<int>();
      // Pushing 9 down to 0 fills the stack with ten ids and leaves 0 on top, so pops yield 0, 1,
      // 2 and so on.
      for (int index = 9; index >= 0; --index)
        this.channelIds.Push(index);
      try
      {
        this.SetPortName(serialPort.PortName);
        SerialPortFixer.Execute(serialPort.PortName);
        // Set directly rather than through TransferMode, which skips the 500 ms pause. The
        // settings below are the Command ones, so setting TransferMode to Command later changes
        // nothing.
        this.transferMode = SemFileTransferOperationMode.Command;
        serialPort.DataReceived += new SerialDataReceivedEventHandler(this.OnPortDataReceived);
        serialPort.BaudRate = 38400;
        serialPort.Handshake = Handshake.None;
        serialPort.Parity = Parity.None;
        serialPort.StopBits = StopBits.One;
        serialPort.WriteTimeout = 100;
        if (!serialPort.IsOpen)
        {
          DebugOutputFilter.Log(DebugOutputFilter.SerialConnection, ad.amv(-1462843072) + this.PortName);
          // An already open port is kept open and only reconfigured by the settings above.
          serialPort.Open();
        }
        // Determined only after the port opened; if opening throws, isWired keeps its previous
        // value.
        this.isWired = SemSerialPort.IsWiredConnection(this.PortName);
        return true;
      }
      catch
      {
        // Any failure closes a port this call may have opened and returns false; portName has
        // already been set by then.
        if (serialPort.IsOpen)
          serialPort.Close();
        return false;
      }
    }

    private void SetPortName(string name)
    {
      this.portName = name;
    }

    private void ClosePort()
    {
      try
      {
        bool closed = false;
        object lockObject = this.closeLock;
        bool lockTaken = false;
        try
        {
          Monitor.Enter(lockObject, ref lockTaken);
          if (this.port != null)
          {
            DebugOutputFilter.Log(DebugOutputFilter.SerialConnection, ad.amv(-1462843032) + this.PortName);
            // Discard and close errors (e.g. a removed device) are ignored so the port still gets
            // closed, nulled and ConnectionClosed raised.
            try
            {
              // The handler is detached first, then both buffers are discarded before the port is
              // closed.
              this.port.DataReceived -= new SerialDataReceivedEventHandler(this.OnPortDataReceived);
              this.port.DiscardInBuffer();
              this.port.DiscardOutBuffer();
            }
            catch
            {
            }
            try
            {
              this.port.Close();
            }
            catch
            {
            }
            // Nulling the port under the lock means a later ClosePort finds nothing to close and
            // raises no second ConnectionClosed.
            this.port = null;
            closed = true;
          }
        }
        finally
        {
          if (lockTaken)
            Monitor.Exit(lockObject);
        }
        if (!closed)
          return;
        // Raised after closeLock is released; an exception thrown by a handler is swallowed by the
        // outer catch.
        EventHandler handler = this.connectionClosed;
        if (handler == null)
          return;
        handler(this, new EventArgs());
      }
      catch
      {
      }
    }

    private void OnPortDataReceived(object sender, SerialDataReceivedEventArgs e)
    {
      byte[] buffer = this.readBuffer;
      int index = 0;
      int count = 0;
      try
      {
        // BytesToRead sizes the read; with nothing waiting, the event is ignored.
        count = this.port.BytesToRead;
        if (count < 1)
          return;
        // count becomes the value Read returns, and that is the number logged and delivered.
        count = this.port.Read(buffer, index, Math.Max(count, 1));
        DebugOutputFilter.Log(DebugOutputFilter.SerialConnectionRawData, ad.amv(-1462843021) + this.PortName + ad.amv(-1462843131) + (object) count + ad.amv(-1462843114) + Encoding.ASCII.GetString(buffer, index, count) + ad.amv(-1462838266));
      }
      catch (TimeoutException)
      {
        // A read timeout is logged and dropped; the port stays open and no event is raised.
        DebugOutputFilter.Log(DebugOutputFilter.SerialConnectionRawData, ad.amv(-1462843021) + this.PortName + ad.amv(-1462843100));
        return;
      }
      catch
      {
        // After a read failure the port is closed and nothing is delivered: the shared buffer
        // was not filled.
        this.ClosePort();
        return;
      }
      EventHandler<SemDataReceivedEventArgs> handler = this.dataReceived;
      if (handler == null)
        return;
      // Delivered at offset 0 in the shared readBuffer, on the thread that raised the port's
      // event.
      handler(this, new SemDataReceivedEventArgs()
      {
        Data = buffer,
        Count = count,
        Offset = index
      });
    }

    public bool ClearBuffers()
    {
      // Returns true only when a port exists and both discards succeed; a null port or a failing
      // discard gives false.
      try
      {
        if (this.port != null)
        {
          this.port.DiscardInBuffer();
          this.port.DiscardOutBuffer();
          return true;
        }
      }
      catch
      {
      }
      return false;
    }
  }
}
