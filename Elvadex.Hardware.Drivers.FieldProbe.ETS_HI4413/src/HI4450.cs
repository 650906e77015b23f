/*
 * Describes the only specification here with a combined axis, so ReadData takes one reading per
 * sample and reports zero for x, y and z. It is marked for serialization and shares its frequency,
 * field strength and range labels with the electric three-axis specifications.
 */
using System;
using System.Runtime.Serialization;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.FieldProbe.ETS_HI4413
{
    [Serializable]
    [DataContract]
    public class HI4450 : FieldProbeSpecification
    {
        public HI4450()
        {
            Manufacturer = "Holaday Industries";
            Model = "HI-4450";
            Version = "1.0";

            SenzorType = SENZORTYPE.External;
            FieldType = FieldStrengthMagnitude.FType.Electric;
            FieldProbeType = FIELDPROBETYPE.E;
            FrequencyRange = new FrequencyRange(null, null, "80MHz", "40GHz") { IsVisible = true, IsReadonly = true };
            FieldStrengthRange = new FieldStrengthRange(null, null, "1 V/m", "300 V/m") { IsVisible = true, IsReadonly = true };

            DeviceParameters.Add(FrequencyRange);
            DeviceParameters.Add(FieldStrengthRange);
            DeviceParameters.Add(new StringParameter("Range", "Info", new[]
            {
                "10 V/m",
                "30 V/m",
                "100 V/m",
                "300 V/m"
            }));
            // Combined here makes ReadData skip per-axis selection and put the weighted average
            // into the combined output alone.
            DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.Combined.ToString(), null)
                {IsVisible = true, IsReadonly = true});
        }
    }
}
