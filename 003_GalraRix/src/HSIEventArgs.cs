using System;

namespace GalraRix
{
    /// <summary>
    /// Event arguments carrying a copy of the core temperature estimation data
    /// taken when the event was raised.
    /// </summary>
    public sealed class HSIEventArgs : EventArgs
    {
        private readonly CoreTempEstimationData _hsiData;

        #region Constructors
        public HSIEventArgs(CoreTempEstimationData data)
        {
            // A copy is taken so later changes to the source data do not alter what handlers see.
            _hsiData = data.CreateDTO();
        }

        #endregion

        #region Properties

        public CoreTempEstimationData Data
        { get { return _hsiData; } }

        #endregion

    }

}
