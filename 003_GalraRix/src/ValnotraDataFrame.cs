namespace GalraRix
{
    /// <summary>
    /// Represents a single sensor record from the sensor unit.
    /// </summary>
    public sealed class ValnotraDataFrame
    {
        /// <summary>
        /// Gets the frame / record number. The monotonically increasing identifier for the frame.
        /// </summary>
        /// <remarks>
        /// We define a frame as a unit of time. In our firmware w define this as an outgoing message on
        /// the serial port. In this code, we keep a single data frame that comprises a Summary record and any
        /// waveforms that happen to be intermingled.
        /// </remarks>
        public int FrameNumber { get; internal set; }

        /// <summary>
        /// Gets the waveform record. If no waveform data received, the record is returned without
        /// populating any of the waveform information.
        /// </summary>
        public SemWaveformInfo Waveforms { get; internal set; }

        /// <summary>
        /// Gets the data decoded from a valid sensor summary record.
        /// </summary>
        public SemSummaryInfo Summary { get; internal set; }

        /// <summary>
        /// Constructs an empty data frame object.
        /// </summary>
        /// <param name="frameNumber">The frame number to use for this frame.</param>
        /// <param name="ssi">The summary frame to use for this frame.</param>
        public ValnotraDataFrame(int frameNumber, SemSummaryInfo ssi)
        {
            FrameNumber = frameNumber;
            Summary = ssi;
            // Waveforms always starts as an empty record, never null, so readers can use it before
            // any waveform data has been added.
            Waveforms = new SemWaveformInfo();
        }
    }
}
