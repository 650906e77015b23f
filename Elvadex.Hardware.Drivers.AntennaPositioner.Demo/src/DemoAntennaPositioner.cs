/*
 * Simulates an antenna positioner in software, with no hardware behind it. The constructor
 * declares a read-only 0–100 cm distance range and starts at 0 cm. MoveToDistance moves the stored
 * distance 1 cm every 50 ms toward the target and fires a distance-changed event after each step.
 * It ends when the target is reached or when Stop0 raises the stop flag. IsMoving0 and
 * ReadDistance0 report that shared state.
 */
using System;
using System.Threading;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.AntennaPositioner.Demo
{
    public class DemoAntennaPositioner : AntennaPositionerDriver
    {
        public DemoAntennaPositioner()
        {
            const int MaxDistance = 100;

            Demo = true;
            manufacturer = DeviceDriverPool.DemoDevicesManufacturer;
            models = new StringParameter(new[] { "DemoAntennaPositioner" });
            version = 1.0f;
            _deviceParameters = new DeviceParameters(typeof(AntennaPositionerDriver));
                        _deviceParameters.Add(new DistanceRange("DistanceRange",
                null, new DistanceMagnitude(0m, DistanceUnit.cm),
                new DistanceMagnitude(MaxDistance, DistanceUnit.cm)) { IsReadonly = true });
            _currentDistance = 0m; 
        }
        
        public override void Init()
        {
        }

        protected override void PreInit1()
        {
        }

        private bool _isMoving;
        private bool _stop;

        private decimal? _currentDistance;

        protected override void MoveToDistance(DistanceMagnitude target)
        {

            decimal direction = decimal.One;

            decimal? targetValue = target.GetValue(DistanceUnit.cm);
            
            // When the target is below the current distance, steps go downward; otherwise they
            // stay at +1.
            if (targetValue < _currentDistance)
            {
                direction *= -1;
            }

            _stop = false;
            _isMoving = true;
            while (targetValue != _currentDistance && !_stop)
            {
                Thread.Sleep(50);
                decimal? remaining = targetValue - _currentDistance;
                // Snaps to the target once less than 1 cm remains, so the loop ends on fractional
                // targets. For example, 0 to 2.5 goes 1, 2, 2.5.
                if (remaining.HasValue && Math.Abs(remaining.Value) < decimal.One)
                    _currentDistance = targetValue;
                else
                    _currentDistance += direction;
                FireDistanceChanged(new DistanceMagnitude(_currentDistance, DistanceUnit.cm));
            }

            _isMoving = false;
        }

        protected override void Stop0()
        {
            // The loop sees this flag only after its current sleep and step, so at most one more
            // step and event can follow.
            _stop = true;
            _isMoving = false;
        }

        protected override bool IsMoving0()
        {
            return _isMoving;
        }

        protected override DistanceMagnitude ReadDistance0()
        {
            return new DistanceMagnitude(_currentDistance, DistanceUnit.cm);
        }

        protected override int GetOrientation0()
        {
            return 0;
        }
    }
}
