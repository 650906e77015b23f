/*
 * Defines a coupler device under test with a single maximum-power parameter defaulting to 1000W.
 * The parameter is built in the constructor, and MaxPower builds it again whenever the parameter
 * array is null.
 */
using System.Runtime.Serialization;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Settings;

namespace Elvadex.MeasurementLogic.Parameters
{
	[System.Serializable]
	[DataContract]
	public class Coupler : DeviceUnderTest, IMaxPowerLimited
	{
		public Coupler(string resultName)
		{
			Name = "Coupler";
			ResultName = resultName;
			_factorDataType = Data.FactorDataType.DCFactor;
			CreateParameters();
		}

		private void CreateParameters()
		{
			_parameters = new IDeviceParameter[]
			{
				new PowerParameter(MAX_POWER_KEY, "1000W") { CantBeLocked = true },
			};
		}

		public PowerMagnitude MaxPower
		{
			get
			{
				// The array is null if the object was built without this constructor, as
				// DataContract deserialization does; rebuilding then restores the 1000W default.
				if (_parameters == null)
				{
					CreateParameters();
				}
				return ((PowerParameter)_parameters[0]).Magnitude;
			}
		}
	}
}
