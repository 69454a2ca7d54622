namespace GalraRix
{
    /// <summary>
    ///  Encapsulates an altimeter pressure reading from the SEM device.
    /// </summary>
    public sealed class AltimeterPressureEventArgs : SemMessageEventArgs
    {
        private double _pressure;

        public AltimeterPressureEventArgs(SemMessage pressureHigh, SemMessage pressureLow)
        {
            // The high byte is shifted up and joined with the low byte, then scaled by tenths:
            // high 0x27, low 0x10 gives 10000, so 1000.0.
            Pressure = ((pressureHigh.Data & 0xff) * 0x100) + (pressureLow.Data & 0xff);
            Pressure /= 10.0;

            // Both source messages are kept, high first, so the reading can be traced back.
            MessageInfo = new SemMessage[] { pressureHigh, pressureLow };
        }

        public double Pressure { get { return (_pressure); } set { _pressure = value; } }

        /// <summary>
        /// Returns a string representation of the AltimeterPressureEventArgs instance. 
        /// </summary>
        /// <returns>A new string instance representing the object state.</returns>
        public override string ToString()
        {
            return ("Altimeter: " + Pressure);
        }
    }
}
