namespace App.Interop
{
	/// <summary>
	/// Status the USB bridge driver returns from every SI_* call.
	/// </summary>
	internal enum UsbStatus
	{
		Success = 0x00,
		FI_SI_SUCCESS = Success,
		FI_SI_READ_TIMED_OUT = 0x0D,
	}

	internal enum ProductStringFlag
	{
		SerialNumber = 0x00,
	}

	/// <summary>
	/// Receive queue state, a 4-byte value the driver writes through a reference.
	/// </summary>
	internal enum RxQueueStatus
	{
		Empty = 0x00,
	}

	internal enum FlowControlLine : byte
	{
		StatusInput = 0x00,
		HandshakeLine = 0x01,
		FirmwareControlled = 0x02,
	}

	internal enum LatchState : byte
	{
	}

	internal enum PartNumberInfo : byte
	{
	}

	internal enum ParityMode : byte
	{
		None = 0,
	}

	internal enum StopBitMode : byte
	{
		One = 0,
	}

	internal enum FlowControlMode : byte
	{
		None = 0,
	}
}
