/*
 * Pairs a frequency with a field strength amplitude; the second constructor builds both magnitudes
 * from raw numbers, giving the amplitude a real and an imaginary part in one unit.
 */
namespace Elvadex.Common.Data
{
    using System;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    [Serializable]
    [DataContract]
	public class FrequencyFieldStrengthItem : FrequencyDataItemAdapter<FieldStrengthMagnitude>
	{
		public FrequencyFieldStrengthItem(FrequencyMagnitude frequency, FieldStrengthMagnitude amplitude)
			: base(frequency, amplitude)
		{
		}

		public FrequencyFieldStrengthItem(decimal frequency, FrequencyUnit frequencyUnit, decimal realValue, decimal imaginarValue, FieldStrengthUnit amplitudeUnit)
			: base(new FrequencyMagnitude(frequency, frequencyUnit), 
			new FieldStrengthMagnitude(realValue, imaginarValue, amplitudeUnit))
		{
		}
	}
}
