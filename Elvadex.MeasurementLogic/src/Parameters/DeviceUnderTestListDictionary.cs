/*
 * Keeps device-under-test lists paired with a device type name, tracks the selected type, and
 * passes a lock flag down to the lists. Type lookups scan pairs in insertion order, so with
 * duplicate names the first pair wins. Selection falls back to the first pair's type whenever none
 * is set.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Elvadex.MeasurementLogic.Parameters
{
    [Serializable]
    [DataContract]
    public class DeviceUnderTestListDictionary:List<Tuple<string, DeviceUnderTestList>>
    {
        [DataMember]
        private bool _locked ;
        public bool IsLocked
        {
            get
            { return _locked; }
            set
            {
                _locked = value;
                // Lists receive the flag only when a type resolves, which the getter ensures once
                // the first pair has a non-null name; an empty collection only updates the field.
                if (SelectedDeviceType != null)
                    foreach (var list in this)
                        list.Item2.IsLocked = value;
            }
        }

        public void Add(string type, DeviceUnderTestList list)
        {
            Add(new Tuple<string, DeviceUnderTestList>(type, list));
        }

        [DataMember]
        private string _selectedDeviceType;
        public string SelectedDeviceType
        {
            get
            {
                // Reading stores the first pair's type, so a read can change the serialized field;
                // with no pairs it stays null.
                if(_selectedDeviceType == null)
                    if(this.Count > 0)
                        _selectedDeviceType = this[0].Item1; 
                return _selectedDeviceType;
            }
            set
            {
                // Null or an unknown type clears the field, but the next read reselects the first
                // pair's type, so clearing only persists while the collection is empty.
                if (value != null)
                    if (ContainsType(value))
                        _selectedDeviceType = value;
                    else
                        _selectedDeviceType = null;
                else
                    _selectedDeviceType = null;
            }
        }

        /// <summary>
        /// List representing selected device type
        /// </summary>
        public DeviceUnderTestList SelectedDeviceUnderTestList
        {
            get
            {
                if (SelectedDeviceType != null)
                    return GetTypeList(SelectedDeviceType);
                else return null;
            }
        }


        private bool ContainsType(string type)
        {
            foreach (var item in this)
            {
                if (item.Item1 == type)
                    return true;
            }
            return false;
        }

        private DeviceUnderTestList GetTypeList(string type)
        {
            foreach (var item in this)
            {
                if (item.Item1 == type)
                    return item.Item2;
            }
            return null;
        }

        /// <summary>
        /// Sets model by name in the first device list that contains it and selects that list's device type
        /// </summary>
        public DeviceUnderTest SetByModelName(string model)
        {
            DeviceUnderTest rvalue = null;
            // Lists are tried in insertion order; the first whose SetByName gives non-null sets
            // the selected type and later lists are not asked.
            foreach (var dutList in this)
            {
                rvalue = (DeviceUnderTest)dutList.Item2.SetByName(model);
                if (rvalue != null)
                {
                    SelectedDeviceType = dutList.Item1;
                    break;
                }

            }
            // Null when no list matched, leaving the selection unchanged.
            return rvalue;
        }
    }
}
