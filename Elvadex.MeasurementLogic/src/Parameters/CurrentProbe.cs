/*
 * Defines two probe devices under test, a current probe and a BCI probe, each exposing one jig
 * selection through a shared string parameter type with a fixed option list. The current probe
 * builds its parameter array in the constructor. The BCI probe creates its array on the first read
 * of Jig, so the array stays null until then.
 */
using System.Runtime.Serialization;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.MeasurementLogic.Parameters
{
    [System.Serializable]
    [DataContract]
    public class CurrentProbe : DeviceUnderTest
    {
        public CurrentProbe(string resultName)
        {
            Name = "Current Probe";
            ResultName = resultName;
            _factorDataType = Data.FactorDataType.NA;
            _parameters = new IDeviceParameter[] { new JigParameter() };
        }

        public StringValue Jig => ((StringParameter)_parameters[0]).Magnitude;
    }

    [System.Serializable]
    [DataContract]
    public class BCIProbe : DeviceUnderTest
    {
        public BCIProbe(string resultName)
        {
            Name = "BCI Probe";
            ResultName = resultName;
            _factorDataType = Data.FactorDataType.NA;
        }

        public StringValue Jig
        {
            get
            {
                // The constructor leaves the array unset, so the first read builds it with a jig
                // parameter at its default.
                if (_parameters == null)
                {
                    _parameters = new IDeviceParameter[]
                    {
                        new JigParameter()
                    };
                }
                return ((StringParameter)_parameters[0]).Magnitude;
            }
        }
    }

    /// <summary>
    /// Jig choice used by both probes, named "Jig" with default "-"; its fixed option list ends
    /// with "-", the same value as the default.
    /// </summary>
    public class JigParameter : StringParameter
    {
        public JigParameter()
            : base("Jig", "-", new string[] { "FCC-BCICF-1", "FCC-BCICF-2", "Solar electronics 9125-1", "Solar electronics 9357-1", "SL CP-Jig", "-" })
        {
        }
    }
}
