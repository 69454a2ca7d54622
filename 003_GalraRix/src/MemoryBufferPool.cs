/*
 * Recycles MemoryBuffer instances through a locked FIFO queue. GetBuffer reuses the oldest
 * released buffer, passing it the requested size through Clear, or allocates a new one when none
 * are free.
 */
using System.Linq;
using System.Collections.Generic;

namespace GalraRix
{
    public class MemoryBufferPool
    {
        private readonly Queue<MemoryBuffer> _free = new Queue<MemoryBuffer>();

        public MemoryBufferPool()
        {
        }

        public MemoryBuffer GetBuffer(int size)
        {
            lock (_free)
            {
                if (!_free.Any())
                    return new MemoryBuffer(size);
                var buffer = _free.Dequeue();
                buffer.Clear(size);
                return buffer;
            }
        }

        public void Release(MemoryBuffer buffer)
        {
            lock (_free)
            {
                _free.Enqueue(buffer);
            }
        }
    }
}
