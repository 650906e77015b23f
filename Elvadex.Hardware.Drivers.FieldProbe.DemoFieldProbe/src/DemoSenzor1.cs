/*
 * Defines the first demo sensor: an electric-field, three-axis probe for 1 Hz to 100 GHz and 0.1
 * to 1000 V/m. All its parameters are read-only except TestParam.
 */
using System;
using System.Runtime.Serialization;
using Elvadex.Common;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.FieldProbe.DemoFieldProbe
{
    [DataContract]
    [Serializable]
    public class DemoSenzor1 : FieldProbeSpecification
    {
        public DemoSenzor1()
        {
            Manufacturer = Globals.CompanyName;
            Model = "Demo1";
            Version = "1.0";

            this.FieldProbeType = FIELDPROBETYPE.E;

			this.FrequencyRange = new FrequencyRange(null, null, "1Hz", "100GHz");
			this.FrequencyRange.IsReadonly = true;

			this.FieldStrengthRange = new FieldStrengthRange(null, null, "0.1 V/m", "1000 V/m");
			this.FieldStrengthRange.IsReadonly = true;

            // The ranges are set as properties and also added to DeviceParameters, so they appear
            // among the sensor's listed parameters.
            this.DeviceParameters.Add(this.FrequencyRange);
            this.DeviceParameters.Add(this.FieldStrengthRange);

			this.DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.ThreeAxis.ToString()) { IsReadonly = true });
            // TestParam stays editable, because DemoFieldProbe.PreInit1 finds it by this exact
            // name and sets it to Preinitialized.
            this.DeviceParameters.Add(new StringParameter("TestParam", "Default"));
        }
    }
}
