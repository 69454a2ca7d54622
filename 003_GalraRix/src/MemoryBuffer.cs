using System;
using System.IO;

namespace GalraRix
{
    /// <summary>
    /// A growable byte buffer backed by a MemoryStream.
    /// </summary>
    public class MemoryBuffer
    {
        /// <summary>MemoryStream to handle the buffer</summary>
        readonly private MemoryStream m_stream;

        /// <summary> Initializes a new instance of the MemoryBuffer class.</summary>
        /// <param name="capacity">buffer's initial capacity</param>
        public MemoryBuffer(int capacity = 256)
        {
            // A negative capacity is clamped to 0 instead of throwing.
            capacity = Math.Max(0, capacity);
            m_stream = new MemoryStream(capacity);
        }

        #region member properties

        /// <summary> Gets the current content length of the buffer.</summary>
        public int Count
        {
            get
            {
                return (int)m_stream.Length;
            }
        }

        /// <summary> Gets the size of the buffer.</summary>
        public int Size
        {
            get
            {
                // Same value as Count: the content length, not the allocated capacity.
                return (int)m_stream.Length;
            }
        }

        /// <summary> Gets the current capacity of the buffer.</summary>
        public int Capacity
        {
            get
            {
                return m_stream.Capacity;
            }
        }

        #endregion member properties

        #region member functions

        /// <summary> Resets the buffer.</summary>
        public void Clear()
        {
            Clear(0);
        }

        /// <summary> Resets the buffer with an explicit capacity.</summary>
        /// <param name="minCapacity">minimum required add buffer capacity</param>
        public void Clear(int minCapacity)
        {
            if (minCapacity < 0)
            {
                throw new ArgumentOutOfRangeException("capacity");
            }

            // grow the MemoryStream capacity if it is too small
            if (minCapacity > Capacity)
            {
                // Setting the length up to minCapacity forces the stream to allocate at least that
                // much before the length is reset to 0.
                m_stream.SetLength(minCapacity);
            }
            // then zero the buffer length
            m_stream.SetLength(0);
        }

        /// <summary> Sets the buffer length.</summary>
        /// <param name="length">length to set the buffer to</param>
        public void SetLength(int length)
        {
            if (length < 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            m_stream.SetLength(length);
        }

        /// <summary> Gets a reference to the buffer.</summary>
        /// <returns>memory buffer array</returns>
        public byte[] GetBuffer()
        {
            // Returns the live backing array, which can be longer than Count, and later writes
            // that grow the stream may replace it.
            return m_stream.GetBuffer();
        }

        /// <summary> Gets a copy of the buffer.</summary>
        /// <returns>cloned memory buffer array</returns>
        public byte[] CopyBuffer()
        {
            int offset = 0;
            // Throws on an empty buffer, because the ranged overload requires count > 0.
            return CopyBuffer(offset, Count);
        }

        /// <summary> Gets a copy of the buffer contents.</summary>
        /// <param name="offset">starting index (zero-based)</param>
        /// <param name="count">number of bytes to copy</param>
        /// <returns>a new memory buffer array</returns>
        public byte[] CopyBuffer(int offset, int count)
        {
            // Zero-length requests are rejected, not answered with an empty array.
            if (offset >= 0 && count > 0 && offset + count <= Count)
            {
                byte[] dstBuffer = new byte[count];
                Buffer.BlockCopy(m_stream.GetBuffer(), offset, dstBuffer, 0, count);
                return dstBuffer;
            }
            else
            {
                throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary> Gets a copy of the buffer contents.</summary>
        /// <param name="offset">starting index (zero-based)</param>
        /// <param name="count">number of bytes to copy</param>
        /// <param name="dstBuffer">destination buffer to copy into</param>
        /// <param name="dstOffset">destination buffer copy offset</param>
        public void CopyBuffer(int offset, int count, byte[] dstBuffer, int dstOffset = 0)
        {
            if (dstBuffer == null)
            {
                throw new ArgumentNullException();
            }

            // dstOffset is not checked for being negative here; a negative value is left to
            // BlockCopy to reject.
            if (offset >= 0 && count > 0 && offset + count <= Count && dstOffset + count <= dstBuffer.Length)
            {
                Buffer.BlockCopy(m_stream.GetBuffer(), offset, dstBuffer, dstOffset, count);
            }
            else
            {
                throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary> Adds a range of bytes to the buffer.</summary>
        /// <param name="buffer">
        ///   array from which to copy to our self
        /// </param>
        /// <param name="offset">
        ///   zero-based index in the source array at which the ranges begins
        /// </param>
        /// <param name="count">
        ///   number of bytes to copy, starting from offset, from the source array
        /// </param>
        public void AddRange(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException();
            }

            // Unlike the single-argument overload, a count of 0 throws here.
            if (offset >= 0 && count > 0 && offset + count <= buffer.Length)
            {
                m_stream.Write(buffer, offset, count);
            }
            else
            {
                throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>Adds a range of bytes to the buffer</summary>
        /// <param name="buffer">array from which to copy to our self</param>
        public void AddRange(byte[] buffer)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException();
            }

            // if the range is not empty
            if (buffer.Length > 0)
            {
                m_stream.Write(buffer, 0, buffer.Length);
            }
        }

        /// <summary>Adds a byte to the buffer.</summary>
        /// <param name="b">a byte value</param>
        public void Add(byte b)
        {
            m_stream.WriteByte(b);
        }

        /// <summary>Appends from another MemoryBuffer to our self.</summary>
        /// <param name="buffer">memory buffer object from which to copy</param>
        public void Append(MemoryBuffer buffer)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException();
            }
            // Only the first Count bytes of the source are used, not the whole backing array; an
            // empty source throws because AddRange needs count > 0.
            AddRange(buffer.GetBuffer(), 0, buffer.Count);
        }

        /// <summary>Replaces the section in the buffer at the specified index.</summary>
        /// <param name="srcBuffer">
        ///   array from which to copy to our self
        /// </param>
        /// <param name="offset">
        ///   zero-based index in the source array at which the ranges begins
        /// </param>
        /// <param name="count">
        ///   number of bytes to copy, starting from offset, from the source array
        /// </param>
        /// <param name="dstOffset">
        ///   zero-based index in the target index at which the ranges should be inserted (starting from start of buffer)
        /// </param>
        public void Replace(byte[] srcBuffer, int offset, int count, int dstOffset = 0)
        {
            if (srcBuffer == null)
            {
                throw new ArgumentNullException();
            }

            // Overwrites existing bytes only and never extends the buffer; the target range must
            // lie within Count.
            if (offset >= 0 && count > 0 && offset + count <= srcBuffer.Length && dstOffset + count <= Count)
            {
                Buffer.BlockCopy(srcBuffer, offset, m_stream.GetBuffer(), dstOffset, count);
            }
            else
            {
                throw new ArgumentOutOfRangeException();
            }
        }

        #endregion member functions

        #region member indexer

        /// <summary>
        /// Gets or sets a byte value at the specified index in the buffer.
        /// </summary>
        public byte this[int i]
        {
            get
            {
                // Bounds are checked against the content length, so bytes in the spare capacity
                // cannot be reached.
                if (i < 0 || i >= m_stream.Length)
                {
                    throw new IndexOutOfRangeException();
                }
                else
                {
                    return m_stream.GetBuffer()[i];
                }
            }

            set
            {
                if (i < 0 || i >= m_stream.Length)
                {
                    throw new IndexOutOfRangeException();
                }
                else
                {
                    m_stream.GetBuffer()[i] = value;
                }
            }
        }

        #endregion

    }
}
