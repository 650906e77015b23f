/*
 * Defines an amplifier device under test with a result name and no factor data type.
 */
using System.Runtime.Serialization;

namespace Elvadex.MeasurementLogic.Parameters
{
	[System.Serializable]
	[DataContract]
	public class Amplifier : DeviceUnderTest
	{
		public Amplifier(string resultName)
		{
			Name = "Amplifier";
			ResultName = resultName;
			_factorDataType = Data.FactorDataType.NA;
		}
	}
}
