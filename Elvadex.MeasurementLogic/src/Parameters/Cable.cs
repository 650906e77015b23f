/*
 * Describes a cable as a device under test whose only parameter is a maximum power limit. That
 * limit is created with a default of "1000W" and is marked as unable to be locked. The result name
 * comes from the caller, and the factor data is tagged as cable loss.
 */
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter.Base;
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Elvadex.MeasurementLogic.Parameters
{
    [Serializable]
    [DataContract]
    public class Cable : DeviceUnderTest, IMaxPowerLimited
    {
        public Cable(string resultName)
        {
            Name = "Cable";
            ResultName = resultName;
            _factorDataType = Data.FactorDataType.CableLossFactor;
            CreateParameters();
        }

        private void CreateParameters()
        {
            var maxPower = new PowerParameter(MAX_POWER_KEY, "1000W");
            maxPower.CantBeLocked = true;

            var parameters = new IDeviceParameter[] { maxPower };

            _parameters = parameters;
        }

        public PowerMagnitude MaxPower
        {
            get
            {
                if (_parameters == null)
                {
                    CreateParameters();
                }

                // Rebuilds the default array when it is null, then reads element 0, so any array
                // assigned through Parameters must keep a PowerParameter in first place.
                return ((PowerParameter)_parameters[0]).Magnitude; 
            }
        }
    }
}
