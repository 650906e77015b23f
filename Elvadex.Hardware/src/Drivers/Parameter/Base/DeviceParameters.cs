/*
 * Keeps a device's parameters in a dictionary keyed by parameter name, alongside the wrapped type
 * of the device that owns them. Each parameter added is tagged with that device type's short name.
 * Callers look parameters up by name and get null when the name is absent. A filtered copy leaves
 * out parameters whose current text equals the Param special value.
 */
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter.Base;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Elvadex.Hardware.Drivers.Parameter.Base
{
    [Serializable]
    [DataContract]
    public class DeviceParameters
    {
        /// <summary>
        /// Keys are parameter names, taken from each parameter's Name at insertion, so names must
        /// be unique and non-null.
        /// </summary>
        [DataMember]
        private readonly Dictionary<string, IDeviceParameter> _parameters;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DeviceParameters(Type deviceType)
        {
            DeviceType = new WType(deviceType);
            _parameters = new Dictionary<string, IDeviceParameter>();
        }

        [DataMember]
        public WType DeviceType {[MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// A null parameter is ignored. A duplicate name throws from Dictionary.Add before the
        /// DeviceType tag is written, so the rejected parameter keeps its old tag.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(IDeviceParameter parameter)
        {
            if (parameter != null)
            {
                _parameters.Add(parameter.Name, parameter);
                parameter.DeviceType = DeviceType.Type.Name;
                return;
            }
        }

        /// <summary>
        /// Entries are inserted one by one, so a duplicate or null entry partway through throws
        /// after the earlier entries have already been stored and tagged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(List<IDeviceParameter> parameters)
        {
            if (parameters != null)
                foreach (IDeviceParameter parameter in parameters)
                {
                    _parameters.Add(parameter.Name, parameter);
                    parameter.DeviceType = DeviceType.Type.Name;
                }
        }

        /// <summary>
        /// A null name is ignored, and an unknown name is a silent no-op.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Remove(string parameterName)
        {
            if (parameterName != null)
                _parameters.Remove(parameterName);
        }

        /// <summary>
        /// Returns the live inner dictionary, so changes made through it bypass Add and skip the
        /// DeviceType tagging.
        /// </summary>
        public Dictionary<string, IDeviceParameter> Parameters { [MethodImpl(MethodImplOptions.NoInlining)] get { return _parameters; } }

        /// <summary>
        /// A missing name gives null, but a parameter of a different type throws
        /// InvalidCastException from the explicit cast.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public T Get<T>(string parameterName) where T : class
        {
            return _parameters.ContainsKey(parameterName) ? (T)_parameters[parameterName] : null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetParameterValueString(string parameterName)
        {
            return _parameters.ContainsKey(parameterName) ? _parameters[parameterName].ValueAsString : null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IDeviceParameter Get(string parameterName)
        {
            return _parameters.ContainsKey(parameterName) ? _parameters[parameterName] : null;
        }

        /// <summary>
        /// Builds a new dictionary holding the same parameter instances, dropping those whose
        /// ValueAsString equals the enum member name SpecialValuesEnum.Param.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Dictionary<string, IDeviceParameter> GetFrequencyInvariantParameters()
        {
            Dictionary<string, IDeviceParameter> result = new Dictionary<string, IDeviceParameter>();

            foreach (KeyValuePair<string, IDeviceParameter> keyValuePair in _parameters)
                if(keyValuePair.Value.ValueAsString != SpecialValuesEnum.Param.ToString())
                    result.Add(keyValuePair.Key, keyValuePair.Value);

            return result;
        }
    }
}
