using System;
using System.Linq;
using System.Threading;

namespace GalraRix
{
    /// <summary>
    /// Creates a fixed-capacity byte buffer.
    /// </summary>
    /// <remarks>
    /// <para>A cyclic buffer is a multi-thread-safe byte buffer that uses contiguously
    /// allocated memory. Bytes are written at the end of the buffer and
    /// read from the beginning. As data is read from the buffer, the
    /// space becomes available to write new information at the end of
    /// the buffer. The principle is similar to a
    /// <a href="http://en.wikipedia.org/wiki/Circular_buffer">circular buffer</a>, but
    /// there is no wasted space. Copies are performed if the data of the buffer wraps around
    /// the end of the internal linear array.</para>
    /// <para>The <see cref="Write"/> methods are non-blocking,
    /// and the BytesAvailable property can be directly monitored after every write to
    /// determine if a read operation can take place. You could use the
    /// <a href="http://en.wikipedia.org/wiki/Producer-consumer_problem">producer consumer model</a>
    /// to automatically notify a processing thread when data is ready.</para>
    /// <para>The <see cref="WaitRead"/> methods are blocking by default, but
    /// they do accept a time out parameter, or you can call the <see cref="ReleaseWaitingReads"/> from
    /// another thread to release the block.</para>
    /// </remarks>
    public sealed class CyclicBuffer
    {
        #region Parameterized Constructors

        /// <summary>
        /// Creates an empty cyclic buffer with the specified capacity. 
        /// </summary>
        /// <param name="capacity">The max amount of bytes the buffer can hold at one time.</param>
        public CyclicBuffer(uint capacity)
        {
            // Instance initializations
            this.m_capacity = capacity;
            // Both indices only ever grow; the physical slot is the index modulo capacity, so the
            // fill level is simply end minus start and never needs a wrap check.
            this.m_startIndex = 0;
            this.m_endIndex = 0;
            this.m_buffer = new byte[capacity];

        }

        #endregion

        #region Private Member Variables

        private uint m_capacity;
        /// <summary>
        /// Absolute write position in bytes written since the last Reset, not an array index. Being
        /// a long, it takes far longer to overflow than an int would.
        /// </summary>
        private long m_endIndex;
        private long m_startIndex;
        private byte[] m_buffer;

        private object m_syncRoot = new object();
        /// <summary>
        /// Counts the calls to ReleaseWaitingReads; a waiting reader returns once it has changed.
        /// </summary>
        private long m_releaseWaitingReads;

        #endregion

        #region Private Helper Methods

        /// <summary>
        /// Maps the absolute write position into the array. With capacity 8 and end index 13, the
        /// next byte goes to slot 5.
        /// </summary>
        private int ToModuloEndIndex()
        {
            return (int)(this.m_endIndex % this.m_capacity);
        }

        private int ToModuloStartIndex()
        {
            return (int)(this.m_startIndex % this.m_capacity);
        }

        #endregion

        /// <summary>
        /// Defines the amount of data that has been written into the buffer and has 
        /// not been read from the buffer.
        /// </summary>
        /// <remarks>
        /// This number can be monitored by the consumer of this buffer to process more data.
        /// </remarks>
        public int BytesAvailable
        {
            get
            {
                lock (this.m_syncRoot)
                {
                    // Always between 0 and capacity, because Write refuses any data that would
                    // push end more than capacity past start.
                    return (int)(this.m_endIndex - this.m_startIndex);
                }
            }
        }

        /// <summary>
        /// Defines the amount of space that is available to write data to in this buffer.
        /// </summary>
        public int CapacityAvailable
        {
            get
            {
                lock (this.m_syncRoot)
                {
                    // The nested BytesAvailable lock works because a Monitor lock can be
                    // re-entered by the thread that already holds it.
                    return (int)(this.m_capacity - this.BytesAvailable);
                }
            }
        }

        /// <summary>
        /// Defines the total capacity of the buffer in bytes.
        /// </summary>
        /// <remarks>
        /// This is the same amount of bytes defined in the constructor.
        /// </remarks>
        public int CapacityTotal
        {
            get
            {
                return (int)this.m_capacity;
            }
        }

        /// <summary>
        /// Defines the percentage of empty buffer versus total capacity.
        /// </summary>
        public short CapacityPercentage
        {
            get
            {
                lock (this.m_syncRoot)
                {
                    // Integer truncation applies. With 3 of 8 bytes free, this gives 37, not 37.5.
                    // A capacity of 0 divides 0 by 0, and casting that NaN to short gives an
                    // unspecified value.
                    return (short)(((double)this.CapacityAvailable / (double)this.CapacityTotal) * 100d);
                }
            }
        }

        /// <summary>
        /// Empties the entire buffer.
        /// </summary>
        /// <remarks>
        /// This subroutine ignores all boundaries.
        /// </remarks>
        public void Reset()
        {
            lock (this.m_syncRoot)
            {
                // Any unread data is discarded. Setting both indices to zero, not just start to
                // end, puts the next write back at slot 0.
                this.m_startIndex = 0;
                this.m_endIndex = 0;

                // Wakes writers blocked in WaitWrite, because the whole capacity is free again.
                Monitor.PulseAll(this.m_syncRoot);
            }
        }

        /// <summary>
        /// Releases all reads waiting currently in WaitRead.
        /// </summary>
        /// <remarks>
        /// This subroutine ignores all boundaries.
        /// </remarks>
        public void ReleaseWaitingReads()
        {
            lock (this.m_syncRoot)
            {
                // Every reader waiting now sees the count change and returns; a reader that comes
                // to wait later is not released by it.
                this.m_releaseWaitingReads++;
                Monitor.PulseAll(this.m_syncRoot);
            }
        }

        /// <summary>
        /// Copies bytes from the specified input buffer and waits
        /// until the data can be completely copied into the cyclic buffer.
        /// This call has no time out and is blocked until thee buffer has room.
        /// </summary>
        /// <param name="inBuffer"></param>
        /// <param name="startOffset"></param>
        /// <param name="dataLength"></param>
        /// <returns></returns>
        public bool WaitWrite(byte[] inBuffer, int startOffset, uint dataLength)
        {
            return this.WaitWrite(inBuffer, startOffset, dataLength, 0);
        }

        /// <summary>
        /// Copies a maximum number of contiguous bytes to a destination array and waits
        /// until the data can be completely copied into the cyclic buffer.
        /// </summary>
        /// <param name="inBuffer">The source buffer to copy from.</param>
        /// <param name="startOffset">The offset of the buffer to begin copying bytes from.</param>
        /// <param name="dataLength">The data length to write to the buffer.</param>
        /// <param name="timeOut">
        /// Time out to wait for buffer. This time out will apply to each subsequent data length available
        /// outputted from the dataLength variable.
        /// </param>
        /// <returns></returns>
        public bool WaitWrite(byte[] inBuffer, int startOffset, uint dataLength, /*milliseconds*/int timeOut)
        {
            // A length larger than the capacity could never fit, so it is rejected up front
            // instead of blocking forever.
            if (dataLength > this.m_capacity)
            {
                throw new ArgumentException("Specified data length is larger than capacity of buffer. Write will never complete.");
            }

            lock (this.m_syncRoot)
            {
                // Looping on the condition handles wakeups caused by reads too small to free
                // enough room.
                while (this.CapacityAvailable < dataLength)
                {
                    // A time-out of 0 means wait with no limit, not return immediately.
                    if (timeOut == 0)
                    {
                        Monitor.Wait(this.m_syncRoot);
                        continue;
                    }
                    
                    // The time-out restarts after each wakeup, so the total wait can be longer
                    // than timeOut.
                    if (!Monitor.Wait(this.m_syncRoot, timeOut))
                    {
                        return false;
                    }
                }

                // Cannot fail here, because the lock is still held after the room check.
                return this.Write(inBuffer, startOffset, dataLength);
            }
        }

        /// <summary>
        /// Copies bytes from the cyclic buffer to the buffer and waits until the read
        /// variable has data or a write call releases a waiting block.
        /// This call has no time out and is blocked until thee buffer has data.
        /// </summary>
        /// <param name="outBuffer"></param>
        /// <param name="startOffset"></param>
        /// <param name="maxDataLength"></param>
        /// <returns></returns>
        public int WaitRead(byte[] outBuffer, int startOffset, uint maxDataLength)
        {
            return this.WaitRead(outBuffer, startOffset, maxDataLength, 0);
        }
        
        /// <summary>
        /// Copies a maximum number of contiguous bytes to a destination array and waits until
        /// data is available to be processed or a release from the ReleaseWaitingReads method.
        /// </summary>
        /// <param name="outBuffer">The array that will be filled from the internal buffer.</param>
        /// <param name="startOffset">The start offset to start writing to in the out buffer array.</param>
        /// <param name="maxDataLength">The max amount of data to write to the buffer.</param>
        /// <param name="timeOut">Time out to wait for data.</param>
        /// <returns></returns>
        public int WaitRead(byte[] outBuffer, int startOffset, uint maxDataLength, int timeOut)
        {
            if ((outBuffer.Length - startOffset) < maxDataLength)
            {
                throw new ArgumentException("Specified data length exceeds the provided buffer memory.");
            }

            // Guards against a request larger than the buffer could ever hold.
            if (maxDataLength > this.m_capacity)
            {
                throw new ArgumentException("Specified data length for this read is larger than capacity of buffer. Read will never complete.");
            }

            lock (this.m_syncRoot)
            {
                long releases = this.m_releaseWaitingReads;
                // A reader woken by a write from another thread leaves the loop and reads whatever
                // is there, which may be less than maxDataLength.
                while (this.BytesAvailable < 1)
                {
                    if (timeOut == 0)
                    {
                        Monitor.Wait(this.m_syncRoot);
                    }
                    else if (!Monitor.Wait(this.m_syncRoot, timeOut))
                    {
                        // On time-out, falls through to Read, which returns 0 when nothing
                        // arrived.
                        break;
                    }

                    if (this.m_releaseWaitingReads != releases)
                    {
                        break;
                    }
                }

                return this.Read(outBuffer, startOffset, maxDataLength);
            }
        }

        /// <summary>
        /// Copies a maximum number of contiguous bytes to a source array.
        /// </summary>
        /// <param name="inBuffer">The source buffer to copy from.</param>
        /// <param name="startOffset">The offset of the buffer to begin copying bytes from.</param>
        /// <param name="dataLength">The data length to write to the buffer.</param>
        /// <returns>True if the data was written to the buffer.</returns>
        public bool Write(byte[] inBuffer, int startOffset, uint dataLength)
        {
            if (dataLength > this.m_capacity)
            {
                throw new ArgumentException("Specified data length is larger than capacity of buffer. Write will never complete.");
            }

            // Allow partial writes at the end of the buffer
            int transferCount;
            lock (this.m_syncRoot)
            {
                // If there is not enough space left, the write cannot take place
                if ((this.m_endIndex + dataLength - this.m_startIndex) > this.m_capacity)
                {
                    return false;
                }

                // Determine how many bytes can be written in one method call
                transferCount = (int)Math.Min(dataLength, this.m_capacity - ToModuloEndIndex());

                // Copy the data from the input buffer to the cyclic buffer
                Buffer.BlockCopy(inBuffer, startOffset, this.m_buffer, ToModuloEndIndex(), transferCount);

                // Continue writing at the front of the buffer
                int wrappedCount = (int)dataLength - transferCount;
                // The second copy covers the part that wraps to slot 0. With capacity 8, write
                // slot 6 and 5 bytes, 2 bytes go to slots 6 and 7 and 3 bytes go to slots 0 to 2.
                if (wrappedCount > 0)
                {
                    Buffer.BlockCopy(inBuffer, startOffset + transferCount, this.m_buffer, 0, wrappedCount);
                }

                // Let the next task know the operation has completed
                Monitor.PulseAll(this.m_syncRoot);
                // The pulse only reaches waiters after the lock is released, so it is fine for the
                // index update to come after it here.
                this.m_endIndex += dataLength;
            }

            return true;
        }

        /// <summary>
        /// Copies a maximum number of contiguous bytes to a destination array.
        /// </summary>
        /// <param name="outBuffer">The array that will be filled from the internal buffer.</param>
        /// <param name="startOffset">The start offset to start writing to in the out buffer array.</param>
        /// <param name="maxDataLength">The max amount of data to write to the buffer.</param>
        /// <returns>The total bytes processed in the out buffer.</returns>
        public int Read(byte[] outBuffer, int startOffset, uint maxDataLength)
        {
            // Only the output buffer length is checked here. A request larger than the capacity is
            // simply clipped to the bytes available.
            if ((outBuffer.Length - startOffset) < maxDataLength)
            {
                throw new ArgumentException("Specified data length exceeds the provided buffer memory.");
            }

            // Allow partial reads from the buffer
            int transferCount;
            lock (this.m_syncRoot)
            {
                // If there is nothing more to read, return
                if (this.BytesAvailable < 1)
                {
                    // Nothing is copied and no indices change when the buffer is empty.
                    return 0;
                }

                // Limit the amount of bytes to copy to the available bytes
                maxDataLength = (uint)Math.Min(this.BytesAvailable, maxDataLength);

                // Determine how many bytes can be written in one method call
                transferCount = (int)Math.Min(maxDataLength, this.m_capacity - ToModuloStartIndex());

                // Copy the data from the cyclic buffer to the output buffer
                Buffer.BlockCopy(this.m_buffer, ToModuloStartIndex(), outBuffer, startOffset, transferCount);

                // Grab the rest of the data at the beginning of the cyclic buffer
                int wrappedCount = (int)maxDataLength - transferCount;
                if (wrappedCount > 0)
                {
                    Buffer.BlockCopy(this.m_buffer, 0, outBuffer, startOffset + transferCount, wrappedCount);
                }

                // Guard the read bounds
                this.m_startIndex += maxDataLength;

                // Send notification to any writer
                Monitor.PulseAll(this.m_syncRoot);
            }

            // Returns the number of bytes actually copied, which may be fewer than requested.
            return (int)maxDataLength;
        }
        
    }
}
