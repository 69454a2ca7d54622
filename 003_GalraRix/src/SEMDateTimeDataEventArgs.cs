using System;
using System.Collections.Generic;

namespace GalraRix
{
    /// <summary>
    /// Access to SEM Date and Time Clock data.
    /// </summary>
    /// <remarks>
    /// SEM firmware support:
    /// -	SEMSport_V100039_factory_use_only_210317.dwn or newer
    /// -	SEMSport_V103025_210615.dwn or newer
    /// 
    /// The combination of these three parts DateStamp[3], will describe the date and time up to 2099.
    /// </remarks>
    public sealed class SEMDateTimeDataEventArgs : SemMessageEventArgs
    {
        DateTime dtDateTime;

        /// <summary>
        /// Create instance of the DTC, and convert received messages to DateTime
        /// </summary>
        /// <param name="part1">First part of the RTC timestamp</param>
        /// <param name="part2">Second part of the RTC timestamp</param>
        /// <param name="part3">Final part of the RTC timestamp</param>
        public SEMDateTimeDataEventArgs(SemMessage part1, SemMessage part2, SemMessage part3)
        {
            // unpack the data back into timestamp
            int H = (part1.Data & 0x1F);
            int M = (part1.Data >> 5) & 0X3F;

            // Second takes bits 0-5 and day bits 6-10 of part2.
            int S = (part2.Data & 0x3F);
            int d = (part2.Data >> 6) & 0x1F;

            int m = (part3.Data & 0xF);
            // Month takes bits 0-3, year offset bits 4-11 added to 2000, so the range is 2000-2255
            // in the packing though the remarks give 2099.
            int y = ((part3.Data >> 4) & 0xFF) + 2000;

            try
            {
                // An impossible date, e.g. month 0 or day 31 in April, is swallowed and DateStamp
                // stays DateTime.MinValue.
                setvalue(new DateTime(y, m, d, H, M, S)); // no DST conversion.
            }
            catch (System.ArgumentOutOfRangeException) { }
            MessageInfo = new SemMessage[] { part1, part2, part3 };
        }


        /// <summary>
        /// Retrieve SEM current datetime from the onboard clock.
        /// </summary>
        public DateTime DateStamp
        {
            get { return dtDateTime; }
        }

        void setvalue(DateTime value)
        {
            dtDateTime = value;
        }

        /// <summary>
        /// Perform nibble packing of RTC information to be sent to device.
        /// </summary>
        /// <param name="dtc">DateTime clock representing date and time the RTC is to be set.</param>
        /// <returns>Clock data packed and ready for direct transmit with SemDevice.WriteSemMessageDirect(..)</returns>
        internal static byte[] BuildRawSEMDataArray(DateTime dtc)
        {
            List<byte> data_ref = new List<byte>();

            // Example 13:45:30 on 2024-06-07: part1 = 13 | 45<<5 = 1453, part2 = 30 | 7<<6 = 478,
            // part3 = 6 | 24<<4 = 390; the three parts must mirror the unpacking above.
            data_ref.AddRange(SemUtility.EncodeExtendedMessageData((char)SemMessageSubType.DateTime1HourMinute, (uint)(dtc.Hour | (dtc.Minute << 5)))); // time hi
            data_ref.AddRange(SemUtility.EncodeExtendedMessageData((char)SemMessageSubType.DateTime2SecondDay, (uint)(dtc.Second | (dtc.Day << 6)))); // date hi
            // Years before 2000 give a negative shift that the uint cast turns into a large value.
            data_ref.AddRange(SemUtility.EncodeExtendedMessageData((char)SemMessageSubType.DateTime3MonthYear, (uint)(dtc.Month | ((dtc.Year - 2000) << 4)))); // year lo
            return data_ref.ToArray();

        }

        public override string ToString()
        {

            return @"DateTime: " + DateStamp.ToString(@"yyyy-MM-dd HH:mm:ss");
        }

    }
}
