/*
 * Abstract network analyzer driver that reads the device's S-parameter string setting and chooses
 * the log unit for measurement data from it. The unit lookup depends on the S-parameter getter.
 */
using Daltalix.Hardware.Common;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using System;

namespace Elvadex.Hardware.Drivers
{
    [Serializable]
    public abstract class NetworkAnalyzerDriver : ListFrequencyReceiverDriver
    {
        public const string Displayname= "Network Analyzer";
        protected NetworkAnalyzerDriver() : base() { }
        protected NetworkAnalyzerDriver(Daltalix.Hardware.Common.DeviceDriver driver) : base(driver) { }

        public override string DeviceTypeName
        {
            get { return Displayname; }
        }

        /// <summary>
        /// A null result means no such parameter is registered, and the unit lookup treats that
        /// case as dBm.
        /// </summary>
        protected StringParameter GetSParameter()
        {
            return DeviceParameters.Get<StringParameter>(SPARAMETER);
        }

        /// <summary>
        /// Starts from dBm and changes only on a prefix match. For example, a value beginning with
        /// the S21 constant gives dB, and a value that matches none of the four prefixes stays dBm.
        /// </summary>
        protected LogUnit GetMeasurementDataUnit()
        {
            LogUnit result = LogUnit.dBm;

            var sParameter = GetSParameter();
            if (sParameter == null)
                return result;

            string scheme = sParameter.Magnitude.Value;

            // Prefix matching lets longer values that begin with a known scheme map to the same
            // unit.
            if (scheme.StartsWith(SPARAMETER_S11) || scheme.StartsWith(SPARAMETER_S22))
                result = LogUnit.dBuV;
            else if (scheme.StartsWith(SPARAMETER_S21) || scheme.StartsWith(SPARAMETER_S12))
                result = LogUnit.dB;

            return result;
        }
    }
}
