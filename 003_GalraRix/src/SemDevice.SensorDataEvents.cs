/*
 * Exposes one public event for each kind of sensor or device report from SemDevice, and each event
 * has its own private delegate field. Every add and remove accessor passes its field by reference
 * to one of two static helpers. The helpers replace the field's subscriber list without a lock,
 * using a compare-and-swap retry loop, so subscriptions made from several threads at once are not
 * lost. Because delegates are immutable, reading a backing field gives a fixed snapshot of
 * subscribers, and later subscriptions replace the field rather than change that snapshot.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace GalraRix
{
    public sealed partial class SemDevice
    {
        // Backing fields of the events below.
        private EventHandler<RRIntervalEventArgs> RRIntervalRecorded;
        private EventHandler<HeartRateEventArgs> HeartRateRecorded;
        private EventHandler<HSIStateArgs> HSIStateUpdated;
        private EventHandler<CTEResetTemperatureEventArgs> CTEResetTemperatureThresholdChanged;
        private EventHandler<HSIEventArgs> HSIUpdated;
        /// <summary>
        /// The three respiration-rate sources share one argument type but keep separate fields, so
        /// a subscriber to one source never receives another source's readings.
        /// </summary>
        private EventHandler<RespirationRateEventArgs> EDRRespirationRateRecorded;
        private EventHandler<RespirationRateEventArgs> BeltSensorRespirationRateRecorded;
        private EventHandler<RespirationRateEventArgs> ImpedanceRespirationRateRecorded;
        /// <summary>
        /// These seven quality and confidence events share QualityConfidenceEventArgs, and each has
        /// its own field, so handlers are told apart by the event they subscribed to rather than by
        /// argument type.
        /// </summary>
        private EventHandler<QualityConfidenceEventArgs> PwiConfidenceRecorded;
        private EventHandler<QualityConfidenceEventArgs> ImpedanceSignalQualityRecorded;
        private EventHandler<QualityConfidenceEventArgs> ECGSignalQualityRecorded;
        private EventHandler<QualityConfidenceEventArgs> ECGConfidenceRecorded;
        private EventHandler<QualityConfidenceEventArgs> BeltSensorSignalQualityRecorded;
        private EventHandler<QualityConfidenceEventArgs> EDRSignalQualityRecorded;
        private EventHandler<QualityConfidenceEventArgs> RespirationConfidenceRecorded;
        /// <summary>
        /// Internal and external battery voltage share an argument type but are held apart, and the
        /// internal one is exposed as BatteryVoltageDataReceived.
        /// </summary>
        private EventHandler<BatteryVoltageEventArgs> InternalBatteryVoltageRecorded;
        private EventHandler<BatteryVoltageEventArgs> ExternalBatteryVoltageRecorded;
        private EventHandler<ExternalBatteryDetectStatusEventArgs> ExternalBatteryDetectStatusRecorded;
        private EventHandler<ThresholdDisclousreEventArgs> ThreshContentsDisclosureRecorded;
        private EventHandler<IndicationEventArgs> IndicationRecorded;
        private EventHandler<CorePatchTemperatureEventArgs> PillCorePatchTemperatureRecorded;
        private EventHandler<BodyCapCorePillDataEventArgs> BodyCapCorePillDataRecorded;
        private EventHandler<ConfigurationResponseEventArgs> ConfigurationResponseRecorded;
        private EventHandler<OperationModeCompleteEventArgs> OperationModeCompleteRecorded;

        public event EventHandler<RRIntervalEventArgs> RRIntervalDataReceived
        {
            // Subscribing with a null handler leaves the list as it was, because Delegate.Combine
            // returns the non-null operand when the other is null.
            add { AddEventHandler(ref RRIntervalRecorded, value); }
            // Unsubscribing a handler that was never added changes nothing and throws nothing,
            // because Delegate.Remove then returns the list unchanged.
            remove { RemoveEventHandler(ref RRIntervalRecorded, value); }
        }

        public event EventHandler<HeartRateEventArgs> HeartRateDataReceived
        {
            add { AddEventHandler(ref HeartRateRecorded, value); }
            remove { RemoveEventHandler(ref HeartRateRecorded, value); }
        }

        public event EventHandler<HSIStateArgs> HSIStateChanged
        {
            add { AddEventHandler(ref HSIStateUpdated, value); }
            remove { RemoveEventHandler(ref HSIStateUpdated, value); }
        }

        public event EventHandler<CTEResetTemperatureEventArgs> CTEResetTemperature
        {
            add { AddEventHandler(ref CTEResetTemperatureThresholdChanged, value); }
            remove { RemoveEventHandler(ref CTEResetTemperatureThresholdChanged, value); }
        }

        public event EventHandler<HSIEventArgs> HSIDataReceived
        {
            add { AddEventHandler(ref HSIUpdated, value); }
            remove { RemoveEventHandler(ref HSIUpdated, value); }
        }

        public event EventHandler<RespirationRateEventArgs> EDRRespirationRateDataReceived
        {
            add { AddEventHandler(ref EDRRespirationRateRecorded, value); }
            remove { RemoveEventHandler(ref EDRRespirationRateRecorded, value); }
        }

        public event EventHandler<RespirationRateEventArgs> BeltRespirationRateDataReceived
        {
            add { AddEventHandler(ref BeltSensorRespirationRateRecorded, value); }
            remove { RemoveEventHandler(ref BeltSensorRespirationRateRecorded, value); }
        }

        public event EventHandler<RespirationRateEventArgs> ImpedanceRespirationRateDataReceived
        {
            add { AddEventHandler(ref ImpedanceRespirationRateRecorded, value); }
            remove { RemoveEventHandler(ref ImpedanceRespirationRateRecorded, value); }
        }

        /// <summary>
        /// The public name PhysiologcalWelfareIndexConfidenceDataReceived is backed by
        /// PwiConfidenceRecorded.
        /// </summary>
        public event EventHandler<QualityConfidenceEventArgs> PhysiologcalWelfareIndexConfidenceDataReceived
        {
            add { AddEventHandler(ref PwiConfidenceRecorded, value); }
            remove { RemoveEventHandler(ref PwiConfidenceRecorded, value); }
        }

        public event EventHandler<QualityConfidenceEventArgs> ImpedanceRespirationSignalQualityDataReceived
        {
            add { AddEventHandler(ref ImpedanceSignalQualityRecorded, value); }
            remove { RemoveEventHandler(ref ImpedanceSignalQualityRecorded, value); }
        }

        public event EventHandler<QualityConfidenceEventArgs> ECGSignalQualityDataReceived
        {
            add { AddEventHandler(ref ECGSignalQualityRecorded, value); }
            remove { RemoveEventHandler(ref ECGSignalQualityRecorded, value); }
        }

        /// <summary>
        /// HeartRateConfidenceDataReceived is backed by ECGConfidenceRecorded, so heart-rate
        /// confidence handlers live in that field.
        /// </summary>
        public event EventHandler<QualityConfidenceEventArgs> HeartRateConfidenceDataReceived
        {
            add { AddEventHandler(ref ECGConfidenceRecorded, value); }
            remove { RemoveEventHandler(ref ECGConfidenceRecorded, value); }
        }

        public event EventHandler<QualityConfidenceEventArgs> BeltRespirationSignalQualityDataReceived
        {
            add { AddEventHandler(ref BeltSensorSignalQualityRecorded, value); }
            remove { RemoveEventHandler(ref BeltSensorSignalQualityRecorded, value); }
        }

        public event EventHandler<QualityConfidenceEventArgs> EDRSignalQualityDataReceived
        {
            add { AddEventHandler(ref EDRSignalQualityRecorded, value); }
            remove { RemoveEventHandler(ref EDRSignalQualityRecorded, value); }
        }

        /// <summary>
        /// BreathingRateConfidenceDataReceived stores its handlers in
        /// RespirationConfidenceRecorded.
        /// </summary>
        public event EventHandler<QualityConfidenceEventArgs> BreathingRateConfidenceDataReceived
        {
            add { AddEventHandler(ref RespirationConfidenceRecorded, value); }
            remove { RemoveEventHandler(ref RespirationConfidenceRecorded, value); }
        }

        public event EventHandler<BatteryVoltageEventArgs> BatteryVoltageDataReceived
        {
            add { AddEventHandler(ref InternalBatteryVoltageRecorded, value); }
            remove { RemoveEventHandler(ref InternalBatteryVoltageRecorded, value); }
        }

        public event EventHandler<BatteryVoltageEventArgs> ExternalBatteryVoltageDataReceived
        {
            add { AddEventHandler(ref ExternalBatteryVoltageRecorded, value); }
            remove { RemoveEventHandler(ref ExternalBatteryVoltageRecorded, value); }
        }

        public event EventHandler<ExternalBatteryDetectStatusEventArgs> ExternalBatteryDetectStatusDataReceived
        {
            add { AddEventHandler(ref ExternalBatteryDetectStatusRecorded, value); }
            remove { RemoveEventHandler(ref ExternalBatteryDetectStatusRecorded, value); }
        }

        public event EventHandler<ThresholdDisclousreEventArgs> ThresholdDisclosureDataReceived
        {
            add { AddEventHandler(ref ThreshContentsDisclosureRecorded, value); }
            remove { RemoveEventHandler(ref ThreshContentsDisclosureRecorded, value); }
        }

        public event EventHandler<IndicationEventArgs> IndicationDataReceived
        {
            add { AddEventHandler(ref IndicationRecorded, value); }
            remove { RemoveEventHandler(ref IndicationRecorded, value); }
        }

        /// <summary>
        /// CoreTemperatureDataReceived uses PillCorePatchTemperatureRecorded, a different field
        /// from BodyCapCorePillDataRecorded below, and each has its own argument type.
        /// </summary>
        public event EventHandler<CorePatchTemperatureEventArgs> CoreTemperatureDataReceived
        {
            add { AddEventHandler(ref PillCorePatchTemperatureRecorded, value); }
            remove { RemoveEventHandler(ref PillCorePatchTemperatureRecorded, value); }
        }

        public event EventHandler<BodyCapCorePillDataEventArgs> BodyCapCoreTemperatureDataReceived
        {
            add { AddEventHandler(ref BodyCapCorePillDataRecorded, value); }
            remove { RemoveEventHandler(ref BodyCapCorePillDataRecorded, value); }
        }

        public event EventHandler<ConfigurationResponseEventArgs> ConfigurationResponseDataReceived
        {
            add { AddEventHandler(ref ConfigurationResponseRecorded, value); }
            remove { RemoveEventHandler(ref ConfigurationResponseRecorded, value); }
        }

        public event EventHandler<OperationModeCompleteEventArgs> OperationModeCompleteDataReceived
        {
            add { AddEventHandler(ref OperationModeCompleteRecorded, value); }
            remove { RemoveEventHandler(ref OperationModeCompleteRecorded, value); }
        }

        /// <summary>
        /// Adds value to the list held in field, retrying until no other thread has swapped the
        /// field between the read and the write. Because field is passed by ref, this one generic
        /// method updates whichever event's storage the accessor hands it.
        /// </summary>
        private static void AddEventHandler<T>(ref EventHandler<T> field, EventHandler<T> value) where T : EventArgs
        {
            // This read is only a starting guess. If it is stale, the compare-and-swap below
            // reports the newer value and the loop starts again from that value.
            EventHandler<T> current = field;
            EventHandler<T> expected;
            do
            {
                expected = current;
                // Combine builds a new delegate and leaves expected untouched, so other threads
                // holding expected never see a half-built list. The same handler added twice
                // appears twice in the list and runs twice.
                EventHandler<T> combined = (EventHandler<T>)Delegate.Combine(expected, value);
                // This stores combined only if field still holds expected, and it returns the
                // value field held in either case. For example, field holds A and this thread
                // builds A+B, but another thread first stores A+C. The call then returns A+C,
                // which differs from A, so the loop recombines to A+C+B instead of overwriting C.
                current = Interlocked.CompareExchange(ref field, combined, expected);
            }
            while (current != expected);
        }

        /// <summary>
        /// Mirrors AddEventHandler with Delegate.Remove in place of Combine. It uses the same retry
        /// loop, so a concurrent add or remove is never overwritten by a stale list.
        /// </summary>
        private static void RemoveEventHandler<T>(ref EventHandler<T> field, EventHandler<T> value) where T : EventArgs
        {
            EventHandler<T> current = field;
            EventHandler<T> expected;
            do
            {
                expected = current;
                // Remove takes out the last occurrence of value's invocation list, so a handler
                // added twice needs two removals. Removing the only remaining handler yields null,
                // which leaves the event with no subscribers.
                EventHandler<T> remaining = (EventHandler<T>)Delegate.Remove(expected, value);
                // If another thread changed the field after current was read, the swap fails and
                // returns the newer list. The removal is then redone on that list, so the other
                // thread's change survives.
                current = Interlocked.CompareExchange(ref field, remaining, expected);
            }
            while (current != expected);
        }
    }
}
