/*
 * Lets the user pick a Helmholtz coil configuration from a combo box filled from the static
 * configuration list, and shows that configuration's description read-only and its coil factor as
 * an editable field. Choosing an entry or assigning CoilConfig rebuilds the panel and selects the
 * combo item with the same Name. A change of selection raises HelmholtzCoilTypeChanged, and
 * editing the factor raises HelmholtzCoilFactorChanged. The _settingChanged flag keeps the
 * setter's own selection change from rebuilding the panel a second time.
 */
namespace Elvadex.MeasurementModules.Gui.Settings {
    using Elvadex.Common;
    using Elvadex.Hardware.Drivers.Parameter.Base;
    using Elvadex.MeasurementLogic.Settings;
    using System.Windows;
    using System.Windows.Controls;

    public partial class HelmholtzCoilControl : UserControl {
        public HelmholtzCoilControl() { 
            InitializeComponent();
            foreach (HelmholtzCoilConfig config in HelmholtzCoilConfig.Configurations) {
                this.HelmholtzCoilTypeControl.Items.Add(config);
            }
        }

        public HelmholtzCoilConfig CoilConfig {
            set { 
                SetConfig(value);
                // Setting SelectedIndex below raises SelectionChanged, which re-enters this
                // setter; the flag makes that nested SetConfig return early, so the panel built
                // above is kept.
                this._settingChanged = true;
                // Items are matched by Name, not by reference: if several names match, the last
                // one wins, and if none match, the selection is left as it was.
                for(int n = 0; n < this.HelmholtzCoilTypeControl.Items.Count; n++)
                    if(((HelmholtzCoilConfig)this.HelmholtzCoilTypeControl.Items[n]).Name == value.Name)
                        this.HelmholtzCoilTypeControl.SelectedIndex = n;
                this._settingChanged = false;
                // This runs after any nested call, so _config ends as value even when the
                // re-entrant setter stored the combo item.
                _config = value;
            }
            get { return _config; }
        }

        private void HelmholtzCoilConfigPropertyChanged(IDeviceParameter obj) {
            HelmholtzCoilFactorChanged?.Invoke(_config);
        }

        private void SetConfig(HelmholtzCoilConfig c) {
            HelmholtzCoilConfig config = c;
            if(_settingChanged)
                return;
            // Old controls are removed first, so the panel holds only the two controls of the
            // latest configuration.
            this.ControlsPanel.Children.Clear();
            {
                SettingControlTextBox sctbox = new SettingControlTextBox(config.Description);
                sctbox.IsEditable = false;
                ControlsPanel.Children.Add(sctbox);
            }
            {
                SettingControlTextBox sctrl = new SettingControlTextBox(config.CoilFactor);
                // The handler captures the config passed to this call, which is the one whose
                // CoilFactor this box edits, rather than reading _config later.
                sctrl.ParameterValueChanged += delegate(IDeviceParameter parameter) {
                    HelmholtzCoilFactorChanged?.Invoke(config);
                };
                ControlsPanel.Children.Add(sctrl);
            }
        }

        public event DataChangedHandler<HelmholtzCoilConfig> HelmholtzCoilTypeChanged;
        public event DataChangedHandler<HelmholtzCoilConfig> HelmholtzCoilFactorChanged;

        private HelmholtzCoilConfig _config;
        private bool _settingChanged = false;

        private void HelmholtzCoilType_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // This goes through the setter, which rebuilds the panel unless the setter itself
            // caused this selection change.
            CoilConfig = ((HelmholtzCoilConfig)HelmholtzCoilTypeControl.SelectedItem);
            HelmholtzCoilTypeChanged?.Invoke(CoilConfig);
        }
    }
}
