namespace GalraRix
{
    /// <summary>
    /// Carries a single message, so MessageInfo always holds exactly that one frame.
    /// </summary>
    public sealed class ConfigurationResponseEventArgs :SemMessageEventArgs
    {
        /// <summary>
        /// Intializes object with SemMessage 
        /// </summary>
        /// <param name="msg"></param>
        public ConfigurationResponseEventArgs(SemMessage msg)
        {
            // The raw data value is kept as is, with no masking or scaling.
            Response = msg.Data;
            MessageInfo = new[] { msg };
        }

        /// <summary>
        /// The response
        /// </summary>
        public int Response { get; set; }

        /// <summary>
        /// For Debugging
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "Response = " + Response;
        }

    }
}
