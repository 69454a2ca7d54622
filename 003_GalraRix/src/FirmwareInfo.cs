using System;

namespace GalraRix
{
    public sealed class FirmwareInfo
    {
        #region Members
        Nullable<Int32> _nMajorRelease;
        Nullable<Int32> _nMinorBuild;
        #endregion

        #region Constructors
        public FirmwareInfo()
        {
            this.MajorRelease = null;
            this.MinorBuild = null;
        }
        #endregion

        #region Properties
        /// <summary>
        /// major release number for the firmware, first part of firmware number before a decimal point.
        /// </summary>
        public Nullable<Int32> MajorRelease
        {
            get { return _nMajorRelease; }
            set { _nMajorRelease = value; }
        }

        /// <summary>
        /// 2nd part of firmware number after decimal point (2 digits only, but allow higher numbers to handle potentially messy, but wrong firmware return from the SEM)
        /// </summary>
        public Nullable<Int32> MinorBuild
        {
            get { return _nMinorBuild; }
            set { _nMinorBuild = value; }
        }

        /// <summary>
        /// Wraps the Major release and Minor build and firmware version, expressed in a float such as 1.01
        /// </summary>
        public float Version
        {
            get 
            {
                if (MajorRelease.HasValue)
                {
                    if (MinorBuild.HasValue)
                    {
                        // The two-digit minor build is scaled by 1/100, so major 1 with minor 1
                        // gives 1.01.
                        Double myVersion = ((double)MinorBuild.Value) / 100;
                        return ((float)MajorRelease.Value) + (float)myVersion;
                    }
                    else
                    {
                        return (float)MajorRelease.Value;
                    }
                }
                else
                {
                    // 0 stands for an unknown version and compares lower than any real one.
                    return (float)0;
                }
            }
        }

        public override string ToString()
        {
            if (MajorRelease.HasValue)
            {
                if (MinorBuild.HasValue)
                {
                    // The minor part is zero padded to two digits, so minor 1 shows as "1.01" in
                    // an en-US culture, distinct from minor 10.
                    return MajorRelease.Value.ToString() + System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator + MinorBuild.Value.ToString("00");
                }
                else
                {
                    // Uses the current thread's culture separator, so the text changes between
                    // locales and is not suitable for parsing.
                    return MajorRelease.Value.ToString() + System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator + "XX";
                }
            }
            else
            {
                return "X.XX";
            }
        }


        #endregion
    }
}
