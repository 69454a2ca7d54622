using System;
using System.Runtime.InteropServices;
using System.Text;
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
