using Elvadex.Hardware;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter.Base;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace Elvadex.MeasurementLogic.Devices
{
    [DataContract]
    public class DevicesCombination
    {
        /// <summary>
        /// Only this info container is serialized. The driver instances are not stored and must be
        /// rebuilt from it by Init after loading.
        /// </summary>
        [DataMember]
        DeviceInfoContainer _devices;

        /// <summary>
        /// Not a data member, so this is null after deserialization until Init runs.
        /// GetDriverInstance and SwapDriverInstances check for null; most other members do not.
        /// </summary>
        DeviceDriver[] _deviceDrivers;

        /// <summary>
        /// Check if the drivers in the list are drivers for the given Daltalix version
        /// </summary>
        /// <param name="drivers">List of drivers</param>
        /// <param name="version">Required Daltalix version</param>
        /// <exception cref="ArgumentException">Thrown if the driver is not a driver for the given version</exception>
        public static void CheckDaltalixVersion(List<DeviceDriver> drivers, DeviceDriver.DALTALIX_VERSION version)
        {
            // The first driver with a different version throws, naming its model. An empty list
            // passes without error.
            foreach (DeviceDriver d in drivers)
                if (d.DaltalixVersion != version) throw new ArgumentException("This measurement works only with " + version.ToString() + " drivers version.\n" + d.Models.ValueAsString + " is not " + version.ToString() + " driver.");
        }

        /// <summary>
        /// Initializes new instance of DevicesCombination
        /// </summary>
        /// <param name="deviceDrivers">Device drivers array</param>
        public DevicesCombination(DeviceDriver[] deviceDrivers)
        {
            DeviceDrivers = deviceDrivers;
        }

        /// <summary>
        /// Creates a new driver from the driver pool
        /// and replaces the driver of the same device type with the new one.
        /// </summary>
        /// <param name="deviceDriverInfo">Device driver info</param>
        /// <returns>The driver which is replaced in the combination</returns>
        public DeviceDriver ReplaceDevice(DeviceDriverInfo deviceDriverInfo)
        {
            // The slot is chosen by the type recorded in the driver info, which may differ from
            // the created driver's own DeviceType.
            DeviceDriver driver = (DeviceDriver)DeviceDriverPool.Instance.CreateDriverInstance(deviceDriverInfo);
            return ReplaceDevice(driver, deviceDriverInfo.DeviceType.Type);
        }

        /// <summary>
        /// Tries to replace device with the new driver in the combination. Where the device type is not therein, no device is replaced.
        /// </summary>
        /// <param name="driver">Driver of the device</param>
        /// <param name="deviceType">Device type</param>
        /// <returns>The driver which is replaced in the combination.</returns>
        public DeviceDriver ReplaceDevice(DeviceDriver driver, Type deviceType = null)
        {
            // With no explicit type, the new driver's own type decides which slot it takes.
            if (deviceType == null)
            {
                deviceType = driver.DeviceType;
            }
            int i = 0;
            while (i < _deviceDrivers.Length)
            {
                // Only the first driver of the matching type is replaced, and types must be
                // exactly equal; a subclass of deviceType does not match.
                if (_deviceDrivers[i].DeviceType == deviceType)
                {
                    DeviceDriver oldDriver = _deviceDrivers[i];
                    // The new driver takes over the old driver's server address so the swapped
                    // device is reached the same way. Interface and Address are copied only when
                    // both drivers expose them, since some driver kinds have neither.
                    driver.ServerAddress.ValueAsString = oldDriver.ServerAddress.ValueAsString;
                    if (driver.Interface != null && oldDriver.Interface != null)
                    {
                        driver.Interface.ValueAsString = oldDriver.Interface.ValueAsString;
                    }
                    if (driver.Address != null && oldDriver.Address != null)
                    {
                        driver.Address.ValueAsString = oldDriver.Address.ValueAsString;
                    }
                    _deviceDrivers[i] = driver;
                    // Assigning through the property, rather than only writing the slot,
                    // regenerates _devices so its entry matches the new driver.
                    DeviceDrivers = _deviceDrivers;
                    return driver;
                }
                i++;
            }
            // When no driver of that type is present, the new driver is not added and the
            // combination is left unchanged.
            return null;
        }

        /// <summary>
        /// Gets and sets the device drivers
        /// </summary>
        public DeviceDriver[] DeviceDrivers
        {
            get
            {
                return _deviceDrivers;
            }
            set
            {
                _deviceDrivers = value;
                // Rebuilding the info container on every assignment keeps _devices and
                // _deviceDrivers index-aligned. GetDriver and SwapDriverInstances rely on the same
                // position in both arrays meaning the same device.
                _devices = new DeviceInfoContainer(value);
            }
        }

        /// <summary>
        /// Gets device driver from driver info. Null if no driver available.
        /// </summary>
        /// <param name="driverInfo">Driver info</param>
        /// <returns>Driver. Null if driver not found in the combination.</returns>
        public DeviceDriver GetDriver(DeviceDriverInfo driverInfo)
        {
            // Lookup is by == on the info entries, and the driver at the same index is returned
            // because both arrays are kept aligned.
            for (int i = 0; i < _devices.DevicesDriverInfo.Length; i++)
                if (_devices.DevicesDriverInfo[i] == driverInfo)
                    return _deviceDrivers[i];
            return null;
        }

        /// <summary>
        /// Besides GetDeviceIndex, returns device index within this type of device. E.g. ReceiverLF0, ReceiverLF1, etc.
        /// </summary>
        /// <param name="deviceDriver">Device driver</param>
        /// <returns>Device index</returns>
        public int GetDeviceTypeIndex(DeviceDriver deviceDriver)
        {
            // This counts drivers of the same type up to and including the given one, giving a
            // zero-based index within that type. For example, with types [X, Y, X], the second X
            // gives 1. If the driver is not in the array, the result is the count of that type
            // minus one, or -1 when none exist.
            int j = -1;

            DeviceDriver[] drivers = _deviceDrivers;
            for (int k = 0; k < drivers.Length; k++)
            {
                DeviceDriver t = drivers[k];
                if (t.DeviceType == deviceDriver.DeviceType) j++;
                if (t == deviceDriver) return j;
            }

            return j;
        }

        /// <summary>
        /// Gets device type index from type name
        /// </summary>
        /// <param name="deviceTypeName">Device type name</param>
        /// <returns>Index of the device type name</returns>
        public static int GetDeviceTypeIndex(string deviceTypeName)
        {
            // Only digits at the very end count, so "ReceiverLF1" gives 1 and a name with no
            // trailing number gives 0. A digit run too large for int makes int.Parse throw
            // OverflowException.
            Match m = Regex.Match(deviceTypeName, @"[0-9]+$");
            if (m.Success)
                return int.Parse(m.Value);
            return 0;
        }

        /// <summary>
        /// Gets the index of device
        /// </summary>
        /// <param name="deviceTypeName">Indexed device type name</param>
        /// <returns>Device index</returns>
        public int GetDeviceIndex(string deviceTypeName)
        {
            // This finds the array position of the typeindex-th driver whose type name is a prefix
            // of deviceTypeName. For example, with [Gen, ReceiverLF, ReceiverLF] and
            // "ReceiverLF1", k reaches 1 at position 2, which is returned.
            int typeindex = GetDeviceTypeIndex(deviceTypeName);
            int k = -1, i = -1;
            for (int j = 0; j < _deviceDrivers.Length; j++)
            {
                DeviceDriver t = _deviceDrivers[j];
                i++;
                if (deviceTypeName.StartsWith(t.DeviceTypeName))
                    k++;
                if (k == typeindex)
                    return i;
            }
            // If the wanted occurrence is never reached, this returns the last position, or -1 for
            // an empty array, rather than a not-found marker.
            return i;
        }

        /// <summary>
        /// Gets device model from device type name
        /// </summary>
        /// <param name="deviceDisplayName">Device type name</param>
        /// <returns>Model of the device with the same type name</returns>
        public string GetDeviceModel(string deviceDisplayName)
        {
            for (int j = 0; j < DeviceDrivers.Length; j++)
            {
                DeviceDriver d = DeviceDrivers[j];
                // Null slots are skipped, and the first driver whose type name matches exactly
                // supplies the model.
                if (d != null && d.DeviceTypeName == deviceDisplayName) return d.Models.ValueAsString;
            }
            return null;
        }

        /// <summary>
        /// Gets device info
        /// </summary>
        public DeviceInfoContainer Devices => _devices;

        /// <summary>
        /// Checks if there are any dummy devices in the combination.
        /// </summary>
        /// <value>Dummy driver if there is a dummy in the combination, otherwise null.</value>
        public IDummyDriver IsDummy
        {
            get
            {
                // Only the spectrum analyzer and the network analyzer are inspected, with the
                // spectrum analyzer taking precedence. A dummy of any other kind is not reported.
                DeviceDriver d = GetSpectrumAnalyzerSFDriver(false);
                if (!(d is IDummyDriver))
                {
                    NetworkAnalyzerDriver d1 = GetNetworkAnalyzerDriver(false);
                    if (d1 is IDummyDriver)
                        return (IDummyDriver)d1;
                    return null;
                }
                else
                    return (IDummyDriver)d;
            }
        }

        /// <summary>
        /// Checks if all devices are in demo mode.
        /// </summary>
        /// <value>True if all devices are in demo mode, otherwise false.</value>
        public bool IsDemo
        {
            get
            {
                bool demo = true;
                for (int i = 0; i < _deviceDrivers.Length; i++)
                {
                    DeviceDriver d = _deviceDrivers[i];
                    // Manual devices and probe positioners do not affect demo status. An empty
                    // combination, or one made only of such devices, counts as demo.
                    if (d.Manual || d is ProbePositionerDriver) continue;
                    // A single non-demo device makes the whole combination non-demo.
                    demo &= d.Demo;
                }
                return demo;
            }
        }

        /// <summary>
        /// Initializes Combination. Creates driver instances.
        /// </summary>
        /// <param name="deviceDriverPool">Pool of device drivers</param>
        public void Init(DeviceDriverPool deviceDriverPool)
        {
            // Without a pool or deserialized info there is nothing to build from, so the existing
            // drivers are kept as they are.
            if (deviceDriverPool == null || _devices == null) return;
            DeviceDriver[] drivers = new DeviceDriver[_devices.DevicesDriverInfo.Length];
            // i and j always advance together, so each driver sits at the same index as its info
            // entry.
            for (int i = 0, j = 0; i < _devices.DevicesDriverInfo.Length; i++)
            {
                DeviceDriverInfo d = _devices.DevicesDriverInfo[i];
                DeviceDriver dr = (DeviceDriver)deviceDriverPool.CreateDriverInstance(d);
                // Each rebuilt driver gets the device settings saved in its info entry, so
                // connection data survives a save and load.
                dr.DeviceInfo = d.GetDeviceInfo();
                drivers[j++] = dr;
            }
            // The field is set directly, bypassing the DeviceDrivers setter, so the deserialized
            // _devices is kept rather than regenerated.
            _deviceDrivers = drivers;
        }

        /// <summary>
        /// Gets Antenna Positioner from device drivers.
        /// </summary>
        /// <param name="throwExceptionIfNull">Indicates if method should throw exception if Antenna Positioner is null</param>
        /// <returns>Antenna Positioner</returns>
        ///<exception cref="ArgumentException">Thrown if Antenna Positioner driver is not found.</exception>
        public AntennaPositionerDriver GetAntennaPositionerDriver(bool throwExceptionIfNull)
        {
            AntennaPositionerDriver g = GetDriverInstance<AntennaPositionerDriver>();
            // Each Get...Driver accessor returns the first driver of its kind via
            // GetDriverInstance. It returns null when none is found, or throws when the caller
            // asks for the device to be required.
            if (g == null && throwExceptionIfNull) throw new ArgumentException("Antenna positioner must be set to perform the measurement.");
            return g;
        }

        /// <summary>
        /// Gets Probe Positioner from device drivers.
        /// </summary>
        /// <param name="throwExceptionIfNull">Indicates if method should throw exception if Probe Positioner is null</param>
        /// <returns>Probe Positioner</returns>
        ///<exception cref="ArgumentException">Thrown if Probe Positioner driver is not found.</exception>
        public ProbePositionerDriver GetProbePositionerDriver(bool throwExceptionIfNull)
        {
            ProbePositionerDriver g = GetDriverInstance<ProbePositionerDriver>();
            if (g == null && throwExceptionIfNull) throw new ArgumentException("Probe positioner must be set to perform the measurement.");
            return g;
        }

        ///<summary>
        /// Gets Mast Positioner from device drivers.
        /// </summary>
        /// <param name="throwExceptionIfNull">Indicates if method should throw exception if Mast Positioner is null</param>
        /// <returns>Mast Positioner</returns>
        ///<exception cref="ArgumentException">Thrown if Mast Positioner driver is not found.</exception>
        public AntennaMastDriver GetAntennaMastDriver(bool throwExceptionIfNull)
        {
            AntennaMastDriver g = GetDriverInstance<AntennaMastDriver>();
            if (g == null && throwExceptionIfNull) throw new ArgumentException("Mast must be set to perform height scan measurement.");
            return g;
        }

        /// <summary>
        /// Gets Antenna Turntable from device drivers.
        /// </summary>
        /// <param name="throwExceptionIfNull">Indicates if method should throw exception if Antenna Turntable is null</param>
        /// <returns>Antenna Turntable Driver</returns>
        /// <exception cref="ArgumentException">Thrown if Antenna Turntable driver is not found.</exception>
        public AntennaTurntableDriver GetAntennaTurntableDriver(bool throwExceptionIfNull)
        {
            AntennaTurntableDriver g = GetDriverInstance<AntennaTurntableDriver>();
            if (g == null && throwExceptionIfNull) throw new ArgumentException("Turntable must be set to perform measurement.");
            return g;
        }

        /// <summary>
        /// Gets Synthesizer from device drivers.
        /// </summary>
        /// <param name="throwExceptionIfNull">Indicates if method should throw exception if Synthesizer is null</param>
        /// <returns>Synthesizer Driver</returns>
        /// <exception cref="ArgumentException">Thrown if Synthesizer driver is not found.</exception>
        public ISingleFrequencySignalGeneratorDriver GetSingleFrequencySignalGeneratorDriver(bool throwExceptionIfNull)
        {
            ISingleFrequencySignalGeneratorDriver g = GetDriverInstance<ISingleFrequencySignalGeneratorDriver>();
            if (g == null && throwExceptionIfNull) throw new ArgumentException("Signal generator must be set to perform frequency sweep.");
            return g;
        }

        /// <summary>
        /// Gets Broadband signal generator from device drivers.
        /// </summary>
        /// <param name="throwExceptionIfNull">Indicates if method should throw exception if Broadband signal generator is null</param>
        /// <returns>Broadband signal generator Driver</returns>
        /// <exception cref="ArgumentException">Thrown if Broadband signal generator driver is not found.</exception>
        public BroadbandSignalGeneratorDriver GetBroadbandSignalGeneratorDriver(bool throwExceptionIfNull)
        {
            BroadbandSignalGeneratorDriver g = GetDriverInstance<BroadbandSignalGeneratorDriver>();
            if (g == null && throwExceptionIfNull) throw new ArgumentException("Broadband signal generator not set.");
            return g;
        }

        /// <summary>
        /// Gets comb signal generator.
        /// </summary>
        /// <param name="throwExceptionIfNull">Indicates if method should throw exception if comb generator is null</param>
        /// <returns>Comb generator driver</returns>
        /// <exception cref="ArgumentException">Thrown if comb generator driver is not found.</exception>
        public BroadbandSignalGeneratorDriver GetCombGeneratorDriver(bool throwExceptionIfNull)
        {
            // The comb generator is looked up by its own type but returned through the broadband
            // generator type.
            CombGeneratorDriver g = GetDriverInstance<CombGeneratorDriver>();
            if (g == null && throwExceptionIfNull) throw new ArgumentException("Comb generator not set.");
            return g;
        }

        /// <summary>
        /// Gets Receiver from device drivers.
        /// </summary>
        /// <param name="throwExceptionIfNull">Indicates if method should throw exception if Receiver is null</param>
        /// <returns>Receiver Driver</returns>
        /// <exception cref="ArgumentException">Thrown if Receiver driver is not found.</exception>
        public SingleFrequencyReceiverDriver GetSingleFrequencyReceiverDriver(bool throwExceptionIfNull)
        {
            SingleFrequencyReceiverDriver g = GetDriverInstance<SingleFrequencyReceiverDriver>();
            if (g == null && throwExceptionIfNull) throw new ArgumentException("Spectrum analyzer or similar device must be set to perform frequency sweep.");
            return g;
        }

        /// <summary>
        /// Gets Receiver from device drivers.
        /// </summary>
        /// <param name="throwExceptionIfNull">Indicates if method should throw exception if Receiver is null</param>
        /// <returns>Receiver Driver</returns>
        /// <exception cref="ArgumentException">Thrown if Receiver driver is not found.</exception>
        public ReceiverSFDriver GetReceiverSFDriver(bool throwExceptionIfNull)
        {
            ReceiverSFDriver g = GetDriverInstance<ReceiverSFDriver>();
            if (g == null && throwExceptionIfNull) throw new ArgumentException("Receiver in single frequency mode or similar device must be set to perform frequency sweep.");
            return g;
        }

        /// <summary>
        /// Gets Receiver from device drivers.
        /// </summary>
        /// <param name="throwExceptionIfNull">Indicates if method should throw exception if Receiver is null</param>
        /// <returns>Receiver Driver</returns>
        /// <exception cref="ArgumentException">Thrown if Receiver driver is not found.</exception>
        public ListFrequencyReceiverDriver GetListFrequencyReceiverDriver(bool throwExceptionIfNull)
        {
            ListFrequencyReceiverDriver g = GetDriverInstance<ListFrequencyReceiverDriver>();
            if (g == null && throwExceptionIfNull) throw new ArgumentException("Receiver or similar device must be set to perform frequency sweep.");
            return g;
        }

        /// <summary>
        /// Gets Broadband signal receiver from device drivers.
        /// </summary>
        /// <param name="throwExceptionIfNull">Indicates if method should throw exception if Broadband signal receiver is null</param>
        /// <returns>Broadband signal receiver Driver</returns>
        /// <exception cref="ArgumentException">Thrown if Broadband signal receiver driver is not found.</exception>
        public BroadbandSignalReceiverDriver GetBroadbandSignalReceiverDriver(bool throwExceptionIfNull)
        {
            BroadbandSignalReceiverDriver g = GetDriverInstance<BroadbandSignalReceiverDriver>();
            if (g == null && throwExceptionIfNull) throw new ArgumentException("Broadband signal receiver not set.");
            return g;
        }

        /// <summary>
        /// Gets Spectrum analyzer from device drivers.
        /// </summary>
        /// <param name="throwExceptionIfNull">Indicates if method should throw exception if spectrum analyzer is null</param>
        /// <returns>Spectrum analyzer Driver</returns>
        /// <exception cref="ArgumentException">Thrown if spectrum analyzer driver is not found.</exception>
        public SpectrumAnalyzerSFDriver GetSpectrumAnalyzerSFDriver(bool throwExceptionIfNull)
        {
            SpectrumAnalyzerSFDriver g = GetDriverInstance<SpectrumAnalyzerSFDriver>();
            if (g == null && throwExceptionIfNull) throw new ArgumentException("Spectrum analyzer must be set to perform frequency sweep.");
            return g;
        }

        /// <summary>
        /// Gets Network analyzer from device drivers.
        /// </summary>
        /// <param name="throwExceptionIfNull">Indicates if method should throw exception if network analyzer is null</param>
        /// <returns>Network analyzer Driver</returns>
        /// <exception cref="ArgumentException">Thrown if network analyzer driver is not found.</exception>
        public NetworkAnalyzerDriver GetNetworkAnalyzerDriver(bool throwExceptionIfNull)
        {
            NetworkAnalyzerDriver g = GetDriverInstance<NetworkAnalyzerDriver>();
            if (g == null && throwExceptionIfNull) throw new ArgumentException("Network analyzer must be set to perform frequency sweep.");
            return g;
        }

        /// <summary>
        /// Gets Network analyzer for Single Frequency operation from device drivers.
        /// </summary>
        /// <param name="throwExceptionIfNull">Indicates if method should throw exception if network analyzer is null</param>
        /// <returns>Network analyzer driver SF version</returns>
        /// <exception cref="ArgumentException">Thrown if network analyzer SF driver is not found.</exception>
        public NetworkAnalyzerSFDriver GetNetworkAnalyzerSFDriver(bool throwExceptionIfNull)
        {
            NetworkAnalyzerSFDriver g = GetDriverInstance<NetworkAnalyzerSFDriver>();
            if (g == null && throwExceptionIfNull) throw new ArgumentException("Network analyzer for Single Frequency operation must be set to perform frequency sweep.");
            return g;
        }

        /// <summary>
        /// Gets Impedance analyzer from device drivers.
        /// </summary>
        /// <param name="throwExceptionIfNull">Indicates if method should throw exception if impedance analyzer is null</param>
        /// <returns>Impedance analyzer Driver</returns>
        /// <exception cref="ArgumentException">Thrown if impedance analyzer driver is not found.</exception>
        public ImpedanceAnalyzerDriver GetImpedanceAnalyzerDriver(bool throwExceptionIfNull)
        {
            ImpedanceAnalyzerDriver g = GetDriverInstance<ImpedanceAnalyzerDriver>();
            if (g == null && throwExceptionIfNull) throw new ArgumentException("Impedance analyzer must be set to perform frequency sweep.");
            return g;
        }

        /// <summary>
        /// Gets Power amplifier from device drivers
        /// </summary>
        /// <param name="throwExceptionIfNull">Indicates if method should throw exception if power amplifier is null</param>
        /// <returns>Power amplifier driver</returns>
        /// <exception cref="ArgumentException">Thrown if power amplifier driver is not found.</exception>
        public PowerAmplifierDriver GetPowerAmplifierDriver(bool throwExceptionIfNull)
        {
            PowerAmplifierDriver g = GetDriverInstance<PowerAmplifierDriver>();
            if (g == null && throwExceptionIfNull) throw new ArgumentException("Power amplifier is not set.");
            return g;
        }

        /// <summary>
        /// Gets Power meter from device drivers
        /// </summary>
        /// <param name="throwExceptionIfNull">Indicates if method should throw exception if power meter is null</param>
        /// <returns>Power meter driver</returns>
        /// <exception cref="ArgumentException">Thrown if power meter driver is not found.</exception>
        public PowerMeterDriver GetPowerMeterDriver(bool throwExceptionIfNull)
        {
            PowerMeterDriver g = GetDriverInstance<PowerMeterDriver>();
            if (g == null && throwExceptionIfNull) throw new ArgumentException("Power meter is not set.");
            return g;
        }

        /// <summary>
        /// Gets Field Probe from device drivers
        /// </summary>
        /// <param name="throwExceptionIfNull">Indicates if method should throw exception if field probe is null</param>
        /// <returns>Field probe driver</returns>
        /// <exception cref="ArgumentException">Thrown if field probe driver is not found.</exception>
        public FieldProbeDriver GetFieldProbeDriver(bool throwExceptionIfNull)
        {
            FieldProbeDriver g = GetDriverInstance<FieldProbeDriver>();
            if (g == null && throwExceptionIfNull) throw new ArgumentException("Field Probe is not set.");
            return g;
        }

        /// <summary>
        /// Gets Receiver from device drivers.
        /// </summary>
        /// <param name="throwExceptionIfNull">Indicates if method should throw exception if Receiver is null</param>
        /// <returns>Receiver Driver</returns>
        /// <exception cref="ArgumentException">Thrown if Receiver driver is not found.</exception>
        public ReceiverLFDriver GetReceiverDriver(bool throwExceptionIfNull)
        {
            ReceiverLFDriver g = GetDriverInstance<ReceiverLFDriver>();
            if (g == null && throwExceptionIfNull) throw new ArgumentException("Receiver must be set to perform frequency sweep.");
            return g;
        }

        /// <summary>
        /// Gets driver of specific type.
        /// </summary>
        /// <typeparam name="T">Driver type</typeparam>
        /// <returns>Instance of the driver of specific type, otherwise null.</returns>
        public T GetDriverInstance<T>()
        {
            // The first match in array order wins. T may be an interface, as with
            // ISingleFrequencySignalGeneratorDriver. When nothing matches, the default of T is
            // returned, which is null for reference types.
            if (_deviceDrivers != null)
            {
                foreach (object o in _deviceDrivers)
                    if (o is T) return (T)o;
            }
            return default(T);
        }

        /// <summary>
        /// Gets drivers of specific type.
        /// </summary>
        /// <typeparam name="T">Driver type</typeparam>
        /// <returns>Instances of the drivers of specific type, otherwise empty list.</returns>
        public List<T> GetDriverInstances<T>()
        {
            List<T> result = new List<T>();
            if (_deviceDrivers != null)
            {
                // Matches are returned in array order, which is also the order GetDeviceTypeIndex
                // counts in.
                foreach (object o in _deviceDrivers)
                    if (o is T) result.Add((T)o);
            }
            return result;
        }

        /// <summary>
        /// Swaps driver instances of two device in the combination.
        /// </summary>
        /// <typeparam name="T">Driver type</typeparam>
        public void SwapDriverInstances<T>()
        {
            List<int> v = new List<int>();
            if (_deviceDrivers != null)
            {
                for (int i = 0; i < _deviceDrivers.Length; i++)
                {
                    if (_deviceDrivers[i] is T) v.Add(i);
                }
                // The swap happens only when exactly two drivers match T. With zero, one or more
                // than two, nothing changes.
                if (v.Count == 2)
                {
                    DeviceDriver d = _deviceDrivers[v[0]];
                    _deviceDrivers[v[0]] = _deviceDrivers[v[1]];
                    _deviceDrivers[v[1]] = d;

                    // The info entries are swapped as well so both arrays stay index-aligned. This
                    // changes the container's array in place, and the container is what gets
                    // serialized.
                    DeviceDriverInfo d1 = Devices.DevicesDriverInfo[v[0]];
                    Devices.DevicesDriverInfo[v[0]] = Devices.DevicesDriverInfo[v[1]];
                    Devices.DevicesDriverInfo[v[1]] = d1;
                }
            }
        }
    }
}
