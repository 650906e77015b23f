/*
 * Simulates a spectrum analyzer for demo use, producing readings without any hardware. The
 * constructor registers the device parameters it advertises, plus three special parameters (mean,
 * deviation and randomize) that shape the readings. The setters only pass the requested value to
 * Print, and SetRbw also keeps the last resolution bandwidth. Start returns one dBm reading per
 * call, built from the special parameters. Init, Stop, SetToZeroSpan and SetPowerLevel do nothing.
 */
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using System;

namespace Elvadex.Hardware.Drivers.SpectrumAnalyzer.Demo
{
    public class DemoSpectrumAnalyzer : SpectrumAnalyzerSFDriver
    {
        private readonly DoubleParameter _deviationParam;
        private readonly DoubleParameter _meanParam;
        private readonly Random _random;
        private readonly StringParameter _randomData;
        /// <summary>
        /// Sign multiplier for non-random mode; starting at 1 makes the first such reading mean
        /// plus deviation.
        /// </summary>
        private double _alternate = 1;
        private FrequencyParameter rbw;

        public DemoSpectrumAnalyzer()
        {
            Demo = true;
            manufacturer = DeviceDriverPool.DemoDevicesManufacturer;
            models = new StringParameter(new string[2] { "DemoSA", "DemoSA1" });
            version = 1.1f;
            _deviceParameters.Add(new FrequencyRange(null, null, "1Hz", "100GHz") { IsReadonly = true });
            _deviceParameters.Add(new FrequencyParameter("Rbw", "100kHz", "1Hz", "100GHz", new string[4] { "100 kHz", "500 kHz", "1000 kHz", SpecialValuesEnum.None.ToString() }));
            _deviceParameters.Add(new FrequencyParameter("Vbw", "100kHz", "1Hz", "100GHz", new string[4] { "100 kHz", "500 kHz", "1000 kHz", SpecialValuesEnum.None.ToString() }));
            _deviceParameters.Add(new FrequencyParameter("Span", "100kHz", "1Hz", "100GHz", new string[4] { "100 kHz", "500 kHz", "1000 kHz", SpecialValuesEnum.None.ToString() }));
            _deviceParameters.Add(new TimeParameter("SweepTime", "10ms", "10ms", "1000s", null));
            _deviceParameters.Add(new PowerRange("Max Input", "60dBm", "60dBm", "60dBm") { IsReadonly = true });
            _deviceParameters.Add(new BooleanParameter("TrackingGenerator", false));

            _random = new Random();
            _deviationParam = new DoubleParameter("Deviation", 5);
            _meanParam = new DoubleParameter("Mean", 0);
            // Custom values are disallowed so the exact string comparison with "True" in Start
            // sees only the two listed choices.
            _randomData = new StringParameter("Randomize", "True", new string[] { "True", "False" }) { CanHaveCustomValue = false };
            _specialParameters.Add(_meanParam);
            _specialParameters.Add(_deviationParam);
            _specialParameters.Add(_randomData);
        }

        public override void Init()
        {
        }

        public override void SetRbw(IDeviceParameter magnitude)
        {
            Print("Rbw", magnitude);
            // The cast throws if a parameter of another type is passed.
            rbw = (FrequencyParameter)magnitude;
        }

        public virtual void SetVbw(IDeviceParameter magnitude) => Print("Vbw", magnitude);

        public override void SetSpan(IDeviceParameter magnitude) => Print("Span", magnitude);

        public virtual void SetSweepTime(IDeviceParameter magnitude) => Print("Sweep Time", magnitude);

        public override void SetFrequency(FrequencyMagnitude magnitude) => Print("Frequency", magnitude);

        public override void SetToZeroSpan()
        {
        }

        public override LogMagnitude Start()
        {
            var value = 0.0;
            // Random mode: a coin flip on NextDouble picks the sign, then deviation is scaled by a
            // value in [0,1), so readings fall from mean minus deviation up to just under mean
            // plus deviation.
            if (_randomData.Magnitude.Value == "True")
            {
                var dev = _deviationParam.Magnitude.Value;
                var sign = _random.NextDouble();
                if (sign < 0.5)
                {
                    dev = -1 * dev;
                }
                var rd = _random.NextDouble();
                value = Math.Round(_meanParam.Magnitude.Value + (dev * rd), 3);
            }
            else
            {
                // Alternating mode: with mean 0 and deviation 5, successive calls return 5, -5, 5
                // dBm, since _alternate flips after each reading.
                value = Math.Round(_meanParam.Magnitude.Value + (_alternate * _deviationParam.Magnitude.Value), 3);
                _alternate *= -1;
            }

            // The rounded double becomes a decimal tagged as dBm.
            return new LogMagnitude(new decimal(value), LogUnit.dBm);
        }

        public override void SetPowerLevel(IDeviceParameter power)
        {
        }

        public override void Stop()
        {
        }
    }
}
