/*
 * Stores angle against dimensionless values, with the unit handling on the X axis. AngleUnit can
 * be set directly or parsed from XUnit text. A change rescales every stored X value into the new
 * angle unit before recording it, while Y has no unit handling of its own.
 */
using System;
using System.Runtime.Serialization;

namespace Elvadex.Common.Data
{
    [Serializable]
    [DataContract]
    public class AngleUnitLessSeries : XYDataSeries
    {
        [DataMember]
        private AngleUnit _angleUnit;

        public AngleUnitLessSeries(string name) :
            base(name)
        {
            // Sets degrees; with the series still empty only the unit and the base XUnit text
            // change.
            AngleUnit = AngleUnit.Degree;
            XLabel = "Angle";
        }

        #region Properties

        public override string XUnit
        {
            set
            {
                AngleUnit = value.ToEnumValue<AngleUnit>();
            }
        }

        public AngleUnit AngleUnit
        {
            get
            {
                return _angleUnit;
            }
            set
            {
                if (_angleUnit == value)
                {
                    return;
                }

                // ConvertToUnit reads _angleUnit as the source unit, so that field must still hold
                // the old unit during this loop.
                for (int i = 0; i < Count; i++)
                {
                    SetX(i, ConvertToUnit(GetX(i), value));
                }

                _angleUnit = value;
                base.XUnit = _angleUnit.ToText();
            }
        }

        #endregion Properties

        #region Methods
        protected decimal ConvertToUnit(decimal value, AngleUnit unit)
        {
            return new AngleMagnitude(value, _angleUnit).GetValue(unit).Value;
        }

        public void Add(AngleUnitLessItem item)
        {
            Add(item.Magnitude1.GetValueInUnit(XUnit).Value, item.Magnitude2.GetValueInUnit(YUnit).Value);
        }
        #endregion Methods
    }
}
