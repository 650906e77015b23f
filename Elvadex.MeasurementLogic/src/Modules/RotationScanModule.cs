using System;
using System.Threading;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Settings;

namespace Elvadex.MeasurementLogic.Modules
{
    /// <summary>
    /// Base for turntable scans: drives the turntable and passes each reached angle on; the
    /// sweep runs as a submodule at each angle or while the table turns.
    /// </summary>
    public abstract class RotationScanModule : MeasurementLogicModule
    {
        protected AntennaTurntableDriver _turntableDriver;
        protected AngleMagnitude angleRequest;
        protected bool waitforstopRequest;

        public FrequencyRotationScanMeasurementSettings Settings { get; set; }

        public event TaskStatusHandler TaskFinished;
        public event TaskProgressHandler TaskProgress;
        public event AngleDataHandler AngleChanged;

        public void FireTaskFinished() => TaskFinished?.Invoke();
        public void FireTaskProgress(int percentDone) => TaskProgress?.Invoke(percentDone);
        protected void OnPositionChanged(AngleMagnitude angleReached) => AngleChanged?.Invoke(angleReached);

        public override void Init(MeasurementSettings settings)
        {
            CheckInstruments();
            _turntableDriver.SetParameters(settings.GetDeviceParametersNotSetToParam(_turntableDriver.DeviceTypeName, 0));
            _turntableDriver.Init();
            // A progress value of -1 is reported before the submodules are initialised.
            FireTaskProgress(-1);
            InitSubModules(settings);
        }

        protected override void CheckInstruments0()
        {
            _turntableDriver = Instruments.GetAntennaTurntableDriver(true);
        }

        /// <summary>
        /// Stopping halts the turntable first, then sends it back to the scan start without waiting
        /// and with closeConnection set.
        /// </summary>
        public override void Stop()
        {
            IsStopped = true;
            _turntableDriver?.Stop();
            base.Stop();
            if (Settings?.RotationScan != null)
                MoveToPosition(Settings.RotationScan.Start.Magnitude, false, true);
        }

        public override void Suspend()
        {
            _turntableDriver?.Stop();
            base.Suspend();
        }

        /// <summary>
        /// After the pause ends, the last requested move is sent again, since MoveToPosition only
        /// records the target while suspended.
        /// </summary>
        protected override void BlockTillSuspended()
        {
            if (!IsSuspended)
                return;
            try
            {
                while (IsSuspended)
                    Thread.Sleep(50);
                MoveToPosition(angleRequest, waitforstopRequest, false);
            }
            catch
            {
                IsSuspended = false;
                if (!IsStopped)
                    throw;
            }
        }

        public virtual void MoveToPosition(AngleMagnitude angle, bool waitforstop, bool closeConnection = false)
        {
            angleRequest = angle;
            waitforstopRequest = waitforstop;
            if (IsSuspended || _turntableDriver == null)
                return;
            _turntableDriver.MoveToPosition(angle, waitforstop, closeConnection);
        }

        /// <summary>
        /// The last predefined value of the driver's "Speed" parameter is used as the maximum. If
        /// none is found, the speed is left as it is.
        /// </summary>
        public void SetSpeedToMax()
        {
            IDeviceParameter speed = Tools.GetLastPredefinedValueInstance(_turntableDriver.DeviceParameters.Get("Speed"));
            if (speed != null)
                _turntableDriver.SetSpeed(speed);
        }
    }
}
