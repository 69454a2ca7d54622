using System;
using System.Runtime.InteropServices;
using System.Text;
namespace App.Interop
{
    internal sealed class SiUsbXp3Driver : INativeBridge
    {
        ///***************************************************************************
        /// *
        /// * DESCRIPTION
        /// *	This class encapsulates all Platform Invocation into the native DLL.
        /// *
        /// ***************************************************************************/

        #region PInvoke functions

        [DllImport("SiUSBXp3.dll", EntryPoint = "SI_GetNumDevices", CharSet = CharSet.Ansi)]
        private static extern UsbStatus SiGetNumDevices(ref uint lpuiNumDevices);
        [DllImport("SiUSBXp3.dll", EntryPoint = "SI_GetProductString", CharSet = CharSet.Ansi)]
        private static extern UsbStatus SiGetProductString(uint uiDeviceNum, StringBuilder lpProduct, ProductStringFlag fiEncoding);
        [DllImport("SiUSBXp3.dll", EntryPoint = "SI_Open")]
        private static extern UsbStatus SiOpen(uint uiDeviceNum, ref IntPtr lpuiDeviceHandle);
        [DllImport("SiUSBXp3.dll", EntryPoint = "SI_Close")]
        private static extern UsbStatus SiClose(IntPtr uiDeviceHandle);
        [DllImport("SiUSBXp3.dll", EntryPoint = "SI_ResetDevice")]
        private static extern UsbStatus SiResetDevice(IntPtr uiDeviceHandle);
        [DllImport("SiUSBXp3.dll", EntryPoint = "SI_Read")]
        private static extern UsbStatus SiRead(IntPtr uiDeviceHandle, byte[] pucBuffer, uint uiNumBytesToRead, ref uint lpiNumBytesRead, IntPtr lpOverlapped);
        [DllImport("SiUSBXp3.dll", EntryPoint = "SI_Write")]
        private static extern UsbStatus SiWrite(IntPtr uiDeviceHandle, byte[] pucBuffer, uint uiNumBytesToWrite, ref uint lpuiNumBytesWritten, IntPtr lpOverlapped);
        [DllImport("SiUSBXp3.dll", EntryPoint = "SI_DeviceIOControl")]
        private static extern UsbStatus SiDeviceIoControl(IntPtr uiDeviceHandle, uint uiPartOverride, byte[] pInBuffer, uint uiBytesToTransfer, byte[] pInBuffer1, uint uiBytesToTransfer1, ref uint pdwBytesTransferred);
        [DllImport("SiUSBXp3.dll", EntryPoint = "SI_FlushBuffers")]
        private static extern UsbStatus SiFlushBuffers(IntPtr uiDeviceHandle, byte siTransmitFlushMask, byte siReceiveFlushMask);
        [DllImport("SiUSBXp3.dll", EntryPoint = "SI_SetTimeouts")]
        private static extern UsbStatus SiSetTimeouts(uint uiReadTimeout, uint uiWriteTimeout);
        [DllImport("SiUSBXp3.dll", EntryPoint = "SI_GetTimeouts")]
        private static extern UsbStatus SiGetTimeouts(ref uint lpuiReadTimeout, ref uint lpuiWriteTimeout);
        [DllImport("SiUSBXp3.dll", EntryPoint = "SI_CheckRXQueue")]
        private static extern UsbStatus SiCheckRxQueue(IntPtr uiDeviceHandle, ref uint uiBytesInQueue, ref RxQueueStatus bCharacterPresent);
        [DllImport("SiUSBXp3.dll", EntryPoint = "SI_SetBaudRate")]
        private static extern UsbStatus SiSetBaudRate(IntPtr uiDeviceHandle, uint uiBaudRate);
        [DllImport("SiUSBXp3.dll", EntryPoint = "SI_SetBaudDivisor")]
        private static extern UsbStatus SiSetBaudDivisor(IntPtr uiDeviceHandle, ushort uiDivisor);
        [DllImport("SiUSBXp3.dll", EntryPoint = "SI_SetLineControl")]
        private static extern UsbStatus SiSetLineControl(IntPtr uiDeviceHandle, ushort uiLineControl);
        [DllImport("SiUSBXp3.dll", EntryPoint = "SI_SetFlowControl")]
        private static extern UsbStatus SiSetFlowControl(IntPtr uiDeviceHandle, FlowControlLine siCtsFlowEnable, FlowControlLine siRtsFlowEnable, FlowControlLine siDtrFlowEnable, FlowControlLine siDsrFlowEnable, FlowControlLine siDcdFlowEnable, bool firstCTSTimeout);
        [DllImport("SiUSBXp3.dll", EntryPoint = "SI_GetModemStatus")]
        private static extern UsbStatus SiGetModemStatus(IntPtr uiDeviceHandle, ref byte uiStatusValue);
        [DllImport("SiUSBXp3.dll", EntryPoint = "SI_SetBreak")]
        private static extern UsbStatus SiSetBreak(IntPtr uiDeviceHandle, ushort uiState);
        [DllImport("SiUSBXp3.dll", EntryPoint = "SI_ReadLatch")]
        private static extern UsbStatus SiReadLatch(IntPtr uiDeviceHandle, ref LatchState lpusLatch);
        [DllImport("SiUSBXp3.dll", EntryPoint = "SI_WriteLatch")]
        private static extern UsbStatus SiWriteLatch(IntPtr uiDeviceHandle, LatchState usLatchValue, LatchState usLatchMask);
        [DllImport("SiUSBXp3.dll", EntryPoint = "SI_GetPartNumber")]
        private static extern UsbStatus SiGetPartNumber(IntPtr uiDeviceHandle, ref PartNumberInfo pusPartNumber);
        [DllImport("SiUSBXp3.dll", EntryPoint = "SI_GetDeviceProductString")]
        private static extern UsbStatus SiGetDeviceProductString(IntPtr uiDeviceHandle, byte[] cBufPtr, ref byte lengthPtr, bool flags);
        [DllImport("SiUSBXp3.dll", EntryPoint = "SI_GetDLLVersion")]
        private static extern UsbStatus SiGetDllVersion(ref uint lpuiVersion, ref uint lpuiVersionCom);
        [DllImport("SiUSBXp3.dll", EntryPoint = "SI_GetDriverVersion")]
        private static extern UsbStatus SiGetDriverVersion(ref uint uiHighVer, ref uint uiLowVer);

        #endregion
        private IntPtr deviceHandle = IntPtr.Zero;

        public UsbStatus GetNumDevices(ref uint numDevices)
        {
            return SiGetNumDevices(ref numDevices);
        }

        public UsbStatus GetProductString(uint deviceNum, StringBuilder product, ProductStringFlag flag)
        {
            return SiGetProductString(deviceNum, product, flag);
        }

        /// <summary>
        /// The handle returned by the driver is kept for every later call on this instance, even
        /// when the open reports failure.
        /// </summary>
        public UsbStatus Open(uint deviceNum, ref IntPtr handle)
        {
            UsbStatus status = SiOpen(deviceNum, ref handle);
            deviceHandle = handle;
            return status;
        }

        /// <summary>
        /// The stored handle is cleared only on a successful close, so a failed close can be
        /// retried with the same handle.
        /// </summary>
        public UsbStatus Close()
        {
            UsbStatus status = SiClose(deviceHandle);
            if (status == UsbStatus.FI_SI_SUCCESS)
            {
                deviceHandle = IntPtr.Zero;
            }
            return status;
        }

        public UsbStatus ResetDevice()
        {
            return SiResetDevice(deviceHandle);
        }

        public UsbStatus Read(byte[] buffer, uint bytesToRead, ref uint bytesRead, IntPtr overlapped)
        {
            return SiRead(deviceHandle, buffer, bytesToRead, ref bytesRead, overlapped);
        }

        public UsbStatus Write(byte[] buffer, uint bytesToWrite, ref uint bytesWritten, IntPtr overlapped)
        {
            return SiWrite(deviceHandle, buffer, bytesToWrite, ref bytesWritten, overlapped);
        }

        public UsbStatus FlushBuffers(byte transmitFlushMask, byte receiveFlushMask)
        {
            return SiFlushBuffers(deviceHandle, transmitFlushMask, receiveFlushMask);
        }

        public UsbStatus SetTimeouts(uint readTimeout, uint writeTimeout)
        {
            // Timeouts are set on the driver rather than on deviceHandle.
            return SiSetTimeouts(readTimeout, writeTimeout);
        }

        public UsbStatus GetTimeouts(ref uint readTimeout, ref uint writeTimeout)
        {
            return SiGetTimeouts(ref readTimeout, ref writeTimeout);
        }

        public UsbStatus CheckRxQueue(ref uint bytesInQueue, ref RxQueueStatus queueStatus)
        {
            return SiCheckRxQueue(deviceHandle, ref bytesInQueue, ref queueStatus);
        }

        public UsbStatus SetBaudRate(uint baudRate)
        {
            return SiSetBaudRate(deviceHandle, baudRate);
        }

        public UsbStatus SetLineControl(ushort lineControl)
        {
            return SiSetLineControl(deviceHandle, lineControl);
        }

        public UsbStatus SetFlowControl(FlowControlLine cts, FlowControlLine rts, FlowControlLine dtr, FlowControlLine dsr, FlowControlLine dcd, bool firstCtsTimeout)
        {
            return SiSetFlowControl(deviceHandle, cts, rts, dtr, dsr, dcd, firstCtsTimeout);
        }

        public UsbStatus GetModemStatus(ref byte modemStatus)
        {
            return SiGetModemStatus(deviceHandle, ref modemStatus);
        }

        public UsbStatus GetDeviceProductString(byte[] buffer, ref byte length, bool flags)
        {
            return SiGetDeviceProductString(deviceHandle, buffer, ref length, flags);
        }
    }
}
