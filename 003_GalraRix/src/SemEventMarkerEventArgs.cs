namespace GalraRix
{
    using System;

    /// <summary>
    /// Immutable event data: the marker time and source type are fixed by the constructor and
    /// exposed read-only.
    /// </summary>
    public sealed class SemEventMarkerEventArgs : EventArgs
    {
        public SemEventMarkerEventArgs(DateTime dateStamp, Type eventSource)
        {
            this.SetMarker(dateStamp);
            this.SetEventType(eventSource);
        }
        
        /// <summary>
        /// Kind of marker that raised the event; nested, so it is referred to as
        /// SemEventMarkerEventArgs.Type.
        /// </summary>
        public enum Type
        {
            SyncMarker,
            EventMarker,
            UserButton,
            Slot1,
            DateTime
        }

        public override string ToString()
        {
            // The "o" round-trip format keeps the full tick precision and the DateTime kind in the
            // text.
            return "Marker = " + this.Marker.ToString("o") + ", Type = " + this.EventType;
        }

        /// <summary>
        /// Get the timestamp marker embedded in this event. This is the time the SEM met the requirement to generate this event.
        /// </summary>
        public DateTime Marker
        {
            get { return this.marker; }
        }
        private void SetMarker(DateTime value)
        {
            this.marker = value;
        }

        /// <summary>
        /// Get the source or type of event that occurred.
        /// </summary>
        public Type EventType
        {
            get { return this.eventType; }
        }
        private void SetEventType(Type value)
        {
            this.eventType = value;
        }

        private DateTime marker;
        private Type eventType;
    }
}
