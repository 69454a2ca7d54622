/*
 * Event arguments that carry one LanratiaBluetoothSensorInfo. The constructor stores it through
 * Setup, and Info exposes it read-only.
 */
using System;
    
namespace GalraRix
{
    public sealed class LanratiaBluetoothInfoEventArgs : EventArgs
    {
        #region Constructors

        public LanratiaBluetoothInfoEventArgs(LanratiaBluetoothSensorInfo sensorInfo)
        {
            Setup(sensorInfo);
        }

        #endregion
        #region Public Member Variables

        public LanratiaBluetoothSensorInfo Info
        {
            get { return info; }
        }
        
        #endregion

        #region Private Member Variables

        private LanratiaBluetoothSensorInfo info;
        
        #endregion

        #region Private Member Functions

        /// <summary>
        /// Stores the value as given, without a null check.
        /// </summary>
        private void Setup(LanratiaBluetoothSensorInfo sensorInfo)
        {
            this.info = sensorInfo;
        }

        #endregion
    }
}
