/*
 * Immutable event data carrying one DateTime marker, set only through the constructor and read
 * back through TimeMarker.
 */
using System;

namespace GalraRix
{
    public sealed class SemFileDateTimeMarkerEventArgs : EventArgs
    {
        public SemFileDateTimeMarkerEventArgs(DateTime dt)
        {
            this.SetDateTimeMarker(dt);
        }

        public DateTime TimeMarker
        {
            get { return this.timeMarker; }
        }
        private void SetDateTimeMarker(DateTime value)
        {
            this.timeMarker = value;
        }

        private DateTime timeMarker;
    }
}
