using System;
using System.Collections.Generic;
using System.Threading;

namespace GalraRix
{
    public sealed partial class SemDevice
    {
        /// <summary>
        /// Every event below uses its own backing field with the same lock-free add and remove, so
        /// subscribing from several threads at once is allowed.
        /// </summary>
        public event EventHandler<RRIntervalEventArgs> RRIntervalDataReceived
        {
            add { AddEventHandler(ref vf, value); }
            remove { RemoveEventHandler(ref vf, value); }
        }

        public event EventHandler<HeartRateEventArgs> HeartRateDataReceived
        {
            add { AddEventHandler(ref vg, value); }
            remove { RemoveEventHandler(ref vg, value); }
        }

        public event EventHandler<HSIStateArgs> HSIStateChanged
        {
            add { AddEventHandler(ref vh, value); }
            remove { RemoveEventHandler(ref vh, value); }
        }

        public event EventHandler<CTEResetTemperatureEventArgs> CTEResetTemperature
        {
            add { AddEventHandler(ref vi, value); }
            remove { RemoveEventHandler(ref vi, value); }
        }

        public event EventHandler<HSIEventArgs> HSIDataReceived
        {
            add { AddEventHandler(ref vj, value); }
            remove { RemoveEventHandler(ref vj, value); }
        }

        /// <summary>
        /// The three respiration-rate events share one argument type but have separate fields, so a
        /// handler receives only the source it subscribed to.
        /// </summary>
        public event EventHandler<RespirationRateEventArgs> EDRRespirationRateDataReceived
        {
            add { AddEventHandler(ref vk, value); }
            remove { RemoveEventHandler(ref vk, value); }
        }

        public event EventHandler<RespirationRateEventArgs> BeltRespirationRateDataReceived
        {
            add { AddEventHandler(ref vl, value); }
            remove { RemoveEventHandler(ref vl, value); }
        }

        public event EventHandler<RespirationRateEventArgs> ImpedanceRespirationRateDataReceived
        {
            add { AddEventHandler(ref vm, value); }
            remove { RemoveEventHandler(ref vm, value); }
        }

        public event EventHandler<QualityConfidenceEventArgs> PhysiologcalWelfareIndexConfidenceDataReceived
        {
            add { AddEventHandler(ref vn, value); }
            remove { RemoveEventHandler(ref vn, value); }
        }

        public event EventHandler<QualityConfidenceEventArgs> ImpedanceRespirationSignalQualityDataReceived
        {
            add { AddEventHandler(ref vo, value); }
            remove { RemoveEventHandler(ref vo, value); }
        }

        public event EventHandler<QualityConfidenceEventArgs> ECGSignalQualityDataReceived
        {
            add { AddEventHandler(ref vp, value); }
            remove { RemoveEventHandler(ref vp, value); }
        }

        public event EventHandler<QualityConfidenceEventArgs> HeartRateConfidenceDataReceived
        {
            add { AddEventHandler(ref vq, value); }
            remove { RemoveEventHandler(ref vq, value); }
        }

        public event EventHandler<QualityConfidenceEventArgs> BeltRespirationSignalQualityDataReceived
        {
            add { AddEventHandler(ref vr, value); }
            remove { RemoveEventHandler(ref vr, value); }
        }

        public event EventHandler<QualityConfidenceEventArgs> EDRSignalQualityDataReceived
        {
            add { AddEventHandler(ref vs, value); }
            remove { RemoveEventHandler(ref vs, value); }
        }

        public event EventHandler<QualityConfidenceEventArgs> BreathingRateConfidenceDataReceived
        {
            add { AddEventHandler(ref vt, value); }
            remove { RemoveEventHandler(ref vt, value); }
        }

        public event EventHandler<BatteryVoltageEventArgs> BatteryVoltageDataReceived
        {
            add { AddEventHandler(ref vu, value); }
            remove { RemoveEventHandler(ref vu, value); }
        }

        public event EventHandler<BatteryVoltageEventArgs> ExternalBatteryVoltageDataReceived
        {
            add { AddEventHandler(ref vv, value); }
            remove { RemoveEventHandler(ref vv, value); }
        }

        public event EventHandler<ExternalBatteryDetectStatusEventArgs> ExternalBatteryDetectStatusDataReceived
        {
            add { AddEventHandler(ref vw, value); }
            remove { RemoveEventHandler(ref vw, value); }
        }

        public event EventHandler<ThresholdDisclousreEventArgs> ThresholdDisclosureDataReceived
        {
            add { AddEventHandler(ref vx, value); }
            remove { RemoveEventHandler(ref vx, value); }
        }

        public event EventHandler<IndicationEventArgs> IndicationDataReceived
        {
            add { AddEventHandler(ref vy, value); }
            remove { RemoveEventHandler(ref vy, value); }
        }

        public event EventHandler<CorePatchTemperatureEventArgs> CoreTemperatureDataReceived
        {
            add { AddEventHandler(ref vz, value); }
            remove { RemoveEventHandler(ref vz, value); }
        }

        public event EventHandler<BodyCapCorePillDataEventArgs> BodyCapCoreTemperatureDataReceived
        {
            add { AddEventHandler(ref wa, value); }
            remove { RemoveEventHandler(ref wa, value); }
        }

        public event EventHandler<ConfigurationResponseEventArgs> ConfigurationResponseDataReceived
        {
            add { AddEventHandler(ref wb, value); }
            remove { RemoveEventHandler(ref wb, value); }
        }

        public event EventHandler<OperationModeCompleteEventArgs> OperationModeCompleteDataReceived
        {
            add { AddEventHandler(ref wc, value); }
            remove { RemoveEventHandler(ref wc, value); }
        }

        /// <summary>
        /// Adds a handler without a lock: it combines the new delegate with the field's current
        /// value and publishes it only if no other thread changed the field in between, otherwise
        /// it retries with the fresh value. Delegates are immutable, so a raiser that has already
        /// read the field keeps invoking the old list.
        /// </summary>
        private static void AddEventHandler<T>(ref EventHandler<T> field, EventHandler<T> value) where T : EventArgs
        {
            EventHandler<T> current = field;
            EventHandler<T> expected;
            do
            {
                expected = current;
                // Combine with a null expected returns value itself, so the first subscriber needs
                // no special case. Adding the same handler twice puts it in the list twice, and it
                // is then invoked twice.
                EventHandler<T> combined = (EventHandler<T>)Delegate.Combine(expected, value);
                // CompareExchange writes combined only while the field still equals expected and
                // returns what it held; a mismatch means another add or remove won the race and
                // this loop must rebuild from that newer list.
                current = Interlocked.CompareExchange(ref field, combined, expected);
            }
            while (current != expected);
        }

        /// <summary>
        /// Removes a handler with the same compare-and-retry loop as AddEventHandler, so concurrent
        /// adds and removes never lose each other's updates.
        /// </summary>
        private static void RemoveEventHandler<T>(ref EventHandler<T> field, EventHandler<T> value) where T : EventArgs
        {
            EventHandler<T> current = field;
            EventHandler<T> expected;
            do
            {
                expected = current;
                // Remove takes out only the last occurrence of value, so a handler added twice
                // stays subscribed once. If value is not in the list the list is returned
                // unchanged, and removing the last handler yields null, which leaves the event
                // with no subscribers.
                EventHandler<T> remaining = (EventHandler<T>)Delegate.Remove(expected, value);
                current = Interlocked.CompareExchange(ref field, remaining, expected);
            }
            while (current != expected);
        }
    }
}
