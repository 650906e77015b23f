/*
 * Simulates a tuner by stepping an in-memory angle toward a target and reporting each step. Init
 * sets the start angle to zero. MoveToPosition0 moves it one degree per step, sleeping between
 * steps for a delay taken from the Speed parameter, and fires a position-changed event after each
 * step. Stop0 raises a flag that the loop checks, and IsMoving0 and ReadPosition0 report the
 * fields that the loop updates.
 */
using System;
using System.Threading;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.Tuner.EPOS;

[DeviceDriver]
public class EPOS : TunerDriver
{
    /// <summary>
    /// Stays null until Init runs, and MoveToPosition0 reads it, so Init must come first.
    /// </summary>
    private AngleMagnitude _currentPosition;
    /// <summary>
    /// Checked once per loop pass, so after Stop0 a move ends after at most one more step.
    /// </summary>
    private bool _stop;
    private bool _isMoving;
    private IntegerParameter _speedParam;


    public EPOS()
        : base()
    {
        Demo = true;
        manufacturer = DeviceDriverPool.DemoDevicesManufacturer;
        models = new StringParameter(new[] { "EPOS", "Demo Tuner" });
        version = NOT_TESTED_VERSION;

        _deviceParameters = new DeviceParameters(typeof(TunerDriver));
        _deviceParameters.Add(new AngleRange("AngleRange", null, new AngleMagnitude(-360, AngleUnit.Degree), new AngleMagnitude(720, AngleUnit.Degree)) { IsReadonly = true });
        _deviceParameters.Add(new IntegerParameter("Speed", 1, 1, 2, 3, 4));
    }

    public override void Init()
    {
        _currentPosition = new AngleMagnitude(0) { Timestamp = DateTime.Now };
    }

    protected override void PreInit1()
    {
    }

    public override void SetSpeed(IDeviceParameter parameter)
    {
        Console.WriteLine("Turntable speed: " + parameter.ValueAsString);
    }

    protected override void MoveToPosition0(AngleMagnitude targetPosition)
    {
        // Steps are one degree, negative when the target lies below the current angle.
        decimal deltaDegs = 1;
        if (targetPosition.GetValue(AngleUnit.Degree) < _currentPosition.GetValue(AngleUnit.Degree))
            deltaDegs *= -1;

        _stop = false;
        _isMoving = true;
        decimal? value = _currentPosition.GetValue(AngleUnit.Degree);
        while (targetPosition.GetValue(AngleUnit.Degree) != value && !_stop)
        {
            // Each step waits 50 ms divided by Speed, truncated to whole milliseconds: a Speed of
            // 3 gives 16 ms.
            Thread.Sleep((int)(50d / DeviceParameters.Get<IntegerParameter>("Speed").Magnitude.Value));
            decimal? remaining = targetPosition.GetValue(AngleUnit.Degree) - value;
            // When less than a degree remains, the value snaps to the target, so the equality
            // check can end the loop: moving from 9 toward 9.5 lands on 9.5.
            if (remaining.HasValue && Math.Abs(remaining.Value) < Math.Abs(deltaDegs))
                value = targetPosition.GetValue(AngleUnit.Degree);
            else
                value += deltaDegs;
            _currentPosition = new AngleMagnitude(value.Value, AngleUnit.Degree) { Timestamp = DateTime.Now };
            FirePositionChanged(_currentPosition);
        }
        _isMoving = false;
    }

    protected override void Stop0()
    {
        _stop = true;
        _isMoving = false;
    }

    protected override bool IsMoving0()
    {
        return _isMoving;
    }

    protected override AngleMagnitude ReadPosition0()
    {
        return _currentPosition;
    }
}
