/*
 * Implements a turntable driver without hardware: each move asks the operator in a message box to
 * set the angle by hand, and the driver then reports that angle as its position. Cancelling the
 * prompt aborts with an exception.
 */
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using System;
using System.Windows;

namespace Elvadex.Hardware.Drivers.AntennaTurntable.ManualAntennaTurntable
{
    [DeviceDriver]
    public class ManualAntennaTurntable : AntennaTurntableDriver
    {
        public ManualAntennaTurntable()
        {
            Manual = true;
            manufacturer = "Northwind Test Labs";
            models = new StringParameter(new string[] { "Manual Turntable" });
            version = 1.0f;

            _deviceParameters = new DeviceParameters(typeof(AntennaTurntableDriver));
            // The range of 0 to 360 degrees is marked read-only.
            _deviceParameters.Add(new AngleRange("AngleRange", null, new AngleMagnitude(0m, AngleUnit.Degree), new AngleMagnitude(360m, AngleUnit.Degree))
                {
                    IsReadonly = true
                });
        }

        /// <summary>
        /// Holds the last confirmed target and stays unset until the first confirmed move.
        /// </summary>
        private AngleMagnitude _currentPosition;

        public override void Init()
        {
        }

        protected override void PreInit1()
        {
        }

        protected override void MoveToPosition0(AngleMagnitude targetPosition)
        {
            // Blocks until the operator answers; any answer other than Cancel counts as
            // confirmation.
            if (ApplicationMessageHandler.ShowMessage("Please set position to " + targetPosition, "Turntable Position", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.Cancel)
            {
                throw new Exception("Measurement interrupted by user.");
            }
            // Set only after confirmation, so a cancelled move keeps the previous position.
            _currentPosition = targetPosition;
        }

        protected override void Stop0()
        {
        }

        protected override bool IsMoving0()
        {
            // A manual move is finished before MoveToPosition0 returns, so no motion is ever in
            // progress.
            return false;
        }

        protected override AngleMagnitude ReadPosition0()
        {
            return _currentPosition;
        }
    }
}
