using System.Collections.Generic;

namespace MelbeLio
{
    /// <summary>
    /// Readings starts as null and is never created here, so callers must assign a list before
    /// adding to it.
    /// </summary>
    public class BodyCapReadingCollection
    {
        #region Fields (2)

        private uint _capId = 0;
        private List<BodyCapReading> _readingList = null;

        #endregion Fields
        #region Properties (2)

        /// <summary>
        /// PillId is the COM ID of the Maxim IC and can be used as a unique device identifier.
        /// </summary>
        public uint PillId
        {
            get { return _capId; }
            set { _capId = value; }
        }

        /// <summary>
        /// The property hands back the stored list itself, so changes made through it affect this
        /// collection.
        /// </summary>
        public List<BodyCapReading> Readings
        {
            get { return _readingList; }
            set { _readingList = value; }
        }

        #endregion Properties
    }
}
