/*
 * Reads the device's real-time clock and its earliest-setting timestamp from BCD-encoded report
 * values, and sends calibration and feature settings to the device as letter-tagged messages.
 * Queries go through GetOperatingMode, which refuses report types that reportTable marks as
 * multi-reply, then calls GetOperatingModeArray and RequestOperatingMode in Automatic mode;
 * SetOperatingMode sends a request and discards any reply. Most public operations do nothing or
 * return false outside CommandMode, and the synchronous ones throw when AsyncInvokeRequired is
 * set. Device access is bracketed by Lock() and Unlock(); the clock readers also hold a monitor on
 * state_lock. Verified calibration writes the value, sleeps for the verify timeout, then reads a
 * report back and compares it with the value written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Management;
using System.Media;

namespace GalraRix
{
    public sealed partial class SemDevice
    {
        /// <summary>
        /// A cached value is returned without device traffic only when the caller does not force a
        /// physical read, the session clock is verified, AccuracyTicks is at most 1000, and less
        /// than an hour separates CurrentTime from StartTime. Otherwise the six RTC reports are
        /// read in turn. The result is null when Lock() fails, when any report has no value, or
        /// when an exception occurs (for example an invalid DateTime); the exception is logged.
        /// </summary>
        public DateTime? GetRealTimeClock(bool forcePhysicalRead)
        {
            if (!forcePhysicalRead && SessionInformation.IsRealTimeClockVerified && SessionInformation.AccuracyTicks <= 1000)
            {
                // Math.Abs makes the one-hour window apply in both directions, so a CurrentTime
                // earlier than StartTime also qualifies.
                if (Math.Abs((SessionInformation.CurrentTime - SessionInformation.StartTime).TotalMinutes) < 60)
                {
                    return SessionInformation.CurrentTime;
                }
            }
            // This check throws before Lock() is attempted, so event-driven callers never take or
            // release the device lock here.
            if (AsyncInvokeRequired)
            {
                throw new IllegalSynchronousOperationException("Operation not supported in Event Driven Mode.");
            }
            if (Lock())
            {
                try
                {
                    object rtcLock = this.state_lock;
                    bool lockTaken = false;
                    try
                    {
                        // Lock() guards the device session and the monitor on state_lock serialises the
                        // register reads; lockTaken records whether Enter succeeded so the finally
                        // releases only a monitor actually taken.
                        System.Threading.Monitor.Enter(rtcLock, ref lockTaken);
                        // Unlike GetRealTimeClockEarliestSetting, this sends the year report mode
                        // with no reply expected and then requests the same report.
                        SetOperatingMode(SemOperatingModeType.ReportRTCYear);
                        int? res = GetOperatingMode(SemOperatingModeType.ReportRTCYear);
                        if (!res.HasValue)
                        {
                            return null;
                        }
                        // Each report byte is BCD: the low nibble gives the units and res / 16
                        // gives the tens. The two-digit result is then offset by 2000.
                        int? year = res.Value & 0x0F;
                        year += ((res.Value / 16) * 10);
                        year += 2000;
                        res = GetOperatingMode(SemOperatingModeType.ReportRTCMonthAndCentury);
                        if (!res.HasValue)
                        {
                            return null;
                        }
                        // The month byte packs three fields. The low nibble is the month units,
                        // bit 0 of the high nibble is the month tens, and bit 3 of the high nibble
                        // is a century flag. Example: 0x92 (146) gives 146 / 16 = 9; 9 & 1 = 1, so
                        // the month is 2 + 10 = 12; 9 & 8 = 8, so the century flag is set.
                        int? month = res.Value & 0x0F;
                        month += (((res.Value / 16) & 1) * 10);
                        int? century = ((res.Value / 16) & 0x08);
                        // A set century flag moves the decoded year forward by 100.
                        if ((century.GetValueOrDefault() > 0) && century.HasValue)
                        {
                            year += 100;
                        }
                        res = GetOperatingMode(SemOperatingModeType.ReportRTCDays);
                        if (!res.HasValue)
                        {
                            return null;
                        }
                        // Same BCD decoding as the year, without the offset. Example: 0x31 (49)
                        // gives 1 + 3 * 10 = 31.
                        int? day = res.Value & 0x0F;
                        day += ((res.Value / 16) * 10);

                        res = GetOperatingMode(SemOperatingModeType.ReportRTCHours);
                        if (!res.HasValue)
                        {
                            return null;
                        }
                        // Example: 0x23 (35) gives 3 + 2 * 10 = 23. The code does no range check;
                        // an impossible value only fails when the DateTime is built.
                        int? hour = res.Value & 0x0F;
                        hour += ((res.Value / 16) * 10);

                        res = GetOperatingMode(SemOperatingModeType.ReportRTCMinutes);
                        if (!res.HasValue)
                        {
                            return null;
                        }
                        int? minute = res.Value & 0x0F;
                        minute += ((res.Value / 16) * 10);

                        int? second;
                        res = GetOperatingMode(SemOperatingModeType.ReportRTCSeconds);
                        if (!res.HasValue)
                        {
                            return null;
                        }
                        second = res.Value & 0x0F;
                        second += ((res.Value / 16) * 10);

                        // Every component comes from res.Value, so .Value cannot be null here. The
                        // DateTime constructor throws ArgumentOutOfRangeException for values such
                        // as month 0 or day 32, and the outer catch turns that into a logged null.
                        DateTime? retVal = new DateTime(year.Value, month.Value, day.Value, hour.Value, minute.Value, second.Value);
                        // The first successful physical read, made while the clock is still
                        // unverified, resets the session to the device time and records it as a DT
                        // meta message, in the state log and in the debug log.
                        if (!SessionInformation.IsRealTimeClockVerified)
                        {
                            SessionInformation.Reset(retVal.Value);
                            LogData(SessionTimer.CreateDTMetaMessage(SessionInformation.StartTime));
                            LogStateDataOut("Ralleren RT Clock: " + retVal.Value.ToString("dd-MMM-yyyy HH:mm:ss"), true);
                            DebugOutputFilter.Log(DebugOutputFilter.SemDeviceGeneral, "Ralleren RT Clock: " + retVal.Value.ToString("dd-MMM-yyyy HH:mm:ss"));
                        }
                        return retVal;
                    }
                    finally
                    {
                        if (lockTaken) System.Threading.Monitor.Exit(rtcLock);
                    }
                }
                catch (Exception exp)
                {
                    // Any failure inside the monitored block ends here and yields null; the
                    // finally below still releases the device lock.
                    DebugOutputFilter.Log(DebugOutputFilter.SemDeviceGeneral, "Failed to get RT Clock :" + exp.Message);
                    return null;
                }
                finally
                {
                    // Unlock runs on every path after a successful Lock(), including the early
                    // null returns inside the try.
                    Unlock();
                }
            }
            return null;
        }
        /// <summary>
        /// Decodes the earliest-setting timestamp from its own six reports, using the same BCD and
        /// century rules as GetRealTimeClock. It has no cache path, sends no mode first, and never
        /// touches SessionInformation. It returns null on a missing report, a failed Lock(), or any
        /// exception.
        /// </summary>
        public DateTime? GetRealTimeClockEarliestSetting()
        {
            if (AsyncInvokeRequired)
            {
                throw new IllegalSynchronousOperationException("Operation not supported in Event Driven Mode.");
            }
            if (Lock())
            {
                try
                {
                    object rtcLock = state_lock;
                    bool lockTaken = false;
                    try
                    {
                        System.Threading.Monitor.Enter(rtcLock, ref lockTaken);
                        int? res = GetOperatingMode(SemOperatingModeType.ReportEarliestTimeYear);
                        if (!res.HasValue)
                        {
                            return null;
                        }
                        int? year = res.Value & 0x0F;
                        year += ((res.Value / 16) * 10);
                        year += 2000;

                        res = GetOperatingMode(SemOperatingModeType.ReportEarliestTimeMonthCentury);
                        if (!res.HasValue)
                        {
                            return null;
                        }
                        int? month = res.Value & 0x0F;
                        month += (((res.Value / 16) & 1) * 10);
                        int? century = ((res.Value / 16) & 0x08);
                        if ((century.GetValueOrDefault() > 0) && century.HasValue)
                        {
                            year += 100;
                        }
                        res = GetOperatingMode(SemOperatingModeType.ReportEarliestTimeDay);
                        if (!res.HasValue)
                        {
                            return null;
                        }
                        int? day = res.Value & 0x0F;
                        day += ((res.Value / 16) * 10);

                        res = GetOperatingMode(SemOperatingModeType.ReportEarliestTimeHours);
                        if (!res.HasValue)
                        {
                            return null;
                        }
                        int? hour = res.Value & 0x0F;
                        hour += ((res.Value / 16) * 10);

                        res = GetOperatingMode(SemOperatingModeType.ReportEarliestTimeMinutes);
                        if (!res.HasValue)
                        {
                            return null;
                        }
                        int? minute = res.Value & 0x0F;
                        minute += ((res.Value / 16) * 10);

                        int? second;
                        res = GetOperatingMode(SemOperatingModeType.ReportEarliestTimeSeconds);
                        if (!res.HasValue)
                        {
                            return null;
                        }
                        second = res.Value & 0x0F;
                        second += ((res.Value / 16) * 10);
                        // An invalid combination of components throws here and is caught below,
                        // which logs it and returns null.
                        return new DateTime(year.Value, month.Value, day.Value, hour.Value, minute.Value, second.Value);
                    }
                    finally
                    {
                        if (lockTaken) System.Threading.Monitor.Exit(rtcLock);
                    }
                }
                catch (Exception exp)
                {
                    DebugOutputFilter.Log(DebugOutputFilter.SemDeviceGeneral, "Failed to get earliest setting Real Time Clock Setting :" + exp.Message);
                    return null;
                }
                finally
                {
                    Unlock();
                }
            }
            return null;
        }
        /// <summary>
        /// Fire-and-forget: no CommandMode or AsyncInvokeRequired check is made here, and no reply
        /// is read.
        /// </summary>
        public void CreateEventMarker()
        {
            SetOperatingMode(SemOperatingModeType.SendEventMarker);
        }
        /// <summary>
        /// Returns the cached identifier without querying the device.
        /// </summary>
        public string SensorId { get { return SensorIdCache; } }
        #region Calibration and Disclosure Support
        /// <summary>
        /// Converts calibValue to an int and then writes and verifies it through
        /// SetCalibrationParameter. Strings must parse as an int; a bool becomes 1 or 0; any other
        /// object must be a boxed int. Null, blank strings, unparsable strings and other types
        /// return false.
        /// </summary>
        public bool CalibrateAndVerify(object calibValue, SemCalibrationParameterType calibType, SemOperatingModeType verifyType)
        {
            if (DeviceState != SemDeviceOperationState.CommandMode)
            {
                return false;
            }
            if (AsyncInvokeRequired)
            {
                throw new IllegalSynchronousOperationException("Operation not supported in Event Driven Mode.");
            }
            int intCalibVal = 0;
            if (calibValue == null)
            {
                return false;
            }
            if (calibValue is string)
            {
                string strCalVal = calibValue as string;
                if (string.IsNullOrWhiteSpace(strCalVal))
                {
                    return false;
                }
                if (!int.TryParse(strCalVal, out intCalibVal))
                {
                    return false;
                }
            }
            else if (calibValue is bool?)
            {
                // A boxed bool? that has a value boxes as a plain bool, so this cast succeeds
                // whenever the type test passed.
                intCalibVal = ((bool)calibValue) ? 1 : 0;
            }
            else
            {
                try
                {
                    // Unboxing needs exactly a boxed int. A boxed long, short or uint throws
                    // InvalidCastException, which the catch turns into false.
                    intCalibVal = (int)calibValue;
                }
                catch
                {
                    return false;
                }
            }
            // Negative values wrap in the uint cast, for example -1 becomes 4294967295. The
            // verification casts the value back to int, so the comparison is still made against
            // -1. The sleep before verification is OperationModeResponseTimeout.
            if (SetCalibrationParameter(calibType, (uint)intCalibVal, verifyType, OperationModeResponseTimeout))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Two-state variant: the value only selects between two operating modes. Zero sends
        /// opModeDisabledType and any other value sends opModeEnabledType. Success means the verify
        /// report agrees in zero versus nonzero, not in exact value.
        /// </summary>
        public bool CalibrateAndVerify(object calibValue, SemOperatingModeType opModeDisabledType, SemOperatingModeType opModeEnabledType, SemOperatingModeType verifyType)
        {
            if (DeviceState != SemDeviceOperationState.CommandMode)
            {
                return false;
            }
            if (AsyncInvokeRequired)
            {
                throw new IllegalSynchronousOperationException("Operation not supported in Event Driven Mode.");
            }
            int intCalibVal = 0;
            if (calibValue == null)
            {
                return false;
            }
            if (calibValue is string)
            {
                string strCalVal = calibValue as string;
                if (string.IsNullOrWhiteSpace(strCalVal))
                {
                    return false;
                }
                if (!int.TryParse(strCalVal, out intCalibVal))
                {
                    return false;
                }
            }
            else if (calibValue is bool?)
            {
                intCalibVal = ((bool)calibValue) ? 1 : 0;
            }
            else
            {
                try
                {
                    intCalibVal = (int)calibValue;
                }
                catch
                {
                    return false;
                }
            }
            // Example: the string "5" parses to 5, so the enabled mode is sent.
            if (intCalibVal == 0)
            {
                SetOperatingMode(opModeDisabledType);
            }
            else
            {
                SetOperatingMode(opModeEnabledType);
            }
            int? verifyResult = GetOperatingMode(verifyType);
            if (verifyResult.HasValue)
            {
                // Continuing the example: a verify reply of 1 counts as a match for 5, and a reply
                // of 0 would fail.
                if ((intCalibVal != 0 && verifyResult.Value != 0) || (intCalibVal == 0 && verifyResult.Value == 0))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// The enum value is used directly as the numeric message ID.
        /// </summary>
        public void SetCalibrationParameter(SemCalibrationParameterType calibrationMsg, UInt32 calibrationData)
        {
            SetCalibrationParameter((uint)calibrationMsg, calibrationData);
        }
        /// <summary>
        /// Returns silently outside CommandMode or when Lock() fails, so callers cannot tell
        /// whether the write happened.
        /// </summary>
        public void SetCalibrationParameter(uint calibrationMessageId, UInt32 calibrationData)
        {
            if (DeviceState != SemDeviceOperationState.CommandMode)
            {
                return;
            }
            if (Lock())
            {
                // The 't' message carrying the ID and the 'v' message carrying the data are
                // concatenated and sent in a single Write, keeping the pair together.
                List<Byte> outputData = new List<Byte>();
                outputData.AddRange(SemUtility.EncodeMessageData('t', calibrationMessageId));
                outputData.AddRange(SemUtility.EncodeMessageData('v', calibrationData));
                Write(outputData.ToArray());
                Unlock();
            }
        }
        /// <summary>
        /// Shorthand for a verify report that returns exactly one value, which is compared at index
        /// 0.
        /// </summary>
        public bool SetCalibrationParameter(SemCalibrationParameterType calibrationMsg, UInt32 calibrationData, SemOperatingModeType verifyMsg, int verifyTimeout)
        {
            return SetCalibrationParameter(calibrationMsg, calibrationData, verifyMsg, verifyTimeout, 1, 0);            
        }
        /// <summary>
        /// Writes the parameter, blocks for verifyTimeout milliseconds, then reads every reply of
        /// verifyMsg. Success needs exactly responsesExpected replies, with the entry at
        /// responseIndex equal to the data written.
        /// </summary>
        public bool SetCalibrationParameter(SemCalibrationParameterType calibrationMsg, UInt32 calibrationData, SemOperatingModeType verifyMsg, int verifyTimeout, int responsesExpected, int responseIndex)
        {
            if (DeviceState != SemDeviceOperationState.CommandMode)
            {
                return false;
            }
            if (AsyncInvokeRequired)
            {
                throw new IllegalSynchronousOperationException("Operation not supported in Event Driven Mode.");
            }
            // The write overload returns nothing, so success here is judged only from the
            // read-back.
            SetCalibrationParameter(calibrationMsg, calibrationData);
            // The calling thread blocks for the full timeout on every call, whether or not the
            // device answers sooner.
            Thread.Sleep(verifyTimeout);
            int[] verifyResult = GetOperatingModeArray(verifyMsg);
            // A reply count different from responsesExpected counts as failure even if the wanted
            // index exists.
            if (verifyResult == null || responsesExpected != verifyResult.Length || responseIndex >= verifyResult.Length)
            {
                return false;
            }
            // calibrationData is compared as an int, so values above int.MaxValue match a device
            // reply of the same bits read as negative.
            return (verifyResult[responseIndex] == (int)calibrationData);
        }
        /// <summary>
        /// Sends the enum value under the 'd' tag. It has no async check and silently does nothing
        /// outside CommandMode or when Lock() fails, as do the setters that follow.
        /// </summary>
        public void SetDisclosureMode(SemDevice.DisclosureMode mode)
        {
            if (DeviceState != SemDeviceOperationState.CommandMode)
            {
                return;
            }
            if (Lock())
            {
                this.Write('d', (uint)mode);
                Unlock();
            }
        }
        /// <summary>
        /// The flag is sent as 1 or 0 under the 'z' tag.
        /// </summary>
        public void EnableImpedanceDrive(bool flag)
        {
            if (DeviceState != SemDeviceOperationState.CommandMode)
            {
                return;
            }
            if (Lock())
            {
                this.Write('z', (uint)(flag ? 1 : 0));
                Unlock();
            }
        }
        /// <summary>
        /// Only the 'r' tag matters here; the value is always 0.
        /// </summary>
        public void ResetQRSDetection()
        {
            if (DeviceState != SemDeviceOperationState.CommandMode)
            {
                return;
            }
            if (Lock())
            {
                this.Write('r', 0);
                Unlock();
            }
        }
        public void EnableBeltRespiration(bool flag)
        {
            if (DeviceState != SemDeviceOperationState.CommandMode)
            {
                return;
            }
            if (Lock())
            {
                this.Write('f', (uint)(flag ? 1 : 0));
                Unlock();
            }
        }
        public void EnableVitalSignsCalculation(bool flag)
        {
            if (DeviceState != SemDeviceOperationState.CommandMode)
            {
                return;
            }
            if (Lock())
            {
                this.Write('c', (uint)(flag ? 1 : 0));
                Unlock();
            }
        }
        /// <summary>
        /// The int is cast to uint without a range check, so -1 is sent as 4294967295.
        /// </summary>
        public void SetNarrowPeakWidth(int maxWidth)
        {
            if (DeviceState != SemDeviceOperationState.CommandMode)
            {
                return;
            }
            if (Lock())
            {
                this.Write('o', (uint)maxWidth);
                Unlock();
            }
        }
        /// <summary>
        /// Raw values go out unscaled; the raw-value setters below differ only in their tag letter.
        /// </summary>
        public void SetHeatFluxSensor1(int rawValue)
        {
            if (DeviceState != SemDeviceOperationState.CommandMode)
            {
                return;
            }
            if (Lock())
            {
                this.Write('i', (uint)rawValue);
                Unlock();
            }
        }
        public void SetHeatFluxSensor2(int rawValue)
        {
            if (DeviceState != SemDeviceOperationState.CommandMode)
            {
                return;
            }
            if (Lock())
            {
                this.Write('j', (uint)rawValue);
                Unlock();
            }
        }
        public void SetHeatFluxThermistor(int rawValue)
        {
            if (DeviceState != SemDeviceOperationState.CommandMode)
            {
                return;
            }
            if (Lock())
            {
                this.Write('k', (uint)rawValue);
                Unlock();
            }
        }
        public void SetGalvanicSkinResistance(int rawValue)
        {
            if (DeviceState != SemDeviceOperationState.CommandMode)
            {
                return;
            }
            if (Lock())
            {
                this.Write('g', (uint)rawValue);
                Unlock();
            }
        }
        /// <summary>
        /// tempValue is sent as given under the 's' tag, with the same unchecked uint cast.
        /// </summary>
        public void SetGribokInputTemperature(int tempValue)
        {
            if (DeviceState != SemDeviceOperationState.CommandMode)
            {
                return;
            }
            if (Lock())
            {
                this.Write('s', (uint)tempValue);
                Unlock();
            }
        }
        #endregion
        /// <summary>
        /// Only valid for request types with at most one expected reply according to reportTable;
        /// multi-reply types must use GetOperatingModeArray or this method throws.
        /// </summary>
        public int? GetOperatingMode(SemOperatingModeType requestType)
        {
            // Request types missing from reportTable count as 0 expected replies and are allowed
            // through. Only a table entry above 1 throws.
            if ((reportTable.ContainsKey(requestType) ? reportTable[requestType] : 0) > 1)
            {
                throw new InvalidOperationException("Operation not supported, for multiple responses; kindly use array returned function instead");
            }
            int[] response = GetOperatingModeArray(requestType);
            // Anything other than exactly one reply, including none, gives null, and the firmware
            // fields below stay unchanged.
            if (response == null || response.Length != 1)
            {
                return null;
            }

            // Version reports also update Firmware as a side effect, so reading them is part of
            // session setup, not just a query.
            switch (requestType)
            {
                case SemOperatingModeType.ReportSoftwareRelease:
                    {
                        // Major releases below 7 also receive a synchronisation message, and
                        // m_lastSyncCounter is cleared to -1.
                        Firmware.MajorRelease = response[0];
                        if (Firmware.MajorRelease.HasValue)
                        {
                            // Major releases below 7 are sent a synchronisation message, and m_lastSyncCounter is
                            // set to -1.
                            if (Firmware.MajorRelease.Value < 7)
                            {
                                SetOperatingMode(SemOperatingModeType.SendSynchronisationMessage);
                                m_lastSyncCounter = -1;
                            }
                        }
                        break;
                    }
                case SemOperatingModeType.ReportSoftwareBuild:
                    Firmware.MinorBuild = response[0];
                    break;
                default:
                    break;
            }
            return response[0];
        }

        /// <summary>
        /// Automatic mode returns every reply as an array; callers treat null as no answer.
        /// </summary>
        public int[] GetOperatingModeArray(SemOperatingModeType requestType)
        {
            return RequestOperatingMode(requestType, RequestOperatingModeModel.Automatic);
        }
        /// <summary>
        /// Uses the None model and discards the return value, so no reply is read.
        /// </summary>
        public void SetOperatingMode(SemOperatingModeType opMode)
        {
            RequestOperatingMode(opMode, RequestOperatingModeModel.None);
        }        
    }
}
