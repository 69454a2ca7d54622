using System.Linq;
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
    }
}
