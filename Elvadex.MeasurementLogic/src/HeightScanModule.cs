/*
 * Runs the antenna mast part of a height scan. Init picks the mast driver by index, configures and
 * initializes it, checks the scan start and stop against the mast's ranges, then reports progress
 * and sets up sub-modules. MoveToHeight records each target before sending it, so that
 * BlockTillSuspended can send it again once a suspend ends. Stop halts the mast and then returns
 * it to the scan start.
 */
using System; using System.Threading; namespace Elvadex.MeasurementLogic.Modules
{ public abstract class HeightScanModule : MeasurementLogicModule
{ protected Elvadex.Hardware.Drivers.AntennaMastDriver _mastDriver; private Elvadex.MeasurementLogic.Settings.HeightScanMeasurementMeasurementSettings _settings;
/// <summary>
/// Last requested target, kept together with waitforstopRequest even while suspended, so that the
/// move can be sent again after the pause.
/// </summary>
public Elvadex.MeasurementLogic.Settings.HeightScanMeasurementMeasurementSettings Settings { get { return _settings; } set { _settings = value; } } protected Elvadex.Common.Data.DistanceMagnitude heightRequest;
 protected bool waitforstopRequest; public event TaskStatusHandler TaskFinished; public event TaskProgressHandler TaskProgress;
public event Hardware.Drivers.HeightDataHandler HeightChanged; public event PolarizationChangeHandler PolarizationChanged; protected int _mastDriverIndex; public int MastDriverIndex
{ get { return _mastDriverIndex; } set { _mastDriverIndex = value; } } public void FireHeightChanged(Elvadex.Common.Data.DistanceMagnitude heightReached)
{ Hardware.Drivers.HeightDataHandler handler = HeightChanged; if (handler == null) { return; } handler(heightReached); }
public void FireTaskFinished() { if (TaskFinished != null) { TaskFinished(); } } public void FireTaskProgress(int percentDone) { if (TaskProgress != null) { TaskProgress(percentDone); } }
protected void OnHeightChanged(Elvadex.Common.Data.DistanceMagnitude heightReached) { if (HeightChanged != null) { HeightChanged(heightReached); } } public override void Init(Elvadex.MeasurementLogic.Settings.MeasurementSettings settings)
{ CheckInstruments(); _mastDriver.SetParameters(settings.GetDeviceParametersNotSetToParam(_mastDriver.DeviceTypeName, _mastDriverIndex)); _mastDriver.Init(); _mastDriver.ReadDeviceParameters();
 // Each range the mast reports must contain both the start and the stop. A range that is null is
 // skipped, so a mast that reports no ranges passes.
 bool rangeSupported = true; if (_mastDriver.HorizontalRange != null) { rangeSupported &= _mastDriver.HorizontalRange.CheckInside(Settings.HeightScan.Start.Magnitude, Settings.HeightScan.Stop.Magnitude); }
 if (_mastDriver.VerticalRange != null) { rangeSupported &= _mastDriver.VerticalRange.CheckInside(Settings.HeightScan.Start.Magnitude, Settings.HeightScan.Stop.Magnitude); } if (!rangeSupported) { throw new InvalidOperationException(string.Format("Mast doesn't support height scan range:\nMast range hor: {0} - {1} cm\nMast range ver: {2} - {3} cm\nMeasurement range: {4} - {5} cm", _mastDriver.HorizontalRange.Min.ValueInDefaultUnit, _mastDriver.HorizontalRange.Max.ValueInDefaultUnit, _mastDriver.VerticalRange.Min.ValueInDefaultUnit, _mastDriver.VerticalRange.Max.ValueInDefaultUnit, Settings.HeightScan.Start.Magnitude.ValueInDefaultUnit, Settings.HeightScan.Stop.Magnitude.ValueInDefaultUnit)); }
 // Progress is reported as -1 after the mast checks and before the sub-modules are initialized.
 FireTaskProgress(-1); InitSubModules(settings); }
/// <summary>
/// The mast is the driver at MastDriverIndex among the AntennaMastDriver instances, and an index
/// beyond that list throws. IsStopped is set before anything is halted, so a failure in
/// BlockTillSuspended is swallowed rather than rethrown.
/// </summary>
protected override void CheckInstruments0() { _mastDriver = Instruments.GetDriverInstances<Hardware.Drivers.AntennaMastDriver>()[_mastDriverIndex]; } public override void Stop() { IsStopped = true;
 // After base.Stop, the mast is sent back to the scan start without waiting and with
 // closeConnection set. This return is skipped when there are no HeightScan settings.
 Elvadex.Hardware.Drivers.AntennaMastDriver mast = _mastDriver; if (mast != null) { mast.Stop(); } base.Stop(); if (Settings.HeightScan != null) { MoveToHeight(Settings.HeightScan.Start.Magnitude, false, true); } }
public override void Suspend() { Elvadex.Hardware.Drivers.AntennaMastDriver mast = _mastDriver; if (mast == null) { } else { mast.Stop(); } base.Suspend(); } protected override void BlockTillSuspended() { if (!IsSuspended) { return; }
 // After the pause ends, the last requested move is sent again, since MoveToHeight only records
 // the target while suspended. Any failure here clears the suspended flag, and one that a stop did
 // not cause is passed on.
 try { while (IsSuspended) { Thread.Sleep(50); } MoveToHeight(heightRequest, waitforstopRequest, false); } catch { IsSuspended = false; if (!IsStopped) { throw; } } } public virtual void MoveToHeight(Elvadex.Common.Data.DistanceMagnitude height, bool waitforstop, bool closeConnection = false)
{ heightRequest = height; waitforstopRequest = waitforstop; if (IsSuspended) { return; } Elvadex.Hardware.Drivers.AntennaMastDriver mast = _mastDriver; if (mast == null) { return; }
 // The move reaches the driver only when the module is not suspended and a mast is assigned.
 // Otherwise it is only recorded. In SetPolarization, NA skips the driver call but still raises
 // PolarizationChanged.
 mast.MoveToHeight(height, waitforstop, closeConnection); } public virtual void SetPolarization(Elvadex.Hardware.Drivers.Parameter.Polarization polarization)
{ if (polarization != Hardware.Drivers.Parameter.Polarization.NA) { _mastDriver.SetPolarization(polarization); } if (PolarizationChanged != null) { PolarizationChanged(polarization); } }
/// <summary>
/// Uses the last predefined value of the mast's "Speed" parameter. If there is none, the speed is
/// left unchanged.
/// </summary>
public void SetSpeedToMax() { Hardware.Drivers.Parameter.Base.IDeviceParameter horizontalSpeed = Hardware.Drivers.Tools.GetLastPredefinedValueInstance(_mastDriver.DeviceParameters.Get("Speed"));
 if (horizontalSpeed != null) { _mastDriver.SetSpeed(horizontalSpeed); } } } }
