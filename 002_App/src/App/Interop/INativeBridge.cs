using System.Runtime.CompilerServices;
using System.Text;

namespace App.Interop
{
	internal interface INativeBridge
	{
		/// <summary>
		/// Writes the value into size; inspect the returned status before using it.
		/// </summary>
		UsbStatus ReadSize(ref uint size);

		UsbStatus ReadText(uint index, StringBuilder buffer, ProductStringFlag flag);

		/// <summary>
		/// The handle from here is what EncryptBlock and DecryptBlock take.
		/// </summary>
		UsbStatus GetHandle(uint index, ref nint handle);

		UsbStatus Close();

		UsbStatus Shutdown();

		/// <summary>
		/// Processed receives how many bytes were handled, which may differ from length.
		/// </summary>
		UsbStatus EncryptBlock(byte[] data, uint length, ref uint processed, nint handle);

		UsbStatus DecryptBlock(byte[] data, uint length, ref uint processed, nint handle);

		UsbStatus CompareBytes(byte first, byte second);

		UsbStatus CompareValues(uint first, uint second);

		UsbStatus SwapValues(ref uint first, ref uint second);

		/// <summary>
		/// Fills both value and status on one call.
		/// </summary>
		UsbStatus FetchRecord(ref uint value, ref RxQueueStatus status);

		UsbStatus SeekPosition(uint position);

		UsbStatus SetFlags(ushort flags);

		UsbStatus SetFlowControl(FlowControlLine first, FlowControlLine second, FlowControlLine third, FlowControlLine fourth, FlowControlLine fifth, bool enabled);

		UsbStatus ReadByte(ref byte value);

		UsbStatus WriteByte(byte[] buffer, ref byte value, bool enabled);
	}
}
