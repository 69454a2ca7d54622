/*
 * Writes logged bytes straight to a file, either replacing or appending to it. The session time is
 * ignored, and UseCompression only reports the flag given to the constructor.
 */
namespace GalraRix
{
    using System;
    using System.IO;

    public sealed class SemFileLogger : ISemLogger, IDisposable
    {
        public enum OpenMode
        {
            CreateOrOverwrite,
            CreateOrAppend
        }

        private SemFileLogger(string fileName, OpenMode mode, bool useCompression)
        {
            // FileMode.Append only works with write-only access, so append mode cannot request
            // read access; other processes may still read the file while it is open.
            this.fileData = new FileStream(fileName, mode == OpenMode.CreateOrAppend ? FileMode.Append : FileMode.Create, mode == OpenMode.CreateOrAppend ? FileAccess.Write : FileAccess.ReadWrite, FileShare.Read);

            this.useCompression = useCompression;
        }

        public bool UseCompression { get { return (this.useCompression); } }
        public bool UseHighResolutionSessionTiming { get { return false; } }

        public void Write(DateTime sessionTime, byte[] dataToLog, int startOffset, int dataLength)
        {
            this.fileData.Write(dataToLog, startOffset, dataLength);
        }

        public void Dispose()
        {
            // A second Dispose call returns here because the stream field is cleared after the
            // first.
            if (this.fileData == null)
                return;

            this.fileData.Dispose();

            this.fileData = null;
        }

        private FileStream fileData;
        private bool useCompression;
    }
}
