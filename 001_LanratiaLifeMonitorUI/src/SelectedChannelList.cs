/// <summary>
/// Which channels the host asked for, one flag per channel of SemChannelData; SEMFileDecoder
/// keeps the host's list as it is given.
/// </summary>
internal struct SelectedChannelList
{
	public bool ECGOne;

	public bool ECGTwo;

	public bool HighAcc;

	public bool LowAcc;

	public bool Chest;

	public bool SkinTemp;

	public bool PillTemp;

	public bool PatchTemp;

	public bool BloodPressure;

	public bool WirelessSPO2;

	public bool GSR;

	public bool WiredSPO2;

	public bool Plethys;
}
