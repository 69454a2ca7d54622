using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using App.Interop;
using GalraRix;
using LanratiaLifeMonitorUI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// In the App tests' collection (xunit's name for it), so the stand-in dongles and
    /// LanratiaDongleManager.Instance serve one test at a time.
    /// </summary>
    [Collection("Test collection for Tests.AppDongleTests")]
    public unsafe class PluginTests
    {
        static LanratiaLifeMonitor Monitor()
        {
            var monitor = Licensed.Construct<LanratiaLifeMonitor>();
            SemDevice decoder = Licensed.Device();
            typeof(LanratiaLifeMonitor).GetField("mDecoder", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(monitor, decoder);
            foreach (string handler in new[] { "ECGDataReceived:ECGDataReceivedHandler", "AccelerometerDataReceived:AccelerometerDataReceivedHandler",
                "BeltSensorDataReceived:OnBeltSensorDataReceived", "GalvanicSkinResistanceDataReceived:OnGalvanicSkinResistanceDataReceived",
                "SpO2DataReceived:OnWiredSPO2DataReceived", "PlethDataReceived:OnPlethysDataReceived", "SummaryDataUpdated:OnSummaryDataUpdated",
                "ConnectionStateChanged:ConnectionStateChangedHandler", "ConnectionIdle:ConnectionIdleEventHandler" })
            {
                EventInfo e = typeof(SemDevice).GetEvent(handler.Split(':')[0]);
                e.AddEventHandler(decoder, Delegate.CreateDelegate(e.EventHandlerType, monitor, handler.Split(':')[1]));
            }
            monitor.FlushReadBuffer();
            return monitor;
        }

        static UnidentifiedConnection Unidentified(ISemConnection connection)
        {
            var wrapper = Licensed.Construct<UnidentifiedConnection>(connection);
            wrapper.decoder = Licensed.Device();
            wrapper.id = UnidentifiedConnection.s_next_id++;
            wrapper.decoder.SensorIdDataReceived += wrapper.OnSensorIdDataReceived;
            wrapper.decoder.Start(connection);
            return wrapper;
        }

        static byte[] Recording(params (char type, uint data)[] messages) => File.ReadAllBytes(SemDeviceDecodeTests.WriteRecording(messages));

        [Fact]
        public void ReceiverShowsTheDialogWhileScanningAndHandsTheSensorsConnectionToItsMonitor()
        {
            var manager = AppStandIn.NewManager();
            manager.AddBluetoothConnectableDevice(new LanratiaBluetoothSensorInfo("00:07:80:00:00:02"));
            var receiver = LanratiaLifeMonitorBackgroundReceiver.Instance; // its dialog runs on this thread
            var monitor = receiver.Monitors["6441"] = Monitor();
            // The receiver's own handler stops at the licence check in the wrapper's constructor: the
            // test wraps the connection, and, as the stand-in's recording carries no sensor id, puts
            // the sensor's id on its link before the wrapper is stored.
            manager.ConnectionAdded -= (EventHandler<SemConnectionEventArgs>)Delegate.CreateDelegate(typeof(EventHandler<SemConnectionEventArgs>), receiver, "OnConnectionAdded");
            byte[] id = Recording(('{', 2345), ('}', 1));
            manager.ConnectionAdded += (s, e) =>
            {
                UnidentifiedConnection wrapper = Unidentified(e.Connection);
                ((DongleConnection)e.Connection).RaiseDataReceived(id, 0, id.Length);
                receiver.Add(wrapper);
            };
            var dialog = (Form)typeof(LanratiaLifeMonitorBackgroundReceiver).GetField("mDialog", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(receiver);
            var shown = new List<bool>();
            dialog.VisibleChanged += (s, e) => shown.Add(dialog.Visible);

            receiver.Scan();
            try
            {
                Assert.True(AppStandIn.WaitFor(() => { Application.DoEvents(); return shown.Count == 2; }));
                Assert.Equal(new[] { true, false }, shown);
                Assert.True(monitor.IsConnected());
                Assert.Same(monitor, receiver.Monitors.Values.Single());
            }
            finally
            {
                monitor.Dispose();
                manager.Terminate();
            }
        }

        /// <summary>One read cycle: the ints each ReadLine call wrote, until a call returns false.</summary>
        static List<int[]> ReadCycle(LanratiaLifeMonitor monitor, params int[] maxBytes)
        {
            var lines = new List<int[]>();
            for (int i = 0; ; i++)
            {
                int max = i < maxBytes.Length ? maxBytes[i] : 4096;
                var buffer = Enumerable.Repeat(int.MinValue, max / 4 + 1).ToArray(); // int.MinValue marks the end
                fixed (int* p = buffer)
                    if (!monitor.ReadLine((sbyte*)p, max, 0))
                        return lines;
                lines.Add(buffer.TakeWhile(v => v != int.MinValue).ToArray());
            }
        }

        [Fact]
        public void MonitorDescribesItsChannelsSamplesARecordingAndReportsItsStatus()
        {
            var monitor = Monitor();
            int channels;
            double interval;
            Assert.True(monitor.GetNumAnalogChannels(&channels));
            Assert.Equal(16, channels);
            for (int i = 0; i < 16; i++)
                Assert.True(LanratiaLifeMonitor.GetSamplingInterval(i, &interval) && monitor.SetChannelSamplingInterval(i, interval));
            Assert.False(monitor.SetChannelSamplingInterval(0, 39062.5));
            foreach (int i in new[] { 0, 1, 2, 6 })
                Assert.True(monitor.SetChannelEnabled(i, true));
            Assert.True(monitor.SetChannelEnabled(1, false));
            Assert.False(monitor.ChannelIsEnabled(1));

            // Eight seconds of ECG (2050 samples), an accelerometer reading before every ten, and a
            // summary with skin temperature and battery from the second heart rate.
            var messages = new List<(char, uint)>();
            for (uint i = 0; i < 2050; i++)
            {
                if (i % 10 == 0)
                    messages.AddRange(new[] { ('v', 0u), ('l', i / 10), ('w', 0u) });
                if (i == 100)
                    messages.AddRange(new[] { ('x', 650u), ('t', 365u), ('h', 700u) });
                if (i == 200)
                    messages.Add(('h', 720u));
                messages.AddRange(new[] { ('e', (i & 3) << 10 | 512 + i % 100), ('c', (i & 12) << 8 | 512u) });
            }
            var relay = SemRelayConnection.CreateConnection(true);
            var connection = (ISemConnection)relay;
            try
            {
                monitor.Connect(connection);
                Assert.True(monitor.IsConnected() && !monitor.IsFailed());
                monitor.StartSampling();
                relay.RelayIn(Recording(messages.ToArray()));
                connection.Close();
                Assert.True(AppStandIn.WaitFor(() => monitor.IsFailed()));

                Assert.False(monitor.IsConnected());
                Assert.StartsWith("Lost the connection", monitor.GetLastError());
                int percent;
                Assert.True(monitor.GetBatteryPercentage(&percent));
                Assert.Equal(50, percent); // 650 reads as 3812 mV

                var lines = ReadCycle(monitor, 8, 8192); // 8 bytes: two samples; 8192: the rest, in four passes
                Assert.Equal(new[] { 512, 513 }, lines[0]);
                Assert.Equal(Enumerable.Range(2, 2048).Select(i => 512 + i % 100), lines[1]);
                Assert.Equal(Enumerable.Range(0, 205).Select(i => (int)(i * 3.9)), lines[2]);
                Assert.Equal(Enumerable.Repeat(3650, 8), lines[3]);
                Assert.Empty(lines[4]);
                Assert.StartsWith("Lost the connection", Encoding.ASCII.GetString(lines[5].SelectMany(BitConverter.GetBytes).ToArray()));
                Assert.Equal(6, lines.Count);
            }
            finally
            {
                monitor.Dispose();
            }
        }
    }
}