/*
 * Supplies the data width in bytes that the radio-protocol encoder uses for each message type,
 * building the table once on first use.
 */
using System.Collections.Generic;

namespace GalraRix
{
    public static class SemRadioProtocolMessageTypeUtility
    {
        /// <summary>
        /// Stays null until the first read of DataSize, then holds the one shared table.
        /// </summary>
        private static Dictionary<SemRadioProtocolMessageType, int> dataSize = null;
        private static readonly object dataSizeLock = new object();

        public static Dictionary<SemRadioProtocolMessageType, int> DataSize
        {
            get
            {
                // Every read takes the lock, so two first reads at the same time cannot build two
                // tables.
                lock (dataSizeLock)
                {
                    if (dataSize == null)
                    {
                        // These widths match what Encode writes. SessionTime is 7 for its seven
                        // one-byte parts, SensorId is 4 for the integer ID, and EnvelopeEnd is 0
                        // because that marker carries no data.
                        dataSize = new Dictionary<SemRadioProtocolMessageType, int>
                        {
                            { SemRadioProtocolMessageType.EnvelopeStart,        1 },
                            { SemRadioProtocolMessageType.EnvelopeEnd,          0 },
                            { SemRadioProtocolMessageType.Checksum,             1 },
                            { SemRadioProtocolMessageType.SensorId,             4 },
                            { SemRadioProtocolMessageType.HeartRate,            2 },
                            { SemRadioProtocolMessageType.HeartRateConfidence,  1 },
                            { SemRadioProtocolMessageType.RespRate,             2 },
                            { SemRadioProtocolMessageType.RespRateConfidence,   1 },
                            { SemRadioProtocolMessageType.SkinTemp,             2 },
                            { SemRadioProtocolMessageType.BodyPosition,         1 },
                            { SemRadioProtocolMessageType.Motion,               1 },
                            { SemRadioProtocolMessageType.SubjectAlarms,        1 },
                            { SemRadioProtocolMessageType.PWI,                  1 },
                            { SemRadioProtocolMessageType.Battery,              2 },
                            { SemRadioProtocolMessageType.DeviceAlarms,         1 },
                            { SemRadioProtocolMessageType.SessionTime,          7 },
                        };
                    }
                    // Callers get the shared dictionary itself, so a change made by one caller is
                    // seen by all later reads. Looking up a type that is not in the table throws
                    // KeyNotFoundException.
                    return dataSize;
                }
            }
        }
    }
}
