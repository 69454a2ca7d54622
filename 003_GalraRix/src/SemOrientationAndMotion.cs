namespace GalraRix
{
	/// <summary>
	/// Orientation or Motion
	/// </summary>
	/// <remarks>Divided into posture and motion are concerned.</remarks>
	public enum OrientationOrMotionType
	{
		/// <summary>
		/// Unknown
		/// </summary>
		Unknown = 0,
		/// <summary>
		/// Upright
		/// </summary>
		Upright = 1,
		/// <summary>
		/// 	Prone
		/// </summary>
		Prone = 2,
		/// <summary>
		/// Supine
		/// </summary>
		Supine = 3,
		/// <summary>
		/// Inverted
		/// </summary>
		Inverted = 4,
		/// <summary>
		/// Side
		/// </summary>
		Side = 5,
		/// <summary>
		/// Fall
		/// </summary>
		Fall  = 10,
		/// <summary>
		/// Moving fast
		/// </summary>
		MovingFast = 11,
		/// <summary>
		/// Moving slowly
		/// </summary>
		MovingSlowly = 12
	};

	/// <summary>
	/// BodyPositionType
	/// </summary>
	/// <remarks>Body position. This is supported by the new module</remarks>
	public enum BodyPositionType
	{
		/// <summary>
		/// Unknown
		/// </summary>
		Unknown = 0,
		/// <summary>
		/// Upright
		/// </summary>
		Upright = 1,
		/// <summary>
		/// 	Prone
		/// </summary>
		Prone = 2,
		/// <summary>
		/// Supine
		/// </summary>
		Supine = 3,
		/// <summary>
		/// Inverted
		/// </summary>
		Inverted = 4,
		/// <summary>
		/// Side
		/// </summary>
		Side = 5
	};

	/// <summary>
	/// MotionType
	/// </summary>
	/// <remarks>Motion state . This is supported by the new module</remarks>
	public enum MotionType
	{
		/// <summary>
		/// Stationary
		/// </summary>
		Stationary = 0,
		/// <summary>
		/// Moving fast
		/// </summary>
		MovingFast = 1,
		/// <summary>
		/// Moving slowly
		/// </summary>
		MovingSlowly = 2
	};
}
