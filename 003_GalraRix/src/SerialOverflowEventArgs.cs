using System;

namespace GalraRix
{
    /// <summary>
    /// Overflow event args class that has one other label for the Overflow low parameter, 
    /// since it appear like this event should always accompany an Overflow event.
    /// </summary>
    public sealed class SerialOverflowEventArgs : SemMessageEventArgs
    {
        private Int32 _overflowTicks = 0;

        public SerialOverflowEventArgs(SemMessage overflowLow, SemMessage overflowHigh)
        {
            // High byte carries the upper 8 bits, so high 2 and low 16 give 2 * 256 + 16 = 528
            // ticks. Data is not masked here, unlike StepCountEventArgs.
            this.OverflowTicks = (overflowHigh.Data * 256) + overflowLow.Data;
            this.MessageInfo = new SemMessage[] { overflowLow, overflowHigh };

        }

        public Int32 OverflowTicks { get { return _overflowTicks; } set { _overflowTicks = value; } }

        /// <summary>
        /// Converts at 0.256 ticks per millisecond, rounding halves away from zero; 528 ticks gives
        /// 528 / 0.256 = 2062.5, reported as 2063 ms.
        /// </summary>
        public Int32 OverflowMs { get { return (Int32)Math.Round(this.OverflowTicks / 0.256, 0, MidpointRounding.AwayFromZero); } }

        public override string ToString()
        {
            return "Serial Overflow, Ms: " + this.OverflowMs;
        }
    }
}
