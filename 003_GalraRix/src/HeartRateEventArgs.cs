namespace GalraRix
{
    /// <summary>
    /// Contains the event handler data for GalraRix.HeartRate
    /// </summary>
    public sealed class HeartRateEventArgs : SemMessageEventArgs
    {
        private double beatsPerMinute;
        /// <summary>
        /// Initialize a new instance of the GalraRix.HeartRateEventArgs class
        /// </summary>
        /// <param name="msg">The message received</param>
        public HeartRateEventArgs(SemMessage msg)
        {
            // Data is in tenths of a beat per minute, so 725 gives 72.5 BPM.
            this.BeatsPerMinute = (double)msg.Data / 10;
            // The source message is kept as the single entry of MessageInfo.
            this.MessageInfo = new SemMessage[] { msg };
        }

        /// <summary>
        /// Gets the beats per minute
        /// </summary>
        public double BeatsPerMinute
        {
            get
            {
                return this.beatsPerMinute;
            }

            set
            {
                this.beatsPerMinute = value;
            }
        }

        /// <summary>
        /// Return a string representation of the GalraRix.HeartRateEventArgs class
        /// </summary>
        /// <returns>Returns the string representation of the GalraRix.HeartRateEventArgs class</returns>
        public override string ToString()
        {
            return "Heart Rate(BPM)=" + this.BeatsPerMinute;
        }
    }
}
