/*
 * Holds the three CISPR 16-1-4 setups for a site insertion loss measurement and tracks which one
 * is selected. All three share the measurement's logic object. The constructor creates them and
 * copies the starting selection from the measurement. Setting SelectedIndex stores the index
 * locally, writes it back to the measurement and raises SetupSelectionChanged with the newly
 * selected setup.
 */
using System;
using System.Collections.Generic;
using Elvadex.Common;
using Elvadex.MeasurementLogic;
using Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Logic;
using System.Runtime.Serialization;

namespace Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Setup
{
    [Serializable]
    [DataContract]
    public class MeasurementSetupList
    {
        #region Fields
        /// <summary>
        /// Receives the newly selected setup each time SelectedIndex is set, even when the index
        /// has not changed.
        /// </summary>
        public event DataChangedHandler<MeasurementSetup> SetupSelectionChanged;
        [DataMember]
        private readonly CISPR_16_1_4_NSIL_AnnexM_Setup _cispr1614NsilAnnexMSetup;
        [DataMember]
        private readonly CISPR_16_1_4_NSIL_Setup _cispr1614;
        [DataMember]
        private readonly CISPR_16_1_4_RSM_Setup _sitereRerenceSetup;
        [NonSerialized]
        private List<MeasurementSetup> _list;
        [NonSerialized]
        private readonly Site_Insertion_Loss_Loop _measurement;
        [DataMember]
        private int _selectedIndex;
        #endregion

        #region Constructors
        public MeasurementSetupList(Site_Insertion_Loss_Loop measurement)
        {
            Measurement_Logic.MeasurementLogic logic = measurement.MeasurementLogic;
            _cispr1614NsilAnnexMSetup = new CISPR_16_1_4_NSIL_AnnexM_Setup(logic);
            _cispr1614 = new CISPR_16_1_4_NSIL_Setup(logic);
            _sitereRerenceSetup = new CISPR_16_1_4_RSM_Setup(logic);
            _measurement = measurement;
            _selectedIndex = measurement.SelectedSetupIndex;
        }
        #endregion

        #region Properties
        public CISPR_16_1_4_NSIL_AnnexM_Setup Cispr1614NsilAnnexMSetup
        {
            get
            {
                return _cispr1614NsilAnnexMSetup;
            }
        }
        public CISPR_16_1_4_NSIL_Setup Cispr1614
        {
            get
            {
                return _cispr1614;
            }
        }
        public CISPR_16_1_4_RSM_Setup SitereRerenceSetup
        {
            get
            {
                return _sitereRerenceSetup;
            }
        }
        public List<MeasurementSetup> List
        {
            get
            {
                // The order here defines what each index means: 0 is the NSIL setup, 1 is Annex M
                // and 2 is RSM. Stored indexes and the measurement's SelectedSetupIndex depend on
                // this order staying the same.
                return _list ?? (_list = new List<MeasurementSetup>
                                             {
                                                 _cispr1614,
                                                 _cispr1614NsilAnnexMSetup,
                                                 _sitereRerenceSetup
                                             });
            }
        }

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                // Valid values run from 0 to List.Count - 1, which is 0 to 2 with the three
                // setups.
                if (value < 0)
                {
                    throw new IndexOutOfRangeException();
                }
                if (value >= List.Count)
                {
                    throw new IndexOutOfRangeException();
                }
                _selectedIndex = value;
                // Keeps the measurement's copy of the index in step, so it holds the same
                // selection as this list.
                _measurement.SelectedSetupIndex = value;
                if (SetupSelectionChanged != null)
                {
                    SetupSelectionChanged(Selected);
                }
            }
        }

        public MeasurementSetup Selected
        {
            get
            {
                // A negative index, which the constructor can copy from the measurement without a
                // check, yields null instead of throwing.
                if (_selectedIndex >= 0)
                {
                    return List[_selectedIndex];
                }
                return null;
            }
        }
        #endregion
    }
}
