/*
 * Pairs a frequency with a dimensionless amplitude so the pair can be added to a frequency series
 * whose Y unit is "1".
 */
namespace Elvadex.Common.Data
{
    using System;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    [Serializable]
    [DataContract]
    public class FrequencyUnitLessItem : FrequencyDataItemAdapter<UnitLessMagnitude>
    {
        public FrequencyUnitLessItem(FrequencyMagnitude frequency, UnitLessMagnitude amplitude)
            : base(frequency, amplitude)
        {
				
		}
    }
}
