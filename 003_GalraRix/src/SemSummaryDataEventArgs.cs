using System;

namespace GalraRix
{
    /// <summary>
    /// Wraps SEM summary information and the Session Time
    /// </summary>
    public sealed class SemSummaryDataEventArgs : EventArgs
    {
        /// <summary>
        /// Set only through the constructor, so the pair cannot change after the event is raised.
        /// </summary>
        private SemSummaryInfo summary;
        private DateTime sessionTime;

        /// <summary>
        /// Initializes a new instance of the <see cref="SemSummaryDataEventArgs" />
        /// </summary>
        /// <param name="summaryInfo">The summary Info</param>
        /// <param name="sessionTime">The session time</param>
        public SemSummaryDataEventArgs(SemSummaryInfo summaryInfo, DateTime sessionTime)
        {
            this.Summary = summaryInfo;
            this.SessionTime = sessionTime;
        }

        /// <summary>
        /// Gets or Sets The SEM summary info
        /// </summary>
        public SemSummaryInfo Summary
        {
            get
            {
                return this.summary;
            }
            // The setter is private, so handlers can read the summary but not replace it.
            private set
            {
                this.summary = value;
            }
        }

        /// <summary>
        /// Gets or Sets the session time
        /// </summary>
        public DateTime SessionTime
        {
            get
            {
                return this.sessionTime;
            }
            private set
            {
                this.sessionTime = value;
            }
        }
    }
}
