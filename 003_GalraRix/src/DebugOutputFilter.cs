/*
 * Sends diagnostic text to an optional Logger and to Trace, filtered by per-category switches.
 * Each category property stores its own flag, but its getter also requires ReleaseBuildLogging.
 * ReleaseBuildLogging therefore acts as a master switch: while it is false, every category reads
 * false. Log returns early when its bool filter is false, which is how a category value can
 * suppress a message. EnableAll and DisableAll set every stored flag at once through SetAll.
 */
using System.Text;
using System.Diagnostics;

namespace GalraRix
{
    public static class DebugOutputFilter
    {
        /// <summary>
        /// Runs once before the class is first used. It stores true for the EDN flag, but it also
        /// sets ReleaseBuildLogging to false, so EDNConnection still reads false until
        /// ReleaseBuildLogging is turned on.
        /// </summary>
        static DebugOutputFilter()
        {
            // Change all filters to start on the EDN default
            EDNConnection = true;
            ReleaseBuildLogging = false;
        }

        // Stop all trace debugging messages in release builds
        public static bool ReleaseBuildLogging { get; set; }

        /// <summary>
        /// The Logger property provides a thread-safe text filter utility that can
        /// be attached to with an event listener.
        /// </summary>
        public static ISemDebugOutputLogger Logger { get; set; }

        /// <summary>
        /// Specifies if all logging goes to the Visual Studio Debugging window.
        /// </summary>
        public static bool AlwaysLogToConsole { get; set; }

        /// <summary>
        /// Sends the text to the Logger when one is set. It also writes to Trace when there is no
        /// Logger or when AlwaysLogToConsole is true. With a Logger set and AlwaysLogToConsole
        /// false, only the Logger sees the message.
        /// </summary>
        public static void Log(bool filter, string dataToLog)
        {
            // A false filter drops the message before either output is touched.
            if (!filter)
            {
                return;
            }

            // Write to the logger object
            if (Logger != null)
            {
                Logger.Write(dataToLog);
            }

            // If there is no Logger object, log anyway
            if ((Logger == null) || (AlwaysLogToConsole))
            {
                // Trace.WriteLine goes to the configured trace listeners, such as the debugger
                // output window, and ends the line.
                Trace.WriteLine(dataToLog);
            }

        }

        /// <summary>
        /// Routes messages the same way as the string overload, but the Logger receives the raw
        /// byte range while Trace receives it decoded as ASCII.
        /// </summary>
        public static void Log(bool filter, byte[] dataToLog, int startOffset, int length)
        {
            if (!filter)
            {
                return;
            }

            // Write to the logger object
            if (Logger != null)
            {
                Logger.Write(dataToLog, startOffset, length);
            }

            // If there is no Logger object, log anyway
            if ((Logger == null) || (AlwaysLogToConsole))
            {
                // ASCII decoding turns every byte above 0x7F into '?', so only 7-bit bytes show as
                // text. startOffset and length must lie inside dataToLog, or GetString throws.
                Trace.WriteLine(Encoding.ASCII.GetString(dataToLog, startOffset, length));
            }
        }

        /// <summary>
        /// These are the stored category switches. All start false except ednConnection, which the
        /// static constructor sets. They are read only through the properties below, each of which
        /// combines its flag with ReleaseBuildLogging.
        /// </summary>
        private static bool fileTransfers;
        private static bool serialConnectionManager;
        private static bool serialConnection;
        private static bool serialConnectionRawData;
        private static bool usbConnectionManager;
        private static bool usbConnection;
        private static bool usbConnectionRawData;
        private static bool firmwareTransfers;
        private static bool semRequestResponse;
        private static bool semDeviceGeneral;
        private static bool bluetoothConnection;
        private static bool bluetoothConnectionRawData;
        private static bool ednConnection;
        private static bool ednConnectionRawData;
        private static bool iWrapDeviceConnection;
        private static bool iWrapDeviceConnectionRawData;

        public static bool FileTransfers
        {
            // Example: with fileTransfers true and ReleaseBuildLogging false, this returns false;
            // it returns true only when both are true. The setter stores the value alone, so the
            // flag is kept while the master switch is off.
            get { return ReleaseBuildLogging && fileTransfers; }
            set { fileTransfers = value; }
        }

        public static bool SerialConnectionManager
        {
            get { return ReleaseBuildLogging && serialConnectionManager; }
            set { serialConnectionManager = value; }
        }

        public static bool SerialConnection
        {
            get { return ReleaseBuildLogging && serialConnection; }
            set { serialConnection = value; }
        }

        public static bool SerialConnectionRawData
        {
            get { return ReleaseBuildLogging && serialConnectionRawData; }
            set { serialConnectionRawData = value; }
        }

        public static bool UsbConnectionManager
        {
            get { return ReleaseBuildLogging && usbConnectionManager; }
            set { usbConnectionManager = value; }
        }
        
        public static bool UsbConnection
        {
            get { return ReleaseBuildLogging && usbConnection; }
            set { usbConnection = value; }
        }

        public static bool UsbConnectionRawData
        {
            get { return ReleaseBuildLogging && usbConnectionRawData; }
            set { usbConnectionRawData = value; }
        }

        public static bool FirmwareTransfers
        {
            get { return ReleaseBuildLogging && firmwareTransfers; }
            set { firmwareTransfers = value; }
        }

        public static bool SemRequestResponse
        {
            get { return ReleaseBuildLogging && semRequestResponse; }
            set { semRequestResponse = value; }
        }

        public static bool SemDeviceGeneral
        {
            get { return ReleaseBuildLogging && semDeviceGeneral; }
            set { semDeviceGeneral = value; }
        }

        public static bool BluetoothConnection
        {
            get { return ReleaseBuildLogging && bluetoothConnection; }
            set { bluetoothConnection = value; }
        }

        public static bool BluetoothConnectionRawData
        {
            get { return ReleaseBuildLogging && bluetoothConnectionRawData; }
            set { bluetoothConnectionRawData = value; }
        }

        public static bool EDNConnection
        {
            get { return ReleaseBuildLogging && ednConnection; }
            set { ednConnection = value; }
        }

        public static bool EDNConnectionRawData
        {
            get { return ReleaseBuildLogging && ednConnectionRawData; }
            set { ednConnectionRawData = value; }
        }

        public static bool IWrapDeviceConnection
        {
            get { return ReleaseBuildLogging && iWrapDeviceConnection; }
            set { iWrapDeviceConnection = value; }
        }

        public static bool IWrapDeviceConnectionRawData
        {
            get { return ReleaseBuildLogging && iWrapDeviceConnectionRawData; }
            set { iWrapDeviceConnectionRawData = value; }
        }

        // Conveinience methods
        public static void DisableAll()
        {
            SetAll(false);
        }

        /// <summary>
        /// Stores true in every category flag. Messages still need ReleaseBuildLogging to be true,
        /// and this call does not change it.
        /// </summary>
        public static void EnableAll()
        {
            SetAll(true);
        }

        /// <summary>
        /// Goes through each of the sixteen category setters so all stored flags change together.
        /// ReleaseBuildLogging, Logger and AlwaysLogToConsole are left as they are.
        /// </summary>
        private static void SetAll(bool value)
        {
            FileTransfers = value;
            SerialConnectionManager = value;
            SerialConnection = value;
            SerialConnectionRawData = value;

            UsbConnectionManager = value;
            UsbConnection = value;
            UsbConnectionRawData = value;
            FirmwareTransfers = value;

            SemRequestResponse = value;
            SemDeviceGeneral = value;
            BluetoothConnectionRawData = value;
            BluetoothConnection = value;

            EDNConnectionRawData = value;
            EDNConnection = value;
            IWrapDeviceConnectionRawData = value;
            IWrapDeviceConnection = value;
        }
    }
}
