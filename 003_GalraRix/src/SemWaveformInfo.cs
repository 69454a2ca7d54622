namespace GalraRix
{
    /// <summary>
    /// The waveform record of a data frame.
    /// </summary>
    public sealed class SemWaveformInfo
    {
    }
}
