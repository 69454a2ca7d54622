using System.IO;
using System.Reflection;
using GalraRix;
using Xunit;

namespace Tests
{
    public class LoggingTests
    {
        [Fact]
        public void G8_SessionBytesGoToTheFileLoggerAndDebugLinesFollowTheirChannel()
        {
            string recording = SemDeviceDecodeTests.WriteRecording(('{', 2345), ('}', 1), ('e', 612), ('c', 400), ('h', 725));
            string log = Path.GetTempFileName(), debug = Path.GetTempFileName();
            // SemFileLogger has only its private constructor (no caller shows a public way to make one).
            var logger = (ISemLogger)System.Activator.CreateInstance(typeof(SemFileLogger), BindingFlags.Instance | BindingFlags.NonPublic,
                null, new object[] { log, SemFileLogger.OpenMode.CreateOrOverwrite, false }, null);
            var device = Licensed.Device();
            device.LogOutput = logger;
            device.StartAndWait(SemFileConnection.CreateConnection(recording)); // stops and disposes the logger
            Assert.Equal(File.ReadAllBytes(recording), File.ReadAllBytes(log));

            // A channel nothing else uses, so tests running alongside write nothing here.
            using (var debugLogger = new ValnotraDebugOutputLogger(debug, ValnotraDebugOutputLogger.OpenMode.CreateOrOverwrite))
            {
                DebugOutputFilter.Logger = debugLogger;
                DebugOutputFilter.ReleaseBuildLogging = true;
                DebugOutputFilter.FileTransfers = false;
                DebugOutputFilter.Log(DebugOutputFilter.FileTransfers, "off");
                DebugOutputFilter.FileTransfers = true;
                DebugOutputFilter.Log(DebugOutputFilter.FileTransfers, "on");
                DebugOutputFilter.ReleaseBuildLogging = false;
                DebugOutputFilter.Logger = null;
            }
            Assert.Equal("on\r\n", File.ReadAllText(debug));
        }
    }
}
