using GalraRix;

namespace Lanratia.DongleExtension
{
    using System;

    /// <summary>Event arguments describing a change of a wrapped device's connection state.</summary>
    public sealed class WrapDeviceConnectionStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// New state after the change; compare with PreviousState to detect connects and
        /// disconnects.
        /// </summary>
        public SemDeviceConnectionState State { get; set; }
        /// <summary>
        /// State before this change, so the transition direction is known.
        /// </summary>
        public SemDeviceConnectionState PreviousState { get; set; }
    }
}
