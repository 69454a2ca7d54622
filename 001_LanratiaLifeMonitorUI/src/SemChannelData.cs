/// <summary>
/// One decoded channel in native memory: Count samples at Samples, with room for Capacity.
/// </summary>
internal unsafe struct SemChannelArray
{
	public double* Samples;

	public int Count;

	public int Capacity;
}

/// <summary>
/// The plug-in's native-side storage of a decoded SEM recording, one array per channel; made,
/// grown, cleared and deleted by SEMDataStorage.
/// </summary>
internal struct SemChannelData
{
	public SemChannelArray ECGOne;

	public SemChannelArray ECGTwo;

	public SemChannelArray HighAccX;

	public SemChannelArray HighAccY;

	public SemChannelArray HighAccZ;

	public SemChannelArray LowAccX;

	public SemChannelArray LowAccY;

	public SemChannelArray LowAccZ;

	public SemChannelArray Chest;

	public SemChannelArray SkinTemp;

	public SemChannelArray PillTemp;

	public SemChannelArray PatchTemp;

	public SemChannelArray SysBP;

	public SemChannelArray DiaBP;

	public SemChannelArray MapBP;

	public SemChannelArray WirelessSPO2;

	public SemChannelArray WirelessPulse;

	public SemChannelArray GSR;

	public SemChannelArray WiredSPO2;

	public SemChannelArray Plethys;

	/// <summary>
	/// Time of each ECG sample, in seconds after the first one.
	/// </summary>
	public SemChannelArray SampleTimes;
}
