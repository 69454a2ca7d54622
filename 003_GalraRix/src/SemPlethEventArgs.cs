/*
 * Decodes a pair of radio messages into one plethysmography sample. The 16-bit PPG value comes
 * from the low byte of each message's Data, and the perfusion state and status flags come from
 * bits 8 to 10. Both messages are kept in MessageInfo, high message first.
 */
using System;


namespace GalraRix
{
    public sealed class SemPlethEventArgs : SemMessageEventArgs
    {
        public SemPlethEventArgs(SemMessage msgHi, SemMessage msgLo)
        {
            // For example, high Data 0x0312 and low Data 0x0134 give PPG 0x1234, which is 4660.
            PPG = (ushort)(((msgHi.Data % 256) << 8) + (msgLo.Data % 256));

            // Bits 8 and 9 of the low word choose the state through this switch rather than a
            // cast, so code 1 becomes GreenPerfusion (enum value 3) and code 3 becomes
            // RedPerfusion (enum value 1).
            switch ((msgLo.Data >> 8) % 4)
            {
                case 0: Perfusion = PerfusionState.NoPerfusionReported; break;
                case 1: Perfusion = PerfusionState.GreenPerfusion; break;
                case 2: Perfusion = PerfusionState.YellowPerfusion; break;
                case 3: Perfusion = PerfusionState.RedPerfusion; break;
            }
            // Bits 8, 9 and 10 of the high word and bit 10 of the low word each give one flag.
            SyncMarker = Convert.ToBoolean((msgHi.Data >> 8) % 2);
            Discovered = Convert.ToBoolean((msgHi.Data >> 9) % 2);
            SensorFault = Convert.ToBoolean((msgHi.Data >> 10) % 2);
            SubjectAlarm = Convert.ToBoolean((msgLo.Data >> 10) % 2);
            MessageInfo = new SemMessage[]
            {
                msgHi,
                msgLo,
            };
        }

        /// <summary>
        /// Photoplethysmography waveform [Hz] (P-2-2)
        /// </summary>
        public ushort PPG { get; set; }

        /// <summary>
        /// Perfusion state
        /// </summary>
        public PerfusionState Perfusion { get; set; }

        /// <summary>
        /// Sync. marker
        /// </summary>
        public bool SyncMarker { get; set; }
        /// <summary>
        /// Peripheral discovered
        /// </summary>
        public bool Discovered { get; set; }

        /// <summary>
        /// Sensor fault
        /// </summary>
        public bool SensorFault { get; set; }

        /// <summary>
        /// Subject Alarm Type
        /// </summary>
        public bool SubjectAlarm { get; set; }

        public override string ToString()
        {
            return "PPG:" + PPG;
        }

        public enum PerfusionState
        {
            NoPerfusionReported = 0,
            RedPerfusion = 1,
            YellowPerfusion = 2,
            GreenPerfusion = 3
        }
    }
}
