using System.Runtime.CompilerServices;
using System.Text;

namespace App.Interop
{
	internal interface INativeBridge
	{
		/// <summary>
		/// Writes the count into numDevices; inspect the returned status before using it.
		/// </summary>
		UsbStatus GetNumDevices(ref uint numDevices);

		UsbStatus GetProductString(uint index, StringBuilder buffer, ProductStringFlag flag);

		/// <summary>
		/// The handle from here is what Read and Write use.
		/// </summary>
		UsbStatus Open(uint index, ref nint handle);

		UsbStatus Close();

		UsbStatus ResetDevice();

		/// <summary>
		/// Processed receives how many bytes were handled, which may differ from length.
		/// </summary>
		UsbStatus Read(byte[] data, uint length, ref uint processed, nint overlapped);

		UsbStatus Write(byte[] data, uint length, ref uint processed, nint overlapped);

		UsbStatus FlushBuffers(byte transmitFlushMask, byte receiveFlushMask);

		UsbStatus SetTimeouts(uint readTimeout, uint writeTimeout);

		UsbStatus GetTimeouts(ref uint readTimeout, ref uint writeTimeout);

		/// <summary>
		/// Fills both value and status on one call.
		/// </summary>
		UsbStatus CheckRxQueue(ref uint value, ref RxQueueStatus status);

		UsbStatus SetBaudRate(uint baudRate);

		UsbStatus SetLineControl(ushort lineControl);

		UsbStatus SetFlowControl(FlowControlLine cts, FlowControlLine rts, FlowControlLine dtr, FlowControlLine dsr, FlowControlLine dcd, bool firstCtsTimeout);

		UsbStatus GetModemStatus(ref byte modemStatus);

		UsbStatus GetDeviceProductString(byte[] buffer, ref byte length, bool convertToAscii);
	}
}
