/*
 * Adapts a SensorSession to the ISemConnection interface. Writes go out through the session as
 * strings, incoming bytes re-enter through RaiseDataReceived, which logs them and raises
 * DataReceived, and Close marks the connection down and raises ConnectionClosed. Both events add
 * and remove handlers with lock-free compare-and-swap loops, and the session is fixed at
 * construction.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using GalraRix;

namespace App.Interop
{
    sealed class DongleConnection : SemNonSharedLockableConnection, ISemConnection
    {
        private SensorSession session;
        private EventHandler<SemDataReceivedEventArgs> dataReceived;
        private EventHandler connectionClosed;
        private object syncRoot = new object();
        /// <summary>
        /// Starts true and is only cleared by Close; nothing in this class sets it back to true.
        /// </summary>
        private bool isConnected = true;

        public DongleConnection(SensorSession session)
        {
            this.session = session;
        }

        public ISemConnectionManager Manager
        {
            get
            {
                return session.GetDongleManager();
            }
        }

        public string ConnectionInfo
        {
            get
            {
                // With a device name of "A1", this yields "Dongle (A1)", while Address returns
                // just "A1".
                return "Dongle (" + session.GetDeviceName() + ")";
            }
        }

        public string Address
        {
            get
            {
                return session.GetDeviceName();
            }
        }

        public bool IsConnected
        {
            get
            {
                return isConnected;
            }
        }

        public event EventHandler<SemDataReceivedEventArgs> DataReceived
        {
            add
            {
                // Delegates are immutable, so each pass builds a new combined delegate.
                // CompareExchange installs it only if the field still holds the delegate read
                // earlier. If another thread changed the field in between, the loop retries from
                // that newer value, so no concurrent subscription is lost.
                EventHandler<SemDataReceivedEventArgs> current = dataReceived;
                EventHandler<SemDataReceivedEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<SemDataReceivedEventArgs> combined = previous + value;
                    current = System.Threading.Interlocked.CompareExchange(ref dataReceived, combined, previous);
                }
                while (current != previous);
            }
            remove
            {
                // Same compare-and-swap retry as add, but it subtracts the handler. Removing one
                // that was never added leaves the delegate unchanged.
                EventHandler<SemDataReceivedEventArgs> current = dataReceived;
                EventHandler<SemDataReceivedEventArgs> previous;
                do
                {
                    previous = current;
                    EventHandler<SemDataReceivedEventArgs> combined = previous - value;
                    current = System.Threading.Interlocked.CompareExchange(ref dataReceived, combined, previous);
                }
                while (current != previous);
            }
        }

        internal void RaiseDataReceived(byte[] data, int offset, int count)
        {
            // Copying the field to a local means a concurrent remove after the null check cannot
            // make the invoked delegate null.
            EventHandler<SemDataReceivedEventArgs> handler = dataReceived;
            if (handler != null)
            {
                // The lock serializes delivery, so handlers never run concurrently for two
                // incoming chunks on this connection.
                lock (syncRoot)
                {
                    // The logged length and text cover only the offset..offset+count slice.
                    DebugOutputFilter.Log(DebugOutputFilter.IWrapDeviceConnectionRawData, "iWrap Received Raw Data (" + count + "): " + Encoding.ASCII.GetString(data, offset, count) + ")");
                    SemDataReceivedEventArgs args = new SemDataReceivedEventArgs()
                    {
                        Data = data,
                        Offset = offset,
                        Count = count
                    };
                    handler(this, args);
                }
            }
        }

        public event EventHandler ConnectionClosed
        {
            add
            {
                EventHandler current = connectionClosed;
                EventHandler previous;
                do
                {
                    previous = current;
                    EventHandler combined = previous + value;
                    current = System.Threading.Interlocked.CompareExchange(ref connectionClosed, combined, previous);
                }
                while (current != previous);
            }
            remove
            {
                EventHandler current = connectionClosed;
                EventHandler previous;
                do
                {
                    previous = current;
                    EventHandler combined = previous - value;
                    current = System.Threading.Interlocked.CompareExchange(ref connectionClosed, combined, previous);
                }
                while (current != previous);
            }
        }

        public bool Write(byte[] data)
        {
            // The constructor accepts any session value. With a null session, both Write overloads
            // return false without sending.
            if (session != null)
            {
                // ASCII decoding turns any byte above 0x7F into '?', so only 7-bit data reaches
                // the session unchanged.
                return session.SendToConnection(Encoding.ASCII.GetString(data), this);
            }

            return false;
        }

        public bool Write(string data)
        {
            if (session != null)
            {
                return session.SendToConnection(data, this);
            }

            return false;
        }

        public void Close()
        {
            // The flag is cleared before the event is raised, so handlers that read IsConnected
            // already see false. Every call raises the event again.
            isConnected = false;
            EventHandler handler = connectionClosed;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }
    }
}
