/*
 * Models a quantity made of a value and a unit, and reads it from text written as a number
 * followed by a unit. The static helpers match an anchored regex at the start of the text: the
 * matched prefix is the number and the trimmed rest is the unit. Subclasses supply FromString, the
 * unit list and the unit text, and ValueAsString sends every write through FromString.
 * LogMagnitude is a logarithmic level in dB-based, voltage-level or ohm units, and converts its
 * number between them through fixed dBm offsets or a 20·log10 rule.
 */
using Elvadex.Common.IO;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace Elvadex.Common.Data
{
    [Serializable]
    [DataContract()]
    public abstract class AbstractMagnitude<TV, TU> : IValue, IMagnitude
    {
        protected AbstractMagnitude()
        {
        }

        /// <summary>
        /// The pattern is anchored at the start, so only a leading number counts. For "12 dBm" the
        /// first two alternatives fail and \d+ takes "12"; for "1.5 MHz" the second alternative
        /// takes "1.5". Whatever follows the match is what GetUnit returns.
        /// </summary>
        public const string NumberRegEx = @"^[-+]{0,1}((.+[E|e][-|+]\d+)|(\d+.\d+)|(\d+))";

        /// <summary>
        /// Get string representation of value and unit separated by space.
        /// </summary>
        public static string GetValueAndUnitSeparated(string txt)
        {
            // A text with no leading number gives just a single space, because a null decimal? and
            // a null string both concatenate as empty.
            return GetValue(txt) + " " + GetUnit(txt);
        }

        public abstract decimal? GetValueInUnit(string unit);

        public abstract Array GetUnits();

        /// <summary>
        /// Set instance values from given text value.
        /// </summary>
        /// <returns>True, something was parsed, False otherwise</returns>
        public abstract bool FromString(string txt);

        public abstract decimal? ValueInDefaultUnit { get; set; }
        protected abstract string UnitToString(TU unit);

        public static decimal? GetValue(string txt)
        {
            Match m = Regex.Match(txt, NumberRegEx);
            if (m.Success)
            {
                var style = NumberStyles.Number | NumberStyles.AllowExponent | NumberStyles.AllowLeadingSign;
                // The matched prefix is read with the invariant format, where the dot is the
                // decimal separator, whatever the current culture is; when nothing matches the
                // result is null.
                return decimal.Parse(m.Value, style, CultureInfo.InvariantCulture.NumberFormat);
            }
            return null;
        }

        public static string GetUnit(string txt)
        {
            Match m = Regex.Match(txt, NumberRegEx);
            if (m.Success)
            {
                // This is everything after the matched number, trimmed. A number with nothing
                // after it gives null rather than an empty string.
                string unit = txt.Substring(m.Index + m.Length).Trim();
                if (!string.IsNullOrEmpty(unit))
                {
                    return unit;
                }
            }
            return null;
        }

        [DataMember()]
        public TV Value { get; set; }

        [DataMember()]
        public TU Unit { get; set; }

        public string UnitString
        {
            // When TU is an enum the null check is always true, so UnitToString is always called;
            // the empty string only arises for reference-type units.
            get { return Unit != null ? UnitToString(Unit) : ""; }
        }

        public override string ToString()
        {
            return Unit != null ? (Value + " " + UnitString) : (Value + "");
        }

        public string ValueAsString
        {
            get { return ToString(); }
            set
            {
                if (!FromString(value))
                {
                    throw new ArgumentException("Invalid value");
                }
            }
        }
    }

    /// <summary>
    /// A logarithmic level whose default unit is dB. Besides the real Value it carries an imaginary
    /// part, which GetValue, CompareTo and toW do not use.
    /// </summary>
    [Serializable]
    [DataContract()]
    public class LogMagnitude : DecimalMagnitude<LogUnit>
    {
        [DataMember()]
        private decimal _valueIm;
        public const decimal MAX = 10000;
        public const decimal MIN = -10000;

        /// <summary>
        /// Parses the LogUnit enum constants and EnumAttributes.Txt setting of each enum member.
        /// </summary>
        public static LogUnit ParseUnit(string unit)
        {
            Array values = Enum.GetValues(typeof(LogUnit));
            foreach (LogUnit item in values)
            {
                // Matches either the display text or the enum member name, ignoring case. The
                // first member in enum order that matches wins, and no match throws.
                if (item.ToText().ToUpper() == unit.ToUpper() || item.ToString().ToUpper() == unit.ToUpper())
                {
                    return item;
                }
            }
            throw new System.ArgumentException("Invalid text " + unit + " for enum LogUnit");
        }

        public LogMagnitude(string value)
        {
            if (!FromString(ConvertFromInvariantCulture(value)))
            {
                throw new System.ArgumentException("Invalid value " + value);
            }
        }

        public LogMagnitude(LogMagnitude amp) : this(amp.Value, amp.Unit) { }

        public LogMagnitude(decimal? value, LogUnit unit)
        {
            this.Value = value;
            this.Unit = unit;
        }

        public LogMagnitude(decimal? value, decimal valueIm, LogUnit unit) : this(value, unit)
        {
            _valueIm = valueIm;
        }

        public decimal ValueIm
        {
            get { return _valueIm; }
            set { _valueIm = value; }
        }

        public override Array GetUnits()
        {
            return Enum.GetValues(typeof(LogUnit));
        }

        public double toW()
        {
            // Treats Value as decibels whatever Unit is; a null Value makes the cast throw
            // InvalidOperationException.
            return UnitConversions.dBToWatt((double)Value);
        }

        public override LogUnit DefaultUnit
        {
            get { return LogUnit.dB; }
        }

        protected override string UnitToString(LogUnit unit)
        {
            return unit.ToText();
        }

        public override int CompareTo(DecimalMagnitude<LogUnit> other)
        {
            // The units must be equal because no conversion is done here. A null Value on either
            // side makes both comparisons false, so the result is 0.
            if (Unit != other.Unit)
            {
                throw new ArgumentException("Other instance has to have the same unit as this one.");
            }

            if (Value < other.Value)
            {
                return -1;
            }
            else
            {
                return (Value > other.Value) ? 1 : 0;
            }
        }

        /// <summary>
        /// Level of 0 in each unit, in dBm; the voltages across 50 Ω (1 V gives 20 mW, 13.0103 dBm).
        /// </summary>
        private static readonly Dictionary<LogUnit, decimal> LevelIndBm = new Dictionary<LogUnit, decimal>
        {
            { LogUnit.dBm, 0m }, { LogUnit.dBW, 30m }, { LogUnit.dBpW, -90m },
            { LogUnit.dBV, 13.0102999566398m }, { LogUnit.dBmV, -46.9897000433602m }, { LogUnit.dBuV, -106.9897000433602m }
        };

        /// <summary>
        /// Power and voltage levels convert into each other (30 dBm = 0 dBW, 0 dBm = 106.99 dBµV),
        /// Ω into dBΩ and back. A value in dB, a target in dB or units of other kinds keep the
        /// number as it is.
        /// </summary>
        public override decimal? GetValue(LogUnit targetUnit)
        {
            // Null values, any pair that involves plain dB, and a pair of identical units all pass
            // the number through unchanged.
            if (Value == null || Unit.Equals(targetUnit) || Unit.Equals(LogUnit.dB) || targetUnit.Equals(LogUnit.dB))
            {
                return Value;
            }
            if (LevelIndBm.ContainsKey(Unit) && LevelIndBm.ContainsKey(targetUnit))
            {
                // Shifts through dBm, e.g. 10 dBW to dBuV gives 10 + 30 − (−106.99) = 146.99 dBuV.
                return Value + LevelIndBm[Unit] - LevelIndBm[targetUnit];
            }
            if (Unit == LogUnit.Ohm && targetUnit == LogUnit.dBOhm)
            {
                // Example: 50 Ω gives 20·log10(50) ≈ 33.98 dBΩ. A value of zero or below yields
                // -Infinity or NaN, and the cast to decimal then throws OverflowException.
                return (decimal)(20 * Math.Log10((double)Value));
            }
            if (Unit == LogUnit.dBOhm && targetUnit == LogUnit.Ohm)
            {
                return (decimal)Math.Pow(10, (double)Value / 20);
            }
            return Value;
        }

        public LogMagnitude GetCopy()
        {
            // Unlike the copy constructor, which goes through the two-argument constructor and
            // leaves ValueIm at 0, this keeps the imaginary part.
            return new LogMagnitude(this.Value, this.ValueIm, this.Unit);
        }
    }
}
