using System;
namespace GalraRix
{
	/// <summary>
	/// Event args for incoming byte stream.
	/// </summary>
	public sealed class SemDataReceivedEventArgs : EventArgs
	{
		#region members

		/// <summary>
		/// The received data buffer.
		/// </summary>
		public byte[] Data { get; set; }

		/// <summary>
		/// The zero-indexed data offset within the buffer.
		/// </summary>
		public int Offset { get; set; }

		/// <summary>
		/// The number of data bytes in the buffer.
		/// </summary>
		public int Count { get; set; }

		#endregion
	}
}
