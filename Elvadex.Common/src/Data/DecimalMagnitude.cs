/*
 * Intermediate base for magnitudes with a nullable decimal value and an enum unit. Subclasses give
 * the default unit, the unit conversion (GetValue) and the ordering, and this class builds
 * default-unit views, number formatting, text parsing and in-place conversion on top of them. Text
 * parsing has two steps: ConvertFromInvariantCulture rewrites a dot-formatted number into the
 * current culture, and FromString then parses it with CurrentCulture and matches the unit text
 * against GetUnits.
 */
using Elvadex.Common.IO;
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace Elvadex.Common.Data
{

    [Serializable]
    [DataContract()]
    public abstract class DecimalMagnitude<TU> : AbstractMagnitude<decimal?, TU>, IComparable<DecimalMagnitude<TU>>
    {

        #region abstract methods

        public abstract TU DefaultUnit { get; }
        public abstract int CompareTo(DecimalMagnitude<TU> other);
        public abstract decimal? GetValue(TU targetUnit);
        #endregion

        public override decimal? ValueInDefaultUnit
        {
            get { return GetValue(DefaultUnit); }
            // Setting does not convert: the number is stored as given and only the unit switches
            // to DefaultUnit.
            set
            {
                Value = value;
                Unit = DefaultUnit;
            }
        }

        public double DoubleValueInDefaultUnit
        {
            get { return Convert.ToDouble(ValueInDefaultUnit); } 
        }

        public string ValueInDefaultUnitsAsString
        {
            get
            {
                if (ValueInDefaultUnit == null)
                {
                    return null;
                }
                else
                {
                    // The invariant number is followed directly by the unit text, without the
                    // space that ToString puts in between.
                    return string.Format(CultureInfo.InvariantCulture.NumberFormat, "{0}",
                        ValueInDefaultUnit) + 
                        (DefaultUnit == null ? "" : UnitToString(DefaultUnit));
                }
            }
        }

        public static string ConvertFromInvariantCulture(string txt)
        {
            // Returns the input untouched when it is null or has no leading number. Otherwise the
            // trimmed text is rebuilt with the number in CurrentCulture and the unit appended
            // without a space, which FromString accepts because it trims the unit.
            string returnString = txt;
            if (txt != null)
            {
                txt = txt.Trim();
                Match m = Regex.Match(txt, NumberRegEx);
                if (m.Success)
                {
                    var value = IO.Utils.StringToDecimal(m.Value);
                    returnString = value.ToString(CultureInfo.CurrentCulture);
                    string unit = txt.Substring(m.Index + m.Length).Trim();
                    
                    if (!string.IsNullOrEmpty(unit))
                    {
                        returnString += unit;
                    }
                }
            }
            return returnString;
        }

        /// <summary>
        /// formatuje bez jednotky ciselnou hodnotu do C# formatu (decimalPoint).
        /// </summary>
        public string ToDotValueString()
        {
            string val = Value == null ? "" : Value.ToDotValueString();
            return Unit == null ? val : (val + " " + UnitString);
        }

        public override string ToString()
        {
            // G29 drops trailing zeros, so 1.500 prints as 1.5; the current culture decides the
            // decimal separator.
            var val = Value == null ? "" : string.Format("{0:G29}", Value);
            return Unit == null ? val : (val + " " + UnitString);
        }

        public override bool FromString(string txt)
        {
            if (!string.IsNullOrEmpty(txt))
            {
                try 
                { 
                    Match m = Regex.Match(txt, NumberRegEx);
                    if (m.Success)
                    {
                        var style = NumberStyles.Number | NumberStyles.AllowExponent | NumberStyles.AllowLeadingSign;
                        var val = decimal.Parse(m.Value, style, CultureInfo.CurrentCulture.NumberFormat);

                        // A number with no unit text, or with unit text matching no unit, falls
                        // through to false and leaves Value and Unit as they were.
                        string unit = txt.Substring(m.Index + m.Length).Trim();
                        if (!string.IsNullOrEmpty(unit))
                        {
                            foreach (var item in GetUnits())
                            {
                                var unitToTxt = ((Enum)item).ToText();
                                var unitToAlt = ((Enum)item).ToText1();
                                // The unit text is compared without regard to case against both
                                // the primary and the alternative text of each unit.
                                if (unitToTxt.ToLower().Equals(unit.ToLower()) || unitToAlt.ToLower().Equals(unit.ToLower()))
                                {
                                    Value = val;
                                    Unit = (TU)item; return true;
                                }
                            }
                        }
                    }
                }
                catch (Exception e) 
                {
                    // Parse errors are logged and reported as false rather than thrown.
                    ApplicationMessageHandler.LogError("Invalid value " + txt, e);
                }
            }
            return false;
        }
        
        public void ConvertToUnit(TU targetUnit)
        {
            // The order matters: GetValue reads the current Unit, so the value must be converted
            // before Unit is replaced.
            Value = GetValue(targetUnit);
            Unit = targetUnit;
        }

        public override decimal? GetValueInUnit(string unit)
        {
            foreach (var item in GetUnits())
            {
                // Only the primary unit text is compared here, not the alternative text that
                // FromString also accepts; an unknown unit gives null.
                if (UnitToString((TU)item).ToLower().Equals(unit.ToLower()))
                {
                    return GetValue((TU)item);
                }
            }
            return null;
        }

    }
}
