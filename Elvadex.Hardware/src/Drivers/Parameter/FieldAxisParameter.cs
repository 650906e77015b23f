/*
 * Declares a device parameter whose choices come from the FieldAxis enumeration; its only
 * constructor sets CanHaveCustomValue to true.
 */
using System;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Common.Data;
using System.Runtime.Serialization;


namespace Elvadex.Hardware.Drivers.Parameter
{
    [Serializable(), DataContract()]
    public class FieldAxisParameter : EnumParameter<FieldAxis>
    {
        public FieldAxisParameter(string name)
            : base(name)
        {
            CanHaveCustomValue = true;
        }
    }
}
