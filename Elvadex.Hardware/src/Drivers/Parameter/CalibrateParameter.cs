using System;
using System.Runtime.Serialization;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.Parameter
{
    /// <summary>
    /// Provides functionality for a calibration parameter.
    /// </summary>
    [Serializable]
    [DataContract]
    public class CalibrateParameter : EnumParameter<CalibrateParameterValues>
    {
    }
}
