//--------------------------------------------------------------------------------------------
// File: HdpDataProcessingEventArgs.cs
//
// Description:
// Contains the implementation of the HdpDataEventArgs class.
// It is used to process HDP data into useful values and
// wrap them up in an instance of HdpAncillaryInfo
//--------------------------------------------------------------------------------------------
using System;
using System.Globalization;
namespace GalraRix
{
    /// <summary>
    /// Implements the GalraRix.HdpDataEventArgs class
    /// </summary>
    public sealed class HdpDataEventArgs : EventArgs
    {
        private HdpAncillaryInfo hdpData;

        /// <summary>
        /// Initialize a new instance of the HdpDataEventArgs class
        /// </summary>
        /// <param name="ancillaryMessage">The received Ancillary_Type_HDP message that was received (in the String X = X format) </param>
        /// <param name="sessionTime">The DateTime for the message reception</param>
        public HdpDataEventArgs(string ancillaryMessage, DateTime sessionTime)
        {
            HdpAncillaryInfo newData = new HdpAncillaryInfo();
            // The timestamp fields start 3 characters into the message; both timestamps are read
            // in turn from this one cursor.
            int posn = 3; // start point of ap_measurement-t
            int measType;
            string[] hdpMessages;
            uint? ticks = null;
            // Order matters: the device timestamp comes first and the measurement timestamp
            // second, and each call advances posn past what it consumed.
            DateTime deviceData = this.GetTimeAndMilliSeconds(ancillaryMessage, ref posn, ref ticks);
            DateTime measurement = this.GetTimeAndMilliSeconds(ancillaryMessage, ref posn, ref ticks);
            // A zero device time leaves deviceData at DateTime.MinValue, so the offset becomes the
            // whole of sessionTime.
            TimeSpan offset = sessionTime - deviceData;
            // ticks is filled only by the longer time format when a hex tick count follows; if
            // both timestamps carry one, the second overwrites the first.
            if (ticks.HasValue)
            {
                // Each tick is 39062 units of 100 ns, about 3.9 ms; for example 256 ticks remove
                // 256 * 39062 = 9,999,872 units, about one second.
                offset = offset.Subtract(new TimeSpan((long)(ticks.Value) * 39062));
            }
            newData.DeviceTime = deviceData;
            newData.MeasurementTime = measurement;
            newData.OffsetToSemTime = offset;
            // The length minus 1 drops the final character of the message before splitting on ':'.
            hdpMessages = ancillaryMessage.Substring(posn, ancillaryMessage.Length - 1 - posn).Split(':');
            int j = hdpMessages.Length;
            if (j > 0)
            {
                // If there is at least one message
                newData.SystemId = hdpMessages[0];
                // Fields after the system id come in type/value pairs, so a trailing unpaired
                // field is ignored.
                for (int i = 1; i < j - 1; i += 2)
                {
                    HDPMeasurementInfo m = new HDPMeasurementInfo();
                    // A pair whose type field is not an integer is skipped entirely, with no
                    // placeholder added.
                    if (int.TryParse(hdpMessages[i], out measType))
                    {
                        m.DataType = (HDPMeasurementType)measType;
                        m.Data = hdpMessages[i + 1];
                        newData.Measurements.Add(m);
                    }
                }
            }
            this.HdpData = newData;
        }

        /// <summary>
        /// Gets the HDP data
        /// </summary>
        public HdpAncillaryInfo HdpData
        {
            get
            {
                return this.hdpData;
            }

            set
            {
                this.hdpData = value;
            }
        }

        /// <summary>
        /// Reads a "yyyy?MM?dd?hh?mm?ss?" timestamp at messageIndex, advances messageIndex past it,
        /// and may set ticks.
        /// </summary>
        private DateTime GetTimeAndMilliSeconds(string hdpDataString, ref int messageIndex, ref uint? ticks)
        {
            DateTime deviceTime;
            int dt_msec;
            // Unparsable fields become 0, and a zero month or day later makes the DateTime
            // constructor throw.
            int.TryParse(hdpDataString.Substring(messageIndex + 0, 4), out int dt_year);
            int.TryParse(hdpDataString.Substring(messageIndex + 5, 2), out int dt_month);
            int.TryParse(hdpDataString.Substring(messageIndex + 8, 2), out int dt_day);
            int.TryParse(hdpDataString.Substring(messageIndex + 11, 2), out int dt_hour);
            int.TryParse(hdpDataString.Substring(messageIndex + 14, 2), out int dt_min);
            int.TryParse(hdpDataString.Substring(messageIndex + 17, 2), out int dt_sec);
            // A digit at offset 22 marks the three-digit fraction form; otherwise the fraction has
            // two digits.
            if (char.IsDigit(hdpDataString[messageIndex + 22]))
            {
                // Old firmware: parameters microSeconds then ticks
                int.TryParse(hdpDataString.Substring(messageIndex + 20, 3), out dt_msec);
                // messageIndex now points just past offset 23, so index -1 is the character after
                // the three-digit fraction.
                messageIndex += (4 + 20); // move past the time fields
                // If microseconds is followed by "DX" then ticks which need to be parsed.
                if (hdpDataString[messageIndex - 1] == 'D')
                {
                    if (hdpDataString[messageIndex] == '0' && hdpDataString[messageIndex + 1] == 'X')
                        messageIndex += 2;
                    if (uint.TryParse(hdpDataString.Substring(messageIndex, 8),
                        NumberStyles.HexNumber, CultureInfo.CurrentCulture, out uint t))
                        ticks = t;
                    // The 8 hex digits plus the separator are skipped even when the parse fails,
                    // so ticks stays unchanged but the cursor still moves.
                    messageIndex += (8 + 1); // move past the ticks and the following ':'
                }
            }
            else
            {
                // No ns: Use 1x the hundredths
                int.TryParse(hdpDataString.Substring(messageIndex + 20, 2), out dt_msec);
                // Two-digit hundredths are scaled to milliseconds, so 42 becomes 420 ms.
                dt_msec *= 10;
                messageIndex += (20 + 2 + 5); // move past the time fields
            }
            // An out-of-range field combination returns DateTime.MinValue rather than throwing.
            deviceTime = DateTime.MinValue;
            try
            {
                deviceTime = new DateTime(dt_year, dt_month, dt_day, dt_hour, dt_min, dt_sec, dt_msec);
            }
            catch (ArgumentOutOfRangeException)
            { }

            return deviceTime;
        }
    }
}
