namespace GalraRix
{
    /// <summary>
    /// Access to breath detection events
    /// </summary>
    public sealed class RespirationRateEventArgs : SemMessageEventArgs
    {
        double fBreathsPerMinute;

        /// <summary>
        /// Construct a breath detection event.
        /// </summary>
        /// <param name="msg">Detection message</param>
        public RespirationRateEventArgs(SemMessage msg)
        {
            // Message arrives in non-packed format.
            BreathsPerMinute = msg.Data / 10.0;
            // The source message is kept so callers can inspect the raw data.
            MessageInfo = new SemMessage[] { msg };
        }

        /// <summary>
        /// Get number of breaths per minute based on measured chest movement.
        /// </summary>
        public double BreathsPerMinute
        {
            get { return fBreathsPerMinute; }
            set { fBreathsPerMinute = value; }
        }

        public override string ToString()
        {
            return "Breath Rate: " + this.BreathsPerMinute;
        }
    }
}
