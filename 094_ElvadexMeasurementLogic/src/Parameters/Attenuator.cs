using System.Runtime.Serialization;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Settings;

namespace Elvadex.MeasurementLogic.Parameters
{
	[System.Serializable]
	[DataContract]
	public class Attenuator : DeviceUnderTest, IMaxPowerLimited
	{
		/// <summary>
		/// Unlike Coupler and Antenna, this getter never creates the parameters, so _parameters
		/// must already hold a PowerParameter at index 0.
		/// </summary>
		public PowerMagnitude MaxPower => ((PowerParameter)_parameters[0]).Magnitude;
	}
}
