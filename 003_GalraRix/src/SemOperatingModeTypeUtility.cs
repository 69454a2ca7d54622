/*
 * Builds static lookup tables keyed by SemOperatingModeType and hands them out, each built on its
 * first read under one shared lock and then reused. There is an integer per type, two plain lists
 * of types, a map from set commands to a report type and value, and a string-keyed table derived
 * from that map. The string table reads the set-command map from inside its own lock, which works
 * because a thread may re-enter a lock it already holds. Its keys come from encoding each command
 * with the 'm' marker and decoding the bytes as ASCII. A separate helper checks a raw message for
 * that marker before reading its type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GalraRix
{
    /// <summary>
    /// Holds no instance state. Five static fields cache the tables, and each public property fills
    /// its field the first time it is read. The first reader pays the construction cost, and every
    /// later reader gets the same object back.
    /// </summary>
    public static class SemOperatingModeTypeUtility
    {
        /// <summary>
        /// Backs ReportTable. It stays null until that property is first read. After that it is
        /// never reassigned, so every caller holds a reference to the same dictionary.
        /// </summary>
        private static Dictionary<SemOperatingModeType, int> _semOperatingModeTypeReportModeTable;
        /// <summary>
        /// Backs CommonReportTable. It is filled once on the first read of that property and never
        /// replaced afterwards.
        /// </summary>
        private static List<SemOperatingModeType> _semOperatingModeTypeFlashStorageTable;
        /// <summary>
        /// Backs DirtyCacheExclusionTable. It is assigned in one step from a collection
        /// initializer, so it is either null or complete.
        /// </summary>
        private static List<SemOperatingModeType> _semOperatingModeTypeDirtyCacheExclusionTable;
        /// <summary>
        /// Backs DirtyCacheTable; left null until first read.
        /// </summary>
        private static Dictionary<string, SemOperatingModeType[]> _semOperatingModeTypeDirtyCacheTable;
        /// <summary>
        /// Backs SetOperatingModeValue, and indirectly DirtyCacheTable, which reads this map while
        /// it is being built. Keys are set commands, and values pair each command with a report
        /// type and a number.
        /// </summary>
        private static Dictionary<SemOperatingModeType, SetOperatingModeReportMapping> _setOperatingModeTypeToReportMapping;
        /// <summary>
        /// The single lock shared by all five properties. It is private and readonly, so only this
        /// class can take it. Any two table reads on different threads run one after the other,
        /// even when they are for unrelated tables. Taking it again on the same thread, as
        /// DirtyCacheTable does, does not block.
        /// </summary>
        private static readonly object _locker = new object();
        
        /// <summary>
        /// Returns one integer for each SemOperatingModeType added below. Reading a type that was
        /// never added through the indexer throws KeyNotFoundException, so callers that may pass
        /// other types should use TryGetValue or ContainsKey. The caller gets the shared cached
        /// instance, not a copy. The lock covers only its creation, not what callers do with it
        /// afterwards.
        /// </summary>
        public static Dictionary<SemOperatingModeType, int> ReportTable
        {
            get
            {
                // The null test and the build both happen under the lock, so only one thread ever
                // builds the table. A second thread waiting here finds the field already set and
                // goes straight to the return. The lock is still taken on every later read, even
                // though the field no longer changes by then.
                lock (_locker)
                {
                    if (_semOperatingModeTypeReportModeTable == null)
                    {
                        // The field is assigned before its entries are added. The partly filled
                        // dictionary stays hidden from other threads only because the whole fill
                        // runs inside the lock.
                        _semOperatingModeTypeReportModeTable = new Dictionary<SemOperatingModeType, int>();

                        // Indexer assignment is used rather than Add, so listing a type twice
                        // silently keeps the later value instead of throwing ArgumentException.
                        // Search for an existing line before adding a type. Most entries hold 1.
                        // This one holds 6, one of the few positive values other than 1, which
                        // also include 2, 4, 8, 13 and 17.
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportAccelCalValues] = 6;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportRadioType] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportHRHighThreshold] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportHRLowThreshold] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportBRHighThreshold] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportBRLowThreshold] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportTimeThreshold1] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportHRShortTermTimeWindow] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportApneaTime] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportTimeThreshold2] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportTimeThreshold3] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportTimeThreshold4] = 1;
                        // ReportPowerUpDisclosureMode is also in CommonReportTable, but the three
                        // power-up entries right after it are not.
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportPowerUpDisclosureMode] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportPowerUpBeltBROn] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportPowerUpImpedanceBROn] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportPowerUpVitalSignsReportOn] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportBatteryType] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportRefractoryPeriod] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportInterbeatQualityThreshold] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportExternal2V7PSU] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportNarrowPeakDetection] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportVibratorBurstValues] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportExternalSensorConfiguration] = 1;
                        // Holds 4, a value shared only with ReportLongAddress further down.
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportResultCrystalComparisonTest] = 4;
                        // The value 2 appears on this entry and on no other in the table.
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportLeadOffValues] = 2;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportBluetoothConnection] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportLyingTimeForHighBeltRespGain] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportNoBreathTimeForHighGain] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportTimeThreshold5] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportHRConfidenceThreshold] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportBRConfidenceThreshold] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportMinimumOperationalConfidence] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportTimeThreshold6] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportRRInPartialDisclosureMode] = 1;
                        // The RTC entries from here down to ReportRTCAlarmDayDate all hold 1, and
                        // none of them is in CommonReportTable. The later RTCAlarm1 and RTCAlarm2
                        // minute and hour entries are in that list.
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportRTCFractionsOfSeconds] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportRTCSeconds] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportRTCMinutes] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportRTCHours] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportRTCDayOfWeek] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportRTCDays] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportRTCMonthAndCentury] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportRTCYear] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportRTCAlarmFractionsSecs] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportRTCAlarmSeconds] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportRTCAlarmMinutes] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportRTCAlarmHours] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportRTCAlarmDayDate] = 1;
                        // ReportLoggingStatus and ReportLoggingPermanentValue are both targets of
                        // commands in SetOperatingModeValue, but only ReportLoggingPermanentValue
                        // is in CommonReportTable.
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportLoggingStatus] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportLoggingPermanentValue] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportPillActivationTimeoutValue] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportMissedPacketsBeforePillLost] = 1;
                        // ReportPillStartupStatus has more set commands pointing at it in
                        // SetOperatingModeValue than any other report, seven in all, yet it is not
                        // in CommonReportTable.
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportPillStartupStatus] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportMissedPacketsBeforeMaxWindowShort] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportMissedPacketsBeforeMaxWindowsLong] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportBluetoothPowerStatus] = 1;
                        // Holds 17, equal to the number in the member name. The same is true of
                        // the two 13-point thermistor entries further down.
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportTemperatureCalValues17Point] = 17;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportPermanentUARTOutputSuppression] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportFullLoggingInPartialDisclosureMode] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportSpO2PowerOnIntervalMinutes] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportSpO2PowerOnDurationSeconds] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportLeadOffCheckResult] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportShortHRMeasurements] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportImpRespGainPermanent] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportImpedanceDrive] = 1;
                        // The value 8 appears on this entry and on no other.
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportTETRA_SSI] = 8;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportNoOf15SecIntervalsBetweenSDSS] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportPICDrive] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportBroadThreshold] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportHeatFluxBiasValue] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportHeatFluxSensitivity1] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportHeatFluxSensitivity2] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportLowSpO2AlarmValue] = 1;
                        // The 1 stored here is not the number of possible settings, because
                        // SetOperatingModeValue pairs this report with the values 0 through 4.
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportSEMOrientation] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportPermanentLeadOffSuppression] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportAmbulatoryDiagnosticFilters] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportImpDriveThresholdLevelHigh] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportImpDriveThresholdLevelLow] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportBuzzOnBluetoothConnection] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportTETRA_SDSStyle] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportSoftwareRelease] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportSoftwareBuild] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportBroadPulseHRHighThreshold] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportRawECGOutput] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportRTCAlarm1Minute] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportRTCAlarm1Hour] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportRTCAlarm2Minute] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportRTCAlarm2Hour] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportWakeUpDuration1Minutes] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportWakeUpDuration2Minutes] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportHibernationMode] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportTurnOff] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportFallAccelerationThreshold] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportTimeToFall] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportTimeToStayStill] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportIrregularRhythmThreshold] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportImpedanceRespBufferLength] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportDeviceType] = 1;
                        // These two thermistor entries are the only ones holding 13. Keep them in
                        // step if one changes.
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.Report13PointTopThermistor] = 13;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.Report13PointBottomThermistor] = 13;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportWakeUpV2Duration] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportWakeUpV2Interval] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportFastAccelerometerMode] = 1;
                        // Starts the first run of -1 values. Across the whole table, every entry
                        // whose member name does not begin with Report holds -1. Only two
                        // Report-named entries also hold -1: ReportMemory and ReportAllHDPData.
                        // Code that reasons from the name prefix must allow for those two.
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.Reset] = -1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.SwitchToFileTransferMode] = -1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.EnterBluegigaTransparentMode] = -1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.SoftRestart] = -1;
                        // After the -1 group above, entries return to 1, except ReportLongAddress
                        // at 4 and ReportMemory at -1.
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportWiredSPO2Flags] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportECGChannelRouting] = 1;
                        // Holds 4, the second and last entry with that value.
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportLongAddress] = 4;
                        // One of the only two Report-named entries holding -1. The other is
                        // ReportAllHDPData.
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportMemory] = -1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportSpO2HeartRatePeakDetection] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportInterfaceSummaryMessageFormat] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportInterfaceSummaryMessageParameter] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportInterfaceSummaryMessageRoute] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportInterfaceSummaryMessageTransport] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportSwitchOffOptions] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportCleanModeOperation] = 1;
                        // A contiguous run of -1 entries: a start and an end entry, plus an on, an
                        // off and a flashing entry for each LED colour listed.
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.RemoteLEDControlStart] = -1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.RemoteLEDControlEnd] = -1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.TurnOnGreenLED] = -1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.TurnOffGreenLED] = -1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.SetGreenLEDFlashing] = -1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.TurnOnRedLED] = -1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.TurnOffRedLED] = -1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.SetRedLEDFlashing] = -1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.TurnOnBlueLED] = -1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.TurnOffBlueLED] = -1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.SetBlueLEDFlashing] = -1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.TurnOnAmberLED] = -1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.TurnOffAmberLED] = -1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.SetAmberLEDFlashing] = -1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.TurnOnWarningLED] = -1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.TurnOffWarningLED] = -1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.SetWarningLEDFlashing] = -1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.TurnOnChargingLED] = -1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.TurnOffChargingLED] = -1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.SetChargingLEDFlashing] = -1;
                        // The blank-line groups below only make the list easier to read. They have
                        // no effect on the dictionary, whose enumeration order callers should not
                        // rely on.
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportEcgInversion] = 1;

                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportEDRAlarms] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportEDRReporting] = 1;
                        // HDPSetTrace through ReadHDPConfigToFlash hold -1, including
                        // ReportAllHDPData. ReportHDPConfigValue, just after them, holds 1.
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.HDPSetTrace] = -1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportAllHDPData] = -1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.WriteHDPConfigToFlash] = -1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReadHDPConfigToFlash] = -1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportHDPConfigValue] = 1;

                        // Every entry from here down to ReportGSRSamplingRate holds 1.
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportDesignation] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportChipRevisionMajor] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportChipRevisionMinor] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportDesignatedPill0] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportDesignatedPill1] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportDesignatedPill2] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportDesignatedPill3] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportDesignatedPill4] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportDesignatedPill5] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportDesignatedPill6] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportDesignatedPill7] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportActivePillDesignations] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportEarliestTimeSeconds] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportEarliestTimeMinutes] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportEarliestTimeHours] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportEarliestTimeMonthCentury] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportEarliestTimeYear] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportEarliestTimeDay] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportRTCCalibrationFlashMemoryValue] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportRTCCalibrationErrorCount] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportRechargeLowVoltage] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportRechargeHighVoltage] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportFullChargeVoltage] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportBatteryShutdownVoltage] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportDockType] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportBluetoothCurrentActualPowerState] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportCorePillCurrentActualPowerState] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportPowerSavingStatus] = 1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportGSRSamplingRate] = 1;
                        // The four enable and disable radio protocol entries hold -1. The
                        // default-mode report that follows holds 1 and is the last entry added.
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.EnableRadioProtocolMode] = -1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.DisableRadioProtocolMode] = -1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.EnableDefaultRadioProtocolMode] = -1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.DisableDefaultRadioProtocolMode] = -1;
                        _semOperatingModeTypeReportModeTable[SemOperatingModeType.ReportDefaultRadioProtocolMode] = 1;
                    }

                    return _semOperatingModeTypeReportModeTable;
                }
            }
        }

        /// <summary>
        /// Returns a list of report types in the order they are added below. Every member is also a
        /// key of ReportTable with the value 1, so looking one of them up in ReportTable succeeds
        /// as long as the two tables are kept in step. Contains scans the list from the start, so
        /// each membership check takes time in proportion to its length.
        /// </summary>
        public static List<SemOperatingModeType> CommonReportTable
        {
            get
            {
                lock (_locker)
                {
                    // Uses the same lazy pattern and the same lock as ReportTable. Building this
                    // list therefore also waits for any thread that is building another table.
                    if (_semOperatingModeTypeFlashStorageTable == null)
                    {
                        // As in ReportTable, the field is set before the Add calls. The lock is
                        // what keeps the partial list hidden from other threads.
                        _semOperatingModeTypeFlashStorageTable = new List<SemOperatingModeType>();

                        // List.Add accepts duplicates. A type added twice would appear twice when
                        // the list is enumerated, while Contains would still just return true, so
                        // check before adding. The order of the Add calls is the order in which
                        // callers enumerate the list.
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportRadioType);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportHRHighThreshold);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportHRLowThreshold);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportBRHighThreshold);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportBRLowThreshold);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportTimeThreshold1);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportHRShortTermTimeWindow);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportApneaTime);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportTimeThreshold2);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportTimeThreshold3);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportTimeThreshold4);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportPowerUpDisclosureMode);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportBatteryType);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportRefractoryPeriod);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportInterbeatQualityThreshold);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportExternal2V7PSU);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportNarrowPeakDetection);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportExternalSensorConfiguration);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportBluetoothConnection);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportLyingTimeForHighBeltRespGain);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportNoBreathTimeForHighGain);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportTimeThreshold5);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportHRConfidenceThreshold);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportBRConfidenceThreshold);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportTimeThreshold6);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportRRInPartialDisclosureMode);
                        // ReportLoggingPermanentValue is listed here, while ReportLoggingStatus is
                        // not.
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportLoggingPermanentValue);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportBluetoothPowerStatus);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportPermanentUARTOutputSuppression);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportFullLoggingInPartialDisclosureMode);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportShortHRMeasurements);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportBroadThreshold);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportLowSpO2AlarmValue);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportSEMOrientation);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportPermanentLeadOffSuppression);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportAmbulatoryDiagnosticFilters);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportSoftwareRelease);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportSoftwareBuild);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportBroadPulseHRHighThreshold);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportRawECGOutput);
                        // These four alarm minute and hour entries are the only RTC-related types
                        // in this list.
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportRTCAlarm1Minute);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportRTCAlarm1Hour);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportRTCAlarm2Minute);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportRTCAlarm2Hour);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportWakeUpDuration1Minutes);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportWakeUpDuration2Minutes);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportHibernationMode);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportTurnOff);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportFallAccelerationThreshold);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportTimeToFall);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportTimeToStayStill);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportIrregularRhythmThreshold);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportDeviceType);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportWiredSPO2Flags);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportECGChannelRouting);
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportSpO2HeartRatePeakDetection);
                        // The last entry. New types appended after it also come last when the list
                        // is enumerated.
                        _semOperatingModeTypeFlashStorageTable.Add(SemOperatingModeType.ReportDesignation);
                    }

                    // Returns the shared List itself. Calling Add, Remove or Clear on it changes
                    // the table for the rest of the process, since it is never rebuilt.
                    return _semOperatingModeTypeFlashStorageTable;
                }
            }
        }

        /// <summary>
        /// Every entry is a key of ReportTable, and none is the ReportMode of any
        /// SetOperatingModeValue entry. So no type listed here appears among the values of
        /// DirtyCacheTable. Only two entries, ReportRadioType and ReportBluetoothConnection, are
        /// also in CommonReportTable.
        /// </summary>
        public static List<SemOperatingModeType> DirtyCacheExclusionTable
        {
            get
            {
                lock (_locker)
                {
                    // Unlike the two tables above, this field receives its list only after the
                    // collection initializer has added every item. A reader could not see it half
                    // filled even outside the lock.
                    if (_semOperatingModeTypeDirtyCacheExclusionTable == null)
                    {
                        // Nine types, listed in enumeration order.
                        // ReportResultCrystalComparisonTest is the only one whose ReportTable
                        // value is not 1; it is 4.
                        _semOperatingModeTypeDirtyCacheExclusionTable = new List<SemOperatingModeType>
                                                                        {
                                                                            SemOperatingModeType.ReportRadioType,
                                                                            SemOperatingModeType.ReportBluetoothConnection,
                                                                            SemOperatingModeType.ReportResultCrystalComparisonTest,
                                                                            SemOperatingModeType.ReportRTCCalibrationFlashMemoryValue,
                                                                            SemOperatingModeType.ReportRTCCalibrationErrorCount,
                                                                            SemOperatingModeType.ReportDockType,
                                                                            SemOperatingModeType.ReportBluetoothCurrentActualPowerState,
                                                                            SemOperatingModeType.ReportPowerSavingStatus,
                                                                            SemOperatingModeType.ReportDefaultRadioProtocolMode
                                                                        };
                    }

                    // Returns the shared list rather than a copy, as the other properties do.
                    return _semOperatingModeTypeDirtyCacheExclusionTable;
                }
            }
        }

        /// <summary>
        /// Maps the command text of each set command in SetOperatingModeValue to the reports whose
        /// cached values it makes stale.
        /// </summary>
        public static Dictionary<string, SemOperatingModeType[]> DirtyCacheTable
        {
            get
            {
                // This getter holds the lock and then reads SetOperatingModeValue, which locks the
                // same object. That does not deadlock because Monitor locks are re-entrant for the
                // thread that owns them. The nested read also ensures the set-command map exists
                // before it is projected.
                lock (_locker)
                {
                    // Built once and never refreshed. Later changes to SetOperatingModeValue
                    // entries or to their ReportMode properties are not reflected here, because
                    // the report types are copied into new arrays at this point.
                    if (_semOperatingModeTypeDirtyCacheTable == null)
                    {
                        // Each key is the ASCII text of the encoded set command. Each value is a
                        // new one-element array holding that command's ReportMode; the mapping's
                        // Value is not carried over. For example, TurnOnExternal2V7PSU and
                        // TurnOffExternal2V7PSU become two keys, each mapping to an array
                        // containing ReportExternal2V7PSU. ToDictionary throws ArgumentException
                        // if two commands produce the same string. In that case the assignment
                        // never happens, the field stays null, and the next read tries again.
                        _semOperatingModeTypeDirtyCacheTable = SetOperatingModeValue.ToDictionary(
                            item => ConvertSemOperatingModeTypeToReportString(item.Key),
                            item => new SemOperatingModeType[] { item.Value.ReportMode });
                    }

                    // Returns the cached dictionary. The arrays inside it are shared too, so
                    // writing into one changes it for every reader.
                    return _semOperatingModeTypeDirtyCacheTable;
                }
            }
        }

        /// <summary>
        /// Allows the Report table item to be referenced from latter set operating
        /// mode commands.
        /// </summary>
        public sealed class SetOperatingModeReportMapping
        {
            /// <summary>
            /// The report type paired with a set command, and the only property DirtyCacheTable
            /// copies. Every ReportMode used in SetOperatingModeValue is a key of ReportTable with
            /// the value 1.
            /// </summary>
            public SemOperatingModeType ReportMode { get; set; }
            /// <summary>
            /// The number paired with the command for that report. Within one ReportMode the
            /// numbers never repeat, such as 0 to 6 across the seven pill start-up commands, so the
            /// ReportMode and Value pair identifies its command. The property is settable, and the
            /// instances are shared through SetOperatingModeValue.
            /// </summary>
            public int Value { get; set; }
        }

        /// <summary>
        /// Provides a table for looking up the Report fields based on Set Operating mode
        /// </summary>
        public static Dictionary<SemOperatingModeType, SetOperatingModeReportMapping> SetOperatingModeValue
        {
            // Reached both directly and from DirtyCacheTable's getter. In the second case the
            // calling thread already holds the lock, and the lock statement below simply re-enters
            // it.
            get
            {
                lock (_locker)
                {
                    // Null means not built yet. Once built, the same dictionary and mapping
                    // objects are returned for the life of the process.
                    if (_setOperatingModeTypeToReportMapping == null)
                    {
                        // Assigned empty before the entries below are added. As with ReportTable,
                        // other threads waiting on the lock never see it partly filled.
                        _setOperatingModeTypeToReportMapping = new Dictionary<SemOperatingModeType, SetOperatingModeReportMapping>();

                        // Each key appears once. Indexer assignment would silently replace an
                        // earlier line with the same key, so a duplicate would go unnoticed. Many
                        // on and off pairs use 1 and 0, but check each pair, since several below
                        // use other numbers or the reverse order.
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.TurnOffExternal2V7PSU] = new SetOperatingModeReportMapping
                                                                                                           {
                                                                                                               ReportMode = SemOperatingModeType.ReportExternal2V7PSU,
                                                                                                               Value = 0
                                                                                                           };
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.TurnOnExternal2V7PSU] = new SetOperatingModeReportMapping
                                                                                                          {
                                                                                                              ReportMode = SemOperatingModeType.ReportExternal2V7PSU,
                                                                                                              Value = 1
                                                                                                          };
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.TurnOffNarrowPeakDetection] = new SetOperatingModeReportMapping
                                                                                                                {
                                                                                                                    ReportMode = SemOperatingModeType.ReportNarrowPeakDetection,
                                                                                                                    Value = 0
                                                                                                                };
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.TurnOnNarrowPeakDetection] = new SetOperatingModeReportMapping
                                                                                                               {
                                                                                                                   ReportMode = SemOperatingModeType.ReportNarrowPeakDetection,
                                                                                                                   Value = 1
                                                                                                               };
                        // Long burst pairs with 0 and short burst with 1.
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.GenerateLongVibratorBurst] = new SetOperatingModeReportMapping
                                                                                                               {
                                                                                                                   ReportMode = SemOperatingModeType.ReportVibratorBurstValues,
                                                                                                                   Value = 0
                                                                                                               };
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.GenerateShortVibratorBurst] = new SetOperatingModeReportMapping
                                                                                                                {
                                                                                                                    ReportMode = SemOperatingModeType.ReportVibratorBurstValues,
                                                                                                                    Value = 1
                                                                                                                };
                        // The session logging commands target ReportLoggingStatus, while the
                        // power-up commands below target ReportLoggingPermanentValue. In both
                        // pairs, disable is 0 and enable is 1.
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.DisableLoggingThisSession] = new SetOperatingModeReportMapping
                                                                                                               {
                                                                                                                   ReportMode = SemOperatingModeType.ReportLoggingStatus,
                                                                                                                   Value = 0
                                                                                                               };
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.EnableLoggingThisSession] = new SetOperatingModeReportMapping
                                                                                                              {
                                                                                                                  ReportMode = SemOperatingModeType.ReportLoggingStatus,
                                                                                                                  Value = 1
                                                                                                              };
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.EnableLoggingStartOnPowerUp] = new SetOperatingModeReportMapping
                                                                                                                 {
                                                                                                                     ReportMode = SemOperatingModeType.ReportLoggingPermanentValue,
                                                                                                                     Value = 1
                                                                                                                 };
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.DisableLoggingStartOnPowerUp] = new SetOperatingModeReportMapping
                                                                                                                  {
                                                                                                                      ReportMode = SemOperatingModeType.ReportLoggingPermanentValue,
                                                                                                                      Value = 0
                                                                                                                  };
                        // Seven commands share ReportPillStartupStatus, with values 0 through 6
                        // and none repeated: disabled 0, normal 1, normal with activate 2,
                        // tracking 3, tracking with activate 4, open 5, open with activate 6. Each
                        // "and activate" command is one above its plain form. They are not
                        // inserted in numeric order, so do not infer a value from a line's
                        // position.
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.PillDisabledOnStartUp] = new SetOperatingModeReportMapping
                                                                                                           {
                                                                                                               ReportMode = SemOperatingModeType.ReportPillStartupStatus,
                                                                                                               Value = 0
                                                                                                           };
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.PillNormalModeAndActivateOnStartUp] = new SetOperatingModeReportMapping
                                                                                                                        {
                                                                                                                            ReportMode = SemOperatingModeType.ReportPillStartupStatus,
                                                                                                                            Value = 2
                                                                                                                        };
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.PillNormalModeOnStartUp] = new SetOperatingModeReportMapping
                                                                                                             {
                                                                                                                 ReportMode = SemOperatingModeType.ReportPillStartupStatus,
                                                                                                                 Value = 1
                                                                                                             };
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.PillOpenModeAndActivateOnStartUp] = new SetOperatingModeReportMapping
                                                                                                                      {
                                                                                                                          ReportMode = SemOperatingModeType.ReportPillStartupStatus,
                                                                                                                          Value = 6
                                                                                                                      };
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.PillOpenModeOnStartup] = new SetOperatingModeReportMapping
                                                                                                           {
                                                                                                               ReportMode = SemOperatingModeType.ReportPillStartupStatus,
                                                                                                               Value = 5
                                                                                                           };
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.PillTrackingModeAndActivateOnStartup] = new SetOperatingModeReportMapping
                                                                                                                          {
                                                                                                                              ReportMode = SemOperatingModeType.ReportPillStartupStatus,
                                                                                                                              Value = 4
                                                                                                                          };
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.PillTrackingModeOnStartup] = new SetOperatingModeReportMapping
                                                                                                               {
                                                                                                                   ReportMode = SemOperatingModeType.ReportPillStartupStatus,
                                                                                                                   Value = 3
                                                                                                               };
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.UARTOutputSuppressionPermanentlyOff] = new SetOperatingModeReportMapping
                                                                                                                         {
                                                                                                                             ReportMode = SemOperatingModeType.ReportPermanentUARTOutputSuppression,
                                                                                                                             Value = 0
                                                                                                                         };
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.UARTOutputSuppressionPermanentlyOn] = new SetOperatingModeReportMapping
                                                                                                                        {
                                                                                                                            ReportMode = SemOperatingModeType.ReportPermanentUARTOutputSuppression,
                                                                                                                            Value = 1
                                                                                                                        };
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.DisableFullLoggingInPartialDisclosureMode] = new SetOperatingModeReportMapping
                                                                                                                               {
                                                                                                                                   ReportMode = SemOperatingModeType.ReportFullLoggingInPartialDisclosureMode,
                                                                                                                                   Value = 0
                                                                                                                               };
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.EnableFullLoggingInPartialDisclosureMode] = new SetOperatingModeReportMapping
                                                                                                                              {
                                                                                                                                  ReportMode = SemOperatingModeType.ReportFullLoggingInPartialDisclosureMode,
                                                                                                                                  Value = 1
                                                                                                                              };
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.TurnOffShortHRMeasurements] = new SetOperatingModeReportMapping
                                                                                                                {
                                                                                                                    ReportMode = SemOperatingModeType.ReportShortHRMeasurements,
                                                                                                                    Value = 0
                                                                                                                };
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.TurnOnShortHRMeasurements] = new SetOperatingModeReportMapping
                                                                                                               {
                                                                                                                   ReportMode = SemOperatingModeType.ReportShortHRMeasurements,
                                                                                                                   Value = 1
                                                                                                               };
                        // For the permanent gain, high is 1 and low is 0. The impedance drive
                        // entries below add a third value.
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.SetImpRespGainHighPermanent] = new SetOperatingModeReportMapping
                                                                                                                 {
                                                                                                                     ReportMode = SemOperatingModeType.ReportImpRespGainPermanent,
                                                                                                                     Value = 1
                                                                                                                 };
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.SetImpRespGainLowPermanent] = new SetOperatingModeReportMapping
                                                                                                                {
                                                                                                                    ReportMode = SemOperatingModeType.ReportImpRespGainPermanent,
                                                                                                                    Value = 0
                                                                                                                };
                        // Impedance drive uses automatic 2, high 1, low 0, inserted in that order,
                        // which is the reverse of numeric order.
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.SetImpedanceDriveAutomatic] = new SetOperatingModeReportMapping
                                                                                                               {
                                                                                                                   ReportMode = SemOperatingModeType.ReportImpedanceDrive,
                                                                                                                   Value = 2
                                                                                                               };
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.SetImpedanceDriveHigh] = new SetOperatingModeReportMapping
                                                                                                           {
                                                                                                               ReportMode = SemOperatingModeType.ReportImpedanceDrive,
                                                                                                               Value = 1
                                                                                                           };
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.SetImpedanceDriveLow] = new SetOperatingModeReportMapping
                                                                                                          {
                                                                                                              ReportMode = SemOperatingModeType.ReportImpedanceDrive,
                                                                                                              Value = 0
                                                                                                          };
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.TurnOffPICDrive] = new SetOperatingModeReportMapping
                                                                                                     {
                                                                                                         ReportMode = SemOperatingModeType.ReportPICDrive,
                                                                                                         Value = 0
                                                                                                     };
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.TurnOnPICDrive] = new SetOperatingModeReportMapping
                                                                                                    {
                                                                                                        ReportMode = SemOperatingModeType.ReportPICDrive,
                                                                                                        Value = 1
                                                                                                    };
                        // SEMOrientation has five commands spread through this table: normal 0,
                        // side 1, wrist 2, neck 3, automatic 4. The wrist, neck and automatic
                        // entries are added further down, not next to these two.
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.SetNormalSEMOrientation] = new SetOperatingModeReportMapping
                                                                                                             {
                                                                                                                 ReportMode = SemOperatingModeType.ReportSEMOrientation,
                                                                                                                 Value = 0
                                                                                                             };
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.SetSideSEMOrientation] = new SetOperatingModeReportMapping
                                                                                                            {
                                                                                                                ReportMode = SemOperatingModeType.ReportSEMOrientation,
                                                                                                                Value = 1
                                                                                                            };
                        // Permanent lead-off suppression pairs off with 0 and on with 1. Its
                        // report is also in CommonReportTable.
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.PermanentLeadOffSuppressionOff] = new SetOperatingModeReportMapping
                                                                                                                    {
                                                                                                                        ReportMode = SemOperatingModeType.ReportPermanentLeadOffSuppression,
                                                                                                                        Value = 0
                                                                                                                    };
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.PermanentLeadOffSuppressionOn] = new SetOperatingModeReportMapping
                                                                                                                   {
                                                                                                                       ReportMode = SemOperatingModeType.ReportPermanentLeadOffSuppression,
                                                                                                                       Value = 1
                                                                                                                   };
                        // Diagnostic filters pair with 0 and ambulatory motion-reject filters with
                        // 1.
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.SetDiagnosticFiltersPermanently] = new SetOperatingModeReportMapping
                                                                                                                     {
                                                                                                                         ReportMode = SemOperatingModeType.ReportAmbulatoryDiagnosticFilters,
                                                                                                                         Value = 0
                                                                                                                     };
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.SetAmbulatoryMotionRejectFiltersPermanently] = new SetOperatingModeReportMapping
                                                                                                                                 {
                                                                                                                                     ReportMode = SemOperatingModeType.ReportAmbulatoryDiagnosticFilters,
                                                                                                                                     Value = 1
                                                                                                                                 };
                        // The polarity is reversed here: the Buzz command pairs with 0 and NoBuzz
                        // with 1. For this report, 1 cannot be read as on.
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.BuzzOnBluetoothConnect] = new SetOperatingModeReportMapping
                                                                                                            {
                                                                                                                ReportMode = SemOperatingModeType.ReportBuzzOnBluetoothConnection,
                                                                                                                Value = 0
                                                                                                            };
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.NoBuzzOnBluetoothConnect] = new SetOperatingModeReportMapping
                                                                                                             {
                                                                                                                 ReportMode = SemOperatingModeType.ReportBuzzOnBluetoothConnection,
                                                                                                                 Value = 1
                                                                                                             };
                        // New style pairs with 1 and old style with 0, and the new-style line is
                        // added first.
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.TETRA_SDS_NewStyle] = new SetOperatingModeReportMapping
                                                                                                        {
                                                                                                            ReportMode = SemOperatingModeType.ReportTETRA_SDSStyle,
                                                                                                            Value = 1
                                                                                                        };
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.TETRA_SDS_OldStyle] = new SetOperatingModeReportMapping
                                                                                                        {
                                                                                                            ReportMode = SemOperatingModeType.ReportTETRA_SDSStyle,
                                                                                                            Value = 0
                                                                                                        };
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.RawECGOutputOff] = new SetOperatingModeReportMapping
                                                                                                     {
                                                                                                         ReportMode = SemOperatingModeType.ReportRawECGOutput,
                                                                                                         Value = 0
                                                                                                     };
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.RawECGOutputOn] = new SetOperatingModeReportMapping
                                                                                                    {
                                                                                                        ReportMode = SemOperatingModeType.ReportRawECGOutput,
                                                                                                        Value = 1
                                                                                                    };
                        // Allowing push-button turn-off pairs with 1, and disallowing it pairs
                        // with 0.
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.AllowTurnOffViaPushButton] = new SetOperatingModeReportMapping
                                                                                                               {
                                                                                                                   ReportMode = SemOperatingModeType.ReportTurnOff,
                                                                                                                   Value = 1
                                                                                                               };
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.DisallowTurnOffViaPushButton] = new SetOperatingModeReportMapping
                                                                                                                  {
                                                                                                                      ReportMode = SemOperatingModeType.ReportTurnOff,
                                                                                                                      Value = 0
                                                                                                                  };
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.SetWristSEMOrientation] = new SetOperatingModeReportMapping
                                                                                                            {
                                                                                                                ReportMode = SemOperatingModeType.ReportSEMOrientation,
                                                                                                                Value = 2
                                                                                                            };
                        // Fast accelerometer mode pairs on with 1 and off with 0.
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.TurnOnFastAccelerometerMode] = new SetOperatingModeReportMapping
                                                                                                                 {
                                                                                                                     ReportMode = SemOperatingModeType.ReportFastAccelerometerMode,
                                                                                                                     Value = 1
                                                                                                                 };
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.TurnOffFastAccelerometerMode] = new SetOperatingModeReportMapping
                                                                                                                  {
                                                                                                                      ReportMode = SemOperatingModeType.ReportFastAccelerometerMode,
                                                                                                                      Value = 0
                                                                                                                  };
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.SetNeckSEMOrientation] = new SetOperatingModeReportMapping
                                                                                                           {
                                                                                                               ReportMode = SemOperatingModeType.ReportSEMOrientation,
                                                                                                               Value = 3
                                                                                                           };
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.SetAutomaticSEMOrientation] = new SetOperatingModeReportMapping
                                                                                                               {
                                                                                                                   ReportMode = SemOperatingModeType.ReportSEMOrientation,
                                                                                                                   Value = 4
                                                                                                               };
                        // The only entry whose key is also its ReportMode, and the only report
                        // with a single command. DirtyCacheTable therefore gets a key built from
                        // this report type that lists the same type. The value 2 has no 0 or 1
                        // partner for this report.
                        _setOperatingModeTypeToReportMapping[SemOperatingModeType.ReportGSRSamplingRate] = new SetOperatingModeReportMapping
                                                                                                           {
                                                                                                               ReportMode = SemOperatingModeType.ReportGSRSamplingRate,
                                                                                                               Value = 2
                                                                                                           };
                    }

                    // The returned dictionary and its mapping objects are shared. Changing a
                    // mapping after DirtyCacheTable has been built affects this table but not the
                    // arrays already copied there.
                    return _setOperatingModeTypeToReportMapping;
                }
            }
        }
        #region Helper methods
        /// <summary>
        /// Get an ASCII char from a SemCalibrationParameterType value
        /// </summary>
        /// <param name="rawMessageFormat">The enumeration member to turn into a command character</param>
        /// <returns>An ASCII character representing a request for a particular report</returns>
        private static string ConvertSemCalibrationParameterTypeToReportString(SemCalibrationParameterType rawMessageFormat)
        {
            // Works like ConvertSemOperatingModeTypeToReportString but with the 't' marker and a
            // SemCalibrationParameterType value. The enum is cast to uint,
            // SemUtility.EncodeMessageData lays out the bytes, and the result is decoded with the
            // ASCII encoding.
            return ASCIIEncoding.ASCII.GetString(SemUtility.EncodeMessageData('t', (uint)rawMessageFormat));
        }

        /// <summary>
        /// Get an ASCII char from a SemOperatingModeType value
        /// </summary>
        /// <param name="rawMessageFormat">The enumeration member to turn into a command character</param>
        /// <returns>An ASCII character representing a request for a particular report</returns>
        private static string ConvertSemOperatingModeTypeToReportString(SemOperatingModeType rawMessageFormat)
        {
            // The enum value is cast to uint and passed with 'm' to SemUtility.EncodeMessageData,
            // and the returned bytes are decoded as ASCII. That decoder turns any byte above 127
            // into '?', so the text matches the bytes only when every byte is below 128.
            // DirtyCacheTable uses this string as its key, so lookups must pass text encoded the
            // same way. The 'm' is the same character SemDataToEnumurationMember requires at byte
            // 0.
            return ASCIIEncoding.ASCII.GetString(SemUtility.EncodeMessageData('m', (uint)rawMessageFormat));
        }

        /// <summary>
        /// Convert SEM raw message data to a strongly typed SemOperatingModeType enumeration member
        /// </summary>
        /// <param name="rawMessage">SEM raw message data as bytes</param>
        /// <returns>SemOperatingModeType enumeration member</returns>
        [Obsolete("As Sem data is defined by genders, is not necessarily type identifiable since multiple gender instances may have the same type identifier. Instead, get the operating mode type from the first two byte elements of the Sem data.")]
        public static SemOperatingModeType SemDataToEnumurationMember(byte[] rawMessage)
        {
            // Make sure input valid
            if (null == rawMessage)
                throw new ArgumentNullException("rawMessage");

            // Ensure that we have a header and some data
            if (3 > rawMessage.Length)
                throw new ArgumentException("Operating mode message expected");

            // Only decode message types for messages of this type
            if ('m' != (char)rawMessage[0])
                throw new ArgumentException("Operating mode message expected");

            // After the checks, byte 0 is known to be 'm' (ASCII 109) and at least two more bytes
            // follow. For example, {109, x, y} passes, {109, x} fails the length test, and {116,
            // x, y} ('t') fails the marker test. The result of SemUtility.ReadMessageData at
            // offset 0 is cast straight to the enum. C# allows that cast even for numbers that
            // name no defined member.
            return (SemOperatingModeType)SemUtility.ReadMessageData(rawMessage, 0);
        }
        #endregion
    }
}
