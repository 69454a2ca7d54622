using System;
using GalraRix;
namespace App.Interop
{
    /// <summary>
    /// A plain holder for a connection state change: the new state, the previous state and whether
    /// the port is open.
    /// </summary>
    internal sealed class ConnectionStateEventArgs : EventArgs
    {
        private GalraRix.SemDeviceConnectionState state;
        private SemDeviceConnectionState previousState;
        private bool isOpen;
        public GalraRix.SemDeviceConnectionState GetState()
        {
            return state;
        }
        public void SetState(GalraRix.SemDeviceConnectionState value)
        {
            state = value;
        }
        public GalraRix.SemDeviceConnectionState GetPreviousState()
        {
            return previousState;
        }
        public void SetPreviousState(GalraRix.SemDeviceConnectionState value)
        {
            previousState = value;
        }
        public bool GetIsOpen()
        {
            return isOpen;
        }
        public void SetIsOpen(bool value)
        {
            isOpen = value;
        }
    }
}
