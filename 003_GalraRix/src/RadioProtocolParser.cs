using System;
using System.Collections.Generic;

namespace GalraRix
{
    /// <summary>
    /// Collects the envelopes written by SemRadioProtocolEventArgs.Encode from a byte stream, which
    /// may split them across calls, and hands each one whose checksum matches to a callback. Bytes
    /// outside an envelope are skipped, and an envelope with an unknown type byte, a bad checksum or
    /// no checksum is dropped.
    /// </summary>
    public sealed class RadioProtocolParser
    {
        /// <summary>
        /// Wire bits 0x1 to 0x40 of the subject alarms, in the order Encode sets them.
        /// </summary>
        private static readonly SubjectAlarm[] subjectAlarmBits =
        {
            SubjectAlarm.HeartRateHigh_ECG, SubjectAlarm.HeartRateLow_ECG, SubjectAlarm.BreathingRateApnea_BeltSensor,
            SubjectAlarm.BreathingRateHigh_BeltSensor, SubjectAlarm.BreathingRateLow_BeltSensor, SubjectAlarm.FallDetected,
            SubjectAlarm.SpO2Low,
        };

        private readonly List<byte> envelope = new List<byte>();
        private int dataBytesLeft;

        /// <summary>
        /// Drops any partly received envelope.
        /// </summary>
        public void Reset()
        {
            envelope.Clear();
            dataBytesLeft = 0;
        }

        public void Parse(byte[] data, int offset, int count, Action<SemRadioProtocolEventArgs> callback)
        {
            for (int i = offset; i < offset + count; i++)
            {
                if (envelope.Count == 0 && data[i] != (byte)SemRadioProtocolMessageType.EnvelopeStart)
                    continue;

                envelope.Add(data[i]);

                if (envelope.Count == 1)
                {
                    dataBytesLeft = SemRadioProtocolMessageTypeUtility.DataSize[SemRadioProtocolMessageType.EnvelopeStart];
                }
                else if (dataBytesLeft > 0)
                {
                    dataBytesLeft--;
                }
                else if (data[i] == (byte)SemRadioProtocolMessageType.EnvelopeEnd)
                {
                    SemRadioProtocolEventArgs args = Decode();

                    Reset();
                    if (args != null)
                        callback(args);
                }
                else if (!SemRadioProtocolMessageTypeUtility.DataSize.TryGetValue((SemRadioProtocolMessageType)data[i], out dataBytesLeft))
                {
                    Reset();
                }
            }
        }

        /// <summary>
        /// Reads the fields of a complete envelope back, undoing Encode's scaling and mappings;
        /// returns null when the checksum is missing or wrong.
        /// </summary>
        private SemRadioProtocolEventArgs Decode()
        {
            SemRadioProtocolEventArgs args = new SemRadioProtocolEventArgs(envelope[1]);
            bool checksumMatches = false;
            int sum = 0;

            for (int i = 2; i < envelope.Count - 1; )
            {
                SemRadioProtocolMessageType type = (SemRadioProtocolMessageType)envelope[i];
                int size = SemRadioProtocolMessageTypeUtility.DataSize[type];
                int value = 0;

                for (int j = i + 1; j <= i + size; j++)
                    value = (value << 7) | envelope[j];

                switch (type)
                {
                    case SemRadioProtocolMessageType.SessionTime:
                        args.SessionTime = new DateTime(envelope[i + 1] * 100 + envelope[i + 2], envelope[i + 3], envelope[i + 4],
                            envelope[i + 5], envelope[i + 6], envelope[i + 7], DateTimeKind.Utc);
                        break;
                    case SemRadioProtocolMessageType.SensorId:
                        args.SensorId = value.ToString();
                        break;
                    case SemRadioProtocolMessageType.HeartRate:
                        args.HeartRate = value / 10.0f;
                        break;
                    case SemRadioProtocolMessageType.RespRate:
                        args.RespirationRate = value / 10.0f;
                        break;
                    case SemRadioProtocolMessageType.SkinTemp:
                        args.SkinTemperature = value / 10.0f;
                        break;
                    case SemRadioProtocolMessageType.Battery:
                        args.BatteryVoltage = (short)value;
                        break;
                    case SemRadioProtocolMessageType.HeartRateConfidence:
                        args.HeartRateConfidence = (short)value;
                        break;
                    case SemRadioProtocolMessageType.RespRateConfidence:
                        args.RespirationRateConfidence = (short)value;
                        break;
                    case SemRadioProtocolMessageType.Motion:
                        args.Motion = value == 1 ? MotionType.MovingSlowly : value == 2 ? MotionType.MovingFast : MotionType.Stationary;
                        break;
                    case SemRadioProtocolMessageType.BodyPosition:
                        args.Orientation = (BodyPositionType)value;
                        break;
                    case SemRadioProtocolMessageType.PWI:
                        // Wire 0 is green; yellow to blue go out one below their enum values.
                        args.PWI = value == 0 ? PhysiologicalWelfareIndexType.Green : (PhysiologicalWelfareIndexType)(value + 1);
                        break;
                    case SemRadioProtocolMessageType.DeviceAlarms:
                        // The wire bits 0x1 to 0x8 are the enum's own LowBattery to BeltOff bits.
                        args.DeviceAlarms = (EquipmentAlarm)value;
                        break;
                    case SemRadioProtocolMessageType.SubjectAlarms:
                        SubjectAlarm alarms = SubjectAlarm.None;
                        for (int bit = 0; bit < subjectAlarmBits.Length; bit++)
                        {
                            if ((value & (1 << bit)) != 0)
                                alarms |= subjectAlarmBits[bit];
                        }
                        args.SubjectAlarms = alarms;
                        break;
                    case SemRadioProtocolMessageType.Checksum:
                        checksumMatches = value == sum % 128;
                        break;
                }

                for (int j = i; j <= i + size; j++)
                    sum += envelope[j];

                i += size + 1;
            }

            return checksumMatches ? args : null;
        }
    }
}
