using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace GalraRix
{
    internal sealed class SocketAsyncEventArgsPool
    {
        private Stack<SocketAsyncEventArgs> pool;

        internal SocketAsyncEventArgsPool( Int32 capacity )
        {
            this.pool = new Stack<SocketAsyncEventArgs>( capacity );
        }

        internal Int32 Count { get { return this.pool.Count; } }

        /// <summary>
        /// Removes a SocketAsyncEventArgs instance from the pool.
        /// </summary>
        /// <returns>SocketAsyncEventArgs removed from the pool. </returns>
        internal SocketAsyncEventArgs Pop()
        {
            // Returns null rather than throwing when the pool is empty, so callers must check for
            // null.
            lock ( this.pool )
            {
                if ( this.pool.Count >= 1 )
                    return this.pool.Pop();

                return null;
            }
        }

        /// <summary>
        /// Add a SocketAsyncEventArg instance to the pool.
        ///</summary>
        /// <param name="args">SocketAsyncEventArgs instance to add to the pool.</param>
        internal void Push( SocketAsyncEventArgs args )
        {
            // The argument goes in as the parameter name, so this text appears as ParamName, not
            // as the message.
            if ( args == null ) { throw new ArgumentNullException( "Items added to a SocketAsyncEventArgsPool cannot be null" ); }
            lock ( this.pool )
            {
                // A linear Contains skips duplicates, so pushing the same instance twice cannot
                // hand it out to two callers.
                if ( !this.pool.Contains( args ) )
                    this.pool.Push( args );
            }
        }
    }
}
