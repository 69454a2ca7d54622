using System;

namespace GalraRix
{
	/// <summary>
	/// Default implementation of a Data Validator for MelbeLio decoded output.
	/// </summary>
	/// <remarks>Not guaranteed valid for the CORE.</remarks>
	public class ValnotraDefaultDataValidator : IValnotraDataValidator
	{
		#region ctors
		/// <summary>
		/// Definte a data validator for MelbeLio and the sensor being sampled.
		/// </summary>
		/// <param name="hrcThreshold">Min acceptable HR confidence.</param>
		/// <param name="brcThreshold">Min acceptable BR confidence.</param>
		public ValnotraDefaultDataValidator(double hrcThreshold = 80, double brcThreshold = 80)
		{
			// Thresholds are clamped to 0 through 100; for example 150 becomes 100 and -5 becomes
			// 0.
			HRCThreshold = Math.Min(100, Math.Max(0, hrcThreshold));
			BRCThreshold = Math.Min(100, Math.Max(0, brcThreshold));
		}

		#endregion
		#region members

		private double _hrcThreshold;
		/// <summary>
		/// Gets and sets the minimum threshold for heart rate confidence value before marking valid.
		/// </summary>
		public double HRCThreshold
		{
			get
			{
				return _hrcThreshold;
			}
			set
			{
				// The setters do not clamp, so values outside 0 to 100 set here are used as given.
				_hrcThreshold = value;
			}
		}

		private double _brcThreshold;
		/// <summary>
		/// Gets and sets the minimum threshold for the breathing rate confidence value before marking valid.
		/// </summary>
		public double BRCThreshold
		{
			get
			{
				return _brcThreshold;
			}
			set
			{
				_brcThreshold = value;
			}
		}

		#endregion
		#region IValnotraDataValidator member implementation

		/// <summary>
		/// Validates whether or not the data from the sensor meets specified
		/// thresholds.
		/// </summary>
		/// <param name="data">The sensor response data to parse.</param>
		/// <returns>Whether or not the data is valid.</returns>
		public ValnotraDataValidatorStatus Validate(SemSummaryInfo data)
		{
			ValnotraDataValidatorStatus valid = ValnotraDataValidatorStatus.Valid;
			// Negative ECG rate, unverified session time or null data all set the Invalid flag.
			if (data == null || data.HeartRate.ECGRate < 0 || !data.IsSessionTimeVerified)
			{
				valid = valid | ValnotraDataValidatorStatus.Invalid;
			}
			if (data == null)
			{
				// With null data only Invalid can be returned; the alarm and confidence checks
				// below need a non-null record.
				return valid;
			}

			// Check the alarms and update status as needed.
			if (data.Alarms.IsUncleanMode)
			{
				valid = valid | ValnotraDataValidatorStatus.Invalid;

			}
			// Each equipment alarm is tested by mask, so it is found even when other alarm bits
			// are set.
			if ((data.Alarms.Sensor & EquipmentAlarm.BeltOff) == EquipmentAlarm.BeltOff)
			{
				valid = valid | ValnotraDataValidatorStatus.Invalid;

			}
			if ((data.Alarms.Sensor & EquipmentAlarm.LeadOff) == EquipmentAlarm.LeadOff)
			{
				valid = valid | ValnotraDataValidatorStatus.Invalid;

			}

			// Set the flags if the confidence scores are too low.
			if (data.QualityConfidence.BreathingRateConfidence < BRCThreshold)
			{
				valid = valid | ValnotraDataValidatorStatus.BRDataWarning;
			}
			if (data.QualityConfidence.HeartRateConfidence < HRCThreshold)
			{
				valid = valid | ValnotraDataValidatorStatus.HRDataWarning;
			}

			// Return validation flags.
			return valid;
		}
		#endregion
	}

}
