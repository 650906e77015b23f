/*
 * Keeps the parameter values for each connected device instance of a measurement and keeps them in
 * step with the drivers currently in use. SetDeviceParameters groups the driver infos by device
 * type so that each device gets an instance key, feeds every driver parameter to the subclass's
 * critical parameter ranges, and merges the remaining parameters into the stored dictionary while
 * carrying over earlier user values. The getters, the lock handling and the frequency segment
 * update all read that same dictionary, so they reflect only what the last SetDeviceParameters
 * call stored.
 */
using Elvadex.Common;
using Elvadex.Hardware.Data;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Devices;
using Elvadex.MeasurementLogic.Parameters;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Elvadex.Common.Data;

namespace Elvadex.MeasurementLogic.Settings
{
    /// <summary>
    /// Base for concrete measurement settings: subclasses supply the critical parameter ranges and
    /// may override the parameter filter. The class is serialized through both the Serializable and
    /// the DataContract mechanisms, so stored state lives in the DataMember fields.
    /// </summary>
    [Serializable]
    [DataContract]
    public abstract class MeasurementSettings : IDeviceParameterGetter
    {
        /// <summary>
        /// The outer key is the instance key from GetDeviceTypeName and the inner key is the
        /// parameter name. The field stays null until the first SetDeviceParameters call, and every
        /// reader except SwapDriverInstances handles that case.
        /// </summary>
        [DataMember] private Dictionary<string, Dictionary<string, IDeviceParameter>> _deviceParameters;

        [DataMember] private bool _isLocked;

        /// <summary>
        /// Parameters whose ranges are shared across all devices, keyed by parameter name. They are
        /// never stored in the per-device dictionary, and a null entry is skipped wherever it is
        /// used.
        /// </summary>
        protected abstract Dictionary<string, IDeviceParameterRange> CriticalMeasurementParameters { get; }

        public bool IsLocked { get { return _isLocked; } }

        [DataMember]
        public bool IsAdvancedMode { get; set; }

        /// <summary>
        /// Builds a new dictionary on each call, but each value is the live Values view of the
        /// stored inner dictionary, so later changes to stored parameters show through it. Hidden
        /// parameters are included.
        /// </summary>
        public Dictionary<string, ICollection<IDeviceParameter>> DeviceParameters
        {
            get
            {
                Dictionary<string, ICollection<IDeviceParameter>> parameters =
                    new Dictionary<string, ICollection<IDeviceParameter>>();
                if (_deviceParameters == null)
                {
                    return parameters;
                }

                foreach (var deviceTypeName in _deviceParameters.Keys)
                {
                    parameters.Add(deviceTypeName, _deviceParameters[deviceTypeName].Values);
                }

                return parameters;
            }
        }

        /// <summary>
        /// Groups the drivers by DeviceTypeName while keeping their input order, and the position
        /// within a group becomes the instance index. For example, drivers A(Gen), B(Meter), C(Gen)
        /// give Gen → [A, C] and Meter → [B], so C gets index 1.
        /// </summary>
        public Dictionary<string, List<DeviceDriverInfo>> SortDevicesAccordingToType(ICollection<DeviceDriverInfo> deviceDriverInfos)
        {
            Dictionary<string, List<DeviceDriverInfo>> sortedDevices = new Dictionary<string, List<DeviceDriverInfo>>();
            foreach (DeviceDriverInfo driverInfo in deviceDriverInfos)
            {
                if (!sortedDevices.ContainsKey(driverInfo.DeviceTypeName))
                {
                    sortedDevices[driverInfo.DeviceTypeName] = new List<DeviceDriverInfo>();
                }

                sortedDevices[driverInfo.DeviceTypeName].Add(driverInfo);
            }

            return sortedDevices;
        }

        public Dictionary<string, ICollection<IDeviceParameter>> GetDeviceParameters(
            DevicesCombination devicesCombination)
        {
            var sortedDevices = SortDevicesAccordingToType(devicesCombination.Devices.DevicesDriverInfo);

            Dictionary<string, ICollection<IDeviceParameter>> parameters =
                new Dictionary<string, ICollection<IDeviceParameter>>();
            foreach (DeviceDriverInfo driverInfo in devicesCombination.Devices.DevicesDriverInfo)
            {
                // The position within the type group rebuilds the same instance key that
                // SetDeviceParameters used when it stored this driver's parameters.
                int typeIndex = sortedDevices[driverInfo.DeviceTypeName].LastIndexOf(driverInfo);
                string key = GetDeviceTypeName(driverInfo.DeviceTypeName, typeIndex);
                // Instances that were never stored are left out rather than mapped to an empty
                // collection.
                if (_deviceParameters != null && _deviceParameters.ContainsKey(key))
                {
                    parameters.Add(key, _deviceParameters[key].Values);
                }
            }

            return parameters;
        }

        /// <summary>
        /// Returns null, not an empty collection, when the instance has no stored parameters.
        /// Callers such as GetDeviceParameter rely on that null check.
        /// </summary>
        public ICollection<IDeviceParameter> GetDeviceParameters(string deviceTypeDisplayName, int deviceTypeIndex = 0)
        {
            deviceTypeDisplayName = GetDeviceTypeName(deviceTypeDisplayName, deviceTypeIndex);
            if (_deviceParameters != null && _deviceParameters.ContainsKey(deviceTypeDisplayName))
            {
                return _deviceParameters[deviceTypeDisplayName].Values;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Index 0 gives the bare type name and other indices are appended as digits. For example,
        /// ("Gen", 0) gives "Gen" and ("Gen", 2) gives "Gen2".
        /// </summary>
        public static string GetDeviceTypeName(string deviceTypeName, int deviceTypeIndex)
        {
            return deviceTypeName + (deviceTypeIndex == 0 ? "" : deviceTypeIndex.ToString());
        }

        /// <summary>
        /// Linear search by Name that returns the first match, or null when either the instance or
        /// the name is missing.
        /// </summary>
        public IDeviceParameter GetDeviceParameter(string deviceTypeName, string parameterName, int deviceTypeIndex = 0)
        {
            ICollection<IDeviceParameter> parameters = GetDeviceParameters(deviceTypeName, deviceTypeIndex);
            if (parameters == null)
            {
                return null;
            }

            foreach (IDeviceParameter parameter in parameters)
            {
                if (parameter.Name == parameterName)
                {
                    return parameter;
                }
            }

            return null;
        }

        /// <summary>
        /// A null type name gives an empty list, while an unknown instance gives null. Unlike the
        /// overload without arguments, this one does not filter on visibility or read-only state.
        /// </summary>
        public List<IDeviceParameter> GetDeviceParametersNotSetToParam(string deviceTypeName, int deviceTypeIndex = 0)
        {
            List<IDeviceParameter> parameters = new List<IDeviceParameter>();
            if (deviceTypeName != null)
            {
                ICollection<IDeviceParameter> paramsByDeviceName = GetDeviceParameters(deviceTypeName, deviceTypeIndex);
                if (paramsByDeviceName == null)
                {
                    return null;
                }

                foreach (IDeviceParameter param in paramsByDeviceName)
                {
                    // The comparison is against the enum member's name, so only parameters whose
                    // text value is exactly that name are dropped. Those are the values deferred
                    // to frequency segments in GetUpdatedFrequencySegments.
                    if (param.ValueAsString != SpecialValuesEnum.Param.ToString())
                    {
                        parameters.Add(param);
                    }
                }
            }

            return parameters;
        }

        /// <summary>
        /// Covers every stored instance but only parameters that are visible and writable, so
        /// parameters hidden by the last SetDeviceParameters call are ignored.
        /// </summary>
        public ICollection<IDeviceParameter> GetDeviceParametersNotSetToParam()
        {
            ICollection<IDeviceParameter> parameters = new List<IDeviceParameter>();
            foreach (KeyValuePair<string, ICollection<IDeviceParameter>> pair in DeviceParameters)
            {
                foreach (IDeviceParameter param in pair.Value)
                {
                    if (param.IsVisible && !param.IsReadonly)
                    {
                        if (param.ValueAsString != SpecialValuesEnum.Param.ToString())
                        {
                            parameters.Add(param);
                        }
                    }
                }
            }

            return parameters;
        }

        public void SetDeviceParameters(DeviceDriverInfo[] deviceDriverInfos)
        {
            // update ranges for critical parameters
            for (int i = 0; i < deviceDriverInfos.Length; i++)
            {
                // This first pass runs over every driver before any IntersectRange call in the
                // per-device merge, so each critical range has seen all connected drivers before
                // it is intersected.
                foreach (KeyValuePair<string, IDeviceParameter> pair in deviceDriverInfos[i].DeviceParameters.Parameters)
                {
                    IDeviceParameter param = pair.Value;
                    if (param == null)
                    {
                        continue;
                    }

                    string paramName = param.Name;
                    if (CriticalMeasurementParameters.ContainsKey(paramName))
                    {
                        IDeviceParameterRange criticalParameter = CriticalMeasurementParameters[paramName];
                        if (criticalParameter != null)
                        {
                            criticalParameter.SynchronizeRange(param);
                        }
                    }
                }
            }

            var sortedDevices = SortDevicesAccordingToType(deviceDriverInfos);

            foreach (DeviceDriverInfo deviceDriverInfo in deviceDriverInfos)
            {
                // The index comes from the type grouping, so two drivers of the same type map to
                // keys such as "Gen" and "Gen1".
                SetDeviceParameters(deviceDriverInfo, sortedDevices[deviceDriverInfo.DeviceTypeName].IndexOf(deviceDriverInfo));
            }
        }

        /// <summary>
        /// Merges one driver's parameters into its instance entry and returns the parameters made
        /// visible. A null driver info changes nothing and returns an empty list.
        /// </summary>
        private List<IDeviceParameter> SetDeviceParameters(DeviceDriverInfo deviceDriverInfo, int deviceTypeIndex)
        {
            List<IDeviceParameter> changedParams = new List<IDeviceParameter>();

            if (deviceDriverInfo == null)
            {
                return changedParams;
            }

            if (_deviceParameters == null)
            {
                _deviceParameters = new Dictionary<string, Dictionary<string, IDeviceParameter>>();
            }

            string deviceTypeName = GetDeviceTypeName(deviceDriverInfo.DeviceTypeName, deviceTypeIndex); // setting parameters tracking
            if (!_deviceParameters.ContainsKey(deviceTypeName))
            {
                _deviceParameters.Add(deviceTypeName, new Dictionary<string, IDeviceParameter>());
            }

            // Every stored parameter is hidden first, so only those this driver still supplies
            // become visible again. Parameters the driver no longer has stay stored but hidden,
            // which keeps their values for a later driver that does have them.
            Dictionary<string, IDeviceParameter> savedParameters = _deviceParameters[deviceTypeName];
            foreach (var pair in savedParameters)
            {
                pair.Value.IsVisible = false;
            }

            foreach (KeyValuePair<string, IDeviceParameter> pair in deviceDriverInfo.DeviceParameters.Parameters)
            {
                IDeviceParameter parameter = pair.Value;

                // Read-only parameters are neither stored nor made visible.
                if (parameter == null || parameter.IsReadonly)
                {
                    continue;
                }

                string parameterName = parameter.Name;
                if (ParameterFilter(deviceDriverInfo.DeviceTypeName, parameter)) // driver does not have to have supported parameter
                {
                    continue;
                }

                try
                {
                    // co kdyz 2 zarizeni maji stejny parametr, ale jiny range, proto musime synchronizovat i takove parametry
                    if (CriticalMeasurementParameters.ContainsKey(parameterName))
                    {
                        // Critical parameters are narrowed against this driver's range and then
                        // skipped, so they never enter the per-device dictionary or the returned
                        // list.
                        CriticalMeasurementParameters[parameterName]?.IntersectRange(parameter); // it is setLog/lin setPoints/step parameter for example
                        continue;
                    }
                    else
                    {
                        // The driver's own parameter object replaces the stored one, and only the
                        // user's value is carried over from the stored copy.
                        IDeviceParameter outParam = parameter;
                        if (savedParameters.ContainsKey(parameterName))
                        {
                            try
                            {
                                // S parameters take a value chosen from the new driver's
                                // predefined list instead of the saved value.
                                if (outParam is SParameter) // S parametr reset if device type changes
                                {
                                    if (outParam.PredefinedValues == null || outParam.PredefinedValues.Length == 0)
                                    {
                                        outParam.ValueAsString = null;
                                    }
                                    else
                                    {
                                        // Keeps the first space-separated token of the current
                                        // value and picks the first predefined value that starts
                                        // with it. Failing that, the last value starting with
                                        // "S21" seen before a match, or else the first predefined
                                        // value. For example, current "S11 x" with ["S21 a", "S12
                                        // b"] ends as "S21 a".
                                        string prefix = outParam.ValueAsString.Split(' ')[0];
                                        outParam.ValueAsString = outParam.PredefinedValues[0];
                                        foreach (string predefinedVal in outParam.PredefinedValues)
                                        {
                                            if (predefinedVal.StartsWith(prefix))
                                            {
                                                outParam.ValueAsString = predefinedVal;
                                                break;
                                            }
                                            else
                                            {
                                                if (predefinedVal.StartsWith("S21"))
                                                {
                                                    outParam.ValueAsString = predefinedVal;
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // set the current value as actual value of user
                                    outParam.ValueAsString = savedParameters[parameterName].ValueAsString;
                                }
                            }
                            catch (Exception)
                            {
                                outParam.ValueAsString = null;
                            }

                            // The old entry is removed so that Add below does not throw for an
                            // existing key.
                            savedParameters.Remove(parameterName);
                        }

                        savedParameters.Add(parameterName, outParam);
                    }
                }
                catch (Exception e)
                {
                    // Wraps any other failure with the parameter name so the caller can tell which
                    // parameter broke the merge.
                    throw new Exception("Problem with parameter: " + parameterName + "\nSee manual 11.5. for solution." , e);
                }

                // Reads back from the dictionary so that the stored object is the one marked
                // visible and returned.
                parameter = savedParameters[parameterName];
                parameter.IsVisible = true;
                changedParams.Add(parameter);
            }

            return changedParams;
        }

        /// <summary>
        /// Exchanges the stored parameter sets of instance 0 and instance 1 of a type. Both keys
        /// must already exist, because the indexer read throws KeyNotFoundException otherwise.
        /// </summary>
        public void SwapDriverInstances(string deviceTypeName)
        {
            string instance0 = GetDeviceTypeName(deviceTypeName, 0);
            string instance1 = GetDeviceTypeName(deviceTypeName, 1);
            Dictionary<string, IDeviceParameter> tempDeviceParameters = _deviceParameters[instance0];
            _deviceParameters[instance0] = _deviceParameters[instance1];
            _deviceParameters[instance1] = tempDeviceParameters;
        }

        /// <summary>
        /// Removing the listener before adding it keeps it from being subscribed twice when this is
        /// called repeatedly.
        /// </summary>
        public void AddLockChangedListener(DataChangedHandler<bool> listener)
        {
            LockChanged -= listener;
            LockChanged += listener;
        }

        public void RemoveLockChangedListener(DataChangedHandler<bool> listener)
        {
            LockChanged -= listener;
        }

        public event DataChangedHandler<object> SettingsChanged;
        public event DataChangedHandler<bool>   LockChanged;

        public void FireSettingChanged(object setting)
        {
            SettingsChanged?.Invoke(setting);
        }

        /// <summary>
        /// The event is raised with the requested value before the advanced mode override, so
        /// listeners can see true even when the settings end up unlocked.
        /// </summary>
        public virtual void SetLock(bool enabled, bool force)
        {
            LockChanged?.Invoke(enabled);

            // Advanced mode always unlocks everything, whatever was requested.
            if (IsAdvancedMode)
            {
                enabled = false;
            }

            _isLocked = enabled;

            foreach (var pair in CriticalMeasurementParameters)
            {
                if (pair.Value != null)
                {
                    pair.Value.IsLocked = enabled;
                }
            }

            // Locks every stored parameter, including those currently hidden.
            foreach (var deviceParameters in DeviceParameters)
            {
                foreach (IDeviceParameter deviceParam in deviceParameters.Value)
                {
                    deviceParam.IsLocked = enabled;
                }
            }
        }

        /// <summary>
        /// Helper for subclasses that applies the same lock flag to each factor entry.
        /// </summary>
        protected static void SetLock(List<FactorData> factorDataList, bool enabled)
        {
            foreach (FactorData factorData in factorDataList)
            {
                factorData.IsLocked = enabled;
            }
        }

        /// <summary>
        /// Returning true makes SetDeviceParameters skip the parameter entirely. The base keeps
        /// every parameter.
        /// </summary>
        protected virtual bool ParameterFilter(string deviceDisplayName, IDeviceParameter param)
        {
            return false;
        }

        /// <summary>
        /// Builds a new segment list in which each segment holds exactly the visible device
        /// parameters whose value is the deferred marker. Parameters a segment already had keep
        /// their values, and new ones start with a null value. The input segments are cloned and
        /// not changed here.
        /// </summary>
        protected virtual FrequencySegments GetUpdatedFrequencySegments(FrequencySegments frequencySegments, DevicesCombination instruments,
            DevicesSetup devicesSetup = null)
        {
            FrequencySegments newFrequencySegments = new FrequencySegments();

            // A null input gives an empty, unnamed list.
            if (frequencySegments == null)
            {
                return newFrequencySegments;
            }

            newFrequencySegments.Name = frequencySegments.Name;

            // Without an instrument combination, all stored instances are used. Otherwise only the
            // instances of that combination are used.
            Dictionary<string, ICollection<IDeviceParameter>> parameters = instruments == null
                ? DeviceParameters
                : GetDeviceParameters(instruments);
            Dictionary<string, IDeviceParameter> uniqueParameters = new Dictionary<string, IDeviceParameter>();

            // copy parameters and add segment specific information
            foreach (var pair in parameters)
            {
                foreach (IDeviceParameter param in pair.Value)
                {
                    // The copy is tagged with the instance index taken from the key and, when both
                    // a combination and a setup are given, with the setup position name.
                    IDeviceParameter segmentParam = (IDeviceParameter)param.GetCopy(false);
                    segmentParam.DeviceTypeIndex = DevicesCombination.GetDeviceTypeIndex(pair.Key);

                    if (instruments != null && devicesSetup != null)
                    {
                        segmentParam.DevicesSetupPositionName =
                            devicesSetup.GetEntryNameForDeviceIndex(instruments.GetDeviceIndex(pair.Key));
                    }

                    // Only visible parameters set to the deferred marker become per-segment
                    // parameters. Everything else is dropped after being copied.
                    if (!param.IsVisible ||
                        param.ValueAsString != SpecialValuesEnum.Param.ToString())
                    {
                        continue;
                    }

                    segmentParam.ValueAsString = null;
                    // The copy's value is cleared so that new segment entries start empty. Ids
                    // must be unique across all instances, since Dictionary.Add throws on a
                    // repeated key.
                    uniqueParameters.Add(segmentParam.Id, segmentParam);
                }
            }

            foreach (FrequencySegment segment in frequencySegments)
            {
                // The original segment is cloned so that changing visibility and parameters does
                // not touch the input list.
                FrequencySegment newFrequencySegment = ObjectUtils.Clone(segment);
                newFrequencySegments.Add(newFrequencySegment);

                if (newFrequencySegment.Parameters == null)
                {
                    newFrequencySegment.Parameters = new List<IDeviceParameter>();
                }

                Dictionary<string, IDeviceParameter> frequencySegmentsParameterIds =
                    newFrequencySegment.GetParameterIdsDictionary();

                // Existing segment parameters are hidden first, so ones no longer deferred stay in
                // the segment, keeping their values, but are not shown.
                foreach (KeyValuePair<string, IDeviceParameter> idToParamInSegmentsParameters in frequencySegmentsParameterIds)
                {
                    idToParamInSegmentsParameters.Value.IsVisible = false;
                }

                foreach (KeyValuePair<string, IDeviceParameter> segmentParameter in uniqueParameters)
                {
                    IDeviceParameter param;
                    // A parameter that already exists is reused so its per-segment value survives.
                    // A missing one is added as a fresh copy with a null value.
                    if (frequencySegmentsParameterIds.ContainsKey(segmentParameter.Key))
                    {
                        param = frequencySegmentsParameterIds[segmentParameter.Key];
                    }
                    else
                    {
                        param = (IDeviceParameter)segmentParameter.Value.GetCopy(false);
                        newFrequencySegment.Parameters.Add(param);
                    }

                    param.IsVisible = true;
                }
            }

            // The lock state is copied from the input list, because the new list is built from
            // scratch.
            newFrequencySegments.IsLocked = frequencySegments.IsLocked;

            return newFrequencySegments;
        }
    }
}
