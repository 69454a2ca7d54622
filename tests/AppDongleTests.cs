using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using App.Interop;
using GalraRix;
using Lanratia.DongleExtension;
using Xunit;

namespace Tests
{
    public class AppDongleTests
    {
        [Fact]
        public async Task DonglesAreListedBySerialAndAnOpenPortMovesBytesUntilReleased()
        {
            Assert.NotNull(AppStandIn.Recording); // sets up the stand-in dongles before the first driver call
            Assert.Equal(new[] { "DNG-A", "DNG-B" }, SiUsbSerialPort.ListDeviceNames());

            // Opened off the test's synchronization context, as the manager's poll thread does. A port
            // named other than its device is closed before it moves a byte.
            SiUsbSerialPort wrong = await Task.Run(() => SiUsbSerialPort.Open(1, "DNG-NOPE"));
            bool strayData = false;
            wrong.AddDataReceived((s, e) => strayData = true);
            wrong.Write("\r\n#BT?\r\n");
            SiUsbSerialPort port = await Task.Run(() => SiUsbSerialPort.Open(1, "DNG-B"));
            var received = new List<byte>();
            var stopped = new ManualResetEventSlim();
            port.AddDataReceived((s, e) =>
            {
                var buffer = new byte[64];
                lock (received) received.AddRange(buffer.Take(port.Read(buffer, 0, buffer.Length)));
            });
            port.AddStopped((s, e) => stopped.Set());
            port.Write("\r\n#BT?\r\n");

            var reply = new byte[] { 0xBF, 255, 0, 5, (byte)'B', (byte)'T', (byte)'?', 13, 10, 0 };
            Assert.True(AppStandIn.WaitFor(() => { lock (received) return received.SequenceEqual(reply); }));
            Thread.Sleep(200);
            Assert.False(strayData);
            port.Release(false);
            wrong.Release(false);
            Assert.True(stopped.Wait(5000));
        }

        [Fact]
        public async Task AWriteLongerThanAChunkEndsWhenTheDriverWritesNothing()
        {
            Assert.NotNull(AppStandIn.Recording);
            // No dongle has this number, so the port's worker ends at once and leaves its queue here.
            SiUsbSerialPort port = await Task.Run(() => SiUsbSerialPort.Open(9, "DNG-NONE"));
            port.WriteBytes(new byte[5000], 5000);
            var queue = (Queue<Action<INativeBridge>>)typeof(SiUsbSerialPort)
                .GetField("actionQueue", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(port);
            Action<INativeBridge> write = queue.Last();
            // A driver without an open device fails each write and reports nothing written.
            Task writing = Task.Run(() => write(new SiUsbNative()));
            Assert.Same(writing, await Task.WhenAny(writing, Task.Delay(5000)));
        }

        [Fact]
        public async Task ASessionDisconnectedTwiceStillDisconnectsOnceReconnected()
        {
            var session = new SensorSession(1, "DNG-B", AppStandIn.NewManager());
            Assert.True(await Task.Run(() => session.Connect()));
            Assert.True(AppStandIn.WaitFor(() => session.GetDeviceState() == SemDeviceConnectionState.Connected));
            session.Disconnect(true);
            session.Disconnect(true);
            Assert.Equal(SemDeviceConnectionState.Disconnected, session.GetDeviceState());
            // The session keeps its device number for the first open only, so this port finds no dongle.
            Assert.True(await Task.Run(() => session.Connect()));
            Assert.Equal(SemDeviceConnectionState.Connecting, session.GetDeviceState());
            session.Disconnect(true);
            Assert.Equal(SemDeviceConnectionState.Disconnected, session.GetDeviceState());
        }

        [Fact]
        public async Task WithNoListsThePolicyDecidesAndARestartLeavesOnePollThread()
        {
            var manager = AppStandIn.NewManager(); // policy Reject, no lists
            manager.Start();
            Thread.Sleep(1000);
            Assert.Equal(0, manager.ConnectedIWrapDeviceCount);
            // The running poll thread is held at the end of its pass while the manager restarts.
            var stopped = (Thread)AppStandIn.Field("pollThread").GetValue(manager);
            Task restart;
            lock (AppStandIn.Field("sensorLock").GetValue(manager))
            {
                manager.Terminate();
                manager.DefaultAcceptancePolicy = SemConnectionAcceptancePolicy.Accept;
                restart = Task.Run(() => manager.Start());
                Thread.Sleep(500);
            }
            await restart;
            try
            {
                Assert.False(stopped.IsAlive); // it does not poll on beside the new thread
                Assert.True(AppStandIn.WaitFor(() => manager.ConnectedIWrapDeviceCount == 2));
            }
            finally
            {
                manager.Terminate();
            }
            Assert.True(AppStandIn.WaitFor(() => manager.ConnectedIWrapDeviceCount == 0));
        }

        [Fact]
        public void ManagerOpensOnlyTheAcceptedDonglePairsTheSensorAndStreamsItsLinkUntilTerminated()
        {
            var manager = AppStandIn.NewManager();
            manager.RejectedPorts.Add("DNG-A");
            manager.AddBluetoothConnectableDevice(new LanratiaBluetoothSensorInfo("00:07:80:00:00:02"));
            var data = new List<byte>();
            ISemConnection connection = null;
            var steps = new List<string>();
            manager.StatusUpdated += (s, e) =>
            {
                if (e.Status == SemConnectionDiagnosticsStatus.Success) lock (steps) steps.Add(e.ConnectionId + " " + e.Message);
            };
            var device = Licensed.Device();
            int ecg = 0;
            device.ECGDataReceived += (s, e) => Interlocked.Increment(ref ecg);
            manager.ConnectionAdded += (s, e) =>
            {
                connection = e.Connection;
                connection.DataReceived += (c, d) => { lock (data) data.AddRange(d.Data.Skip(d.Offset).Take(d.Count)); };
                device.Start(connection);
            };
            manager.Start();
            try
            {
                Assert.True(AppStandIn.WaitFor(() => { lock (data) return data.Count >= AppStandIn.Recording.Length; }));
                lock (data) Assert.Equal(AppStandIn.Recording, data);
                Assert.True(AppStandIn.WaitFor(() => ecg == 500), "ecg " + ecg);
                Assert.Equal("DNG-B", connection.Address);
                Assert.Equal(1, manager.ConnectedIWrapDeviceCount);
                string sensor = "(00:07:80:00:00:02) ";
                lock (steps) Assert.Equal(new[] { sensor + "Requesting pairing key", sensor + "Connecting", sensor + "Connected!" }, steps);
            }
            finally
            {
                manager.Terminate();
            }
            Assert.True(AppStandIn.WaitFor(() => !connection.IsConnected));
        }

        [Fact]
        public void DiscoveryReportsEachLanratiaSensorInReachThenCompletes()
        {
            var manager = AppStandIn.NewManager();
            manager.RejectedPorts.Add("DNG-A");
            var found = new List<string>();
            int completions = 0;
            manager.LanratiaSensorFound += (s, e) => found.Add(e.Info.AddressNoBrackets + " " + e.Info.Name);
            manager.SensorDiscoveryComplete += (s, e) => Interlocked.Increment(ref completions);
            manager.Start();
            try
            {
                Assert.True(AppStandIn.WaitFor(() => manager.ConnectedIWrapDeviceCount == 1));
                manager.DiscoverDevicesAsync();
                Assert.True(AppStandIn.WaitFor(() => completions == 1));
                Assert.Equal(new[] { "00:07:80:00:00:02 LANRATIA 2" }, found);
                // A second discovery on the same dongle reports and completes once more.
                manager.DiscoverDevicesAsync();
                Assert.True(AppStandIn.WaitFor(() => completions == 2));
                Assert.Equal(new[] { "00:07:80:00:00:02 LANRATIA 2", "00:07:80:00:00:02 LANRATIA 2" }, found);
            }
            finally
            {
                manager.Terminate();
            }
            Assert.True(AppStandIn.WaitFor(() => manager.ConnectedIWrapDeviceCount == 0));
            Assert.Equal(2, completions); // closing the session raises no completion
        }
    }
}
