/*
 * Converts SetRealTimeClock values to and from their stored strings: None as "False", Local as
 * "Local" and UTC as "True".
 */
using System;

namespace GalraRix
{
    /// <summary>
    /// Setting to control how the RTC value gets utilized from SyncFrame RealTimeClock data pulse to initialize the session start time.
    /// </summary>
    public static class SetRealTimeClockHelper
    {
        #region STATIC METHODS -------------------------------
        public static String ToRegistryString( SetRealTimeClock setting )
        {
            switch ( setting )
            {
                // Any value other than the three listed falls through to return null.
                default: break;

                case SetRealTimeClock.None:
                    {
                        return false.ToString();
                    }

                case SetRealTimeClock.Local:
                    {
                        return "Local";
                    }

                case SetRealTimeClock.UTC:
                    {
                        return true.ToString();
                    }
            }
            return null;
        }

        public static SetRealTimeClock FromRegistryString( String setRealTimeClock )
        {
            // Comparisons are exact and case-sensitive, so "true", null or any unknown string all
            // map to None.
            if ( setRealTimeClock == false.ToString() )
            {
                return SetRealTimeClock.None;
            }

            if ( setRealTimeClock == "Local" )
            {
                return SetRealTimeClock.Local;
            }

            if ( setRealTimeClock == true.ToString() )
            {
                return SetRealTimeClock.UTC;
            }

            // None is also the result for unrecognised input, so reading back the null that
            // ToRegistryString gives for an unlisted value yields None.
            return SetRealTimeClock.None;
        }
        #endregion
    }
}
