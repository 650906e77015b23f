/*
 * Defines two item types and one series for points that pair a field strength with a dimensionless
 * value. FieldStrengthUnitLessSeries puts field strength on X. Its FieldStrengthUnit, set directly
 * or parsed from XUnit text, rescales every stored X value before recording the new unit.
 * GetFieldStrengthMagnitude rebuilds a typed value from X. FieldStrengthUnitLessItem feeds Add,
 * which converts each magnitude to the series' current unit texts.
 */
using System;
using System.Runtime.Serialization;

namespace Elvadex.Common.Data
{
    /// <summary>
    /// The constructor takes the unitless value first, yet Magnitude1 still returns the field
    /// strength, the same order as FieldStrengthUnitLessItem.
    /// </summary>
    public class UnitLessFieldStrengthItem : IMagnitudes
    {
        public UnitLessFieldStrengthItem(UnitLessMagnitude amplitude, FieldStrengthMagnitude fieldStrength)
        {
            FieldStrength = fieldStrength;
            Amplitude = amplitude;
        }

        #region Properties

        [DataMember]
        public FieldStrengthMagnitude FieldStrength { get; set; }

        [DataMember]
        public UnitLessMagnitude Amplitude { get; set; }
        
        public IMagnitude Magnitude1
        {
            get
            {
                return FieldStrength;
            }
        }

        public IMagnitude Magnitude2
        {
            get
            {
                return Amplitude;
            }
        }

        #endregion Properties
    }

    public class FieldStrengthUnitLessItem : IMagnitudes
    {
        public FieldStrengthUnitLessItem(FieldStrengthMagnitude fieldStrength, UnitLessMagnitude amplitude)
        {
            FieldStrength = fieldStrength;
            Amplitude = amplitude;
        }

        #region Properties

        [DataMember]
        public FieldStrengthMagnitude FieldStrength { get; set; }

        [DataMember]
        public UnitLessMagnitude Amplitude { get; set; }
        
        /// <summary>
        /// FieldStrengthUnitLessSeries.Add maps FieldStrength to X and Amplitude to Y.
        /// </summary>
        public IMagnitude Magnitude1
        {
            get
            {
                return FieldStrength;
            }
        }

        public IMagnitude Magnitude2
        {
            get
            {
                return Amplitude;
            }
        }

        #endregion Properties
    }

    [Serializable]
    [DataContract]
    public class FieldStrengthUnitLessSeries : XYDataSeries, IFieldStrengthDataSeries
    {
        [DataMember]
        private FieldStrengthUnit _fieldStrengthUnit;

        /// <summary>
        /// Sets neither labels nor unit; FieldStrengthUnit stays at the enum default until XUnit or
        /// FieldStrengthUnit is set.
        /// </summary>
        public FieldStrengthUnitLessSeries(string name) :
            base(name)
        {
            
        }

        #region Properties

        public override string XUnit
        {
            set 
            {
                FieldStrengthUnit = value.ToEnumValue<FieldStrengthUnit>();
            }
        }

        /// <summary>
        /// Reads X rather than Y, because this series keeps field strength on the X axis, and tags
        /// it with the current unit.
        /// </summary>
        public FieldStrengthMagnitude GetFieldStrengthMagnitude(int i)
        {
            return new FieldStrengthMagnitude(GetX(i), FieldStrengthUnit);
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

                // Conversion uses _fieldStrengthUnit as the source unit, so the field is updated
                // only after all X values are rescaled; for example 5 stored in kV/m becomes 5000
                // when switching to V/m.
                for (int i = 0; i < Count; i++)
                {
                    SetX(i, ConvertToUnit(GetX(i), value));
                }

                _fieldStrengthUnit = value;
                base.XUnit = _fieldStrengthUnit.ToText();
            }
        }

        #endregion Properties

        #region Methods

        protected decimal ConvertToUnit(decimal value, FieldStrengthUnit unit)
        {
            return new FieldStrengthMagnitude(value, _fieldStrengthUnit).GetValue(unit).Value;
        }

        public void Add(FieldStrengthUnitLessItem item)
        {
            Add(item.Magnitude1.GetValueInUnit(XUnit).Value, item.Magnitude2.GetValueInUnit(YUnit).Value);
        }
        #endregion Methods
    }
}
