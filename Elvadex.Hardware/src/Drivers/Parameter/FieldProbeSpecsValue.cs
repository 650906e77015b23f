/*
 * Wraps one probe specification that is looked up by name in a SensorsList, so a parameter can
 * hold it as its value. The list is kept from construction and reused whenever FromString parses
 * new text. Comparison orders values by their specification's text, with missing values first.
 */
using System;
using System.Runtime.Serialization;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.FieldProbe;

namespace Elvadex.Hardware.Drivers.Parameter
{
    /// <summary>
    /// This class implements the IValue interface for probe values.
    /// </summary>
    [Serializable]
    [DataContract]
    public class FieldProbeSpecsValue : IValue, IComparable<FieldProbeSpecsValue>
    {
        /// <summary>
        /// Set only by the two-argument constructor. FromString looks names up through it, so an
        /// instance made with the parameterless constructor has no list to search.
        /// </summary>
        [DataMember] private readonly SensorsList _senzorsList;

        public FieldProbeSpecsValue()
        {
        }

        public FieldProbeSpecsValue(string val, SensorsList senzorsList)
        {
            _senzorsList = senzorsList;
            Value = _senzorsList.Get(val);
        }

        [DataMember]
        public FieldProbeSpecification Value { get; set; }

        public bool FromString(string txt)
        {
            Value = _senzorsList.Get(txt);
            // Reports success only when the lookup produced a specification.
            return (Value != null);
        }

        public override string ToString()
        {
            return Value?.ToString();
        }

        public int CompareTo(FieldProbeSpecsValue other)
        {
            // Null values sort first. A value of null compared with a filled one gives -1, the
            // reverse gives 1, and two empty ones give 0.
            if (Value == null && other?.Value == null)
            {
                return 0;
            }
            if (Value == null)
            {
                return -1;
            }
            if (other?.Value == null)
            {
                return 1;
            }
            return Value.ToString().CompareTo(other.Value.ToString());
        }
    }
}
