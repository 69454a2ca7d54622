namespace GalraRix
{
	/// <summary>
	/// Predefined constants that describe current status of a sensor
	/// </summary>
	/// <remarks>
	/// The validator must return no more than one error state, and no more
	/// than one invalid state.
	/// </remarks>
	public enum ValnotraDataValidatorStatus
	{
		/// <summary>
		/// Indicates that the predicate provided by the hardware checkers
		/// were not met, and the data should not be considered valid.
		/// </summary>
		Invalid = 0x01,
		/// <summary>
		/// Indicates the breathing rate confidence was below threshold.
		/// </summary>
		BRDataWarning = 0x02,
		/// <summary>
		/// Indictes the heart rate confidence was below threshold.
		/// </summary>
		HRDataWarning = 0x04,
		/// <summary>
		/// Indicates the data raised no error or warning.
		/// </summary>
		Valid = 0x00,
	}

	/// <summary>
	/// Extension methods specifically for ValnotraDataValidatorStatus.
	/// </summary>
	public static class ValnotraDataValidatorStatusExternsions
	{
		/// <summary>
		/// Converts validation status enum flags to a friendly string.
		/// </summary>
		/// <param name="status">The status value to process.</param>
		/// <returns>The status as a friendly string.</returns>
		public static string ToFriendlyString(this ValnotraDataValidatorStatus status)
		{
			// Valid is zero, so it has to be tested by equality; every other value is a
			// combination of the three flag bits.
			if (status == ValnotraDataValidatorStatus.Valid) return "Valid";
			// Each flag is tested with a bitwise AND because a single status can carry Invalid
			// together with both warning flags.
			if ((status & ValnotraDataValidatorStatus.Invalid) > 0)
			{
				if ((status & ValnotraDataValidatorStatus.HRDataWarning) > 0)
				{
					if ((status & ValnotraDataValidatorStatus.BRDataWarning) > 0)
					{
						return "Invalid: Low Respiration Confidence Warning and Low Heart Rate Confidence Warning";
					}
					else
					{
						return "Invalid: Low Heart Rate Confidence Warning";
					}
				}
				else
				{
					if ((status & ValnotraDataValidatorStatus.BRDataWarning) > 0)
					{
						return "Invalid: Low Respiration Confidence Warning";
					}
					else
					{
						// Reached when status is Invalid alone, with neither warning bit set.
						return "Invalid";
					}
				}
			}
			else
			{
				if ((status & ValnotraDataValidatorStatus.HRDataWarning) > 0)
				{
					if ((status & ValnotraDataValidatorStatus.BRDataWarning) > 0)
					{
						return "Warning: Low Respiration Confidence Warning and Low Heart Rate Confidence Warning";
					}
					else
					{
						return "Warning: Low Heart Rate Confidence Warning";
					}
				}
				else
				{
					if ((status & ValnotraDataValidatorStatus.BRDataWarning) > 0)
					{
						return "Warning: Low Respiration Confidence Warning";
					}
					else
					{
						// Only reached for values with none of the three known bits set, because
						// Valid has already returned.
						return "Warning: High Respiration and Heart Rate Confidence Warnings";
					}
				}
			}
		}
	}
}
