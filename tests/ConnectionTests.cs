using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GalraRix;
using Xunit;

namespace Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void G2_EmbeddedRecordingPlaysPacedWithHeartRateOverride()
        {
            // The shipped recording: two seconds, each 256 ECG pairs, battery, heart rate 72, counter marker.
            var conn = (SemRealTimeFileConnection)SemRealTimeFileConnection.CreateConnection();
            conn.HeartRateOverride = 80;
            var device = Licensed.Device();
            int ecg = 0;
            var rates = new List<double>();
            device.ECGDataReceived += (s, e) => Interlocked.Increment(ref ecg);
            device.HeartRateDataReceived += (s, e) => { lock (rates) rates.Add(e.BeatsPerMinute); };

            device.Start(conn);
            Thread.Sleep(2500); // into the second pass of the loop
            device.Stop();
            Assert.True(SpinWait.SpinUntil(() => !conn.IsConnected, 5000)); // Close stops the replay at its next step

            Assert.InRange(ecg, 256 * 3 / 2, 256 * 3); // paced at 256 pairs per second, about 640 by now
            lock (rates)
            {
                Assert.NotEmpty(rates); // one a second, behind the battery status the counter rewrites
                Assert.All(rates, r => Assert.Equal(80.0, r));
            }

            // A recording of two parcels paced at their counters every 250 ms. Its ECG values hold the
            // six-bit halves 37, 38 and 40, which the replay's marker letters E, F and H must not touch.
            // Each parcel begins with heart rate 72, the first at the file's first byte.
            var recorded = new List<int>();
            var bytes = new List<byte>();
            for (uint parcel = 0; parcel < 2; parcel++)
            {
                bytes.AddRange(SemUtility.EncodeMessageData('h', 720));
                for (uint i = 0; i < 16; i++)
                {
                    uint leadOne = i == 5 ? 37u : i == 7 ? 40u : 400 + i; // sequence 2 and 6 give a half of 38
                    recorded.Add((int)leadOne);
                    bytes.AddRange(SemUtility.EncodeMessageData('e', (i & 3) << 10 | leadOne));
                    bytes.AddRange(SemUtility.EncodeMessageData('c', (i >> 2) << 10 | 512));
                }
                bytes.AddRange(SemUtility.EncodeExtendedMessageData((char)SemMessageSubType.SynchronisationTimeCounter, parcel));
            }
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, bytes.ToArray());
            var replayed = new List<int>();
            device.ECGDataReceived += (s, e) => { lock (replayed) replayed.Add(e.LeadOneRaw); };

            var file = (SemRealTimeFileConnection)SemRealTimeFileConnection.CreateConnection(path, false, SemMessageSubType.SynchronisationTimeCounter, 250);
            file.HeartRateOverride = 80;
            // The played-out file, closed by the stop, plays again when started again.
            for (int run = 0; run < 2; run++)
            {
                lock (replayed) replayed.Clear();
                lock (rates) rates.Clear();
                device.Start(file);
                Thread.Sleep(1000);
                device.Stop();
                Assert.True(SpinWait.SpinUntil(() => !file.IsConnected, 5000));

                lock (replayed)
                    Assert.Equal(recorded, replayed);
                lock (rates)
                    Assert.Equal(new[] { 80.0, 80.0 }, rates);
            }
        }

        [Fact]
        public void G2_FileReplayGoesOnPastAFullBufferEndingInAStatusLetter()
        {
            // ECG messages fill the replay's 128000-byte buffer up to a battery status whose letter is
            // its last byte. There is no counter to pace at, so each buffer goes out as it is read.
            var bytes = new List<byte>();
            for (int i = 0; i < 127998 / 3; i++)
                bytes.AddRange(SemUtility.EncodeMessageData('c', 512));
            bytes.AddRange(SemUtility.EncodeExtendedMessageData((char)SemMessageSubType.BatteryAndDeviceStatus, 100));
            bytes.AddRange(SemUtility.EncodeMessageData('c', 512));
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, bytes.ToArray());
            long received = 0;
            var closed = new ManualResetEventSlim();

            var conn = (SemRealTimeFileConnection)SemRealTimeFileConnection.CreateConnection(path, true); // status messages made counters
            conn.DataReceived += (s, e) => Interlocked.Add(ref received, e.Count);
            conn.ConnectionClosed += (s, e) => closed.Set();
            conn.Start();

            Assert.True(closed.Wait(5000));
            Assert.Equal(bytes.Count, Interlocked.Read(ref received));
        }

        [Fact]
        public void G2_SubscribersErrorEndsThePacedReplayWithoutPassingTheRestAtOnce()
        {
            // Four parcels paced at their counters every 250 ms; the second subscriber throws once.
            var bytes = new List<byte>();
            for (uint parcel = 0; parcel < 4; parcel++)
            {
                for (uint i = 0; i < 16; i++)
                    bytes.AddRange(SemUtility.EncodeMessageData('c', 512));
                bytes.AddRange(SemUtility.EncodeExtendedMessageData((char)SemMessageSubType.SynchronisationTimeCounter, parcel));
            }
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, bytes.ToArray());
            long received = 0;
            int calls = 0;
            var closed = new ManualResetEventSlim();

            var conn = (SemRealTimeFileConnection)SemRealTimeFileConnection.CreateConnection(path, false, SemMessageSubType.SynchronisationTimeCounter, 250);
            conn.DataReceived += (s, e) => Interlocked.Add(ref received, e.Count);
            conn.DataReceived += (s, e) => { if (Interlocked.Increment(ref calls) == 1) throw new InvalidOperationException(); };
            conn.ConnectionClosed += (s, e) => closed.Set();
            conn.Start();

            Assert.True(closed.Wait(5000));
            Assert.InRange(Interlocked.Read(ref received), 1, bytes.Count / 4);
        }

        [Fact]
        public void G3_RelayFeedsTheDeviceAndCarriesItsWritesOut()
        {
            var relay = SemRelayConnection.CreateConnection(false);
            var written = new StringBuilder();
            relay.RelayOut += (s, e) => { lock (written) written.Append(Encoding.ASCII.GetString(e.Data, e.Offset, e.Count)); };
            var device = Licensed.Device();
            var rate = new TaskCompletionSource<double>();
            device.HeartRateDataReceived += (s, e) => rate.TrySetResult(e.BeatsPerMinute);

            device.Start((ISemConnection)relay); // a live link: the start-up commands go out
            Assert.True(relay.RelayIn(File.ReadAllBytes(SemDeviceDecodeTests.WriteRecording(('h', 725)))));
            Assert.True(rate.Task.Wait(5000));
            device.Stop();

            Assert.Equal(72.5, rate.Task.Result);
            lock (written)
                Assert.Contains("$PSEM,DISABLE_RADIOPROTOCOLMODE\r", written.ToString());
            Assert.False(relay.RelayIn(new byte[1])); // closed
        }

        [Fact]
        public void G3_RelayStartedAgainWhileItsWorkerClosesRunsOneWorker()
        {
            var relay = (SemRelayConnection)SemRelayConnection.CreateConnection(false);
            var closing = new ManualResetEventSlim();
            int closes = 0;
            relay.ConnectionClosed += (s, e) => { Interlocked.Increment(ref closes); closing.Set(); Thread.Sleep(300); };
            var received = new TaskCompletionSource<int>();
            relay.DataReceived += (s, e) => received.TrySetResult(e.Count);

            relay.Close(); // a worker not yet waiting when Close releases the reads sees it at its 5000 ms read timeout
            Assert.True(closing.Wait(10000));
            relay.Start(); // while the first worker is still in its close handler
            Thread.Sleep(500);

            Assert.True(relay.IsConnected);
            Assert.True(relay.RelayIn(new byte[3]));
            Assert.True(received.Task.Wait(5000));
            Assert.Equal(1, closes);
        }

        [Fact]
        public void G5_SerialPortThatCannotBeOpenedGivesNoConnection()
        {
            // The port is prepared through kernel32 before it opens: a port that isn't there (and here,
            // without kernel32, every port) is answered with null, not an exception.
            Assert.Null(SemSerialConnection.CreateConnection("COM99"));
        }
    }
}
