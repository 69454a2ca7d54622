using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using GalraRix;

namespace App.Interop
{
    /// <summary>
    /// Adapts the dongle to the parser framework's connection interface. Outgoing writes are routed
    /// through the owning session, and incoming data is pushed in through RaiseDataReceived.
    /// </summary>
    sealed class DongleConnection : SemNonSharedLockableConnection, ISemConnection
    {
        private SensorSession session;
        private EventHandler<SemDataReceivedEventArgs> dataReceived;
        private EventHandler connectionClosed;
        private object syncRoot = new object();
        /// <summary>
        /// Starts true because the object is only created for a dongle whose link already exists.
        /// </summary>
        private bool isConnected = true;

        public DongleConnection(SensorSession session)
        {
            this.session = session;
        }

        public ISemConnectionManager Manager
        {
            get
            {
                return session.GetDongleManager();
            }
        }

        public string ConnectionInfo
        {
            get
            {
                return "Dongle (" + session.GetDeviceName() + ")";
            }
        }

        public string Address
        {
            get
            {
                return session.GetDeviceName();
            }
        }

        public bool IsConnected
        {
            get
            {
                return isConnected;
            }
        }

        public event EventHandler<SemDataReceivedEventArgs> DataReceived
        {
            add
            {
                // Lock-free add: the combined delegate is published only if the field still holds
                // the value it was built from, otherwise the loop retries with the newer value. A
                // concurrent add or remove is therefore never lost.
                EventHandler<SemDataReceivedEventArgs> current = dataReceived;
                EventHandler<SemDataReceivedEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<SemDataReceivedEventArgs> combined = previous + value;
                    current = System.Threading.Interlocked.CompareExchange(ref dataReceived, combined, previous);
                }
                while (current != previous);
            }
            remove
            {
                // Same compare-and-retry pattern as add; removing a handler that was never added
                // leaves the list unchanged and the loop ends after one pass.
                EventHandler<SemDataReceivedEventArgs> current = dataReceived;
                EventHandler<SemDataReceivedEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<SemDataReceivedEventArgs> combined = previous - value;
                    current = System.Threading.Interlocked.CompareExchange(ref dataReceived, combined, previous);
                }
                while (current != previous);
            }
        }

        internal void RaiseDataReceived(byte[] data, int offset, int count)
        {
            // The delegate is copied once so an unsubscribe after the null check cannot turn the
            // invocation into a null call.
            EventHandler<SemDataReceivedEventArgs> handler = dataReceived;
            if (handler != null)
            {
                // Serializes handler invocation, so two reader threads never run subscribers at
                // the same time for this connection. Handlers run while the lock is held and must
                // not block on another thread that also raises data here.
                lock (syncRoot)
                {
                    // The logged length and text cover only the offset..offset+count slice.
                    DebugOutputFilter.Log(DebugOutputFilter.IWrapDeviceConnectionRawData, "iWrap Received Raw Data (" + count + "): " + Encoding.ASCII.GetString(data, offset, count) + ")");
                    SemDataReceivedEventArgs args = new SemDataReceivedEventArgs()
                    {
                        Data = data,
                        Offset = offset,
                        Count = count
                    };
                    handler(this, args);
                }
            }
        }

        public event EventHandler ConnectionClosed
        {
            add
            {
                EventHandler current = connectionClosed;
                EventHandler previous;
                do
                {
                    previous = current;
                    EventHandler combined = previous + value;
                    current = System.Threading.Interlocked.CompareExchange(ref connectionClosed, combined, previous);
                }
                while (current != previous);
            }
            remove
            {
                EventHandler current = connectionClosed;
                EventHandler previous;
                do
                {
                    previous = current;
                    EventHandler combined = previous - value;
                    current = System.Threading.Interlocked.CompareExchange(ref connectionClosed, combined, previous);
                }
                while (current != previous);
            }
        }

        public bool Write(byte[] data)
        {
            // With no session the write reports false instead of throwing.
            if (session != null)
            {
                // Bytes are turned into text as ASCII before sending, so any byte above 0x7F
                // reaches the session as '?' and binary payloads do not go through unchanged.
                return session.SendToConnection(Encoding.ASCII.GetString(data), this);
            }

            return false;
        }

        public bool Write(string data)
        {
            if (session != null)
            {
                return session.SendToConnection(data, this);
            }

            return false;
        }

        public void Close()
        {
            // The flag is cleared before handlers run, so a handler that reads IsConnected already
            // sees false. Calling Close twice raises ConnectionClosed twice.
            isConnected = false;
            EventHandler handler = connectionClosed;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }
    }
}
namespace App.Interop
{
	/// <summary>
	/// Thin wrapper over the USB bridge driver that keeps the single device handle from the last
	/// open. Every per-device call uses that stored handle, so only one device can be driven
	/// through an instance at a time.
	/// </summary>
	internal sealed class SiUsbNative : INativeBridge
	{
		private IntPtr handle = IntPtr.Zero;
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_GetNumDevices")]
		public static extern UsbStatus GetNumDevices(ref uint p0);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_GetProductString")]
		public static extern UsbStatus GetProductString(uint p0, StringBuilder p1, ProductStringFlag p2);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_Open")]
		private static extern UsbStatus Open(uint p0, ref IntPtr p1);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_Close")]
		private static extern UsbStatus CloseDevice(IntPtr p0);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_ResetDevice")]
		private static extern UsbStatus ResetDevice(IntPtr p0);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_Read")]
		private static extern UsbStatus Read(IntPtr p0, byte[] p1, uint p2, ref uint p3, IntPtr p4);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_Write")]
		private static extern UsbStatus Write(IntPtr p0, byte[] p1, uint p2, ref uint p3, IntPtr p4);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_DeviceIOControl")]
		private static extern UsbStatus DeviceIoControl(IntPtr p0, uint p1, byte[] p2, uint p3, byte[] p4, uint p5, ref uint p6);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_FlushBuffers")]
		private static extern UsbStatus FlushBuffers(IntPtr p0, byte p1, byte p2);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_SetTimeouts")]
		public static extern UsbStatus SetTimeouts(uint p0, uint p1);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_GetTimeouts")]
		public static extern UsbStatus GetTimeouts(ref uint p0, ref uint p1);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_CheckRXQueue")]
		private static extern UsbStatus CheckRxQueue(IntPtr p0, ref uint p1, ref RxQueueStatus p2);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_SetBaudRate")]
		private static extern UsbStatus SetBaudRate(IntPtr p0, uint p1);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_SetBaudDivisor")]
		private static extern UsbStatus SetBaudDivisor(IntPtr p0, ushort p1);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_SetLineControl")]
		private static extern UsbStatus SetLineControl(IntPtr p0, ushort p1);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_SetFlowControl")]
		private static extern UsbStatus SetFlowControl(IntPtr p0, FlowControlLine p1, FlowControlLine p2, FlowControlLine p3, FlowControlLine p4, FlowControlLine p5, bool p6);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_GetModemStatus")]
		private static extern UsbStatus GetModemStatus(IntPtr p0, ref byte p1);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_SetBreak")]
		private static extern UsbStatus SetBreak(IntPtr p0, ushort p1);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_ReadLatch")]
		private static extern UsbStatus ReadLatch(IntPtr p0, ref LatchState p1);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_WriteLatch")]
		private static extern UsbStatus WriteLatch(IntPtr p0, LatchState p1, LatchState p2);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_GetPartNumber")]
		private static extern UsbStatus GetPartNumber(IntPtr p0, ref PartNumberInfo p1);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_GetDeviceProductString")]
		private static extern UsbStatus GetDeviceProductString(IntPtr p0, byte[] p1, ref byte p2, bool p3);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_GetDLLVersion")]
		private static extern UsbStatus GetDllVersion(ref uint p0, ref uint p1);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_GetDriverVersion")]
		private static extern UsbStatus GetDriverVersion(ref uint p0, ref uint p1);
		/// <summary>
		/// Returns how many devices are attached. Index values passed to ReadText and GetHandle
		/// range from 0 to this count minus one.
		/// </summary>
		public UsbStatus ReadSize(ref uint numDevices)
		{
			UsbStatus status = GetNumDevices(ref numDevices);
			return status;
		}
		public UsbStatus ReadText(uint deviceIndex, StringBuilder productString, ProductStringFlag flag)
		{
			uint index = deviceIndex;
			StringBuilder buffer = productString;
			ProductStringFlag options = flag;
			UsbStatus status = GetProductString(index, buffer, options);
			return status;
		}
		public UsbStatus GetHandle(uint deviceIndex, ref IntPtr deviceHandle)
		{
			UsbStatus status = Open(deviceIndex, ref deviceHandle);
			// The handle is stored even when the open fails, so later calls go to whatever the
			// driver wrote back.
			this.handle = deviceHandle;
			return status;
		}
		public UsbStatus Close()
		{
			UsbStatus status = CloseDevice(this.handle);
			// The handle is kept after a failed close so the caller can retry with it.
			if (status == UsbStatus.Success)
			{
				this.handle = IntPtr.Zero;
			}
			return status;
		}
		/// <summary>
		/// Resets the device through the driver without clearing the stored handle.
		/// </summary>
		public UsbStatus Shutdown()
		{
			UsbStatus status = ResetDevice(this.handle);
			return status;
		}
		/// <summary>
		/// Despite its name this performs a plain driver read into buffer. bytesRead receives the
		/// count actually transferred, which can be less than bytesToRead.
		/// </summary>
		public UsbStatus EncryptBlock(byte[] buffer, uint bytesToRead, ref uint bytesRead, IntPtr overlapped)
		{
			IntPtr device = this.handle;
			byte[] data = buffer;
			uint length = bytesToRead;
			UsbStatus status = Read(device, data, length, ref bytesRead, overlapped);
			return status;
		}
		/// <summary>
		/// Despite its name this performs a plain driver write. bytesWritten receives the count the
		/// driver accepted.
		/// </summary>
		public UsbStatus DecryptBlock(byte[] buffer, uint bytesToWrite, ref uint bytesWritten, IntPtr overlapped)
		{
			IntPtr device = this.handle;
			byte[] data = buffer;
			uint length = bytesToWrite;
			UsbStatus status = Write(device, data, length, ref bytesWritten, overlapped);
			return status;
		}
		/// <summary>
		/// Flushes the device buffers. Each byte argument chooses whether the transmit or receive
		/// side is flushed.
		/// </summary>
		public UsbStatus CompareBytes(byte flushTransmit, byte flushReceive)
		{
			IntPtr device = this.handle;
			byte transmit = flushTransmit;
			byte receive = flushReceive;
			UsbStatus status = FlushBuffers(device, transmit, receive);
			return status;
		}
		/// <summary>
		/// Sets the driver's read and write timeouts. These are not tied to the stored handle, so
		/// they affect the driver as a whole.
		/// </summary>
		public UsbStatus CompareValues(uint readTimeout, uint writeTimeout)
		{
			uint read = readTimeout;
			uint write = writeTimeout;
			UsbStatus status = SetTimeouts(read, write);
			return status;
		}
		/// <summary>
		/// Reads the current timeouts back into the two ref arguments.
		/// </summary>
		public UsbStatus SwapValues(ref uint readTimeout, ref uint writeTimeout)
		{
			UsbStatus status = GetTimeouts(ref readTimeout, ref writeTimeout);
			return status;
		}
		/// <summary>
		/// Reports how many bytes are waiting in the receive queue along with the queue state, so a
		/// caller can size a read before making it.
		/// </summary>
		public UsbStatus FetchRecord(ref uint bytesInQueue, ref RxQueueStatus queueStatus)
		{
			IntPtr device = this.handle;
			UsbStatus status = CheckRxQueue(device, ref bytesInQueue, ref queueStatus);
			return status;
		}
		/// <summary>
		/// Sets the bridge's baud rate on the open device.
		/// </summary>
		public UsbStatus SeekPosition(uint baudRate)
		{
			IntPtr device = this.handle;
			uint rate = baudRate;
			UsbStatus status = SetBaudRate(device, rate);
			return status;
		}
		/// <summary>
		/// Sends the raw line-control word to the driver unchanged.
		/// </summary>
		public UsbStatus SetFlags(ushort lineControl)
		{
			IntPtr device = this.handle;
			ushort control = lineControl;
			UsbStatus status = SetLineControl(device, control);
			return status;
		}
		public UsbStatus SetFlowControl(FlowControlLine ctsMaskCode, FlowControlLine rtsMaskCode, FlowControlLine dtrMaskCode, FlowControlLine dsrMaskCode, FlowControlLine dcdMaskCode, bool flowXonXoff)
		{
			IntPtr device = this.handle;
			FlowControlLine cts = ctsMaskCode;
			FlowControlLine rts = rtsMaskCode;
			UsbStatus status = SetFlowControl(device, cts, rts, dtrMaskCode, dsrMaskCode, dcdMaskCode, flowXonXoff);
			return status;
		}
		public UsbStatus ReadByte(ref byte modemStatus)
		{
			IntPtr device = this.handle;
			UsbStatus status = GetModemStatus(device, ref modemStatus);
			return status;
		}
		/// <summary>
		/// Reads the product string of the open device into productString. length is updated to the
		/// number of bytes returned.
		/// </summary>
		public UsbStatus WriteByte(byte[] productString, ref byte length, bool convertToAscii)
		{
			IntPtr device = this.handle;
			byte[] buffer = productString;
			UsbStatus status = GetDeviceProductString(device, buffer, ref length, convertToAscii);
			return status;
		}
	}
}
