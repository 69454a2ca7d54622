/*
 * A counting semaphore whose waits return tasks instead of blocking threads. Queued waiters are
 * resumed first in, first out. _waiters also serves as the monitor guarding the count.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalraRix
{
    public class AsyncSemaphore
    {
        /// <summary>
        /// A single finished task is shared by every wait that succeeds immediately.
        /// </summary>
        private static readonly Task _completed = Task.FromResult(true);
        private readonly Queue<TaskCompletionSource<bool>> _waiters = new Queue<TaskCompletionSource<bool>>();
        private int _currentCount;

        public AsyncSemaphore(int initialCount)
        {
            if (initialCount < 0)
            {
                throw new ArgumentOutOfRangeException("initialCount");
            }

            _currentCount = initialCount;
        }

        public Task WaitAsync()
        {
            lock (_waiters)
            {
                if (_currentCount > 0)
                {
                    --_currentCount;

                    return _completed;
                }
                else
                {
                    var waiter = new TaskCompletionSource<bool>();

                    _waiters.Enqueue(waiter);

                    return waiter.Task;
                }
            }
        }

        public void Release()
        {
            TaskCompletionSource<bool> toRelease = null;

            lock (_waiters)
            {
                // A freed slot goes straight to the oldest waiter, so the count stays 0 while
                // anyone is queued.
                if (_waiters.Count > 0)
                {
                    toRelease = _waiters.Dequeue();
                }
                else
                {
                    ++_currentCount;
                }
            }

            // SetResult runs outside the lock because continuations may run synchronously inside
            // it, as AsyncLock's do.
            if (toRelease != null)
            {
                toRelease.SetResult(true);
            }
        }
    }
}
