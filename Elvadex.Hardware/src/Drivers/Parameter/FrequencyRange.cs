/*
 * Frequency parameter whose range text is rebuilt from its Min and Max bounds each time it is
 * read, instead of using the stored text.
 */
using System;
using Elvadex.Common.Data;
using System.Xml.Serialization;
using Elvadex.Hardware.Drivers.Parameter.Base;
using System.Runtime.Serialization;

namespace Elvadex.Hardware.Drivers.Parameter
{
    [Serializable]
    [DataContract]
    public class FrequencyRange : FrequencyParameter
    {
        public FrequencyRange(string name = null, string value = null, string min = null, string max = null, params string[] predefinedValues)
            : base(name, value, min, max, predefinedValues)
        {
        }

        public FrequencyRange(string name, FrequencyMagnitude magnitude, FrequencyMagnitude min = null, FrequencyMagnitude max = null)
            : base(name, magnitude, min, max)
        {
        }

        /// <summary>
        /// Yields null unless both bounds are set. The setter passes the value to the base, but
        /// reading still rebuilds the text from Min and Max whenever both exist.
        /// </summary>
        public override string RangeString { get { if (Min != null && Max != null) return Min.ValueAsString + " - " + Max.ValueAsString; return null; } set { base.RangeString = value; } }
    }
}
