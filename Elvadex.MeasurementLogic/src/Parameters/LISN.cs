/*
 * Defines three LISN devices under test, for impedance, isolation and VDF, each with no factor
 * data type and parameters built in the constructor. All three carry the LISN jig choice. The
 * impedance variant also carries a CalKitParameter placed first, so its Jig reads index 1 while
 * the other two read index 0.
 */
using System.Runtime.Serialization;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.MeasurementLogic.Parameters
{
    [System.Serializable]
    [DataContract]
    public class LISN_Impedance : DeviceUnderTest
    {
        public LISN_Impedance(string resultName)
        {
            Name = "LISN Impedance";
            ResultName = resultName;
            _factorDataType = Data.FactorDataType.NA;
            // The order of this array fixes the indexes that CalKit and Jig read.
            _parameters = new IDeviceParameter[] { new CalKitParameter(), new LISNJigParameter() };
        }

        public StringValue CalKit => ((StringParameter)_parameters[0]).Magnitude;
        /// <summary>
        /// Index 1 because CalKitParameter occupies index 0.
        /// </summary>
        public StringValue Jig => ((StringParameter)_parameters[1]).Magnitude;
    }

    [System.Serializable]
    [DataContract]
    public class LISN_Isolation : DeviceUnderTest
    {
        public LISN_Isolation(string resultName)
        {
            Name = "LISN Isolation";
            ResultName = resultName;
            _factorDataType = Data.FactorDataType.NA;
            _parameters = new IDeviceParameter[] { new LISNJigParameter() };
        }

        public StringValue Jig => ((StringParameter)_parameters[0]).Magnitude;
    }

    [System.Serializable]
    [DataContract]
    public class LISN_VDF : DeviceUnderTest
    {
        public LISN_VDF(string resultName)
        {
            Name = "LISN VDF";
            ResultName = resultName;
            _factorDataType = Data.FactorDataType.NA;
            _parameters = new IDeviceParameter[] { new LISNJigParameter() };
        }

        public StringValue Jig => ((StringParameter)_parameters[0]).Magnitude;
    }

    /// <summary>
    /// Jig choice named "LISN Jig" with default "-"; its fixed option list also ends in "-".
    /// </summary>
    public class LISNJigParameter : StringParameter
    {
        public LISNJigParameter()
            : base("LISN Jig", "-", new string[] { "LE0235", "LE0157", "LE0127", "LE0126", "LE0098", "LE0090", "LE0089", "LE0077", "LE0070", "LE0069", "LE0068", "LE0065", "E1522", "E1523", "E1524", "E1525", "E1526", "E1352", "E0920", "E0921", "-" })
        {
        }
    }
}
