/*
 * Holds one set of sensor readings and turns it into a framed radio-protocol byte message. Clear
 * sets every reading to null and stamps the current UTC time as the session time, after which
 * internal setters fill in the values. Encode writes an envelope-start byte, the version, the
 * session time and the sensor ID, then a type byte and data for each reading that is not null, and
 * ends with a checksum and an envelope-end byte. Each data width is looked up in
 * SemRadioProtocolMessageTypeUtility.DataSize, and the bytes themselves come from
 * SemUtility.EncodeRadioProtocolData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GalraRix
{
    public sealed class SemRadioProtocolEventArgs : EventArgs
    {
        /// <summary>
        /// The constructor only records the version and resets all readings through Clear.
        /// </summary>
        public SemRadioProtocolEventArgs(int version)
        {
            Clear(version);
        }

        /// <summary>
        /// Lets one instance be reused for a new message. Afterwards only Version and SessionTime
        /// hold values, so Encode still throws until SensorId is set to an integer string.
        /// </summary>
        internal void Clear(int version)
        {
            this.Version = version;

            this.SensorId = null;
            // Because this defaults to the current UTC time, the year check in Encode passes
            // unless SessionTime is later set to an earlier date.
            this.SessionTime = DateTime.UtcNow;
            this.RespirationRate = null;
            this.HeartRate = null;
            this.RespirationRateConfidence = null;
            this.HeartRateConfidence = null;
            this.SkinTemperature = null;
            this.Motion = null;
            this.Orientation = null;
            this.PWI = null;
            this.BatteryVoltage = null;
            this.SubjectAlarms = null;
            this.DeviceAlarms = null;
        }

        /// <summary>
        /// Builds the message in a fixed field order. Optional readings appear only when they are
        /// not null, each as its message-type byte followed by its encoded value, so a reader needs
        /// the type byte to know which field follows.
        /// </summary>
        internal byte[] Encode()
        {
            // The sensor ID must parse as an int because it is sent as a number, not as text. For
            // example, "12345" passes, while "A12" or a blank string throws, as does a version of
            // zero or less or a session year before 2012.
            if (Version <= 0 || String.IsNullOrWhiteSpace(SensorId) || ((SessionTime.Year < 2012) || !int.TryParse(SensorId, out int id)))
                throw new InvalidOperationException("No sensor ID, version number or session time specified");

            // The bytes are gathered in a list because the message length depends on how many
            // optional readings are present.
            List<byte> bytes = new List<byte>();

            // Envelope start
            bytes.Add((byte)SemRadioProtocolMessageType.EnvelopeStart);

            // Version number
            bytes.AddRange(SemUtility.EncodeRadioProtocolData(Version, SemRadioProtocolMessageTypeUtility.DataSize[SemRadioProtocolMessageType.EnvelopeStart]));
            // Session time
            bytes.Add((byte)SemRadioProtocolMessageType.SessionTime);
            // The year is split into century and year-of-century so each part fits a one-byte
            // field; 2013 goes out as 20 then 13. These seven one-byte fields make up the seven
            // bytes DataSize lists for SessionTime.
            bytes.AddRange(SemUtility.EncodeRadioProtocolData(SessionTime.Year / 100, 1));
            bytes.AddRange(SemUtility.EncodeRadioProtocolData(SessionTime.Year % 100, 1));
            bytes.AddRange(SemUtility.EncodeRadioProtocolData(SessionTime.Month, 1));
            bytes.AddRange(SemUtility.EncodeRadioProtocolData(SessionTime.Day, 1));
            bytes.AddRange(SemUtility.EncodeRadioProtocolData(SessionTime.Hour, 1));
            bytes.AddRange(SemUtility.EncodeRadioProtocolData(SessionTime.Minute, 1));
            bytes.AddRange(SemUtility.EncodeRadioProtocolData(SessionTime.Second, 1));

            // Device ID
            bytes.Add((byte)SemRadioProtocolMessageType.SensorId);
            // The integer parsed in the guard above is sent in the four bytes that DataSize gives
            // SensorId.
            bytes.AddRange(SemUtility.EncodeRadioProtocolData(id, SemRadioProtocolMessageTypeUtility.DataSize[SemRadioProtocolMessageType.SensorId]));

            // Heart rate
            if (HeartRate != null)
            {
                bytes.Add((byte)SemRadioProtocolMessageType.HeartRate);
                // Rates and temperature are sent as whole tenths, and the cast truncates toward
                // zero. So 72.56 bpm becomes 725 and 36.99 degrees becomes 369.
                bytes.AddRange(SemUtility.EncodeRadioProtocolData((int)(HeartRate.Value * 10.0f), SemRadioProtocolMessageTypeUtility.DataSize[SemRadioProtocolMessageType.HeartRate]));
            }
            // Respiratory rate
            if (RespirationRate != null)
            {
                bytes.Add((byte)SemRadioProtocolMessageType.RespRate);
                bytes.AddRange(SemUtility.EncodeRadioProtocolData((int)(RespirationRate.Value * 10.0f), SemRadioProtocolMessageTypeUtility.DataSize[SemRadioProtocolMessageType.RespRate]));
            }
            // Skin temperature
            if (SkinTemperature != null)
            {
                bytes.Add((byte)SemRadioProtocolMessageType.SkinTemp);
                bytes.AddRange(SemUtility.EncodeRadioProtocolData((int)(SkinTemperature.Value * 10.0f), SemRadioProtocolMessageTypeUtility.DataSize[SemRadioProtocolMessageType.SkinTemp]));
            }
            // Battery Voltage
            if (BatteryVoltage != null)
            {
                bytes.Add((byte)SemRadioProtocolMessageType.Battery);
                // Battery voltage and the two confidence values are shorts and are sent without
                // scaling.
                bytes.AddRange(SemUtility.EncodeRadioProtocolData(BatteryVoltage.Value, SemRadioProtocolMessageTypeUtility.DataSize[SemRadioProtocolMessageType.Battery]));
            }
            // Heart Rate Confidence
            if (HeartRateConfidence != null)
            {
                bytes.Add((byte)SemRadioProtocolMessageType.HeartRateConfidence);
                bytes.AddRange(SemUtility.EncodeRadioProtocolData(HeartRateConfidence.Value, SemRadioProtocolMessageTypeUtility.DataSize[SemRadioProtocolMessageType.HeartRateConfidence]));
            }
            // Respiratory rate Confidence
            if (RespirationRateConfidence != null)
            {
                bytes.Add((byte)SemRadioProtocolMessageType.RespRateConfidence);
                bytes.AddRange(SemUtility.EncodeRadioProtocolData(RespirationRateConfidence.Value, SemRadioProtocolMessageTypeUtility.DataSize[SemRadioProtocolMessageType.RespRateConfidence]));
            }

            // Motion
            if (Motion != null)
            {
                bytes.Add((byte)SemRadioProtocolMessageType.Motion);
                // Any motion value other than MovingSlowly or MovingFast is sent as 0.
                int motion = 0;
                if (Motion != null)
                {
                    switch (Motion)
                    {
                        case MotionType.MovingSlowly:
                            motion = 1;
                            break;
                        case MotionType.MovingFast:
                            motion = 2;
                            break;
                    }
                }

                bytes.AddRange(SemUtility.EncodeRadioProtocolData(motion, SemRadioProtocolMessageTypeUtility.DataSize[SemRadioProtocolMessageType.Motion]));
            }

            // Orientation
            if (Orientation != null)
            {
                bytes.Add((byte)SemRadioProtocolMessageType.BodyPosition);
                // The wire code is set by this switch, not by the enum's numeric value. Upright
                // through Side map to 1 through 5, and any other position is sent as 0.
                int position = 0;
                if (Orientation != null)
                {
                    switch (Orientation)
                    {
                        case BodyPositionType.Upright:
                            position = 1;
                            break;
                        case BodyPositionType.Prone:
                            position = 2;
                            break;
                        case BodyPositionType.Supine:
                            position = 3;
                            break;
                        case BodyPositionType.Inverted:
                            position = 4;
                            break;
                        case BodyPositionType.Side:
                            position = 5;
                            break;
                    }

                }
                bytes.AddRange(SemUtility.EncodeRadioProtocolData(position, SemRadioProtocolMessageTypeUtility.DataSize[SemRadioProtocolMessageType.BodyPosition]));
            }

            // PWI
            if (PWI != null)
            {
                bytes.Add((byte)SemRadioProtocolMessageType.PWI);
                // Yellow, Red, Grey and Blue map to 1 through 4, and any other level is sent as 0.
                int pwi = 0;
                if (PWI != null)
                {
                    switch (PWI)
                    {
                        case PhysiologicalWelfareIndexType.Yellow:
                            pwi = 1;
                            break;
                        case PhysiologicalWelfareIndexType.Red:
                            pwi = 2;
                            break;
                        case PhysiologicalWelfareIndexType.Grey:
                            pwi = 3;
                            break;
                        case PhysiologicalWelfareIndexType.Blue:
                            pwi = 4;
                            break;
                    }

                }
                bytes.AddRange(SemUtility.EncodeRadioProtocolData(pwi, SemRadioProtocolMessageTypeUtility.DataSize[SemRadioProtocolMessageType.PWI]));
            }

            // Device alarms
            if (DeviceAlarms != null)
            {
                bytes.Add((byte)SemRadioProtocolMessageType.DeviceAlarms);
                // Each flag is tested and copied to a fixed wire bit, so the enum's own bit values
                // do not matter and flags not listed here are dropped. LowBattery together with
                // BeltOff gives 0x9.
                int value = 0;

                if ((DeviceAlarms & EquipmentAlarm.LowBattery) != EquipmentAlarm.None)
                {
                    value |= 0x1;
                }
                if ((DeviceAlarms & EquipmentAlarm.LeadOff) != EquipmentAlarm.None)
                {
                    value |= 0x2;
                }
                if ((DeviceAlarms & EquipmentAlarm.SensorFault) != EquipmentAlarm.None)
                {
                    value |= 0x4;
                }
                if ((DeviceAlarms & EquipmentAlarm.BeltOff) != EquipmentAlarm.None)
                {
                    value |= 0x8;
                }

                bytes.AddRange(SemUtility.EncodeRadioProtocolData(value, SemRadioProtocolMessageTypeUtility.DataSize[SemRadioProtocolMessageType.DeviceAlarms]));
            }

            // Subject alarms
            if (SubjectAlarms != null)
            {
                bytes.Add((byte)SemRadioProtocolMessageType.SubjectAlarms);
                // Seven alarm flags map to bits 0x1 through 0x40, so the largest value is 0x7F.
                // FallDetected together with SpO2Low gives 0x60.
                int value = 0;

                if ((SubjectAlarms & SubjectAlarm.HeartRateHigh_ECG) != SubjectAlarm.None)
                {
                    value |= 0x1;
                }
                if ((SubjectAlarms & SubjectAlarm.HeartRateLow_ECG) != SubjectAlarm.None)
                {
                    value |= 0x2;
                }
                if ((SubjectAlarms & SubjectAlarm.BreathingRateApnea_BeltSensor) != SubjectAlarm.None)
                {
                    value |= 0x4;
                }
                if ((SubjectAlarms & SubjectAlarm.BreathingRateHigh_BeltSensor) != SubjectAlarm.None)
                {
                    value |= 0x8;
                }
                if ((SubjectAlarms & SubjectAlarm.BreathingRateLow_BeltSensor) != SubjectAlarm.None)
                {
                    value |= 0x10;
                }
                if ((SubjectAlarms & SubjectAlarm.FallDetected) != SubjectAlarm.None)
                {
                    value |= 0x20;
                }
                if ((SubjectAlarms & SubjectAlarm.SpO2Low) != SubjectAlarm.None)
                {
                    value |= 0x40;
                }

                bytes.AddRange(SemUtility.EncodeRadioProtocolData(value, SemRadioProtocolMessageTypeUtility.DataSize[SemRadioProtocolMessageType.SubjectAlarms]));
            }

            // calculate checksum
            int checksum = 0;
            // The sum starts at index 2, skipping the first two bytes of the list, and covers
            // every type and data byte added after them. The checksum and envelope-end bytes come
            // later and are not included.
            for (int i = 2; i < bytes.Count; i++)
            {
                checksum += bytes[i];
            }
            // The checksum is framed like any other field, with its own type byte in front.
            bytes.Add((byte)SemRadioProtocolMessageType.Checksum);
            // Only the sum modulo 128 is sent, so a byte sum of 300 gives 44.
            bytes.AddRange(SemUtility.EncodeRadioProtocolData((checksum % 128), SemRadioProtocolMessageTypeUtility.DataSize[SemRadioProtocolMessageType.Checksum]));

            // envelope end
            bytes.Add((byte)SemRadioProtocolMessageType.EnvelopeEnd);

            // The result always holds the envelope start, version, session time, sensor ID,
            // checksum and envelope end, whatever readings are missing.
            return bytes.ToArray();
        }

        #region Properties

        /// <summary>
        /// This is set only through Clear, so the version chosen at construction or reset stays
        /// fixed while readings are filled in.
        /// </summary>
        public int Version { get; private set; }

        /// <summary>
        /// Serial number of Polar sensor
        /// </summary>
        public string SensorId { get; internal set; }
        /// <summary>
        /// Start of Session
        /// </summary>
        public DateTime SessionTime { get; internal set; }
        /// <summary>
        /// Heart rate [bpm]
        /// </summary>
        public float? HeartRate { get; internal set; }
        /// <summary>
        /// Heart rate Confidence indicator
        /// </summary>
        public short? HeartRateConfidence { get; internal set; }
        /// <summary>
        /// Respiratory rate
        /// </summary>
        public float? RespirationRate { get; internal set; }
        /// <summary>
        /// Respiratory rate Confidence indicator
        /// </summary>
        public short? RespirationRateConfidence { get; internal set; }
        /// <summary>
        /// Body/skin temperature [Celsius degrees]
        /// </summary>
        public float? SkinTemperature { get; internal set; }
        /// <summary>
        /// Motion
        /// </summary>
        public MotionType? Motion { get; internal set; }
        /// <summary>
        /// Posture
        /// </summary>
        public BodyPositionType? Orientation { get; internal set; }
        /// <summary>
        /// Battery voltage [mV]
        /// </summary>
        public short? BatteryVoltage { get; internal set; }
        /// <summary>
        /// PWI Level
        /// </summary>
        public PhysiologicalWelfareIndexType? PWI { get; internal set; }
        /// <summary>
        /// Present alarms relating to the subject
        /// </summary>
        public SubjectAlarm? SubjectAlarms { get; internal set; }
        /// <summary>
        /// Present alarms relating to the sensor device hardware/battery
        /// </summary>
        public EquipmentAlarm? DeviceAlarms { get; internal set; }

        #endregion


        /// <summary>
        /// Puts every field on its own line. A null reading shows as empty text after its label,
        /// because String.Format and string concatenation both write null as an empty string.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(String.Format("Version: {0}", Version));
            builder.AppendLine("SensorId: " + SensorId);
            builder.AppendLine(String.Format("SessionTime: {0}", SessionTime));
            builder.AppendLine(String.Format("HeartRate: {0}, Confidence: {1}", HeartRate, HeartRateConfidence));
            builder.AppendLine(String.Format("RespirationRate: {0}, Confidence: {1}", RespirationRate, RespirationRateConfidence));
            builder.AppendLine(String.Format("SkinTemperature: {0}", SkinTemperature));
            builder.AppendLine(String.Format("BatteryVoltage: {0}", BatteryVoltage));

            builder.AppendLine(String.Format("Motion: {0}", Motion));
            builder.AppendLine(String.Format("Orientation: {0}", Orientation));
            builder.AppendLine(String.Format("PWI: {0}", PWI));
            builder.AppendLine(String.Format("SubjectAlarms: {0}", SubjectAlarms));
            builder.AppendLine(String.Format("DeviceAlarms: {0}", DeviceAlarms));

            return builder.ToString();
        }
    }
}
