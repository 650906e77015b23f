/*
 * String parameter under the driver's SPARAMETER name. On range synchronization it takes over
 * another parameter's predefined list and picks a value from that list.
 */
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Common.Data;
using System;
using System.Runtime.Serialization;
using Elvadex.Common;

namespace Elvadex.Hardware.Drivers.Parameter
{
    [Serializable]
    [DataContract]
    public class SParameter : StringParameter
    {
        public SParameter(string value, params string[] predefinedValues)
            : base(value, predefinedValues)
        {
            name = DeviceDriver.SPARAMETER;
        }

        public override void SynchronizeRange(IDeviceParameter param)
        {
            // The cast requires param to be a StringParameter; any other type throws
            // InvalidCastException.
            var e = (StringParameter)param;
            this.PredefinedValues = e.PredefinedValues;
            if (null == this.PredefinedValues)
                this.PredefinedValues = new string[] { };

            // An empty list leaves nothing to pick, so the value is cleared.
            if (0 == this.PredefinedValues.Length)
            {
                this.ValueAsString = null;
                return;
            }

            // The prefix is the text before the first space, e.g. "S11 (dB)" gives "S11"; it is
            // read before the value is overwritten.
            var prefix = this.ValueAsString == null ? null : this.ValueAsString.Split(' ')[0];
            this.ValueAsString = this.PredefinedValues[0];

            // The first entry starting with the prefix returns at once. Without such a match, the
            // last entry starting with S21 wins, else the first entry stays. E.g. the list [S11,
            // S21 a, S21 b] with prefix S12 ends at "S21 b".
            for (int i = 0; i < this.PredefinedValues.Length; ++i)
            {
                var predefinedValue = this.PredefinedValues[i];
                if (prefix != null && predefinedValue.StartsWith(prefix))
                {
                    this.ValueAsString = predefinedValue;
                    return;
                }
                if (predefinedValue.StartsWith("S21"))
                    this.ValueAsString = predefinedValue;
            }
        }
    }
}
