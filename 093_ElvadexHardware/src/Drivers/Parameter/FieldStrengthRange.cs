using System;
using System.Runtime.Serialization;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.Parameter
{
    /// <summary>
    /// Provides functionality for a field strength range.
    /// </summary>
    [Serializable]
    [DataContract]
    public class FieldStrengthRange : FieldStrengthParameter
    {
        /// <summary>
        /// The range reads as "min - max" built from each bound's own text, and is null until both
        /// bounds are set; the setter only forwards to the base.
        /// </summary>
        public override string RangeString
        {
            get
            {
                if (Min != null && Max != null)
                {
                    return Min.ValueAsString + " - " + Max.ValueAsString;
                }
                return null;
            }
            set
            {
                base.RangeString = value;
            }
        }
    }
}
