/*
 * A frequency series with dimensionless Y values; the second constructor sets the Y unit to "1",
 * the only unit text besides null or empty that UnitLessMagnitude.GetValueInUnit accepts when
 * items are added.
 */
namespace Elvadex.Common.Data
{
    using System;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    [Serializable]
    [DataContract]
    public class FrequencyUnitLessSeries : FrequencyDataSeriesAdapter<UnitLessMagnitude>
    {
        public FrequencyUnitLessSeries(string name)
            : base(name)
        {

        }

        public FrequencyUnitLessSeries(string name, FrequencyUnit frequencyUnit)
            : base(name)
        {
            this.FrequencyUnit = frequencyUnit;
            this.XLabel = "f";
            this.YUnit = "1";
        }
    }
}
