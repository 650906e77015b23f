/*
 * Runs a field-strength measurement over a rotation (angle) scan and collects each sweep as an
 * angle/field-strength series. CheckDeviceCombination picks the instruments that will do the work.
 * StartMeasurement0 takes the current position from the measurement data, builds the module and
 * subscribes to its events. The module's SweepStarted creates a fresh _sweepData series,
 * DataAvailable appends points to it, and progress and sweep events are relayed to this class's
 * own events. When the run completes, FinishMeasurement stores the last series as a new trace on
 * the current position and then computes and publishes results; settings are locked at start and
 * unlocked on stop only if nothing was measured.
 */
namespace Elvadex.MeasurementLogic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Common;
using Common.Data;
using Data;
using Devices;
using Hardware.Drivers;
using Modules;
using Settings;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;

// ---------------------------------------------------

[Serializable]
[DataContract]
public abstract class FieldstrengthRotationScanLogic<T> : MeasurementLogicAdapter<T>
    where T : RotationScanMeasurementSettings
{
    /// <summary>
    /// Module that drives the scan. It is assigned when StartMeasurement0 calls ConstructModules
    /// and is null before that, which is why suspend, resume, stop and deinit check it for null
    /// first.
    /// </summary>
    protected FieldstrengthRotationScanModule FieldstrengthRotationScanModule;

    /// <summary>
    /// Of the fields declared here, this is the only one marked for data-contract serialization;
    /// the module, the current sweep and the current position are not.
    /// </summary>
    [DataMember]
    protected MeasurementData<XYDataSeries> _measurementData;

    /// <summary>
    /// Series for the sweep in progress. A new series replaces it on every module SweepStarted, so
    /// it is null until the first sweep starts. OnSweepDataAvailable and StoreMeasuredData rely on
    /// that event having fired first.
    /// </summary>
    protected XYDataSeries _sweepData;

    #region constructors

    // ------------------------------------------------

    [MethodImpl(MethodImplOptions.NoInlining)]
    public FieldstrengthRotationScanLogic(T measurementSettings) :
        base()
    {
        // The base constructor has already run by this point. The settings are stored in the
        // base-class field, which the MeasurementSettings property exposes.
        this._measurementSettings = measurementSettings;
        this._measurementData = new MeasurementData<XYDataSeries>();
    }

    // ------------------------------------------------

    #endregion
    
    /// <summary>
    /// Returns the <see cref="MeasurementPositionData{T}"/> for this specific scan. Process 
    /// quantities into this data during the calculation.
    /// </summary>
    private MeasurementPositionData<XYDataSeries> _currentPosition;
    /// <summary>
    /// Position that receives this run's trace. StartMeasurement0 copies it from
    /// _measurementData.CurrentPosition, and OnSweepStarted uses it to name each new series.
    /// </summary>
    protected MeasurementPositionData<XYDataSeries> CurrentPosition
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            return _currentPosition;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        set
        {
            _currentPosition = value;
        }
    }

    #region properties

    // ------------------------------------------------

    public MeasurementData<XYDataSeries> MeasurementData
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            return this._measurementData;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected set
        {
            this._measurementData = value;
        }
    }

    // ------------------------------------------------

    #endregion

    #region start/stop measurement

    // ------------------------------------------------

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void StartMeasurement()
    {
        // The settings are locked before the base start sequence so they cannot change during the
        // run. Settings that are already locked are left as they are.
        if (!this.MeasurementSettings.IsLocked)
        {
            ((MeasurementSettings)this.MeasurementSettings).SetLock(enabled: true, false);
        }

        base.StartMeasurement();
    }

    // ------------------------------------------------

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnMeasurementStopped(
        Exception ex)
    {
        // Once any data has been measured, the settings stay locked after the stop. They are
        // unlocked only when the measurement data is still empty.
        if (!MeasurementData.IsEmpty()) return;
        ((MeasurementSettings)this.MeasurementSettings).SetLock(enabled: false, true);
    }

    // ------------------------------------------------

    #endregion

    #region events

    // ------------------------------------------------

    private TaskProgressHandler? _measurementProgress;
    /// <summary>
    /// Invoked after a new percentage done for the whole task (enumeratively).
    /// <para>param: the new percentage done</para>
    /// </summary>
    public event TaskProgressHandler MeasurementProgress
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        add
        {
            TaskProgressHandler handler;
            // Lock-free subscribe: the current delegate is read and combined with the new handler.
            // CompareExchange installs the result only if the field still holds the delegate that
            // was read. If another thread changed the field in the meantime, the loop retries with
            // the newer value, so concurrent adds are not lost.
            TaskProgressHandler handler2 = _measurementProgress;
            do
            {
                handler = handler2;
                TaskProgressHandler value2 = (TaskProgressHandler)Delegate.Combine(handler, value);
                handler2 = System.Threading.Interlocked.CompareExchange(ref _measurementProgress, value2, handler);
            }
            while (handler2 != handler);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        remove
        {
            TaskProgressHandler handler;
            // Same retry loop with Delegate.Remove. Removing a handler that was never added leaves
            // the list unchanged.
            TaskProgressHandler handler2 = _measurementProgress;
            do
            {
                handler = handler2;
                TaskProgressHandler value2 = (TaskProgressHandler)Delegate.Remove(handler, value);
                handler2 = System.Threading.Interlocked.CompareExchange(ref _measurementProgress, value2, handler);
            }
            while (handler2 != handler);
        }
    }

    // ------------------------------------------------

    private AngleFieldStrengthItemDataHandler? _sweepDataAvailable;
    /// <summary>
    /// Invoked after a sweep has data available.
    /// <para>param: new data</para>
    /// </summary>
    public event AngleFieldStrengthItemDataHandler SweepDataAvailable
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        add
        {
            AngleFieldStrengthItemDataHandler handler;
            // Same compare-and-swap subscription pattern as MeasurementProgress, applied to the
            // sweep-data event.
            AngleFieldStrengthItemDataHandler handler2 = _sweepDataAvailable;
            do
            {
                handler = handler2;
                AngleFieldStrengthItemDataHandler value2 = (AngleFieldStrengthItemDataHandler)Delegate.Combine(handler, value);
                handler2 = System.Threading.Interlocked.CompareExchange(ref _sweepDataAvailable, value2, handler);
            }
            while (handler2 != handler);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        remove
        {
            AngleFieldStrengthItemDataHandler handler;
            AngleFieldStrengthItemDataHandler handler2 = _sweepDataAvailable;
            do
            {
                handler = handler2;
                AngleFieldStrengthItemDataHandler value2 = (AngleFieldStrengthItemDataHandler)Delegate.Remove(handler, value);
                handler2 = System.Threading.Interlocked.CompareExchange(ref _sweepDataAvailable, value2, handler);
            }
            while (handler2 != handler);
        }
    }

    // ------------------------------------------------

    private TaskStatusHandler? _sweepStarted;
    /// <summary>
    /// Invoked after a rotational sweep has been started.
    /// <para>param: -</para>
    /// </summary>
    public event TaskStatusHandler SweepStarted
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        add
        {
            TaskStatusHandler handler;
            // Same compare-and-swap pattern for the sweep-started event.
            TaskStatusHandler handler2 = _sweepStarted;
            do
            {
                handler = handler2;
                TaskStatusHandler value2 = (TaskStatusHandler)Delegate.Combine(handler, value);
                handler2 = System.Threading.Interlocked.CompareExchange(ref _sweepStarted, value2, handler);
            }
            while (handler2 != handler);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        remove
        {
            TaskStatusHandler handler;
            TaskStatusHandler handler2 = _sweepStarted;
            do
            {
                handler = handler2;
                TaskStatusHandler value2 = (TaskStatusHandler)Delegate.Remove(handler, value);
                handler2 = System.Threading.Interlocked.CompareExchange(ref _sweepStarted, value2, handler);
            }
            while (handler2 != handler);
        }
    }

    // ------------------------------------------------

    private TaskStatusHandler? _sweepFinished;
    /// <summary>
    /// Invoked after a rotational sweep has been finished.
    /// <para>param: -</para>
    /// </summary>
    public event TaskStatusHandler SweepFinished
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        add
        {
            TaskStatusHandler handler;
            // Same compare-and-swap pattern for the sweep-finished event.
            TaskStatusHandler handler2 = _sweepFinished;
            do
            {
                handler = handler2;
                TaskStatusHandler value2 = (TaskStatusHandler)Delegate.Combine(handler, value);
                handler2 = System.Threading.Interlocked.CompareExchange(ref _sweepFinished, value2, handler);
            }
            while (handler2 != handler);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        remove
        {
            TaskStatusHandler handler;
            TaskStatusHandler handler2 = _sweepFinished;
            do
            {
                handler = handler2;
                TaskStatusHandler value2 = (TaskStatusHandler)Delegate.Remove(handler, value);
                handler2 = System.Threading.Interlocked.CompareExchange(ref _sweepFinished, value2, handler);
            }
            while (handler2 != handler);
        }
    }

    // ------------------------------------------------

    #endregion

    #region methods

    // ------------------------------------------------

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override DevicesCombination CheckDeviceCombination(
        DevicesCombination instruments)
    {
        // Passes null so the overload below starts from a fresh, empty driver list.
        return this.CheckDeviceCombination((List<DeviceDriver>?)null, instruments);
    }

    // ------------------------------------------------

    [MethodImpl(MethodImplOptions.NoInlining)]
    public DevicesCombination CheckDeviceCombination(
        List<DeviceDriver>? driversToUse,
        DevicesCombination instruments)
    {
        #region initialize driver list if necessary

        // -------------------------

        if (driversToUse is null)
        {
            // With a fresh list, origCount is 0, so the success check below only needs any driver
            // to have been added.
            driversToUse = new List<DeviceDriver>();
        }

        // -------------------------

        var origCount = driversToUse.Count;

        // -------------------------

        #endregion

        #region search for devices..

        // -------------------------

        // we MUST have a "quantity-extracting" device!

        // -------------------------

        #region search fieldstrength measurment device

        // -------------------------

        if (instruments.GetNetworkAnalyzerDriver(false) is not null)
        {
            // Search priority: a network analyzer alone wins. Otherwise the generator/receiver
            // pairs are tried in the order written. Then an impedance analyzer, then a spectrum
            // analyzer alone, then a receiver alone. Only the first match is taken. Example: if
            // both a single-frequency generator with a spectrum analyzer and a field probe are
            // present, only the generator and spectrum analyzer are added.
            driversToUse.Add(instruments.GetNetworkAnalyzerDriver(false)!);
        }
        else
        {
            #region search scalar network analyzer device..

            // -------------------------

            if (instruments.GetSingleFrequencySignalGeneratorDriver(false) is not null && instruments.GetSpectrumAnalyzerSFDriver(false) is not null)
            {
                // First pair: a single-frequency generator with a spectrum analyzer. The later
                // pairs are only considered when this one is incomplete.
                driversToUse.Add((DeviceDriver)instruments.GetSingleFrequencySignalGeneratorDriver(false)!);
                driversToUse.Add(instruments.GetSpectrumAnalyzerSFDriver(false)!);
            }
            else if (instruments.GetSingleFrequencySignalGeneratorDriver(false) is not null && instruments.GetBroadbandSignalReceiverDriver(false) is not null)
            {
                driversToUse.Add((DeviceDriver)instruments.GetSingleFrequencySignalGeneratorDriver(false)!);
                driversToUse.Add(instruments.GetBroadbandSignalReceiverDriver(false)!);
            }
            else if (instruments.GetSingleFrequencySignalGeneratorDriver(false) is not null && instruments.GetSingleFrequencyReceiverDriver(false) is not null)
            {
                driversToUse.Add((DeviceDriver)instruments.GetSingleFrequencySignalGeneratorDriver(false)!);
                driversToUse.Add(instruments.GetSingleFrequencyReceiverDriver(false)!);
            }
            else if (instruments.GetSingleFrequencySignalGeneratorDriver(false) is not null && instruments.GetFieldProbeDriver(false) is not null)
            {
                driversToUse.Add((DeviceDriver)instruments.GetSingleFrequencySignalGeneratorDriver(false)!);
                driversToUse.Add(instruments.GetFieldProbeDriver(false)!);
            }
            else if (instruments.GetBroadbandSignalGeneratorDriver(false) is not null && instruments.GetSpectrumAnalyzerSFDriver(false) is not null)
            {
                // Broadband-generator pairs are reached only when no single-frequency generator
                // pairing matched.
                driversToUse.Add(instruments.GetBroadbandSignalGeneratorDriver(false)!);
                driversToUse.Add(instruments.GetSpectrumAnalyzerSFDriver(false)!);
            }
            else if (instruments.GetBroadbandSignalGeneratorDriver(false) is not null && instruments.GetSingleFrequencyReceiverDriver(false) is not null)
            {
                driversToUse.Add(instruments.GetBroadbandSignalGeneratorDriver(false)!);
                driversToUse.Add(instruments.GetSingleFrequencyReceiverDriver(false)!);
            }
            else if (instruments.GetBroadbandSignalGeneratorDriver(false) is not null && instruments.GetReceiverDriver(false) is not null)
            {
                driversToUse.Add(instruments.GetBroadbandSignalGeneratorDriver(false)!);
                driversToUse.Add(instruments.GetReceiverDriver(false)!);
            }
            else
            {
                #region search vector network analyzer device..

                // -------------------------

                if (instruments.GetImpedanceAnalyzerDriver(false) is not null)
                {
                    // Fallback reached only when no network analyzer and no generator/receiver
                    // pair exists.
                    driversToUse.Add(instruments.GetImpedanceAnalyzerDriver(false)!);
                }
                else
                {
                    #region search spectrum analyzer device..

                    // -------------------------

                    if (instruments.GetSpectrumAnalyzerSFDriver(false) is not null)
                    {
                        driversToUse.Add(instruments.GetSpectrumAnalyzerSFDriver(false)!);
                    }
                    else
                    {
                        #region search broadband receiver device

                        // -------------------------

                        if (instruments.GetReceiverDriver(false) is not null)
                        {
                            // Last resort: a receiver alone. If it is also absent, nothing is
                            // added and the first check below throws.
                            driversToUse.Add(instruments.GetReceiverDriver(false)!);
                        }

                        // -------------------------

                        #endregion
                    }

                    // -------------------------

                    #endregion
                }

                // -------------------------

                #endregion
            }

            // -------------------------

            #endregion
        }

        // -------------------------

        #endregion

        // -------------------------

        #endregion

        #region check search success & return

        // -------------------------

        if (driversToUse.Count == origCount)
        {
            // Nothing was added, so no supported instrument set is present.
            throw new ArgumentException(
                "No suitable devices for the angle scan measurement found.");
        }
        else if (driversToUse.Count != instruments.DeviceDrivers.Length)
        {
            // The whole list, including any drivers the caller passed in, must match the number of
            // selected devices. Example: with a null list and a network analyzer plus a field
            // probe selected, only the analyzer is added, so the count is 1 against a length of 2
            // and this throws. An unused extra device is therefore rejected rather than ignored.
            throw new ArgumentException(
                "Please correct the selected devices combination.");
        }
        else
        {
            // The new combination holds the drivers in list order: caller-supplied ones first,
            // then the generator before its receiver.
            return new DevicesCombination(driversToUse.ToArray());
        }

        // -------------------------

        #endregion
    }

    // ------------------------------------------------


    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void StartMeasurement0()
    {
        #region determine modules, initialize and start them

        // -------------------------

        // take over the current position..

        this.CurrentPosition = this._measurementData.CurrentPosition;

        // -------------------------

        // determine modules..

        this.ConstructModules(this.Instruments);

        // -------------------------

        // subscribe events!

        FieldstrengthRotationScanModule.DataAvailable += this.OnSweepDataAvailable;
        // The handlers are attached before Init and Start so that events the module raises while
        // starting already reach this logic. These lines dereference the module without a null
        // check, so ConstructModules must have assigned it.
        FieldstrengthRotationScanModule.SweepStarted += this.OnSweepStarted;
        FieldstrengthRotationScanModule.SweepFinished += this.OnSweepFinished;
        FieldstrengthRotationScanModule.TaskProgress += this.OnMeasurementProgress;

        // -------------------------

        // and go on..

        FieldstrengthRotationScanModule.Init((MeasurementSettings)this.MeasurementSettings);
        // Init receives the settings before Start runs.
        FieldstrengthRotationScanModule.Start();

        // -------------------------

        #endregion
    }

    // ------------------------------------------------

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override bool SuspendMeasurement()
    {
        #region suspend module

        // -------------------------

        if (this.FieldstrengthRotationScanModule is not null)
        {
            // The module is asked to suspend when one exists. The method returns false in every
            // case.
            this.FieldstrengthRotationScanModule.Suspend();
        }

        // -------------------------

        #endregion

        #region return false

        // -------------------------

        return false;

        // -------------------------

        #endregion
    }

    // ------------------------------------------------

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void ResumeMeasurement()
    {
        if (this.FieldstrengthRotationScanModule is not null)
        {
            // Without a module there is nothing to resume, for example when the measurement never
            // reached StartMeasurement0.
            this.FieldstrengthRotationScanModule.Resume();
        }
    }

    // ------------------------------------------------

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void StopMeasurement0()
    {
        if (this.FieldstrengthRotationScanModule is not null)
        {
            // Same null guard: stopping before the module was built is a no-op here.
            this.FieldstrengthRotationScanModule.Stop();
        }
    }

    // ------------------------------------------------

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void Deinit()
    {
        if (this.FieldstrengthRotationScanModule is not null)
        {
            // The module is deinitialized only if it was created.
            this.FieldstrengthRotationScanModule.Deinit();
        }
    }

    // ------------------------------------------------

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void FinishMeasurement()
    {
        #region store and post-process measured data

        // -------------------------

        this.StoreMeasuredData();

        // -------------------------

        this.ComputeResults();

        // -------------------------
        
        #endregion
    }

    // ------------------------------------------------

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void StoreMeasuredData()
    {
        // create the trace data holding the sweep..

        var traceData = new MeasurementPositionTraceData<XYDataSeries>(CurrentPosition.TraceCount + 1, null);
        // The trace index is one past the existing count; for example, a position already holding
        // 2 traces gets trace 3. The series object itself is attached, and the next SweepStarted
        // assigns a new series to _sweepData, so later points go to the new one.
        traceData.DataSeries = this._sweepData;

        // add it and make it the active trace..

        CurrentPosition.TraceData.Add(traceData);
        // The trace is added to the position and also made the active trace. It is added before
        // ComputeResults runs, so overrides of ComputeResults0 see this sweep as the active trace.
        CurrentPosition.ActiveTrace = traceData;

        // comment

        this.AddComment(CurrentPosition);
    }

    // ------------------------------------------------

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void ComputeResults()
    {
        #region compute results

        // -------------------------

        this.ComputeResults0();

        // -------------------------

        #endregion

        #region fire results

        // -------------------------

        this.FireResultsCalculated();

        // -------------------------

        #endregion
    }

    // ------------------------------------------------

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void ComputeResults0()
    {
    }

    // ------------------------------------------------
    

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void OnMeasurementProgress(
        int percentDone)
    {
        // Forwards the module's percentage unchanged. With no subscribers, nothing happens.
        this._measurementProgress?.Invoke(percentDone);
    }

    // ------------------------------------------------
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void OnSweepStarted()
    {
        // Subscribers are notified first, and then the previous series is replaced by an empty one
        // named from the current position. Data for this sweep goes into the new series.
        this._sweepStarted?.Invoke();
        this._sweepData = new FrequencyLogMagnitudeSeries(name: CreateTraceName(CurrentPosition));
    }

    // ------------------------------------------------
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void OnSweepFinished()
    {
        // Only relays the module event. The series is stored as a trace later, in
        // FinishMeasurement.
        this._sweepFinished?.Invoke();
    }

    // ------------------------------------------------
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void OnSweepDataAvailable(
        params AngleFieldStrengthItem[]? data)
    {
        #region no data => return..

        // -------------------------

        if (data is null || data.Length == 0)
        {
            // A null or empty batch adds no points and raises no SweepDataAvailable event.
            return;
        }

        // -------------------------

        #endregion

        #region fill into spectrum data object..

        // -------------------------

        if (_sweepData.Count == 0)
        {
            // Units are fixed from the first item of the first batch of a sweep, when the series
            // is still empty. Every later item, including items in later batches, is converted to
            // these units before it is added.
            _sweepData.XUnit = data[0].Angle.Unit.ToText();
            _sweepData.YUnit = data[0].FieldStrength.Unit.ToText();
            _sweepData.YLabel = "Field Strength";
        }

        // -------------------------

        #endregion

        #region append spectrum data to spectrum data set

        // -------------------------

        foreach (var item in data)
        {
            // Each item becomes one point: the angle on X and the field strength on Y, both
            // expressed in the series units chosen above.
            _sweepData.Add(
                item.Angle.GetValueInUnit(_sweepData.XUnit).Value,
                item.FieldStrength.GetValueInUnit(_sweepData.YUnit).Value);
        }

        // -------------------------

        #endregion

        #region invoke angle field strength data available event

        // -------------------------

        this._sweepDataAvailable?.Invoke(data);

        // -------------------------

        #endregion
    }

    // ------------------------------------------------

    #endregion
}
