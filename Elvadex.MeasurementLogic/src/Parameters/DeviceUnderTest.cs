/*
 * Holds the common description of a device under test: display name, serial number, frequency
 * range, result name, factor data type, an array of named device parameters and a free key/value
 * store. These are all data contract members. Derived types such as Cable fill in the name, result
 * name, factor type and parameter array in their own constructors.
 */
using Elvadex.Common.Exceptions;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Data;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Elvadex.MeasurementLogic.Parameters
{
    [Serializable]
    [DataContract]
    public class DeviceUnderTest
    {
        public const string MAX_POWER_KEY = "Max Power";
        public const string REFERENCE_FIELDSTRENGTH_KEY = "Reference Field Strength";

        [DataMember]
        protected string _name;

        [DataMember]
        protected IDeviceParameter[] _parameters;

        [DataMember]
        protected FactorDataType _factorDataType;

        public DeviceUnderTest()
        {
            SerialNumber = null;
            FrequencyRange = new FrequencyRange();
            _customData = new Dictionary<string, object>();
        }

        [DataMember]
        public string SerialNumber { get; set; }

        [DataMember]
        public FrequencyRange FrequencyRange { get; set; }

        [DataMember]
        public string ResultName { get; protected set; }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public FactorDataType FactorDataType
        {
            get { return _factorDataType; }
        }

        public IDeviceParameter[] Parameters
        {
            get { return _parameters; }
            set { _parameters = value; }
        }

        /// <summary>
        /// Scans the array in order and returns the first parameter whose Name equals name, so with
        /// duplicate names the earliest wins. Returns null when the array is null or nothing
        /// matches.
        /// </summary>
        public IDeviceParameter GetParameter(string name)
        {
            if (_parameters != null)
            {
                IDeviceParameter[] colParameters = _parameters;
                for (int i = 0; i < colParameters.Length; i++)
                {
                    IDeviceParameter element = colParameters[i];
                    if ((element.Name == name))
                    {
                        return element;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The constructor creates this dictionary, but data contract deserialization does not run
        /// constructors, so it can be null after loading. Both accessors below handle that case.
        /// </summary>
        [DataMember]
        private Dictionary<string, object> _customData;

        /// <summary>
        /// Returns null both for an unknown key and for a key stored with a null value, so callers
        /// cannot tell these apart. A null key throws once the dictionary exists.
        /// </summary>
        public object GetCustomData(string key)
        {
            object obj = null;

            if ((_customData != null))
            {
                if (_customData.ContainsKey(key))
                {
                    return _customData[key];
                }
            }

            return obj;
        }

        /// <summary>
        /// Adds or overwrites the entry for key, creating the dictionary first if it is missing.
        /// </summary>
        public void SetCustomData(string key, object data)
        {
            if (_customData == null)
            {
                _customData = new Dictionary<string, object>();
            }

            _customData[key] = data;
        }

        /// <summary>
        /// Returns Name, which stays null on a plain instance until a name is set.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
