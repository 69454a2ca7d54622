using System;

namespace MelbeLio
{
    internal static class BodyCapDataMerger
    {
        #region Internal Classes

        internal class BodyCapMetaData
        {
            /// <summary>
            /// PillId is the UID of the Maxim IC and will be used as a unique identifier by CyleRio to track specific devices
            /// </summary>
            public UInt32 PillId { get; set; }
            /// <summary>
            /// Temperature of the body capsule in Degrees centigrade
            /// </summary>
            public double TemperatureDegC { get; set; }
        }

        #endregion Internal Classes

        #region Static Methods

        /// <summary>
        /// Decodes the MetaData in the data block which should be a single string
        /// </summary>
        /// <param name="metaString"></param>
        /// <returns></returns>
        internal static BodyCapMetaData DecodeMetaData(String metaString)
        {
            // Only a 16-character string beginning "BC:" is parsed; anything else, including null
            // or empty, yields null rather than throwing.
            if (String.IsNullOrEmpty(metaString) || metaString.Length != 16 || !metaString.StartsWith("BC:", StringComparison.Ordinal)) return null;
            String[] bodyCapMeta = metaString.Split(new char[] { ':' });

            // Exactly three colon-separated parts are required: the prefix, a hexadecimal pill id
            // and a decimal temperature in hundredths of a degree, so 3725 becomes 37.25.
            if (bodyCapMeta.Length == 3)
            {
                try
                {
                    return new BodyCapMetaData
                    {
                        PillId = Convert.ToUInt32(bodyCapMeta[1], 16),
                        TemperatureDegC = Convert.ToInt32(bodyCapMeta[2]) / 100.0
                    };
                }
                catch
                {
                }
            }

            return null;
        }

        #endregion Static Methods
    }
}
