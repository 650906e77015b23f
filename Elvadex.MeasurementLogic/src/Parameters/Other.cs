/*
 * Defines a generic device under test named "Other" with a result name and no factor data type.
 */
using System.Runtime.Serialization;

namespace Elvadex.MeasurementLogic.Parameters
{
	[System.Serializable]
	[DataContract]
	public class Other : DeviceUnderTest
	{
		public Other(string resultName)
		{
			Name = "Other";
			ResultName = resultName;
			_factorDataType = Data.FactorDataType.NA;
		}
	}
}
