using System.Collections.Generic;
using System.Net.Sockets;

namespace GalraRix
{
    /// <summary>
    /// Hands out fixed-size, non-overlapping slices of one array so each socket operation gets its
    /// own region without separate allocations. Not synchronized.
    /// </summary>
    internal sealed class BufferManager
    {
        byte[] buffer;      // underlying byte array
        int curIdx;
        int bytesRequiredForEachSocketOperation;
        System.Collections.Generic.Stack<int> freeIndexPool;
        int numBytes;       // the total number of bytes controlled by the buffer pool

        /// <param name="bufSizeBytes">the total number of bytes controlled by the buffer pool</param>
        /// <param name="bytesPerEachSocketOperation"></param>
        internal BufferManager(int bufSizeBytes, int bytesPerEachSocketOperation)
        {
            this.numBytes = bufSizeBytes;
            this.curIdx = 0;
            bytesRequiredForEachSocketOperation=bytesPerEachSocketOperation;
            freeIndexPool = new Stack<int>();
        }

        /// <summary>
        /// The offset returns to the free stack for reuse; the args is detached from the array so
        /// it cannot keep writing into a slice handed to someone else.
        /// </summary>
        internal void FreeBuffer(SocketAsyncEventArgs args)
        {
            freeIndexPool.Push(args.Offset);
            args.SetBuffer(null, 0, 0);
        }

        /// <summary>
        /// Must run before SetBuffer, otherwise slices are assigned over a null array.
        /// </summary>
        internal void InitBuffer()
        {
            // Create one big large buffer and divide that 
            // out to each SocketAsyncEventArg object
            buffer = new byte[numBytes];
        }

        // fill our byte array with numBytes of data, starting at loc, maximum of segment size bytes
        // returns true if the memory can be assigned, else returns false
        internal bool SetBuffer(System.Net.Sockets.SocketAsyncEventArgs sArgs)
        {
            // see if the list has our location, if so, no need to create a new one.
            if (freeIndexPool.Count > 0)
            {
                // Freed slices are reused first, in last-freed-first order, before the untouched
                // tail is consumed.
                sArgs.SetBuffer(this.buffer, freeIndexPool.Pop(), bytesRequiredForEachSocketOperation);
            }
            else
            {
                // if we don't have room, return false and don't assign the memory
                if (((this.numBytes - bytesRequiredForEachSocketOperation) < curIdx) )
                {
                    return false;
                }
                else
                {
                    sArgs.SetBuffer(this.buffer, this.curIdx, bytesRequiredForEachSocketOperation);
                    curIdx += bytesRequiredForEachSocketOperation;
                }

            }
            return true;
        }


    }
}
