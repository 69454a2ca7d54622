namespace GalraRix
{
	/// <summary>
	/// Health device measurement type.
	/// </summary>
	public enum HDPMeasurementType
	{
		/// <summary>
		/// None
		/// </summary>
		None						= 0,
		/// <summary>
		/// SpO2 saturation
		/// </summary>
		SPO2Saturation				= 1,
		/// <summary>
		/// SpO2 pulse
		/// </summary>
		SPO2Pulse					= 2,
		/// <summary>
		/// Systolic pressure
		/// </summary>
		Systolic					= 3,
		/// <summary>
		/// Diastolic pressure
		/// </summary>
		Diastolic					= 4,
		/// <summary>
		/// Mean arterial pressure
		/// </summary>
		MAP							= 5,
		/// <summary>
		/// Blood pressure pulse
		/// </summary>
		BPPulse						= 6,
		/// <summary>
		/// Weight
		/// </summary>
		Weight						= 7,
		/// <summary>
		/// Parser error
		/// </summary>
		HDPParserError				= 899,
		/// <summary>
		/// Pulse oximeter error
		/// </summary>
		PulseOximeterError			= 900,
		/// <summary>
		/// Blood pressure meter error
		/// </summary>
		BloodpressureMeterError		= 901,
		/// <summary>
		/// Thermometer error
		/// </summary>
		ThermometerError			= 902,
		/// <summary>
		/// Weighing scale error
		/// </summary>
		WeighingScaleError			= 903,
		/// <summary>
		/// Glucose meter error
		/// </summary>
		GlucosemeterError			= 904,
		/// <summary>
		/// Cardiovascular meter error
		/// </summary>
		CardiovascularMeterError	= 905,
		/// <summary>
		/// Strength equipment error
		/// </summary>
		StrengthEquipmentError		= 906,
		/// <summary>
		/// Independent activity hub error
		/// </summary>
		IndependentActivityHubError	= 907,
		/// <summary>
		/// Blood pressure reading, keyed by its first measurement (Systolic)
		/// </summary>
		HDP_NIBP					= Systolic,
		/// <summary>
		/// SpO2 reading, keyed by its first measurement (SPO2Saturation)
		/// </summary>
		HDP_SPO2					= SPO2Saturation,
		/// <summary>
		/// Same as Systolic
		/// </summary>
		MSG_HDP_USR_DATA_TYPE_BLOOD_PRESSURE_SYSTOLIC		= Systolic,
		/// <summary>
		/// Same as Diastolic
		/// </summary>
		MSG_HDP_USR_DATA_TYPE_BLOOD_PRESSURE_DIASTOLIC		= Diastolic,
		/// <summary>
		/// Same as MAP
		/// </summary>
		MSG_HDP_USR_DATA_TYPE_BLOOD_PRESSURE_MEAN_ARTERIAL	= MAP,
		/// <summary>
		/// Same as BPPulse
		/// </summary>
		MSG_HDP_USR_DATA_TYPE_PULSE							= BPPulse,
		/// <summary>
		/// Same as SPO2Saturation
		/// </summary>
		MSG_HDP_USR_DATA_TYPE_OXIMETRY_SATURATION			= SPO2Saturation,
		/// <summary>
		/// Same as SPO2Pulse
		/// </summary>
		MSG_HDP_USR_DATA_TYPE_OXIMETRY_PULSE				= SPO2Pulse,
		/// <summary>
		/// Same as Weight
		/// </summary>
		MSG_HDP_USR_DATA_TYPE_WEIGHT						= Weight
	};

	/// <summary>
	/// Health device classification.
	/// </summary>
	public enum HdpDeviceClassification
	{
		/// <summary>
		/// Unknown
		/// </summary>
		Unknown				= 0,
		/// <summary>
		/// Oxygen saturation device
		/// </summary>
		OxygenSaturation	= 1,
		/// <summary>
		/// Blood pressure device
		/// </summary>
		BloodPressure		= 2,
		/// <summary>
		/// Weight device
		/// </summary>
		Weight				= 3
	};
}
