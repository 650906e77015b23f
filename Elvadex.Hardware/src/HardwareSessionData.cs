/*
 * Remembers each device driver's interface and address settings between sessions, keyed by the
 * driver's manufacturer and model. StoreDriverData copies a driver's current values into an entry,
 * creating the entry on first use, and LoadDriverData copies them back into a driver. The static
 * Load reads the whole dictionary from a data contract file, or writes a new empty file when none
 * exists. Save writes the same state back through ObjectUtils.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Elvadex.Common;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware
{
    [Serializable]
    [DataContract]
    public class HardwareSessionData
    {
        /// <summary>
        /// This dictionary is the only serialized state. Keys come from GetDeviceKey, so two
        /// drivers with the same manufacturer and model share one entry.
        /// </summary>
        [DataMember]
        private Dictionary<String, DeviceProperties> _devicePropertiesDict;

        #region Construction

        public HardwareSessionData()
        {
            _devicePropertiesDict = new Dictionary<string, DeviceProperties>();
        }
        #endregion

        #region Public methods

        public DeviceProperties GetDeviceProperties(DeviceDriver driver)
        {
            String key = GetDeviceKey(driver);
            // Returns null instead of throwing when no entry exists for this driver's key.
            if (_devicePropertiesDict.ContainsKey(key))
            {
                return _devicePropertiesDict[key];
            }
            return null;
        }

        public void StoreDriverData(DeviceDriver driver)
        {
            DeviceProperties dp;

            dp = GetDeviceProperties(driver);
            // The first store for a key creates and adds the entry, so later calls update that
            // same object in place.
            if (dp == null)
            {
                dp = new DeviceProperties();
                _devicePropertiesDict.Add(GetDeviceKey(driver), dp);
            }
            // The entry is still added when Interface or Address is null, and its strings then
            // keep their previous values.
            if (driver.Interface != null && driver.Address != null)
            {
                dp.DeviceInterface = driver.Interface.ValueAsString;
                dp.InterfaceAddres = driver.Address.ValueAsString;
            }
        }

        public void LoadDriverData(DeviceDriver driver)
        {
            DeviceProperties dp;

            dp = GetDeviceProperties(driver);
            // With no stored entry, the driver keeps its current settings.
            if (dp != null)
            {
                if (driver.Interface != null && driver.Address != null)
                {
                    driver.Interface.ValueAsString = dp.DeviceInterface;
                    driver.Address.ValueAsString = dp.InterfaceAddres;
                }
            }
        }

        private static String GetDeviceKey(DeviceDriver driver)
        {
            // For example, manufacturer "M" with model value "X" gives the key "M;X".
            return driver.Manufacturer + ";" + driver.Models.ValueAsString;
        }

        #endregion

        #region Static members
        public static HardwareSessionData Load(string file)
        {
            HardwareSessionData hwd = new HardwareSessionData();
            // Any exception from reading or writing is swallowed, and hwd then stays the empty
            // instance created above.
            try
            {
                if (File.Exists(file))
                {
                    hwd = ObjectUtils.LoadDataContract<HardwareSessionData>(file);
                }
                else
                {
                    hwd.Save(file);
                }
            }
            catch (Exception)
            {

            }
            return hwd;
        }

        public void Save(String file)
        {
            ObjectUtils.SaveDataContract(this, file);
        }
        #endregion
    }
    #region Helper classes
    [Serializable]
    [DataContract]
    public class DeviceProperties
    {
        #region Private members
        [DataMember]
        private String _deviceInterface;
        [DataMember]
        private String _interfaceAddres;
        #endregion

        #region Construction
        public DeviceProperties()
        {

        }
        #endregion

        #region Public properties
        public String DeviceInterface { get => _deviceInterface; set => _deviceInterface = value; }
        public String InterfaceAddres { get => _interfaceAddres; set => _interfaceAddres = value; }
        #endregion
    }
    #endregion
}
