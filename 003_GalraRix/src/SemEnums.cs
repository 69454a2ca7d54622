/*
 * Declares the named integer codes used across GalraRix: calibration parameter ids, operating-mode
 * commands, message types and subtypes, connection and operation states, and bit-flag sets for
 * alarms, validation status and connection kinds. Every enum is backed by int, and each one's zero
 * member is what an unassigned field of that type holds. Several enums give the same value to two
 * names; those aliases compare equal, so a switch can carry a case for only one of them and
 * ToString may return either name. The [Flags] enums use separate power-of-two bits that combine
 * with bitwise OR. Many enums list members out of numeric order and with gaps, so casting an
 * arbitrary int can yield a value with no name, which Enum.IsDefined reports as false.
 */
using System;
using System.Management;
using System.Runtime.Versioning;
using GalraRix;
namespace GalraRix
{
	/// <summary>
	/// Calibration parameter ids, listed mostly alphabetically rather than by value. Values 1 to 8
	/// have no name, so the real order must be read from the numbers. The zero member is None, so a
	/// default value of this type is None.
	/// </summary>
	public enum SemCalibrationParameterType : int
	{
		/// <summary>
		/// The six accelerometer limits run from 9 to 14 in lateral, vertical, longitudinal order,
		/// with max before min for each axis.
		/// </summary>
		AccLateralMax = 9,
		AccLateralMin = 10,
		AccVerticalMax = 11,
		AccVerticalMin = 12,
		AccLongitudinalMax = 13,
		AccLongitudinalMin = 14,
		ActivePillDesignations = 194,
		BatteryType = 15,
		BRConfidenceThreshold = 59,
		BRHighThreshold = 18,
		BRLowThreshold = 19,
		BRstTimeWindow = 22,
		BluetoothBaudRate = 72,
		BluetoothEnable = 91,
		BroadPulseHRHighThreshold = 128,
		BroadPulseThreshold = 121,
		CorePillActivationTimeoutMinutes = 87,
		CustomiseDeviceTypeAndSubType = 143,
		/// <summary>
		/// DesignatedPillN has the value 186 + N, so DesignatedPill5 is 191. Designation at 185
		/// sits just below this run and ActivePillDesignations at 194 just above it.
		/// </summary>
		DesignatedPill0 = 186,
		DesignatedPill1 = 187,
		DesignatedPill2 = 188,
		DesignatedPill3 = 189,
		DesignatedPill4 = 190,
		DesignatedPill5 = 191,
		DesignatedPill6 = 192,
		DesignatedPill7 = 193,
		Designation = 185,
		DistanceToPeakCheckingDiagnostic = 141,
		DurationSpO2SessionSeconds = 110,
		ECGChannelRouting = 170,
		EcgLeadInversion = 181,
		ExternalSensorConfiguration = 40,
		FallMinimumAccelerometerExcursion = 136,
		HDPConfigArrayIndex = 183,
		HDPConfigArraySelect = 182,
		HDPConfigArrayValue = 184,
		HRConfidenceThreshold = 58,
		HeatFluxBiasValue = 122,
		HeatFluxSensitivity1 = 123,
		HeatFluxSensitivity2 = 124,
		HibernationMode = 135,
		HRHighThreshold = 16,
		HRLowThreshold = 17,
		HRstTimeWindow = 21,
		ImpedanceDriveThresholdHigh = 126,
		ImpedanceDriveThresholdLow = 127,
		InterbeatQualityThreshold = 39,
		/// <summary>
		/// By value these run Route 172, Format 173, Transport 174, ParameterSelect 175,
		/// ParameterValue 176, which is not the order in which they are listed.
		/// </summary>
		InterfaceSummaryMessageFormat = 173,
		InterfaceSummaryMessageParameterSelect = 175,
		InterfaceSummaryMessageParameterValue = 176,
		InterfaceSummaryMessageRoute = 172,
		InterfaceSummaryMessageTransport = 174,
		IntervalBetweenSpO2SessionsMinutes = 109,
		IrregularRhythmThreshold = 139,
		LEDsOnAltimeterBoardControl = 142,
		LeadOffAmberToGreenlevel = 51,
		LeadOffDowngradeFromRedLevel = 53,
		LeadOffElevateToRedLevel = 54,
		LeadOffGreenToAmberlevel = 52,
		LowSpO2AlarmLevel = 125,
		MaxTimeBetweenExcursionAndChangeToNonVerticalForFall = 137,
		MinimumOperationalConfidence = 60,
		NoBreathTimeForHighBeltResGain = 56,
		None = 0,
		NumberOf15sIntervalsBetweenSDS = 120,
		PillNumberMissedPacketsBeforeCommandMaxWindowlong = 89,
		PillNumberMissedPacketsBeforeCommandMaxWindowshort = 88,
		PillNumberMissedPacketsBeforePillLost = 90,
		PowerUpBeltBROn = 33,
		PowerUpDiscMode = 30,
		PowerUpImpRespRateOn = 34,
		PowerUpVitalSignsOn = 36,
		RefractoryPeriod = 37,
		RemoteControlLedTimeOff = 180,
		RemoteControlLedTimeOn = 179,
		/// <summary>
		/// Each alarm pair puts minute before hour: alarm 1 is 129 and 130, and alarm 2 is 131 and
		/// 132.
		/// </summary>
		RTCAlarm1Hour = 130,
		RTCAlarm1Minute = 129,
		RTCAlarm2Hour = 132,
		RTCAlarm2Minute = 131,
		/// <summary>
		/// The alarm fields take 82 to 86 in the order fractions, seconds, minutes, hours,
		/// day/date.
		/// </summary>
		RTCAlarmDayDate = 86,
		RTCAlarmFractionsOfSeconds = 82,
		RTCAlarmHours = 85,
		RTCAlarmMinutes = 84,
		RTCAlarmSeconds = 83,
		/// <summary>
		/// The clock fields take 74 to 81 in the order fractions, seconds, minutes, hours, day of
		/// week, day, month and century, year.
		/// </summary>
		RTCDay = 79,
		RTCDayOfWeek = 78,
		RTCFractionsOfSeconds = 74,
		RTCHours = 77,
		RTCMinutes = 76,
		RTCMonthAndCentury = 80,
		RTCSeconds = 75,
		RTCYear = 81,
		RRInPartialDisclosure = 73,
		SetCleanModeOperation = 178,
		SetImpedanceRespBufferLength = 140,
		SpO2HeartRatePeakDetection = 171,
		SwitchOffOptions = 177,
		/// <summary>
		/// TempNN has the value 92 + NN for NN from 00 to 16, which gives seventeen codes.
		/// TempNN_13Pt has 150 + NN for NN from 00 to 12, which gives thirteen codes. So Temp07 is
		/// 99 and Temp07_13Pt is 157, while Temp13 to Temp16 have no _13Pt partner.
		/// </summary>
		Temp00 = 92,
		Temp00_13Pt = 150,
		Temp01 = 93,
		Temp01_13Pt = 151,
		Temp02 = 94,
		Temp02_13Pt = 152,
		Temp03 = 95,
		Temp03_13Pt = 153,
		Temp04 = 96,
		Temp04_13Pt = 154,
		Temp05 = 97,
		Temp05_13Pt = 155,
		Temp06 = 98,
		Temp06_13Pt = 156,
		Temp07 = 99,
		Temp07_13Pt = 157,
		Temp08 = 100,
		Temp08_13Pt = 158,
		Temp09 = 101,
		Temp09_13Pt = 159,
		Temp10 = 102,
		Temp10_13Pt = 160,
		Temp11 = 103,
		Temp11_13Pt = 161,
		Temp12 = 104,
		Temp12_13Pt = 162,
		Temp13 = 105,
		Temp14 = 106,
		Temp15 = 107,
		Temp16 = 108,
		/// <summary>
		/// TETRA_SSIDigitN is 110 + N, so digit 1 is 111 and digit 8 is 118; the terminator follows
		/// at 119.
		/// </summary>
		TETRA_SSIDigit1 = 111,
		TETRA_SSIDigit2 = 112,
		TETRA_SSIDigit3 = 113,
		TETRA_SSIDigit4 = 114,
		TETRA_SSIDigit5 = 115,
		TETRA_SSIDigit6 = 116,
		TETRA_SSIDigit7 = 117,
		TETRA_SSIDigit8 = 118,
		TETRA_SSITerminator = 119,
		TimeLyingForHighBeltRespGain = 55,
		/// <summary>
		/// The six thresholds are not consecutive (20, 23, 24, 29, 57, 70), so a value cannot be
		/// worked out from the number in its name.
		/// </summary>
		TimeThreshold1 = 20,
		TimeThreshold2 = 23,
		TimeThreshold3 = 24,
		TimeThreshold4 = 29,
		TimeThreshold5 = 57,
		TimeThreshold6 = 70,
		TimeZone = 166,
		TimeBetweenChangeToNonVerticalAndCheckForStationary = 138,
		WakeUpDuration1Minutes = 133,
		WakeUpDuration2Minutes = 134,
		WakeUpV2DurationMinutes = 164,
		WakeUpV2IntervalMinutes = 163,
		WiredSPO2Flags = 165,
		/// <summary>
		/// The last three entries jump from the 194 ceiling of the rest to 261 through 263.
		/// </summary>
		SetGSRSamplingFrequency = 261,
		SetFlashDataPage = 262,
		SetFlashDataPageAddress = 263,
	}
	/// <summary>
	/// Accept is 0, so an unassigned field of this type reads as Accept.
	/// </summary>
	public enum SemConnectionAcceptancePolicy : int
	{
		Accept = 0,
		Reject = 1,
	}
	/// <summary>
	/// The values run 0 to 11 with no alias. Unknown is 5 rather than 0, so a default value reads
	/// as Pending.
	/// </summary>
	public enum SemConnectionDiagnosticsStatus : int
	{
		Pending = 0,
		Connecting = 1,
		Connected = 2,
		Failed = 3,
		Closed = 4,
		Unknown = 5,
		Success = 6,
		Dropout = 7,
		NameAlreadyPresent = 8,
		ReceivedData = 9,
		ConnectionServiceFauled = 10,
		DeviceConnectionFailed = 11,
	}
	public enum SemDataDisclosureMode : int
	{
		/// <summary>
		/// Indeterminate is 0, so a default value means neither Partial nor Full.
		/// </summary>
		Indeterminate = 0,
		Partial = 1,
		Full = 2,
	}
	[Flags]
	public enum SemDataValidatorStatus : int
	{
		/// <summary>
		/// Valid is 0, which means no flag is set. HasFlag(Valid) is therefore true for every
		/// value, so validity has to be tested by comparing with Valid. BRDataWarning |
		/// HRDataWarning gives 3, which still lacks the Invalid bit 4.
		/// </summary>
		Valid = 0x0000,
		BRDataWarning = 0x0001,
		HRDataWarning = 0x0002,
		Invalid = 0x0004,
	}
	public enum SemDeviceConnectionState : int
	{
		/// <summary>
		/// Establishing shares 0 with Established. Connecting (5) and Inquiry (6) are listed after
		/// that alias but are numbered after Bootloader (4).
		/// </summary>
		Establishing = 0,
		Connected = 1,
		Disconnected = 2,
		DeviceChanged = 3,
		Bootloader = 4,
		/// <summary>
		/// The same state as Establishing: connected, but the sensor is not yet identified.
		/// </summary>
		Established = 0,
		Connecting = 5,
		Inquiry = 6,
	}
	public enum SemDeviceOperationState : int
	{
		CommandMode = 1,
		FileTransferMode = 2,
		FirmwareTransferMode = 3,
		/// <summary>
		/// Offline is 0 even though it is listed fourth, so a default value is Offline.
		/// </summary>
		Offline = 0,
		TransparentMode = 4,
	}
	public enum SemECGFilterMode : int
	{
		/// <summary>
		/// Indeterminate is 0, so a default value is neither Ambulatory nor Diagnostic.
		/// </summary>
		Indeterminate = 0,
		Ambulatory = 1,
		Diagnostic = 2,
	}
	public enum SemFileTransferOperationMode : int
	{
		FileTransfer = 1,
		FirmwareTransfer01 = 2,
		FirmwareTransfer02 = 3,
		/// <summary>
		/// Command is 0 and is therefore the default. The numbering does not match
		/// SemDeviceOperationState: casting from one to the other maps Command to Offline and
		/// FileTransfer to CommandMode.
		/// </summary>
		Command = 0,
	}
	public enum SemMessageSubType : int
	{
		/// <summary>
		/// Unknown (0) and None (1) are distinct values, so a default subtype is Unknown, not None.
		/// </summary>
		Unknown = 0,
		None = 1,
		ExternalBatteryVoltage = 33,
		ExternalBatteryRawVoltage = 38,
		EstimatedPSI = 34,
		DateTime1HourMinute = 40,
		DateTime2SecondDay = 41,
		DateTime3MonthYear = 42,
		FastAccelerometerVertical = 43,
		FastAccelerometerLateral = 44,
		FastAccelerometerLongitudinal = 45,
		SPO2Pleth = 46,
		/// <summary>
		/// UserDefinedChannelN is 48 + N, so the ten channels take 48 to 57.
		/// </summary>
		UserDefinedChannel0 = 48,
		UserDefinedChannel1 = 49,
		UserDefinedChannel2 = 50,
		UserDefinedChannel3 = 51,
		UserDefinedChannel4 = 52,
		UserDefinedChannel5 = 53,
		UserDefinedChannel6 = 54,
		UserDefinedChannel7 = 55,
		UserDefinedChannel8 = 56,
		UserDefinedChannel9 = 57,
		ExternalBatteryDetectStatus = 58,
		/// <summary>
		/// The hex literal 0x58 is 88, which fills the slot between AmbientTemperatureIR (87) and
		/// AmbientTemperatureBottomThermister (89). It is not 58, which is
		/// ExternalBatteryDetectStatus just above.
		/// </summary>
		Reserved = 0x58,
		SpO2Value = 65,
		NoninDerivedHR = 66,
		/// <summary>
		/// The overflow time comes as two subtypes, with the LSB at 67 just before the MSB at 68.
		/// </summary>
		BTOverflowTimeLSB = 67,
		BTOverflowTimeMSB = 68,
		SynchronisationTimeCounter = 69,
		SynchronisationTimeCounterAlternate = 70,
		BatteryAndDeviceStatus = 72,
		/// <summary>
		/// This entry is listed after BatteryAndDeviceStatus (72) but has the value 71; the order
		/// of listing has no effect on values.
		/// </summary>
		PredictedCoreTemperature = 71,
		HeatFluxSensor1 = 73,
		HeatFluxSensor2 = 74,
		ThermistorData = 75,
		GalvanicSkinResistance = 76,
		OperationModeComplete = 77,
		AltimeterPressureValue = 78,
		DermalPatchTemperature = 80,
		ECGInterbeatQuality = 81,
		ThresholdReportingType = 82,
		SensorTypeInformation = 83,
		ThresholdReportingValue = 84,
		UnknownSourceTemperature = 85,
		AmbientTemperatureTopThermistor = 86,
		AmbientTemperatureIR = 87,
		AmbientTemperatureBottomThermister = 89,
		ActivityCountZeroCrossing = 90,
		ActivityCountIntegration = 91,
		ActivityCountTimeAbove = 92,
		StepCount = 93,
		CoreTemperatureEstimate = 94,
		PhysiologicalStrainIndex = 95,
	}
	public enum SemMessageType : int
	{
		/// <summary>
		/// Apart from Unknown at 0, every message type code lies between 97 and 126.
		/// </summary>
		AccelerometerLateralAxis = 108,
		AccelerometerLongitudinalAxis = 119,
		AccelerometerVerticalAxis = 118,
		BatteryVoltage = 120,
		BeltRespirationRate = 117,
		BeltRespirationSignalQuality = 107,
		BeltSensorRespiration = 102,
		BreathingRateConfidence = 112,
		/// <summary>
		/// The 't' letter of a calibration message, the same letter as SkinTemperature.
		/// </summary>
		CalMessage = 116,
		CorePillSerialNumber = 115,
		CoreTemperature = 121,
		ECGSignalQuality = 97,
		EDRRespirationRate = 100,
		EDRSignalQuality = 109,
		ExtendedMessage = 98,
		Fault = 113,
		HeartRate = 104,
		HeartRateConfidence = 103,
		ImpedanceRespiration = 105,
		ImpedanceRespirationRate = 106,
		ImpedanceRespirationSignalQuality = 126,
		Indication = 110,
		IndicationClear = 111,
		PhysiologicalWelfareIndexConfidence = 124,
		PrimaryECG = 101,
		ReportConfiguration = 122,
		RRInterval = 114,
		/// <summary>
		/// The '{' letter, the same as SensorIdLSB: a real-time replay with a sensor id writes that
		/// id over these messages.
		/// </summary>
		RRIntervalTimeDifference = 123,
		SecondaryECG = 99,
		/// <summary>
		/// Shares 123 with RRIntervalTimeDifference, so a switch on SemMessageType can carry a case
		/// for only one of them, and ToString of 123 may return either name.
		/// </summary>
		SensorIdLSB = 123,
		SensorIdMSB = 125,
		/// <summary>
		/// Shares 116 with CalMessage, so the same limit applies: only one case label for 116, and
		/// either name may be printed.
		/// </summary>
		SkinTemperature = 116,
		Unknown = 0,
	}
	public enum SemOperatingModeType : int
	{
		/// <summary>
		/// Operating-mode command codes, mostly listed in ascending order from 0 to 461, with many
		/// gaps and with Undefined at -1.
		/// </summary>
		ReportAccelCalValues = 3,
		ReportRadioType = 4,
		TurnOnMotionRejectFilter = 33,
		TurnOnDiagnosticFilter = 36,
		ReportHRHighThreshold = 40,
		ReportHRLowThreshold = 41,
		ReportBRHighThreshold = 42,
		ReportBRLowThreshold = 43,
		ReportTimeThreshold1 = 44,
		ReportHRShortTermTimeWindow = 45,
		ReportApneaTime = 46,
		ReportTimeThreshold2 = 47,
		ReportTimeThreshold3 = 48,
		ReportTimeThreshold4 = 53,
		ReportPowerUpDisclosureMode = 54,
		ReportPowerUpBeltBROn = 57,
		ReportPowerUpImpedanceBROn = 58,
		ReportPowerUpVitalSignsReportOn = 60,
		ReportBatteryType = 61,
		ReportRefractoryPeriod = 62,
		ReportInterbeatQualityThreshold = 64,
		/// <summary>
		/// Many commands come as off, on, report triples at consecutive values, as here with 65, 66
		/// and 67. The off/on order varies between groups, so check each value.
		/// </summary>
		TurnOffExternal2V7PSU = 65,
		TurnOnExternal2V7PSU = 66,
		ReportExternal2V7PSU = 67,
		TurnOffNarrowPeakDetection = 68,
		TurnOnNarrowPeakDetection = 69,
		ReportNarrowPeakDetection = 70,
		ReportVibratorBurstValues = 71,
		GenerateShortVibratorBurst = 72,
		GenerateLongVibratorBurst = 73,
		TurnOnVibratorContinuously = 74,
		TurnOffVibrator = 75,
		ReportExternalSensorConfiguration = 79,
		SendStandardisationSignalToECGLeads = 80,
		ReportResultCrystalComparisonTest = 81,
		ReportLeadOffValues = 82,
		ReportBluetoothConnection = 85,
		ReportLyingTimeForHighBeltRespGain = 86,
		ReportNoBreathTimeForHighGain = 87,
		ReportTimeThreshold5 = 89,
		ReportHRConfidenceThreshold = 90,
		ReportBRConfidenceThreshold = 91,
		ReportMinimumOperationalConfidence = 92,
		AbortPowerOnSelfTest = 93,
		SendPeakThresholdLevelLead1 = 94,
		SendPeakThresholdLevelLead2 = 95,
		SendPeakDetectedLead1 = 98,
		SendPeakDetectedLead2 = 99,
		SuppressLeadOff = 102,
		PermitLeadOff = 103,
		CannedDataOffThisSession = 104,
		CannedDataOnThisSession = 105,
		ReportTimeThreshold6 = 112,
		EnterBluegigaTransparentMode = 114,
		ResetBluetoothModule = 115,
		ReportRRInPartialDisclosureMode = 116,
		/// <summary>
		/// The ReportRTC entries sit exactly 43 above the matching calibration codes: RTCYear is 81
		/// and ReportRTCYear is 124, and RTCAlarmDayDate is 86 while ReportRTCAlarmDayDate is 129.
		/// </summary>
		ReportRTCFractionsOfSeconds = 117,
		ReportRTCSeconds = 118,
		ReportRTCMinutes = 119,
		ReportRTCHours = 120,
		ReportRTCDayOfWeek = 121,
		ReportRTCDays = 122,
		ReportRTCMonthAndCentury = 123,
		ReportRTCYear = 124,
		ReportRTCAlarmFractionsSecs = 125,
		ReportRTCAlarmSeconds = 126,
		ReportRTCAlarmMinutes = 127,
		ReportRTCAlarmHours = 128,
		ReportRTCAlarmDayDate = 129,
		CommitTimeDataToRTC = 130,
		ReceiveTimeDataFromRTC = 131,
		ReportLoggingStatus = 132,
		DisableLoggingThisSession = 133,
		EnableLoggingThisSession = 134,
		DisableLoggingStartOnPowerUp = 135,
		EnableLoggingStartOnPowerUp = 136,
		ReportLoggingPermanentValue = 137,
		SetImpedanceRespGainLow = 140,
		SetImpedanceRespGainHigh = 141,
		StartCoreTempRxRoutine = 142,
		CorePillRxInitialise_DisabledNormal = 143,
		CorePillRxInitialise_EnabledNormal = 144,
		CorePillRxInitialise_EnabledTracking = 145,
		CorePillRxActivate = 146,
		PillDisabledOnStartUp = 147,
		PillNormalModeOnStartUp = 148,
		PillNormalModeAndActivateOnStartUp = 149,
		PillTrackingModeOnStartup = 150,
		PillTrackingModeAndActivateOnStartup = 151,
		ReportPillActivationTimeoutValue = 152,
		ReportMissedPacketsBeforePillLost = 154,
		ReportPillStartupStatus = 155,
		ReportMissedPacketsBeforeMaxWindowShort = 156,
		ReportMissedPacketsBeforeMaxWindowsLong = 157,
		ReportBluetoothPowerStatus = 158,
		SendShortMaxWindowCommand = 159,
		ForceBluetoothPowerOnForSession = 160,
		ReportTemperatureCalValues17Point = 161,
		CorePillRxInitialise_EnabledOpen = 163,
		PillOpenModeOnStartup = 164,
		PillOpenModeAndActivateOnStartUp = 165,
		SetOldHardwarePolarities = 166,
		SetNewHardwarePolarities = 167,
		UARTOutputSuppressionOn = 168,
		UARTOutputSuppressionOff = 169,
		UARTOutputSuppressionPermanentlyOn = 170,
		UARTOutputSuppressionPermanentlyOff = 171,
		ReportPermanentUARTOutputSuppression = 172,
		DisableFullLoggingInPartialDisclosureMode = 173,
		EnableFullLoggingInPartialDisclosureMode = 174,
		ReportFullLoggingInPartialDisclosureMode = 175,
		ReportSpO2PowerOnIntervalMinutes = 176,
		ReportSpO2PowerOnDurationSeconds = 177,
		StimulatePIC = 178,
		StartLeadOffCheck = 179,
		ReportLeadOffCheckResult = 180,
		TurnOnShortHRMeasurements = 181,
		TurnOffShortHRMeasurements = 182,
		ReportShortHRMeasurements = 183,
		SetImpRespGainHighPermanent = 184,
		SetImpRespGainLowPermanent = 185,
		ReportImpRespGainPermanent = 186,
		SetImpedanceDriveHigh = 187,
		SetImpedanceDriveLow = 188,
		ReportImpedanceDrive = 189,
		ReportTETRA_SSI = 190,
		ReportNoOf15SecIntervalsBetweenSDSS = 191,
		TurnOnPICDrive = 192,
		TurnOffPICDrive = 193,
		ReportPICDrive = 194,
		ReportBroadThreshold = 195,
		SetBTDataMode = 196,
		ReportHeatFluxBiasValue = 197,
		ReportHeatFluxSensitivity1 = 198,
		ReportHeatFluxSensitivity2 = 199,
		ReportLowSpO2AlarmValue = 200,
		SetNormalSEMOrientation = 201,
		SetSideSEMOrientation = 202,
		ReportSEMOrientation = 203,
		SetNormalSEMOrientationThisSession = 204,
		PermanentLeadOffSuppressionOn = 205,
		PermanentLeadOffSuppressionOff = 206,
		ReportPermanentLeadOffSuppression = 207,
		SendSynchronisationMessage = 208,
		SetAmbulatoryMotionRejectFiltersPermanently = 209,
		SetDiagnosticFiltersPermanently = 210,
		ReportAmbulatoryDiagnosticFilters = 211,
		SetImpedanceDriveAutomatic = 212,
		ReportImpDriveThresholdLevelHigh = 213,
		ReportImpDriveThresholdLevelLow = 214,
		BuzzOnBluetoothConnect = 215,
		NoBuzzOnBluetoothConnect = 216,
		ReportBuzzOnBluetoothConnection = 217,
		TETRA_SDS_OldStyle = 218,
		TETRA_SDS_NewStyle = 219,
		ReportTETRA_SDSStyle = 220,
		PerformCognitiveStimulationTest = 221,
		ReportSoftwareRelease = 222,
		ReportSoftwareBuild = 223,
		ReportBroadPulseHRHighThreshold = 224,
		RawECGOutputOn = 225,
		RawECGOutputOff = 226,
		ReportRawECGOutput = 227,
		ReportRTCAlarm1Minute = 228,
		ReportRTCAlarm1Hour = 229,
		ReportRTCAlarm2Minute = 230,
		ReportRTCAlarm2Hour = 231,
		ReportWakeUpDuration1Minutes = 232,
		ReportWakeUpDuration2Minutes = 233,
		ReportHibernationMode = 234,
		EnterHibernationMode = 235,
		SendNarrowPeakDetStateLead1 = 238,
		SendNarrowPeakDetStateLead2 = 239,
		AllowTurnOffViaPushButton = 240,
		DisallowTurnOffViaPushButton = 241,
		ReportTurnOff = 242,
		ReportFallAccelerationThreshold = 243,
		ReportTimeToFall = 244,
		ReportTimeToStayStill = 245,
		ReportIrregularRhythmThreshold = 246,
		TemporarilyTurnBluetoothOff = 247,
		ReportImpedanceRespBufferLength = 248,
		ExternalInterfaceCableTestEQ1250 = 249,
		PredictedCoreAlgorithmFedFomCorePill = 250,
		PredictedCoreAlgorithmFedFromTestInput = 251,
		ClearSDCardLogFiles = 252,
		TurnSimulationModeOn = 253,
		TurnSimulationModeOff = 254,
		DumpEEPROM = 255,
		SwitchToFileTransferMode = 256,
		Reset = 257,
		ReportDeviceType = 258,
		WriteFactoryConfigurationToFlash = 260,
		WriteUserConfigurationToFlash = 261,
		Report13PointTopThermistor = 262,
		Report13PointBottomThermistor = 263,
		SoftRestart = 264,
		/// <summary>
		/// Full restart, the counterpart of SoftRestart: the same command as Reset.
		/// </summary>
		Restart = 257,
		ReportWakeUpV2Interval = 265,
		ReportWakeUpV2Duration = 266,
		ReportCompilationDateTime = 267,
		TurnOnFastAccelerometerMode = 272,
		TurnOffFastAccelerometerMode = 273,
		ReportFastAccelerometerMode = 274,
		SendEventMarker = 275,
		ReportLongAddress = 323,
		ReportMemory = 324,
		ReportWiredSPO2Flags = 325,
		ReportECGChannelRouting = 326,
		ReportSpO2HeartRatePeakDetection = 327,
		SetWristSEMOrientation = 328,
		ReportInterfaceSummaryMessageRoute = 329,
		ReportInterfaceSummaryMessageFormat = 330,
		ReportInterfaceSummaryMessageTransport = 331,
		ReportInterfaceSummaryMessageParameter = 332,
		ReportSwitchOffOptions = 333,
		ReportCleanModeOperation = 334,
		RemoteLEDControlStart = 335,
		RemoteLEDControlEnd = 336,
		TurnOnGreenLED = 337,
		TurnOffGreenLED = 338,
		SetGreenLEDFlashing = 339,
		TurnOnRedLED = 340,
		TurnOffRedLED = 341,
		SetRedLEDFlashing = 342,
		TurnOnBlueLED = 343,
		TurnOffBlueLED = 344,
		SetBlueLEDFlashing = 345,
		TurnOnAmberLED = 346,
		TurnOffAmberLED = 347,
		SetAmberLEDFlashing = 348,
		TurnOnWarningLED = 349,
		TurnOffWarningLED = 350,
		SetWarningLEDFlashing = 351,
		TurnOnChargingLED = 352,
		TurnOffChargingLED = 353,
		SetChargingLEDFlashing = 354,
		ReportEcgInversion = 355,
		EnableEDRAlarms = 356,
		DisableEDRAlarms = 357,
		ReportEDRAlarms = 358,
		EnableEDRReporting = 359,
		DisableEDRReporting = 360,
		ReportEDRReporting = 361,
		SetNeckSEMOrientation = 362,
		HDPSetTrace = 363,
		ReportAllHDPData = 364,
		WriteHDPConfigToFlash = 365,
		ReadHDPConfigToFlash = 366,
		ReportHDPConfigValue = 367,
		ReportDesignation = 368,
		ReportChipRevisionMajor = 369,
		ReportChipRevisionMinor = 370,
		/// <summary>
		/// ReportDesignatedPillN is 371 + N, which is 185 above DesignatedPillN in the calibration
		/// enum; pill 3, for example, is 189 there and 374 here.
		/// </summary>
		ReportDesignatedPill0 = 371,
		ReportDesignatedPill1 = 372,
		ReportDesignatedPill2 = 373,
		ReportDesignatedPill3 = 374,
		ReportDesignatedPill4 = 375,
		ReportDesignatedPill5 = 376,
		ReportDesignatedPill6 = 377,
		ReportDesignatedPill7 = 378,
		ReportActivePillDesignations = 379,
		/// <summary>
		/// The numbering jumps from 379 to 429 here.
		/// </summary>
		SetAutomaticSEMOrientation = 429,
		ReportEarliestTimeSeconds = 430,
		ReportEarliestTimeMinutes = 431,
		ReportEarliestTimeHours = 432,
		ReportEarliestTimeDay = 433,
		ReportEarliestTimeMonthCentury = 434,
		ReportEarliestTimeYear = 435,
		ReportRTCCalibrationFlashMemoryValue = 439,
		ReportRTCCalibrationErrorCount = 440,
		ReportBatteryShutdownVoltage = 441,
		ReportRechargeLowVoltage = 442,
		ReportRechargeHighVoltage = 443,
		ReportFullChargeVoltage = 444,
		ReportDockType = 445,
		ReportBluetoothCurrentActualPowerState = 446,
		ReportCorePillCurrentActualPowerState = 447,
		ReportPowerSavingStatus = 448,
		ReportGSRSamplingRate = 453,
		ResendLastRadioProtocolPacket = 456,
		EnableRadioProtocolMode = 457,
		DisableRadioProtocolMode = 458,
		EnableDefaultRadioProtocolMode = 459,
		DisableDefaultRadioProtocolMode = 460,
		ReportDefaultRadioProtocolMode = 461,
		/// <summary>
		/// NoOperation is 0, so a default or zeroed value reads as NoOperation rather than
		/// Undefined.
		/// </summary>
		NoOperation = 0,
		/// <summary>
		/// Not a command: marks a request with no operating mode.
		/// </summary>
		Undefined = -1,
	}
	public enum SemRadioProtocolMessageType : int
	{
		/// <summary>
		/// The sixteen types before MAX run 0 to 15 with no gaps, so MAX equals their count and can
		/// size an array indexed by this enum. A type added ahead of it would need MAX raised.
		/// </summary>
		EnvelopeEnd = 0,
		EnvelopeStart = 1,
		Checksum = 2,
		SensorId = 3,
		HeartRate = 4,
		HeartRateConfidence = 5,
		RespRate = 6,
		RespRateConfidence = 7,
		SkinTemp = 8,
		BodyPosition = 9,
		Motion = 10,
		SubjectAlarms = 11,
		PWI = 12,
		Battery = 13,
		DeviceAlarms = 14,
		SessionTime = 15,
		MAX = 16,
	}
	public enum SemSummaryReportingMode : int
	{
		/// <summary>
		/// OnECGHeartRate is 0 and is therefore the default mode.
		/// </summary>
		OnECGHeartRate = 0,
		OnSummaryBlock = 1,
		Adaptive = 2,
	}
	public enum SemThresholdType : int
	{
		/// <summary>
		/// UNKNOWN is 0, so a default value names no threshold.
		/// </summary>
		UNKNOWN = 0,
		HeartRateHigh = 1,
		HeartRateLow = 2,
		RespirationRateHigh = 3,
		RespirationRateLow = 4,
	}
	[Flags]
	public enum SerialConnectionType : int
	{
		/// <summary>
		/// The four kinds are bits 1, 2, 4 and 8 and can be combined; Wired | Bluetooth is 3, while
		/// None (0) means no kind is set.
		/// </summary>
		None = 0x0000,
		Wired = 0x0001,
		Bluetooth = 0x0002,
		IWrapDongle = 0x0004,
		BlueoneBT = 0x0008,
	}
	public enum SetRealTimeClock : int
	{
		/// <summary>
		/// None is 0, so a default value asks for neither UTC nor local time.
		/// </summary>
		None = 0,
		UTC = 1,
		Local = 2,
	}
	[Flags]
	public enum SpO2Alarm : int
	{
		/// <summary>
		/// There are six alarm bits, from 0x01 to 0x20. BadPulse | LowPerfusion, for example, is
		/// 0x24, which is 36.
		/// </summary>
		None = 0x0000,
		SensorAlarm = 0x0001,
		OutOfTrack = 0x0002,
		BadPulse = 0x0004,
		SensorDisconnected = 0x0008,
		MarginalPerfusion = 0x0010,
		LowPerfusion = 0x0020,
	}
	[Flags]
	public enum SubjectAlarm : int
	{
		/// <summary>
		/// There are sixteen alarm bits filling the low 16 bits, so all set gives 0xFFFF (65535).
		/// HeartRateHigh_ECG | FallDetected is 0x1001.
		/// </summary>
		None = 0x0000,
		HeartRateHigh_ECG = 0x0001,
		HeartRateLow_ECG = 0x0002,
		HeartRateHigh_BroadComplex = 0x0004,
		BreathingRateHigh_Impedance = 0x0008,
		BreathingRateLow_Impedance = 0x0010,
		BreathingRateApnea_Impedance = 0x0020,
		BreathingRateHigh_BeltSensor = 0x0040,
		BreathingRateLow_BeltSensor = 0x0080,
		BreathingRateApnea_BeltSensor = 0x0100,
		BreathingRateHigh_EDR = 0x0200,
		BreathingRateLow_EDR = 0x0400,
		FallSuspected = 0x0800,
		FallDetected = 0x1000,
		PanicButton = 0x2000,
		SpO2Low = 0x4000,
		HeartRateIrregularRhythm = 0x8000,
	}
	public enum ThermistorType : int
	{
		Bottom = 1,
		/// <summary>
		/// Top is 0 even though it is listed second, so a default value is Top.
		/// </summary>
		Top = 0,
	}
	public enum VoltageBatteryType : int
	{
		External = 1,
		ExternalV2 = 2,
		/// <summary>
		/// SEM is 0, so a default value is SEM rather than either external type.
		/// </summary>
		SEM = 0,
	}
}
