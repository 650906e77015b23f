/*
 * Remembers the last parameter accepted under each name so that a batch can be split into changed
 * and unchanged parameters. Values are compared by their default-unit string using ordinal
 * comparison. The Modified and NotModified lists are the same instances on every call, cleared at
 * the start of each PutParameters, so a collection returned earlier changes on the next call.
 * Clear empties only the name dictionary, so every later parameter counts as modified.
 */
using System.Collections.Generic;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers
{
    public class ParameterDictionary
    {
        private readonly Dictionary<string, IDeviceParameter> _paramsDict;
        private List<IDeviceParameter> _modified;
        private List<IDeviceParameter> _notModified;

        public ParameterDictionary()
        {
            _modified = new List<IDeviceParameter>();
            _notModified = new List<IDeviceParameter>();
            _paramsDict = new Dictionary<string, IDeviceParameter>();
        }

        public ICollection<IDeviceParameter> PutParameters(ICollection<IDeviceParameter> paramList)
        {
            _modified.Clear();
            _notModified.Clear();
            foreach (var param in paramList)
            {
                // A repeated name in one batch is checked against the entry this batch already
                // stored, so an identical repeat goes to NotModified.
                if (PutParameter(param))
                    _modified.Add(param);
                else
                    _notModified.Add(param);
            }

            return _modified;
        }

        public bool PutParameter(IDeviceParameter param)
        {
            if (param == null)
                return false;
            string paramName = param.Name;
            // A matching value leaves the stored instance in place and returns false. A different
            // value replaces the stored instance, and a new name is simply added.
            if (_paramsDict.ContainsKey(paramName))
            {
                if (string.CompareOrdinal(GetParamString(_paramsDict[paramName]), GetParamString(param)) != 0)
                    _paramsDict.Remove(paramName);
                else
                    return false;
            }
            _paramsDict.Add(paramName, param);
            return true;
        }

        public List<IDeviceParameter> Modified
        {
            get { return _modified; }
        }

        public List<IDeviceParameter> NotModified
        {
            get { return _notModified; }
        }

        private string GetParamString(IDeviceParameter param)
        {
            return (param != null ? param.ValueInDefaultUnitsAsString : "");
        }

        public void Clear()
        {
            _paramsDict.Clear();
        }
    }
}
