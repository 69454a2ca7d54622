/*
 * Runs a USB serial device on a dedicated worker thread that alone owns the native handle. The
 * constructor queues the line settings and then starts Run. Run opens the device, falling back to
 * a second driver, and checks its product string against the requested port name. It then loops:
 * it polls the receive queue, copies data into a cyclic buffer and posts a data-received callback,
 * then runs queued configuration and write actions. Setters and WriteBytes only enqueue closures,
 * so their effects and cached values appear later, and only on success. Read drains the cyclic
 * buffer on the caller's thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using GalraRix;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Collections;
namespace App.Interop
{
    internal sealed class SiUsbSerialPort : IDisposable
    {
        private string portName;
        /// <summary>
        /// Holds the last rate the device accepted. It stays 9600 until the worker runs the rate
        /// queued by the constructor.
        /// </summary>
        private uint baudRate = 9600u;

        // THREADING
        private uint deviceNumber;
        private Thread workerThread;
        private AsyncOperation asyncOperation;
        private SendOrPostCallback dataReceivedCallback;
        private SendOrPostCallback stoppedCallback;
        /// <summary>
        /// Packs three settings: parity in bits 0-3, stop bits in bits 4-7 and data bits in bits
        /// 8-15. For example, data bits 8, stop value 0 and parity value 1 give 0x0801. It changes
        /// only after SetLineControl succeeds.
        /// </summary>
        private ushort lineControl;
        /// <summary>
        /// Written by Release and by the worker on read failure, and read by the worker loop on
        /// every pass, hence volatile.
        /// </summary>
        private volatile bool stopRequested;
        // QUEUING
        private Queue<Action<INativeBridge>> actionQueue = new Queue<Action<INativeBridge>>();
        /// <summary>
        /// Hands received bytes from the worker thread to callers of Read and GetBytesAvailable.
        /// </summary>
        private CyclicBuffer receiveBuffer = new CyclicBuffer(65536u);

        private EventHandler dataReceived;
        private EventHandler stopped;

        /// <summary>
        /// The setters enqueue their closures before the worker starts, so they run on the worker
        /// after the first receive poll. SetTimeouts, by contrast, calls the native layer at once,
        /// before the device is opened, and Run later sets 100/100 on the bridge.
        /// </summary>
        private SiUsbSerialPort(uint deviceNumber, string portName, uint baudRate, ParityMode parity, StopBitMode stopBits, byte dataBits)
        {
            this.deviceNumber = deviceNumber;
            SetPortName(portName);
            SetBaudRate(baudRate);
            SetParityMode(parity);
            SetStopBitMode(stopBits);
            SetDataBits(dataBits);
            SetFlowControlMode(FlowControlMode.None);
            SetTimeouts(new PortTimeouts()
            {
                ReadTimeout = 500u,
                WriteTimeout = 500u
                }
            );
            dataReceivedCallback = OnDataReceived;
            stoppedCallback = delegate 
            {
                EventHandler handler = stopped;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            };
            // Captures the creating thread's synchronization context, so callbacks posted from the
            // worker run there, for example on a UI thread.
            asyncOperation = AsyncOperationManager.CreateOperation(this);
            workerThread = new Thread(Run);
            // A foreground thread keeps the process alive until stopRequested ends the loop.
            workerThread.IsBackground = false;
            workerThread.Start();
        }
        /// <summary>
        /// Returns one serial-number string per device index, with null where that index's query
        /// fails. It returns null if the device count can't be read or any call throws.
        /// </summary>
        public static List<string> ListDeviceNames()
        {
            StringBuilder product;
            List<string> names;
            uint count = 0u;
            try
            {
                if (SiUsbNative.SiGetNumDevices(ref count) == UsbStatus.FI_SI_SUCCESS)
                {
                    product = new StringBuilder(256);
                    names = new List<string>((int)count);
                    for (uint index = 0u; index < count; index++)
                    {
                        if (SiUsbNative.SiGetProductString(index, product, ProductStringFlag.SerialNumber) == UsbStatus.FI_SI_SUCCESS)
                        {
                            names.Add(product.ToString());
                            product.Clear();
                        }
                        else
                            names.Add(null);
                    }
                    return names;
                }
            }
            catch
            {
            }
            return null;
        }
        /// <summary>
        /// Opens at 115200 baud, no parity, one stop bit and 8 data bits. A null portName accepts
        /// whatever device opens (see Run).
        /// </summary>
        public static SiUsbSerialPort Open(uint deviceNumber, string portName)
        {
            return new SiUsbSerialPort(deviceNumber, portName, 115200u, ParityMode.None, StopBitMode.One, 8);
        }
        public string GetPortName()
        {
            return portName;
        }
        private void SetPortName(string name)
        {
            portName = name;
        }
        /// <summary>
        /// Passes false, so no reset is enqueued and only the worker loop is stopped.
        /// </summary>
        public void Dispose()
        {
            Release(false);
        }
        /// <summary>
        /// With disposing true, a device reset is enqueued before the stop flag is set.
        /// </summary>
        public void Release(bool disposing)
        {
            if (disposing)
            {
                Shutdown();
            }
            stopRequested = true;
            GC.SuppressFinalize(this);
        }
        public uint GetBaudRate()
        {
            return baudRate;
        }
        public void SetBaudRate(uint rate)
        {
            // The closure reads rate when the worker runs it, and baudRate records it only on
            // success, so GetBaudRate reports the last confirmed rate.
            lock (actionQueue) actionQueue.Enqueue(delegate(INativeBridge bridge)
            {
                if (bridge.SetBaudRate(rate) == UsbStatus.FI_SI_SUCCESS)
                {
                    baudRate = rate;
                }
            });
        }
        public ParityMode GetParityMode()
        {
            return (ParityMode)(lineControl & 15);
        }

        public void SetParityMode(ParityMode parity)
        {
            lock (actionQueue) actionQueue.Enqueue(delegate (INativeBridge bridge)
            {
                // 65520 is 0xFFF0, which clears only the parity nibble. lineControl is read when
                // the action runs, so queued changes compose in order.
                ushort value = (ushort)(lineControl & 65520 | (byte)parity);
                if (bridge.SetLineControl(value) == UsbStatus.FI_SI_SUCCESS)
                {
                    lineControl = value;
                }
            });
        }
        public StopBitMode GetStopBitMode()
        {
            // Shifts bits 4-7 down. For example, 0x0810 yields 1.
            return (StopBitMode)((lineControl & 240) >> 4);
        }

        public void SetStopBitMode(StopBitMode stopBits)
        {
            lock (actionQueue) actionQueue.Enqueue(delegate (INativeBridge bridge)
            {
                // 65295 is 0xFF0F, which clears bits 4-7 and keeps parity and data bits.
                ushort value = (ushort)(lineControl & 65295 | (byte)stopBits << 4);
                if (bridge.SetLineControl(value) == UsbStatus.FI_SI_SUCCESS)
                {
                    lineControl = value;
                }
            });
        }
        public byte GetDataBits()
        {
            // Takes the high byte. For example, 0x0801 yields 8.
            return (byte)((lineControl & 65280) >> 8);
        }
        public void SetDataBits(byte dataBits)
        {
            lock (actionQueue) actionQueue.Enqueue(delegate (INativeBridge bridge)
            {
                // 255 keeps the parity and stop bits. For example, 0x0010 with dataBits 8 gives
                // 0x0810.
                ushort value = (ushort)(lineControl & 255 | dataBits << 8);
                if (bridge.SetLineControl(value) == UsbStatus.FI_SI_SUCCESS)
                {
                    lineControl = value;
                }
            });
        }

        public FlowControlMode GetFlowControlMode()
        {
            // Returns None whatever was passed to SetFlowControlMode.
            return FlowControlMode.None;
        }

        public void SetFlowControlMode(FlowControlMode mode)
        {
            lock (actionQueue) actionQueue.Enqueue(delegate(INativeBridge bridge)
            {
                // The mode argument is not used; every call queues the same handshake line
                // configuration.
                bridge.SetFlowControl(FlowControlLine.HandshakeLine, FlowControlLine.FirmwareControlled, FlowControlLine.HandshakeLine, FlowControlLine.StatusInput, FlowControlLine.StatusInput, false);
            });
        }
        /// <summary>
        /// Runs on the caller's thread, not through the queue. If the query fails, the result is
        /// default, with both timeouts zero.
        /// </summary>
        public SiUsbSerialPort.PortTimeouts GetTimeouts()
        {
            uint readTimeout = 1000u;
            uint writeTimeout = 1000u;
            if (SiUsbNative.SiGetTimeouts(ref readTimeout, ref writeTimeout) == UsbStatus.FI_SI_SUCCESS)
            {
                return new PortTimeouts()
                {
                    ReadTimeout = readTimeout,
                    WriteTimeout = writeTimeout
                };
            }
            return default(PortTimeouts);
        }

        public void SetTimeouts(SiUsbSerialPort.PortTimeouts timeouts)
        {
            // Applied directly on the calling thread, bypassing the worker queue.
            SiUsbNative.SiSetTimeouts(timeouts.ReadTimeout, timeouts.WriteTimeout);
        }

        /// <summary>
        /// The closure keeps a reference to data, so changes the caller makes to the array before
        /// the worker runs it alter what is sent.
        /// </summary>
        public void WriteBytes(byte[] data, uint length)
        {
            if (length == 0u)
                return;
            lock (actionQueue) actionQueue.Enqueue(delegate(INativeBridge bridge)
            {
                uint offset = 0u;
                // Larger writes go out in 4096-byte chunks, and each chunk advances offset by the
                // count the driver reports. For example, 10000 bytes fully written are sent as
                // 4096, 4096 and 1808.
                if (length > 4096u)
                {
                    byte[] chunk = new byte[4096];
                    uint remaining = length;
                    uint written = 0u;
                    while (remaining > 0u)
                    {
                        Buffer.BlockCopy(data, (int)offset, chunk, 0, (int)Math.Min(remaining, 4096u));
                        bridge.Write(chunk, Math.Min(remaining, 4096u), ref written, IntPtr.Zero);
                        // A driver that times out or fails reports nothing written; the rest is
                        // dropped, as a failed single write is, instead of retried forever.
                        if (written == 0u)
                            return;

                        remaining -= written;
                        offset += written;
                    }
                    return;
                }
                // For 4096 bytes or fewer, offset only receives the written count here, and that
                // count is not checked.
                bridge.Write(data, length, ref offset, IntPtr.Zero);
            });
        }
        private void Run()
        {
            IntPtr handle = IntPtr.Zero;
            INativeBridge bridge = new SiUsbNative();
            
            // If the first driver fails to open or returns a null handle, the code closes any
            // handle it got and retries with the second driver.
            UsbStatus status = bridge.Open(deviceNumber, ref handle);
            if (status != UsbStatus.FI_SI_SUCCESS || handle == IntPtr.Zero)
            {
                if (handle != IntPtr.Zero)
                    bridge.Close();
                // Fall back to the SiUSBXp3 driver
                bridge = new SiUsbXp3Driver();
                status = bridge.Open(deviceNumber, ref handle);
                if (status != UsbStatus.FI_SI_SUCCESS || handle == IntPtr.Zero)
                {
                    if (handle != IntPtr.Zero)
                        bridge.Close();
                    // On this path, and on a name mismatch, the worker ends without posting the
                    // stopped callback, though IsWorkerAlive turns false.
                    return;
                }
            }

            // Get port information
            byte[] rx = new byte[256];
            byte productLength = 0;
            string name = GetPortName();

            // If the product string can't be read, name keeps the requested port name, so the
            // check below passes.
            if (bridge.GetDeviceProductString(rx, ref productLength, true) == UsbStatus.FI_SI_SUCCESS)
            {
                name = System.Text.Encoding.ASCII.GetString(rx, 0, productLength);
            }
            // A null requested name skips the check. Any other mismatch closes the device and ends
            // the worker.
            if (GetPortName() != null && name != GetPortName())
            {
                bridge.Close();
                return;
            } 

            // Flushes both directions so bytes that arrived before opening aren't delivered.
            bridge.FlushBuffers(1, 1);
            rx = new byte[8192];
            uint bytesRead = 0u;
            uint bytesInQueue = 0u;
            RxQueueStatus queueStatus = RxQueueStatus.Empty;
            // These short timeouts bound each Read, so the loop returns to stopRequested and the
            // action queue promptly.
            bridge.SetTimeouts(100u, 100u);
            while (!stopRequested)
            {
                try
                {
                    bridge.CheckRxQueue(ref bytesInQueue, ref queueStatus);
                    // When the device has no data, the 10 ms sleep keeps the loop from spinning.
                    // Queued actions still run after each pass.
                    if (bytesInQueue > 0u)
                    {
                        status = bridge.Read(rx, 8192u, ref bytesRead, IntPtr.Zero);
                        // A timed-out read can still have returned bytes, so it is handled like
                        // success. Any other status stops the worker.
                        if (status == UsbStatus.FI_SI_SUCCESS || status == UsbStatus.FI_SI_READ_TIMED_OUT)
                        {
                            // Received bytes are discarded while no dataReceived handler is
                            // attached.
                            if (bytesRead > 0u && dataReceived != null)
                            {
                                try
                                {
                                    // If WaitWrite throws ArgumentException, that chunk is dropped
                                    // and no callback is posted.
                                    receiveBuffer.WaitWrite(rx, 0, bytesRead, 200);
                                    PostCallback(dataReceivedCallback);
                                }
                                catch (ArgumentException)
                                {
                                }
                            }
                        }
                        else
                        {
                            stopRequested = true;
                        }
                    }
                    else
                    {
                        Thread.Sleep(10);
                    }
                }
                catch
                {
                }

                try
                {
                    // Queued actions run on this thread between reads, in the order they were
                    // enqueued. Setting stopRequested leaves any remaining actions unrun. Callers
                    // enqueue from their own threads, so each action is taken under the queue's
                    // lock and run outside it.
                    while (!stopRequested)
                    {
                        Action<INativeBridge> action;
                        lock (actionQueue)
                        {
                            if (actionQueue.Count == 0)
                                break;
                            action = actionQueue.Dequeue();
                        }
                        action(bridge);
                    }
                }
                catch
                {
                }
            }

            // Close is retried once if the first attempt fails.
            if (bridge.Close() != UsbStatus.FI_SI_SUCCESS)
                bridge.Close();
            // Posted only after a normal loop exit, so handlers run on the captured context after
            // the device is closed.
            PostCallback(stoppedCallback);
        }
        private void PostCallback(SendOrPostCallback callback)
        {
            // asyncOperation is set in the constructor before the thread starts, so it is present
            // here.
            if (asyncOperation != null)
            {
                asyncOperation.Post(callback, null);
            }
        }
        private void OnDataReceived(object state)
        {
            EventHandler handler = dataReceived;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Swaps in the combined delegate only if the field still holds the value read. Otherwise
        /// it retries with the newer value, so concurrent subscribers aren't lost.
        /// </summary>
        public void AddDataReceived(EventHandler handler)
        {
            EventHandler previous;
            EventHandler current = dataReceived;
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange<EventHandler>(ref dataReceived, combined, previous);
            } while (current != previous);
        }

        /// <summary>
        /// Uses the same compare-and-swap retry, so a concurrent add or remove is not overwritten.
        /// </summary>
        public void RemoveDataReceived(EventHandler handler)
        {
            EventHandler previous;
            EventHandler current = dataReceived;
            do
            {
                previous = current;
                EventHandler remaining = (EventHandler)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange<EventHandler>(ref dataReceived, remaining, previous);
            } while (current != previous);
        }
        public void AddStopped(EventHandler handler)
        {
            EventHandler previous;
            EventHandler current = stopped;
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange<EventHandler>(ref stopped, combined, previous);
            } while (current != previous);
        }
        public void RemoveStopped(EventHandler handler)
        {
            EventHandler previous;
            EventHandler current = stopped;
            do
            {
                previous = current;
                EventHandler remaining = (EventHandler)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange<EventHandler>(ref stopped, remaining, previous);
            } while (current != previous);
        }
        /// <summary>
        /// Returns how many bytes receiveBuffer copied. A count of zero or less returns 0 without
        /// touching the buffer.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            if (count <= 0)
            {
                return 0;
            }
            return receiveBuffer.Read(buffer, offset, (uint)count);
        }
        /// Writes text to serial port.
        /// <param name="data">Text to write.</param>
        internal void Write(string data)
        {
            // Empty strings are ignored. Encoding.ASCII turns characters outside ASCII into '?'
            // before queuing.
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            if (data.Length != 0)
            {
                byte[] bytes = System.Text.Encoding.ASCII.GetBytes(data);
                WriteBytes(bytes, (uint)bytes.Length);
            }
        }
        public int GetBytesAvailable()
        {
            return receiveBuffer.BytesAvailable;
        }

        public bool IsWorkerAlive()
        {
            // False once Run has returned, including after a failed open or a name mismatch.
            return workerThread.IsAlive;
        }
        /// <summary>
        /// Only enqueues a device reset. It does not stop the worker loop.
        /// </summary>
        internal void Shutdown()
        {
            lock (actionQueue) actionQueue.Enqueue(delegate (INativeBridge bridge)
            {
                bridge.ResetDevice();
            });
        }
        /// <summary>
        /// Values are passed unchanged to the native timeout calls.
        /// </summary>
        public struct PortTimeouts
        {
            public uint ReadTimeout;
            public uint WriteTimeout;
        }
    }
}
