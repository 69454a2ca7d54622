using System;
namespace GalraRix
{
	/// <summary>
	/// Even arguments for the frame received event.
	/// </summary>
	public sealed class SemDataFrameReceivedEventArgs : EventArgs
	{
		#region members

		/// <summary>
		/// Gets the frame extracted from the incoming data stream.
		/// </summary>
		public ValnotraDataFrame DataFrame { get; private set; }

		/// <summary>
		/// Gets the raw bytes that comprise this frame.
		/// </summary>
		public SemDataReceivedEventArgs RawData { get; private set; }

		/// <summary>
		/// Gets the session time associated with this frame.
		/// </summary>
		public DateTime SessionTime { get; private set; }

        #endregion

        #region ctors

        /// <summary>
        /// Constructs a data frame data arguments object.
        /// </summary>
        /// <param name="sessionTime">The session time to use for this frame.</param>
        /// <param name="newFrame">The parsed frame data.</param>
        /// <param name="rawDataArgs">The raw data received (from byte streaming connection).</param>
        public SemDataFrameReceivedEventArgs(DateTime sessionTime, ValnotraDataFrame newFrame, SemDataReceivedEventArgs rawDataArgs)
        {
            // Only references are stored; the frame and the raw-data args stay shared with the
            // caller.
            this.DataFrame = newFrame;
            this.RawData = rawDataArgs;
            this.SessionTime = sessionTime;
        }

        #endregion
    }
}
