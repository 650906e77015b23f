/*
 * Keeps the site VSWR measurement's setups, built from the one CISPR_16_1_4Setup it creates, and
 * tracks which one is selected. The setup and selected index are serialized, while the list is
 * rebuilt lazily on first use. Setting SelectedIndex checks the index, copies it to the attached
 * measurement and raises SetupSelectionChanged with the new setup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using Elvadex.Common;

using Elvadex.MeasurementModules.SiteVSWR.Measurement_Logic;

namespace Elvadex.MeasurementModules.SiteVSWR.Measurement_Setup
{
    [Serializable]
    [DataContract]
    public class MeasurementSetupList
    {
        public event  DataChangedHandler<MeasurementSetup>  SetupSelectionChanged;
        [DataMember] private CISPR_16_1_4Setup _cispr1614;

        /// <summary>
        /// Not serialized; List recreates it from _cispr1614, putting that setup at index 0.
        /// </summary>
        [NonSerialized] private List<MeasurementSetup> _list;

        /// <summary>
        /// Not serialized, so after deserialization it is null and selection changes are not copied
        /// to a measurement.
        /// </summary>
        [NonSerialized] private SiteVSWRImpl _measurement;
        /// <summary>
        /// Index of currently selected measurement setup.
        /// </summary>
        [DataMember] private int _selectedIndex;

        public MeasurementSetupList(SiteVSWRImpl measurement)
        {
            // The cast throws InvalidCastException if the measurement's logic is another type.
            Measurement_Logic.MeasurementLogic logic = (Measurement_Logic.MeasurementLogic)measurement.MeasurementLogic;
            _cispr1614 = new CISPR_16_1_4Setup(logic);
            _measurement = measurement;
            // The starting index is taken as is, without the range check the setter applies.
            _selectedIndex = measurement.SelectedSetupIndex;
        }


        public CISPR_16_1_4Setup Cispr1614
        {
            get { return _cispr1614; }
        }

        public List<MeasurementSetup> List
        {
            get
            {
                if (_list == null)
                {
                    _list = new List<MeasurementSetup>() { _cispr1614 };
                }
                return _list;
            }
        }

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                // With only the one setup, only 0 passes; for example, 1 is not less than Count 1
                // and throws.
                if (value < 0 || value >= List.Count)
                    throw new IndexOutOfRangeException();

                _selectedIndex = value;
                // Keeps the measurement's own index, when one is attached, in step with this list.
                if (_measurement != null)
                    _measurement.SelectedSetupIndex = value;
                
                // Raised only after both indexes are updated, so handlers see the new selection.
                if ( SetupSelectionChanged != null)
                {
                    SetupSelectionChanged(Selected);
                }


            }
        }

        public MeasurementSetup Selected
        {
            get
            {
                // A negative index gives null, but an index past the end still throws from the
                // list indexer.
                if (_selectedIndex >= 0)
                    return List[_selectedIndex];
                else
                    return null;
            }
        }

    }
}
