using System.Linq;
using System.Text;
using GalraRix;
using Xunit;

namespace Tests
{
    public class SemUtilityTests
    {
        [Fact]
        public void EncodedMessagesAndMetaLinesReadBack()
        {
            // A 3-byte message: only the type byte reads as a message start.
            byte[] heartRate = SemUtility.EncodeMessageData('h', 725);
            Assert.True(SemUtility.IsValidMessage(heartRate, 0));
            Assert.False(SemUtility.IsValidMessage(heartRate, 1));
            Assert.Equal(725, SemUtility.ReadMessageData(heartRate, 0));

            // A 4-byte extended message carries its sub-type before the data.
            byte[] clock = SemUtility.EncodeExtendedMessageData('(', 1453);
            Assert.True(SemUtility.IsValidMessage(clock, 0));
            Assert.Equal((byte)SemMessageSubType.DateTime1HourMinute, clock[1]);
            Assert.Equal(1453, SemUtility.ReadMessageData(clock, 1));

            // Twelve-bit two's complement both ways.
            byte[] temperature = SemUtility.EncodeMessageData('t', unchecked((uint)-15));
            Assert.Equal(-15, SemUtility.TwosComplement((ushort)SemUtility.ReadMessageData(temperature, 0)));
            Assert.Equal(2047, SemUtility.DecodeTwosComplement(0x7FF, 12));
            Assert.Equal(0, SemUtility.CalculateSyncDelta(3599, 0));
            Assert.Equal(2, SemUtility.CalculateSyncDelta(5, 8));

            // Fixed-length and newline-ended meta lines, and one not yet complete.
            string dt = "DT:05/03/2021 14:07:09.250";
            string an = "AN:2021-03-05 14:07:09.25 2021-03-05 14:07:09.25 sys1:1:72\n";
            byte[] stream = Encoding.ASCII.GetBytes(dt + an).Concat(heartRate).ToArray();
            Assert.Equal(dt, SemUtility.GetMetaMessage(stream, 0, stream.Length));
            Assert.Equal(an, SemUtility.GetMetaMessage(stream, dt.Length, stream.Length));
            Assert.Null(SemUtility.GetMetaMessage(stream, dt.Length, dt.Length + 10));
        }
    }
}
