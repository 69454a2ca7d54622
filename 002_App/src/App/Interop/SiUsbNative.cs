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
		public static extern UsbStatus SiGetNumDevices(ref uint lpuiNumDevices);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_GetProductString")]
		public static extern UsbStatus SiGetProductString(uint uiDeviceNum, StringBuilder lpProduct, ProductStringFlag fiEncoding);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_Open")]
		private static extern UsbStatus SiOpen(uint uiDeviceNum, ref IntPtr lpuiDeviceHandle);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_Close")]
		private static extern UsbStatus SiClose(IntPtr uiDeviceHandle);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_ResetDevice")]
		private static extern UsbStatus SiResetDevice(IntPtr uiDeviceHandle);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_Read")]
		private static extern UsbStatus SiRead(IntPtr uiDeviceHandle, byte[] pucBuffer, uint uiNumBytesToRead, ref uint lpiNumBytesRead, IntPtr lpOverlapped);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_Write")]
		private static extern UsbStatus SiWrite(IntPtr uiDeviceHandle, byte[] pucBuffer, uint uiNumBytesToWrite, ref uint lpuiNumBytesWritten, IntPtr lpOverlapped);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_DeviceIOControl")]
		private static extern UsbStatus SiDeviceIoControl(IntPtr uiDeviceHandle, uint uiPartOverride, byte[] pInBuffer, uint uiBytesToTransfer, byte[] pInBuffer1, uint uiBytesToTransfer1, ref uint pdwBytesTransferred);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_FlushBuffers")]
		private static extern UsbStatus SiFlushBuffers(IntPtr uiDeviceHandle, byte siTransmitFlushMask, byte siReceiveFlushMask);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_SetTimeouts")]
		public static extern UsbStatus SiSetTimeouts(uint uiReadTimeout, uint uiWriteTimeout);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_GetTimeouts")]
		public static extern UsbStatus SiGetTimeouts(ref uint lpuiReadTimeout, ref uint lpuiWriteTimeout);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_CheckRXQueue")]
		private static extern UsbStatus SiCheckRxQueue(IntPtr uiDeviceHandle, ref uint uiBytesInQueue, ref RxQueueStatus bCharacterPresent);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_SetBaudRate")]
		private static extern UsbStatus SiSetBaudRate(IntPtr uiDeviceHandle, uint uiBaudRate);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_SetBaudDivisor")]
		private static extern UsbStatus SiSetBaudDivisor(IntPtr uiDeviceHandle, ushort uiDivisor);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_SetLineControl")]
		private static extern UsbStatus SiSetLineControl(IntPtr uiDeviceHandle, ushort uiLineControl);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_SetFlowControl")]
		private static extern UsbStatus SiSetFlowControl(IntPtr uiDeviceHandle, FlowControlLine siCtsFlowEnable, FlowControlLine siRtsFlowEnable, FlowControlLine siDtrFlowEnable, FlowControlLine siDsrFlowEnable, FlowControlLine siDcdFlowEnable, bool firstCTSTimeout);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_GetModemStatus")]
		private static extern UsbStatus SiGetModemStatus(IntPtr uiDeviceHandle, ref byte uiStatusValue);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_SetBreak")]
		private static extern UsbStatus SiSetBreak(IntPtr uiDeviceHandle, ushort uiState);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_ReadLatch")]
		private static extern UsbStatus SiReadLatch(IntPtr uiDeviceHandle, ref LatchState lpusLatch);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_WriteLatch")]
		private static extern UsbStatus SiWriteLatch(IntPtr uiDeviceHandle, LatchState usLatchValue, LatchState usLatchMask);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_GetPartNumber")]
		private static extern UsbStatus SiGetPartNumber(IntPtr uiDeviceHandle, ref PartNumberInfo pusPartNumber);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_GetDeviceProductString")]
		private static extern UsbStatus SiGetDeviceProductString(IntPtr uiDeviceHandle, byte[] cBufPtr, ref byte lengthPtr, bool flags);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_GetDLLVersion")]
		private static extern UsbStatus SiGetDllVersion(ref uint lpuiVersion, ref uint lpuiVersionCom);
		[DllImport("SiUSBXp.dll", EntryPoint = "SI_GetDriverVersion")]
		private static extern UsbStatus SiGetDriverVersion(ref uint uiHighVer, ref uint uiLowVer);
		/// <summary>
		/// Returns how many devices are attached. Index values passed to GetProductString and Open
		/// range from 0 to this count minus one.
		/// </summary>
		public UsbStatus GetNumDevices(ref uint numDevices)
		{
			return SiGetNumDevices(ref numDevices);
		}
		public UsbStatus GetProductString(uint deviceIndex, StringBuilder productString, ProductStringFlag flag)
		{
			return SiGetProductString(deviceIndex, productString, flag);
		}
		public UsbStatus Open(uint deviceIndex, ref IntPtr deviceHandle)
		{
			UsbStatus status = SiOpen(deviceIndex, ref deviceHandle);
			// The handle is stored even when the open fails, so later calls go to whatever the
			// driver wrote back.
			this.handle = deviceHandle;
			return status;
		}
		public UsbStatus Close()
		{
			UsbStatus status = SiClose(this.handle);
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
		public UsbStatus ResetDevice()
		{
			return SiResetDevice(this.handle);
		}
		/// <summary>
		/// Performs a plain driver read into buffer. bytesRead receives the
		/// count actually transferred, which can be less than bytesToRead.
		/// </summary>
		public UsbStatus Read(byte[] buffer, uint bytesToRead, ref uint bytesRead, IntPtr overlapped)
		{
			return SiRead(this.handle, buffer, bytesToRead, ref bytesRead, overlapped);
		}
		/// <summary>
		/// Performs a plain driver write. bytesWritten receives the count the
		/// driver accepted.
		/// </summary>
		public UsbStatus Write(byte[] buffer, uint bytesToWrite, ref uint bytesWritten, IntPtr overlapped)
		{
			return SiWrite(this.handle, buffer, bytesToWrite, ref bytesWritten, overlapped);
		}
		/// <summary>
		/// Flushes the device buffers. Each byte argument chooses whether the transmit or receive
		/// side is flushed.
		/// </summary>
		public UsbStatus FlushBuffers(byte flushTransmit, byte flushReceive)
		{
			return SiFlushBuffers(this.handle, flushTransmit, flushReceive);
		}
		/// <summary>
		/// Sets the driver's read and write timeouts. These are not tied to the stored handle, so
		/// they affect the driver as a whole.
		/// </summary>
		public UsbStatus SetTimeouts(uint readTimeout, uint writeTimeout)
		{
			return SiSetTimeouts(readTimeout, writeTimeout);
		}
		/// <summary>
		/// Reads the current timeouts back into the two ref arguments.
		/// </summary>
		public UsbStatus GetTimeouts(ref uint readTimeout, ref uint writeTimeout)
		{
			return SiGetTimeouts(ref readTimeout, ref writeTimeout);
		}
		/// <summary>
		/// Reports how many bytes are waiting in the receive queue along with the queue state, so a
		/// caller can size a read before making it.
		/// </summary>
		public UsbStatus CheckRxQueue(ref uint bytesInQueue, ref RxQueueStatus queueStatus)
		{
			return SiCheckRxQueue(this.handle, ref bytesInQueue, ref queueStatus);
		}
		/// <summary>
		/// Sets the bridge's baud rate on the open device.
		/// </summary>
		public UsbStatus SetBaudRate(uint baudRate)
		{
			return SiSetBaudRate(this.handle, baudRate);
		}
		/// <summary>
		/// Sends the raw line-control word to the driver unchanged.
		/// </summary>
		public UsbStatus SetLineControl(ushort lineControl)
		{
			return SiSetLineControl(this.handle, lineControl);
		}
		public UsbStatus SetFlowControl(FlowControlLine ctsMaskCode, FlowControlLine rtsMaskCode, FlowControlLine dtrMaskCode, FlowControlLine dsrMaskCode, FlowControlLine dcdMaskCode, bool flowXonXoff)
		{
			return SiSetFlowControl(this.handle, ctsMaskCode, rtsMaskCode, dtrMaskCode, dsrMaskCode, dcdMaskCode, flowXonXoff);
		}
		public UsbStatus GetModemStatus(ref byte modemStatus)
		{
			return SiGetModemStatus(this.handle, ref modemStatus);
		}
		/// <summary>
		/// Reads the product string of the open device into productString. length is updated to the
		/// number of bytes returned.
		/// </summary>
		public UsbStatus GetDeviceProductString(byte[] productString, ref byte length, bool convertToAscii)
		{
			return SiGetDeviceProductString(this.handle, productString, ref length, convertToAscii);
		}
	}
}
