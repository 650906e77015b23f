/*
 * Builds a fixed specification for a three-axis H probe with an external sensor and a magnetic
 * field type. Like SRM_3006, it registers read-only but visible frequency and field strength
 * ranges in DeviceParameters, plus an axis string parameter.
 */
using System;
using System.Runtime.Serialization;
using Elvadex.Common;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.FieldProbe.SRM
{
    /// <summary>
    /// Summary description for SRM_3581
    /// </summary>
    [DataContract, Serializable]
    public class SRM_3581 : FieldProbeSpecification
    {
        public SRM_3581()
        {
            Manufacturer = Globals.CompanyName;
            // Unlike SRM_3006, neither Model nor Version repeats the class name, and Version holds
            // the number from it.
            Model = "3AXH 250M";
            Version = "3581";

            this.FieldProbeType = FIELDPROBETYPE.H;
            this.SenzorType = SENZORTYPE.External;
            // The magnetic field type matches the H probe type and the A/m limits below; SRM_3006
            // leaves this property unset.
            this.FieldType = Common.Data.FieldStrengthMagnitude.FType.Magnetic;

            FrequencyRange fr = new FrequencyRange(null,null,"9kHz", "250MHz");
            fr.IsReadonly = true;
            fr.IsVisible = true;
            FrequencyRange = fr;

            // The limits are in A/m rather than V/m, from 0.0025 to 0.560.
            FieldStrengthRange filr = new FieldStrengthRange(null, null,"0.0025 A/m", "0.560 A/m");
            filr.IsReadonly = true;
            filr.IsVisible = true;
            FieldStrengthRange = filr;
             
            DeviceParameters.Add(FrequencyRange);// into generic IDeviceParameter
            DeviceParameters.Add(FieldStrengthRange);// into generic IDeviceParameter

            // ThreeAxis is stored as its name text, like the single-axis value in SRM_3006.
            StringParameter dp = new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString());
            dp.IsReadonly = true;
            dp.IsVisible = true;
            DeviceParameters.Add(dp);
        }

              
    }
}
