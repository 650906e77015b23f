/*
 * Drives a turntable over a text command protocol, exposing a -20° to 380° rotation range while
 * the device itself works in -200° to 200°. The constructor registers the models, the addresses,
 * the read-only range and a speed choice, and Init selects the turntable instrument and calibrates
 * it. A move converts the requested angle into device units, sends it, then polls position and
 * busy state, and ReadPosition0 undoes the conversion so callers see angles in the exposed range.
 */
using System;
using System.Threading;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Common.IO;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.AntennaTurntable.Frankonia
{
    [DeviceDriver]
    public class Frankonia : AntennaTurntableDriver
    {
        private readonly AngleUnit angleUnit = AngleUnit.Degree;
        private readonly int _nativeRangeStart = -200;
        private readonly int _nativeRangeStop = 200;
        private readonly AngleRange _rotationRangeParameter;
        private bool debug;

        public Frankonia()
        {
            manufacturer = @"Frankonia";
            models = new StringParameter(new[] { "FC06", "FC04", "FC02" });
            _interface = CreateInterfaceParameter(false, false, false);
            _address = new StringParameter("10", new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10" });
            version = 1.0f;
            _deviceParameters = new DeviceParameters(typeof(AntennaTurntableDriver));
            // Read-only, so the exposed range stays at -20° to 380°, the same 400° span as the
            // native -200 to 200. MoveToPosition0 and ReadPosition0 both derive their offset from
            // its Min.
            _rotationRangeParameter = new AngleRange(@"AngleRange", null, new AngleMagnitude(-20, AngleUnit.Degree), new AngleMagnitude(380, AngleUnit.Degree))
            {
                IsReadonly = true
            };
            _deviceParameters.Add(_rotationRangeParameter);
            _deviceParameters.Add(new IntegerParameter("Speed", 7, new[] { 1, 5, 10, 15, 20, 25, 30 }));
        }

        protected override void PreInit1()
        {
        }

        public override void Init()
        {
            // An instrument already set to TTAB is taken as ready and skips the calibration check
            // below.
            if (QueryCommand("INST:SEL?") == "TTAB")
                return;
            WriteSafe("INST:SEL TTAB");
            var state = QueryCommand("*CAL?").Trim();
            // A reply above zero means the device still needs calibration, so *CAL is sent once
            // and the state is read again. A second reply above zero makes Init throw.
            if (DeviceDriver.StringToDouble(state) > 0)
            {
                WriteSafe("*CAL");
                state = QueryCommand("*CAL?");
                if (debug)
                {
                    Log.Info("Initialized = " + state);
                }
            }

            if (DeviceDriver.StringToDouble(state) > 0)
            {
                throw new Exception("Initialization failed");
            }
        }

        protected override void MoveToPosition0(AngleMagnitude targetAngle)
        {
            var angle = targetAngle.GetValue(angleUnit);
            var min = _rotationRangeParameter.Min.GetValue(angleUnit);
            var max = _rotationRangeParameter.Max.GetValue(angleUnit);
            // The target is checked against the exposed range before conversion, so an
            // out-of-range target is rejected before any command is sent.
            if ((angle < min) || (angle > max))
            {
                throw new ArgumentException($@"Unable to move to {angle} range is <{min}; {max}>");
            }

            // The offset is -200 - (-20) = -180, so a requested 90° becomes native -90° and 380°
            // becomes 200°.
            var newAngle = angle + (_nativeRangeStart - min);
            WriteSafe("POS:ANGL " + newAngle.ToDotValueString());
            decimal? pos;
            // Polls every 800 ms and reports each reading. The loop ends when the read angle
            // equals the requested angle exactly or the device is no longer busy.
            do
            {
                Thread.Sleep(800);
                var position = ReadPosition0();
                FirePositionChanged(position);
                pos = position.GetValue(angleUnit);
            } while (pos != angle && IsMoving0());
        }

        public override void SetSpeed(IDeviceParameter parameter)
        {
            WriteSafe("POS:ANGL:VEL " + parameter.ValueAsString);
        }

        protected override void Stop0()
        {
            WriteSafe("ABOR");
        }

        protected override bool IsMoving0()
        {
            // Any reply other than exactly "0" counts as still moving.
            return QueryCommand("*BUSY?") != "0";
        }

        protected override AngleMagnitude ReadPosition0()
        {
            if (debug)
            {
                Log.Info(@"Reading position");
            }
            var device = QueryCommand("POS:ANGL?");
            // This is the same -180 offset as in MoveToPosition0, subtracted back: a native
            // reading of -90 returns 90°.
            var range = _nativeRangeStart - _rotationRangeParameter.Min.GetValue(angleUnit);
            return new AngleMagnitude(StringToDecimal(device.Trim()) - range.Value, AngleUnit.Degree) { Timestamp = DateTime.Now };
        }
    }
}
