/*
 * Extracts the calibration parameter type from a raw calibration message, rejecting null, messages
 * shorter than three bytes, or a first byte other than CalMessage.
 */
using System;

namespace GalraRix
{
    public static class ValnotraCalibrationTypeUtility
    {
        public static SemCalibrationParameterType ValnotraDataToEnumerationMember(byte[] rawMessage)
        {
            if (rawMessage == null)
                throw new ArgumentNullException("rawMessage");
            if (rawMessage.Length < 3 || rawMessage[0] != (int)SemMessageType.CalMessage)
                throw new ArgumentException("rawMessage does not contain valid data");

            return (SemCalibrationParameterType)SemUtility.ReadMessageData(rawMessage, 0 /*parameter index in rawMessage*/);
        }
    }
}
