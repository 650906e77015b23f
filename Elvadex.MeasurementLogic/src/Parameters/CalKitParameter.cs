/*
 * Builds a string parameter named Cal-Kit whose allowed values are the names of the VSWR
 * calibration kits that an uncertainty definition handler returns, read once during construction.
 */
using System.Collections.Generic;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Common.Data;
using Elvadex.MeasurementLogic.Data;

namespace Elvadex.MeasurementLogic.Parameters
{
    public class CalKitParameter : StringParameter
    {
		public CalKitParameter() : base("Cal-Kit", "-")
        {
			UncertaintyDefinitionHandler handler = new UncertaintyDefinitionHandler();                        
			List<DeviceUnderTest> CalibrationKits = handler.GetVSWRCalKits();
			// Names keep the handler's list order. An empty list gives an empty predefined set and
			// leaves the magnitude at whatever the base constructor set.
			string[] calKits = new string[CalibrationKits.Count];
			for (int counter = 0; counter < CalibrationKits.Count; counter++)
			{
				calKits[counter] = CalibrationKits[counter].Name;
            }
            PredefinedValues = calKits;
            // Preselects the first kit when GetVSWRCalKits returns any.
            if (calKits.Length > 0)
                this.Magnitude = new StringValue(calKits[0]);
        }
	}
}
