using System;
using System.Collections.Generic;

namespace GalraRix
{
	/// <summary>
	/// Represents a CORE data connection.
	/// </summary>
	public abstract class SemConnectionManager : ISemConnectionManager, ISemConnectionDiagnostics
	{
		#region ctors
		/// <summary>
		/// Constructs a connection manager.
		/// </summary>
		protected SemConnectionManager()
		{
			// Logging stays off until a caller assigns LogHandler; Log() checks for null so
			// derived managers can call it at any time.
			LogHandler = null;
			// The connection list is only changed under _updateLock, in OnConnectionAdded and
			// OnConnectionRemoved.
			_connections = new List<ISemConnection>();
		}

		#endregion
		#region members
		/// <summary>
		/// Gets or sets the connection logger.
		/// </summary>
		/// <remarks>
		/// If not provided, then connection data detail cannot be logged.
		/// </remarks>
		public IMelbeLioOutputLogging LogHandler { get; set; }

		/// <summary>
		/// Writes a message to the log file.
		/// 
		/// Simple helper method to perform checking if logging handler exists
		/// before calling.
		/// </summary>
		/// <param name="message">The data to log.</param>
		protected void Log(string message)
		{
			// A missing logger silently drops the message instead of throwing.
			if (LogHandler != null)
			{
				LogHandler.Log(message);
			}
		}

		#endregion
		#region ISemConnectionManager members
		/// <summary>
		/// Forwards event from on any of the connections that becomes
		/// available, i.e. a serial port becomes available, or an oximeter
		/// is attached to the computer.
		/// </summary>
		public event EventHandler<SemConnectionEventArgs> ConnectionAdded;

		/// <summary>
		/// Forwards event from on any of the connections that becomes
		/// unavailable, i.e. a serial port is unplugged, or an oximeter
		/// is removed to the computer.
		/// </summary>
		public event EventHandler<SemConnectionEventArgs> ConnectionRemoved;

		#endregion
		#region ISemConnectionDiagnostics members
		/// <summary>
		/// Never handed out directly; Connections returns a copy taken under the lock.
		/// </summary>
		private List<ISemConnection> _connections;
		private object _updateLock = new object();

		/// <summary>
		/// Gets a list of available connections detected by this manager,
		/// and the most recently reported status for each connection.
		/// </summary>
		public IList<ISemConnection> Connections
		{
			get
			{
				lock (_updateLock)
				{
					// Copy under the lock so callers can enumerate while another thread adds or
					// removes a connection.
					return new List<ISemConnection>(_connections);
				}
			}
		}

		/// <summary>
		/// Performs thread-safe add of a new connection.
		/// </summary>
		/// <param name="args">The connectio to add to the manager.</param>
		protected void OnConnectionAdded(SemConnectionEventArgs args)
		{
			// The list is updated before the event fires, so a handler that reads Connections
			// already sees the new entry.
			lock (_updateLock)
			{
				_connections.Add(args.Connection);
			}
			// Copy the delegate to a local first so an unsubscribe on another thread between the
			// null check and the call cannot cause a null reference.
			EventHandler<SemConnectionEventArgs> handler = ConnectionAdded;
			if (handler != null)
			{
				// Handlers run outside the lock, so a handler may read Connections without
				// deadlocking.
				handler(this, args);
			}
		}

		/// <summary>
		/// Performs thread-safe removal of a previously discovered
		/// connection.
		/// </summary>
		/// <remarks>
		/// Connection removal not recommended except for weirdly
		/// behaving connection managers.
		/// </remarks>
		/// <param name="args">The connection to remove.</param>
		protected void OnConnectionRemoved(SemConnectionEventArgs args)
		{
			// Remove only drops the first matching entry; if the same connection was added twice,
			// one copy stays.
			lock (_updateLock)
			{
				_connections.Remove(args.Connection);
			}
			// The event is raised even when the connection was not in the list.
			EventHandler<SemConnectionEventArgs> handler = ConnectionRemoved;
			if (handler != null)
			{
				handler(this, args);
			}
		}

		/// <summary>
		/// Forwards event from on any of the connections that has a status
		/// update, i.e. a  serial port status becomes inactive/active, or 
		/// the oximeter stops/starts sending data.
		/// </summary>
		public event EventHandler<SemConnectionDiagnosticsEventArgs> StatusUpdated;

		/// <summary>
		/// Manager must implement a method to request current statuses be re-sent.
		/// </summary>
		public abstract void UpdateDiagnosticStatus();

		#endregion
		#region MT executable
		/// <summary>
		/// Starts the connection manager.
		/// </summary>
		public abstract void Start();

		/// <summary>
		/// Stops the connection manager.
		/// </summary>
		public abstract void Terminate();

		/// <summary>
		/// Fires a status event to event listeners.
		/// </summary>
		/// <param name="managerName">The name of the byte connection manager.</param>
		/// <param name="connectionId">A unique identifier for the byte connection.</param>
		/// <param name="status">The status value.</param>
		protected void FireStatusEvent(string managerName, string connectionId, SemConnectionDiagnosticsStatus status)
		{
			// An empty context message is passed instead of null, so listeners can read
			// ContextMessage without a null check.
			FireStatusEvent(managerName, connectionId, status, String.Empty);
		}

		/// <summary>
		/// Fires a status event to event listeners.
		/// </summary>
		/// <param name="managerName">The name of the byte connection manager.</param>
		/// <param name="connectionId">A unique identifier for the connection.</param>
		/// <param name="status">The status value.</param>
		/// <param name="contextMessage">The reason for the change of status.</param>
		protected void FireStatusEvent(string managerName, string connectionId, SemConnectionDiagnosticsStatus status, string contextMessage)
		{
			// Same local-copy pattern as the add and remove events; each call builds a new args
			// object only when a listener exists.
			EventHandler<SemConnectionDiagnosticsEventArgs> handler = StatusUpdated;
			if (handler != null)
			{
				handler(
					this,
					new SemConnectionDiagnosticsEventArgs(
						managerName,
						connectionId,
						status,
						contextMessage));
			}
		}

		#endregion
	}
}
