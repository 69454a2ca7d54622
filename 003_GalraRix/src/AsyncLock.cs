/*
 * Gives async code mutual exclusion through a one-slot AsyncSemaphore. LockAsync yields a
 * Releaser, and disposing it, usually with a using block, frees the slot for the next waiter.
 */
using System;
using System.Threading.Tasks;

namespace GalraRix
{
    public class AsyncLock
    {
        private readonly AsyncSemaphore m_semaphore;
        private readonly Task<Releaser> m_releaser;

        public AsyncLock()
        {
            m_semaphore = new AsyncSemaphore(1);
            // One completed task is reused whenever the lock is free.
            m_releaser = Task.FromResult(new Releaser(this));
        }

        public Task<Releaser> LockAsync()
        {
            var wait = m_semaphore.WaitAsync();
            // When the lock is held, the continuation builds the Releaser only once the semaphore
            // grants the slot.
            return wait.IsCompleted ?
                m_releaser :
                wait.ContinueWith((_, state) => new Releaser((AsyncLock)state),
                    this, System.Threading.CancellationToken.None,
                    TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }

        public struct Releaser : IDisposable
        {
            private readonly AsyncLock m_toRelease;

            internal Releaser(AsyncLock toRelease) { m_toRelease = toRelease; }

            public void Dispose()
            {
                // A default Releaser has no lock, so disposing it does nothing.
                if (m_toRelease != null)
                    m_toRelease.m_semaphore.Release();
            }
        }
    }
}
