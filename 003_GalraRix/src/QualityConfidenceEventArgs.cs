/*
 * Wraps one SemMessage as an event argument carrying its Data as Percentage.
 */
using System;

namespace GalraRix
{
    public sealed class QualityConfidenceEventArgs : SemMessageEventArgs
    {
        private double _percentage;

        public QualityConfidenceEventArgs(SemMessage msg)
        {
            Percentage = msg.Data;
            MessageInfo = new[] {msg};
        }

        public double Percentage
        {
            get { return _percentage; }
            set { _percentage = value; }
        }

        public override string ToString()
        {
            // Rounds to two decimal places, with midpoints going away from zero, before appending
            // the percent sign.
            return "Quality= " + Math.Round(Percentage, 2, MidpointRounding.AwayFromZero) + "%";
        }
    }
}
