/*
 * Runs a frequency sweep under a discrete distance scan and collects one sweep per distance on the
 * current measurement position. ConstructModules picks the sweep type from the receivers present
 * and nests the sweep inside a DiscreteDistanceScan. StartMeasurement0 builds the modules,
 * attaches handlers and starts the distance scan, or starts only the sweep for a reference
 * position. Distance reports are remembered and stamped on each sweep as it starts, and finished
 * sweeps are gathered. StoreMeasuredData then files them as intermediate series of a new trace.
 */
using System;
using System.Resources;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Elvadex.Hardware.Drivers;
using Elvadex.Common.Data;
using Elvadex.Common;
using Elvadex.MeasurementLogic.Modules;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Settings;
using Elvadex.MeasurementLogic.Devices;
using System.Runtime.Serialization;

namespace Elvadex.MeasurementLogic {
	[DataContract]
	[Serializable] public abstract class FrequencyDistanceScanLogic<T> : FrequencyScanLogic<T> where T : DistanceScanMeasurementSettings {
		#region Events

		/// <summary>
		/// Raised from OnDistanceChanged after the new distance has been recorded.
		/// </summary>
		public event DistanceDataHandler DistanceChanged;
		#endregion

		#region Private fields
		
		/// <summary>
		/// The last distance reported by the scan module; each sweep copies it when it starts.
		/// </summary>
		private DistanceMagnitude _currentDistance;

	    private DistanceScanModule _distanceScanModule;

        /// <summary>
        /// Finished sweeps in the order they complete, recreated at each start.
        /// </summary>
        private List<XYDataSeries> _sweepsList;
		#endregion 

		#region Constructor
		
        [MethodImpl(MethodImplOptions.NoInlining)]
        public FrequencyDistanceScanLogic(T measurementSettings) : base(measurementSettings)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string FormatDistance(DistanceMagnitude distance)
        {
            return Elvadex.Common.Format.FormatNumber(Convert.ToDouble(distance.Value), 2, false) + " "
                   + distance.Unit.ToString();
        }
		#endregion

		#region Public methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override DevicesCombination CheckDeviceCombination(DevicesCombination instruments)
        {
            List<DeviceDriver> requestedDevices = new List<DeviceDriver>();
            // The antenna positioner is the only device this class adds to the requested list.
            requestedDevices.Add((DeviceDriver)instruments.GetAntennaPositionerDriver(true));
            
            return base.CheckDeviceCombination(requestedDevices, instruments);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override MeasurementLogicModule ConstructModules(DevicesCombination instruments)
        {
            if (MeasurementSettings == null)
                throw new ArgumentNullException("Measurement Settings");
            if (instruments == null)
                throw new ArgumentNullException("instruments");

            // A list-frequency receiver takes priority; single-frequency, broadband or field-probe
            // devices fall back to a single-frequency sweep; anything else throws.
            if (instruments.GetListFrequencyReceiverDriver(false) != null)
                _frequencySweep = new ListFrequencySweep(MeasurementSettings.FrequencyRange, MeasurementSettings.GetFrequencyTable(instruments));
            else if (instruments.GetSingleFrequencyReceiverDriver(false) != null || instruments.GetBroadbandSignalReceiverDriver(false) != null || instruments.GetFieldProbeDriver(false) != null)
                _frequencySweep = new SingleFrequencySweep(MeasurementSettings.FrequencyRange, MeasurementSettings.GetFrequencyTable(instruments));
            else
                throw new Exception("Network analyzer, Receiver or Spectrum analyzer must be set to perform frequency sweep.");

            _frequencySweep.Instruments = instruments;
            
            // finally build antenna positioner module
            _distanceScanModule = new DiscreteDistanceScan() {
                Instruments = instruments,
                Settings = ((DistanceScanMeasurementSettings)this.MeasurementSettings)
            };
            // The distance scan module, not the sweep, is returned as the top module.
            _distanceScanModule.SubModules.Add(_frequencySweep);

			return _distanceScanModule;
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void StartMeasurement0() 
        {
            // Taken before the modules are built, because its IsReference flag chooses which
            // module is started below.
            CurrentPosition = this._measurementData.CurrentPosition;            
            _sweepsList = new List<XYDataSeries>();

            // init and start modules
			ConstructModules(Instruments);

		    _frequencySweep.DataAvailable += OnSweepDataAvailable;
		    _frequencySweep.SweepStarted += OnSweepStarted;
		    _frequencySweep.SweepFinished += OnSweepFinished;

            // ConstructModules either throws or sets _distanceScanModule, so in practice
            // IsReference decides: reference positions run the sweep alone, and progress then
            // comes from the sweep.
            if (_distanceScanModule != null && !CurrentPosition.IsReference) {
                _distanceScanModule.DistanceChanged += OnDistanceChanged;
                _distanceScanModule.TaskProgress += OnMeasurementProgress;
                _distanceScanModule.Init(MeasurementSettings);
                _distanceScanModule.Start();
            } else {
                _frequencySweep.TaskProgress += OnMeasurementProgress;
                _frequencySweep.Init(MeasurementSettings);
                _frequencySweep.Start();
            }
		}			

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool SuspendMeasurement()
        {
            // Whenever a distance module exists it takes precedence, and the sweep is addressed
            // directly only when none has been built. Stop and Deinit below follow the same rule.
            if (_distanceScanModule != null) 
                _distanceScanModule.Suspend();
            else if(_frequencySweep != null)
                _frequencySweep.Suspend();
            // Returns false in every case.
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void ResumeMeasurement()
        {
            if (_distanceScanModule != null)
                _distanceScanModule.Resume();
            else if (this._frequencySweep != null)
                _frequencySweep.Resume();
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void StopMeasurement0()
		{			
			if (_distanceScanModule != null) 
				_distanceScanModule.Stop();
			else if(this._frequencySweep != null)
				this._frequencySweep.Stop();
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Deinit()
        {				
            if (_distanceScanModule != null)
                _distanceScanModule.Deinit();
            else if(this._frequencySweep != null)
                _frequencySweep.Deinit();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void StoreMeasuredData() {
		    MeasurementPositionTraceData<XYDataSeries> traceData;

            // The new trace is numbered one past the current trace count.
            traceData = new MeasurementPositionTraceData<XYDataSeries>(CurrentPosition.TraceCount + 1, null);

            // store data in current position
            _sweepsList.Reverse();
			
            foreach (XYDataSeries o in _sweepsList) {
                // Each sweep is labelled with the two-character position id and its formatted
                // distance.
                o.Name = SiteVSWRPositionUtils.To2CH(CurrentPosition.Id) + " " + FormatDistance(o.Distance);
            }
            // A new list is used so that later changes to _sweepsList leave the stored list as it
            // is; the series objects themselves are shared.
            traceData.IntermediateDataSeries = new List<XYDataSeries>(_sweepsList);
			CurrentPosition.TraceData.Add (traceData);
            CurrentPosition.ActiveTrace = traceData;

            // Attenuation and comment details are added after the trace has become the active one.
            AddProtectiveAttenuator(CurrentPosition);
            AddComment(CurrentPosition);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnDistanceChanged(DistanceMagnitude distanceReached)
        {
            // This is stored before the event is raised, so a sweep that starts after this
            // distance picks it up.
            _currentDistance = distanceReached;

            // The delegate is copied to a local, so a handler removed between the null check and
            // the call cannot cause a null invocation.
            DistanceDataHandler d = DistanceChanged;
            if (d != null)
                d(distanceReached);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnSweepStarted()
        {                                                
            base.OnSweepStarted();            
            // The stamp is applied after the base handler has run, to the _sweepData it leaves.
            this._sweepData.Distance = this._currentDistance;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnSweepFinished() 
        {               
	        base.OnSweepFinished();

            // Each finished sweep, carrying the distance it started at, is queued for
            // StoreMeasuredData.
            this._sweepsList.Add(this._sweepData);
        }

		#endregion          
	}
}
