/*
 * Holds a device parameter whose value is a whole number, kept as an IntegerValue in Magnitude, or
 * else a special value handled by the base class. The constructors store the name, the starting
 * value, optional Min and Max bounds and optional predefined choices, which are turned into
 * strings and passed to FixPredefinedValues. Text written to ValueAsString is tried first as an
 * empty value, then as an integer, then as a special value.
 */
using Elvadex.Common.Data;
using System;
using System.Runtime.Serialization;

namespace Elvadex.Hardware.Drivers.Parameter.Base
{
    [Serializable]
    [DataContract]
    public class IntegerParameter : DeviceParameter<IntegerValue>
    {
        /// <summary>
        /// The cast to string[] makes a bare null pick the string-array overload, since a null
        /// literal alone would match both the string[] and the int[] overloads.
        /// </summary>
        public IntegerParameter(string name, int value)
            : this(name, value, (string[])null)
        { }

        public IntegerParameter(string name, int value, string[] predefinedValues)
        {
            this.name = name;

            Magnitude = new IntegerValue(value);

            if (predefinedValues != null)
            {
                // The caller's array is copied into a new one, so later changes to the caller's
                // array do not reach this parameter.
                var stringPredefinedValues = new string[predefinedValues.Length];

                for (int i = 0; i < stringPredefinedValues.Length; i++)
                {
                    stringPredefinedValues[i] = predefinedValues[i];
                }

                _predefinedValues = stringPredefinedValues;
                FixPredefinedValues(_predefinedValues);
            }
        }

        public IntegerParameter(string name, int value, params int[] predefinedValues)
        {
            this.name = name;

            Magnitude = new IntegerValue(value);

            if (predefinedValues != null)
            {
                var stringPredefinedValues = new string[predefinedValues.Length];

                for (int i = 0; i < stringPredefinedValues.Length; i++)
                {
                    // Integer choices are stored as text, so {1, 5} becomes {"1", "5"}, the same
                    // shape the string overload produces.
                    stringPredefinedValues[i] = predefinedValues[i].ToString();
                }

                _predefinedValues = stringPredefinedValues;
                FixPredefinedValues(_predefinedValues);
            }
        }

        public IntegerParameter(string name, int value, int min, int max, int[] predefinedValues)
        {
            this.name = name;

            Magnitude = new IntegerValue(value);
            // Only this overload sets Min and Max; the setter below does not check a parsed
            // integer against them.
            this.Min = new IntegerValue(min);
            this.Max = new IntegerValue(max);

            if (predefinedValues != null)
            {
                var stringPredefinedValues = new string[predefinedValues.Length];

                for (int i = 0; i < stringPredefinedValues.Length; i++)
                {
                    stringPredefinedValues[i] = predefinedValues[i].ToString();
                }

                _predefinedValues = stringPredefinedValues;
                FixPredefinedValues(_predefinedValues);
            }
        }

        public override string[] PredefinedValues
        {
            get
            {
                return _predefinedValues;
            }
            set
            {
                _predefinedValues = value;
                FixPredefinedValues(_predefinedValues);
            }
        }
        public override string ValueInDefaultUnitsAsString
        {
            get
            {
                // Gives the same text as ValueAsString.
                return ValueAsString;
            }
        }
        public override string ValueAsString
        {
            get
            {
                // A special value takes precedence over the number; with neither set the result is
                // an empty string rather than null.
                if (SpecialValue != null)
                {
                    return SpecialValue.ToString();
                }
                else if (Magnitude != null)
                {
                    return Magnitude.ToString();
                }
                else
                {
                    return "";
                }
            }
            set
            {
                int parsed;

                // An empty or null string clears both the number and any special value.
                if (string.IsNullOrEmpty(value))
                {
                    Magnitude = null;
                    SpecialValue = null;
                }
                else if (int.TryParse(value, out parsed))
                {
                    // For example "42" stores 42 and drops any special value set earlier.
                    Magnitude = new IntegerValue(parsed);
                    SpecialValue = null;
                }
                else if (!TrySetSpecialValue(value))
                {
                    throw new ArgumentException("Invalid value");
                }
            }
        }

    }
}
