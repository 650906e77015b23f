/*
 * Runs a frequency sweep measurement that can be nested inside a turntable rotation scan.
 * ConstructModules picks a list or single-frequency sweep from the receiver drivers that are
 * present, builds a discrete or continuous rotation module from the settings, and adds the sweep
 * as a submodule of that module so the module is the root that gets started. StartMeasurement0
 * hooks up the sweep and angle events, and suspend, resume, stop and deinit go to the rotation
 * module when there is one, otherwise to the sweep. The latest angle is stamped onto each sweep as
 * it starts, and finished sweeps collect in a data processor that FinishMeasurement stores on the
 * current position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Drivers;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Devices;
using Elvadex.MeasurementLogic.Modules;
using Elvadex.MeasurementLogic.Settings;
using Elvadex.MeasurementLogic.Parameters;
using System.Runtime.Serialization;

using Elvadex.Hardware.Drivers.Parameter;
namespace Elvadex.MeasurementLogic
{
    /// <summary>
    /// The type parameter is limited to rotation-scan settings, so MeasurementSettings always
    /// offers RotationScan and PolarizationValue.
    /// </summary>
    [Serializable]
    [DataContract]
    public abstract class FrequencyRotationScanLogic<T> : FrequencyScanLogic<T> where T : FrequencyRotationScanMeasurementSettings
    {
        #region construction
        public FrequencyRotationScanLogic(T measurementSettings) : base(measurementSettings)
        {
        }
        #endregion

        #region public properties

        /// <summary>
        /// Last set polarization
        /// </summary>
        public Polarization Polarization
        {
            get
            {
                // The stored polarization is reported only while a rotation module exists, so
                // before ConstructModules, and for reference positions whose module
                // StartMeasurement0 cleared, the result is NA.
                if (_rotationScanModule != null)
                    return _polarization;
                else
                    return Polarization.NA;
            }
        }
        /// <summary>
        /// Type of rotation scan
        /// </summary>
        public RotationScanType RotationScanType
        {
            get { return _rotationScanType; }
            set { _rotationScanType = value; }
        }
        /// <summary>
        /// Measurement module used for the measurement
        /// </summary>
        public RotationScanModule RotationScanModule
        {
            get { return _rotationScanModule; }
        }
        /// <summary>
        /// Called when turntable position has changed
        /// </summary>
        public event AngleDataHandler PositionChanged;
        /// <summary>
        /// Called if the antenna is in calibration mode
        /// </summary>
        public event DataChangedHandler<bool> CalibrationListener;

        #endregion

        #region internal methods

        /// <summary>
        /// Adds the turntable driver to the drivers passed to the base check, asking for it with
        /// true when the configured scan type is not None and with false otherwise.
        /// </summary>
        public override DevicesCombination CheckDeviceCombination(DevicesCombination instruments)
        {
            List<DeviceDriver> drivers = new List<DeviceDriver>();
            if ((RotationScanType) Enum.Parse(typeof(RotationScanType), MeasurementSettings.RotationScan.ScanType.ValueAsString) != RotationScanType.None)
            {
                drivers.Add(instruments.GetAntennaTurntableDriver(true));
            }
            else
            {
                var turntableDriver = instruments.GetAntennaTurntableDriver(false);
                if (turntableDriver != null)
                {
                    drivers.Add(turntableDriver);
                    // This changes the settings as a side effect: a turntable found while the scan
                    // type is None switches the scan to Discrete.
                    MeasurementSettings.RotationScan.ScanType.ValueAsString = RotationScanType.Discrete.ToString();
                }
            }

            return base.CheckDeviceCombination(drivers, instruments);
        }

        #endregion

        #region protected methods

        /// <summary>
        /// Constructs a module hierarchy based on the supplied instruments. Sets the root module.
        /// </summary>
        /// <param name="instruments">Instruments for measurement the measurement, use IsValidCombination to check the combination validity</param>
        protected override MeasurementLogicModule ConstructModules(DevicesCombination instruments)
        {
            if (MeasurementSettings == null)
                throw new ArgumentNullException("Measurement Settings");
            if (instruments == null)
                throw new ArgumentNullException("instruments");

            // A new processor is made on every build, so a processor already handed to an earlier
            // position through AuxiliaryData gets no later sweeps.
            _sweepDataProcessor = new FrequencyRotationScanDataProcessor();

            // A list-frequency receiver wins; single-frequency, broadband or field-probe drivers
            // fall back to a single-frequency sweep; with none of these the build throws.
            if (instruments.GetListFrequencyReceiverDriver(false) != null)
            {
                _frequencySweep = new ListFrequencySweep(MeasurementSettings.FrequencyRange,
                                                          MeasurementSettings.GetFrequencyTable(instruments));
            }
            else if (instruments.GetSingleFrequencyReceiverDriver(false) != null ||
                      instruments.GetBroadbandSignalReceiverDriver(false) != null ||
                      instruments.GetFieldProbeDriver(false) != null)
            {
                _frequencySweep = new SingleFrequencySweep(MeasurementSettings.FrequencyRange,
                                                            MeasurementSettings.GetFrequencyTable(instruments));
            }
            else
            {
                throw new Exception("Network analyzer, Receiver or Spectrum analyzer must be set to perform frequency sweep.");
            }
            _frequencySweep.Instruments = instruments;

            RotationScanType = (RotationScanType)Enum.Parse(typeof(HeightScanType), MeasurementSettings.RotationScan.ScanType.ValueAsString);

            // The parsed scan type picks the root module, and the sweep becomes its child further
            // down.
            switch (RotationScanType)
            {
                case RotationScanType.Discrete:
                    _rotationScanModule = new DiscreteRotationScan()
                                               {
                                                   Instruments = instruments,
                                                   Settings = MeasurementSettings
                                               };
                    break;
                case RotationScanType.Continuous:
                    var module = new ContinuousRotationScan()
                                     {
                                         Instruments = instruments,
                                         Settings = MeasurementSettings
                                     };
                    // Only the continuous module reports calibration state, and
                    // OnCalibrationListener passes it on through the public CalibrationListener
                    // event.
                    module.CalibrationListener += OnCalibrationListener;
                    _rotationScanModule = module;
                    break;
                case RotationScanType.None:
                    throw new ArgumentException("Setting rotation to None is not allowed for this measurement.");
                default:
                    // Any other scan value builds no rotation module; it throws only for a
                    // reference position, and otherwise the sweep runs alone as the root.
                    if (CurrentPosition.IsReference) //if this is reference
                        throw new ArgumentException("Setting rotation to None is not allowed for this measurement.");
                    break;
            }

            // Polarization is worked out after the module is chosen, since the Polarization getter
            // depends on the module being non-null.
            _polarization = DeterminePolarization();

            if (_rotationScanModule != null)
            {
                _rotationScanModule.SubModules.Add(_frequencySweep);
                return _rotationScanModule;
            }
            // Without a rotation module the sweep itself is the root module.
            return _frequencySweep;
        }

        /// <summary>
        /// Starts the measurement. Called only if Init returns true.
        /// </summary>
        protected override void StartMeasurement0()
        {
            // The position has to be set before ConstructModules, because its default branch reads
            // CurrentPosition.IsReference.
            CurrentPosition = _measurementData.CurrentPosition;

            // The returned root is discarded; the method relies on the _rotationScanModule and
            // _frequencySweep fields it sets.
            ConstructModules(Instruments);

            // This warning appears only for a continuous scan over a list sweep whose frequency
            // table has more than one entry; answering No, which is the default button, returns
            // before any event is subscribed or module started.
            if (_rotationScanModule as ContinuousRotationScan != null
                && _frequencySweep as ListFrequencySweep != null
                && MeasurementSettings.GetFrequencyTable(Instruments).Count > 1
                && MessageBox.Show("Angle data interpolation could be invalid if sweep contains \nmore that one segment. Continue anyway?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.No)
            {
                return;
            }

            // A reference position runs the sweep alone, so no turntable movement or angle events
            // happen there.
            if (CurrentPosition.IsReference) //if this is reference
            {
                _rotationScanModule = null;
            }

            // The sweep is a new object after each ConstructModules, so these handlers go onto the
            // fresh instance.
            _frequencySweep.DataAvailable += OnSweepDataAvailable;
            _frequencySweep.SweepStarted += OnSweepStarted;
            _frequencySweep.SweepFinished += OnSweepFinished;

            if (_rotationScanModule != null)
            { // if there is a module other that just sweeping the frequency
                // When the rotation module is root, progress comes from it rather than from the
                // sweep, and it drives the nested sweep.
                _rotationScanModule.AngleChanged += OnRotationChanged;
                _rotationScanModule.TaskProgress += OnMeasurementProgress;

                // Init receives the settings before Start on whichever module is root.
                _rotationScanModule.Init(MeasurementSettings);
                _rotationScanModule.Start();
            }
            else
            {
                _frequencySweep.TaskProgress += OnMeasurementProgress;

                _frequencySweep.Init(MeasurementSettings);
                _frequencySweep.Start();
            }
        }

        /// <summary>
        /// Matches the settings string exactly against the enum names Left and Right, so a value in
        /// different case such as "left" yields NA.
        /// </summary>
        private Polarization DeterminePolarization()
        {
            Polarization polarization;
            string polarizationString = MeasurementSettings.PolarizationValue;

            if (polarizationString == Polarization.Left.ToString())
                polarization = Polarization.Left;
            else if (polarizationString == Polarization.Right.ToString())
                polarization = Polarization.Right;
            else
                polarization = Polarization.NA;

            return polarization;
        }

        /// <summary>
        /// Suspends the measurement.
        /// </summary>
        /// <returns>True if the suspend succeeded, false otherwise.</returns>
        protected override bool SuspendMeasurement()
        {
            // Only the root module is suspended, and the result is false in every case.
            if (_rotationScanModule != null)
                _rotationScanModule.Suspend();
            else if (_frequencySweep != null)
                _frequencySweep.Suspend();
            return false;
        }

        /// <summary>
        /// Resumes the measurement.
        /// </summary>
        protected override void ResumeMeasurement()
        {
            if (_rotationScanModule != null)
                _rotationScanModule.Resume();
            else if (_frequencySweep != null)
                _frequencySweep.Resume();
        }

        /// <summary>
        /// Stops the measurement.
        /// </summary>
        protected override void StopMeasurement0()
        {
            if (_rotationScanModule != null)
                _rotationScanModule.Stop();
            else if (_frequencySweep != null)
                _frequencySweep.Stop();
        }

        /// <summary>
        /// Deinitializes the measurement.
        /// </summary>
        protected override void Deinit()
        {
            if (_rotationScanModule != null)
                _rotationScanModule.Deinit();
            else if (_frequencySweep != null)
                _frequencySweep.Deinit();
        }

        /// <summary>
        /// Executed when measurement has finished
        /// </summary>
        protected override void FinishMeasurement()
        {
            // The measured data is stored first and the results are computed after.
            StoreMeasuredData();
            ComputeResults();
        }

        /// <summary>
        /// Stores the measured data into a MeasurementPositionData structure.
        /// </summary>
        protected override void StoreMeasuredData()
        {
            // For a non-reference position, the whole processor with every sweep and angle is
            // attached as auxiliary data, and no trace is added.
            if (!CurrentPosition.IsReference)
            {
                CurrentPosition.AuxiliaryData = _sweepDataProcessor;
                return;
            }

            // A reference position with no recorded sweeps stores nothing.
            if (_sweepDataProcessor.Sweeps.Count <= 0)
                return;

            // Only the first sweep is used for the reference trace, and any later sweeps are
            // ignored.
            var sweep = _sweepDataProcessor.Sweeps[0];

            if (CurrentPosition.IsReference)
            {
                // The protective attenuator factor from the settings is added to the reference
                // sweep before it becomes a trace.
                sweep = ResultCalculation.AddFactor(sweep, Utils.GetFactorData(MeasurementSettings.ProtectiveAttenuatorFactor));
            }

            // Traces are numbered one past the current count, so a position that already holds two
            // traces gets trace 3, and it also becomes the active trace.
            var activeTrace = new MeasurementPositionTraceData<XYDataSeries>(CurrentPosition.TraceCount + 1, null)
                                  {
                                      DataSeries = sweep
                                  };
            CurrentPosition.TraceData.Add(activeTrace);

            CurrentPosition.ActiveTrace = activeTrace;
        }
        #endregion

        #region private methods

        /// <summary>
        /// Every angle updates _currentAngle for stamping sweeps. Angles go into the processor only
        /// while a continuous scan is running, since a discrete scan ties one angle to each sweep
        /// through OnSweepStarted.
        /// </summary>
        private void OnRotationChanged(AngleMagnitude angle)
        {
            _currentAngle = angle; //update current angle for sweep processing
            if (_rotationScanModule as ContinuousRotationScan != null && (_rotationScanModule as ContinuousRotationScan).IsMeasurementRunning)
            {
                _sweepDataProcessor.AddAngle(angle);
            }

            if (PositionChanged != null)
                PositionChanged(angle);
        }

        private void OnCalibrationListener(bool calibrating)
        {
            if (CalibrationListener != null)
                CalibrationListener(calibrating);
        }
        #endregion

        #region overriden methods

        protected override void OnSweepStarted()
        {
            base.OnSweepStarted();

            // A copy of the angle is stored, so later angle events don't change a sweep that has
            // already started; before the first angle event the sweep keeps whatever angle the
            // base left.
            if (_currentAngle != null)
                _sweepData.Angle = new AngleMagnitude(_currentAngle);

            _sweepData.Timestamp = DateTime.Now;
        }

        protected override void OnSweepFinished()
        {
            // The end time is set before the sweep goes to the processor, and the base handler
            // runs last, once the processor already holds the sweep.
            _sweepData.EndTimestamp = DateTime.Now;

            _sweepDataProcessor.AddSweep((FrequencyLogMagnitudeSeries)_sweepData);

            base.OnSweepFinished();
        }
        #endregion

        #region private members

        /// <summary>
        /// The most recent angle from the rotation module, or null until the first AngleChanged
        /// event.
        /// </summary>
        private AngleMagnitude _currentAngle;
        private Polarization _polarization;
        private RotationScanModule _rotationScanModule;
        private FrequencyRotationScanDataProcessor _sweepDataProcessor;
        private RotationScanType _rotationScanType;
        #endregion
    }
}
