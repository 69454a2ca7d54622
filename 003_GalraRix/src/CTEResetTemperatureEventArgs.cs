using System;

namespace GalraRix
{
    /// <summary>
    /// Both values stay null unless the producer fills them; callers must handle a reset that
    /// carries no start temperature.
    /// </summary>
    public sealed class CTEResetTemperatureEventArgs : EventArgs
    {
        /// <summary>
        /// Start Temp of the while estimation phase which in Core 5 is Core temp at the time of patch detach
        /// </summary>
        public float? StartTemperature { get; set; }

        /// <summary>
        /// Start TempTTL of the while estimation phase which in Core 5 is Core tempTTL at the time of patch detach,
        /// Reported from Core 7.0
        /// </summary>
        public int? StartTemperatureTTL { get; set; }
    }
}
