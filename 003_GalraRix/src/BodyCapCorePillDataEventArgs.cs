/*
 * Carries one core pill reading as event data: a pill id, a temperature in degrees C and a session
 * time, all fixed at construction because every field is readonly.
 */
using System;

namespace GalraRix
{
    public sealed class BodyCapCorePillDataEventArgs : EventArgs
    {
        private readonly double _tempDegC;
        private readonly uint _pillId;
        private readonly DateTime _sessionTime;
        public BodyCapCorePillDataEventArgs(uint pillId, double tempDegC, DateTime sessionTime)
        {
            _tempDegC = tempDegC;
            _pillId = pillId;
            _sessionTime = sessionTime;
        }
        public DateTime SessionTime { get { return _sessionTime; } }
        public double TemperatureDegC { get { return _tempDegC; } }
        public uint PillId { get { return _pillId; } }
        /// <summary>
        /// Prints the id as eight zero-padded lowercase hex digits and leaves the session time out.
        /// </summary>
        public override string ToString() { return "[CorePillData: " + "id:" + PillId.ToString("x8") + ", " + "tempDegC:" + TemperatureDegC + ", " + "]"; }

    }
}
