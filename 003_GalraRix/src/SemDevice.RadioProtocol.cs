using System;

namespace GalraRix
{
    public sealed partial class SemDevice
    {
        // Backing fields of the events below.
        private EventHandler<SemEventMarkerEventArgs> EventMarkerRecorded;
        private EventHandler<HdpDataEventArgs> HdpAncillaryDataRecorded;
        private EventHandler<SemMessageEventArgs> UserPanicAlarmRecorded;
        private EventHandler<SemFileDateTimeMarkerEventArgs> DateStampMetaMessageRecorded;
        private EventHandler<SemDataIntegrityEventArgs> DataIntegrityUpdated;
        private EventHandler<SemRadioProtocolEventArgs> RadioProtocolMessageRecorded;

        /// <summary>
        /// Event called when new event marker data has been read from the device
        /// </summary>
        public event EventHandler<SemEventMarkerEventArgs> EventMarkerDataReceived
        {
            add { EventMarkerRecorded += value; }
            remove { EventMarkerRecorded -= value; }
        }

        /// <summary>
        /// Event called when new HDP ancillary data has been read from the device
        /// </summary>
        public event EventHandler<HdpDataEventArgs> HdpAncillaryDataReceived
        {
            add { HdpAncillaryDataRecorded += value; }
            remove { HdpAncillaryDataRecorded -= value; }
        }

        /// <summary>
        /// Event called when new user panic alarm data has been read from the device
        /// </summary>
        public event EventHandler<SemMessageEventArgs> UserPanicAlarmDataReceived
        {
            add { UserPanicAlarmRecorded += value; }
            remove { UserPanicAlarmRecorded -= value; }
        }

        /// <summary>
        /// Event called when a new file date time marker is received
        /// </summary>
        public event EventHandler<SemFileDateTimeMarkerEventArgs> DateStampMetaMessageReceived
        {
            add { DateStampMetaMessageRecorded += value; }
            remove { DateStampMetaMessageRecorded -= value; }
        }

        /// <summary>
        /// Event called when a new data integrity marker is received
        /// </summary>
        public event EventHandler<SemDataIntegrityEventArgs> DataIntegrityChanged
        {
            add { DataIntegrityUpdated += value; }
            remove { DataIntegrityUpdated -= value; }
        }

        /// <summary>
        /// Event called when a radio protocol message is received from the device.
        /// </summary>
        public event EventHandler<SemRadioProtocolEventArgs> RadioProtocolDataReceived
        {
            add { RadioProtocolMessageRecorded += value; }
            remove { RadioProtocolMessageRecorded -= value; }
        }

        #region Radio Protocol

        /// <summary>
        /// Query current protocol mode state
        /// </summary>
        public bool IsRadioProtocolEnabled => m_radioProtocolEnabled;

        /// <summary>
        /// Internal basis to indicate device has entered radio protocol mode.
        /// </summary>
        private void SetEnabledRadioProtocol(bool enabled)
        {
            m_radioProtocolEnabled = enabled;
        }

        /// <summary>
        /// Function to enter standard mode of operation with the radio protocol. This should be
        /// called first when attempting to use the radio protocol.
        /// Returns the status of entering radio protocol mode.
        /// </summary>
        public bool EnableRadioProtocol(bool force = false)
        {
            // A second call while already enabled returns early, so the parser is not reset and
            // the mode command is not sent again.
            if (IsRadioProtocolEnabled) { return true; }

            if (!force)
            {
                // Unless forced, enabling is refused when m_flag13 is false, the link is wired or
                // static, the device is disconnected, or it is not in command mode. Nothing
                // changes in that case.
                if (!m_flag13 || IsConnectionWired || IsConnectionStatic || !IsConnected || DeviceState != SemDeviceOperationState.CommandMode) { return false; }
            }

            // Prepare to parse new responses
            radioProtocolParser.Reset();

            // The parser is reset before the mode switch so responses to the new mode are not read
            // against leftover state.
            SetOperatingMode(SemOperatingModeType.EnableRadioProtocolMode);

            // The flag is set whatever the device replies, so the return value reflects only that
            // the command was issued.
            SetEnabledRadioProtocol(true);

            return IsRadioProtocolEnabled;
        }

        /// <summary>
        /// Function to disable radio protocol mode.
        /// </summary>
        public void DisableRadioProtocolMode()
        {
            // Prepare to parse new responses
            radioProtocolParser.Reset();

            // Sent even when the mode is already off. There is no early-return guard here.
            SetOperatingMode(SemOperatingModeType.DisableRadioProtocolMode);

            SetEnabledRadioProtocol(false);
        }

        #endregion

        #region Header Date/Time

        /// <summary>
        /// Reads a fixed-width stamp laid out as dd?MM?yyyy?HH?mm?ss?fff, one separator character
        /// between fields. For example, "05/03/2021 14:07:09.250" at offset 0 gives 5 March 2021,
        /// 14:07:09.250. The text needs at least 23 characters from the offset, or Substring
        /// throws.
        /// </summary>
        private DateTime ParseDateStamp(string data, int subStringStartOffset)
        {
            // A field that fails to parse is left at 0. A zero day, month or year then makes the
            // DateTime constructor throw ArgumentOutOfRangeException. Zero hour, minute, second or
            // millisecond values pass through as midnight or zero.
            Int32.TryParse(data.Substring(subStringStartOffset, 2), out int day);
            Int32.TryParse(data.Substring(subStringStartOffset + 3, 2), out int month);
            Int32.TryParse(data.Substring(subStringStartOffset + 6, 4), out int year);
            Int32.TryParse(data.Substring(subStringStartOffset + 11, 2), out int hour);
            Int32.TryParse(data.Substring(subStringStartOffset + 14, 2), out int minute);
            Int32.TryParse(data.Substring(subStringStartOffset + 17, 2), out int seconds);
            Int32.TryParse(data.Substring(subStringStartOffset + 20, 3), out int milliseconds);

            return new DateTime(year, month, day, hour, minute, seconds, milliseconds);
        }

        #endregion
    }
}
