using System;
using System.Collections.Generic;

namespace GalraRix
{
    /// <summary>
    /// The waveform record of a data frame: the waveform samples decoded for it, in order.
    /// </summary>
    public sealed class SemWaveformInfo
    {
        private readonly List<EventArgs> samples = new List<EventArgs>();

        /// <summary>
        /// The samples collected so far.
        /// </summary>
        public IList<EventArgs> Samples { get { return samples; } }

        /// <summary>
        /// The accelerometer multiplier in force when the last accelerometer sample was added.
        /// </summary>
        public double AccelerometerMultiplier { get; private set; }

        /// <summary>
        /// Adds a waveform sample.
        /// </summary>
        internal void Add(EventArgs sample)
        {
            samples.Add(sample);
        }

        /// <summary>
        /// Adds an accelerometer sample with the multiplier it was decoded with.
        /// </summary>
        internal void Add(EventArgs sample, double accelerometerMultiplier)
        {
            AccelerometerMultiplier = accelerometerMultiplier;
            samples.Add(sample);
        }
    }
}
