using System;
using System.Linq;

namespace GalraRix
{
    /// <summary>
    /// Represents status updates from a connection
    /// </summary>
    public sealed class SemConnectionEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the connection.
        /// </summary>
        /// <value>The connection.</value>
        public ISemConnection Connection { get; set; }
    }
}
