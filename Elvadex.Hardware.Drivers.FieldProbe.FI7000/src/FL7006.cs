/*
 * Describes one selectable E-field probe for the FI7000 driver. It covers 100 kHz to 6 GHz and 0.5
 * to 800 V/m on three axes, and all its parameters are read-only and visible.
 */
using System;
using System.Runtime.Serialization;
using Elvadex.Common.Data;
using Elvadex.Hardware.Comunication;
using Elvadex.Hardware.Drivers.FieldProbe.FI7000;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.FieldProbe.FI7000;

[Serializable, DataContract]
public class FL7006 : FieldProbeSpecification
{
        public FL7006() : base()
    {
        Manufacturer = "Amplifier Research";
        Model = "FL7006";
        Version = "1.0";
        
        FieldProbeType = FIELDPROBETYPE.E;

        FrequencyRange = new FrequencyRange(min: "100kHz", max: "6GHz")
        {
            IsReadonly = true,
            IsVisible = true,
        };
        FieldStrengthRange = new FieldStrengthRange(min: "0.5 V/m", max: "800 V/m")
        {
            IsReadonly = true,
            IsVisible = true,
        };
        
        DeviceParameters.Add(FrequencyRange);
        DeviceParameters.Add(FieldStrengthRange);
        DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString(), null)
        {
            IsReadonly = true,
            IsVisible = true,
        });
        // Model, Serial Number, Firmware and Status start as "-". FI7000.PreInit1 fills them when
        // this probe is selected and finds them by these exact names, so renaming any of them
        // breaks that lookup.
        DeviceParameters.Add(new StringParameter("Model", "-")
        {
            IsReadonly = true,
            IsVisible = true,
        });
        DeviceParameters.Add(new StringParameter("Serial Number", "-")
        {
            IsReadonly = true,
            IsVisible = true,
        });
        DeviceParameters.Add(new StringParameter("Firmware", "-")
        {
            IsReadonly = true,
            IsVisible = true
        });
        DeviceParameters.Add(new StringParameter("Status", "-")
        {
            IsReadonly = true,
            IsVisible = true
        });
    }
}
