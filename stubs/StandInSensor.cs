// STAND-IN for a live sensor (a device that can't be had here); compiled into the test project.
// It sits on a SemRelayConnection: what SemDevice writes (RelayOut) is its input, and its replies go
// back through RelayIn in the SDK's own message encoding (SemUtility). An operating mode command 'm'
// is answered with the values of its report ('z', as many as SemOperatingModeTypeUtility.ReportTable
// gives) and then "operation mode complete" ('b' 'M' with the mode); a set command changes the report
// SemOperatingModeTypeUtility.SetOperatingModeValue names; a calibration pair 't' id, 'v' value sets
// the report of the same name ("Report" + parameter); the clock reports read the computer's UTC time,
// latched when the year is asked for, as packed decimal digits. Between EnableRadioProtocolMode and
// DisableRadioProtocolMode it is in radio protocol mode and sends no SEM replies.
using System;
using System.Collections.Generic;
using System.Threading;
using GalraRix;

namespace Tests
{
    sealed class StandInSensor
    {
        private readonly ISemRelayConnection link;
        private readonly Dictionary<SemOperatingModeType, int> registers = new Dictionary<SemOperatingModeType, int>();
        private readonly List<SemOperatingModeType> commands = new List<SemOperatingModeType>();
        private DateTime clock;
        private bool radioProtocolMode;

        /// <summary>Every operating mode command received, in order.</summary>
        public SemOperatingModeType[] Commands { get { lock (commands) return commands.ToArray(); } }

        /// <summary>False: commands are still taken but nothing is answered.</summary>
        public bool Answering = true;

        public StandInSensor(ISemRelayConnection link)
        {
            this.link = link;
            link.RelayOut += (s, e) => Read(e.Data, e.Offset, e.Count);
            // The relay's worker reports the link up once it runs.
            SpinWait.SpinUntil(() => ((ISemConnection)link).IsConnected, 2000);
        }

        private void Read(byte[] data, int offset, int count)
        {
            uint? calibrationId = null;
            for (int i = offset; i + 3 <= offset + count; )
            {
                // Text commands ("!\r", "$PSEM,...") and cancel bytes carry no message letter.
                if (!SemUtility.IsValidMessage(data, i)) { i++; continue; }
                char type = (char)data[i];
                uint value = (uint)SemUtility.ReadMessageData(data, i);
                i += 3;
                SemOperatingModeType report;
                if (type == 't')
                    calibrationId = value;
                else if (type == 'v' && calibrationId.HasValue && Enum.TryParse("Report" + (SemCalibrationParameterType)calibrationId.Value, out report))
                    registers[report] = (int)value;
                else if (type == 'm')
                    Answer((SemOperatingModeType)value);
            }
        }

        private void Answer(SemOperatingModeType mode)
        {
            lock (commands) commands.Add(mode);
            SemOperatingModeTypeUtility.SetOperatingModeReportMapping set;
            if (SemOperatingModeTypeUtility.SetOperatingModeValue.TryGetValue(mode, out set))
                registers[set.ReportMode] = set.Value;
            if (mode == SemOperatingModeType.EnableRadioProtocolMode || mode == SemOperatingModeType.DisableRadioProtocolMode)
                radioProtocolMode = mode == SemOperatingModeType.EnableRadioProtocolMode;
            if (!Answering || radioProtocolMode)
                return;

            var reply = new List<byte>();
            int count;
            SemOperatingModeTypeUtility.ReportTable.TryGetValue(mode, out count);
            for (int i = 0; i < count; i++)
                reply.AddRange(SemUtility.EncodeMessageData('z', (uint)Register(mode)));
            reply.AddRange(SemUtility.EncodeExtendedMessageData((char)SemMessageSubType.OperationModeComplete, (uint)mode));
            link.RelayIn(reply.ToArray());
        }

        private int Register(SemOperatingModeType report)
        {
            switch (report)
            {
                case SemOperatingModeType.ReportRTCYear: clock = DateTime.UtcNow; return Bcd(clock.Year % 100);
                case SemOperatingModeType.ReportRTCMonthAndCentury: return Bcd(clock.Month);
                case SemOperatingModeType.ReportRTCDays: return Bcd(clock.Day);
                case SemOperatingModeType.ReportRTCHours: return Bcd(clock.Hour);
                case SemOperatingModeType.ReportRTCMinutes: return Bcd(clock.Minute);
                case SemOperatingModeType.ReportRTCSeconds: return Bcd(clock.Second);
            }
            int value;
            registers.TryGetValue(report, out value);
            return value;
        }

        private static int Bcd(int value)
        {
            return value / 10 * 16 + value % 10;
        }
    }
}
