using System.Runtime.Serialization;

namespace Elvadex.MeasurementLogic.Parameters
{
	/// <summary>
	/// Catch-all type with no parameters of its own.
	/// </summary>
	[System.Serializable]
	[DataContract]
	public class Other : DeviceUnderTest
	{
	}
}
