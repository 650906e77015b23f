/*
 * Holds the three fixed setups of the NSA/FAR measurement and tracks which one is selected; all
 * three are built around the measurement's shared logic. The selected index is copied into the
 * owning NSA_FARImpl, and SetupSelectionChanged reports each new selection. Only the three setups
 * and the index are data members. After deserialization the list is rebuilt on first use and the
 * owner reference stays null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elvadex.Common;
using Elvadex.MeasurementLogic.Data;
using System.Runtime.Serialization;
using Elvadex.MeasurementModules.NSA_FAR.Measurement_Logic;
using Elvadex.MeasurementModules.NSA_FAR.Measurement_Logic.Settings;
using Elvadex.MeasurementLogic.Settings;

namespace Elvadex.MeasurementModules.NSA_FAR.Measurement_Setup
{
    [Serializable, DataContract]
    public class MeasurementSetupList
    {
        public event DataChangedHandler<MeasurementSetup> SetupSelectionChanged;

        [DataMember]
        private DualAntennaFactorSetup _dualAntennaFactorSetup;
        [DataMember]
        private CISPR_16_1_4Setup _cispr1614;

        [DataMember]
        private SiteReferenceMethodSetup _sitereRerenceSetup;

        [NonSerialized]
        private List<MeasurementSetup> _list;

        [NonSerialized]
        private NSA_FARImpl _measurement;

        [DataMember]
        private int _selectedIndex;

        public MeasurementSetupList(NSA_FARImpl measurement)
        {
            _measurement = measurement;
            // The starting index is taken from the measurement as it is, without the range check
            // that the SelectedIndex setter applies.
            _selectedIndex = measurement.SelectedSetupIndex;

            var logic = measurement.MeasurementLogic;

            _cispr1614 = new CISPR_16_1_4Setup(logic);
            _sitereRerenceSetup = new SiteReferenceMethodSetup(logic);
            _dualAntennaFactorSetup = new DualAntennaFactorSetup(logic);
        }

        public DualAntennaFactorSetup DualAntennaFactorSetup
        {
            get { return _dualAntennaFactorSetup; }
        }

        public CISPR_16_1_4Setup Cispr1614
        {
            get { return _cispr1614; }
        }

        public SiteReferenceMethodSetup SitereRerenceSetup
        {
            get { return _sitereRerenceSetup; }
        }

        public List<MeasurementSetup> List
        {
            get
            {
                // The list is not serialized, so it is built on first use from the three setup
                // fields. Their order fixes the indices: 0 is CISPR 16-1-4, 1 is site reference
                // and 2 is dual antenna factor.
                if(_list == null)
                {
                    _list = new List<MeasurementSetup>() {_cispr1614, _sitereRerenceSetup, _dualAntennaFactorSetup };
                }

                return _list;
            }
        }

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                if (value < 0 || value >= List.Count)
                    throw new IndexOutOfRangeException();

                _selectedIndex = value;
                // After deserialization _measurement is null, so the new index is then kept only
                // in this object.
                if (_measurement != null)
                    _measurement.SelectedSetupIndex = value;

                // The event is raised after the index is stored, so a handler that reads Selected
                // already sees the new setup.
                if (SetupSelectionChanged != null)
                    SetupSelectionChanged(Selected);
            }
        }

        public MeasurementSetup Selected
        {
            get
            {
                // A negative index yields null instead of an exception.
                if (_selectedIndex >= 0)
                    return List[_selectedIndex];
                else
                    return null;
            }
        }
    }
}
