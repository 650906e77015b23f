using System;
using System.Threading;
using Elvadex.Common.Data;
using Elvadex.Hardware;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.MeasurementLogic.Parameters;
using DistanceRange = Elvadex.Hardware.Drivers.Parameter.DistanceRange;

namespace Elvadex.MeasurementLogic.Modules
{
    public class ContinuousHeightScan : HeightScanModule
    {
        #region Fields

        private bool _movementFinished;
        private int _lastScansCount;

        #endregion

        #region Properties

        public double DistancePerSweep { get; private set; }
        public int ScansCount { get; private set; }

        public string DistancePerSweepString
        {
            // One decimal place at most, for example "12.5cm (24 sweeps)".
            get { return string.Format("Distance per sweep: {0:0.#}cm ({1} sweeps)", DistancePerSweep, ScansCount); }
        }

        #endregion

        #region Methods

        public override void Start0()
        {
            Exception mastDriverException = null;
            _movementFinished = false;

            if (this.Settings == null)
                throw new ArgumentNullException("Settings");

            if (this.Settings.HeightScan == null)
                throw new ArgumentNullException("HeightScan");

            var scan = (HeightScan)this.Settings.HeightScan;

            // if this fails due to instruments being disconnected, let this module class catch it and not
            // the specific module complete function
            this.CheckInstruments();

            // will create local copy of cable loss parameter object on driver. take snap shot just now
            DeviceDriver.CallParameterValuesSetters((DeviceDriver)this._mastDriver, this.Settings.GetDeviceParameters(_mastDriver.DeviceTypeName, _mastDriverIndex));

            ((AntennaMastDriver)this._mastDriver).AddHeightChangeHandler((heightReached) => { OnHeightChanged1(heightReached); });

            this.MoveToHeight(scan.Start.Magnitude, true, false);

            // start all sub modules now that we are at start position
            this.StartSubModules();

            // Clear the error and finish flag after subscribing and before the move to stop, so
            // the loop below waits only for this upward move.
            mastDriverException = null;
            ((AntennaMastDriver)this._mastDriver).AddMovementFinishedHandler((e) => { mastDriverException = e; _movementFinished = true; });
            _movementFinished = false;

            // now move to stop and while traveling record measurements
            this.MoveToHeight(scan.Stop.Magnitude, false, false);

            ScansCount = 0;

            // waits until op modules have finished, then triggers them again until the mast has reached the stop position
            while (!_movementFinished)
            {
                this.BlockTillSuspended();

                try
                {
                    this.StartSubModules();
                }
                catch (Exception ex)
                {
                    // Stop the mast before rethrowing so it does not keep travelling without
                    // measurements.
                    this._mastDriver.Stop(); //make sure the mast is stopped if there is an error and rethrow

                    throw new Exception(ex.Message, ex);
                }

                ScansCount++;
            }

            // A ThreadAbortException from the movement handler is not reported as a device error.
            if (mastDriverException != null && !(mastDriverException is ThreadAbortException))
            {
                this._mastDriver.Stop();

                throw new DeviceErrorException(mastDriverException.Message, mastDriverException);
            }

            // Run the sub-modules once more at the stop height unless the module was stopped.
            if (!IsStopped)
                this.StartSubModules();

            // The return trip records nothing, so it runs at full speed.
            SetSpeedToMax();

            this.MoveToHeight(scan.Start.Magnitude, false, true);

            // Distance per sweep is recomputed only when the count differs from the previous run.
            // Example: 100 cm to 400 cm with 30 sweeps gives 300 / 30 = 10 cm.
            if (ScansCount != _lastScansCount)
            {
                // find distance per sweep
                DistancePerSweep = Convert.ToDouble(scan.Stop.Magnitude.GetValue(DistanceUnit.cm) - scan.Start.Magnitude.GetValue(DistanceUnit.cm)) / ScansCount;
            }

            _lastScansCount = ScansCount;

            this.FireTaskFinished();
        }

        #endregion

        #region Event Handlers

        protected void OnHeightChanged1(DistanceMagnitude heightReached)
        {
            double startHeightDistance, endHeightDistance;
            int completionPercent;

            this.OnHeightChanged(heightReached);

            // Once the stop height is reached, the return trip to start reports no progress.
            if (_movementFinished)
                return;

            decimal? travelDistance = heightReached.GetValue(DistanceUnit.cm) - ((RangeParameter<DistanceRange>)this.Settings.HeightScan).Start.Magnitude.GetValue(DistanceUnit.cm);
            startHeightDistance = (double)travelDistance.Value;

            travelDistance = ((RangeParameter<DistanceRange>)this.Settings.HeightScan).Stop.Magnitude.GetValue(DistanceUnit.cm) - ((RangeParameter<DistanceRange>)this.Settings.HeightScan).Start.Magnitude.GetValue(DistanceUnit.cm);
            endHeightDistance = (double)travelDistance.Value; ;

            // Progress is the travelled share of the range. Example: start 100 cm, stop 400 cm,
            // height 250 cm gives 150 * 100 / 300 = 50 %.
            completionPercent = (int)((100 * startHeightDistance) / endHeightDistance);

            this.FireTaskProgress(completionPercent);
        }

        #endregion

        #region Overrides
        public override void Resume()
        {
            // Clear the suspended state before re-sending the move, so the sweep loop continues.
            this.IsSuspended = false;

            // resend move command so as to resume movement
            this.MoveToHeight(heightRequest, waitforstopRequest, false);

            // resume all sub modules so that they can do there work while we continue to move
            this.ResumeSubModules();
        }
        #endregion

        #region Overrides

        public override void Deinit()
        {
            base.Deinit();

            if (this._mastDriver != null)
            {
                // disconnect driver resources only when the mast is not moving
                if (!((AntennaMastDriver)this._mastDriver).IsMastMoving())
                    this._mastDriver.Disconnect();
            }
        }

        #endregion
    }
}
