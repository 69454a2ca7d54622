//--------------------------------------------------------------------------------------------
// File: SemSummaryInfo.cs
//
// Contents: Summary data
//--------------------------------------------------------------------------------------------

namespace GalraRix
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// A class to hold the running summary of the data decoded from a sensor.
    /// </summary>
    public class SemSummaryInfo
    {
        /// <summary>
        /// Initializes a new instance of the GalraRix.SemSummaryInfo class
        /// </summary>
        public SemSummaryInfo()
        {
            // The info objects are never null, so callers can write into them directly. -1 marks
            // that no sync marker has been received.
            this.LastSyncMarker = -1;
            this.Indications = new List<SummaryIndicationItem>();
            this.HeartRate = new HeartRateInfo();
            this.BreathingRate = new BreathingRateInfo();
            this.QualityConfidence = new QualityConfidenceInfo();
            this.Temperature = new TemperatureInfo();
            this.Alarms = new ValnotraAlarms();
            this.Battery = new BatteryInfo();
            this.HSI = new HSIInfo();
            this.AccelerationRange = new AccelerationInfo();
            this.ActivityCount = new ActivityCountInfo();
            this.Thresholds = new Dictionary<SemThresholdType, int>();
            this.HdpAncillariesInfo = new Dictionary<string, HdpAncillaryInfo>();
        }

        /// <summary>Gets or sets the sensor id</summary>
        public string SensorId { get; set; }

        /// <summary>Gets or sets the session time of the summary; null until it is first set</summary>
        public DateTime? SessionTime { get; set; }

        /// <summary>Gets or sets a value indicating whether the session time comes from a verified clock</summary>
        public bool IsSessionTimeVerified { get; set; }

        /// <summary>Gets or sets a value indicating whether the sensor reports its session time as erroneous</summary>
        public bool IsSessionTimeErroneous { get; set; }

        /// <summary>Gets or sets the last synchronisation marker; negative when there is none</summary>
        public short LastSyncMarker { get; set; }

        /// <summary>Gets the indications logged while the session time was verified</summary>
        public List<SummaryIndicationItem> Indications { get; private set; }

        /// <summary>Gets or sets the data disclosure mode</summary>
        public SemDataDisclosureMode DisclosureMode { get; set; }

        /// <summary>Gets or sets the ECG filter mode</summary>
        public SemECGFilterMode ECGFilterMode { get; set; }

        /// <summary>Gets or sets the body position</summary>
        public BodyPositionType Orientation { get; set; }

        /// <summary>Gets or sets the motion</summary>
        public MotionType Motion { get; set; }

        /// <summary>Gets or sets the physiological welfare index</summary>
        public PhysiologicalWelfareIndexType PhysiologicalWelfareIndex { get; set; }

        /// <summary>Gets or sets the device designation</summary>
        public DeviceDesignation Designation { get; set; }

        /// <summary>Gets the heart rates</summary>
        public HeartRateInfo HeartRate { get; private set; }

        /// <summary>Gets the breathing rates</summary>
        public BreathingRateInfo BreathingRate { get; private set; }

        /// <summary>Gets the quality and confidence values</summary>
        public QualityConfidenceInfo QualityConfidence { get; private set; }

        /// <summary>Gets the temperatures</summary>
        public TemperatureInfo Temperature { get; private set; }

        /// <summary>Gets the alarms</summary>
        public ValnotraAlarms Alarms { get; private set; }

        /// <summary>Gets the battery state</summary>
        public BatteryInfo Battery { get; private set; }

        /// <summary>Gets the HSI values</summary>
        public HSIInfo HSI { get; private set; }

        /// <summary>Gets the acceleration extremes of the current summary block</summary>
        public AccelerationInfo AccelerationRange { get; private set; }

        /// <summary>Gets the activity counts</summary>
        public ActivityCountInfo ActivityCount { get; private set; }

        /// <summary>Gets or sets the step count</summary>
        public int StepCount { get; set; }

        /// <summary>Gets or sets the physiological strain index</summary>
        public double PhysiologicalStrainIndex { get; set; }

        /// <summary>Gets or sets the estimated physiological strain index</summary>
        public double EstimatedPhysiologicalStrainIndex { get; set; }

        /// <summary>Gets or sets the SpO2 oxygen saturation</summary>
        public double OxygenSaturation { get; set; }

        /// <summary>Gets or sets the galvanic skin resistance</summary>
        public double GalvanicSkinResistance { get; set; }

        /// <summary>Gets or sets the altimeter pressure</summary>
        public double Pressure { get; set; }

        /// <summary>Gets the disclosed thresholds by type</summary>
        public Dictionary<SemThresholdType, int> Thresholds { get; private set; }

        /// <summary>Gets the latest HDP ancillary reading of each system id</summary>
        public Dictionary<string, HdpAncillaryInfo> HdpAncillariesInfo { get; private set; }

        /// <summary>Gets the latest blood pressure reading, or null when there is none</summary>
        public AncillaryHDPBloodPressureReading LatestAHDPBloodPressureReading
        {
            get
            {
                HdpAncillaryInfo info = this.LatestHdpAncillary(HdpDeviceClassification.BloodPressure);
                return info == null ? null : new AncillaryHDPBloodPressureReading(info);
            }
        }

        /// <summary>Gets the latest oxygen saturation reading, or null when there is none</summary>
        public AncillaryHDPOxygenSaturationReading LatestAHDPOxygenSaturationReading
        {
            get
            {
                HdpAncillaryInfo info = this.LatestHdpAncillary(HdpDeviceClassification.OxygenSaturation);
                return info == null ? null : new AncillaryHDPOxygenSaturationReading(info);
            }
        }

        private HdpAncillaryInfo LatestHdpAncillary(HdpDeviceClassification classification)
        {
            return this.HdpAncillariesInfo.Values.Where(x => x.ReadingClassification == classification).OrderBy(x => x.MeasurementTimeInSemTime).LastOrDefault();
        }

        /// <summary>
        /// Creates a copy that does not change when this summary changes. List and dictionary
        /// entries are copied by reference.
        /// </summary>
        /// <returns>The copy</returns>
        public SemSummaryInfo CreateClone()
        {
            SemSummaryInfo clone = (SemSummaryInfo)this.MemberwiseClone();
            clone.Indications = new List<SummaryIndicationItem>(this.Indications);
            clone.HeartRate = new HeartRateInfo();
            clone.HeartRate.CloneFrom(this.HeartRate);
            clone.BreathingRate = new BreathingRateInfo();
            clone.BreathingRate.CloneFrom(this.BreathingRate);
            clone.QualityConfidence = new QualityConfidenceInfo();
            clone.QualityConfidence.CloneFrom(this.QualityConfidence);
            clone.Temperature = new TemperatureInfo();
            clone.Temperature.CloneFrom(this.Temperature);
            clone.Alarms = new ValnotraAlarms();
            clone.Alarms.CloneFrom(this.Alarms);
            clone.Battery = new BatteryInfo();
            clone.Battery.CloneFrom(this.Battery);
            clone.HSI = new HSIInfo();
            clone.HSI.CloneFrom(this.HSI);
            clone.AccelerationRange = new AccelerationInfo();
            clone.AccelerationRange.CloneFrom(this.AccelerationRange);
            clone.ActivityCount = new ActivityCountInfo();
            clone.ActivityCount.CloneFrom(this.ActivityCount);
            clone.Thresholds = new Dictionary<SemThresholdType, int>(this.Thresholds);
            clone.HdpAncillariesInfo = new Dictionary<string, HdpAncillaryInfo>(this.HdpAncillariesInfo);
            return clone;
        }
    }
}
