/*
 * Defines the second demo sensor: a single-axis electric-field probe. Compared with DemoSenzor1,
 * it has a narrower frequency range and a wider field-strength range. All its parameters are
 * read-only except TestParam.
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
    public class DemoSenzor2 : FieldProbeSpecification
    {
        public DemoSenzor2()
        {
            Manufacturer = Globals.CompanyName;
            Model = "Demo2";
            Version = "2.0";

            this.FieldProbeType = FIELDPROBETYPE.E;

			// The top limit is 30 GHz here, against 100 GHz for DemoSenzor1.
			this.FrequencyRange = new FrequencyRange(null, null, "1Hz", "30GHz");
			this.FrequencyRange.IsReadonly = true;

			// The upper limit is 2000 V/m, twice the limit of DemoSenzor1.
			this.FieldStrengthRange = new FieldStrengthRange(null, null, "0.1 V/m", "2000 V/m");
			this.FieldStrengthRange.IsReadonly = true;

            this.DeviceParameters.Add(this.FrequencyRange);
            this.DeviceParameters.Add(this.FieldStrengthRange);
			this.DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.SingleAxis.ToString()) { IsReadonly = true });
            // The name must match the lookup in DemoFieldProbe.PreInit1. It is left editable so
            // that call can overwrite it.
            this.DeviceParameters.Add(new StringParameter("TestParam", "Default"));
        }
    }
}
