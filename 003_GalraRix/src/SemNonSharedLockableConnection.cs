namespace GalraRix
{
    /// <summary>
    /// This provides a basis for creating classes that implement connection to the SEM with the
    /// ability to accept a lock from the parser engine.
    /// </summary>
    public class SemNonSharedLockableConnection
    {
        public SemNonSharedLockableConnection(bool readOnlyConnection)
        {
            this.ResponseExpected = !readOnlyConnection;
        }

        public SemNonSharedLockableConnection()
        {
            // Static (replay) connections do not respond to the SEM; all others are expected to.
            this.ResponseExpected = !(this is IStaticSemConnection);
        }

        /// <summary>
        /// Used by the engine to know if this connection is a shared or non-shared connection.
        /// </summary>
        public bool IsSharedConnection
        {
            get { return (false); }
        }

        /// <summary>
        /// Gets a value indicating whether the connection cannot be acquired by the engine, i.e. the engine is using it.
        /// </summary>
        public bool IsLocked
        {
            get
            {
                // Read under the lock so it agrees with Lock and Unlock running on other threads.
                lock (this.lockObject)
                {
                    return (this._lockedCount > 0);
                }
            }
        }

        /// <summary>
        /// Used by the engine to aquire the connection. The engine is responsible for releasing the connection by calling Unlock.
        /// </summary>
        public bool Lock()
        {
            // A count, not a flag: each Lock needs its own Unlock, and Lock always succeeds.
            lock(this.lockObject)
            {
                this._lockedCount++;

                return (true);
            }
        }

        /// <summary>
        /// Used by the engine to release the lock on the connection. Should not be called unless the engine is finished with it.
        /// </summary>
        public void Unlock()
        {
            lock(this.lockObject)
            {
                // No floor at zero: extra Unlock calls make the count negative, and IsLocked then
                // reports false.
                this._lockedCount--;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a connection needs to respond to the SEM.
        /// </summary>
        public bool ResponseExpected
        {
            get { return (this.needsResponse); }
            protected set { this.needsResponse = value; }
        }

        protected int _lockedCount = 0;

        private object lockObject = new object();
        private bool needsResponse = true;
    }
}
