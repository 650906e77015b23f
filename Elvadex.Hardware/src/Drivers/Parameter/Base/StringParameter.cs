/*
 * Holds a device setting whose value is a StringValue, optionally limited to a list of predefined
 * strings. Constructors set the name, value and list, and most of them chain into the
 * three-argument form. ValueAsString returns special-value text first, then the stored string, and
 * empty text otherwise. Writing it stores a new StringValue and drops any special value.
 * SynchronizeRange takes the allowed list from another parameter and forces the current value into
 * that list.
 */
using System;
using System.Linq;
using Elvadex.Common.Data;
using System.Runtime.Serialization;

namespace Elvadex.Hardware.Drivers.Parameter.Base
{
    [Serializable]
    [DataContract]
    public class StringParameter : DeviceParameter<StringValue>
    {
        /// <summary>
        /// Only stored and serialized here; nothing in this class reads it.
        /// </summary>
        private bool allowMultilineValue = false;
        [DataMember]
        public bool AllowMultilineValue
        {
            get
            {
                return allowMultilineValue;
            }
            set
            {
                allowMultilineValue = value;
            }
        }

        /// <summary>
        /// Only this protected constructor turns on IsNullValueAllowed; the public constructors
        /// leave it as the base sets it.
        /// </summary>
        protected StringParameter()
        {
            IsNullValueAllowed = true;
        }

        public StringParameter(string value)
        {
            Magnitude = new StringValue(value);
        }

        /// <summary>
        /// The first list entry becomes the value: {"A","B"} gives "A", while a null or empty list
        /// gives an empty StringValue.
        /// </summary>
        public StringParameter(string[] predefinedValues)
        {
            SetPredefinedValues(predefinedValues);
            if (predefinedValues != null && predefinedValues.Length > 0)
            {
                Magnitude = new StringValue(predefinedValues[0]);
            }
            else
            {
                Magnitude = new StringValue();
            }
        }

        public StringParameter(string value, string[] predefinedValues)
            : this(null, value, predefinedValues)
        { }

        public StringParameter(string name, string value)
            : this(name, value, (string[])null)
        { }

        /// <summary>
        /// The flag tells whether text other than the predefined values may be entered.
        /// </summary>
        public StringParameter(string name, string value, bool canHaveCustomValue)
            : this(name, value, null, canHaveCustomValue)
        { }

        /// <summary>
        /// Chains to the three-argument constructor first, so CanHaveCustomValue is set only after
        /// the name, value and list.
        /// </summary>
        public StringParameter(string name, string value, string[] predefinedValues, bool canHaveCustomValue)
            : this(name, value, predefinedValues)
        {
            CanHaveCustomValue = canHaveCustomValue;
        }

        /// <summary>
        /// Stores the list in the field directly, and does not check the value against it.
        /// </summary>
        public StringParameter(string name, string value, string[] predefinedValues)
        {
            this.name = name;
            Magnitude = new StringValue(value);
            _predefinedValues = predefinedValues;
        }

        public void SetPredefinedValues(string[] predefinedValues)
        {
            PredefinedValues = predefinedValues;
        }

        /// <summary>
        /// Sealed, so subclasses cannot change how the list is stored; both accessors go straight
        /// to the base field.
        /// </summary>
        public sealed override string[] PredefinedValues
        {
            get
            {
                return base._predefinedValues;
            }
            set
            {
                base._predefinedValues = value;
            }
        }

        /// <summary>
        /// Strings have no units, so the default-unit text is the same as ValueAsString.
        /// </summary>
        public override string ValueInDefaultUnitsAsString
        {
            get { return this.ValueAsString; }
        }

        public override string ValueAsString
        {
            get 
            {
                // A special value wins over the stored string whenever one is set.
                if (SpecialValue != null)
                    return SpecialValue.ToString();
                if (Magnitude != null)
                    return Magnitude.ToString();
                return "";
            }
            set
            {
                // A null value also becomes a new StringValue; SynchronizeRange relies on this to
                // clear the value.
                Magnitude = new StringValue(value);
                SpecialValue = null;
            }
        }

        public override void SynchronizeRange(IDeviceParameter param)
        {
            // The direct cast throws InvalidCastException if param is another parameter type.
            StringParameter p = (StringParameter)param;

            PredefinedValues = p.PredefinedValues;
            if (PredefinedValues == null)
            {
                // Turns a null list into an empty one, so the Length and Contains checks below
                // always have an array.
                PredefinedValues = new string[0];
            }

            if (PredefinedValues.Length == 0)
            {
                // With no allowed values, the value is cleared through the setter.
                ValueAsString = null;
                return;
            }
            // Ordinal comparison of the current text: with list {"X","Y"}, "Y" is kept, while "Z"
            // or "x" becomes "X".
            if (!PredefinedValues.Contains(ValueAsString))
            {
                ValueAsString = PredefinedValues[0];
            }
        }
    }
}
