using System;
using System.Collections.Generic;

namespace GalraRix
{
	/// <summary>
	/// A connection to a device.
	/// </summary>
	public interface ISemConnection
	{
		/// <summary>
		/// Manager that owns the connection.
		/// </summary>
		ISemConnectionManager Manager { get; }
		/// <summary>
		/// Connection information.
		/// </summary>
		string ConnectionInfo { get; }
		/// <summary>
		/// Connection address.
		/// </summary>
		string Address { get; }
		/// <summary>
		/// True while connected.
		/// </summary>
		bool IsConnected { get; }
		/// <summary>
		/// Raised when data is received.
		/// </summary>
		event EventHandler<SemDataReceivedEventArgs> DataReceived;
		/// <summary>
		/// Raised when the connection is closed.
		/// </summary>
		event EventHandler ConnectionClosed;
		/// <summary>
		/// Writes bytes to the connection.
		/// </summary>
		bool Write(byte[] dataToWrite);
		/// <summary>
		/// Writes text to the connection.
		/// </summary>
		bool Write(string dataToWrite);
		/// <summary>
		/// Closes the connection.
		/// </summary>
		void Close();
		/// <summary>
		/// True while locked.
		/// </summary>
		bool IsLocked { get; }
		/// <summary>
		/// Locks the connection.
		/// </summary>
		bool Lock();
		/// <summary>
		/// Unlocks the connection.
		/// </summary>
		void Unlock();
		/// <summary>
		/// True if the connection is shared.
		/// </summary>
		bool IsSharedConnection { get; }
		/// <summary>
		/// True if a response is expected.
		/// </summary>
		bool ResponseExpected { get; }
	}

	/// <summary>
	/// Connection diagnostics.
	/// </summary>
	public interface ISemConnectionDiagnostics
	{
		/// <summary>
		/// Raised when the diagnostic status is updated.
		/// </summary>
		event EventHandler<SemConnectionDiagnosticsEventArgs> StatusUpdated;
		/// <summary>
		/// Updates the diagnostic status.
		/// </summary>
		void UpdateDiagnosticStatus();
	}

	/// <summary>
	/// Manages a set of connections.
	/// </summary>
	public interface ISemConnectionManager
	{
		/// <summary>
		/// Raised when a connection is added.
		/// </summary>
		event EventHandler<SemConnectionEventArgs> ConnectionAdded;
		/// <summary>
		/// Raised when a connection is removed.
		/// </summary>
		event EventHandler<SemConnectionEventArgs> ConnectionRemoved;
		/// <summary>
		/// Starts the manager.
		/// </summary>
		void Start();
		/// <summary>
		/// Terminates the manager.
		/// </summary>
		void Terminate();
		/// <summary>
		/// Current connections.
		/// </summary>
		IList<ISemConnection> Connections { get; }
	}

	/// <summary>
	/// Gives internal access to the file transfer mode of a connection.
	/// </summary>
	internal interface ISemFileTransferOperations
	{
		/// <summary>
		/// Current file transfer operation mode.
		/// </summary>
		SemFileTransferOperationMode TransferMode { get; set; }
	}

	/// <summary>
	/// A connection that supplies data on demand.
	/// </summary>
	public interface ISemOnDemandDataConnection
	{
		/// <summary>
		/// Gets the summary information.
		/// </summary>
		SemSummaryInfo GetSummaryInfo();
		/// <summary>
		/// True while the data stream is acquired.
		/// </summary>
		bool IsDataStreamAcquired { get; }
		/// <summary>
		/// Subscribes to the data stream.
		/// </summary>
		bool DataStreamSubscribe();
		/// <summary>
		/// Unsubscribes from the data stream.
		/// </summary>
		bool DataStreamUnsubscribe();
		/// <summary>
		/// Takes an exclusive lock.
		/// </summary>
		bool ExclusiveLock(bool forceIfConnectionIsWriteLocked);
		/// <summary>
		/// Releases the exclusive lock.
		/// </summary>
		bool ExclusiveUnlock();
	}

	/// <summary>
	/// A connection that relays data.
	/// </summary>
	public interface ISemRelayConnection
	{
		/// <summary>
		/// Relays data in.
		/// </summary>
		bool RelayIn(byte[] dataToWrite);
		/// <summary>
		/// Relays part of a buffer in.
		/// </summary>
		bool RelayIn(byte[] dataToWrite, int startOffset, int dataLength);
		/// <summary>
		/// Relays part of a buffer in with a time out.
		/// </summary>
		bool RelayIn(byte[] dataToWrite, int startOffset, int dataLength, uint timeOutPeriod);
		/// <summary>
		/// Raised when data is relayed out.
		/// </summary>
		event EventHandler<SemDataReceivedEventArgs> RelayOut;
	}

	/// <summary>
	/// A wired connection.
	/// </summary>
	public interface ISemWiredConnection
	{
		/// <summary>
		/// True if wired.
		/// </summary>
		bool IsWired { get; }
		/// <summary>
		/// Clears the buffers.
		/// </summary>
		bool ClearBuffers();
	}

	/// <summary>
	/// A connection over static data.
	/// </summary>
	public interface IStaticSemConnection
	{
		/// <summary>
		/// Starts the connection.
		/// </summary>
		void Start();
		/// <summary>
		/// Session time.
		/// </summary>
		DateTime SessionTime { get; }
		/// <summary>
		/// Data length.
		/// </summary>
		long DataLength { get; }
	}

	/// <summary>
	/// A connection over static data with provider information.
	/// </summary>
	public interface IStaticSemConnectionEx : IStaticSemConnection
	{
		/// <summary>
		/// True if this is a static provider.
		/// </summary>
		bool IsStaticProvider { get; }
	}
}
