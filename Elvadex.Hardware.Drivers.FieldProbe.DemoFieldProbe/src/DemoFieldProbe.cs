/*
 * Simulates a field probe without hardware. The constructor fills read-only device limits, a probe
 * parameter that offers two demo sensors, choices for range and number of reads, and the Field
 * Strength and Nr.Freq special parameters. The driver's frequency limits and its one frequency
 * segment come from the sensor that the probe parameter holds when construction ends. The setter
 * overrides only write values out through Console or Print. ReadData splits the current Field
 * Strength value into three equal axis parts plus the total, and GetAxisAngle returns fixed angles
 * 120 degrees apart.
 */
namespace Elvadex.Hardware.Drivers.FieldProbe.DemoFieldProbe
{
    using Elvadex.Common;
    using Elvadex.Common.Data;
    using Elvadex.Hardware.Drivers;
    using Elvadex.Hardware.Drivers.Parameter;
    using Elvadex.Hardware.Drivers.Parameter.Base;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Demo driver whose readings are computed from its own Field Strength parameter instead of
    /// being measured.
    /// </summary>
    public class DemoFieldProbe : FieldProbeDriver
    {
        /// <summary>
        /// Holds the selected sensor specification. PreInit1 and the constructor's frequency limits
        /// both read from it.
        /// </summary>
        private readonly FieldProbeSpecsValueParameter _probeParameter;
        /// <summary>
        /// Its current magnitude is the total that ReadData reports, so setting this parameter sets
        /// the simulated reading.
        /// </summary>
        private readonly FieldStrengthParameter _fieldStrengthParameter;

        public DemoFieldProbe()
        {
            this.ProbeSensorType = ProbeSensorType.ExternalSenzor;
            bool demo = true;
            this.Demo = demo;
            manufacturer = DeviceDriverPool.DemoDevicesManufacturer;
            models = new StringParameter(new[]
            { "Demo Field Probe" });
            version = 1.0f;
            // The parameter starts on the DemoSenzor1 string and can pick from both demo sensors.
            // It is read-only, so users cannot type a custom entry.
            FieldProbeSpecsValueParameter fieldProbeSpecsValueParameter = new FieldProbeSpecsValueParameter(new DemoSenzor1().ToString(), CreateSensorsList())
            {
                IsReadonly = true
            };
            this._probeParameter = fieldProbeSpecsValueParameter;
            // The listener is attached before the parameter is added to the device parameters, so
            // it is in place for any later change of sensor.
            this._probeParameter.AddValueChangedListener(this.SelectedProbeChanged);
            bool min = true;
            FrequencyRange frequencyRange = new FrequencyRange(null, null, "10MHz", "50GHz");
            frequencyRange.IsReadonly = min;
            this._deviceParameters.Add(frequencyRange);
            bool isReadonly = true;
            PowerRange powerRange = new PowerRange("PowerLevel", null, "-20dBm", "0dBm");
            powerRange.IsReadonly = isReadonly;
            _deviceParameters.Add(powerRange);
            this._deviceParameters.Add(this._probeParameter);
            // "Auto" appears both as a literal and as SpecialValuesEnum.Auto, so the list may hold
            // two entries meaning auto.
            this._deviceParameters.Add(new StringParameter("Range", "R1", new[] { "R1", "R2", "R3", "R4", "Auto", SpecialValuesEnum.Auto.ToString() }));
            string[] possibleValues = new string[] { "5", "6", "7", "30", "35", "40", "45", SpecialValuesEnum.Auto.ToString() };
            StringParameter stringParameter = new StringParameter("Nr.Reads", "5", possibleValues);
            stringParameter.AddValueChangedListener(delegate
            {
            });
            _deviceParameters.Add(stringParameter);
            // These limits come from the sensor held in _probeParameter, not from the 10MHz to
            // 50GHz FrequencyRange added above. This step must therefore come after
            // _probeParameter is built.
            base.FrequencyRange.Min = this._probeParameter.Magnitude.Value.FrequencyRange.Min;
            base.FrequencyRange.Max = this._probeParameter.Magnitude.Value.FrequencyRange.Max;
            // With this 0.5 V/m default, ReadData gives sqrt(0.25 / 3), about 0.289 V/m, per axis.
            this._fieldStrengthParameter = new FieldStrengthParameter("Field Strength", "0.5V/m", null, null, null);
            this._fieldStrengthParameter.AddValueChangedListener(this.FieldStrengthChanged);
            this._specialParameters.Add(this._fieldStrengthParameter);
            // CanHaveCustomValue is false, so Nr.Freq is meant to stay on the listed values. Its
            // bounds are 1kHz to 3GHz.
            this._specialParameters.Add(new FrequencyParameter
                ("Nr.Freq", "5kHz", "1kHz", "3GHz", new[] { "5kHz", "13kHz", "7kHz", "30MHz", "35kHz", "40kHz", "77kHz", SpecialValuesEnum.Auto.ToString() })
            { 
                CanHaveCustomValue = false 
            });

            // One segment, numbered 1, spans the whole probe-derived range with a 10 MHz
            // magnitude.
            base.FrequencySegments = new List<FrequencySegment>
            {
                new FrequencySegment(1u, base.FrequencyRange.Min.GetCopy(), base.FrequencyRange.Max.GetCopy(), new FrequencyMagnitude(10, FrequencyUnit.MHz))
            };
        }

        public void FieldStrengthChanged(IDeviceParameter FieldstrengthParam)
        {
            Console.WriteLine("Fieldstrength set to: " + FieldstrengthParam.ValueAsString);
        }

        /// <summary>
        /// Only logs the value. No driver state changes.
        /// </summary>
        public override void SetNrReads(IDeviceParameter nrReads)
        {
            Console.WriteLine("SetNrReads set to: " + nrReads.ValueAsString);
        }

        public override void SetNrFreq(IDeviceParameter curFreq)
        {
            // The cast throws InvalidCastException if the parameter is not a FrequencyParameter.
            FrequencyParameter frequencyParameter = (FrequencyParameter)curFreq;
            // This converts the caller's parameter to Hz in place, so the caller sees the change.
            frequencyParameter.Magnitude.ConvertToUnit(FrequencyUnit.Hz);
            _ = frequencyParameter.ValueAsString;
        }

        public override SensorsList GetSensorsList()
        {
            // Each call builds a new list with new sensor objects, so callers never share one
            // list.
            return CreateSensorsList();
        }

        private SensorsList CreateSensorsList()
        {
            return new SensorsList(new List<FieldProbeSpecification> { new DemoSenzor1(), new DemoSenzor2() });
        }

        protected override void PreInit1()
        {
            // Both demo sensors define TestParam, so this lookup finds it whichever sensor is
            // selected.
            this._probeParameter.Magnitude.Value.DeviceParameters.Get("TestParam").ValueAsString = "Preinitialized";
        }

        public override void SetFrequency(FrequencyMagnitude magnitude)
        {
            Console.WriteLine("Frequency set to: " + magnitude.ValueAsString);
        }

        public override FieldProbeOutput ReadData()
        {
            FieldStrengthMagnitude magnitude = this._fieldStrengthParameter.Magnitude;
            // The input magnitude itself is marked as an electric field and returned as the total reading, so
            // this mutates the shared field strength parameter.
            magnitude.FieldStrengthFType = FieldStrengthMagnitude.FType.Electric;
            // Each axis gets the square root of the set total squared divided by three; for 0.6 V/m
            // that is sqrt(0.36 / 3) = 0.346 per axis.
            double perAxisValue = Math.Sqrt(Math.Pow((double)magnitude.Value.Value, 2.0) / 3.0);
            // The three axis parts are copies of the total and then get their own value, while the
            // total itself is returned unchanged.
            FieldStrengthMagnitude fieldStrength = magnitude.GetCopy();
            FieldStrengthMagnitude fieldStrength2 = magnitude.GetCopy();
            FieldStrengthMagnitude fieldStrength3 = magnitude.GetCopy();
            fieldStrength.Value = (decimal)perAxisValue;
            fieldStrength2.Value = (decimal)perAxisValue;
            fieldStrength3.Value = (decimal)perAxisValue;
            return new FieldProbeOutput(fieldStrength, fieldStrength2, fieldStrength3, magnitude, "RANGE");
        }

        public override AngleMagnitude GetAxisAngle(FieldAxis axis)
        {
            // The axes sit 120 degrees apart. Any value other than X, Y or Z falls back to 0
            // degrees, the same as X.
            switch (axis)
            {
                case FieldAxis.X:
                    return new AngleMagnitude(0m, AngleUnit.Degree);
                case FieldAxis.Y:
                    return new AngleMagnitude(120m, AngleUnit.Degree);
                case FieldAxis.Z:
                    return new AngleMagnitude(240m, AngleUnit.Degree);
                default:
                    return new AngleMagnitude(0m, AngleUnit.Degree);
            }
        }

        public override void SetRange(IDeviceParameter param)
        {
            // Passes the range name and its text to Print and does nothing else.
            Print(param.Name, param.ValueAsString);
        }
    }
}
