/*
 * Gives core pill readings from two sources one read-only shape. Each constructor copies the time,
 * temperature and serial id from its source object and records which source it came from. Each
 * Equals overload then checks a source object against that copy.
 */
using System;

namespace GalraRix
{
    public class CorePillReading
    {
        private readonly CorePillReadingType _sourceType;

        private readonly DateTime _lastUpdatedTime;

        private readonly double _temperatureDeg;

        private readonly uint _serialId;

        public CorePillReading(CorePatchInfo respironicsPill)
        {
            _lastUpdatedTime = respironicsPill.LastUpdatedTime;
            _temperatureDeg = respironicsPill.Temperature;
            // A negative id, such as the -1 of a default CorePatchInfo, becomes 0 here instead of
            // wrapping to a large unsigned value.
            _serialId = ConvertSigned32BitToUnsigned(respironicsPill.SerialId);
            _sourceType = CorePillReadingType.Respironics;
        }

        public CorePillReading(BodyCapPillInfo bcPill)
        {
            _lastUpdatedTime = bcPill.LastUpdatedTime;
            _temperatureDeg = bcPill.Temperature;
            _serialId = bcPill.SerialId;
            _sourceType = CorePillReadingType.BodyCap;
        }

        private uint ConvertSigned32BitToUnsigned(int value)
        {
            if (value < 0)
                return 0;
            return (uint)value;
        }

        public bool Equals(CorePatchInfo s)
        {
            // Times and ids must match exactly and temperatures within 0.000001, and even then the
            // result is true only for a reading built from a CorePatchInfo; the argument is read
            // unchecked, so it must not be null.
            if (LastUpdatedTime == s.LastUpdatedTime &&
                SerialId == ConvertSigned32BitToUnsigned(s.SerialId) &&
                Math.Abs(TemperatureDegC - s.Temperature) < 0.000001)
                return SourceType == CorePillReadingType.Respironics;
            return false;
        }

        public bool Equals(BodyCapPillInfo s)
        {
            // The same rule applies here, but a match counts only when SourceType is BodyCap.
            if (LastUpdatedTime == s.LastUpdatedTime &&
                SerialId == s.SerialId &&
                Math.Abs(TemperatureDegC - s.Temperature) < 0.000001)
                return SourceType == CorePillReadingType.BodyCap;
            return false;
        }

        public CorePillReadingType SourceType
        {
            get { return _sourceType; }
        }

        public DateTime LastUpdatedTime
        {
            get { return _lastUpdatedTime; }
        }

        public double TemperatureDegC
        {
            get { return _temperatureDeg; }
        }

        public uint SerialId
        {
            get { return _serialId; }
        }
    }
}
