/*
 * Defines three further devices under test. The antenna has an antenna factor data type and a
 * maximum power limit; the comb generator and the coaxial device have neither.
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
	public class Antenna : DeviceUnderTest, IMaxPowerLimited
	{
		public Antenna(string resultName)
		{
			Name = "Antenna";
			ResultName = resultName;
			_factorDataType = Data.FactorDataType.AntennaFactor;
			CreateParameters();
		}

		private void CreateParameters()
		{
			// The antenna default is 100W, lower than the 1000W the attenuator and coupler use.
			_parameters = new IDeviceParameter[]
			{
				new PowerParameter(MAX_POWER_KEY, "100W") { CantBeLocked = true },
			};
		}

		public PowerMagnitude MaxPower
		{
			get
			{
				// Rebuilds the array when it is null, as after construction that bypasses the
				// constructor, so MaxPower falls back to the 100W default.
				if (_parameters == null)
				{
					CreateParameters();
				}
				return ((PowerParameter)_parameters[0]).Magnitude;
			}
		}
	}


	[System.Serializable]
	[DataContract]
	public class CombGenerator : DeviceUnderTest
	{
		public CombGenerator(string resultName)
		{
			Name = "Comb Generator";
			ResultName = resultName;
			_factorDataType = Data.FactorDataType.NA;
		}
	}
	
	[System.Serializable]
	[DataContract]
	public class CoaxialDevice : DeviceUnderTest
	{
		public CoaxialDevice(string resultName)
		{
			Name = "Coaxial Device";
			ResultName = resultName;
			_factorDataType = Data.FactorDataType.NA;
		}
	}
}
