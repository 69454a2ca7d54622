/*
 * Holds one capsule temperature reading in degrees Celsius together with its time; both values are
 * fixed at construction, and the temperature defaults to 0.0.
 */
using System;

namespace MelbeLio
{
    public class BodyCapReading
    {
        private readonly DateTime _timeStamp;
        private readonly double _tempDegC;

        public BodyCapReading(DateTime time, double tempDegC = 0.0)
        {
            _timeStamp = time;
            _tempDegC = tempDegC;
        }

        public DateTime TimeStamp
        {
            get { return _timeStamp; }
        }

        public double TempDegC
        {
            get { return _tempDegC; }
        }
    }
}
