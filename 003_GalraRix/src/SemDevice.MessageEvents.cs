using System;
using System.Linq;
using System.IO.Ports;
using System.Management;
using System.Timers;

namespace GalraRix
{
    public sealed partial class SemDevice
    {
        /// <summary>
        /// Raised each time a downlink message <see cref="SensorIdEventArgs"/> SensorIdDataReceived
        /// </summary>
        public event EventHandler<SensorIdEventArgs> SensorIdDataReceived;
        /// <summary>
        /// Raised each time a downlink message <see cref="FaultEventArgs"/> FaultDataReceived
        /// </summary>
        public event EventHandler<FaultEventArgs> FaultDataReceived;
        /// <summary>
        /// Raised each time a downlink message <see cref="SpO2EventArgs"/> SpO2DataReceived
        /// </summary>
        public event EventHandler<SpO2EventArgs> SpO2DataReceived;
        /// <summary>
        /// Raised each time a downlink message <see cref="NoninHREventArgs"/> NoninHRDataReceived
        /// </summary>
        public event EventHandler<NoninHREventArgs> NoninHRDataReceived;
        /// <summary>
        /// Raised each time a downlink message <see cref="SerialOverflowEventArgs"/> SerialOverflowDataReceived
        /// </summary>
        public event EventHandler<SerialOverflowEventArgs> SerialOverflowDataReceived;
        /// <summary>
        /// Raised each time a downlink message <see cref="SyncrhonisationTimerEventArgs"/> SynchronisationTimerDataReceived
        /// </summary>
        public event EventHandler<SyncrhonisationTimerEventArgs> SynchronisationTimerDataReceived;
        /// <summary>
        /// Raised each rime a downlink message <see cref="HeatFluxSensorEventArgs"/> HeatFluxSensorDataReceived
        /// </summary>
        public event EventHandler<HeatFluxSensorEventArgs> HeatFluxSensorDataReceived;
        /// <summary>
        /// Raised each time a downlink message <see cref="GalvanicSkinResistanceEventArgs"/> GalvanicSkinResistanceDataReceived
        /// </summary>
        public event EventHandler<GalvanicSkinResistanceEventArgs> GalvanicSkinResistanceDataReceived;
        /// <summary>
        /// Raised each time a downlink message <see cref="PredictedCoreTemperatureEventArgs"/> PredictedCoreTemperatureDataReceived
        /// </summary>
        public event EventHandler<PredictedCoreTemperatureEventArgs> PredictedCoreTemperatureDataReceived;
        /// <summary>
        /// Raised each time a downlink message <see cref="ThermistorEventArgs"/> ThermistorDataRecevied
        /// </summary>
        public event EventHandler<ThermistorEventArgs> ThermistorDataRecevied;
        /// <summary>
        /// Raised each time a downlink message <see cref="CorePatchTemperatureEventArgs"/> DermalPatchTemperatureDataRecevied
        /// </summary>
        public event EventHandler<CorePatchTemperatureEventArgs> DermalPatchTemperatureDataRecevied;
        /// <summary>
        /// Raised each time a downlink message <see cref="AmbientTemperatureEventArgs"/> AmbientTemperatureDataReceived
        /// </summary>
        public event EventHandler<AmbientTemperatureEventArgs> AmbientTemperatureDataReceived;
        /// <summary>
        /// Raised each time a downlink message <see cref="AltimeterPressureEventArgs"/> AltimeterPressureDataRecevied
        /// </summary>
        public event EventHandler<AltimeterPressureEventArgs> AltimeterPressureDataRecevied;
        /// <summary>
        /// Raised each time a downlink message <see cref="UnknownTemperatureEventArgs"/> UnknownTemperatureDataReceived
        /// </summary>
        public event EventHandler<UnknownTemperatureEventArgs> UnknownTemperatureDataReceived;
        /// <summary>
        /// Raised each time a downlink message <see cref="ActivityCountEventArgs"/> ActivityCountDataReceived
        /// </summary>
        public event EventHandler<ActivityCountEventArgs> ActivityCountDataReceived;
        /// <summary>
        /// Raised each rime a downlink message <see cref="StepCountEventArgs"/> StepCountDataReceived
        /// </summary>
        public event EventHandler<StepCountEventArgs> StepCountDataReceived;
        /// <summary>
        /// Raised each time a downlink message <see cref="PhysiologicalStrainIndexEventArgs"/> PhysiologicalStrainIndexDataReceived
        /// </summary>
        public event EventHandler<PhysiologicalStrainIndexEventArgs> PhysiologicalStrainIndexDataReceived;
        /// <summary>
        /// Raised each time a downlink message <see cref="PhysiologicalStrainIndexEventArgs"/> EstimatedPhysiologicalStrainIndexDataReceived
        /// </summary>
        public event EventHandler<PhysiologicalStrainIndexEventArgs> EstimatedPhysiologicalStrainIndexDataReceived;
        /// <summary>
        /// Raised each time a downlink message <see cref="CoreTemperatureEstimateEventArgs"/> CoreTemperatureEstimateDataReceived
        /// </summary>
        public event EventHandler<CoreTemperatureEstimateEventArgs> CoreTemperatureEstimateDataReceived;
        /// <summary>
        /// Raised each time a downlink message <see cref="SEMDateTimeDataEventArgs"/> SEMDateTimeDataReceived
        /// </summary>
        public event EventHandler<SEMDateTimeDataEventArgs> SEMDateTimeDataReceived;
        /// <summary>
        /// Raised each time a downlink message <see cref="AccelerometerSemMessageEventArgs"/> HighResolutionAccelerometerDataReceived
        /// </summary>
        public event EventHandler<AccelerometerSemMessageEventArgs> HighResolutionAccelerometerDataReceived;
        /// <summary>
        /// Raised each time a downlink message <see cref="SemPlethEventArgs"/> PlethDataReceived
        /// </summary>
        public event EventHandler<SemPlethEventArgs> PlethDataReceived;
        /// <summary>
        /// Raised each time new frame of data from the sensor is processed, contains event args <see cref="SemDataFrameReceivedEventArgs"/>.
        /// </summary>
        internal event EventHandler<SemDataFrameReceivedEventArgs> DataFramePacketReceived;
    }
}
