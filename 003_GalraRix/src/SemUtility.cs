using System;
using System.Text;

namespace GalraRix
{
    /// <summary>
    /// Encodes and reads SEM messages. A message is a type letter ('a' to '~') followed by a 12-bit
    /// value in two data bytes, high six bits first, each byte holding six bits (0x00 to 0x3F), so
    /// data bytes never look like a type, sub-type or meta letter. An extended message ('b') puts a
    /// sub-type byte (0x20 to 0x5F) before the two data bytes. Meta messages are text: a two-letter
    /// prefix and ':'.
    /// </summary>
    public static class SemUtility
    {
        /// <summary>
        /// Three bytes: the type letter and the low 12 bits of data.
        /// </summary>
        public static byte[] EncodeMessageData(char messageType, uint data)
        {
            return new byte[] { (byte)messageType, (byte)((data >> 6) & 0x3F), (byte)(data & 0x3F) };
        }

        /// <summary>
        /// Four bytes: 'b', the sub-type and the low 12 bits of data.
        /// </summary>
        public static byte[] EncodeExtendedMessageData(char subType, uint data)
        {
            byte[] message = EncodeMessageData(subType, data);

            return new byte[] { (byte)SemMessageType.ExtendedMessage, message[0], message[1], message[2] };
        }

        /// <summary>
        /// A radio protocol value in size bytes of seven bits each, most significant first.
        /// </summary>
        public static byte[] EncodeRadioProtocolData(int value, int size)
        {
            byte[] bytes = new byte[size];

            for (int i = 0; i < size; i++)
                bytes[i] = (byte)((value >> (7 * (size - 1 - i))) & 0x7F);

            return bytes;
        }

        /// <summary>
        /// Reads the 12-bit value of the message whose type byte is at offset.
        /// </summary>
        public static int ReadMessageData(byte[] data, int offset)
        {
            return (data[offset + 1] << 6) | data[offset + 2];
        }

        /// <summary>
        /// True when a type letter at index is followed by valid data bytes (and, for an extended
        /// message, a valid sub-type byte). Needs 3 bytes from index, or 4 for an extended message.
        /// </summary>
        public static bool IsValidMessage(byte[] data, int index)
        {
            if (data[index] < 'a' || data[index] > '~')
                return false;

            int dataIndex = index + 1;

            if (data[index] == (byte)SemMessageType.ExtendedMessage)
            {
                if (data[dataIndex] < 0x20 || data[dataIndex] >= 0x60)
                    return false;

                dataIndex++;
            }

            return data[dataIndex] < 0x40 && data[dataIndex + 1] < 0x40;
        }

        /// <summary>
        /// Returns the meta message starting at index, or null when there is none or it is not
        /// complete before end. VI: lines are 10 characters, BC: lines 16, EV:, DT: and SY: lines
        /// 26 (a 23-character time stamp), and AN: lines run to and include a '\n'.
        /// </summary>
        public static string GetMetaMessage(byte[] data, int index, int end)
        {
            if (index + 2 >= end || data[index + 2] != ':')
                return null;

            int length;

            switch (Encoding.ASCII.GetString(data, index, 2))
            {
                case "VI":
                    length = 10;
                    break;
                case "BC":
                    length = 16;
                    break;
                case "EV":
                case "DT":
                case "SY":
                    length = 26;
                    break;
                case "AN":
                    length = FindLengthOfHdpMetaMessage(data, index, end) + 1;
                    break;
                default:
                    return null;
            }

            return index + length <= end ? Encoding.ASCII.GetString(data, index, length) : null;
        }

        /// <summary>
        /// Length of the AN: message at index without its closing '\n', or the number of bytes up
        /// to end when the '\n' has not arrived yet.
        /// </summary>
        public static int FindLengthOfHdpMetaMessage(byte[] data, int index, int end)
        {
            int position = Array.IndexOf(data, (byte)'\n', index, end - index);

            return (position < 0 ? end : position) - index;
        }

        /// <summary>
        /// Reads a 12-bit two's complement value.
        /// </summary>
        public static short TwosComplement(ushort data)
        {
            return (short)DecodeTwosComplement(data, 12);
        }

        /// <summary>
        /// Reads a two's complement value of bitCount bits: 0xFF6 with 12 bits is -10.
        /// </summary>
        public static int DecodeTwosComplement(int value, int bitCount)
        {
            return (value & (1 << (bitCount - 1))) != 0 ? value - (1 << bitCount) : value;
        }

        /// <summary>
        /// Number of synchronisation counts missed between two counter values; the counter runs
        /// from 0 to 3599 and then wraps to 0.
        /// </summary>
        public static int CalculateSyncDelta(short previous, short current)
        {
            int delta = current - previous - 1;

            return delta < 0 ? delta + 3600 : delta;
        }
    }
}
