using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace GalraRix {
    [Serializable]
    public class HdpAncillaryInfo : ISerializable {
        private const float _serializationVersion = 1.0f;

        public HdpAncillaryInfo() {
            DeviceTime = DateTime.MinValue;
            MeasurementTime = DateTime.MinValue;
            OffsetToSemTime = TimeSpan.Zero;
            SystemId = String.Empty;
            Measurements = new List<HDPMeasurementInfo>();
        }

        #region Serialization constructor

        /// <summary>
        /// Custom serialization constructor
        /// </summary>
        protected HdpAncillaryInfo(SerializationInfo info, StreamingContext context) {
            var version = info.GetSingle("Version");
            DeviceTime = info.GetDateTime("DeviceTime");
            MeasurementTime = info.GetDateTime("MeasurementTime");
            // TimeSpan has no typed getter, so it is read through GetValue and cast.
            OffsetToSemTime = (TimeSpan) info.GetValue("SemTimeOffset", typeof(TimeSpan));
            SystemId = info.GetString("SystemId");
            // The measurement list is stored under the key "DataAgeInSeconds"; that name must
            // match GetObjectData or stored data will not load.
            Measurements = (List<HDPMeasurementInfo>) info.GetValue("DataAgeInSeconds", typeof(List<HDPMeasurementInfo>));
        }

        #endregion

        public DateTime DeviceTime { get; set; }
        public DateTime MeasurementTime { get; set; }
        public TimeSpan OffsetToSemTime { get; set; }
        public string SystemId { get; set; }
        public List<HDPMeasurementInfo> Measurements { get; protected set; }

        /// <summary>
        /// Converts the device's measurement time onto the SEM clock by adding the stored offset.
        /// </summary>
        public DateTime MeasurementTimeInSemTime {
            get { return MeasurementTime.Add(OffsetToSemTime); }
        }

        /// <summary>
        /// Checked in priority order: any SPO2 value wins, blood pressure needs both systolic and
        /// diastolic, then weight. Null, empty or unmatched lists give Unknown.
        /// </summary>
        public HdpDeviceClassification ReadingClassification {
            get {
                var result = HdpDeviceClassification.Unknown;
                if (Measurements != null) {
                    if (Measurements.Count > 0) {
                        if (Measurements.Any(a => a.DataType == HDPMeasurementType.SPO2Saturation)) {
                            result = HdpDeviceClassification.OxygenSaturation;
                        } else if (Measurements.Any(a => a.DataType == HDPMeasurementType.Diastolic)
                         && Measurements.Any(a => a.DataType == HDPMeasurementType.Systolic)) {
                            result = HdpDeviceClassification.BloodPressure;
                        } else if (Measurements.Any(a => a.DataType == HDPMeasurementType.Weight)) {
                            result = HdpDeviceClassification.Weight;
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Custom serialization function
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("Version", _serializationVersion);
            info.AddValue("DeviceTime", DeviceTime);
            info.AddValue("MeasurementTime", MeasurementTime);
            info.AddValue("SemTimeOffset", OffsetToSemTime);
            info.AddValue("SystemId", SystemId);
            // Same key as the constructor reads; renaming either side breaks loading.
            info.AddValue("DataAgeInSeconds", Measurements);
        }

        /// <summary>
        /// The hash is taken from the properties Equals compares besides the measurements.
        /// </summary>
        public override int GetHashCode() {
            return DeviceTime.GetHashCode() ^ MeasurementTime.GetHashCode() ^ OffsetToSemTime.GetHashCode()
                ^ (SystemId == null ? 0 : SystemId.GetHashCode());
        }

        public override bool Equals(object obj) {
            var other = obj as HdpAncillaryInfo;
            if (other == null) {
                return false;
            }

            //compare measurements records
            if (!SafeEquals(Measurements, other.Measurements, false)) {
                return false;
            }
            if (Measurements != null) {
                if (Measurements.Count != other.Measurements.Count) {
                    return false;
                }
                // Items are compared in order, so the same measurements in a different order are
                // not equal.
                for (int i = 0; i < Measurements.Count; i++) {
                    if (!SafeEquals(Measurements[i], other.Measurements[i])) {
                        return false;
                    }
                }
            }

            //compare other properties
            return (DeviceTime == other.DeviceTime
                    && MeasurementTime == other.MeasurementTime
                    && OffsetToSemTime == other.OffsetToSemTime
                    && SystemId == other.SystemId);
        }

        /// <summary>
        /// Two nulls are equal and one null is not; when compare is false only that null check is
        /// made.
        /// </summary>
        private bool SafeEquals(object a, object b, bool compare = true) {
            if (a == null && b != null || a != null && b == null) {
                return false;
            }

            if (a == null) {
                return true;
            }

            return (!compare || a.Equals(b));
        }

        public override string ToString() {
            string[] lst = {" SystemId: ", SystemId, " DeviceTime: ", DeviceTime.ToString(), " MeasurementTime:", MeasurementTime.ToString(), " Offset:", OffsetToSemTime.ToString()};
            var sb = new StringBuilder(String.Concat(lst));

            // Measurements are appended one after another with no separator.
            if (Measurements.IsNotNullOrEmpty()) {
                sb.Append(" Measurements: [");
                foreach (var meas in Measurements) {
                    sb.Append(meas.ToString());
                }
                sb.Append("]");
            }

            return sb.ToString();
        }
    }
}
