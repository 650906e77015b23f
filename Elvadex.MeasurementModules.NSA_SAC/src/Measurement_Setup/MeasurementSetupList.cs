/*
 * Keeps four measurement setups (ANSI_C634Setup, CISPR_16_1_4Setup, SiteReferenceMethodSetup and
 * DualAntennaFactorSetup) and tracks which one is selected by index. All four are built over the
 * same measurement logic, taken from the owning NSA_SACImpl. The selected index refers to
 * positions in the lazily built List, so that list's order defines each index. Setting the index
 * checks its range, copies it to the measurement object and then raises SetupSelectionChanged with
 * the new selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elvadex.Common;
using Elvadex.MeasurementLogic.Settings;
using Elvadex.MeasurementModules.NSA_SAC.Measurement_Logic;
using Elvadex.MeasurementModules.NSA_SAC.Measurement_Logic.Settings;

namespace Elvadex.MeasurementModules.NSA_SAC.Measurement_Setup
{
    [Serializable]
    [DataContract]
    public class MeasurementSetupList
    {
        public event DataChangedHandler<MeasurementSetup> SetupSelectionChanged;

        [DataMember]
        private ANSI_C634Setup _ansiC634Setup;
        [DataMember]
        private DualAntennaFactorSetup _dualAntennaFactorSetup;
        [DataMember]
        private CISPR_16_1_4Setup _cispr1614;

        [DataMember]
        private SiteReferenceMethodSetup _siteReferenceMethodSetup;

        /// <summary>
        /// Not serialized; the List getter rebuilds it from the four setup fields on first access.
        /// </summary>
        [NonSerialized]
        private List<MeasurementSetup> _list;
        [NonSerialized]
        private NSA_SACImpl _measurement;

        /// <summary>
        /// Index into List, kept in sync with NSA_SACImpl.SelectedSetupIndex by the setter.
        /// </summary>
        [DataMember]
        private int _selectedIndex;

        public MeasurementSetupList(NSA_SACImpl measurement)
        {
            // Throws InvalidCastException if the measurement's logic is not this module's
            // MeasurementLogic type.
            Measurement_Logic.MeasurementLogic measurementLogic = (Measurement_Logic.MeasurementLogic)measurement.MeasurementLogic;

            _ansiC634Setup = new ANSI_C634Setup(measurementLogic);

            _cispr1614 = new CISPR_16_1_4Setup(measurementLogic);
            _siteReferenceMethodSetup = new SiteReferenceMethodSetup(measurementLogic);

            _measurement = measurement;
            _dualAntennaFactorSetup = new DualAntennaFactorSetup(measurementLogic);

            // Copied without a range check; a negative value makes Selected return null.
            _selectedIndex = measurement.SelectedSetupIndex;
        }

        public ANSI_C634Setup AnsiC634Setup
        {
            get { return _ansiC634Setup; }
        }
        public DualAntennaFactorSetup DualAntennaFactorSetup
        {
            get { return _dualAntennaFactorSetup; }
        }

        public CISPR_16_1_4Setup Cispr1614
        {
            get { return _cispr1614; }
        }

        public SiteReferenceMethodSetup SiteReferenceMethodSetup
        {
            get { return _siteReferenceMethodSetup; }
        }

        public List<MeasurementSetup> List
        {
            get
            {
                if (_list == null)
                {
                    // This order fixes what each index means: 0 is ANSI_C634Setup and 3 is
                    // DualAntennaFactorSetup, even though the fields are declared in a different
                    // order.
                    _list = new List<MeasurementSetup>
                    { _ansiC634Setup,
                      _cispr1614,
                      _siteReferenceMethodSetup,
                      _dualAntennaFactorSetup
                    };

                }
                return _list;
            }
        }

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                // Valid range is 0 to List.Count - 1, which is 0 to 3; for example, 4 throws
                // before any state changes.
                if (value < 0)
                    throw new IndexOutOfRangeException();

                if (value >= List.Count) 
                    throw new IndexOutOfRangeException();

                _selectedIndex = value;
                // Copied to the measurement so its stored selection matches this list.
                _measurement.SelectedSetupIndex = value;

                // Raised only after both stores are updated, so handlers reading Selected see the
                // new setup.
                if (SetupSelectionChanged != null)
                {
                    SetupSelectionChanged(Selected);
                }
            }
        }

        public MeasurementSetup Selected
        { get 
        {
            // A stored index of 4 or more is not caught here and makes the List indexer throw.
            if (_selectedIndex < 0)
            {
                return null;
            }
            else
            {
                return List[_selectedIndex];
            }
        }

        }
    }
}
