/*
 * Runs a frequency sweep measurement, optionally nested inside a height scan module that moves an
 * antenna mast, and gathers the sweeps into a max-hold trace. CheckDeviceCombination fits the
 * height scan settings to the mast driver that is available. StartMeasurement0 builds the modules
 * through ConstructModules, hooks the sweep and height events, picks a polarization, then starts
 * either the height scan module (with the sweep as its submodule) or the bare sweep. The last
 * reported height is stamped onto each sweep when it starts, and each finished sweep goes to the
 * data processor, whose max-hold series StoreMeasuredData adds as a new trace. Suspend, resume,
 * stop and deinit go to the height scan module when one exists, otherwise to the sweep.
 */
using Elvadex.Common.Data;
using Elvadex.Hardware.Data;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Devices;
using Elvadex.MeasurementLogic.Modules;
using Elvadex.MeasurementLogic.Settings;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Elvadex.MeasurementLogic
{
    [Serializable]
    [DataContract]
    public abstract class FrequencyHeightScanLogic<T> : FrequencyScanLogic<T>
        where T : HeightScanMeasurementMeasurementSettings
    {
        #region fields
        /// <summary>
        /// Replaced by a new instance on every ConstructModules call, so each started measurement
        /// collects its sweeps into a fresh processor.
        /// </summary>
        protected FrequencyHeightScanDataProcessor _heightScanDataProcessor;

        /// <summary>
        /// Last height reported by the height scan module; OnSweepStarted copies it into each
        /// sweep's data, and it keeps its default value until the first height event.
        /// </summary>
        DistanceMagnitude _currentHeight;
        protected Polarization _polarization;

        #endregion

        #region public properities

        public Polarization Polarization
        {
            // Without a height scan module this reports NA, whatever value is stored in
            // _polarization.
            get { return HeightScanModule != null ? _polarization : Polarization.NA; }
        }

        public Parameters.HeightScanType HeightScanType { get; set; }

        public Modules.HeightScanModule HeightScanModule { get; protected set; }

        public Common.Data.XYDataSeries MaxholdData
        {
            // Null until ConstructModules has created the processor.
            get { return _heightScanDataProcessor?.MaxHoldData; }
        }
        #endregion


        #region Events

        public event HeightDataHandler HeightChanged;
        public event PolarizationChangeHandler PolarizationChanged;

        #endregion

        #region ctor

        public FrequencyHeightScanLogic(T measurementSettings)
            : base(measurementSettings)
        {
           
        }

        #endregion
        #region public methods

        public override DevicesCombination CheckDeviceCombination(DevicesCombination instruments)
        {
            var devices = new List<DeviceDriver>();

            AntennaMastDriver driver;
            // Enum.Parse throws if the stored scan type string is not a HeightScanType member
            // name. When a scan is requested, the mast driver is fetched with the flag set to
            // true; with None, a mast that is still found switches the setting to Discrete.
            if ((Parameters.HeightScanType)Enum.Parse(typeof(Parameters.HeightScanType), MeasurementSettings.HeightScan.ScanType.ValueAsString) != Parameters.HeightScanType.None)
            {
                driver = instruments.GetAntennaMastDriver(true);
                devices.Add(driver);
            }
            else
            {
                driver = instruments.GetAntennaMastDriver(false);
                if (driver != null)
                {
                    devices.Add(driver);
                    MeasurementSettings.HeightScan.ScanType.ValueAsString = Parameters.HeightScanType.Discrete.ToString();
                }
            }

            // The polarization choices depend on the mast's support; with no mast driver they are
            // left as they were.
            if (driver != null)
            {
                if (driver.IsPolarizationSupported)
                {
                    MeasurementSettings.HeightScan.Polarization.PredefinedValues = new string[] { "Auto", Polarization.Horizontal.ToString(),
                    Polarization.Vertical.ToString(), "None"};
                    
                }
                else
                    MeasurementSettings.HeightScan.Polarization.PredefinedValues = new string[] { "None" };
            }

            // The collected list, possibly empty, is checked by the base overload together with
            // the full combination.
            return CheckDeviceCombination(devices, instruments);
        }

        #endregion
        #region protected methods

        protected override Modules.MeasurementLogicModule ConstructModules(DevicesCombination instruments)
        {
            if (MeasurementSettings == null)
                throw new ArgumentNullException("Measurement Settings");
            if (instruments == null)
                throw new ArgumentNullException("instruments");

            _heightScanDataProcessor = new FrequencyHeightScanDataProcessor();

            // The first matching driver decides the sweep type: a list receiver takes precedence
            // over a single-frequency receiver, broadband receiver or field probe, and having none
            // of them throws.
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

            // Parsed again here because CheckDeviceCombination may have rewritten the setting from
            // None to Discrete.
            HeightScanType = (Parameters.HeightScanType)Enum.Parse(typeof(Parameters.HeightScanType), MeasurementSettings.HeightScan.ScanType.ValueAsString);
            if (HeightScanType == Parameters.HeightScanType.Continuous)
            {
                HeightScanModule = new ContinuousHeightScan()
                {
                    Instruments = instruments,
                    Settings = (HeightScanMeasurementMeasurementSettings)MeasurementSettings
                };
               
            }
            else if (HeightScanType == Parameters.HeightScanType.Discrete)
            {
                HeightScanModule = new DiscreteHeightScan()
                {
                    Instruments = instruments,
                    Settings = (HeightScanMeasurementMeasurementSettings)MeasurementSettings
                };
            }
            else if (HeightScanType == Parameters.HeightScanType.None)
            {
                HeightScanModule = null;
            }

            // With a height scan, the sweep is nested as a submodule and the height module becomes
            // the root; otherwise the sweep itself is returned as the root.
            if (HeightScanModule != null)
            {
                HeightScanModule.SubModules.Add(_frequencySweep);
                return HeightScanModule;
            }
            return _frequencySweep;
        }


        protected override void StartMeasurement0()
        {
            // Must be set before DeterminePolarization, because the Auto rule reads the position's
            // Id.
            CurrentPosition = _measurementData.CurrentPosition;

            ConstructModules(Instruments);

            // A new sweep object is built on every start, so its events are subscribed again each
            // time.
            _frequencySweep.DataAvailable += OnSweepDataAvailable;
            _frequencySweep.SweepStarted += OnSweepStarted;
            _frequencySweep.SweepFinished += OnSweepFinished;

            _polarization = DeterminePolarization();

            // Reference positions always run the bare sweep, even when a height scan module
            // exists, so no height or polarization events are raised for them.
            if (HeightScanModule != null && !CurrentPosition.IsReference)
            {
                HeightScanModule.HeightChanged += OnHeightChanged;
                HeightScanModule.PolarizationChanged += OnPolarizationChanged;
                HeightScanModule.TaskProgress += OnMeasurementProgress;

                // The module is initialized, given the polarization, and then started, in that
                // order.
                HeightScanModule.Init(MeasurementSettings);

                HeightScanModule.SetPolarization(_polarization);

                HeightScanModule.Start();
            }
            else
            {
                _frequencySweep.TaskProgress += OnMeasurementProgress;
                _frequencySweep.Init(MeasurementSettings);

                _frequencySweep.Start();
            }


        }

        /// <summary>
        /// An explicit Horizontal or Vertical setting wins; "Auto" uses the first letter of the
        /// position Id, case-insensitively, so "h1" gives Horizontal, "V2" gives Vertical, and "X3"
        /// or an empty Id gives NA. Any other setting, such as "None", gives NA.
        /// </summary>
        Polarization DeterminePolarization()
        {
            Polarization polarization = Polarization.NA;

            string polarizationValue = MeasurementSettings.HeightScan.PolarizationValue;
            if (polarizationValue == Polarization.Horizontal.ToString())
                return Polarization.Horizontal;

            if (polarizationValue == Polarization.Vertical.ToString())
                return Polarization.Vertical;

            if (polarizationValue != "Auto")
                return polarization;

            string id = CurrentPosition.Id;
            if (!string.IsNullOrEmpty(id) && id.Length > 0)
            {
                string letter = id[0].ToString().ToUpper();
                if (letter == "H")
                    return Polarization.Horizontal;

                if (letter == "V")
                    return Polarization.Vertical;
            }

            return polarization;
        }

        /// <summary>
        /// Same mapping as DeterminePolarization but without the Auto rule: anything other than the
        /// two names gives NA.
        /// </summary>
        protected Polarization GetPolarization(string polarizationValue)
        {
            if (polarizationValue == Polarization.Horizontal.ToString())
                return Polarization.Horizontal;

            if (polarizationValue == Polarization.Vertical.ToString())
                return Polarization.Vertical;

            return Polarization.NA;
        }

        protected override bool SuspendMeasurement()
        {
            if (HeightScanModule != null)
                HeightScanModule.Suspend();
            else if (_frequencySweep != null)
                _frequencySweep.Suspend();

            // Returns true only when the processor already holds max-hold data.
            return _heightScanDataProcessor.MaxHoldData != null;
        }

        protected override void ResumeMeasurement()
        {
            if (HeightScanModule != null)
                HeightScanModule.Resume();
            else if (_frequencySweep != null)
                _frequencySweep.Resume();
        }

        protected override void StopMeasurement0()
        {
            if (HeightScanModule != null)
                HeightScanModule.Stop();
            else if (_frequencySweep != null)
                _frequencySweep.Stop();
        }

        protected override void Deinit()
        {
            if (HeightScanModule != null)
                HeightScanModule.Deinit();
            else if (_frequencySweep != null)
                _frequencySweep.Deinit();
        }

   
        protected override void FinishMeasurement()
        {
            // Storing comes first, so the new trace is already added and active when results are
            // computed.
            StoreMeasuredData();
            ComputeResults();
        }

        protected override void StoreMeasuredData()
        {
            // The trace number is one past the current count; for example, a position with 2
            // traces gets trace 3.
            var d = new MeasurementPositionTraceData<Common.Data.XYDataSeries>(CurrentPosition.TraceCount + 1, null);

            d.DataSeries = _heightScanDataProcessor.MaxHoldData;

            // Individual sweeps are kept as intermediate series only for a height scan; a bare
            // sweep stores only the max-hold series.
            if (HeightScanModule != null)
                d.IntermediateDataSeries = _heightScanDataProcessor.Sweeps;

            CurrentPosition.TraceData.Add(d);
            CurrentPosition.ActiveTrace = d;

            AddProtectiveAttenuator(CurrentPosition);

            AddComment(CurrentPosition);
        }

        protected void OnHeightChanged(DistanceMagnitude heightReached)
        {
            _currentHeight = heightReached;

            // The handler is copied to a local first, so an unsubscription between the null check
            // and the call cannot cause a null invocation.
            HeightDataHandler temp = HeightChanged;
            temp?.Invoke(heightReached);
        }


        protected void OnPolarizationChanged(Polarization polarization)
        {
            // Stored so the Polarization property reflects the polarization the module last
            // reported.
            _polarization = polarization;

            PolarizationChangeHandler temp = PolarizationChanged;
            temp?.Invoke(polarization);
        }




        protected override void OnSweepStarted()
        {
            base.OnSweepStarted();
            // Runs after the base handler and tags the sweep with the last reported height.
            _sweepData.Distance = _currentHeight;
        }

        #endregion

        protected override void OnSweepFinished()
        {
            // The sweep reaches the processor before the base finish handling runs, so the
            // max-hold data already includes it.
            _heightScanDataProcessor?.AddSweep(_sweepData);

            base.OnSweepFinished();
        }
    }
}
