using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GalraRix;
using Xunit;

namespace Tests
{
    public class CyclicBufferTests
    {
        [Fact]
        public void WriteThatWrapsReadsBackInOrderAndFullBufferRefuses()
        {
            var buffer = new CyclicBuffer(8);
            Assert.True(buffer.Write(new byte[] { 1, 2, 3, 4, 5, 6 }, 0, 6));
            var outBuffer = new byte[8];
            Assert.Equal(6, buffer.Read(outBuffer, 0, 8));

            Assert.True(buffer.Write(new byte[] { 7, 8, 9, 10, 11 }, 0, 5));
            Assert.False(buffer.Write(new byte[4], 0, 4));
            Assert.Equal(5, buffer.Read(outBuffer, 0, 8));
            Assert.Equal(new byte[] { 7, 8, 9, 10, 11 }, outBuffer.Take(5));
            Assert.Equal(0, buffer.Read(outBuffer, 0, 8));
        }

        [Fact]
        public void ReleaseWaitingReadsReleasesEveryWaitingReader()
        {
            var buffer = new CyclicBuffer(8);
            var readers = Enumerable.Range(0, 2)
                .Select(_ => Task.Factory.StartNew(() => buffer.WaitRead(new byte[8], 0, 8, 10000), TaskCreationOptions.LongRunning))
                .ToArray();
            Thread.Sleep(300); // both are waiting on the empty buffer

            buffer.ReleaseWaitingReads();

            Assert.True(Task.WaitAll(readers, 2000));
            Assert.All(readers, r => Assert.Equal(0, r.Result));
        }
    }
}
