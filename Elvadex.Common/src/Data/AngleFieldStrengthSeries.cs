/*
 * Stores angle against field strength points, with X set to degrees and Y in a chosen field
 * strength unit. Changing FieldStrengthUnit, directly or through the YUnit setter, rescales every
 * stored Y value from the old unit to the new one. Only then does it record the new unit and its
 * text on the base series, so values and unit text stay in step. Items are added by converting
 * their magnitudes to the series' current unit texts.
 */
using System;
using System.Runtime.Serialization;

namespace Elvadex.Common.Data
{
    [Serializable]
    [DataContract]
    public class AngleFieldStrengthSeries : XYDataSeries, IFieldStrengthDataSeries
    {
        [DataMember]
        private FieldStrengthUnit _fieldStrengthUnit;

        /// <summary>
        /// Defaults the field strength unit to Vperm.
        /// </summary>
        public AngleFieldStrengthSeries(string name) : this(name, FieldStrengthUnit.Vperm)
        {
            
        }

        public AngleFieldStrengthSeries(string name, FieldStrengthUnit amplitudeUnit) :
            base(name)
        {
            // Runs before any point exists, so the rescaling loop in the setter does nothing here.
            FieldStrengthUnit = amplitudeUnit;
            XUnit = AngleUnit.Degree.ToText();
            XLabel = "Angle";
            YLabel = "Field Strength";
        }

        #region Properties

        /// <summary>
        /// Only the setter is overridden: the text is parsed into a FieldStrengthUnit so stored
        /// values get rescaled, while reads use the base getter, which the FieldStrengthUnit setter
        /// keeps current through base.YUnit.
        /// </summary>
        public override string YUnit
        {
            set 
            { 
                FieldStrengthUnit = value.ToEnumValue<FieldStrengthUnit>();
            }
        }

        public FieldStrengthMagnitude GetFieldStrengthMagnitude(int i)
        {
            return new FieldStrengthMagnitude(GetY(i), FieldStrengthUnit);
        }

        public FieldStrengthUnit FieldStrengthUnit
        {
            get
            {
                return _fieldStrengthUnit;
            }
            set
            {
                if (_fieldStrengthUnit == value)
                {
                    return;
                }

                // ConvertToUnit reads _fieldStrengthUnit as the source unit, so the field is
                // assigned only after this loop; for example 1000 stored in mA/m becomes 1 when
                // switching to A/m.
                for (int i = 0; i < Count; i++)
                {
                    SetY(i, ConvertToUnit(GetY(i), value));
                }

                _fieldStrengthUnit = value;
                base.YUnit = _fieldStrengthUnit.ToText();
            }
        }

        #endregion Properties

        #region Methods

        protected decimal ConvertToUnit(decimal value, FieldStrengthUnit unit)
        {
            return new FieldStrengthMagnitude(value, _fieldStrengthUnit).GetValue(unit).Value;
        }

        /// <summary>
        /// The item's angle is converted to the X unit text and its field strength to the Y unit
        /// text, then both are stored as plain numbers.
        /// </summary>
        public void Add(AngleFieldStrengthItem item)
        {
            Add(item.Magnitude1.GetValueInUnit(XUnit).Value, item.Magnitude2.GetValueInUnit(YUnit).Value);
        }
        #endregion Methods
    }
}
