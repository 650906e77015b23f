/*
 * Defines an abstract measurement module that works over a set of field strength segments within a
 * field strength range. A protected check rejects a missing or empty segment list, then validates
 * the segments and tests them against the range. Instrument checking fetches the signal generator,
 * amplifier, power meter and field probe drivers and asks the segments whether each device can
 * cover them. Sweep start, progress and finish are reported through events raised by the public
 * Fire methods. Deinit stops and disconnects whichever drivers are present before handing over to
 * the base class.
 */
using System;
using Elvadex.MeasurementLogic.Parameters;
using Elvadex.Hardware.Drivers.Parameter;
using FieldStrengthRange = Elvadex.MeasurementLogic.Parameters.FieldStrengthRange;
namespace Elvadex.MeasurementLogic.Modules
{
    /// <summary>
    /// A class defining a measurement procedure along a given set of frequencies.
    /// </summary>
    public abstract class FieldStrengthSweep : MeasurementLogicModule
    {
        private readonly FieldStrengthRange _fieldStrengthRange;
        private readonly FieldStrengthSegments _fieldStrengthSegments;

        public FieldStrengthRange FieldStrengthRange => _fieldStrengthRange;
        public FieldStrengthSegments FieldStrengthSegments => _fieldStrengthSegments;

        public event TaskProgressHandler TaskProgress;
        /// <summary>
        /// Raises TaskProgress with the given percentage only when a handler is attached, so with
        /// no subscribers the call does nothing.
        /// </summary>
        public void FireTaskProgress(int percentDone) { if (TaskProgress != null) TaskProgress(percentDone); }

        public event TaskStatusHandler SweepStarted;
        public void FireSweepStarted() { if (SweepStarted != null) SweepStarted(); }

        public event TaskStatusHandler SweepFinished;
        public void FireSweepFinished() { if (SweepFinished != null) SweepFinished(); }

        protected void CheckFieldStrengthSegmentsValidity()
        {
            // A null or empty segment list fails here with ArgumentException, before the
            // per-segment checks below could run on it.
            if (FieldStrengthSegments == null || FieldStrengthSegments.Count == 0)
                throw new ArgumentException("Frequency Segments are not defined");
            FieldStrengthSegments.CheckValidity();
            // Runs only after the segments' own validity check has passed, comparing them against
            // FieldStrengthRange.
            FieldStrengthSegments.CheckFieldStrengthRange(FieldStrengthRange);
        }

        protected override void CheckInstruments0()
        {
            PreinitInstruments();
            var markerInstrument = Instruments.GetSingleFrequencySignalGeneratorDriver(true);
            var amplifier = Instruments.GetPowerAmplifierDriver(false);
            var powerMeter = Instruments.GetPowerMeterDriver(true);
            var field = Instruments.GetFieldProbeDriver(true);
            // The probe must be set before the capability checks; the field driver's check is the
            // only one called with true.
            if (field.Probe == null)
                throw new ArgumentException("Please set the probe sensor.");
            FieldStrengthSegments.CheckDeviceCapability(markerInstrument, false);
            FieldStrengthSegments.CheckDeviceCapability(amplifier, false);
            FieldStrengthSegments.CheckDeviceCapability(powerMeter, false);
            FieldStrengthSegments.CheckDeviceCapability(field, true);
        }

        public override void Deinit()
        {
            // Each driver is fetched with false, and any that comes back null is skipped below.
            var driver = Instruments.GetSingleFrequencySignalGeneratorDriver(false);
            var amplifier = Instruments.GetPowerAmplifierDriver(false);
            var powerMeter = Instruments.GetPowerMeterDriver(false);
            var field = Instruments.GetFieldProbeDriver(false);
            if (driver != null)
            {
                driver.Stop();
                driver.Disconnect();
            }
            if (amplifier != null)
            {
                amplifier.Stop();
                amplifier.Disconnect();
            }
            if (powerMeter != null)
            {
                powerMeter.Stop();
                powerMeter.Disconnect();
            }
            // The field probe is only disconnected; unlike the other three drivers it is not
            // stopped first.
            if (field != null)
                field.Disconnect();
            // The base Deinit runs only after every driver found here has been stopped or
            // disconnected.
            base.Deinit();
        }
    }



}
