using System;
using System.Runtime.InteropServices;

/// <summary>
/// Makes, fills and frees SemChannelData in unmanaged memory.
/// </summary>
internal static unsafe class SEMDataStorage
{
	/// <summary>
	/// Returns a new SemChannelData with every array empty.
	/// </summary>
	public static SemChannelData* Allocate()
	{
		SemChannelData* data = (SemChannelData*)Marshal.AllocHGlobal(sizeof(SemChannelData));
		*data = default(SemChannelData);
		return data;
	}

	/// <summary>
	/// Writes a sample at an index, first growing the array to at least twice its size when the
	/// index lies past its end; the count grows to cover the index.
	/// </summary>
	public static void Set(SemChannelArray* channel, int index, double value)
	{
		if (index >= channel->Capacity)
		{
			channel->Capacity = Math.Max(index + 1, channel->Capacity * 2);
			IntPtr size = (IntPtr)(channel->Capacity * sizeof(double));
			channel->Samples = (double*)(channel->Samples == null ? Marshal.AllocHGlobal(size) : Marshal.ReAllocHGlobal((IntPtr)channel->Samples, size));
		}
		channel->Samples[index] = value;
		if (index >= channel->Count)
		{
			channel->Count = index + 1;
		}
	}

	/// <summary>
	/// Frees every array and leaves them all empty.
	/// </summary>
	public static void Clear(SemChannelData* data)
	{
		// SemChannelData holds nothing but SemChannelArray fields, so it is walked as an array of
		// them.
		SemChannelArray* channels = (SemChannelArray*)data;
		for (int i = 0; i < sizeof(SemChannelData) / sizeof(SemChannelArray); i++)
		{
			Marshal.FreeHGlobal((IntPtr)channels[i].Samples);
		}
		*data = default(SemChannelData);
	}

	/// <summary>
	/// Frees the SemChannelData itself; its arrays are freed by Clear.
	/// </summary>
	public static void Delete(SemChannelData* data)
	{
		Marshal.FreeHGlobal((IntPtr)data);
	}
}
