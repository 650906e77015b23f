/*
 * Describes the single sensor that ManualFieldProbe offers: an external electric-field probe
 * covering 1 Hz to 1000 GHz and 0.0001 to 1000 V/m.
 */
using System;
using System.Runtime.Serialization;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.FieldProbe.ManualFieldProbe
{
	[Serializable]
	[DataContract()]
	public class ManualSenzor : FieldProbeSpecification
	{
		public ManualSenzor()
		{
			Manufacturer = Globals.CompanyName;
			Model = "Manual";
			Version = "1.0";
			SenzorType = SENZORTYPE.External;
			FieldType = FieldStrengthMagnitude.FType.Electric;
			FieldProbeType = FIELDPROBETYPE.E;

			// The same FrequencyRange instance is stored in the property and in DeviceParameters,
			// so both refer to one object.
			FrequencyRange = new FrequencyRange(null, null, "1Hz", "1000GHz")
			{ IsReadonly = true, IsVisible = true };

			DeviceParameters.Add(FrequencyRange);

			DeviceParameters.Add(new FieldStrengthRange(null, null, "0.0001 V/m", "1000 V/m") { IsReadonly = true, IsVisible = true });

			// Only the axis setting is editable; it defaults to SingleAxis and offers every
			// AXISTYPE name as a choice.
			DeviceParameters.Add(new StringParameter("Axis", AXISTYPE.SingleAxis.ToString(), Enum.GetNames(typeof(AXISTYPE))) { IsReadonly = false, IsVisible = true });
		}
	}
}
