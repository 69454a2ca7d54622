using System;
using System.IO;
using System.Text;

namespace GalraRix
{
	/// <summary>
	/// Default data logger class to accept a stream of bytes representing CORE
	/// output and write to a log file.
	/// </summary>
	public sealed class ValnotraDebugOutputLogger : ISemDebugOutputLogger, IDisposable
	{
		#region members
		private FileStream _fs = null;
		private StreamWriter _sw = null;
		#endregion
		#region ctors
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="fileName">The name of the logging file to use</param>
		/// <param name="openMode">Whether to overwrite an existing file or start appending to it</param>
		public ValnotraDebugOutputLogger(string fileName, OpenMode openMode)
		{
			// Append mode in FileStream allows only write access, so ReadWrite is used only for
			// the overwrite case.
			FileMode fileMode = openMode == OpenMode.CreateOrAppend ? FileMode.Append : FileMode.Create;
			FileAccess access = openMode == OpenMode.CreateOrAppend ? FileAccess.Write : FileAccess.ReadWrite;
			// FileShare.Read lets other processes read the log while this logger holds it open.
			_fs = new FileStream(fileName, fileMode, access, FileShare.Read);
			_sw = new StreamWriter(_fs);
		}

		#endregion
		#region ISemDebugOutputLogger members

		private bool _emitDateTime = false;

		/// <summary>
		/// Gets and sets whether a datetime prefix string should be added to debug logging messages.
		/// </summary>
		public bool EmitDateTime
		{
			get
			{
				return _emitDateTime;
			}
			set
			{
				_emitDateTime = value;
			}
		}

		/// <summary>
		/// Interface to log data. Will ASCII stringify byte sequence passed in.
		/// </summary>
		/// <param name="dataToLog">The array of bytes containing data to log.</param>
		/// <param name="startOffset">The position in the array to start logging.</param>
		/// <param name="dataLength">How many bytes to log.</param>
		public void Write(byte[] dataToLog, int startOffset, int dataLength)
		{
			// Bytes outside the ASCII range come out as '?' in the text.
			String str = Encoding.ASCII.GetString(dataToLog, startOffset, dataLength);
			Write(str);
		}

		/// <summary>
		/// Interface to log data. Does NOT ASCII stringify byte sequence.
		/// </summary>
		/// <param name="dataToLog">The string to log.</param>
		public void Write(string dataToLog)
		{
			// Null, empty and whitespace-only input is skipped, so no blank lines and no lone
			// timestamps are written.
			if (String.IsNullOrWhiteSpace(dataToLog)) { return; }
			// write out the date time stamp only once at the top of the line
			if (EmitDateTime)
			{
				_sw.Write(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss "));
			}
			_sw.Write(dataToLog  + "\r\n");
			// Flushing after every line keeps the file current if the process stops, at the cost
			// of one write per call.
			_sw.Flush();
		}

		#endregion
		#region IDisposable members
		/// <summary>
		/// Config modes for file writing by this class.
		/// </summary>
		public enum OpenMode
		{
			CreateOrOverwrite = 0,
			CreateOrAppend = 1
		}

		/// <summary>
		/// Releases any open file writing resources. Logger cannot write
		/// to opened file after this call.
		/// </summary>
		public void Dispose()
		{
			// Repeated Dispose calls are no-ops. A Write after Dispose dereferences the null
			// writer and throws.
			if (_sw == null) { return; }
			// Disposing the writer also closes the underlying FileStream, so _fs needs no separate
			// dispose.
			_sw.Dispose();
			_sw = null;
			_fs = null;
		}
		#endregion
	}
}
