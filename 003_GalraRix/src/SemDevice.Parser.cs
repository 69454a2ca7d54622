/*
 * Turns raw bytes from a SEM device into decoded messages, events and log output. If the radio
 * protocol is on, the bytes go to the radio parser; otherwise the method below scans them itself.
 * That scan first puts any incomplete tail saved from the previous call in front of the new bytes.
 * It then walks the bytes one position at a time, handling text meta messages, runs of invalid
 * bytes and binary messages taken from m_messagePool, and it saves a new incomplete tail for the
 * next call. Multi-part values are built up in message fields across calls until their closing
 * part arrives, while passThroughStart tracks which input bytes have already been handed to
 * LogSensorData. The On and Handle methods after it build event arguments and raise the matching
 * events, and some of them also update the session clock or the summary data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using MelbeLio;
using ad = eqo.ad;

namespace GalraRix
{
    public sealed partial class SemDevice
    {
        /// <summary>
        /// Parses SEM Protocol data extracting valid SEM Device messages out, or radio protocol structures based on whether radio protocol is supported.
        /// An incomplete message at the end of the buffer is held back and joined with the next buffer.
        /// </summary>
        /// <param name="data">The data buffer to parse, as an encoding radio data or encapsulated SEM data.</param>
        /// <param name="offset">The offset to the first byte of data that can be parsed.</param>
        /// <param name="count">The length of the data to parse.</param>
        private void ParseReceivedData(byte[] data, int offset, int count)
        {
            // Radio data goes straight to radioProtocolParser. The receive tick is updated so that the time since
            // data last arrived is measured from this call.
            if (IsRadioProtocolEnabled)
            {
                radioProtocolParser.Parse(data, offset, count, OnSemRadioProtocolEvent);
                m_lastParseTick = Environment.TickCount;
            }
            else
            {
                // Read once per call, so a whole buffer is handled with a single compression
                // setting even if LogOutput changes during parsing.
                bool useCompression;
                // passThroughStart is the first input byte not yet given to LogSensorData; each
                // flush writes the bytes from passThroughStart up to index and then moves
                // passThroughStart to index.
                int passThroughStart;
                byte[] dst_buffer;
                // invalidStart is -1 while no run of invalid bytes is open; otherwise it is the
                // position of the first invalid byte in the current run.
                int invalidStart;
                int index;

                // The compression setting is read once under the file_lock lock and used for the whole
                // buffer. A change made during parsing takes effect on the next call.
                lock (file_lock)
                {
                    // With no LogOutput the null-conditional yields null and compression is
                    // treated as off.
                    useCompression = LogOutput?.UseCompression ?? false;
                }

                // dst_buffer is the caller's array unless a saved tail forces a copy into
                // m_joinedBuffer; every read below, and the snapshot check at the end, uses
                // dst_buffer together with the offset and count that go with it.
                dst_buffer = data;

                // A partial message held back by the previous call comes first. The saved bytes
                // from m_partialMessage go at the front of m_joinedBuffer and the new data follows, so parsing restarts at
                // offset 0. For example, 2 saved bytes plus 10 new ones give count = 12. m_joinedBuffer must
                // have room for m_partialMessageLength + count bytes.
                if (m_partialMessageLength > 0)
                {
                    // carryOver is computed before count is overwritten, because the copy of the
                    // new data below still needs the original count.
                    int carryOver = (count + m_partialMessageLength);

                    dst_buffer = m_joinedBuffer;
                    Buffer.BlockCopy(m_partialMessage, 0, dst_buffer, 0, m_partialMessageLength);
                    Buffer.BlockCopy(data, offset, dst_buffer, m_partialMessageLength, count);
                    // offset becomes 0 because dst_buffer now starts with the saved bytes; end,
                    // computed further down, then covers saved and new bytes together.
                    offset = 0;
                    count = carryOver;
                }

                // The saved length is cleared only after its bytes have been copied. It stays 0
                // unless the loop below holds back a new tail, so a buffer that ends on a message
                // boundary leaves nothing for the next call.
                m_partialMessageLength = 0;
                invalidStart = -1;
                // Pass-through logging starts at the first parsable byte, which after a join is
                // the first saved byte, so the replayed tail is logged now and was not logged by
                // the previous call.
                passThroughStart = offset;

                if (IsConnectionStatic)
                {
                    invalidStart = -1;
                }

                // flushSavedData starts true so that log_queue is drained before the first valid
                // message of every call; the flush block itself decides whether later messages in
                // the same call flush again.
                bool flushSavedData = true;
                // end is exclusive: the valid positions are offset up to end - 1.
                int end = offset + count;

                // When ParseBufferCheckEnabled is set, the input is copied before parsing so that the comparison after
                // the loop can tell whether dst_buffer changed while this call was running.
                if (ParseBufferCheckEnabled)
                {
                    m_parseBuffer.Clear(count);
                    // The snapshot is stored from position 0, so snapshot position compareIndex -
                    // offset lines up with dst_buffer position compareIndex in the check after the
                    // loop.
                    m_parseBuffer.AddRange(dst_buffer, offset, count);
                }

                // Bootloader detection only runs on a wired connection, and only until m_flag15 is set.
                // Only short chunks (40 bytes or fewer) are read as ASCII text. Text is collected
                // until at least 25 characters are present, then checked once and discarded. A
                // signature split across that 25-character boundary is not matched.
                if (!m_flag15 && IsConnectionWired)
                {
                    if (count <= 40)
                    {
                        string text;

                        // Encoding.ASCII turns bytes above 0x7F into '?', so binary bytes in a
                        // short chunk are turned into text without an exception.
                        text = Encoding.ASCII.GetString(dst_buffer, offset, count);
                        _sbBLValidator.Append(text);
                        if (_sbBLValidator.Length >= 25)
                        {
                            string str = _sbBLValidator.ToString();
                            DeviceHardwareType? deviceHardwareType = null;

                            // The hardware markers are tried in turn and the first one that
                            // matches decides the type, so at most one hardware type is picked
                            // from each 25-character block.
                            if (str.Contains(ad.amv(-1462840646)))
                            {
                                deviceHardwareType = DeviceHardwareType.EQ02;
                            }
                            else if (str.Contains(ad.amv(-1462840654)))
                            {
                                deviceHardwareType =
                                    DeviceHardwareType.EQ02_GiantGecko;
                            }
                            else if (str.Contains(ad.amv(-1462840758)))
                            {
                                deviceHardwareType = DeviceHardwareType.EQ02_Atmel;
                            }
                            // Bootloader mode needs both a hardware-type match and the second
                            // marker in the same collected text. The hardware type found is stored
                            // in m_sensorTypeId before the connection state changes to Bootloader.
                            if (deviceHardwareType.HasValue)
                            {
                                if (str.Contains((ad.amv(-1462840766))))
                                {
                                    m_flag15 = true;
                                    m_sensorTypeId = (byte) deviceHardwareType.Value;
                                    // m_flag15 is set before the state change is raised, so later
                                    // buffers skip this text check.
                                    onDeviceConnectionStateChanged(SemDeviceConnectionState.Bootloader);
                                }
                            }
                            _sbBLValidator.Clear();
                        }
                    }
                }

                // index normally moves one byte at a time. After a meta message or a binary
                // message it is pushed to that message's last byte, so the loop's ++index lands on
                // the next message.
                for (index = offset; index < end; ++index)
                {
                    // If we don't have the full message, save it off, don't parse it, save off any previous data
                    //    that was saved.
                    if ((dst_buffer[index] == 0x62 && index + 3 >= end) ||
                        (index + 2 >= end) ||
                        (dst_buffer[index] == 0x56 && dst_buffer[index + 1] == 0x49 && dst_buffer[index + 2] == 0x3A &&
                         index + 9 >= end) || // VI:
                        (dst_buffer[index] == 0x45 && dst_buffer[index + 1] == 0x56 && dst_buffer[index + 2] == 0x3A &&
                         index + 25 >= end) || // EV:
                        (dst_buffer[index] == 0x44 && dst_buffer[index + 1] == 0x54 && dst_buffer[index + 2] == 0x3A &&
                         index + 25 >= end) || // DT:
                        (dst_buffer[index] == 0x53 && dst_buffer[index + 1] == 0x59 && dst_buffer[index + 2] == 0x3A &&
                         index + 25 >= end) || // SY:
                        (dst_buffer[index] == 0x41 && dst_buffer[index + 1] == 0x4E && dst_buffer[index + 2] == 0x3A &&
                         index + SemUtility.FindLengthOfHdpMetaMessage(dst_buffer, index, end) >= end)) 
                    {
                        // Bytes before the held-back tail are logged now. The tail itself is
                        // logged by the next call after it has been joined, so the log stays in
                        // input order.
                        if (passThroughStart < index)
                        {
                            LogSensorData(dst_buffer, passThroughStart, index - passThroughStart);
                            passThroughStart = index;
                        }

                        // Everything from index to end is saved. For example, end = 20 and index =
                        // 15 save 5 bytes into m_partialMessage.
                        m_partialMessageLength = end - index;
                        Buffer.BlockCopy(dst_buffer, index, m_partialMessage, 0, m_partialMessageLength);
                        break;
                    }

                    // A non-null result is a text meta message starting at index, and its Length
                    // is the number of bytes it covers; null means this position is tested as a
                    // binary message instead.
                    string metamessage = SemUtility.GetMetaMessage(dst_buffer, index, end);
                    if (metamessage != null)
                    {
                        // Prefixes are matched with IndexOf(...) == 0, so a prefix counts only at
                        // the very start of the text. The firmware fields come from fixed
                        // positions, two characters at 3 and four at 6; if either is not a number,
                        // Firmware keeps its earlier values.
                        if (metamessage.IndexOf(ad.amv(-1462840749)) == 0)
                        {
                            int result1;
                            int result2;

                            if (int.TryParse(metamessage.Substring(3, 2), out result1) &&
                                int.TryParse(metamessage.Substring(6, 4), out result2))
                            {
                                Firmware.MajorRelease = result1;
                                Firmware.MinorBuild = result2;
                            }
                        }
                        else if (metamessage.IndexOf(ad.amv(-1462840727)) == 0)
                        {
                            // Pending pass-through bytes before this meta message are written
                            // before it is handled, so they reach the log ahead of anything
                            // written during its handling.
                            if (passThroughStart < index)
                            {
                                LogSensorData(dst_buffer, passThroughStart, index - passThroughStart);
                                passThroughStart = index;
                            }

                            // Body-cap data is decoded only on a static connection; on other
                            // connections the meta message is just stepped over.
                            if (IsConnectionStatic)
                            {
                                ProcessBodyCapData(BodyCapDataMerger.DecodeMetaData(metamessage), SessionInformation.CurrentTime);
                            }
                        }
                        else if (metamessage.IndexOf(ad.amv(-1462840705)) == 0)
                        {
                            if (passThroughStart < index)
                            {
                                LogSensorData(dst_buffer, passThroughStart, index - passThroughStart);
                                passThroughStart = index;
                            }

                            if (IsConnectionStatic)
                            {
                                // On a static connection the parser state is cleared before the
                                // new session is started from the date stamp.
                                clearParserState();
                                cte?.ResetAll(m_hsiPredictionMinutes, HSIStateFlags.NewSession, HSICorePillFilterId);
                            }

                            // Any exception ends this block quietly. The steps after the one that
                            // threw are skipped, no date-stamp event is raised in that case, and
                            // the loop still moves past the meta message.
                            try
                            {
                                DateTime utc;

                                // The date is parsed from character 3 onward.
                                utc = ParseDateStamp(metamessage, 3);
                                // The session clock is reset before the estimator reset, the log
                                // line and the event, so all of them see the new session time.
                                SessionInformation.Reset(utc);
                                cte?.ResetAll(m_hsiPredictionMinutes, HSIStateFlags.NewSession, HSICorePillFilterId);
                                LogStateDataOut(ad.amv(-1462840715) + utc.ToString(ad.amv(-1462838745)), true);
                                DebugOutputFilter.Log(DebugOutputFilter.SemDeviceGeneral,
                                    (ad.amv(-1462840812)) + utc.ToString(ad.amv(-1462838745)));
                                OnDateStampMetaMessage(utc);
                            }
                            catch
                            {
                            }
                        }
                        else if (metamessage.IndexOf(ad.amv(-1462840772)) == 0 ||
                                 metamessage.IndexOf(ad.amv(-1462840782)) == 0)
                        {
                            if (passThroughStart < index)
                            {
                                LogSensorData(dst_buffer, passThroughStart, index - passThroughStart);
                                passThroughStart = index;
                            }

                            try
                            {
                                // Both marker prefixes share this parsing. Which prefix matched
                                // decides the marker type: the first prefix gives Slot1 and the
                                // second gives DateTime.
                                DateTime utc = ParseDateStamp(metamessage, 3);
                                DebugOutputFilter.Log(DebugOutputFilter.SemDeviceGeneral,
                                    (ad.amv(-1462840376)) + utc.ToString(ad.amv(-1462838745)));
                                OnEventMarker(utc,
                                    metamessage.IndexOf(ad.amv(-1462840772)) == 0
                                        ? SemEventMarkerEventArgs.Type.Slot1
                                        : SemEventMarkerEventArgs.Type.DateTime);
                            }
                            catch
                            {
                            }
                        }
                        else if (metamessage.IndexOf(ad.amv(-1462840339)) == 0)
                        {
                            if (passThroughStart < index)
                            {
                                LogSensorData(dst_buffer, passThroughStart, index - passThroughStart);
                                passThroughStart = index;
                            }

                            // An exception thrown while decoding or handling HDP data is swallowed
                            // here, so parsing goes on with the next message.
                            try
                            {
                                OnHdpAncillaryData(metamessage);
                            }
                            catch
                            {
                            }
                        }

                        // This moves index to the meta message's last byte. For example, a
                        // 12-character message at index 40 leaves index at 51, and ++index then
                        // moves to 52.
                        index += metamessage.Length - 1;

                        // On a shared connection the pass-through start moves up to index, so the
                        // meta message bytes before that point are not passed to LogSensorData.
                        if (IsConnectionShared)
                        {
                            passThroughStart = index;
                        }
                    }
                    else if (!SemUtility.IsValidMessage(dst_buffer, index)) // if not a valid message then not expected, mark error, continue parsing.
                    {
                        // Only the first invalid byte of a run is recorded. Later invalid bytes
                        // leave invalidStart unchanged, so a run of unreadable bytes is reported
                        // once, as a range, when the next valid message or the end of the buffer
                        // closes it.
                        if (invalidStart == -1)
                        {
                            invalidStart = index;
                        }
                    }
                    else 
                    {
                        if (invalidStart >= 0)
                        {
                            // The range is inclusive. For example, invalid bytes at 5, 6 and 7
                            // followed by a valid message at 8 are reported as 5 to 7.
                            OnUnparsedData(dst_buffer, invalidStart, index - 1);
                            invalidStart = -1;
                        }

                        // Before the first valid message is forwarded, all data waiting in log_queue is
                        // written to LogOutput so that it comes out in order ahead of this buffer.
                        // Each buffer is returned to memoryPool after it is written. A queued buffer that
                        // starts with "DT:" sets m_inMeasurement. Unless high-resolution session timing is
                        // used, this stops later flushes in this call.
                        if (flushSavedData)
                        {
                            lock (file_lock)
                            {
                                if (LogOutput != null)
                                {
                                    if (log_queue.Count > 0)
                                    {
                                        while (log_queue.Count > 0)
                                        {
                                            MemoryBuffer memoryBuffer = log_queue.Dequeue();

                                            if (memoryBuffer.Count > 3 && 
                                                memoryBuffer[0] == (byte)'D' && 
                                                memoryBuffer[1] == (byte)'T' && 
                                                memoryBuffer[2] == (byte)':')
                                            {
                                                m_inMeasurement = true;
                                            }

                                            LogSensorData(memoryBuffer.GetBuffer(), 0, memoryBuffer.Count);
                                            memoryPool.Release(memoryBuffer);
                                        }
                                    }

                                    // Inside the same lock, right after the queued buffers, this
                                    // buffer's pending bytes up to the current message are
                                    // written, so queued data and live data cannot be interleaved
                                    // in the log.
                                    if (passThroughStart < index)
                                    {
                                        LogSensorData(dst_buffer, passThroughStart, index - passThroughStart);
                                        passThroughStart = index;
                                    }

                                    // With high-resolution session timing flushSavedData stays
                                    // true, so the queue is drained before every valid message.
                                    // Otherwise it becomes false once m_inMeasurement is set, and
                                    // the rest of this call skips the flush.
                                    if (!LogOutput.UseHighResolutionSessionTiming)
                                    {
                                        flushSavedData = !m_inMeasurement;
                                    }
                                }
                            }
                        }


                        // Messages come from the m_messagePool pool. Any message kept in a field sets
                        // releaseMessage to false. Whoever later takes it out of that field must
                        // return it with FlagFreeItem, or the pool is never refilled.
                        SemMessage message = m_messagePool.GetFreeItem();
                        // The message is decoded from the bytes at index and stamped with the
                        // current session time, so the session clock at this point is the
                        // message's time.
                        message.InitMessage(dst_buffer, index, SessionInformation.CurrentTime);

                        bool releaseMessage = true;
                        // The raw-message event is raised for every valid message before
                        // type-specific handling, and before the message can be returned to the
                        // pool.
                        OnRawMessage(message);
                        // In this branch only valid binary messages refresh m_lastParseTick; meta
                        // messages and invalid bytes do not.
                        m_lastParseTick = Environment.TickCount;
                        switch (message.Message)
                        {
                            case SemMessageType.PrimaryECG:
                                // Signal reception of data.
                                SetFullDisclosureTelemetry(true);

                                if (summaryData != null)
                                {
                                    summaryData.DisclosureMode = SemDataDisclosureMode.Full;
                                }

                                // With compression on, pending bytes are written and then
                                // passThroughStart skips this message's 3 bytes, so sample
                                // messages stay out of the pass-through log. For example,
                                // passThroughStart = 90 and index = 100 write bytes 90 to 99 and
                                // set passThroughStart to 103.
                                if (useCompression)
                                {
                                    if (passThroughStart < index)
                                    {
                                        LogSensorData(dst_buffer, passThroughStart, index - passThroughStart);
                                        passThroughStart = index;
                                    }

                                    passThroughStart += 3;
                                }

                                // Each primary ECG message adds 3.90625 to TimerECG, so 256
                                // messages add 1000.
                                SessionInformation.TimerECG += 3.90625;

                                // The primary ECG message is held and only released when a
                                // secondary message pairs with it in HandleECGMessage. A secondary message with
                                // no held primary is passed on alone without pairing.
                                if (this.m_primaryECGMessage != null)
                                {
                                    // A primary that is still held because no secondary came is
                                    // returned and replaced, so the next secondary is paired with
                                    // the newest primary only.
                                    m_messagePool.FlagFreeItem(this.m_primaryECGMessage);
                                }

                                this.m_primaryECGMessage = message;
                                releaseMessage = false;
                                break;
                            case SemMessageType.SecondaryECG:
                                // Signal reception of data.
                                SetFullDisclosureTelemetry(true);

                                if (summaryData != null)
                                {
                                    summaryData.DisclosureMode = SemDataDisclosureMode.Full;
                                }

                                if (useCompression)
                                {
                                    if (passThroughStart < index)
                                    {
                                        LogSensorData(dst_buffer, passThroughStart, index - passThroughStart);
                                        passThroughStart = index;
                                    }

                                    passThroughStart += 3;
                                }

                                // After pairing, the primary goes back to the pool here; the
                                // secondary is released at the end of the loop body because
                                // releaseMessage is still true.
                                if (this.m_primaryECGMessage != null)
                                {
                                    HandleECGMessage(this.m_primaryECGMessage, message);
                                    m_messagePool.FlagFreeItem(this.m_primaryECGMessage);
                                    this.m_primaryECGMessage = null;
                                }
                                break;
                            case SemMessageType.AccelerometerVerticalAxis:
                                if (useCompression)
                                {
                                    if (passThroughStart < index)
                                    {
                                        LogSensorData(dst_buffer, passThroughStart, index - passThroughStart);
                                        passThroughStart = index;
                                    }
                                    passThroughStart += 3;
                                }

                                // A vertical message that is still held is replaced by the newer
                                // one, so an accelerometer sample always uses the latest vertical
                                // reading.
                                if (this.m_accelerometerVerticalMessage != null)
                                {
                                    m_messagePool.FlagFreeItem(this.m_accelerometerVerticalMessage);
                                }

                                this.m_accelerometerVerticalMessage = message;
                                releaseMessage = false;

                                // Each vertical accelerometer message adds 39.0625, ten times the
                                // ECG step, so 25.6 messages add 1000. m_accelerometerMessageCount counts these messages
                                // until the next synchronisation counter.
                                SessionInformation.TimerACC += 39.0625;

                                SetFullDisclosureTelemetry(true);

                                if (summaryData != null)
                                {
                                    summaryData.DisclosureMode = SemDataDisclosureMode.Full;
                                }

                                m_accelerometerMessageCount++;
                                break;
                            case SemMessageType.AccelerometerLateralAxis:
                                if (useCompression)
                                {
                                    if (passThroughStart < index)
                                    {
                                        LogSensorData(dst_buffer, passThroughStart, index - passThroughStart);
                                        passThroughStart = index;
                                    }

                                    passThroughStart += 3;
                                }

                                if (this.m_accelerometerLateralMessage != null)
                                {
                                    m_messagePool.FlagFreeItem(this.m_accelerometerLateralMessage);
                                }

                                this.m_accelerometerLateralMessage = message;
                                releaseMessage = false;
                                break;
                            case SemMessageType.AccelerometerLongitudinalAxis:
                                if (useCompression)
                                {
                                    if (passThroughStart < index)
                                    {
                                        LogSensorData(dst_buffer, passThroughStart, index - passThroughStart);
                                        passThroughStart = index;
                                    }

                                    passThroughStart += 3;
                                }

                                // The longitudinal axis completes an accelerometer sample only
                                // when vertical and lateral are both held. All three are then
                                // released, and a longitudinal message that arrives without both
                                // is dropped with no sample.
                                if (m_accelerometerVerticalMessage != null && m_accelerometerLateralMessage != null)
                                {
                                    HandleAccelerometerMessage(m_accelerometerVerticalMessage, m_accelerometerLateralMessage, message);
                                    m_messagePool.FlagFreeItem(this.m_accelerometerVerticalMessage);
                                    m_messagePool.FlagFreeItem(this.m_accelerometerLateralMessage);
                                    this.m_accelerometerVerticalMessage = (this.m_accelerometerLateralMessage = null);
                                }

                                break;
                            case SemMessageType.BeltSensorRespiration:
                                if (useCompression)
                                {
                                    if (passThroughStart < index)
                                    {
                                        LogSensorData(dst_buffer, passThroughStart, index - passThroughStart);
                                        passThroughStart = index;
                                    }

                                    passThroughStart += 3;
                                }

                                // Belt samples are logged like the other sample types when
                                // compression is on, but unlike them they are handled at once and
                                // not held.
                                HandleBeltSensorSampleMessage(message);
                                break;
                            case SemMessageType.ImpedanceRespiration:
                                HandleImpedanceRespirationMessage(message);
                                break;
                            case SemMessageType.SkinTemperature:
                                HandleSkinTemperatureMessage(message);
                                break;
                            case SemMessageType.RRInterval:
                                HandleRRIntervalMessage(message);
                                break;
                            case SemMessageType.HeartRate:
                                HandleHeartRateMessage(message);
                                break;
                            case SemMessageType.EDRRespirationRate:
                            case SemMessageType.ImpedanceRespirationRate:
                            case SemMessageType.BeltRespirationRate:
                                HandleRespirationRateMessage(message);
                                break;
                            case SemMessageType.ECGSignalQuality:
                            case SemMessageType.HeartRateConfidence:
                            case SemMessageType.BeltRespirationSignalQuality:
                            case SemMessageType.EDRSignalQuality:
                            case SemMessageType.BreathingRateConfidence:
                            case SemMessageType.PhysiologicalWelfareIndexConfidence:
                            case SemMessageType.ImpedanceRespirationSignalQuality:
                                HandleSignalQualityConfidenceMessage(message);
                                break;
                            case SemMessageType.BatteryVoltage:
                                HandleBatteryVoltageMessage(message);
                                break;
                            case SemMessageType.Fault:
                                HandleFaultMessage(message);
                                break;
                            case SemMessageType.Indication:
                            case SemMessageType.IndicationClear:
                                ProcessIndicationMessages(message);
                                break;
                            case SemMessageType.CorePillSerialNumber:
                                // A new serial number starts a fresh pairing. Held core and dermal
                                // patch first parts from before it are released, so they cannot be
                                // combined with this serial.
                                if (m_corePillSerialNumberMessage != null)
                                {
                                    m_messagePool.FlagFreeItem(this.m_corePillSerialNumberMessage);
                                }

                                this.m_corePillSerialNumberMessage = message;
                                if (this.m_coreTemperatureMessage != null)
                                {
                                    m_messagePool.FlagFreeItem(this.m_coreTemperatureMessage);
                                    this.m_coreTemperatureMessage = null;
                                }

                                if (this.m_dermalPatchTemperatureMessage != null)
                                {
                                    m_messagePool.FlagFreeItem(this.m_dermalPatchTemperatureMessage);
                                    this.m_dermalPatchTemperatureMessage = null;
                                }

                                releaseMessage = false;
                                break;
                            case SemMessageType.CoreTemperature:
                                // A Data value of 2048 or more is held as the first part of a
                                // two-part value, and a value below 2048 completes it. For
                                // example, 2050 is held and a following 100 produces the reading,
                                // provided a serial number is also held.
                                if (message.Data >= 2048)
                                {
                                    if (this.m_coreTemperatureMessage != null)
                                    {
                                        m_messagePool.FlagFreeItem(this.m_coreTemperatureMessage);
                                    }

                                    this.m_coreTemperatureMessage = message;
                                    releaseMessage = false;
                                }
                                else if (m_coreTemperatureMessage != null && m_corePillSerialNumberMessage != null)
                                {
                                    // The serial number is released along with the first part, so
                                    // each core temperature reading needs a new serial number
                                    // message before it.
                                    HandleCorePillTemperatureMessage(this.m_corePillSerialNumberMessage, this.m_coreTemperatureMessage, message);
                                    m_messagePool.FlagFreeItem(this.m_corePillSerialNumberMessage);
                                    m_messagePool.FlagFreeItem(this.m_coreTemperatureMessage);
                                    this.m_corePillSerialNumberMessage = (this.m_coreTemperatureMessage = null);
                                }

                                break;
                            case SemMessageType.SensorIdLSB:
                                if (this.m_sensorIdLSBMessage != null)
                                {
                                    m_messagePool.FlagFreeItem(this.m_sensorIdLSBMessage);
                                }

                                this.m_sensorIdLSBMessage = message;
                                releaseMessage = false;
                                break;
                            case SemMessageType.SensorIdMSB:
                                if (this.m_sensorIdLSBMessage != null)
                                {
                                    // The type information message may be null here and is passed
                                    // as it is. It is released after every MSB message, whether or
                                    // not an LSB was held.
                                    ProcessSensorIdentificationMessage(message, this.m_sensorIdLSBMessage, this.m_sensorTypeInformationMessage);
                                    m_messagePool.FlagFreeItem(this.m_sensorIdLSBMessage);
                                    this.m_sensorIdLSBMessage = null;
                                }

                                if (this.m_sensorTypeInformationMessage != null)
                                {
                                    m_messagePool.FlagFreeItem(this.m_sensorTypeInformationMessage);
                                    this.m_sensorTypeInformationMessage = null;
                                }

                                break;
                            case SemMessageType.ReportConfiguration:
                                ProcessConfigurationResponse(message);
                                break;
                            case SemMessageType.ExtendedMessage:
                                switch (message.SubMessage)
                                {
                                    case SemMessageSubType.OperationModeComplete:
                                        ProcessOperationModeResponse(message);
                                        break;
                                    case SemMessageSubType.SensorTypeInformation:
                                        if (this.m_sensorTypeInformationMessage != null)
                                        {
                                            m_messagePool.FlagFreeItem(this.m_sensorTypeInformationMessage);
                                        }

                                        // The message is kept so that the next SensorIdMSB can
                                        // pass it to ProcessSensorIdentificationMessage.
                                        this.m_sensorTypeInformationMessage = message;
                                        // The SensorTypeInformation word is split into three
                                        // fields. Bits 6 to 11 go to m_sensorTypeId, bits 1 to 5 go to m_sensorTypeVariantId, and
                                        // m_sensorTypeVariantSafeFlag is true when bit 0 is clear. For example, Data =
                                        // 0x0083 gives m_sensorTypeId = 2, m_sensorTypeVariantId = 1 and m_sensorTypeVariantSafeFlag = false.
                                        this.m_sensorTypeId = (byte) ((message.Data >> 6) & 0x3F);
                                        this.m_sensorTypeVariantId = (byte) ((message.Data & 0x003E) >> 1);
                                        this.m_sensorTypeVariantSafeFlag = (message.Data & 0x0001) == 0;
                                        releaseMessage = false;
                                        break;
                                    case SemMessageSubType.SpO2Value:
                                        ProcessSpO2Message(message);
                                        break;
                                    case SemMessageSubType.NoninDerivedHR:
                                        ProcessNoninHeartRateMessage(message);
                                        break;
                                    case SemMessageSubType.BTOverflowTimeLSB:
                                        releaseMessage = false;
                                        // releaseMessage is cleared before the swap because the
                                        // LSB is always kept until an MSB arrives.
                                        if (this.m_btOverflowTimeLSBMessage != null)
                                        {
                                            m_messagePool.FlagFreeItem(this.m_btOverflowTimeLSBMessage);
                                        }

                                        this.m_btOverflowTimeLSBMessage = message;
                                        break;
                                    case SemMessageSubType.BTOverflowTimeMSB:
                                        // An MSB with no held LSB is dropped, and the message is
                                        // returned to the pool at the end of the loop body.
                                        if (this.m_btOverflowTimeLSBMessage == null)
                                        {
                                            break;
                                        }

                                        ProcessSerialOverflowMessage(this.m_btOverflowTimeLSBMessage, message);
                                        m_messagePool.FlagFreeItem(this.m_btOverflowTimeLSBMessage);
                                        this.m_btOverflowTimeLSBMessage = null;
                                        break;
                                    case SemMessageSubType.SynchronisationTimeCounter:
                                        // A synchronisation counter with no vertical accelerometer
                                        // messages since the previous counter switches telemetry
                                        // to partial disclosure. The count is then reset, so each
                                        // interval between counters is judged on its own.
                                        if (this.m_accelerometerMessageCount == 0)
                                        {
                                            SetFullDisclosureTelemetry(false);
                                            if (summaryData != null)
                                            {
                                                summaryData.DisclosureMode = SemDataDisclosureMode.Partial;
                                            }
                                        }

                                        this.m_accelerometerMessageCount = 0;
                                        ProcessSyncrhonisationTimerMessage(message);
                                        break;
                                    case SemMessageSubType.PredictedCoreTemperature:
                                        // Same two-part rule as core temperature: 2048 or more is
                                        // held, and a smaller value completes it only if a first
                                        // part is held; otherwise the second part is dropped.
                                        if (message.Data >= 2048)
                                        {
                                            if (this.m_predictedCoreTemperatureMessage != null)
                                            {
                                                m_messagePool.FlagFreeItem(this.m_predictedCoreTemperatureMessage);
                                            }

                                            this.m_predictedCoreTemperatureMessage = message;
                                            releaseMessage = false;
                                            break;
                                        }

                                        if (this.m_predictedCoreTemperatureMessage == null)
                                        {
                                            break;
                                        }

                                        ProcessPredictedCoreTemperatureMessage(this.m_predictedCoreTemperatureMessage, message);
                                        m_messagePool.FlagFreeItem(this.m_predictedCoreTemperatureMessage);
                                        this.m_predictedCoreTemperatureMessage = null;
                                        break;
                                    case SemMessageSubType.CoreTemperatureEstimate:
                                        if (message.Data >= 2048)
                                        {
                                            if (this.m_coreTemperatureEstimateMessage != null)
                                            {
                                                m_messagePool.FlagFreeItem(this.m_coreTemperatureEstimateMessage);
                                            }

                                            this.m_coreTemperatureEstimateMessage = message;
                                            releaseMessage = false;
                                            break;
                                        }

                                        if (this.m_coreTemperatureEstimateMessage == null)
                                        {
                                            break;
                                        }

                                        ProcessCoreTemperatureEstimateMessage(this.m_coreTemperatureEstimateMessage, message);
                                        m_messagePool.FlagFreeItem(this.m_coreTemperatureEstimateMessage);
                                        this.m_coreTemperatureEstimateMessage = null;
                                        break;
                                    case SemMessageSubType.StepCount:
                                        if (message.Data >= 2048)
                                        {
                                            if (this.m_stepCountMessage != null)
                                            {
                                                m_messagePool.FlagFreeItem(this.m_stepCountMessage);
                                            }

                                            this.m_stepCountMessage = message;
                                            releaseMessage = false;
                                            break;
                                        }

                                        if (this.m_stepCountMessage == null)
                                        {
                                            break;
                                        }

                                        ProcessStepCountMessage(this.m_stepCountMessage, message);
                                        m_messagePool.FlagFreeItem(this.m_stepCountMessage);
                                        this.m_stepCountMessage = null;
                                        break;
                                    case SemMessageSubType.PhysiologicalStrainIndex:
                                        ProcessPhysiologicalStrainIndexMessage(message);
                                        break;
                                    case SemMessageSubType.EstimatedPSI:
                                        ProcessEstimatedPhysiologicalStrainIndexMessage(message);
                                        break;
                                    case SemMessageSubType.ActivityCountZeroCrossing:
                                    case SemMessageSubType.ActivityCountIntegration:
                                    case SemMessageSubType.ActivityCountTimeAbove:
                                        ProcessActivityCountMessage(message);
                                        break;
                                    case SemMessageSubType.SPO2Pleth:
                                        if (message.Data >= 2048)
                                        {
                                            if (this.m_spo2PlethMessage != null)
                                            {
                                                m_messagePool.FlagFreeItem(this.m_spo2PlethMessage);
                                            }

                                            this.m_spo2PlethMessage = message;
                                            releaseMessage = false;
                                            break;
                                        }

                                        if (this.m_spo2PlethMessage == null)
                                        {
                                            break;
                                        }

                                        // Pleth pairs use the same two-part rule; the completing
                                        // message is released at the end of the loop body.
                                        HandlePlethMessage(this.m_spo2PlethMessage, message);
                                        m_messagePool.FlagFreeItem(this.m_spo2PlethMessage);
                                        this.m_spo2PlethMessage = null;
                                        break;
                                    case SemMessageSubType.FastAccelerometerVertical:
                                        if (this.m_fastAccelerometerVerticalMessage != null)
                                        {
                                            m_messagePool.FlagFreeItem(this.m_fastAccelerometerVerticalMessage);
                                        }

                                        this.m_fastAccelerometerVerticalMessage = message;
                                        releaseMessage = false;
                                        break;
                                    case SemMessageSubType.FastAccelerometerLateral:
                                        if (this.m_fastAccelerometerLateralMessage != null)
                                        {
                                            m_messagePool.FlagFreeItem(this.m_fastAccelerometerLateralMessage);
                                        }

                                        this.m_fastAccelerometerLateralMessage = message;
                                        releaseMessage = false;
                                        break;
                                    case SemMessageSubType.FastAccelerometerLongitudinal:
                                        // Fast accelerometer samples follow the slow-axis rule:
                                        // longitudinal completes a sample only when vertical and
                                        // lateral are both held.
                                        if (this.m_fastAccelerometerVerticalMessage == null || this.m_fastAccelerometerLateralMessage == null)
                                        {
                                            break;
                                        }

                                        HandleHighResolutionAccelerometerMessage(this.m_fastAccelerometerVerticalMessage, this.m_fastAccelerometerLateralMessage, message);
                                        m_messagePool.FlagFreeItem(this.m_fastAccelerometerVerticalMessage);
                                        m_messagePool.FlagFreeItem(this.m_fastAccelerometerLateralMessage);
                                        this.m_fastAccelerometerVerticalMessage = (this.m_fastAccelerometerLateralMessage = null);
                                        break;
                                    case SemMessageSubType.HeatFluxSensor1:
                                    case SemMessageSubType.HeatFluxSensor2:
                                        ProcessHeatFluxSensor(message);
                                        break;
                                    case SemMessageSubType.ThermistorData:
                                        ProcessThermistorValue(message);
                                        break;
                                    case SemMessageSubType.GalvanicSkinResistance:
                                        ProcessGalvanicSkinResistance(message);
                                        break;
                                    case SemMessageSubType.AltimeterPressureValue:
                                        if (message.Data >= 2048)
                                        {
                                            if (this.m_altimeterPressureMessage != null)
                                            {
                                                m_messagePool.FlagFreeItem(this.m_altimeterPressureMessage);
                                            }

                                            this.m_altimeterPressureMessage = message;
                                            releaseMessage = false;
                                            break;
                                        }

                                        if (this.m_altimeterPressureMessage == null)
                                        {
                                            break;
                                        }

                                        // Altimeter pressure follows the two-part rule, with the
                                        // held first part released after use.
                                        ProcessAltimeterPressure(this.m_altimeterPressureMessage, message);
                                        m_messagePool.FlagFreeItem(this.m_altimeterPressureMessage);
                                        this.m_altimeterPressureMessage = null;
                                        break;
                                    case SemMessageSubType.DermalPatchTemperature:
                                        if (message.Data >= 2048)
                                        {
                                            if (this.m_dermalPatchTemperatureMessage != null)
                                            {
                                                m_messagePool.FlagFreeItem(this.m_dermalPatchTemperatureMessage);
                                            }

                                            this.m_dermalPatchTemperatureMessage = message;
                                            releaseMessage = false;
                                            break;
                                        }

                                        // The dermal patch reading also needs a held core pill
                                        // serial number, and that serial is released with it, just
                                        // as in the core temperature case.
                                        if (this.m_dermalPatchTemperatureMessage == null || this.m_corePillSerialNumberMessage == null)
                                        {
                                            break;
                                        }

                                        HandleDermalPatchTemperatureMessage(this.m_corePillSerialNumberMessage, this.m_dermalPatchTemperatureMessage, message);
                                        m_messagePool.FlagFreeItem(this.m_corePillSerialNumberMessage);
                                        m_messagePool.FlagFreeItem(this.m_dermalPatchTemperatureMessage);
                                        this.m_dermalPatchTemperatureMessage = null;
                                        this.m_corePillSerialNumberMessage = null;
                                        break;
                                    case SemMessageSubType.UnknownSourceTemperature:
                                        if (message.Data >= 2048)
                                        {
                                            if (this.m_unknownSourceTemperatureMessage != null)
                                            {
                                                m_messagePool.FlagFreeItem(this.m_unknownSourceTemperatureMessage);
                                            }

                                            this.m_unknownSourceTemperatureMessage = message;
                                            releaseMessage = false;
                                            break;
                                        }

                                        if (this.m_unknownSourceTemperatureMessage == null)
                                        {
                                            break;
                                        }

                                        // Unknown-source temperatures follow the two-part rule and
                                        // go to ProcessDiagnosticTemps once both parts are
                                        // present.
                                        ProcessDiagnosticTemps(this.m_unknownSourceTemperatureMessage, message);
                                        m_messagePool.FlagFreeItem(this.m_unknownSourceTemperatureMessage);
                                        this.m_unknownSourceTemperatureMessage = null;
                                        break;
                                    case SemMessageSubType.AmbientTemperatureTopThermistor:
                                    case SemMessageSubType.AmbientTemperatureIR:
                                    case SemMessageSubType.AmbientTemperatureBottomThermister:
                                        ProcessAmbientTemperatureValue(message);
                                        break;
                                    case SemMessageSubType.DateTime1HourMinute:
                                        // HourMinute starts a new date. Any held parts are
                                        // released, so the three parts must arrive in the order
                                        // HourMinute, SecondDay, MonthYear.
                                        if (this.m_dateTimeHourMinuteMessage != null)
                                        {
                                            m_messagePool.FlagFreeItem(this.m_dateTimeHourMinuteMessage);
                                        }

                                        if (this.m_dateTimeSecondDayMessage != null)
                                        {
                                            m_messagePool.FlagFreeItem(this.m_dateTimeSecondDayMessage);
                                        }

                                        this.m_dateTimeHourMinuteMessage = message;
                                        this.m_dateTimeSecondDayMessage = null;
                                        releaseMessage = false;
                                        break;
                                    case SemMessageSubType.DateTime2SecondDay:
                                        // A SecondDay with no held HourMinute is dropped, and a
                                        // repeated SecondDay replaces the one already held.
                                        if (this.m_dateTimeHourMinuteMessage == null)
                                        {
                                            break;
                                        }

                                        if (this.m_dateTimeSecondDayMessage != null)
                                        {
                                            m_messagePool.FlagFreeItem(this.m_dateTimeSecondDayMessage);
                                        }

                                        this.m_dateTimeSecondDayMessage = message;
                                        releaseMessage = false;
                                        break;
                                    case SemMessageSubType.DateTime3MonthYear:
                                        // MonthYear completes the date only when both earlier
                                        // parts are held. After use they are released, so the next
                                        // date must start again with HourMinute.
                                        if (this.m_dateTimeHourMinuteMessage == null || this.m_dateTimeSecondDayMessage == null)
                                        {
                                            break;
                                        }

                                        HandleDateTimeMessage(this.m_dateTimeHourMinuteMessage, this.m_dateTimeSecondDayMessage, message);
                                        m_messagePool.FlagFreeItem(this.m_dateTimeHourMinuteMessage);
                                        m_messagePool.FlagFreeItem(this.m_dateTimeSecondDayMessage);
                                        this.m_dateTimeHourMinuteMessage = null;
                                        this.m_dateTimeSecondDayMessage = null;
                                        break;
                                    case SemMessageSubType.ExternalBatteryRawVoltage:
                                        if (this.m_externalBatteryRawVoltageMessage != null)
                                        {
                                            m_messagePool.FlagFreeItem(this.m_externalBatteryRawVoltageMessage);
                                        }

                                        this.m_externalBatteryRawVoltageMessage = message;
                                        releaseMessage = false;
                                        break;
                                    case SemMessageSubType.ExternalBatteryVoltage:
                                        // When a raw voltage is held, it is passed along with the
                                        // voltage and then released; otherwise the voltage is
                                        // handled alone.
                                        if (this.m_externalBatteryRawVoltageMessage != null)
                                        {
                                            HandleExternalBatteryVoltageMessage(message, m_externalBatteryRawVoltageMessage);
                                            m_messagePool.FlagFreeItem(this.m_externalBatteryRawVoltageMessage);
                                            this.m_externalBatteryRawVoltageMessage = null;
                                            break;
                                        }

                                        HandleExternalBatteryVoltageMessage(message);
                                        break;
                                    case SemMessageSubType.ExternalBatteryDetectStatus:
                                        HandleExternalBatteryDetectedStatusMessage(message);
                                        break;
                                    case SemMessageSubType.ThresholdReportingType:
                                        if (this.m_thresholdReportingTypeMessage != null)
                                        {
                                            m_messagePool.FlagFreeItem(this.m_thresholdReportingTypeMessage);
                                        }

                                        this.m_thresholdReportingTypeMessage = message;
                                        releaseMessage = false;
                                        break;
                                    case SemMessageSubType.ThresholdReportingValue:
                                        // A threshold value is reported only when a reporting type
                                        // is held; the type is used once and then released.
                                        if (this.m_thresholdReportingTypeMessage != null)
                                        {
                                            HandleThresholdDisclosureMessage(this.m_thresholdReportingTypeMessage, message);
                                            m_messagePool.FlagFreeItem(this.m_thresholdReportingTypeMessage);
                                            this.m_thresholdReportingTypeMessage = null;
                                        }

                                        break;
                                }

                                break;
                        }

                        // Extended messages take four bytes and all others three. index moves to
                        // the last byte here, and the loop's ++index steps to the next message.
                        index += message.Message == SemMessageType.ExtendedMessage ? 3 : 2;
                        // Messages stored in a field cleared releaseMessage. All others go back to
                        // the pool as soon as their handling is done.
                        if (releaseMessage)
                        {
                            m_messagePool.FlagFreeItem(message);
                        }
                    }
                }

                // Whatever is still pending is logged: up to the end of the buffer, or up to a
                // held-back tail, which is logged by the next call instead.
                if (passThroughStart < index)
                {
                    LogSensorData(dst_buffer, passThroughStart, index - passThroughStart);
                    passThroughStart = index;
                }

                // An invalid run still open is reported up to and including the last byte before
                // any held-back message (the last byte of the buffer when none is held back).
                if (invalidStart >= 0)
                {
                    OnUnparsedData(dst_buffer, invalidStart, index - 1);
                }

                if (ParseBufferCheckEnabled)
                {
                    byte[] buffer = m_parseBuffer.GetBuffer();
                    int compareIndex = offset;
                    bool matches = true;
                    while (compareIndex < end && matches)
                    {
                        // The loop stops at the first differing byte, so compareIndex - 1 is the
                        // position of that byte, which the log line reports along with end, offset
                        // and the thread id.
                        matches = buffer[compareIndex - offset] == dst_buffer[compareIndex];
                        ++compareIndex;
                    }

                    if (!matches)
                    {
                        LogStateDataOut(ad.amv(-1462840349) + (compareIndex - 1) + ad.amv(-1462840403) + end + ad.amv(-1462840416) +
                                        offset + ad.amv(-1462840399) + Thread.CurrentThread.ManagedThreadId, true);
                        LogStateDataOut(buffer);
                        LogStateDataOut(dst_buffer);
                    }
                }
            }
        }

        /// <summary>
        /// Updates the summary session time from the session clock.
        /// </summary>
        private void UpdateDateTimeInfo()
        {
            // m_flag15 being set here also stops the wired bootloader text check in ParseReceivedData.
            m_flag15 = true;
            // Summary data is only touched when it exists; m_flag15 is set regardless.
            if (summaryData != null)
            {
                // With a verified clock the session time comes from SessionInformation.
                // Indications are trimmed to those tagged with the last sync marker, or all
                // removed when LastSyncMarker is negative.
                if (SessionInformation.IsRealTimeClockVerified)
                {
                    summaryData.IsSessionTimeVerified = true;
                    summaryData.SessionTime = SessionInformation.CurrentTime;
                    if (summaryData.LastSyncMarker >= 0)
                    {
                        summaryData.Indications.RemoveAll(item => item.SyncMarker != this.summaryData.LastSyncMarker);
                    }
                    else
                    {
                        summaryData.Indications.Clear();
                    }
                }
                else
                {
                    // With no verified clock the summary uses the current UTC wall-clock time, is
                    // marked unverified, and drops every indication.
                    summaryData.IsSessionTimeVerified = false;
                    summaryData.SessionTime = DateTime.UtcNow;
                    summaryData.Indications.Clear();
                }
            }
        }

        private void OnUnparsedData(byte[] data, int start, int end)
        {
            // The handler is copied to a local before the null check, so an unsubscribe between
            // the check and the call cannot make the call on null. The start to end range it
            // reports is inclusive.
            EventHandler<UnparsedSemDataEventArgs> handler = UnparsedDataRecorded;

            if (handler != null)
            {
                // Event arguments are built only when there is a subscriber.
                UnparsedSemDataEventArgs args = new UnparsedSemDataEventArgs(data, start, end);
                handler.Invoke(this, args);
            }
        }

        private void OnDateStampMetaMessage(DateTime timestamp)
        {
            EventHandler<SemFileDateTimeMarkerEventArgs> handler = DateStampMetaMessageRecorded;

            if (handler != null)
            {
                // The timestamp passed here is the UTC date parsed from the date-stamp meta
                // message.
                SemFileDateTimeMarkerEventArgs args = new SemFileDateTimeMarkerEventArgs(timestamp);
                handler.Invoke(this, args);
            }
        }

        private void OnEventMarker(DateTime timestamp, SemEventMarkerEventArgs.Type markerType)
        {
            EventHandler<SemEventMarkerEventArgs> h = this.EventMarkerRecorded;

            if (h != null)
            {
                // markerType says which of the two marker prefixes produced this timestamp.
                SemEventMarkerEventArgs semEventMarkerEventArgs = new SemEventMarkerEventArgs(timestamp, markerType);

                h(this, semEventMarkerEventArgs);
            }
        }

        private void OnHdpAncillaryData(string hdpMessage)
        {
            EventHandler<HdpDataEventArgs> h = this.HdpAncillaryDataRecorded;

            // Event arguments, and so the HDP decoding, are built when there is a subscriber or
            // when summary data is enabled.
            if (h != null || EnableSummaryData)
            {
                HdpDataEventArgs hda = new HdpDataEventArgs(hdpMessage, SessionInformation.CurrentTime);

                h?.Invoke(this, hda);

                if (SummaryData != null)
                {
                    // The entry is stored only when no measurement is invalid; an empty
                    // measurement list also counts. It replaces any earlier entry with the same
                    // SystemId.
                    if (!hda.HdpData.Measurements.Any(m => !m.IsValid))
                    {
                        this.SummaryData.HdpAncillariesInfo[hda.HdpData.SystemId] = hda.HdpData;
                    }
                }
            }
        }

        private void HandlePlethMessage(SemMessage first, SemMessage second)
        {
            EventHandler<SemDataFrameReceivedEventArgs> h2 = DataFramePacketReceived;
            EventHandler<SemPlethEventArgs> h = this.PlethDataReceived;

            // Both pleth parts are combined into one argument object that serves both the pleth
            // event and the frame collection.
            if (h != null || h2 != null)
            {
                SemPlethEventArgs semPlethEventArgs = new SemPlethEventArgs(first, second);

                h?.Invoke(this, semPlethEventArgs);
                // Frames are only collected in dataCollector when the frame event has a subscriber and the
                // collection exists.
                if (h2 != null && dataCollector != null)
                {
                    dataCollector.Add(semPlethEventArgs);
                }
            }
        }

        private void HandleDateTimeMessage(SemMessage hourMinute, SemMessage secondDay, SemMessage monthYear)
        {
            SEMDateTimeDataEventArgs args = new SEMDateTimeDataEventArgs(hourMinute, secondDay, monthYear);

            // A DateStamp of DateTime.MinValue makes the call return at once: the clock is not
            // touched, the summary is not updated and no event is raised.
            if (args.DateStamp == DateTime.MinValue)
            {
                return;
            }

            // An unverified session clock always takes the device date. A verified one is reset
            // only when the two differ by more than 10 seconds: 12 seconds apart resets it, 8
            // seconds apart leaves it as it is.
            if (!SessionInformation.IsRealTimeClockVerified)
            {
                SessionInformation.Reset(args.DateStamp);
                LogStateDataOut((ad.amv(-1462840481) + args.DateStamp.ToString(ad.amv(-1462838745))), true);
            }
            else
            {
                TimeSpan dif = args.DateStamp - SessionInformation.CurrentTime;

                if (Math.Abs((dif.TotalSeconds)) > 10.0) //synch date if over 10 seconds apart
                {
                    SessionInformation.Reset(args.DateStamp);
                    LogStateDataOut((ad.amv(-1462840450) + args.DateStamp.ToString(ad.amv(-1462838745))), true);
                }
            }

            if (summaryData != null)
            {
                // UpdateDateTimeInfo runs after any reset, so the summary gets the corrected
                // session time and m_flag15 is set.
                this.UpdateDateTimeInfo();
            }

            EventHandler<SEMDateTimeDataEventArgs> handler = this.SEMDateTimeDataReceived;

            // Subscribers are notified last, after the clock and the summary have been updated.
            handler?.Invoke(this, args);
        }

        private void OnRawMessage(SemMessage message)
        {
            EventHandler<SemMessageEventArgs> handler = RawMessageRecorded;

            if (handler != null)
            {
                // The single message is wrapped in a one-element array, which is the same shape
                // the ECG and accelerometer events use for several messages.
                SemMessageEventArgs args = new SemMessageEventArgs()
                {
                    MessageInfo = new[] { message },
                };

                handler(this, args);
            }
        }

        private void HandleUserButtonMarker(SemMessage message)
        {
            EventHandler<SemMessageEventArgs> handler = UserPanicAlarmRecorded;

            if (handler != null)
            {
                SemMessageEventArgs args = new SemMessageEventArgs()
                {
                    MessageInfo = new[] { message },
                };

                handler(this, args);
            }
        }

        private void OnDataIntegrityChanged(SemDataIntegrityEventArgs.IntegrityReason reason, int? value)
        {
            // m_integrityFaultActive records whether a fault is active. CheckECGSequence uses it so that a dropped frame is reported
            // only while no other reason is signalled.
            m_integrityFaultActive = reason != SemDataIntegrityEventArgs.IntegrityReason.None;
            // The integrity flag is set before the null check, so the state is tracked even when
            // nobody is subscribed.
            EventHandler<SemDataIntegrityEventArgs> handler = DataIntegrityUpdated;

            if (handler != null)
            {
                SemDataIntegrityEventArgs args = new SemDataIntegrityEventArgs(reason, value);
                handler(this, args);
            }
        }

        private void HandleECGMessage(SemMessage primary, SemMessage secondary)
        {
            EventHandler<SemDataFrameReceivedEventArgs> h2 = this.DataFramePacketReceived;
            EventHandler<ECGSemMessageEventArgs> h = this.ECGSampleRecorded;
            // The arguments are built before any subscriber check because CheckECGSequence reads
            // their SequenceNumber.
            ECGSemMessageEventArgs hecgEvent = new ECGSemMessageEventArgs(primary, secondary, this.IsEQ01);

            // Sequence checking only runs when the integrity event has a subscriber. Without one,
            // m_lastECGSequenceNumber is not updated.
            if (DataIntegrityUpdated != null)
            {
                CheckECGSequence(hecgEvent);
            }

            // If no-one is subscribed to the event we don't have to bother generating it.
            if (h != null || h2 != null)
            {
                h?.Invoke(this, hecgEvent);
                // ECG frames are added to dataCollector only when the frame event has a subscriber
                // and the collection exists.
                if (h2 != null && dataCollector != null)
                {
                    dataCollector.Add(hecgEvent);
                }
            }
        }

        /// <summary>
        /// Compares sequence numbers to detect dropped ECG frames and signals a data integrity fault
        /// when no fault is signalled yet.
        /// </summary>
        private void CheckECGSequence(ECGSemMessageEventArgs ecgArgs)
        {
            int newSequence;
            // Sequence numbers wrap at 16, so after 15 the next expected number is 0. For example,
            // last 3 and new 5 is a gap, while last 15 and new 0 is not.
            newSequence = ecgArgs.SequenceNumber;
            // m_lastECGSequenceNumber = -1 means no frame has been seen yet, so the first frame never counts as a gap.
            // The new sequence number is always stored, so one gap is reported once and counting
            // then continues from it.
            bool sequenceBroken = m_lastECGSequenceNumber != -1 && newSequence != (m_lastECGSequenceNumber + 1) % 16;
            m_lastECGSequenceNumber = newSequence;

            if (sequenceBroken)
            {
                // m_ecgFrameDropped stays set after a gap, even when the event is not raised.
                m_ecgFrameDropped = true;
                // A gap is reported only while no integrity reason is active. Raising DropFine
                // itself makes m_integrityFaultActive true, so later gaps stay silent until a None
                // reason clears it.
                if (m_integrityFaultActive == false)
                {
                    OnDataIntegrityChanged(SemDataIntegrityEventArgs.IntegrityReason.DropFine, null);
                }
            }
        }
    }
}
