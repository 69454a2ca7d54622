/*
 * Holds four alarm bit sets for a monitored subject (SpO2 module, equipment, subject and equipment
 * buffer) and derives a coarse general alarm set from them. The general set is never stored:
 * General recomputes it from Subject and Sensor on each read, and the Has* flags and
 * GeneralAlarmsInfo read through it. Equality, hashing, copying and serialization all work on the
 * same four stored fields. Serialization writes a version number so that data written before the
 * buffer field existed can still be read. The *Info properties and ToString turn the bit sets into
 * comma-separated text.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace GalraRix
{
    /// <summary>
    /// Implements ISerializable, so the formatter calls GetObjectData to write and the protected
    /// constructor below to read; a new stored field has to appear in both, gated on a version.
    /// </summary>
    [Serializable]
    public class ValnotraAlarms : ISerializable
    {
        /// <summary>
        /// Starts every alarm set at its None member, so a fresh instance reports no alarms until
        /// the four properties are assigned.
        /// </summary>
        public ValnotraAlarms()
        {
            OxygenSaturation = SpO2Alarm.None;
            Sensor = EquipmentAlarm.None;
            Subject = SubjectAlarm.None;
            SensorBuffer = EquipmentBufferAlarm.None;
        }

        /// <summary>
        /// Deserialization constructor: it runs instead of the parameterless one, so a field it
        /// does not assign keeps the default zero value of its enum type.
        /// </summary>
        protected ValnotraAlarms(SerializationInfo info, StreamingContext context)
        {
            // The version is read first so later fields can be gated on it; GetObjectData writes
            // it as a float, so it is read back as one.
            float version = info.GetSingle("version");

            OxygenSaturation = (SpO2Alarm)info.GetInt32("oxygenSaturation");
            Sensor = (EquipmentAlarm)info.GetInt32("sensor");
            Subject = (SubjectAlarm)info.GetInt32("subject");

            // Data written with a version below 1.1 has no sensorBuffer entry, and asking for a
            // missing key throws, so SensorBuffer then stays zero.
            if (version >= _serializationVersion)
            {
                SensorBuffer = (EquipmentBufferAlarm)info.GetInt32("sensorBuffer");
            }
        }

        /// <summary>
        /// Writes the version and each of the four sets as an int under fixed keys; the keys must
        /// match the constructor, which reads version, oxygenSaturation, sensor and subject
        /// unconditionally.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("version", _serializationVersion);

            info.AddValue("oxygenSaturation", (int)OxygenSaturation);
            info.AddValue("sensor", (int)Sensor);
            info.AddValue("subject", (int)Subject);
            info.AddValue("sensorBuffer", (int)SensorBuffer);
        }

        /// <summary>
        /// The hash is taken from the four raw sets Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            // XOR keeps equal instances on equal hashes; unequal instances can collide, for
            // example Sensor and Subject both holding the value 4 with the others zero give 4 ^ 4
            // = 0.
            return (int)OxygenSaturation ^ (int)Sensor ^ (int)Subject ^ (int)SensorBuffer;
        }

        /// <summary>
        /// Value equality over the four stored sets; null or an object that is not a ValnotraAlarms
        /// gives false, while a subclass instance with the same four sets compares equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            ValnotraAlarms alarms = obj as ValnotraAlarms;
            if (alarms == null)
                return false;

            return OxygenSaturation == alarms.OxygenSaturation && Sensor == alarms.Sensor && Subject == alarms.Subject &&
                SensorBuffer == alarms.SensorBuffer;
        }

        /// <summary>
        /// Copies the four stored sets from s, which must be non-null; General needs no copying
        /// because it is derived from these fields.
        /// </summary>
        internal void CloneFrom(ValnotraAlarms s)
        {
            OxygenSaturation = s.OxygenSaturation;
            Sensor = s.Sensor;
            Subject = s.Subject;
            SensorBuffer = s.SensorBuffer;
        }

        /// <summary>
        /// Clears only the PanicButton bit and leaves every other subject bit set; afterwards
        /// General, HasPanicAlarm and the info text stop reporting panic until the bit is set
        /// again.
        /// </summary>
        public void ClearPanicAlarm()
        {
            Subject &= ~SubjectAlarm.PanicButton;
        }


        /// <summary>
        /// Gets the general alarm.
        /// </summary>
        /// <value>The general.</value>
        public GeneralAlarm General
        {
            // Built fresh on each read from Subject and Sensor only; OxygenSaturation and
            // SensorBuffer never contribute. Each group below adds one general bit when any of its
            // subject bits is set.
            get
            {
                GeneralAlarm general = GeneralAlarm.None;

                // Any one of these four heart-rate bits is enough; a Subject holding only
                // HeartRateLow_ECG yields Cardiac.
                if ((Subject & SubjectAlarm.HeartRateHigh_BroadComplex) != 0 ||
                    (Subject & SubjectAlarm.HeartRateHigh_ECG) != 0 ||
                    (Subject & SubjectAlarm.HeartRateIrregularRhythm) != 0 ||
                    (Subject & SubjectAlarm.HeartRateLow_ECG) != 0)
                {
                    general |= GeneralAlarm.Cardiac;
                }

                // SpO2Low counts as Respiratory here, alongside the low, high and apnea breathing
                // bits tested.
                if ((Subject & SubjectAlarm.SpO2Low) != 0 || (Subject & SubjectAlarm.BreathingRateLow_Impedance) != 0 ||
                    (Subject & SubjectAlarm.BreathingRateLow_EDR) != 0 || (Subject & SubjectAlarm.BreathingRateLow_BeltSensor) != 0 ||
                    (Subject & SubjectAlarm.BreathingRateHigh_Impedance) != 0 ||
                    (Subject & SubjectAlarm.BreathingRateHigh_EDR) != 0 ||
                    (Subject & SubjectAlarm.BreathingRateHigh_BeltSensor) != 0 ||
                    (Subject & SubjectAlarm.BreathingRateApnea_Impedance) != 0 ||
                    (Subject & SubjectAlarm.BreathingRateApnea_BeltSensor) != 0)
                {
                    general |= GeneralAlarm.Respiratory;
                }

                // Only FallDetected maps to Fall; FallSuspected is not tested, so a suspected fall
                // alone leaves General without Fall.
                if ((Subject & SubjectAlarm.FallDetected) != 0)
                {
                    general |= GeneralAlarm.Fall;
                }
                if ((Subject & SubjectAlarm.PanicButton) != 0)
                {
                    general |= GeneralAlarm.PanicButton;
                }
                // Any nonzero Sensor value sets this bit, whichever equipment bits it holds.
                if (Sensor != 0)
                {
                    general |= GeneralAlarm.Sensor;
                }

                return general;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has a cardiac subject alarm.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has cardiac alarm; otherwise, <c>false</c>.
        /// </value>
        public bool HasCardiacAlarm
        {
            get
            {
                // Each Has* property recomputes General and tests one bit, so reading several in a
                // row repeats the whole derivation.
                return (General & GeneralAlarm.Cardiac) != 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has a respiratory subject alarm.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has respiratory subject alarm; otherwise, <c>false</c>.
        /// </value>
        public bool HasRespiratoryAlarm
        {
            get
            {
                // A Subject holding only SpO2Low makes this true, since General counts it as
                // respiratory.
                return (General & GeneralAlarm.Respiratory) != 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has a fall alarm.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has fall alarm; otherwise, <c>false</c>.
        /// </value>
        public bool HasFallAlarm
        {
            get
            {
                // False when only FallSuspected is set, since General maps only FallDetected.
                return (General & GeneralAlarm.Fall) != 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has a panic alarm.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has panic alarm; otherwise, <c>false</c>.
        /// </value>
        public bool HasPanicAlarm
        {
            get
            {
                // Turns false after ClearPanicAlarm.
                return (General & GeneralAlarm.PanicButton) != 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has a sensor alarm.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has sensor alarm; otherwise, <c>false</c>.
        /// </value>
        public bool HasSensorAlarm
        {
            get
            {
                // True whenever Sensor is nonzero; SensorBuffer and OxygenSaturation play no part.
                return (General & GeneralAlarm.Sensor) != 0;
            }
        }


        /// <summary>
        /// Gets a value indicating whether this instance is in unclean mode.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is in unclean mode; otherwise, <c>false</c>.
        /// </value>
        public bool IsUncleanMode
        {
            // Needs every bit of UncleanMode to be set in Sensor, not just some; other equipment
            // bits do not affect the result.
            get { return (Sensor & EquipmentAlarm.UncleanMode) == EquipmentAlarm.UncleanMode; }
        }

        /// <summary>
        /// Gets the oxygen saturation alarm.
        /// </summary>
        /// <value>The oxygen saturation.</value>
        public SpO2Alarm OxygenSaturation
        {
            // Plain field wrappers: nothing is cached, so a new value shows in General and the
            // info text on the next read.
            get { return _oxygenSaturation; }
            set { _oxygenSaturation = value; }
        }

        /// <summary>
        /// Gets the sensor alarm.
        /// </summary>
        /// <value>The sensor.</value>
        public EquipmentAlarm Sensor
        {
            get { return _sensorAlarm; }
            set { _sensorAlarm = value; }
        }

        /// <summary>
        /// Gets the subject alarm.
        /// </summary>
        /// <value>The subject.</value>
        public SubjectAlarm Subject
        {
            get { return _subject; }
            set { _subject = value; }
        }
        /// <summary>
        /// Gets the sensor buffer alarm.
        /// </summary>
        /// <value>The sensor buffer.</value>
        public EquipmentBufferAlarm SensorBuffer
        {
            get { return _sensorBuffer; }
            set { _sensorBuffer = value; }
        }

        /// <summary>
        /// Gets the alarm info of the sensor buffer bits.
        /// </summary>
        /// <value>The sensor buffer alarms info.</value>
        public string SensorBufferAlarmsInfo
        {
            get
            {
                // Builds the heading followed by labels joined by ', '; first tracks whether a
                // separator is needed and whether 'None' must be appended.
                StringBuilder b = new StringBuilder("Buffer Equipment Alarms: ");
                bool first = true;
                // When SensorBuffer equals None the loop is skipped and the text ends in 'None'.
                if (SensorBuffer != EquipmentBufferAlarm.None)
                {
                    // Enum.GetValues returns members in ascending order of value, so labels come
                    // out in that order, not in the order of the switch cases.
                    foreach (EquipmentBufferAlarm bit in Enum.GetValues(typeof(EquipmentBufferAlarm)))
                    {
                        // The test needs all of a member's bits, so a member combining several
                        // bits is listed only when all are set.
                        if (bit != EquipmentBufferAlarm.None && (SensorBuffer & bit) == bit)
                        {
                            switch (bit)
                            {
                                case EquipmentBufferAlarm.ECGSaturation: b.Append((first ? string.Empty : ", ") + "ECG Saturation"); break;
                                case EquipmentBufferAlarm.Accelerometer: b.Append((first ? string.Empty : ", ") + "Accelerometer"); break;
                            }
                            // first is cleared for any matching member, even one with no case in
                            // the switch: such a member appends no text but still suppresses
                            // 'None' and puts a separator before the next label.
                            first = false;
                        }
                    }
                }
                // If nothing matched, for example SensorBuffer is None, the result is 'Buffer
                // Equipment Alarms: None'.
                if (first) b.Append("None");

                return b.ToString();
            }
        }


        /// <summary>
        /// Gets the alarm info of the SpO2 module bits.
        /// </summary>
        /// <value>The oxygen saturation alarms info.</value>
        public string OxygenSaturationAlarmsInfo
        {
            get
            {
                // Same pattern as SensorBufferAlarmsInfo but without a None check before the loop;
                // the SensorAlarm member is labelled 'Pulse Alarm' rather than with its own name.
                StringBuilder b = new StringBuilder("SpO2 Module Alarms: ");
                bool first = true;
                SpO2Alarm val = OxygenSaturation;
                foreach (SpO2Alarm bit in Enum.GetValues(typeof(SpO2Alarm)))
                {
                    if (bit != SpO2Alarm.None && (val & bit) == bit)
                    {
                        switch (bit)
                        {
                            case SpO2Alarm.BadPulse: b.Append((first ? string.Empty : ", ") + "Bad Pulse"); break;
                            case SpO2Alarm.LowPerfusion: b.Append((first ? string.Empty : ", ") + "Low Perfusion"); break;
                            case SpO2Alarm.MarginalPerfusion: b.Append((first ? string.Empty : ", ") + "Marginal Perfusion"); break;
                            case SpO2Alarm.OutOfTrack: b.Append((first ? string.Empty : ", ") + "Out Of Track"); break;
                            case SpO2Alarm.SensorAlarm: b.Append((first ? string.Empty : ", ") + "Pulse Alarm"); break;
                            case SpO2Alarm.SensorDisconnected: b.Append((first ? string.Empty : ", ") + "Sensor Disconnected"); break;
                        }
                        first = false;
                    }
                }
                // With only BadPulse and LowPerfusion set, the text is the heading plus 'Bad
                // Pulse' and 'Low Perfusion' joined by ', ' in ascending value order.
                if (first) b.Append("None");

                return b.ToString();
            }
        }


        /// <summary>
        /// Gets the alarm info of the equipment bits.
        /// </summary>
        /// <value>The sensor alarms info.</value>
        public string SensorAlarmsInfo
        {
            get
            {
                StringBuilder b = new StringBuilder("Equipment Alarms: ");
                bool first = true;
                EquipmentAlarm val = Sensor;
                foreach (EquipmentAlarm bit in Enum.GetValues(typeof(EquipmentAlarm)))
                {
                    if (bit != EquipmentAlarm.None && (val & bit) == bit)
                    {
                        var enumVal = bit;
                        // Splits the switch by numeric value: members below CannedDataMode are
                        // named in the first switch, the rest in the second.
                        if (enumVal < EquipmentAlarm.CannedDataMode)
                        {
                            switch (enumVal)
                            {
                                case EquipmentAlarm.BeltOff: b.Append((first ? string.Empty : ", ") + "Belt Off"); break;
                                case EquipmentAlarm.ECGSaturation: b.Append((first ? string.Empty : ", ") + "ECG Saturation"); break;
                                case EquipmentAlarm.LeadOff: b.Append((first ? string.Empty : ", ") + "Lead Off"); break;
                                case EquipmentAlarm.LowBattery: b.Append((first ? string.Empty : ", ") + "Low Battery"); break;
                                case EquipmentAlarm.SensorFault: b.Append((first ? string.Empty : ", ") + "Sensor Fault"); break;
                                default: break;
                            }
                        }
                        else
                        {
                            switch (enumVal)
                            {
                                case EquipmentAlarm.Accelerometer: b.Append((first ? string.Empty : ", ") + "Accelerometer"); break;
                                case EquipmentAlarm.CannedDataMode: b.Append((first ? string.Empty : ", ") + "Canned Data Mode"); break;
                                // UncleanMode is labelled 'Unclean Sensor'; the same bits also
                                // drive IsUncleanMode.
                                case EquipmentAlarm.UncleanMode: b.Append((first ? string.Empty : ", ") + "Unclean Sensor"); break;
                                case EquipmentAlarm.BufferOverflow: b.Append((first ? string.Empty : ", ") + "Buffer Overflow"); break;
                            }
                        }
                        // As in the other lists, first is cleared for every matching member
                        // whether or not a label was appended.
                        first = false;
                    }
                }
                if (first) b.Append("None");

                return b.ToString();
            }
        }

        /// <summary>
        /// Gets the alarm info of the general alarm bits.
        /// </summary>
        /// <value>The general alarms info.</value>
        public string GeneralAlarmsInfo
        {
            get
            {
                StringBuilder b = new StringBuilder("General Alarms: ");
                bool first = true;
                // Reads General once, so the derivation runs a single time for the whole list;
                // OxygenSaturation and SensorBuffer bits never appear here.
                GeneralAlarm val = General;
                foreach (GeneralAlarm bit in Enum.GetValues(typeof(GeneralAlarm)))
                {
                    if (bit != GeneralAlarm.None && (val & bit) == bit)
                    {
                        switch (bit)
                        {
                            case GeneralAlarm.Cardiac: b.Append((first ? string.Empty : ", ") + "Cardiac"); break;
                            case GeneralAlarm.Fall: b.Append((first ? string.Empty : ", ") + "Fall"); break;
                            case GeneralAlarm.PanicButton: b.Append((first ? string.Empty : ", ") + "Panic"); break;
                            case GeneralAlarm.Respiratory: b.Append((first ? string.Empty : ", ") + "Respiratory"); break;
                            case GeneralAlarm.Sensor: b.Append((first ? string.Empty : ", ") + "Sensor"); break;
                        }
                        first = false;
                    }
                }
                // A Subject holding only FallDetected and PanicButton, with Sensor zero, gives the
                // heading then 'Fall' and 'Panic' joined by ', ' in ascending value order.
                if (first) b.Append("None");

                return b.ToString();
            }
        }

        /// <summary>
        /// Gets the alarm info of the subject alarm bits.
        /// </summary>
        /// <value>The subject alarms info.</value>
        public string SubjectAlarmsInfo
        {
            get
            {
                StringBuilder b = new StringBuilder("Subject Alarms: ");
                bool first = true;
                SubjectAlarm val = Subject;
                foreach (SubjectAlarm bit in Enum.GetValues(typeof(SubjectAlarm)))
                {
                    if (bit != SubjectAlarm.None && (val & bit) == bit)
                    {
                        // Labels differ from member names in places: HeartRateHigh_ECG reads 'HR
                        // Tachycardia', HeartRateLow_ECG 'HR Pause', HeartRateIrregularRhythm 'HR
                        // Irregularity'.
                        var eVal = bit;
                        // Splits into three ranges by numeric value around the apnea members;
                        // each member is named in the switch of the range it falls in.
                        if (eVal < SubjectAlarm.BreathingRateApnea_Impedance)
                        {
                            switch (eVal)
                            {
                                case SubjectAlarm.BreathingRateHigh_Impedance: b.Append((first ? string.Empty : ", ") + "RR High Impedance"); break;
                                case SubjectAlarm.BreathingRateLow_Impedance: b.Append((first ? string.Empty : ", ") + "RR Low Impedance"); break;
                                case SubjectAlarm.HeartRateHigh_BroadComplex: b.Append((first ? string.Empty : ", ") + "HR High Broad Complex"); break;
                                case SubjectAlarm.HeartRateHigh_ECG: b.Append((first ? string.Empty : ", ") + "HR Tachycardia"); break;
                                case SubjectAlarm.HeartRateLow_ECG: b.Append((first ? string.Empty : ", ") + "HR Pause"); break;
                                default: break;
                            }
                        }
                        else if (eVal <= SubjectAlarm.BreathingRateApnea_BeltSensor)
                        {
                            // The first range's bound is exclusive and this one's upper bound
                            // inclusive, so BreathingRateApnea_Impedance itself lands in this
                            // range.
                            switch (eVal)
                            {
                                case SubjectAlarm.BreathingRateApnea_BeltSensor: b.Append((first ? string.Empty : ", ") + "RR Apnea Belt Sensor"); break;
                                case SubjectAlarm.BreathingRateApnea_Impedance: b.Append((first ? string.Empty : ", ") + "RR Apnea Impedance"); break;
                                case SubjectAlarm.BreathingRateHigh_BeltSensor: b.Append((first ? string.Empty : ", ") + "RR High Belt Sensor"); break;
                                case SubjectAlarm.BreathingRateLow_BeltSensor: b.Append((first ? string.Empty : ", ") + "RR Low Belt Sensor"); break;
                                default: break;
                            }
                        }
                        else
                        {
                            // Only the cases listed here can produce text for members above
                            // BreathingRateApnea_BeltSensor.
                            switch (eVal)
                            {
                                case SubjectAlarm.BreathingRateHigh_EDR: b.Append((first ? string.Empty : ", ") + "RR High EDR"); break;
                                case SubjectAlarm.BreathingRateLow_EDR: b.Append((first ? string.Empty : ", ") + "RR Low EDR"); break;
                                case SubjectAlarm.FallDetected: b.Append((first ? string.Empty : ", ") + "Fall"); break;
                                case SubjectAlarm.FallSuspected: b.Append((first ? string.Empty : ", ") + "Fall Suspected"); break;
                                case SubjectAlarm.HeartRateIrregularRhythm: b.Append((first ? string.Empty : ", ") + "HR Irregularity"); break;
                                case SubjectAlarm.PanicButton: b.Append((first ? string.Empty : ", ") + "Panic"); break;
                                case SubjectAlarm.SpO2Low: b.Append((first ? string.Empty : ", ") + "SpO2 Low"); break;
                            }
                        }
                        // first is cleared for each matching member even when its range's switch
                        // has no case for it.
                        first = false;
                    }
                }
                if (first) b.Append("None");

                return b.ToString();
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            // Unlike the *Info properties, names each member by its own enum name rather than a
            // label, and puts the five lists on separate lines in the order General, Subject,
            // Equipment, Buffer Equipment, SpO2 Module.
            StringBuilder b = new StringBuilder("General Alarms: ");
            bool first = true;

            // General is read once into gVal so the derivation is not repeated for every member
            // tested.
            GeneralAlarm gVal = General;
            foreach (GeneralAlarm bit in Enum.GetValues(typeof(GeneralAlarm)))
            {
                GeneralAlarm gVal2 = bit;
                if (bit != GeneralAlarm.None)
                {
                    if ((gVal & gVal2) == gVal2)
                    {
                        b.Append((first ? string.Empty : ", ") + gVal2.ToString());
                        first = false;
                    }
                }
            }

            // AppendLine ends the section: with 'None' if nothing matched, otherwise with an empty
            // string so only the line break is added.
            b.AppendLine((first ? "None" : string.Empty));

            b.Append("Subject Alarms: ");
            first = true;

            SubjectAlarm sVal = Subject;
            foreach (SubjectAlarm bit in Enum.GetValues(typeof(SubjectAlarm)))
            {
                SubjectAlarm sVal2 = bit;
                // Same all-bits test as the *Info properties: a member that combines bits is named
                // only when all are set, and then each of its component members is named as well.
                if (bit != SubjectAlarm.None && (sVal & sVal2) == sVal2)
                {
                    b.Append((first ? string.Empty : ", ") + sVal2.ToString());
                    first = false;
                }
            }
            b.AppendLine((first ? "None" : string.Empty));

            b.Append("Equipment Alarms: ");
            first = true;

            EquipmentAlarm eVal = Sensor;
            foreach (EquipmentAlarm bit in Enum.GetValues(typeof(EquipmentAlarm)))
            {
                EquipmentAlarm eVal2 = bit;
                if (bit != EquipmentAlarm.None && (eVal & eVal2) == eVal2)
                {
                    b.Append((first ? string.Empty : ", ") + eVal2.ToString());
                    first = false;
                }
            }
            b.AppendLine((first ? "None" : string.Empty));

            b.Append("Buffer Equipment Alarms: ");
            first = true;
            EquipmentBufferAlarm ebVal = SensorBuffer;
            foreach (EquipmentBufferAlarm bit in Enum.GetValues(typeof(EquipmentBufferAlarm)))
            {
                EquipmentBufferAlarm ebVal2 = bit;
                if (bit != EquipmentBufferAlarm.None && (ebVal & ebVal2) == ebVal2)
                {
                    b.Append((first ? string.Empty : ", ") + ebVal2.ToString());
                    first = false;
                }
            }
            b.AppendLine((first ? "None" : string.Empty));

            b.Append("SpO2 Module Alarms: ");
            first = true;
            SpO2Alarm oval = OxygenSaturation;
            foreach (SpO2Alarm bit in Enum.GetValues(typeof(SpO2Alarm)))
            {
                SpO2Alarm oval2 = bit;
                // Compares against oval2, which equals bit, so this is the same all-bits test as
                // the other sections.
                if (bit != SpO2Alarm.None && (oval & bit) == oval2)
                {
                    b.Append((first ? string.Empty : ", ") + oval2.ToString());
                    first = false;
                }
            }
            b.AppendLine((first ? "None" : string.Empty));

            // Every section ends with a line break, so the text ends with one; with no matches
            // anywhere it is five lines each ending in 'None'.
            return b.ToString();
        }

        /// <summary>
        /// Backing fields for the four stored sets; they alone make up the state compared, hashed,
        /// copied and serialized.
        /// </summary>
        private SpO2Alarm _oxygenSaturation;
        private EquipmentAlarm _sensorAlarm;
        private SubjectAlarm _subject;
        private EquipmentBufferAlarm _sensorBuffer;

        /// <summary>
        /// Written by GetObjectData and compared against the stored version in the constructor to
        /// decide whether sensorBuffer is read.
        /// </summary>
        private const float _serializationVersion = 1.1f;
    }
}
