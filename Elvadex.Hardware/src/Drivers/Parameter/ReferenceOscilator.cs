/*
 * Defines a string device parameter that starts as "Internal" and whose predefined values are the
 * names of ReferenceOscilatorValues in declaration order, Internal then External; its name
 * defaults to DeviceDriver.REFERENCEOSCILLATOR.
 */
using System;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Common.Data;
using System.Runtime.Serialization;

namespace Elvadex.Hardware.Drivers.Parameter
{
    [Serializable(), DataContract()]
    public class ReferenceOscilator : StringParameter
    {
        public enum ReferenceOscilatorValues { Internal, External};

        public ReferenceOscilator(string name = DeviceDriver.REFERENCEOSCILLATOR)
            : base(name, ReferenceOscilatorValues.Internal.ToString())
        {
            PredefinedValues = Enum.GetNames(typeof(ReferenceOscilatorValues));
        }
    }
}
