/*
 * Runs a frequency sweep as a single list measurement on one receiver, with an optional broadband
 * signal generator as the source. Init validates the segments and instruments, pushes settings to
 * the devices, merges the segments into a non-overlapping list and hands that list to the
 * receiver. Start0 validates again, waits out any suspension and then gets all the data from one
 * receiver call, raising the sweep-started, data-available and sweep-finished events around it.
 * Init must run before Start0, because Start0 reuses the merged list that only Init builds.
 */
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.MeasurementLogic.Settings;
using System;
using System.Collections.Generic;

namespace Elvadex.MeasurementLogic.Modules
{
    public class ListFrequencySweep : FrequencySweep
    {
        /// <summary>
        /// Built in Init from FrequencySegments and reused unchanged by Start0, so the receiver
        /// sweeps the same non-overlapping list it was initialised with.
        /// </summary>
        private List<FrequencySegment> frequencySegmentsActual;
        /// <summary>
        /// May stay null when no broadband generator is found, so Init only sets its parameters
        /// when one was returned.
        /// </summary>
        private BroadbandSignalGeneratorDriver signalGenerator;
        private ListFrequencyReceiverDriver receiver;

        public ListFrequencySweep(Parameters.FrequencyRange frequencyRange, Parameters.FrequencySegments frequencySegments) : base(frequencyRange, frequencySegments)
        {
        }

        public override void Init(MeasurementSettings settings)
        {
            CheckFrequencySegmentsValidity();
            CheckInstruments();
            if (FrequencySegments == null)
                throw new ArgumentException("Frequency Segments are not defined");
            if (FrequencySegments.Count == 0)
                throw new ArgumentException("Frequency Segments are not defined");
            FrequencySegments.CheckValidity();
            if (signalGenerator != null)
                signalGenerator.SetParameters(settings.GetDeviceParametersNotSetToParam(signalGenerator.DeviceTypeName, 0));
            receiver.SetParameters(settings.GetDeviceParametersNotSetToParam(receiver.DeviceTypeName, 0));
            FireTaskProgress(-1);
            // Overlapping segments are merged here before the receiver sees them, so no frequency
            // is measured twice.
            frequencySegmentsActual = FrequencySegments.GetNotOverlappingSegments();
            receiver.Init(frequencySegmentsActual);
            InitSubModules(settings);
        }

        public override void Start0()
        {
            if (FrequencySegments == null)
                throw new ArgumentException("Frequency Segments are not defined");
            if (FrequencySegments.Count == 0)
                throw new ArgumentException("Frequency Segments are not defined");
            FrequencySegments.CheckValidity();
            CheckInstruments();
            // Waits while suspended. A Stop during the wait clears IsSuspended and sets IsStopped,
            // so the method returns before any sweep event fires.
            BlockTillSuspended();
            if (IsStopped)
                return;
            FireSweepStarted();
            // IsStopped is checked only before this blocking call, so a Stop issued while it runs
            // leaves the remaining events still firing.
            FrequencyLogMagnitudeItem[] frequencyLogMagnitudeItemArray = receiver.Start(frequencySegmentsActual);
            FireDataAvailable(frequencyLogMagnitudeItemArray);
            FireSweepFinished();
        }

        protected override void CheckInstruments0()
        {
            PreinitInstruments();
            // The receiver is chosen in order: network analyzer, then impedance analyzer, then
            // list-frequency receiver. Only the last lookup passes true.
            receiver = Instruments.GetNetworkAnalyzerDriver(false);
            if (receiver == null)
                receiver = Instruments.GetImpedanceAnalyzerDriver(false);
            if (receiver == null)
                receiver = Instruments.GetListFrequencyReceiverDriver(true);
            signalGenerator = Instruments.GetBroadbandSignalGeneratorDriver(false);
            FrequencySegments.CheckDeviceCapability(signalGenerator, false);
            FrequencySegments.CheckDeviceCapability(receiver, false);
        }

        public override void Deinit()
        {
            // The receiver is disconnected before the sub-modules are deinitialised in the base
            // call, and is skipped when instrument checking never assigned one.
            if (receiver != null)
                receiver.Disconnect();
            base.Deinit();
        }
    }
}
