using System;
using System.Runtime.Serialization;
using Elvadex.Common.Data;

namespace Elvadex.Hardware.Drivers.Parameter.Base
{
    /// <summary>
    /// Represents a boolean Device_Parameter
    /// </summary>
    [Serializable]
    [DataContractAttribute]
    public class BooleanParameter : DeviceParameter<BooleanValue>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BooleanParameter"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="val">if set to <c>true</c> [val].</param>
        /// <param name="predefined">The predefined.</param>
        public BooleanParameter(string name, bool val, string[] predefined = null)
        {
            this.name = name;
            Magnitude = new BooleanValue(val);
            // Goes through the PredefinedValues property rather than a field, so any override of
            // its setter applies here.
            PredefinedValues = predefined;
        }

        public override string ValueInDefaultUnitsAsString
        {
            get
            {
                // A boolean has no units, so the default-units text is the same as the shown text.
                return this.ValueAsString;
            }
        }

        public override string ValueAsString
        {
            get
            {
                if (SpecialValue != null)
                    return SpecialValue.ToString();
                if (Magnitude != null)
                    return Magnitude.ToString();
                return "";
            }
            set
            {
                // bool.Parse throws on text that is not a boolean. The new value goes through the
                // Magnitude setter, which notifies the listeners; SpecialValue is then cleared, so
                // the getter shows the new value.
                Magnitude = new BooleanValue(bool.Parse(value));
                SpecialValue = null;
            }
        }
    }
}
