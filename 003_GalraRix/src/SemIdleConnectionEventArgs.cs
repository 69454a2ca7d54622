/*
 * Mutable event data describing an idle or failed connection: why it happened, how long it was
 * idle and whether the caller should disconnect.
 */
using System;

namespace GalraRix
{
    public sealed class SemIdleConnectionEventArgs : EventArgs
    {
        /// <summary>
        /// Get or set a value indicating whether the caller should terminate their
        /// interface to the SEM.
        /// </summary>
        public bool DisconnectDevice
        {
            get { return (this.disconnectDevice); }
            // A handler sets this to ask the raising code to drop the device; it starts as false.
            set { this.disconnectDevice = value; }
        }

        public long TimeIdle
        {
            get { return (this.TimeIdleValue); }
            set { this.TimeIdleValue = value; }
        }

        public SemIdleReason Reason
        {
            get { return (this.IdleReason); }
            set { this.IdleReason = value; }
        }

        public SemIdleConnectionEventArgs()
        {
        }

        bool disconnectDevice;
        long TimeIdleValue;

        public enum SemIdleReason
        {
            FailedToReceiveData,
            FailedToConnect,
            FailedToParseData,
            NoData20s,
            ConnectTimeout15s,
            ScanInactive20s
        }

        SemIdleReason IdleReason;
    }
}
