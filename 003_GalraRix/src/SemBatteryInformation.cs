namespace GalraRix
{
	/// <summary>
	/// Battery Level
	/// </summary>
	/// <remarks>Reports the current voltage level of the Battery powered by the device. Battery voltage level lower than 24.6V is recommended to recharge or replace.  Battery range is from 0 to 100 % ( From 20.4 until 27.6 Volts )</remarks>
	public enum SemBatteryLevel
	{
		/// <summary>
		/// Battery level low
		/// </summary>
		Low = 0,
		/// <summary>
		/// Battery level is good
		/// </summary>
		Good,
		/// <summary>
		/// Battery level is excellent
		/// </summary>
		Excellent,
		/// <summary>
		/// Battery level unknown
		/// </summary>
		Unknown
	};

	/// <summary>
	/// Battery type
	/// </summary>
	/// <remarks>The following two are not user selectable options but could be reported by the equipment in the future. </remarks>
	public enum BatteryType
	{
		/// <summary>
		/// Unknown
		/// </summary>
		Unknown = 0,
		/// <summary>
		/// Standard alkaline cell
		/// </summary>
		Disposable = 1,
		/// <summary>
		/// NIMH (rechargeable) cell
		/// </summary>
		Rechargeable = 2
	};
}
