namespace GalraRix
{
	/// <summary>
	/// Default implementation for SCORE data validator interface.
	/// </summary>
	public static class ValnotraDataValidators
	{
		static ValnotraDataValidators()
		{
		}

		private static IValnotraDataValidator _default = null;

		/// <summary>
		/// Gets the default CORE data validator.
		/// </summary>
		public static IValnotraDataValidator DefaultValidator
		{
			get
			{
				// Lazy creation without a lock: two threads reading at once can each build a
				// validator, and one of them is discarded.
				if (_default == null)
				{
					// Uses the default thresholds of 80 for both heart rate and breathing rate
					// confidence.
					_default = new ValnotraDefaultDataValidator();
				}
				return _default;
			}
		}
	}
}
