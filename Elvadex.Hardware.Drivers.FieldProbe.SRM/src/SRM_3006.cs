/*
 * Builds a fixed field probe specification: the constructor sets the identity strings and the E
 * probe type. It then builds a frequency range and a field strength range, marks each read-only
 * but visible, and registers both in DeviceParameters together with a single-axis string
 * parameter.
 */
using System;
using System.Runtime.Serialization;
using Elvadex.Common;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.FieldProbe.SRM
{
    /// <summary>
    /// Summary description for SRM_3006
    /// </summary>
    [DataContract, Serializable]
    public class SRM_3006 : FieldProbeSpecification
    {
        public SRM_3006()
        {
            Manufacturer = Globals.CompanyName;
            Model = "SRM_3006";
            Version = "2.0";

            this.FieldProbeType = FIELDPROBETYPE.E;

            // The two null arguments come first, and the lower and upper limits follow as
            // unit-suffixed strings, here 1Hz to 100GHz.
            FrequencyRange fr = new FrequencyRange(null,null,"1Hz", "100GHz");
            fr.IsReadonly = true;
            fr.IsVisible = true;
            FrequencyRange = fr;

            FieldStrengthRange filr = new FieldStrengthRange(null, null,"0.1 V/m", "2000 V/m");
            filr.IsReadonly = true;
            filr.IsVisible = true;
            FieldStrengthRange = filr;

            // These adds must follow the property assignments above, or they would pass the
            // properties' earlier values.
            DeviceParameters.Add(FrequencyRange);// into generic IDeviceParameter
            DeviceParameters.Add(FieldStrengthRange);// into generic IDeviceParameter

            // The axis is stored as the enum member's name text rather than as the enum value.
            StringParameter dp = new StringParameter("Axis", AXISTYPE.SingleAxis.ToString());
            dp.IsReadonly = true;
            dp.IsVisible = true;
            DeviceParameters.Add(dp);
        }

              
    }
}
