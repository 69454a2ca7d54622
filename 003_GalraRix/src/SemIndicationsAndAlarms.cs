using System;

namespace GalraRix
{
	/// <summary>
	/// Combined Subject Status.
	/// </summary>
	public enum CombinedSubjectStatus
	{
		/// <summary>
		/// No Subject or Device Alerts or Alarms
		/// </summary>
		NoAlerts		= 0,
		/// <summary>
		/// No Life Signs
		/// </summary>
		NoLifeSigns		= 1,
		/// <summary>
		/// Subject Warning
		/// </summary>
		SubjectWarning	= 2,
		/// <summary>
		/// Subject Alert
		/// </summary>
		SubjectAlert	= 3,
		/// <summary>
		/// Device Alert
		/// </summary>
		DeviceAlert		= 4,
		/// <summary>
		/// Subject Alarm
		/// </summary>
		SubjectAlarm	= 5,
		/// <summary>
		/// Device Alarm
		/// </summary>
		DeviceAlarm		= 6,
		/// <summary>
		/// Alert/Alarm status unknown
		/// </summary>
		Unknown			= 7
	};

	/// <summary>
	/// Subject Indication
	/// </summary>
	public enum IndicationType
	{
		/// <summary>
		/// None
		/// </summary>
		None									= 0,
		/// <summary>
		/// Subject indication unknown - Either an indication that has not been defined in the latest definitions or a bit has been toggled in the flags byte that has not been defined yet.
		/// </summary>
		Unknown									= 1,
		/// <summary>
		/// ECGHeartRateTooHigh
		/// </summary>
		ECGHeartRateTooHigh						= 4,
		/// <summary>
		/// ECGHeartRateTooLow
		/// </summary>
		ECGHeartRateTooLow						= 5,
		/// <summary>
		/// BeltRespirationTooHigh
		/// </summary>
		BeltRespirationTooHigh					= 6,
		/// <summary>
		/// BeltRespirationTooLow
		/// </summary>
		BeltRespirationTooLow					= 7,
		/// <summary>
		/// BatteryLow
		/// </summary>
		BatteryLow								= 14,
		/// <summary>
		/// BatteryOK
		/// </summary>
		BatteryOK								= 15,
		/// <summary>
		/// SubjectStationary
		/// </summary>
		SubjectStationary						= 16,
		/// <summary>
		/// SubjectMovingFast
		/// </summary>
		SubjectMovingFast						= 17,
		/// <summary>
		/// OrientationUpright
		/// </summary>
		OrientationUpright						= 18,
		/// <summary>
		/// OrientationProne
		/// </summary>
		OrientationProne						= 19,
		/// <summary>
		/// OrientationSupine
		/// </summary>
		OrientationSupine						= 20,
		/// <summary>
		/// OrientationInverted
		/// </summary>
		OrientationInverted						= 21,
		/// <summary>
		/// OrientationSide
		/// </summary>
		OrientationSide							= 22,
		/// <summary>
		/// OrientationUnknown
		/// </summary>
		OrientationUnknown						= 23,
		/// <summary>
		/// ApneaWarningBelt
		/// </summary>
		ApneaWarningBelt						= 24,
		/// <summary>
		/// VitalSignGreen
		/// </summary>
		VitalSignGreen							= 25,
		/// <summary>
		/// VitalSignYellow
		/// </summary>
		VitalSignYellow							= 26,
		/// <summary>
		/// VitalSignRed
		/// </summary>
		VitalSignRed							= 27,
		/// <summary>
		/// VitalSignGrey
		/// </summary>
		VitalSignGrey							= 29,
		/// <summary>
		/// VitalSignBlue
		/// </summary>
		VitalSignBlue							= 30,
		/// <summary>
		/// NoBeltBreathingRateAvailable
		/// </summary>
		NoBeltBreathingRateAvailable			= 31,
		/// <summary>
		/// NoImpedanceBreathingRateAvailable
		/// </summary>
		NoImpedanceBreathingRateAvailable		= 33,
		/// <summary>
		/// NoECGHeartRateAvailable
		/// </summary>
		NoECGHeartRateAvailable					= 34,
		/// <summary>
		/// NoBeltRespQualityAvailable
		/// </summary>
		NoBeltRespQualityAvailable				= 36,
		/// <summary>
		/// NoHRQualityAvailable
		/// </summary>
		NoHRQualityAvailable					= 40,
		/// <summary>
		/// NoBRQualityAvailable
		/// </summary>
		NoBRQualityAvailable					= 41,
		/// <summary>
		/// NoVitalSignsAvailable
		/// </summary>
		NoVitalSignsAvailable					= 42,
		/// <summary>
		/// NoImpedanceRespQualityAvailable
		/// </summary>
		NoImpedanceRespQualityAvailable			= 43,
		/// <summary>
		/// ECG Saturation
		/// </summary>
		ECGSaturation							= 44,
		/// <summary>
		/// Subsciber has connected to Bluetooth (was Channel 1 on)
		/// </summary>
		BluetoothConnection						= 45,
		/// <summary>
		/// Bluetooth Initialisation
		/// </summary>
		BluetoothInitialisation					= 46,
		/// <summary>
		/// Bluetooth has been reset
		/// </summary>
		BluetoothReset							= 47,
		/// <summary>
		/// ImpedanceRespirationRateTooHigh
		/// </summary>
		ImpedanceRespirationRateTooHigh			= 60,
		/// <summary>
		/// ImpedanceRespirationRateTooLow
		/// </summary>
		ImpedanceRespirationRateTooLow			= 61,
		/// <summary>
		/// EDRRateTooHigh
		/// </summary>
		EDRRateTooHigh							= 62,
		/// <summary>
		/// EDRRateTooLow
		/// </summary>
		EDRRateTooLow							= 63,
		/// <summary>
		/// SEMLogFileCreateError
		/// </summary>
		SEMLogFileCreateError					= 70,
		/// <summary>
		/// DataLogFileCreateError
		/// </summary>
		DataLogFileCreateError					= 76,
		/// <summary>
		/// DataLogFileVariantCreateError
		/// </summary>
		DataLogFileVariantCreateError			= 78,
		/// <summary>
		/// SEMLogFileCreate_Success
		/// </summary>
		SEMLogFileCreate_Success					= 79,
		/// <summary>
		/// DataLogFileCreate_Success
		/// </summary>
		DataLogFileCreate_Success				= 80,
		/// <summary>
		/// SEMLogFileClose_Success
		/// </summary>
		SEMLogFileClose_Success					= 81,
		/// <summary>
		/// DataLogFileClose_Success
		/// </summary>
		DataLogFileClose_Success				= 82,
		/// <summary>
		/// LoggingActive
		/// </summary>
		LoggingActive							= 84,
		/// <summary>
		/// LoggingDisabled
		/// </summary>
		LoggingDisabled							= 85,
		/// <summary>
		/// LoggingError
		/// </summary>
		LoggingError							= 86,
		/// <summary>
		/// SemLogFileClose_Failed
		/// </summary>
		SemLogFileClose_Failed					= 87,
        /// <summary>
        /// Indicates lead off check has stared
        /// </summary>
        LeadOffCheck_Start                      = 90,
        /// <summary>
        /// Indicates lead off check is in a delay
        /// </summary>
        LeadOffCheck_Delay                      = 91,
        /// <summary>
        /// Indicates lead off check started conversions
        /// </summary>
        LeadOffCheck_Conversion                 = 92,
        /// <summary>
        /// Indicates lead off check started conversions and lead switches closed
        /// </summary>
        LeadOffCheck_Go                         = 93,
        /// <summary>
        /// Indicates lead off check completed
        /// </summary>
        LeadOffCheck_Complete                   = 94,
        /// <summary>
        /// Indicates sleep mode off
        /// </summary>
        SleepModeOff                            = 95,
        /// <summary>
        /// Indicates sleep mode on
        /// </summary>
        SleepModeOn                             = 96,
		/// <summary>
		/// CorePillDiagnostic_NoError
		/// </summary>
		CorePillDiagnostic_NoError				= 128,
		/// <summary>
		/// CorePillDiagnostic_Timeout
		/// </summary>
		CorePillDiagnostic_Timeout				= 129,
		/// <summary>
		/// CorePillDiagnostic_SensorDataCurrentInvalid
		/// </summary>
		CorePillDiagnostic_SensorDataCurrentInvalid = 130,
		/// <summary>
		/// CorePillDiagnostic_LowAverage
		/// </summary>
		CorePillDiagnostic_LowAverage			= 131,
		/// <summary>
		/// CorePillDiagnostic_ResetError
		/// </summary>
		CorePillDiagnostic_ResetError			= 132,
		/// <summary>
		/// CorePillDiagnostic_LowBattery
		/// </summary>
		CorePillDiagnostic_LowBattery			= 133,
		/// <summary>
		/// CorePillDiagnostic_SensorDataBothInvalid
		/// </summary>
		CorePillDiagnostic_SensorDataBothInvalid = 134,
		/// <summary>
		/// CorePillDiagnostic_SensorDatePrevInvalid
		/// </summary>
		CorePillDiagnostic_SensorDatePrevInvalid = 135,
		/// <summary>
		/// CorePillDiagnostic_Activation
		/// </summary>
		CorePillDiagnostic_Activation			= 136,
		/// <summary>
		/// CorePillDiagnostic_Reserved1
		/// </summary>
		CorePillDiagnostic_Reserved1			= 137,
		/// <summary>
		/// CorePillDiagnostic_Reserved2
		/// </summary>
		CorePillDiagnostic_Reserved2			= 138,
		/// <summary>
		/// CorePillDiagnostic_Reserved3
		/// </summary>
		CorePillDiagnostic_Reserved3			= 139,
		/// <summary>
		/// CorePillDiagnostic_Reserved4
		/// </summary>
		CorePillDiagnostic_Reserved4			= 140,
		/// <summary>
		/// CorePillDiagnostic_Reserved5
		/// </summary>
		CorePillDiagnostic_Reserved5			= 141,
		/// <summary>
		/// CorePillDiagnostic_Reserved6
		/// </summary>
		CorePillDiagnostic_Reserved6			= 142,
		/// <summary>
		/// CorePillDiagnostic_MissedPacket
		/// </summary>
		CorePillDiagnostic_MissedPacket			= 143,
		/// <summary>
		/// CorePillLost
		/// </summary>
		CorePillLost							= 144,
		/// <summary>
		/// AccelerationExcursionDetected
		/// </summary>
		AccelerationExcursionDetected			= 150,
		/// <summary>
		/// ConfirmingFall
		/// </summary>
		ConfirmingFall							= 151,
		/// <summary>
		/// FallConfirmed
		/// </summary>
		FallConfirmed							= 152,
		/// <summary>
		/// NoFallOrFallCancel
		/// </summary>
		NoFallOrFallCancel						= 153,
		/// <summary>
		/// ApneaWarningImpedance
		/// </summary>
		ApneaWarningImpedance					= 154,
		/// <summary>
		/// SpO2_GreenPerfusion_Format2Only
		/// </summary>
		SpO2_GreenPerfusion_Format2Only			= 155,
		/// <summary>
		/// SpO2_RedPerfusion_Format2Only
		/// </summary>
		SpO2_RedPerfusion_Format2Only			= 156,
		/// <summary>
		/// SpO2_SensorAlarm
		/// </summary>
		SpO2_SensorAlarm						= 157,
		/// <summary>
		/// SpO2_OutOfTrack
		/// </summary>
		SpO2_OutOfTrack							= 158,
		/// <summary>
		/// SpO2_BadPulse
		/// </summary>
		SpO2_BadPulse							= 159,
		/// <summary>
		/// SpO2_SensorDisconnected
		/// </summary>
		SpO2_SensorDisconnected					= 160,
		/// <summary>
		/// SpO2_MarginalPerfusion_Format1Only
		/// </summary>
		SpO2_MarginalPerfusion_Format1Only		= 161,
		/// <summary>
		/// SpO2_LowPerfusion_Format1Only
		/// </summary>
		SpO2_LowPerfusion_Format1Only			= 162,
		/// <summary>
		/// BroadPulseTachycardiaAlarm
		/// </summary>
		BroadPulseTachycardiaAlarm				= 163,
		/// <summary>
		/// LowSpO2Alarm
		/// </summary>
		LowSpO2Alarm							= 164,
		/// <summary>
		/// SubjectMovingSlowly
		/// </summary>
		SubjectMovingSlowly						= 165,
		/// <summary>
		/// SynchronisationMessage
		/// </summary>
		SynchronisationMessage					= 166,
		/// <summary>
		/// Serial0Overflow
		/// </summary>
		Serial0Overflow							= 167,
        /// <summary>
        /// Session Partial Disclosure mode set.
        /// </summary>
        SessionPartialDisclosureModeSet         = 168,
        /// <summary>
        /// Session Full Disclosure mode set.
        /// </summary>
        SessionFullDisclosureModeSet            = 169,
		/// <summary>
		/// User generated panic alarm
		/// </summary>
		UserGeneratedPanicAlarm					= 170,
		/// <summary>
		/// ButtonStateMachine_Confirming
		/// </summary>
		ButtonStateMachine_Confirming			= 171,
		/// <summary>
		/// ButtonStateMachine_AlarmAccepted
		/// </summary>
		ButtonStateMachine_AlarmAccepted		= 172,
		/// <summary>
		/// ButtonStateMachine_Inactive
		/// </summary>
		ButtonStateMachine_Inactive				= 173,
		/// <summary>
		/// ButtonStateMachine_AlarmSent
		/// </summary>
		ButtonStateMachine_AlarmSent			= 174,
		/// <summary>
		/// ButtonStateMachine_TurnOffPending
		/// </summary>
		ButtonStateMachine_TurnOffPending		= 175,
		/// <summary>
		/// ButtonStateMachine_WaitForRelease
		/// </summary>
		ButtonStateMachine_WaitForRelease		= 176,
		/// <summary>
		/// ButtonStateMachine_WaitSecondPress
		/// </summary>
		ButtonStateMachine_WaitSecondPress		= 177,
		/// <summary>
		/// ButtonStateMachine_TurningOff
		/// </summary>
		ButtonStateMachine_TurningOff			= 178,
		/// <summary>
		/// ButtonStateMachine_Closing
		/// </summary>
		ButtonStateMachine_Closing				= 179,
        /// <summary>
        /// Indicates User has entered the confirmation code to stop the recording and power off the device
        /// </summary>
        ButtonStateMachine_TurnOffConfirm       = 180,
        /// <summary>
        /// Cognitive Stimulation Task Pass
        /// </summary>
        CognitiveStimulationTaskPass            = 181,
        /// <summary>
        /// Cognitive Stimulation Task Fail
        /// </summary>
        CognitiveStimulationTaskFail            = 182,
        /// <summary>
        /// Indicates irregular rhythm (applies to device versions that support this annotation)
        /// </summary>
        IrregularRhythm                         = 183,
        /// <summary>
        /// Temperature predictor (Core Temperature) error
        /// </summary>
        PredictedCoreTemperatureError           = 184,
        /// <summary>
        /// Temperature Predictor unknown error
        /// </summary>
        PredictedCoreUnknownError               = 185,
        /// <summary>
        /// SD Card Log Files Cleared.
        /// </summary>
        SDCardLogFilesCleared                   = 188,
        /// <summary>
        /// Stimulus for ECG values due.
        /// </summary>
        StimulusForECGValuesDue                 = 189,
        /// <summary>
        /// External battery pack has battery low.
        /// </summary>
        ExternalBatteryLowCondition             = 190,
		/// <summary>
		/// Ambulatory mode has been set.
		/// </summary>
		AmbulatoryModeSet						= 192,
		/// <summary>
		/// Full disclosure mode has been set.
		/// </summary>
		FullDisclosureModeSet					= 193,
		/// <summary>
		/// PPGSpO2DeviceDiscovered
		/// </summary>
		PPGSpO2DeviceDiscovered					= 200,
		/// <summary>
		/// PPGSpO2DeviceSynchronised
		/// </summary>
		PPGSpO2DeviceSynchronised				= 201,
		/// <summary>
		/// StartUpTestLogfileDiffError
		/// </summary>
		StartUpTestLogfileDiffError				= 203,
		/// <summary>
		/// StartUpTestLogfileCMXError
		/// </summary>
		StartUpTestLogfileCMXError				= 204,
		/// <summary>
		/// StartUpTestLogfileSuccess
		/// </summary>
		StartUpTestLogfileSuccess				= 205,
		/// <summary>
		/// BluetoothConnectionInProgress
		/// </summary>
		BluetoothConnectionInProgress			= 206,
		/// <summary>
		/// BluetoothRTSCTSBlocking
		/// </summary>
		BluetoothRTSCTSBlocking					= 207,
		/// <summary>
		/// Summary15SecondBlock
		/// </summary>
		Summary15SecondBlock					= 208,
		/// <summary>
		/// Unclean mode is activated.
		/// </summary>
		UncleanModeActivated					= 209,
		/// <summary>
		/// Designation for device: HRE.
		/// This happens if after the end of activity flag has been asserted and the flag clears
		/// the GeneralSettingsData.StateTimer reads back a value >= 0x50303000
		/// </summary>
		DesignationUnknown						= 210,
		/// <summary>
		/// Designation for device: Custom Device.
		/// This happens if after the end of activity flag has been asserted and the flag clears
		/// the GeneralSettingsData.StateTimer reads back 0x50303000
		/// </summary>
		DesignationCustom						= 211,
		/// <summary>
		/// Designation for device: Activity device.
		/// This happens if after the end of activity flag has been asserted and the flag clears
		/// the GeneralSettingsData.StateTimer reads back a value greater than 0 and less than 0x50300000
		/// </summary>
		DesignationActivity						= 212,
        /// <summary>
        /// Designation out of the box.
        /// This happens in the Mouse11Event in the derived classes as well as on reset.
        /// </summary>
		DesignationFactoryDefault				= 213,
        /// <summary>
        /// DEPRECATED Build93 and later.
        /// </summary>
        [Obsolete("Designation value 3 now DesignationFactoryDefault")]
        Designation3 = 213,
        /// <summary>
        /// Designation for device that is unable to retrieve designation.
        /// This happens if after the end of activity flag has been asserted and the flag clears
        /// the GeneralSettingsData.StateTimer reads back a value that is none of the above
        /// </summary>
        Designation4 = 214,
        /// <summary>
        /// Reserved.
        /// </summary>
        Designation5 = 215,
        /// <summary>
        /// Reserved.
        /// </summary>
        Designation6 = 216,
        /// <summary>
        /// Reserved
        /// </summary>
        Designation7 = 217,
        /// <summary>
        /// Reserved
        /// </summary>
        Designation8 = 218,
		/// <summary>
		/// Reserved
		/// </summary>
		Designation9							= 219,
		/// <summary>
		/// Equipment started system logging.
		/// </summary>
		LoggingStatusActive						= 220,
		/// <summary>
		/// Equipment is about to start system logging
		/// </summary>
		LoggingStatusPending					= 221,
		/// <summary>
		/// Equipment cannot log properly
		/// </summary>
		LoggingStatusError						= 222,
		/// <summary>
		/// Equipment stopped system logging.
		/// </summary>
		LoggingStatusFinished					= 223,
		/// <summary>
		/// Host Request Logging to turn On
		/// </summary>
		LoggingStatusOpenRequest				= 224,
		/// <summary>
		/// Equipment has stalled logging
		/// </summary>
		LoggingStatusStalled					= 225,
        /// <summary>
        /// HRTC register IO operation completed successful
        /// </summary>
        HRTCRegisterIOCompleteSuccess           = 227,
        /// <summary>
        /// HRTC  register IO operation completed with error
        /// </summary>
        HRTCRegisterIOCompleteFailed            = 228,
        /// <summary>
        /// HRTC updated from RTC operation completed
        /// </summary>
        HRTCUpdatedFromRTCCompleted             = 229,
        /// <summary>
        /// RTC update request is invalid
        /// </summary>
        RTCUpdateInvalid                        = 230,
        /// <summary>
        /// RTC update is a success, HRTC is now within the threshold and can now be used
        /// </summary>
        RTCUpdateSuccess                        = 231,
        /// <summary>
        /// RTC update can not complete either because of a fault or because HRTC has not ticked enough to be usefull 
        /// or the values read from HRTC and RTC are in the distant past
        /// </summary>
        RTCUpdateImpossible                     = 232,
        /// <summary>
        /// The RTC is suspect beacuse the time read when getting updated is physically not possible ie too fast
        /// </summary>
        RTCUpdateSuspicious                     = 233,
        /// <summary>
        /// 0 = Power off, 1 = Power on
        /// </summary>
        CorePillPowerStatus                     = 234,
        /// <summary>
        /// Bluetooth power state
        /// </summary>
        BluetoothPowerState                     = 235,
        /// <summary>
        /// Battery fully charged
        /// </summary>
        BatteryFullyCharged                     = 236,
        /// <summary>
        /// Smart Dock Detection
        /// </summary>
        SmartDockDectection = 237
	};

	/// <summary>
	/// BlueGiga BGAPI parameters
	/// </summary>
	public enum BlueGigaParameter
	{
		/// <summary>
		/// PIN Code
		/// </summary>
		PinCode = 0,
		/// <summary>
		/// Bluetooth sniff code
		/// </summary>
		SniffCode = 1
	};

	/// <summary>
	/// BodyCapReadingType
	/// </summary>
	public enum CorePillReadingType
	{
		/// <summary>
		/// Respironics reading (either legacy Philips or the Respironics version of the FW)
		/// </summary>
		Respironics,
		/// <summary>
		/// Body Cap reading (was North East Reserch version of the FW prior to R&D acquisition)
		/// </summary>
		BodyCap
	};

	/// <summary>
	/// This group of enums describes external battery pack type.
	/// </summary>
	public enum ExternalBatteryType
	{
		/// <summary>
		/// Cannot determine battery pack type.
		/// </summary>
		Unknown,
		/// <summary>
		/// The versions are sourced from the id as:  id = 101 + (version * 150)
		/// For Version 1 external battery pack supports the Phillips silicon device. Version 1 external battery is backwards compatible with Re56
		/// rubber insert style of packs, therefore no version 1 will be seen of containing a plastic insert version of the id as 101 is the first plastic id.
		/// The Version 1 battery pack has a slightly lower Rds(on) and therefore there is a small improvement in battery life expectancy
		/// </summary>
		V1 = 1,
        /// <summary>
        /// Version 2 external battery pack supports the Phillips silicon device., and the Acute Instruments UV7610BD switch.  
        /// The Version 2 battery pack has also a smaller Vmin making this version not compatible with early Founders samples or prototype battery packs.
        /// The Version 2 battery pack can safely be used with V1 sensors and cables.
        /// </summary>
        V2 = 2
	};

	/// <summary>
	/// This group of enums describes detection mode for ExternalBatteryDetectStatus property.
	/// </summary>
	public enum ExternalBatteryDetectStatus
	{
		/// <summary>
		/// External battery pack detection is unknown.
		/// </summary>
		Unknown,
		/// <summary>
		/// External battery pack detection is disabled.
		/// </summary>
		Disabled,
		/// <summary>
		/// External battery pack was detected.
		/// </summary>
		Detected,
		/// <summary>
		/// External battery pack was not detected.
		/// </summary>
		NotDetected
	};

	/// <summary>
	/// Subscriber general purpose Alarm codes.
	/// </summary>
	[Flags]
	public enum GeneralAlarm
	{
		/// <summary>
		/// None
		/// </summary>
		None					= 0x00,
		/// <summary>
		/// Sensor alarm
		/// </summary>
		Sensor					= 0x01,
		/// <summary>
		/// Cardiac alarm
		/// </summary>
		Cardiac					= 0x02,
		/// <summary>
		/// Respiratory alarm
		/// </summary>
		Respiratory 			= 0x04,
		/// <summary>
		/// Fall alarm
		/// </summary>
		Fall 					= 0x08,
		/// <summary>
		/// Panic button alarm
		/// </summary>
		PanicButton				= 0x10
	};

	/// <summary>
	/// Subscriber equipment alarm codes.
	/// </summary>
	[Flags]
	public enum EquipmentAlarm
	{
		/// <summary>
		/// None
		/// </summary>
		None					= 0x00000000,
		/// <summary>
		/// Low Battery
		/// </summary>
		LowBattery				= 0x00000001,
		/// <summary>
		/// Lead Off
		/// </summary>
		LeadOff					= 0x00000002,
		/// <summary>
		/// Sensor Fault
		/// </summary>
		SensorFault				= 0x00000004,
		/// <summary>
		/// Belt Off
		/// </summary>
		BeltOff 				= 0x00000008,
		/// <summary>
		/// ECG Saturation
		/// </summary>
		ECGSaturation 			= 0x00000010,
		/// <summary>
		/// Canned Data
		/// </summary>
		CannedDataMode 			= 0x00000020,
		/// <summary>
		/// POST Error
		/// </summary>
		Accelerometer			= 0x00000040,
		/// <summary>
		/// Unclean mode active
		/// </summary>
		UncleanMode				= 0x00000080,
        /// <summary>
        /// Buffer Overflow (EQ-01 only)
        /// </summary>
        /// <important>
        /// <para><b>EQ-01 ONLY</b></para>
        /// LEGACY version of the Buffer Overflow Alarm. If you have MelbeLio.IsFullDisclosureModeAvailable or 
        /// MelbeLio.EquipmentBufferAlarmAvailable this alarm will not be generated.  Instead subscribe to the fault SEM messages
        /// that are documented in the developers guide. 
        /// </important>
		BufferOverflow			= 0x00000100

	};

	/// <summary>
	/// Subscriber equipment alarm codes to capture historic equipment buffer overflow events.
	/// </summary>
	[Flags]
	public enum EquipmentBufferAlarm
	{
		/// <summary>
		/// None
		/// </summary>
		None                    = 0x0000,
		/// <summary>
		/// ECG Saturation Buffer Overflow
		/// </summary>
		[Obsolete( "If looking for ECG Saturation use EquipmentAlarm.ECGSaturation, if looking for the buffer overflow (EQ-01 only) subscribe to fault SEM messages.", false)]
		ECGSaturation			= 0x0001,
		/// <summary>
		/// POST Error
		/// </summary>
		[Obsolete( "If looking for Accelerometer POST errors use EquipmentAlarm.Accelerometer, if looking for the buffer overflow (EQ-01 only) subscribe to fault SEM messages.", false)]
		Accelerometer			= 0x0002
	};

	/// <summary>
	/// Device designation.
	/// </summary>
	public enum DeviceDesignation
	{
		/// <summary>
		/// Unknown designation
		/// </summary>
		Unknown = 0,
		/// <summary>
		/// Custom device
		/// </summary>
		Custom = 1,
		/// <summary>
		/// Activity device
		/// </summary>
		Activity = 2,
		/// <summary>
		/// Factory default designation
		/// </summary>
		FactoryDefault = 3,
		/// <summary>
		/// Reserved
		/// </summary>
		[Obsolete("Device Designation reserved value 3 now FactoryDefault")]
		Reserved3 = 3,
		/// <summary>
		/// Reserved
		/// </summary>
		Reserved4 = 4,
		/// <summary>
		/// Reserved
		/// </summary>
		Reserved5 = 5,
		/// <summary>
		/// Reserved
		/// </summary>
		Reserved6 = 6,
		/// <summary>
		/// Reserved
		/// </summary>
		Reserved7 = 7,
		/// <summary>
		/// Reserved
		/// </summary>
		Reserved8 = 8,
		/// <summary>
		/// Reserved
		/// </summary>
		Reserved9 = 9
	};

	/// <summary>
	/// Device hardware type.
	/// </summary>
	public enum DeviceHardwareType
	{
		/// <summary>
		/// EQ-01 hardware
		/// </summary>
		EQ01 = 0,
		/// <summary>
		/// EQ-02 hardware
		/// </summary>
		EQ02 = 1,
		/// <summary>
		/// EQ-02 hardware with Giant Gecko processor
		/// </summary>
		EQ02_GiantGecko = 2,
		/// <summary>
		/// EQ-02 hardware with Atmel processor
		/// </summary>
		EQ02_Atmel = 3,
		/// <summary>
		/// Hardware type not defined
		/// </summary>
		Undefined = 63
	};

	/// <summary>
	/// Physiological welfare index.
	/// </summary>
	public enum PhysiologicalWelfareIndexType
	{
		/// <summary>
		/// Unknown
		/// </summary>
		Unknown = 0,
		/// <summary>
		/// Green
		/// </summary>
		Green = 1,
		/// <summary>
		/// Yellow
		/// </summary>
		Yellow = 2,
		/// <summary>
		/// Red
		/// </summary>
		Red = 3,
		/// <summary>
		/// Grey
		/// </summary>
		Grey = 4,
		/// <summary>
		/// Blue
		/// </summary>
		Blue = 5
	};

	/// <summary>
	/// State flags of a CTE value.
	/// </summary>
	[Flags]
	public enum CTEStateFlags
	{
		/// <summary>
		/// None
		/// </summary>
		None			= 0x00,
		/// <summary>
		/// Value is stale
		/// </summary>
		Stale			= 0x01,
		/// <summary>
		/// Value is of low quality
		/// </summary>
		LowQuality		= 0x02,
		/// <summary>
		/// Value is initializing
		/// </summary>
		Initializing	= 0x04
	};

	/// <summary>
	/// State flags of an HSI value.
	/// </summary>
	[Flags]
	public enum HSIStateFlags
	{
		/// <summary>
		/// None
		/// </summary>
		None			= 0x00,
		/// <summary>
		/// Reset
		/// </summary>
		Reset			= 0x01,
		/// <summary>
		/// Time out
		/// </summary>
		TimeOut			= 0x02,
		/// <summary>
		/// New session
		/// </summary>
		NewSession		= 0x04,
		/// <summary>
		/// Sensor changed
		/// </summary>
		SensorChanged	= 0x08,
		/// <summary>
		/// Explicit
		/// </summary>
		Explicit		= 0x10
	};
}
