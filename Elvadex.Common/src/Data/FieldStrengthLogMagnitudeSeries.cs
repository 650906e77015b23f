/*
 * Stores log-scale level against field strength. X uses a FieldStrengthUnit that can be rescaled
 * at any time, while Y uses a LogUnit that may only change while the series is empty. The two-unit
 * constructor applies both units through their setters. The one-argument constructor leaves both
 * at the enum defaults and only sets labels. Text set on XUnit or YUnit is parsed into the
 * matching enum and routed through the same setters.
 */
using System;
using System.Runtime.Serialization;

namespace Elvadex.Common.Data
{
    [Serializable]
    [DataContract]
    public class FieldStrengthLogMagnitudeSeries : XYDataSeries
    {
        [DataMember]
        private FieldStrengthUnit _fieldStrengthUnit;
        [DataMember]
        public LogUnit _amplitudeUnit;

        public FieldStrengthLogMagnitudeSeries(string name) :
            base(name)
        {
            XLabel = "Field Strength";
            YLabel = "Amplitude";
        }

        public FieldStrengthLogMagnitudeSeries(string name,
                                     FieldStrengthUnit fieldStrengthUnit, LogUnit amplitudeUnit) :
            this(null)
        {
            Name = name;
            FieldStrengthUnit = fieldStrengthUnit;
            // Runs on an empty series, so it cannot throw; if amplitudeUnit equals the field's
            // default value, the setter returns early and no base YUnit text is written.
            AmplitudeUnit = amplitudeUnit;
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
                AmplitudeUnit = value.ToEnumValue<LogUnit>();
            }
        }

        public LogUnit AmplitudeUnit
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

                // Points stay in the old log unit and are not converted, so changing the unit with
                // data present throws.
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

                // X values are converted while _fieldStrengthUnit still names the old unit, which
                // ConvertToUnit reads as the source; for example 2000 stored in mT becomes 2 after
                // switching to T.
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

        /// <summary>
        /// Wraps the value in the current X unit and returns its numeric value in unit.
        /// </summary>
        protected decimal ConvertToUnit(decimal value, FieldStrengthUnit unit)
        {
            return new FieldStrengthMagnitude(value, _fieldStrengthUnit).GetValue(unit).Value;
        }

        /// <summary>
        /// Takes a field strength and level item, each converted into the series' X and Y units.
        /// </summary>
        public void Add(FieldStrengthLogMagnitudeItem fieldStrengthItem)
        {
            Add(fieldStrengthItem.Magnitude1.GetValueInUnit(XUnit).Value, fieldStrengthItem.Magnitude2.GetValueInUnit(YUnit).Value);
        }

        #endregion Methods

    }
}
