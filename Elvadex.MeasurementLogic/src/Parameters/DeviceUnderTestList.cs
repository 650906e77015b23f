using System;
using System.Collections.Generic;
using System.Linq;
using Elvadex.Common;
using Elvadex.Hardware;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter;
using System.Runtime.Serialization;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Common.Data;

namespace Elvadex.MeasurementLogic.Parameters
{
    /// <summary>
    /// a list of devicesundertest
    /// </summary>
    [Serializable]
    [DataContract]
    public class DeviceUnderTestList : List<DeviceUnderTest>
    {
        /// <summary>
        /// parameter in field probe for the probe type
        /// </summary>
        public const string ProbeTypeParameter = "Probe Type";
        /// <summary>
        /// used as marker for readout device if it is unspecified
        /// </summary>
        public const string UndefinedMarker = "-";

        #region Data members
        /// <summary>
        /// The selection (the first device until one is chosen) and lock state are serialized with the list; the static cache is not.
        /// </summary>
        [DataMember]
        private int _selectedIndex = 0;
        [DataMember]
        private bool _locked;
        #endregion

        /// <summary>
        /// fired when the selected device changes
        /// </summary>
        public event DataChangedHandler<DeviceUnderTest> SelectedDeviceChanged;

       static DeviceUnderTestList()
        {
            // The lock object is created in the static constructor so it exists before any call to
            // CreateFieldProbeList.
            _createFieldProbeListLock = new object();
        }

        /// <summary>
        /// constructor
        /// </summary>
        public DeviceUnderTestList()
        {
           
        }
        /// <summary>
        /// constructor
        /// </summary>
        public DeviceUnderTestList(IEnumerable<DeviceUnderTest> collection):base(collection)
        {
        }

        #region static methods
        private static DeviceUnderTestList _fieldProbeList = null;
        private static object _createFieldProbeListLock;


        /// <summary>
        /// creates a device list with all field probe device drivers
        /// currently available in the field probe device pool
        /// </summary>
        /// <returns>everytime a new list</returns>
        public static DeviceUnderTestList CreateFieldProbeList(DeviceDriverPool deviceDriverPool)
        {
            lock ((object)_createFieldProbeListLock)
            {
                if (_fieldProbeList == null)
                {
                    DeviceUnderTestList fieldProbeList = new DeviceUnderTestList();

                    List<FieldProbeDriver> list = deviceDriverPool.FieldProbeDrivers;
                    HashSet<string> driversAdded = new HashSet<string>();

                    foreach (FieldProbeDriver driver in list)
                    {
                        // Drivers that share a DeviceName add their probe descriptions only once;
                        // the first driver in the pool's order wins.
                        if (!driversAdded.Contains(driver.DeviceName))
                        {
                            driversAdded.Add(driver.DeviceName);
                            foreach (ProbeDescription probeDescription in driver.GetProbeSensorDescription())
                            {
                                FieldProbeSpecification fieldProbeSpecification = (FieldProbeSpecification)probeDescription.ProbeSpecification;
                                FieldProbe fp = new FieldProbe(new DeviceDriverInfo(driver));

                                fp.FrequencyRange = new FrequencyRange(fieldProbeSpecification.FrequencyRange.Min, fieldProbeSpecification.FrequencyRange.Max);					
                                // With a sensor, the sensor is stored as Probe and the
                                // description's Probe becomes ReadoutDeviceModel. Without one,
                                // ReadoutDeviceModel stays unset.
                                fp.Probe = probeDescription.Sensor ?? probeDescription.Probe;

                                if (probeDescription.Sensor != null)
                                    fp.ReadoutDeviceModel = probeDescription.Probe;

                                // For Manufacturer "M", Sensor "S1" and Probe "P2" the name is "M
                                // S1 + P2". Without a sensor it is "M P2". SetFieldProbe splits on
                                // this " + " form.
                                fp.Name = driver.Manufacturer + " " + (probeDescription.Sensor==null?probeDescription.Probe: probeDescription.Sensor + " + " + probeDescription.Probe);
                                fp.Parameters = new IDeviceParameter[]
                                                                        {
                                                                           
                                                                            new StringParameter(ProbeTypeParameter,
                                                                                                    Convert.ToString(fieldProbeSpecification.FieldProbeType),
                                                                                                    new[]
                                                                                                        {
                                                                                                            FieldProbeSpecification.FIELDPROBETYPE.AC.ToString(),
                                                                                                            FieldProbeSpecification.FIELDPROBETYPE.AC_DC.ToString()
                                                                                                        })
                                                                                                {
                                                                                                    // The probe type stays editable but is limited to
                                                                                                    // the two listed values.
                                                                                                    IsReadonly = false,
                                                                                                    CanHaveCustomValue = false
                                                                                                }
                                                                            };
                                fieldProbeList.Add(fp);
                            }
                        }
                    }

                    // The sort is ordinal and case-sensitive, so uppercase names sort before
                    // lowercase ones.
                    fieldProbeList.Sort((test1, test2) => String.Compare(test1.Name, test2.Name, StringComparison.Ordinal));
                    _fieldProbeList = fieldProbeList;
                }
                // The list is built from the pool only on the first call and cached in
                // _fieldProbeList, so later calls ignore the deviceDriverPool argument. Each
                // caller gets its own Copy(false), so selecting, locking or editing one copy does
                // not touch the cached list.
                return _fieldProbeList.Copy(false);
            }
            
        }
        #endregion


        /// <summary>
        /// index of selected deviceundertest. -1 means none selected.
        /// Fires event
        /// </summary>
        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                // No range check is made here; an out-of-range index makes Selected return null.
                _selectedIndex = value;
                if (SelectedDeviceChanged != null)
                    SelectedDeviceChanged(Selected);
            }
        }
        /// <summary>
        /// the selected device. null (!) if not selected. Fires event.
        /// </summary>
        public DeviceUnderTest Selected
        {
            get
            {
                // Any index outside 0..Count-1 counts as no selection, including a stale index
                // after items were removed.
                if (_selectedIndex <= -1 || _selectedIndex >= Count)
                    return null;

                return base[_selectedIndex];
            }
            set
            {
                if (value != null)
                {
                    for (int i = 0; i < Count; i++)
                    {
                        if (this[i].Name == value.Name)
                        {
                            // The entry with the same name is replaced by the given instance, so
                            // IndexOf below finds it by reference. If no name matches, IndexOf
                            // gives -1 and nothing is selected.
                            base[i] = value;
                            break;
                        }
                    }
                }
                // A null value also ends up as -1 under default equality. The event fires even
                // when the selection did not change.
                _selectedIndex = IndexOf(value);
                if (SelectedDeviceChanged != null)
                    SelectedDeviceChanged(Selected);
            }

        }

        /// <summary>
        /// whether a deviceundertest exists matching the name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool Contains(string name)
        {
            // This is an exact, case-sensitive comparison on the raw name, unlike SetByName, which
            // normalizes.
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Name == name)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// whether all parameters are locked
        /// </summary>
        public bool IsLocked { get
        {
            return _locked;
        }
            set {

            _locked = value;

            // Only the currently selected device's parameters are changed. A device selected later
            // keeps its own lock state, although _locked still holds the new value.
            if (Selected == null || Selected.Parameters == null)
                return;

            foreach (IDeviceParameter parameter in Selected.Parameters)
            {
                parameter.IsLocked = value;
            }
        }
        }

        /// <summary>
        /// sets the selected index of the fielpobe based on its name+" + "+readoutdevice.
        /// if readoutdevice is not set, then only the name of probe is used
        /// </summary>
        /// <param name="probePlusReadoutUnit"></param>
        public DeviceUnderTest SetFieldProbe(string probePlusReadoutUnit)
        {
            if (probePlusReadoutUnit == null)
                return null;

            // "S1 + P2" gives probe "S1" and readout unit "P2". Text after a second '+' is
            // ignored. An empty string gives an empty probe, which the loose search matches
            // against every field probe.
            string[] parts = probePlusReadoutUnit.Split(new[]{'+'});

            string probe = parts[0].Trim();
            string readoutUnit = parts.Length > 1 ? parts[1].Trim() : null;

            probe = NormalizeName(probe);
            readoutUnit = NormalizeName(readoutUnit);

            List<DeviceUnderTest> candidates = new List<DeviceUnderTest>(this);

            // first try a loose search
            List<DeviceUnderTest> matches = SearchForFieldProbe(probe, readoutUnit, candidates, false, false);

            if (matches.Count > 0)
            {
                // then narrow the matches down with stricter searches
                List<DeviceUnderTest> found = SearchForFieldProbe(probe,readoutUnit, matches, true,true);

                // The narrowing order is: both strict, then strict probe only, then strict readout
                // unit only. If none of these narrows the set, the first loose match is taken.
                if (found.Count <= 0)
                    found = SearchForFieldProbe(probe, readoutUnit, matches, true, false);

                if (found.Count <= 0)        
                    found = SearchForFieldProbe(probe, readoutUnit, matches, false, true);

                Selected = found.Count > 0 ? found[0] : matches[0];
                return Selected;
            }

            //if still not found try the manual entries
            foreach (DeviceUnderTest deviceUnderTest in candidates)
            {
                // The fallback takes the first entry whose raw, unnormalized name contains
                // "Manual"; this check is case-sensitive.
                if (deviceUnderTest.Name.Contains("Manual"))
                {
                    Selected = deviceUnderTest;
                    return Selected;
                }
            }

            // If nothing matched, the current selection is returned unchanged and no event is
            // fired.
            return Selected;
        }
        /// <summary>
        /// searches the given collection for probes matching the probename, which can be a concatenation
        /// of probe and sensor, and possibly a concatenation with the readoutdevice
        /// </summary>
        /// <param name="probe"></param>
        /// <param name="readoutDevice"></param>
        /// <param name="strictProbeModel"></param>
        /// <param name="strictReadOutUnitModel"></param>
        /// <param name="collection"></param>
        /// <returns></returns>
        private List<DeviceUnderTest> SearchForFieldProbe(string probe, string readoutDevice, List<DeviceUnderTest> collection,bool strictProbeModel, bool strictReadOutUnitModel)
        {
            // The result is only used as a plain list; no selection or event state of this
            // instance is involved.
            List<DeviceUnderTest> found = new DeviceUnderTestList();

            foreach (DeviceUnderTest deviceUnderTest in  collection)
            {
                // Entries that are not FieldProbe are never returned, whatever their name.
                if (deviceUnderTest is FieldProbe)
                {
                    FieldProbe fieldProbe = (FieldProbe)deviceUnderTest;

                    // we have to normalze here, because the underlying string for the readoutmodel could be notably different
                    string modelOfReadoutDeviceOfExistingFieldProbeModel = NormalizeName(fieldProbe.ReadoutDeviceModel);

                    // The comparison uses the whole stored name, manufacturer included, not only
                    // the Probe property.
                    string modelOfExistingFieldProbeModel = NormalizeName(fieldProbe.Name);

                    bool isMatch = false;
                    if (strictProbeModel)
                    {
                        if (modelOfExistingFieldProbeModel == probe)
                            isMatch = true;
                    }
                    else
                    {
                        if (modelOfExistingFieldProbeModel.Contains(probe) ||
                            probe.Contains(modelOfExistingFieldProbeModel))
                            isMatch = true;
                    }


                    // If no readout unit was given, a probe match alone is enough.
                    if (isMatch)
                    {
                        // no need to check the readout device
                        if (readoutDevice == null)
                            found.Add(fieldProbe);
                        else
                        {
                            // in addition also check the readout device
                            bool isMatchReadoutDevice = false;
                            if (strictReadOutUnitModel)
                            {
                                if (modelOfReadoutDeviceOfExistingFieldProbeModel == readoutDevice)
                                    isMatchReadoutDevice = true;
                            }
                            else
                            {
                                if (modelOfReadoutDeviceOfExistingFieldProbeModel.Contains(readoutDevice) ||
                                    readoutDevice.Contains(modelOfReadoutDeviceOfExistingFieldProbeModel))
                                    isMatchReadoutDevice = true;
                            }

                            if (isMatchReadoutDevice)
                                found.Add(fieldProbe);
                        }
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// sets our selected index by comparing the manufacturer, readout model and probe of the driver with the stored ones
        /// </summary>
        /// <param name="driver"></param>
        public void SetByDriver(FieldProbeDriver driver)
        {
            if(driver!=null)
            {
                string manufacturer = driver.Manufacturer;
                // The readout model is compared with ReadoutDeviceModel, which is only set for
                // descriptions that had a sensor.
                string model = driver.Models.ValueAsString;
                string probe = driver.Probe.Model;

                int i = 0;
                foreach (DeviceUnderTest deviceUnderTest in  this)
                {
                    if (deviceUnderTest is FieldProbe)
                    {
                        FieldProbe fieldProbe = (FieldProbe)deviceUnderTest;
                        if(fieldProbe.Manufacturer == manufacturer)
                        {
                            if (fieldProbe.ReadoutDeviceModel == model && fieldProbe.Probe == probe)
                            {
                                // The index is set directly, so SelectedDeviceChanged is not
                                // raised by this method. Only the first entry whose manufacturer,
                                // readout model and probe all match exactly (unnormalized) is
                                // selected.
                                _selectedIndex = i;
                                return;
                            }
                        }
                    }
                    // i counts every entry, not only field probes, so it stays aligned with the
                    // list index.
                    i++;
                }

            }
        }

        /// <summary>
        /// sets the selected index of the deviceundertest based on its name.
        /// </summary>
        /// <param name="name"></param>
        public DeviceUnderTest SetByName(string name)
        {
            // An exact normalized match is tried over the whole list first, so a name that is
            // contained in a longer name still selects its own entry.
            name = NormalizeName(name);
            foreach (DeviceUnderTest test in this)
            {
                if(NormalizeName(test.Name).Equals(name))
                {
                    Selected = test;
                    return Selected;
                }
            }

            // Only if no exact match exists is the first entry containing the text taken, in list
            // order.
            foreach (DeviceUnderTest test in this)
            {
                if(NormalizeName(test.Name).Contains(name))
                {
                    Selected = test;
                    return Selected;
                }
            }

            // The selection is left unchanged when nothing matches.
            return null;
        }

        /// <summary>
        /// turns a name in a more database compliant version with no spaces and lowercase letters
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string NormalizeName(string name)
        {
            if (name == null)
                return null;

            // Example: "HI-6005 Probe" becomes "hi6005probe". Spaces, dots, commas, underscores
            // and hyphens are removed, then the text is lowercased.
            name = name.Replace(" ", "").
                Replace(".", "").
                Replace(",", "").
                Replace("_", "").
                Replace("-", "").ToLower();

            name = name.Replace("R&S", "Rohde & Schwarz");

            return name;
        }

    }
}
