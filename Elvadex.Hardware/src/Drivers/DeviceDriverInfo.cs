using Elvadex.Hardware.Comunication;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Common.IO;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers
{
    /// <summary>
    /// Serializable copy of the settings of a device driver.
    /// </summary>
    [Serializable, DataContract]
    public class DeviceDriverInfo
    {
        public DeviceDriverInfo(DeviceDriver deviceDriver)
        {
            // With a null driver nothing is copied and every setting keeps its default.
            if (deviceDriver != null)
            {
                this.DriverInstance = deviceDriver;
                DeviceTypeName = deviceDriver.DeviceTypeName;
                DeviceType = new WType(deviceDriver.DeviceType);
                Manufacturer = deviceDriver.Manufacturer;
                Models = (StringParameter)deviceDriver.Models;
                DriverVersion = deviceDriver.Version;
                // Interface is copied only when the driver has one, so a missing interface stays
                // null rather than being replaced.
                if (deviceDriver.Interface != null)
                {
                    Interface = deviceDriver.Interface;
                }
                if (deviceDriver.DeviceInfo != null)
                {
                    SerialNumber = deviceDriver.DeviceInfo.SerialNo;
                }
                Slot = deviceDriver.Slot;
                DaltalixVersion = deviceDriver.DaltalixVersion;
                DeviceParameters = deviceDriver.DeviceParameters;
                SpecialParameters = deviceDriver.SpecialParameters;
                // The backing field is set directly; going through the setter would write the
                // segments straight back into the same driver.
                this._frequencySegments = deviceDriver.FrequencySegments;
                Address = deviceDriver.Address;
                ServerAddress = deviceDriver.ServerAddress;
            }
        }

        /// <summary>
        /// Reference to the actual driver if it is mounted
        /// </summary>
        public DeviceDriver DriverInstance { get; private set; }

        /// <summary>
        /// Build a reflective copy of the settings provided so that power
        /// options can be set without loading the driver
        /// </summary>
        public DeviceInfo GetDeviceInfo()
        {
            // Built only from the saved settings, so it works when DriverInstance is null and no
            // driver is loaded.
            DeviceInfo di = new DeviceInfo();
            di.Manufacturer = Manufacturer;
            di.Model = Models?.ValueAsString;
            di.Slot = Slot?.ValueAsString;
            di.SerialNo = SerialNumber;
            di.ServerAddress = ServerAddress?.ValueAsString;
            di.Address = Address?.ValueAsString;
            if (Interface != null)
            {
                // Left at its default when no interface was saved.
                di.Interface = Interface.Magnitude.Value;
            }
            return di;
        }

        #region Properties

        /// <summary>
        /// Gain info about a device
        /// </summary>
        [DataMember]
        public string DeviceTypeName { get; set; }

        /// <summary>
        /// Gain info about a device
        /// </summary>
        [DataMember]
        public WType DeviceType { get; set; }

        /// <summary>
        /// Gain info about a device
        /// </summary>
        [DataMember]
        public string Manufacturer { get; set; }

        /// <summary>
        /// Gain info about a device
        /// </summary>
        [DataMember]
        public StringParameter Models { get; set; }

        /// <summary>
        /// Gain info about a device
        /// </summary>
        [DataMember]
        public string SerialNumber { get; set; }

        /// <summary>
        /// The interface it's connected to
        /// </summary>
        [DataMember]
        public EnumParameter<Interfaces> Interface { get; set; }

        /// <summary>
        /// information about the slot device (not the slot)
        /// </summary>
        [DataMember]
        public IDeviceParameter Slot { get; set; }

        /// <summary>
        /// information about the mounting address
        /// </summary>
        [DataMember]
        public IDeviceParameter Address { get; set; }

        /// <summary>
        /// Gain info about a device
        /// </summary>
        [DataMember]
        public IDeviceParameter ServerAddress { get; set; }

        /// <summary>
        /// The driver version
        /// </summary>
        [DataMember]
        public float DriverVersion { get; set; }

        /// <summary>
        /// The Daltalix version of the driver
        /// </summary>
        [DataMember(EmitDefaultValue=false)]
        public DeviceDriver.DALTALIX_VERSION DaltalixVersion { get; set; }

        /// <summary>
        /// The driver build - no longer used but maintained for backwards compatibility
        /// </summary>
        [DataMember, Obsolete]
        public int DriverBuild { get; set; }

        /// <summary>
        /// parameters that the device needs to know about
        /// </summary>
        [DataMember]
        public DeviceParameters DeviceParameters { get; set; }

        /// <summary>
        /// special parameters used by the driver
        /// </summary>
        [DataMember]
        public List<IDeviceParameter> SpecialParameters { get; set; }

        /// <summary>
        /// Get the name of the device
        /// </summary>
        /// <returns>Manufacturer + ' ' + Model</returns>
        public override string ToString()
        {
            return Manufacturer + ' ' + Models?.ValueAsString;
        }

        /// <summary>
        /// The backing field, not the property, carries DataMember, so the segments are saved and
        /// restored without the getter being involved.
        /// </summary>
        [DataMember]
        private List<FrequencySegment> _frequencySegments;

        public List<FrequencySegment> FrequencySegments
        {
            get
            {
                // When a driver is mounted the value comes from it, so the backing field is
                // refreshed on every read and the serialized list follows the driver's current
                // segments; otherwise the saved segments are kept.
                if (DriverInstance != null)
                {
                    _frequencySegments = DriverInstance.FrequencySegments;
                }
                return _frequencySegments;
            }
            set
            {
                _frequencySegments = value;
                if (DriverInstance != null)
                {
                    DriverInstance.FrequencySegments = _frequencySegments;
                }
            }
        }

        #endregion Properties

        /// <summary>
        /// Sync with the latest driver, normally in case an update has occured
        /// </summary>
        /// <param name="driver">The driver to take over the settings</param>
        public void SynchronizeWithDriver(DeviceDriver driver)
        {
            // Assigned before the null check, so passing null detaches any earlier driver and
            // leaves all saved settings as they are.
            this.DriverInstance = driver;
            if (driver != null)
            {
                Synchronize(this.DeviceParameters, driver.DeviceParameters);
                Synchronize(this.SpecialParameters, driver.SpecialParameters);
                // After the values are copied, the saved list is replaced by the driver's own
                // objects, so later edits act on the live driver.
                this.SpecialParameters = driver.SpecialParameters;
                // The backing field is read directly because DriverInstance has just been set, and
                // the property getter would overwrite the saved segments with the driver's own
                // before handing them over.
                driver.FrequencySegments = _frequencySegments;
                // Each connection setting is pushed to the driver only when both sides have it;
                // otherwise the driver keeps its default.
                if (driver.Interface != null && this.Interface != null)
                {
                    driver.Interface.Magnitude.Value = Interface.Magnitude.Value;
                }
                if (driver.Address != null && this.Address != null)
                {
                    driver.Address.ValueAsString = this.Address.ValueAsString;
                }
                if (driver.ServerAddress != null && this.ServerAddress != null)
                {
                    driver.ServerAddress.ValueAsString = this.ServerAddress.ValueAsString;
                }
                if (driver.Slot != null && this.Slot != null)
                {
                    driver.Slot.ValueAsString = this.Slot.ValueAsString;
                }
                // The saved connection settings are then replaced by the driver's objects, which
                // now hold the copied values, so both stay in step.
                this.Interface = driver.Interface;
                this.Slot = driver.Slot;
                this.Address = driver.Address;
                this.ServerAddress = driver.ServerAddress;
                if (driver.DeviceInfo != null)
                {
                    this.SerialNumber = driver.DeviceInfo.SerialNo;
                }
            }
        }

        /// <summary>
        /// Take the values of the old parameters into the matching new parameters
        /// and replace the matching old parameters with the updated new ones
        /// </summary>
        /// <param name="oldParameters">Collection to modify so that it matches the new parameters</param>
        /// <param name="newParameters">The new collection of parameters</param>
        private static void Synchronize(DeviceParameters oldParameters, DeviceParameters newParameters)
        {
            List<IDeviceParameter> toRemove = new List<IDeviceParameter>();

            foreach (KeyValuePair<string, IDeviceParameter> kvp in oldParameters.Parameters)
            {
                // Only names present in both collections are merged; old-only parameters stay, and
                // new-only ones are not added here.
                if (newParameters.Parameters.ContainsKey(kvp.Key))
                {
                    IDeviceParameter updatedParameter = kvp.Value;
                    IDeviceParameter prototypeParameter = newParameters.Parameters[kvp.Key];

                    //deal with the field probe specs as a special case
                    //to preserve its value - this is likely to change with upgrade
                    try
                    {
                        FieldProbeSpecsValueParameter prototypeFPField = prototypeParameter as FieldProbeSpecsValueParameter;
                        FieldProbeSpecsValueParameter updatedFPfield = updatedParameter as FieldProbeSpecsValueParameter;
                        if (prototypeFPField != null && updatedFPfield != null)
                        {
                            // Field probe specs keep only their magnitude value; their range is
                            // left as the new driver defines it.
                            prototypeFPField.Magnitude.Value = updatedFPfield.Magnitude.Value;
                        }
                        else
                        {
                            // The range is copied before the value so the saved value is applied
                            // against the saved range rather than the new driver's default range.
                            prototypeParameter.RangeString = updatedParameter.RangeString;
                            prototypeParameter.ValueAsString = updatedParameter.ValueAsString;
                        }
                        // Reached only if copying succeeded, so a parameter that failed keeps its
                        // old object in the saved collection.
                        toRemove.Add(prototypeParameter);
                    }
                    catch (Exception e)
                    {
                        // The message shows both ranges, the new one first, so a range change
                        // between driver versions can be spotted.
                        string msg = String.Format("{0}  parameter sync problem: {1} value {2}. Ranges: {3} -> {4}",
                            newParameters.DeviceType, kvp.Key, kvp.Value.ValueAsString,
                            prototypeParameter.RangeString, updatedParameter.RangeString);
                        ApplicationMessageHandler.ShowError(msg);
                        Log.Error(msg, e);
                    }
                }
            }
            // Replacement is done after the loop because changing oldParameters.Parameters while
            // enumerating it would throw.
            foreach (IDeviceParameter p in toRemove)
            {
                oldParameters.Remove(p.Name);
                oldParameters.Add(p);
            }
        }

        private static void Synchronize(List<IDeviceParameter> oldParameters, List<IDeviceParameter> newParameters)
        {
            Dictionary<string, IDeviceParameter> lookup = new Dictionary<string, IDeviceParameter>();
            foreach (IDeviceParameter p in newParameters)
            {
                // Dictionary.Add throws on a repeated name, so newParameters must have unique
                // names.
                lookup.Add(p.Name, p);
            }
            foreach (IDeviceParameter p in oldParameters)
            {
                if (lookup.ContainsKey(p.Name))
                {
                    IDeviceParameter np = lookup[p.Name];
                    try
                    {
                        // Events are turned off so copying a saved value raises no change
                        // notifications on the new parameter.
                        np.EventsEnabled = false;
                        np.ValueAsString = p.ValueAsString;
                    }
                    catch
                    {
                        // The new parameter keeps its own default when the saved value is
                        // rejected; the merge goes on with the rest.
                        ApplicationMessageHandler.ShowError(p.Name + " doesn't support value " + p.ValueAsString);
                    }
                    finally
                    {
                        // Re-enabled in finally so a rejected value never leaves the parameter
                        // silent.
                        np.EventsEnabled = true;
                    }
                }
            }
        }
    }
}
