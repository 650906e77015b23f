using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Devices;
using Elvadex.MeasurementLogic.Modules;
using Elvadex.MeasurementLogic.Settings;

namespace Elvadex.MeasurementLogic
{
    /// <summary>
    /// Abstract class for frequency sweep measurements.
    /// </summary>
    [Serializable, DataContract]
    public abstract class FrequencyScanLogic<T> : MeasurementLogicAdapter<T> where T : FrequencyScanMeasurementSettings
    {
        public const string SaTgSupportNotPresentMsg = "Spectrum analyzer must support tracking generator when used alone please correct the selected devices combination.";

        /// <summary>
        /// Frequency sweep module.
        /// </summary>
        protected FrequencySweep _frequencySweep;

        /// <summary>
        /// Measured data.
        /// </summary>
        [DataMember]
        protected MeasurementData<XYDataSeries> _measurementData;

        /// <summary>
        /// Frequency unit preffered by user.
        /// </summary>
        [DataMember]
        private string _prefferedFrequencyUnit;

        /// <summary>
        /// Data recalculated from raw data according to the user options.
        /// </summary>
        protected XYDataSeries _sweepData;

        /// <summary>
        /// Create new storage and results container for given measurement settings.
        /// </summary>
        public FrequencyScanLogic(T measurementSettings)
        {
            // The data container starts empty, which keeps the settings unlockable until the first
            // sweep stores a trace.
            _measurementSettings = measurementSettings;
            _measurementData = new MeasurementData<XYDataSeries>();
        }

        /// <summary>
        /// Frequency unit preffered by user.
        /// </summary>
        public string PrefferedFrequencyUnit
        {
            get => _prefferedFrequencyUnit;
            set => _prefferedFrequencyUnit = value;
        }
        
        /// <summary>
        /// Current measurement position data.
        /// </summary>
        public MeasurementPositionData<XYDataSeries> CurrentPosition { get; protected set; }

        /// <summary>
        /// Measured data.
        /// </summary>
        public MeasurementData<XYDataSeries> MeasurementData
        {
            get => _measurementData;
            protected set => _measurementData = value;
        }

        /// <summary>
        /// Lock the settings for editing.
        /// </summary>
        public override void StartMeasurement()
        {
            // The lock is set only if not already held, so a repeated start does not lock twice.
            if (!MeasurementSettings.IsLocked)
            {
                MeasurementSettings.SetLock(true, false);
            }
            base.StartMeasurement();
        }

        /// <summary>
        /// Unlock the settings for editing.
        /// </summary>
        protected override void OnMeasurementStopped(Exception ex)
        {
            // Settings are unlocked only when nothing has been measured. Once data exists they
            // stay locked so stored traces keep matching the settings that produced them.
            if (MeasurementData.IsEmpty()) 
            {
                MeasurementSettings.SetLock(false, true);
            }
        }

        /// <summary>
        /// Called to inform about the progress of the measurement. Percent done is passed through the <see cref="TaskProgressHandler"/> argument.
        /// </summary>
        public event TaskProgressHandler MeasurementProgress;

        /// <summary>
        /// Invoked every time frequency sweep raw data is available. Use raw data to create presentable <see cref="_sweepData"/>.
        /// </summary>
        public event SweepDataHandler SweepDataAvailable;

        /// <summary>
        /// Called after the frequency sweep has started.
        /// </summary>
        public event TaskStatusHandler SweepStarted;

        /// <summary>
        /// Called after the frequency sweep has finished.
        /// </summary>
        public event TaskStatusHandler SweepFinished;

        /// <summary>
        /// Invoked to check if the instruments combination is correct and the measurement can be performed using it.
        /// </summary>
        public override DevicesCombination CheckDeviceCombination(DevicesCombination instruments)
        {
            // A null driver list is replaced by an empty one, so only the selected instruments are
            // counted.
            return CheckDeviceCombination(null, instruments);
        }

        /// <summary>
        /// Invoked to check if the driver list provided and instruments combination are correct and the measurement can be performed using it.
        /// </summary>
        public virtual DevicesCombination CheckDeviceCombination(List<DeviceDriver> driversToUse, DevicesCombination instruments)
        {
            if (driversToUse == null)
            {
                driversToUse = new List<DeviceDriver>();
            }

            int initialCount = driversToUse.Count;

            // Branches are tried in order and only the first match adds drivers, so a network
            // analyzer takes priority over every generator and receiver pairing, and generator
            // pairings take priority over a lone analyzer or receiver.
            if (instruments.GetNetworkAnalyzerDriver(false) != null)
            {
                driversToUse.Add(instruments.GetNetworkAnalyzerDriver(false));
            }
            else if (instruments.GetNetworkAnalyzerSFDriver(false) != null)
            {
                driversToUse.Add(instruments.GetNetworkAnalyzerSFDriver(false));
            }
            else if (instruments.GetSingleFrequencySignalGeneratorDriver(false) != null && instruments.GetSpectrumAnalyzerSFDriver(false) != null)
            {
                driversToUse.Add((DeviceDriver)instruments.GetSingleFrequencySignalGeneratorDriver(false));
                driversToUse.Add(instruments.GetSpectrumAnalyzerSFDriver(false));
            }
            else if (instruments.GetSingleFrequencySignalGeneratorDriver(false) != null && instruments.GetReceiverSFDriver(false) != null)
            {
                driversToUse.Add((DeviceDriver)instruments.GetSingleFrequencySignalGeneratorDriver(false));
                driversToUse.Add(instruments.GetReceiverSFDriver(false));
            }
            else if (instruments.GetSingleFrequencySignalGeneratorDriver(false) != null && instruments.GetBroadbandSignalReceiverDriver(false) != null)
            {
                driversToUse.Add((DeviceDriver)instruments.GetSingleFrequencySignalGeneratorDriver(false));
                driversToUse.Add(instruments.GetBroadbandSignalReceiverDriver(false));
            }
            else if (instruments.GetSingleFrequencySignalGeneratorDriver(false) != null && instruments.GetSingleFrequencyReceiverDriver(false) != null)
            {
                driversToUse.Add((DeviceDriver)instruments.GetSingleFrequencySignalGeneratorDriver(false));
                driversToUse.Add(instruments.GetSingleFrequencyReceiverDriver(false));
            }
            else if (instruments.GetSingleFrequencySignalGeneratorDriver(false) != null && instruments.GetFieldProbeDriver(false) != null)
            {
                driversToUse.Add((DeviceDriver)instruments.GetSingleFrequencySignalGeneratorDriver(false));
                driversToUse.Add(instruments.GetFieldProbeDriver(false));
            }
            else if (instruments.GetBroadbandSignalGeneratorDriver(false) != null && instruments.GetSpectrumAnalyzerSFDriver(false) != null)
            {
                driversToUse.Add(instruments.GetBroadbandSignalGeneratorDriver(false));
                driversToUse.Add(instruments.GetSpectrumAnalyzerSFDriver(false));
            }
            else if (instruments.GetBroadbandSignalGeneratorDriver(false) != null && instruments.GetReceiverSFDriver(false) != null)
            {
                driversToUse.Add(instruments.GetBroadbandSignalGeneratorDriver(false));
                driversToUse.Add(instruments.GetReceiverSFDriver(false));
            }
            else if (instruments.GetBroadbandSignalGeneratorDriver(false) != null && instruments.GetSingleFrequencyReceiverDriver(false) != null)
            {
                driversToUse.Add(instruments.GetBroadbandSignalGeneratorDriver(false));
                driversToUse.Add(instruments.GetSingleFrequencyReceiverDriver(false));
            }
            else if (instruments.GetBroadbandSignalGeneratorDriver(false) != null && instruments.GetReceiverDriver(false) != null)
            {
                driversToUse.Add(instruments.GetBroadbandSignalGeneratorDriver(false));
                driversToUse.Add(instruments.GetReceiverDriver(false));
            }
            else if (instruments.GetImpedanceAnalyzerDriver(false) != null)
            {
                driversToUse.Add(instruments.GetImpedanceAnalyzerDriver(false));
            }
            else if (instruments.GetReceiverSFDriver(false) != null)
            {
                driversToUse.Add(instruments.GetReceiverSFDriver(false));
            }
            else if (instruments.GetReceiverDriver(false) != null)
            {
                driversToUse.Add(instruments.GetReceiverDriver(false));
            }
            else if (instruments.GetSpectrumAnalyzerSFDriver(false) is SpectrumAnalyzerSFDriver driver)
            {
                if (!driver.IsTrackingGeneratorSupported)
                {
                    throw new ArgumentException(SaTgSupportNotPresentMsg);
                }
                driversToUse.Add(driver);
            }

            // initialCount lets a caller pass a pre-filled driver list; if no branch below added
            // anything, the count is unchanged and no usable combination was recognised.
            if (driversToUse.Count == initialCount)
                throw new ArgumentException("No suitable devices for the frequency sweep measurement found.");
            // The total, including any drivers the caller passed in, must equal the number of
            // selected devices. A selected instrument that no branch consumed makes the whole
            // combination invalid, e.g. a network analyzer plus an extra receiver gives 1 against
            // 2.
            if (driversToUse.Count != instruments.DeviceDrivers.Length)
                throw new ArgumentException("Please correct the selected devices combination.");
            return new DevicesCombination(driversToUse.ToArray());
        }

        /// <summary>
        /// Choose driver for the instruments injected into measurement.
        /// </summary>
        protected override MeasurementLogicModule ConstructModules(DevicesCombination instruments)
        {
            if (MeasurementSettings == null)
            {
                // Modules cannot be built without settings, because both the frequency range and
                // the frequency table come from them.
                throw new ArgumentNullException("Measurement Settings");
            }

            if (instruments == null)
            {
                throw new ArgumentNullException(nameof(instruments));
            }
            SingleFrequencyReceiverDriver receiverSF = instruments.GetSingleFrequencyReceiverDriver(false);
            // A list-frequency receiver is preferred over a single-frequency receiver when both
            // are present. Both sweeps use the same frequency range and a table derived from the
            // instruments.
            if (instruments.GetListFrequencyReceiverDriver(false) != null)
            {
                _frequencySweep = new ListFrequencySweep(MeasurementSettings.FrequencyRange, MeasurementSettings.GetFrequencyTable(instruments));
            }
            else if (receiverSF != null ||
                     instruments.GetBroadbandSignalReceiverDriver(false) != null ||
                     instruments.GetFieldProbeDriver(false) != null)
            {
                _frequencySweep = new SingleFrequencySweep(MeasurementSettings.FrequencyRange, MeasurementSettings.GetFrequencyTable(instruments));
            }
            else
            {
                throw new Exception("Network analyzer, Receiver or Spectrum analyzer must be set to perform frequency sweep.");
            }
            // The module receives the full instrument set after construction, before
            // StartMeasurement0 calls Init on it.
            _frequencySweep.Instruments = instruments;
            return _frequencySweep;
        }

        /// <summary>
        /// Initialize frequency sweep module.
        /// </summary>
        protected override void StartMeasurement0()
        {
            // CurrentPosition is captured before the sweep starts, so the trace name and the
            // stored trace refer to the same position.
            CurrentPosition = _measurementData.CurrentPosition;
            ConstructModules(Instruments);

            // Handlers are attached before Init and Start so that start, data and progress events
            // raised early in the sweep are not missed.
            _frequencySweep.DataAvailable += OnSweepDataAvailable;
            _frequencySweep.SweepStarted += OnSweepStarted;
            _frequencySweep.SweepFinished += OnSweepFinished;
            _frequencySweep.TaskProgress += OnMeasurementProgress;
            _frequencySweep.Init(MeasurementSettings);
            _frequencySweep.Start();
        }

        /// <summary>
        /// Suspend the measurement.
        /// </summary>
        protected override bool SuspendMeasurement()
        {
            // Suspend, resume, stop and deinit may be called before ConstructModules has run, so a
            // missing sweep module is skipped.
            _frequencySweep?.Suspend();

            // This always reports false to the base logic, whether or not a sweep module exists.
            return false;
        }

        /// <summary>
        /// Resume the measurement.
        /// </summary>
        protected override void ResumeMeasurement()
        {
            _frequencySweep?.Resume();
        }

        /// <summary>
        /// Stop the measurement.
        /// </summary>
        protected override void StopMeasurement0()
        {
            _frequencySweep?.Stop();
        }

        /// <summary>
        /// Deinit the frequency sweep module.
        /// </summary>
        protected override void Deinit()
        {
           _frequencySweep?.Deinit();        
        }

        /// <summary>
        /// Invoked after frequency sweep finishes.
        /// </summary>
        protected override void FinishMeasurement()
        {
            // Data is stored before results are computed so the computation sees the newly added
            // trace.
            StoreMeasuredData();
            ComputeResults();
        }

        /// <summary>
        /// Store the measured data as a new trace of the current position.
        /// </summary>
        protected virtual void StoreMeasuredData()
        {
            // Trace numbers start at 1 and grow by one per stored sweep at this position.
            var traceData = new MeasurementPositionTraceData<XYDataSeries>(CurrentPosition.TraceCount + 1, null);
            traceData.DataSeries = _sweepData;
            CurrentPosition.TraceData.Add(traceData);
            CurrentPosition.ActiveTrace = traceData;
            // This must run after the new trace is made active, because only ActiveTrace is
            // corrected. Its series is replaced by the result with the attenuator factor added,
            // which leaves _sweepData unchanged.
            AddProtectiveAttenuator(CurrentPosition);
            AddComment(CurrentPosition);
        }

        /// <summary>
        /// Invoked to perform all calculations on the measurement data.
        /// </summary>
        protected virtual void ComputeResults()
        {
            // ResultsCalculated is raised only after the derived class has added its results.
            ComputeResults0();
            FireResultsCalculated();
        }
        
        /// <summary>
        /// Add factor representing protective attenuator attenuation.
        /// </summary>
        protected void AddProtectiveAttenuator(MeasurementPositionData<XYDataSeries> position)
        {
            // The correction applies only to reference positions whose active trace holds
            // log-magnitude data and only when factor data is available. Otherwise the trace is
            // left as measured.
            if (position.IsReference 
                && position.ActiveTrace != null 
                && position.ActiveTrace.DataSeries is FrequencyLogMagnitudeSeries originalData 
                && ResultCalculation.IsDataAvailable(MeasurementSettings.ProtectiveAttenuatorFactor))
            {
                FactorData factorData = Utils.GetFactorData(MeasurementSettings.ProtectiveAttenuatorFactor);
                position.ActiveTrace.DataSeries = ResultCalculation.AddFactor(originalData, factorData);
            }
        }

        /// <summary>
        /// Invoked to add new results to the computation base. This class doesn't perform any computation.
        /// </summary>
        protected virtual void ComputeResults0()
        {
        }

        /// <summary>
        /// Invoked every time progress of the measurement changes.
        /// </summary>
        /// <param name="percentDone">Progress of the measurement</param>
        protected virtual void OnMeasurementProgress(int percentDone)
        {
            MeasurementProgress?.Invoke(percentDone);
        }

        /// <summary>
        /// Create new <see cref="_sweepData"/> and fire the corresponding <see cref="SweepStarted"/> event.
        /// </summary>
        protected virtual void OnSweepStarted()
        {
            // A fresh series is created for every sweep, so data handling depends on SweepStarted
            // arriving before the first DataAvailable. The trace name is taken from
            // CurrentPosition, which must already be set.
            _sweepData = new FrequencyLogMagnitudeSeries(CreateTraceName(CurrentPosition));
            SweepStarted?.Invoke();
        }

        /// <summary>
        /// Fire the corresponding <see cref="SweepFinished"/> event.
        /// </summary>
        protected virtual void OnSweepFinished()
        {
            SweepFinished?.Invoke();
        }

        /// <summary>
        /// Add the data to <see cref="_sweepData"/> and fire the corresponding <see cref="SweepDataAvailable"/>  event.
        /// </summary>
        protected virtual void OnSweepDataAvailable(params FrequencyLogMagnitudeItem[] frequencyData)
        {
            // Null or empty batches add nothing and raise no SweepDataAvailable event.
            if (frequencyData == null)
            {
                return;
            }

            if (frequencyData.Length == 0)
            {
                return;
            }

            // Units and the Y label are fixed from the first item of the first non-empty batch of
            // a sweep. Every later item is converted into those units. For example, with a
            // preferred unit of MHz, an item at 1 GHz is stored as 1000.
            if (_sweepData.Count == 0)
            {
                // A preferred frequency unit set by the user overrides the unit reported by the
                // instrument. Amplitude always keeps the instrument's unit.
                _sweepData.XUnit = PrefferedFrequencyUnit ?? frequencyData[0].Frequency.Unit.ToText();
                _sweepData.YUnit = frequencyData[0].Amplitude.Unit.ToText();
                // For amplitude units other than these four, YLabel is left as the series had it.
                if (frequencyData[0].Amplitude.Unit == LogUnit.dBuV)
                {
                    _sweepData.YLabel = "Level";
                }
                else if (frequencyData[0].Amplitude.Unit == LogUnit.dBuVperm)
                {
                    _sweepData.YLabel = "Field Strength";
                }
                else if (frequencyData[0].Amplitude.Unit == LogUnit.dB)
                {
                    _sweepData.YLabel = "Attenuation";
                }
                else if (frequencyData[0].Amplitude.Unit == LogUnit.VSWR)
                {
                    _sweepData.YLabel = "VSWR";
                }
            }

            for (int i = 0; i < frequencyData.Length; i++)
            {
                FrequencyLogMagnitudeItem item = frequencyData[i];
                _sweepData.Add(item.Frequency.GetValueInUnit(_sweepData.XUnit).Value, item.Amplitude.GetValueInUnit(_sweepData.YUnit).Value);
            }
            // Subscribers receive the raw items in their original units, not the converted values
            // stored in _sweepData.
            SweepDataAvailable?.Invoke(frequencyData);
        }
    }
}
