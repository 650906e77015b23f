/*
 * Stores field strength against field strength, with separate units for X (FieldStrengthUnit) and
 * Y (AmplitudeUnit). The X unit can be changed at any time and rescales the stored X values. The Y
 * unit may only change while the series is empty and throws otherwise. Text set on XUnit or YUnit
 * is parsed into a FieldStrengthUnit and routed through the matching setter. The full constructor
 * applies both units and then writes the Y unit text to the base once more.
 */
using System;
using System.Runtime.Serialization;

namespace Elvadex.Common.Data
{
    [Serializable]
    [DataContract]
    public class FieldStrengthFieldStrengthSeries : XYDataSeries
    {
        [DataMember]
        private FieldStrengthUnit _fieldStrengthUnit;
        [DataMember]
        public FieldStrengthUnit _amplitudeUnit;

        /// <summary>
        /// Sets only the labels; both units stay at the enum default and no unit text is written to
        /// the base.
        /// </summary>
        public FieldStrengthFieldStrengthSeries(string name) :
            base(name)
        {
            XLabel = "Field Strength";
            YLabel = "Field Strength";
        }

        /// <summary>
        /// Chains to the one-argument constructor with null, so the labels are set first and Name
        /// is assigned afterwards.
        /// </summary>
        public FieldStrengthFieldStrengthSeries(string name,
                                     FieldStrengthUnit fieldStrengthUnit, FieldStrengthUnit amplitudeUnit) :
            this(null)
        {
            Name = name;
            FieldStrengthUnit = fieldStrengthUnit;
            AmplitudeUnit = amplitudeUnit;
            // The AmplitudeUnit setter returns early without writing any text when the unit equals
            // the field's current default value, so the text is written here regardless.
            base.YUnit = _amplitudeUnit.ToText();
        }

        #region Properties

        public override string XUnit
        {
            set 
            {
                FieldStrengthUnit = value.ToEnumValue<FieldStrengthUnit>();
            }
        }

        public override string YUnit
        {
            set
            {
                AmplitudeUnit = value.ToEnumValue<FieldStrengthUnit>();
            }
        }

        public FieldStrengthUnit AmplitudeUnit
        {
            get
            {
                return _amplitudeUnit;
            }
            set
            {
                if (_amplitudeUnit == value)
                {
                    return;
                }

                // Y values are never rescaled, so a Y unit change after points have been added is
                // refused.
                if (Count > 0)
                {
                    throw new NotImplementedException("Automatic log unit conversion is not implemented for series yet.");
                }

                _amplitudeUnit = value;
                base.YUnit = _amplitudeUnit.ToText();
            }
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

                // X is converted from the old field strength unit to the new one, while Y stays
                // in AmplitudeUnit and keeps its unit text.
                for (int i = 0; i < Count; i++)
                {
                    SetX(i, ConvertToUnit(GetX(i), value));
                }

                _fieldStrengthUnit = value;
                // Y keeps the amplitude unit text here, so it matches AmplitudeUnit.
                base.YUnit = _amplitudeUnit.ToText();
                base.XUnit = _fieldStrengthUnit.ToText();
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Converts from the current _fieldStrengthUnit, the X unit, into unit; it is used only for
        /// X values.
        /// </summary>
        protected decimal ConvertToUnit(decimal value, FieldStrengthUnit unit)
        {
            return new FieldStrengthMagnitude(value, _fieldStrengthUnit).GetValue(unit).Value;
        }

        /// <summary>
        /// The item's DomainValue is converted to the X unit text and its FieldStrength to the Y
        /// unit text before both are stored.
        /// </summary>
        public void Add(FieldStrengthFieldStrengthItem fieldStrengthItem)
        {
            Add(fieldStrengthItem.Magnitude1.GetValueInUnit(XUnit).Value, fieldStrengthItem.Magnitude2.GetValueInUnit(YUnit).Value);
        }
        
        #endregion Methods

    }
}
