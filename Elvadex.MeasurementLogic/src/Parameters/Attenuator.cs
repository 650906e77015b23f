/*
 * Defines an attenuator device under test whose single parameter is a maximum power defaulting to
 * 1000W. The constructor builds it, and MaxPower reads it back.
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
	public class Attenuator : DeviceUnderTest, IMaxPowerLimited
	{
		public Attenuator(string resultName)
		{
			Name = "Attenuator";
			ResultName = resultName;
			_factorDataType = Data.FactorDataType.ProtectiveAttenuator;
			_parameters = new IDeviceParameter[]
			{
				new PowerParameter(MAX_POWER_KEY, "1000W") { CantBeLocked = true },
			};
		}

		/// <summary>
		/// Index 0 is the power parameter created in the constructor.
		/// </summary>
		public PowerMagnitude MaxPower => ((PowerParameter)_parameters[0]).Magnitude;
	}
}
