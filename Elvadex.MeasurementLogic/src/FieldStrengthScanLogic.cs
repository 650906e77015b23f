/*
 * Abstract base for a field strength scan that drives one FieldStrengthSweep through start,
 * suspend, resume, stop and deinit, and forwards the sweep's start, finish and progress
 * notifications as its own events. Each sweep start creates a fresh series for the current
 * position. At finish, that series is added as a new trace, and results are computed and
 * announced. Settings are locked when the measurement starts and unlocked on stop only if no data
 * was gathered.
 */
using System;
using System.Runtime.Serialization;

using Elvadex.Common.Data;

using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Modules;
using Elvadex.MeasurementLogic.Settings;

namespace Elvadex.MeasurementLogic
{
    [Serializable]
    [DataContract]
    public abstract class FieldStrengthScanLogic<T> : MeasurementLogicAdapter<T> where T :
        FieldStrengthScanMeasurementSettings
    {
        /// <summary>
        /// Sweep driving the measurement. The lifecycle overrides check it for null, since it may
        /// not exist before StartMeasurement0 runs.
        /// </summary>
        protected FieldStrengthSweep _frequencySweep;

        [DataMember]
        protected MeasurementData<XYDataSeries> _measurementData;
        /// <summary>
        /// Series for the sweep in progress. OnSweepStarted replaces it, and StoreMeasuredData
        /// attaches it to the current position.
        /// </summary>
        protected XYDataSeries _sweepData;
        MeasurementPositionData<XYDataSeries> _currentPosition;

        public FieldStrengthScanLogic(T measurementSettings)
        {
            _measurementSettings = measurementSettings;
            _measurementData = new MeasurementData<XYDataSeries>();
        }

        protected MeasurementPositionData<XYDataSeries> CurrentPosition
        {
            get { return _currentPosition; }
            set { _currentPosition = value; }
        }

        public override void StartMeasurement()
        {
            // Locks the settings so they stay fixed while data is acquired. The IsLocked check
            // skips re-locking settings that are already locked.
            if (!MeasurementSettings.IsLocked) MeasurementSettings.SetLock(true, false);
            base.StartMeasurement();
        }

        public MeasurementData<XYDataSeries> MeasurementData
        {
            get { return _measurementData; }
            protected set { _measurementData = value; }
        }

        protected override void OnMeasurementStopped(Exception ex)
        {
            // Settings are unlocked only when nothing was recorded, so settings behind stored data
            // stay locked.
            if (MeasurementData.IsEmpty()) MeasurementSettings.SetLock(false, true);
        }

        public event TaskProgressHandler MeasurementProgress;

        public event SweepDataHandler SweepDataAvailable;

        public event TaskStatusHandler SweepStarted;

        public event TaskStatusHandler SweepFinished;

        protected override void StartMeasurement0()
        {
            CurrentPosition = _measurementData.CurrentPosition;
            // The sweep is used right after this call without a null check, so ConstructModules
            // must leave _frequencySweep set.
            ConstructModules(Instruments);
            _frequencySweep.SweepStarted += OnSweepStarted;
            _frequencySweep.SweepFinished += OnSweepFinished;
            _frequencySweep.TaskProgress += OnMeasurementProgress;
            _frequencySweep.Init(MeasurementSettings);
            _frequencySweep.Start();
        }

        protected override bool SuspendMeasurement()
        {
            if (_frequencySweep != null) _frequencySweep.Suspend();
            return false;
        }

        protected override void ResumeMeasurement()
        {
            if (_frequencySweep != null) _frequencySweep.Resume();
        }

        protected override void StopMeasurement0()
        {
            if (_frequencySweep != null) _frequencySweep.Stop();
        }

        protected override void Deinit()
        {
            if (_frequencySweep != null) _frequencySweep.Deinit();
        }

        protected override void FinishMeasurement()
        {
            StoreMeasuredData();
            ComputeResults();
        }

        protected virtual void StoreMeasuredData()
        {
            MeasurementPositionTraceData<XYDataSeries> traceData =
                new MeasurementPositionTraceData<XYDataSeries>(CurrentPosition.TraceCount + 1, null);
            traceData.DataSeries = _sweepData;
            CurrentPosition.TraceData.Add(traceData);
            // The newest trace becomes the active one.
            CurrentPosition.ActiveTrace = traceData;
            AddComment(CurrentPosition);
        }

        protected virtual void ComputeResults()
        {
            // ComputeResults0 is an empty hook for subclasses. Listeners are notified only after
            // it returns.
            ComputeResults0();
            FireResultsCalculated();
        }

        protected virtual void ComputeResults0()
        {

        }

        protected virtual void OnMeasurementProgress(int percentDone)
        {
            // Copying the delegate to a local first means an unsubscribe between the null check
            // and the call cannot leave a null to invoke.
            TaskProgressHandler progressEvent = MeasurementProgress;
            if (progressEvent != null) progressEvent(percentDone);
        }

        protected virtual void OnSweepStarted()
        {
            TaskStatusHandler sweepStartedEvent = SweepStarted;
            if (sweepStartedEvent != null) sweepStartedEvent();
            // The series is created after listeners are told the sweep started, and it is named
            // after the current position.
            _sweepData = new FrequencyLogMagnitudeSeries(CreateTraceName(_currentPosition));
        }

        protected virtual void OnSweepFinished()
        {
            TaskStatusHandler sweepFinishedEvent = SweepFinished;
            if (sweepFinishedEvent != null) sweepFinishedEvent();
        }
    }
}
