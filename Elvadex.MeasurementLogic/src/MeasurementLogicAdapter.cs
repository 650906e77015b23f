/*
 * Runs a measurement on a background thread and reports its lifecycle to listeners through events,
 * leaving the device-specific steps to abstract methods in subclasses. StartMeasurement prepares a
 * comment dialog and starts a thread on MeasurementMethod, which calls StartMeasurement0 and then
 * FinishMeasurement and raises MeasurementFinished; an abort or an exception raises
 * MeasurementStopped instead, and Deinit runs in every case. StopMeasurement, called from the UI,
 * asks the subclass to suspend and, if it can, lets the user resume, stop or accept the partial
 * data. The Instruments setter checks the device combination unless the check is disabled, then
 * passes driver info into the settings.
 */
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Devices;
using Elvadex.MeasurementLogic.Gui;
using Elvadex.MeasurementLogic.Modules;
using Elvadex.MeasurementLogic.Settings;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace Elvadex.MeasurementLogic
{
  /// <summary>
  /// Controls the measurement and exchanges the measurement settings.
  /// Wraps all necessary calls for the measurement.
  /// </summary>
  [DataContract]
  [Serializable]
  public abstract class MeasurementLogicAdapter<T> where T : MeasurementSettings
  {
    /// <summary>
    /// Assigned by the Instruments setter after the optional combination check.
    /// </summary>
    [DataMember]
    private DevicesCombination _instruments;
    [DataMember]
    protected T _measurementSettings;
    /// <summary>
    /// Created anew by each StartMeasurement and reused by every AddComment call during that run.
    /// </summary>
    protected CommentDialog commentDialog;
    /// <summary>
    /// Null until the first start; StopMeasurement joins and aborts it.
    /// </summary>
    protected System.Threading.Thread measurementThread;
    /// <summary>
    /// True only while MeasurementMethod is executing, from before the started event until its
    /// finally block.
    /// </summary>
    protected bool running;
    private bool _deviceCombinationCheckDisabled;

    public event MeasurementLogicAdapter<T>.MeasurementStartedEventHandler MeasurementStarted;

    public event MeasurementLogicAdapter<T>.MeasurementStoppedEventHandler MeasurementStopped;

    public event MeasurementLogicAdapter<T>.MeasurementFinishedEventHandler MeasurementFinished;

    public event MeasurementLogicAdapter<T>.ResultsCalculatedEventHandler ResultsCalculated;

    public event MeasurementLogicAdapter<T>.TraceDataChangeEventHandler TraceDataChanged;

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void FireMeasurementStarted()
    {
      // Copying the delegate before the null check keeps a handler removed on another thread from
      // causing a call through null.
      MeasurementLogicAdapter<T>.MeasurementStartedEventHandler measurementStarted = this.MeasurementStarted;
      if (measurementStarted == null)
        return;
      measurementStarted();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void FireMeasurementStopped(Exception ex)
    {
      // The subclass hook runs before outside handlers, so listeners see the state it leaves.
      this.OnMeasurementStopped(ex);
      MeasurementLogicAdapter<T>.MeasurementStoppedEventHandler measurementStopped = this.MeasurementStopped;
      if (measurementStopped == null)
        return;
      measurementStopped(ex);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void FireMeasurementFinished()
    {
      this.OnMeasurementFinished();
      MeasurementLogicAdapter<T>.MeasurementFinishedEventHandler measurementFinished = this.MeasurementFinished;
      if (measurementFinished == null)
        return;
      measurementFinished();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void FireResultsCalculated()
    {
      MeasurementLogicAdapter<T>.ResultsCalculatedEventHandler resultsCalculated = this.ResultsCalculated;
      if (resultsCalculated == null)
        return;
      resultsCalculated();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void OnMeasurementFinished()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void OnMeasurementStopped(Exception ex)
    {
    }

    public abstract void ResetMeasurement();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void StartMeasurement()
    {
      // Built before the thread starts so AddComment always finds a dialog; owned by the main
      // window so it opens centered over it.
      this.commentDialog = new CommentDialog();
      this.commentDialog.Owner = Application.Current.MainWindow;
      this.commentDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
      this.measurementThread = new System.Threading.Thread(new ThreadStart(this.MeasurementMethod));
      this.measurementThread.Start();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void AddComment(MeasurementPositionData<XYDataSeries> position)
    {
      // A separate thread keeps the measurement thread from waiting on the user's input.
      System.Threading.Thread thread = new System.Threading.Thread(() =>
      {
        // A position with zero or one trace gets no comment prompt.
        if (position.TraceCount <= 1)
          return;
        this.commentDialog.ShowDialog();
        if (this.commentDialog.IsCanceled)
          return;
        // The comment goes on the newest trace, e.g. TraceCount 3 writes TraceData[2].
        position.TraceData[position.TraceCount - 1].Comment = this.commentDialog.Text;
        MeasurementLogicAdapter<T>.TraceDataChangeEventHandler traceDataChanged = this.TraceDataChanged;
        if (traceDataChanged == null)
          return;
        traceDataChanged();
      });
      thread.Start();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StopMeasurement()
    {
      try
      {
        // The wait cursor covers the suspend call; the finally block clears it on every return or
        // exception.
        Mouse.OverrideCursor = Cursors.Wait;
        // True means the subclass paused the run, so the user is asked what to do next.
        bool flag = this.SuspendMeasurement();
        if (flag)
        {
          SuspendedMeasurementWindow measurementWindow = new SuspendedMeasurementWindow();
          measurementWindow.SetAcceptEnabled(flag);
          measurementWindow.Owner = Application.Current.MainWindow;
          measurementWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
          measurementWindow.ShowDialog();
          if (measurementWindow.Result == SUSPEND_MEASUREMENT_RESULT.RESUME)
          {
            this.ResumeMeasurement();
            return;
          }
          this.StopMeasurement0();
          // With no thread ever started there is nothing to join, so the measurement is resumed
          // instead.
          if (this.measurementThread == null)
          {
            this.ResumeMeasurement();
            return;
          }
          // Waits up to 2000 ms for the thread to end on its own before aborting it, which makes
          // MeasurementMethod raise MeasurementStopped with null.
          this.measurementThread.Join(2000);
          this.measurementThread.Abort();
          if (measurementWindow.Result == SUSPEND_MEASUREMENT_RESULT.ACCEPT)
          {
            // Accepted data is kept as a finished measurement
            this.FinishMeasurement();
            // Raised here on the calling thread, so listeners can receive both the stopped event
            // from the aborted thread and this finished event.
            this.FireMeasurementFinished();
          }
          return;
        }
        // When suspension is refused, the run is stopped outright with no dialog and no finish
        // step.
        this.StopMeasurement0();
        this.measurementThread?.Join(2000);
        this.measurementThread?.Abort();
      }
      finally
      {
        Mouse.OverrideCursor = null;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected string CreateTraceName(
      MeasurementPositionData<XYDataSeries> position)
    {
      // Id is preferred and Name is used when Id is null or empty; the number is the next trace's,
      // e.g. TraceCount 2 gives 3.
      return Format.FormatTraceName(string.IsNullOrEmpty(position.Id) ? position.Name : position.Id, position.TraceCount + 1);
    }

    public bool DeviceCombinationCheckDisabled
    {
      [MethodImpl(MethodImplOptions.NoInlining)] get => this._deviceCombinationCheckDisabled;
      [MethodImpl(MethodImplOptions.NoInlining)] set => this._deviceCombinationCheckDisabled = value;
    }

    public T MeasurementSettings
    {
      [MethodImpl(MethodImplOptions.NoInlining)] get => this._measurementSettings;
      [MethodImpl(MethodImplOptions.NoInlining)] set => this._measurementSettings = value;
    }

    public virtual DevicesCombination Instruments
    {
      [MethodImpl(MethodImplOptions.NoInlining)] get => this._instruments;
      [MethodImpl(MethodImplOptions.NoInlining)] set
      {
        // The result of CheckDeviceCombination is stored as is, so a null result leaves no
        // instruments and skips the parameter push.
        this._instruments = this.DeviceCombinationCheckDisabled ? value : this.CheckDeviceCombination(value);
        if (this._instruments == null || this._measurementSettings == null)
          return;
        // Driver info reaches the settings only when both are set; assigning MeasurementSettings
        // later does not push it, so settings should be set first.
        this._measurementSettings.SetDeviceParameters(this._instruments.Devices.DevicesDriverInfo);
      }
    }

    public abstract DevicesCombination CheckDeviceCombination(DevicesCombination instruments);

    protected abstract MeasurementLogicModule ConstructModules(DevicesCombination instruments);

    protected abstract void StartMeasurement0();

    protected abstract bool SuspendMeasurement();

    protected abstract void ResumeMeasurement();

    protected abstract void Deinit();

    protected abstract void FinishMeasurement();

    protected abstract void StopMeasurement0();

    public bool Running
    {
      [MethodImpl(MethodImplOptions.NoInlining)] get => this.running;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void MeasurementMethod()
    {
      // Set before the started event so handlers already see Running as true.
      this.running = true;
      this.FireMeasurementStarted();
      try
      {
        this.StartMeasurement0();
        // Reached only when StartMeasurement0 returns normally.
        Sounds.PlayMeasurementFinishedSound();
        this.FinishMeasurement();
        this.FireMeasurementFinished();
      }
      catch (ThreadAbortException)
      {
        // An abort counts as a user stop and is reported with a null exception, unlike a failure.
        this.FireMeasurementStopped(null);
      }
      catch (Exception ex)
      {
        this.FireMeasurementStopped(ex);
      }
      finally
      {
        this.running = false;
        try
        {
          // A failing Deinit is caught here so it cannot escape the thread.
          this.Deinit();
        }
        catch (Exception ex)
        {
          // Only one level of wrapping is removed before the error is shown.
          if (ex.InnerException != null)
            ex = ex.InnerException;
          ApplicationMessageHandler.ShowError("Measurement deinit error.", ex);
        }
      }
    }

    public delegate void MeasurementStartedEventHandler();

    public delegate void MeasurementStoppedEventHandler(Exception ex);

    public delegate void MeasurementFinishedEventHandler();

    public delegate void ResultsCalculatedEventHandler();

    public delegate void TraceDataChangeEventHandler();
  }
}
