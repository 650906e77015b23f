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

        /// <summary>
        /// Takes the choices from the device's parameter, then keeps the value whose prefix matches
        /// the current one, else the last S21 entry, else the first entry.
        /// </summary>
        public override void SynchronizeRange(IDeviceParameter param)
        {
            var e = (StringParameter)param;
            this.PredefinedValues = e.PredefinedValues;
            if (null == this.PredefinedValues)
                this.PredefinedValues = new string[] { };

            if (0 == this.PredefinedValues.Length)
            {
                // No choices left, so the value is cleared.
                this.ValueAsString = null;
                return;
            }

            var g = new[] { ' ' };
            // Compares only the text before the first space, e.g. "S11 dB" gives "S11".
            var d = this.ValueAsString == null ? null : this.ValueAsString.Split(g)[0];
            this.ValueAsString = this.PredefinedValues[0];

            var f = this.PredefinedValues;
            for (int i = 0; i < f.Length; ++i)
            {
                var v = f[i];
                if (d != null && v.StartsWith(d))
                {
                    this.ValueAsString = v;
                    return;
                }
                if (v.StartsWith("S21"))
                    this.ValueAsString = v;
            }
        }
    }
}
