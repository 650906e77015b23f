/*
 * Runs a stepped frequency sweep: for each frequency of each non-overlapping segment it configures
 * a signal generator and a measuring instrument, optionally waits, takes one level reading and
 * publishes it as one data item. CheckInstruments0 fills the five driver fields, which Init,
 * Start0 and Deinit then share; Init and Start0 both call CheckInstruments before touching any
 * driver. A broadband generator stops the single-frequency generator from being looked up, and a
 * broadband receiver or field probe stops the single-frequency receiver from being looked up.
 * Progress is reported once per finished segment.
 */
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Parameters;
using FrequencyRange = Elvadex.MeasurementLogic.Parameters.FrequencyRange;
using Elvadex.MeasurementLogic.Settings;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Elvadex.MeasurementLogic.Modules
{
    // =================================================================================================================
    public class SingleFrequencySweep : FrequencySweep
    {
        /// <summary>
        /// When this is found, no single-frequency generator is looked up, so Start0 drives no
        /// generator; Deinit powers it off and disconnects it.
        /// </summary>
        private BroadbandSignalGeneratorDriver mBroadbandSignalGenerator;
        private BroadbandSignalReceiverDriver mReceiver;
        private FieldProbeDriver mFieldProbe;
        /// <summary>
        /// Looked up in CheckInstruments0 only when neither a broadband receiver nor a field probe
        /// was found.
        /// </summary>
        private SingleFrequencyReceiverDriver mFrequencyReceiver;
        private ISingleFrequencySignalGeneratorDriver mSingleFrequencySignalGenerator;

        // --------------------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SingleFrequencySweep(FrequencyRange frequencyRange, FrequencySegments frequencySegments)
            : base(frequencyRange, frequencySegments)
        {
        }

        // --------------------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Init(MeasurementSettings settings)
        {
            CheckFrequencySegmentsValidity();
            CheckInstruments();

            FireTaskProgress(-1);

            // Now initialize the instruments
            mSingleFrequencySignalGenerator?.Init();

            // Exactly one measuring instrument is initialized, in the order broadband receiver,
            // field probe, single-frequency receiver; the last branch relies on CheckInstruments0
            // having looked up mFrequencyReceiver because the other two are null.
            if (mReceiver != null)
            {
                // The broadband receiver gets this parameter set twice, through SetParameters and
                // as the Init argument; the other two instruments get it only through
                // SetParameters.
                var receiverParameters = settings.GetDeviceParametersNotSetToParam(
                                    mReceiver.DeviceTypeName, 0);
                mReceiver.SetParameters(receiverParameters);
                mReceiver.Init(receiverParameters);
            }
            else if (mFieldProbe != null)
            {
                var fieldProbeParameters = settings.GetDeviceParametersNotSetToParam(
                                    mFieldProbe.DeviceTypeName, 0);
                mFieldProbe.SetParameters(fieldProbeParameters);
                mFieldProbe.Init();
            }
            else
            {
                var receiverParameters = settings.GetDeviceParametersNotSetToParam(
                                    mFrequencyReceiver.DeviceTypeName, 0);
                mFrequencyReceiver.SetParameters(receiverParameters);
                mFrequencyReceiver.Init();
            }

            // Sub-modules are initialized only after the instruments have their parameters.
            InitSubModules(settings);
        }

        // --------------------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Start0()
        {
            // Counts finished segments; it is a double, so the percentage at the end of each
            // segment is computed in floating point before truncation.
            double lProgress = 0;
            if (FrequencySegments == null || FrequencySegments.Count == 0)
                throw new ArgumentException("Frequency Segments are not defined");

            FrequencySegments.CheckValidity();
            CheckInstruments();

            if (mFrequencyReceiver != null)
                mFrequencyReceiver.PreStart();

            // The sweep and the progress denominator both use these merged segments, not
            // FrequencySegments itself.
            var sweepFrequencySegments = FrequencySegments.GetNotOverlappingSegments();
            FireSweepStarted();
            foreach (var lFrequencySegment in sweepFrequencySegments)
            {
                // A stop returns at once, so FireSweepFinished is not raised on this path.
                if (IsStopped) 
                    return;

                foreach (decimal item in lFrequencySegment.GetFrequencies(FrequencyUnit.MHz))
                {
                    // Waits while suspended and checks IsStopped only afterwards, so a stop leaves
                    // before any instrument is set for this point.
                    BlockTillSuspended();
                    if (IsStopped)
                        return;
                    // Adds a fixed 50 ms to every point, so 1000 points spend at least 50 s in
                    // these pauses alone.
                    Thread.Sleep(50);

                    // set SignalGenerator and SpectrumAnalyzer
                    FrequencyMagnitude frequencyMagnitude = new FrequencyMagnitude(item, FrequencyUnit.MHz);

                    // Each device gets the same order: segment parameters, then the frequency,
                    // then frequency-dependent special parameters; the generator's parameters are
                    // fetched under the SignalGeneratorDriver type.
                    if (mSingleFrequencySignalGenerator != null)
                    {
                        DeviceDriver.CallParameterValuesSetters((DeviceDriver)mSingleFrequencySignalGenerator,
                               lFrequencySegment.GetParameters(typeof(SignalGeneratorDriver), 0));
                        mSingleFrequencySignalGenerator.SetFrequency(frequencyMagnitude);
                        DeviceDriver.SetFrequencyDependentSpecialParameters(frequencyMagnitude,
                               (DeviceDriver)mSingleFrequencySignalGenerator);
                    }

                    if (mFrequencyReceiver != null)
                    {
                        DeviceDriver.CallParameterValuesSetters(mFrequencyReceiver,
                               lFrequencySegment.GetParameters(mFrequencyReceiver.DeviceType, 0));
                        mFrequencyReceiver.SetFrequency(frequencyMagnitude);
                        DeviceDriver.SetFrequencyDependentSpecialParameters(frequencyMagnitude, mFrequencyReceiver);
                    }

                    if (mFieldProbe != null)
                    {
                        DeviceDriver.CallParameterValuesSetters(mFieldProbe,
                               lFrequencySegment.GetParameters(typeof(FieldProbeDriver), 0));
                        mFieldProbe.SetFrequency(frequencyMagnitude);
                        DeviceDriver.SetFrequencyDependentSpecialParameters(frequencyMagnitude, mFieldProbe);
                    }

                    // The broadband receiver gets no SetFrequency call, only the segment
                    // parameters and the frequency-dependent special parameters.
                    if (mReceiver != null)
                    {
                        DeviceDriver.CallParameterValuesSetters(mReceiver,
                               lFrequencySegment.GetParameters(typeof(BroadbandSignalReceiverDriver), 0));
                        DeviceDriver.SetFrequencyDependentSpecialParameters(frequencyMagnitude, mReceiver);
                    }

                    // The generator starts only after every measuring instrument has been
                    // configured for this frequency.
                    mSingleFrequencySignalGenerator?.Start();

                    // The optional delay is read as a time, converted to milliseconds and
                    // truncated by the int cast, e.g. 1.5 s gives 1500 ms and 2.7 ms gives 2 ms.
                    IDeviceParameter delayParameter = (IDeviceParameter)lFrequencySegment.GetParameter("Delay", typeof(SignalGeneratorDriver), 0);
                    if (delayParameter != null)
                    {
                        TimeMagnitude delayParameterValue = new TimeMagnitude(delayParameter.ValueAsString);
                        decimal? delayValue = delayParameterValue.GetValue(TimeUnit.ms);
                        Thread.Sleep((int)delayValue.Value);
                    }

                    // Later branches overwrite earlier ones, so a broadband receiver's reading
                    // wins over a field probe's, which wins over the single-frequency receiver's;
                    // with none of them the item carries null.
                    LogMagnitude finalResult = null;
                    if (mFrequencyReceiver != null)
                        finalResult = (LogMagnitude)mFrequencyReceiver.Start();

                    if (mFieldProbe != null)
                    {
                        FieldStrengthMagnitude fieldStrengthMagnitude =
                                    (FieldStrengthMagnitude)mFieldProbe.ReadData().Total;
                        decimal? publicValue = fieldStrengthMagnitude.Value;

                        decimal? fieldStrength;
                        // Zero or negative field strength has no logarithm and is reported as -999
                        // dBuV/m; a null value makes this comparison false and falls to the
                        // conversion.
                        if (publicValue <= 0)
                            fieldStrength = -999;
                        else
                            fieldStrength = ((DecimalMagnitude<FieldStrengthUnit>)fieldStrengthMagnitude).GetValue(
                                                                             FieldStrengthUnit.dBuVperm);
                        finalResult = new LogMagnitude(fieldStrength, LogUnit.dBuVperm);
                    }

                    if (mReceiver != null)
                        finalResult = (LogMagnitude)mReceiver.Start();

                    // Publishes one item per frequency point, not one per segment.
                    FireDataAvailable(new FrequencyLogMagnitudeItem[] { new FrequencyLogMagnitudeItem(
                        new FrequencyMagnitude(item, FrequencyUnit.MHz), finalResult) });
                }

                // With 3 segments this reports 33, 66 and 100 after the first, second and third
                // segment.
                FireTaskProgress((int)((++lProgress * 100) / sweepFrequencySegments.Count));
            }
            // Raised only when every segment has been swept without a stop.
            FireSweepFinished();
        }

        // --------------------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void CheckInstruments0()
        {
            // Runs before any driver lookup.
            PreinitInstruments();

            mBroadbandSignalGenerator = Instruments.GetBroadbandSignalGeneratorDriver(false);
            if (mBroadbandSignalGenerator == null)
                mSingleFrequencySignalGenerator = Instruments.GetSingleFrequencySignalGeneratorDriver(false);

            mReceiver = Instruments.GetBroadbandSignalReceiverDriver(false);
            mFieldProbe = Instruments.GetFieldProbeDriver(false);

            // The single-frequency receiver is looked up only as the fallback measuring
            // instrument.
            if (mReceiver == null && mFieldProbe == null)
                mFrequencyReceiver = Instruments.GetSingleFrequencyReceiverDriver(true);

            // Every driver field is passed, including ones left null by the lookups above; only
            // the field probe check is made with true.
            FrequencySegments.CheckDeviceCapability(mBroadbandSignalGenerator, false);
            FrequencySegments.CheckDeviceCapability(mSingleFrequencySignalGenerator, false);
            FrequencySegments.CheckDeviceCapability(mReceiver, false);
            FrequencySegments.CheckDeviceCapability(mFrequencyReceiver, false);
            FrequencySegments.CheckDeviceCapability(mFieldProbe, true);
        }

        // --------------------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Deinit()
        {
            // Generators are switched off (power off or Stop) before disconnecting; measuring
            // instruments are only disconnected, and base.Deinit runs last.
            if (mBroadbandSignalGenerator != null)
            {
                mBroadbandSignalGenerator.PowerOff();
                mBroadbandSignalGenerator.Disconnect();
            }

            if (mSingleFrequencySignalGenerator != null)
            {
                mSingleFrequencySignalGenerator.Stop();
                mSingleFrequencySignalGenerator.Disconnect();
            }

            mReceiver?.Disconnect();

            mFieldProbe?.Disconnect();

            mFrequencyReceiver?.Disconnect();

            base.Deinit();
        }

        // --------------------------------------------------------
    }
}
