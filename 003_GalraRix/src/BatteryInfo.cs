/*
 * Holds one snapshot of internal and external battery readings and turns it into a graded level
 * and a charge percentage. Level and ChargePercentage each work out an internal and an external
 * result and return the larger one. The external helpers use their own tables for V2 external
 * batteries and otherwise fall back to the internal tables, which depend on Type. Readings below
 * MinVoltageThreshold count as absent. Values round-trip through ISerializable: a version number
 * is written with the data, and the reading constructor uses it to decide which keys it may ask
 * for.
 */
using System;
using System.Text;
using System.Runtime.Serialization;

namespace GalraRix
{
	[Serializable]
	public class BatteryInfo: ISerializable
	{
		/// <summary>
		/// Written by every GetObjectData call, and compared in the serialization constructor to
		/// gate the newest keys; a new field needs a higher value here and its own version check
		/// there.
		/// </summary>
		private const float _serializationVersion = 1.5f;
        /// <summary>
        /// Evaluates to 100; voltages below it give Unknown levels and 0 percent, and rule out an
        /// external battery unless its status says Detected.
        /// </summary>
        private const int MinVoltageThreshold = 1000 / 10;

		private BatteryType _type;
		private int _voltage;
		private bool _lowIndication;
		private bool _fullIndication;
		private int _externalVoltage;
		private int _externalRegulatedVoltage;
		private ExternalBatteryType _externalType;
		private bool _externalLowIndication;
		private ExternalBatteryDetectStatus _externalStatus;
		private bool _smartChargeDockDetected;

		public BatteryInfo()
		{
		    // -1 marks "no reading yet": Level then returns Unknown and ChargePercentage returns
		    // 0. ExternalStatus is not assigned here and keeps its enum default.
		    Voltage = -1;
            Type = BatteryType.Unknown;
            LowIndication = false;
            ExternalVoltage = -1;
            ExternalLowIndication = false;
            FullIndication = false;
            SmartChargeDockDetected = false;
            ExternalRegulatedVoltage = 0;
            ExternalType = ExternalBatteryType.Unknown;
		}

		/// <summary>
		/// This constructor does not chain to the parameterless one, so fields whose keys predate
		/// the stored version keep their type defaults (0, false or the enum's zero value) rather
		/// than the -1 and Unknown set above.
		/// </summary>
		public BatteryInfo(SerializationInfo info, StreamingContext context)
		{
			// Asking for a key that was never written throws, which is why each later key sits
			// behind a version check.
			float version = info.GetSingle("serializationVersion");
			Voltage = info.GetInt32("voltage");
			Type = (BatteryType)info.GetInt32("type");
			LowIndication = info.GetBoolean("lowIndication");
			if (version >= 1.1f)
			{				
				ExternalVoltage = info.GetInt32("externalVoltage");
				ExternalLowIndication = info.GetBoolean("externalLowIndication");
				if (version >= 1.3f)
				{
					ExternalStatus = (ExternalBatteryDetectStatus)info.GetInt32("externalStatus");
				}
			}
			if (version >= 1.4f)
			{
				FullIndication = info.GetBoolean("fullIndication");
				SmartChargeDockDetected = info.GetBoolean("smartBattery");
			}
		    // Version 1.5 data is the first to hold the regulated voltage and external type.
		    if (version >= _serializationVersion)
		    {
                ExternalRegulatedVoltage = info.GetInt32("externalRegulatedVoltage");
                ExternalType = (ExternalBatteryType)info.GetInt32("externalType");
		    }
		}

		public BatteryType Type { get { return _type; } set { _type = value; } }
		public int Voltage { get { return _voltage; } set { _voltage = value; } }
		public bool LowIndication { get { return _lowIndication; } set { _lowIndication = value; } }
		public bool FullIndication { get { return _fullIndication; } set { _fullIndication = value; } }
		public int ExternalVoltage { get { return _externalVoltage; } set { _externalVoltage = value; } }
        public int ExternalRegulatedVoltage { get { return _externalRegulatedVoltage; } set { _externalRegulatedVoltage = value; } }
		public ExternalBatteryType ExternalType { get { return _externalType; } set { _externalType = value; } }
		public bool ExternalLowIndication { get { return _externalLowIndication; } set { _externalLowIndication = value; } }
		public ExternalBatteryDetectStatus ExternalStatus { get { return _externalStatus; } set { _externalStatus = value; } }
		/// <summary>
		/// A detected smart charge dock always hides the external battery; otherwise a Detected
		/// status or an external voltage of at least 100 counts as present.
		/// </summary>
		public bool HasExternalBattery { get { return !SmartChargeDockDetected && (ExternalStatus == ExternalBatteryDetectStatus.Detected || ExternalVoltage >= MinVoltageThreshold); } }
		public bool SmartChargeDockDetected { get { return _smartChargeDockDetected; } set { _smartChargeDockDetected = value; } }

		public string ExternalStatusError
		{
			get
			{
				// A message comes back only when the status is Disabled and the external voltage
				// is at least 100; every other case gives null.
				if (ExternalStatus != ExternalBatteryDetectStatus.Disabled || ExternalVoltage < MinVoltageThreshold)
				{
					return null;
				}

				return "External battery input is detected, but the battery management is disabled";
			}
		}

		public SemBatteryLevel Level
		{
			get 
			{
                if (Voltage < 0)
                {
                    return SemBatteryLevel.Unknown;
                }

                // Each side can be Unknown on its own, so the merge below returns the known one
                // when only one is known.
                SemBatteryLevel internalLevel = GetBatteryLevel(Voltage, LowIndication, FullIndication);
                SemBatteryLevel externalLevel = GetExternalBatteryLevel(ExternalVoltage, ExternalLowIndication || ExternalVoltage < MinVoltageThreshold);
                if (externalLevel == SemBatteryLevel.Unknown)
                {
                    return internalLevel;
                }
                if (internalLevel == SemBatteryLevel.Unknown)
                {
                    return externalLevel;
                }
                // Picks whichever level has the larger underlying enum value; for example internal
                // Good and external Low give whichever of the two the enum numbers higher.
                return (SemBatteryLevel)Math.Max((int)internalLevel, (int)externalLevel);
			}
		}

        public SemBatteryLevel InternalLevel
        {
            get 
            {
                // No Voltage < 0 check is needed here, because GetBatteryLevel already returns
                // Unknown below 100.
                SemBatteryLevel level = GetBatteryLevel(Voltage, LowIndication, FullIndication);
                return level; 
            }
        }

        public SemBatteryLevel ExternalLevel
        {
            get 
            {
                SemBatteryLevel level = GetExternalBatteryLevel(ExternalVoltage, ExternalLowIndication);
                return level; 
            }
        }

        /// <summary>
        /// For Disposable batteries the low and full flags are ignored and only voltage counts:
        /// 2600 or less is Low, 2601 to 2999 is Good and 3000 or more is Excellent. For other types
        /// the low flag wins over the full flag; then below 4100 is Good, so 3950 with no flags is
        /// Good and 4150 is Excellent.
        /// </summary>
        private SemBatteryLevel GetBatteryLevel(int maxVoltage, bool lowIndication, bool fullIndication)
        {
            if (maxVoltage < MinVoltageThreshold)
            {
                return SemBatteryLevel.Unknown;
            }
            if (Type == BatteryType.Disposable)
            {
                if (maxVoltage <= 2600)
                {
                    return SemBatteryLevel.Low;
                }
                if (maxVoltage < 3000)
                {
                    return SemBatteryLevel.Good;
                }
            }
            else
            {
                if (lowIndication)
                {
                    return SemBatteryLevel.Low;
                }
                if (fullIndication)
                {
                    return SemBatteryLevel.Excellent;
                }
                if (maxVoltage < 4100)
                {
                    return SemBatteryLevel.Good;
                }
            }
            return SemBatteryLevel.Excellent;
        }

	    /// <summary>
	    /// Only V2 external batteries use this table: below 100 Unknown, the low flag or below 2200
	    /// Low, below 2800 Good, otherwise Excellent. Any other external type is graded by
	    /// GetBatteryLevel with the full flag off, which means the internal Type picks the table.
	    /// </summary>
	    private SemBatteryLevel GetExternalBatteryLevel(int maxVoltage, bool lowIndication)
	    {
	        if (ExternalType == ExternalBatteryType.V2)
	        {
	            if (maxVoltage < MinVoltageThreshold)
	            {
                    return SemBatteryLevel.Unknown;
	            }

                if (lowIndication || maxVoltage < 2200)
                {
                    return SemBatteryLevel.Low;
                }
                if (maxVoltage < 2800)
                {
                    return SemBatteryLevel.Good;
                }
	            return SemBatteryLevel.Excellent;
	        }
	        return GetBatteryLevel(maxVoltage, lowIndication, false);
	    }

		public int ChargePercentage
		{
			get
			{
				if (Voltage < 0)
				{
					return 0;
				}

                // Example: an internal 3780 mV on a non-disposable battery gives 42, an external
                // V2 at 2500 mV gives 67, so 67 is returned.
                return Math.Max(InternalChargePercentage, ExternalChargePercentage);
			}
		}

        public int InternalChargePercentage
        {
            get
            {
                int percentage = GetChargePercentage(Voltage);
                return percentage;
            }
        }

        public int ExternalChargePercentage
        {
            get
            {
                int percentage = GetExternalChargePercentage(ExternalVoltage);
                return percentage;
            }
        }

        /// <summary>
        /// Maps the voltage onto fixed steps with inclusive upper bounds. Disposable: 2300 or less
        /// is 20, up to 2550 is 40, up to 2750 is 60, up to 2900 is 80, and above that 100. For
        /// other types the FullIndication and both-low flags are read from the instance rather than
        /// passed in, and they take priority over the voltage; for example 3850 with no flags falls
        /// into the 3900 step and gives 67.
        /// </summary>
        private int GetChargePercentage(int maxVoltage)
        {
            if (maxVoltage < MinVoltageThreshold)
            {
                return 0;
            }
            if (Type == BatteryType.Disposable)
            {
                if (maxVoltage <= 2300)
                {
                    return 20;
                }
                if (maxVoltage <= 2550)
                {
                    return 40;
                }
                if (maxVoltage <= 2750)
                {
                    return 60;
                }
                if (maxVoltage <= 2900)
                {
                    return 80;
                }
                return 100;
            }
            if (FullIndication)
            {
                return 100;
            }
            // Only when both the internal and the external low flags are set; a single low flag
            // leaves the result to the voltage steps.
            if (LowIndication && ExternalLowIndication)
            {
                return 20;
            }
            if (maxVoltage <= 3720)
            {
                return 17;
            }
            if (maxVoltage <= 3770)
            {
                return 33;
            }
            if (maxVoltage <= 3800)
            {
                return 42;
            }
            if (maxVoltage <= 3820)
            {
                return 50;
            }
            if (maxVoltage <= 3900)
            {
                return 67;
            }
            if (maxVoltage < 4100)
            {
                return 84;
            }
            return 100;
        }

        /// <summary>
        /// The V2 steps use exclusive bounds, unlike the inclusive ones in GetChargePercentage, so
        /// 2350 is not below 2350 and lands on 50. Other external types reuse the internal table,
        /// again keyed on Type.
        /// </summary>
        private int GetExternalChargePercentage(int maxVoltage)
        {
            if (ExternalType == ExternalBatteryType.V2)
            {
                if (maxVoltage < MinVoltageThreshold)
                {
                    return 0;
                }
                // These flags are the same instance flags that GetChargePercentage checks, so they
                // apply to the external percentage as well.
                if (FullIndication)
                {
                    return 100;
                }
                if (LowIndication && ExternalLowIndication)
                {
                    return 20;
                }
                if (maxVoltage < 2200)
                {
                    return 17;
                }
                if (maxVoltage < 2300)
                {
                    return 33;
                }
                if (maxVoltage < 2350)
                {
                    return 42;
                }
                if (maxVoltage < 2400)
                {
                    return 50;
                }
                if (maxVoltage < 2600)
                {
                    return 67;
                }
                if (maxVoltage < 2800)
                {
                    return 84;
                }
                return 100;
            }
            return GetChargePercentage(maxVoltage);
        }

		/// <summary>
		/// Always writes every key under the current version, so the reading constructor reads all
		/// of them back. The key strings must match the ones it asks for.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("serializationVersion", _serializationVersion);
			info.AddValue("voltage", Voltage);
			info.AddValue("type", (int)Type);
			info.AddValue("lowIndication", LowIndication);
			info.AddValue("externalVoltage", ExternalVoltage);
			info.AddValue("externalLowIndication", ExternalLowIndication);
			info.AddValue("externalStatus", (int)ExternalStatus);
			info.AddValue("fullIndication", FullIndication);
			info.AddValue("smartBattery", SmartChargeDockDetected);
            info.AddValue("externalRegulatedVoltage", ExternalRegulatedVoltage);
            info.AddValue("externalType", (int)ExternalType);
		}

		/// <summary>
		/// The hash is taken from the fields Equals compares.
		/// </summary>
		public override int GetHashCode()
		{
			// XOR of the same ten stored values that Equals compares, so equal instances hash
			// alike; derived properties take no part.
			return Voltage ^ Type.GetHashCode() ^ LowIndication.GetHashCode() ^ ExternalVoltage ^
				ExternalLowIndication.GetHashCode() ^ ExternalStatus.GetHashCode() ^ FullIndication.GetHashCode() ^
				SmartChargeDockDetected.GetHashCode() ^ ExternalRegulatedVoltage ^ ExternalType.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			// Both null and objects of another type fail the as-cast and compare unequal.
			BatteryInfo b = obj as BatteryInfo;
			if (b == null)
			{
				return false;
			}

			return
                Voltage == b.Voltage &&
                Type == b.Type &&
                LowIndication == b.LowIndication &&
				ExternalVoltage == b.ExternalVoltage &&
				ExternalLowIndication == b.ExternalLowIndication &&
				ExternalStatus == b.ExternalStatus &&
				FullIndication == b.FullIndication &&
				SmartChargeDockDetected == b.SmartChargeDockDetected &&
				ExternalRegulatedVoltage == b.ExternalRegulatedVoltage &&
				ExternalType == b.ExternalType;
		}

		/// <summary>
		/// Overwrites this instance in place, so existing references see the copied values. A new
		/// field has to be added here as well as in Equals, GetHashCode, GetObjectData and the
		/// serialization constructor.
		/// </summary>
		internal void CloneFrom(BatteryInfo s)
		{
			Voltage = s.Voltage;
			Type = s.Type;
			LowIndication = s.LowIndication;
			ExternalVoltage = s.ExternalVoltage;
			ExternalLowIndication = s.ExternalLowIndication;
			ExternalStatus = s.ExternalStatus;
			FullIndication = s.FullIndication;
			SmartChargeDockDetected = s.SmartChargeDockDetected;
			ExternalRegulatedVoltage = s.ExternalRegulatedVoltage;
			ExternalType = s.ExternalType;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			// Produces three lines: the internal values, the external values and the external
			// status.
			sb.AppendLine("Internal battery: " + Type + "; " + Voltage + " mV; lowInd: " + LowIndication + "; fullInd: " + FullIndication + "; smartCharge: " + SmartChargeDockDetected);
			sb.AppendLine("External battery: " + ExternalVoltage + " mV; lowInd: " + ExternalLowIndication + "; type: " + ExternalType + "; regulated: " + ExternalRegulatedVoltage);
			sb.Append("External battery status: " + ExternalStatus);
			return sb.ToString();
		}
	}
}
