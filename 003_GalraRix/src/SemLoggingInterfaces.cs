using System;

namespace GalraRix
{
	/// <summary>
	/// Output logging of the decoder.
	/// </summary>
	public interface IMelbeLioOutputLogging
	{
		/// <summary>
		/// Logs a message.
		/// </summary>
		void Log(string logMessage);
	}

	/// <summary>
	/// Validates summary data.
	/// </summary>
	public interface ISemDataValidator
	{
		/// <summary>
		/// Validates the data.
		/// </summary>
		SemDataValidatorStatus Validate(SemSummaryInfo data);
	}

	/// <summary>
	/// Validates summary data with the confidence thresholds of ValnotraDefaultDataValidator.
	/// </summary>
	public interface IValnotraDataValidator
	{
		/// <summary>
		/// Validates the data.
		/// </summary>
		ValnotraDataValidatorStatus Validate(SemSummaryInfo data);
	}

	/// <summary>
	/// Debug output logger.
	/// </summary>
	public interface ISemDebugOutputLogger : IDisposable
	{
		/// <summary>
		/// True to write the date and time.
		/// </summary>
		bool EmitDateTime { get; set; }
		/// <summary>
		/// Writes text.
		/// </summary>
		void Write(string dataToLog);
		/// <summary>
		/// Writes part of a buffer.
		/// </summary>
		void Write(byte[] bufferToLog, int startOffset, int dataLength);
	}

	/// <summary>
	/// Session data logger.
	/// </summary>
	public interface ISemLogger : IDisposable
	{
		/// <summary>
		/// Writes part of a buffer at a session time.
		/// </summary>
		void Write(DateTime sessionTime, byte[] dataToLog, int startOffset, int dataLength);
		/// <summary>
		/// True if compression is used.
		/// </summary>
		bool UseCompression { get; }
		/// <summary>
		/// True if high resolution session timing is used.
		/// </summary>
		bool UseHighResolutionSessionTiming { get; }
	}
}
