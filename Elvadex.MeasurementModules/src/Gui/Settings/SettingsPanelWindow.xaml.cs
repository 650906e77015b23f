/*
 * Hosts a settings panel that can close itself when it loses activation or keyboard focus, then
 * hands focus back to its owner window; CloseOnDeactivated turns this on. OnClosing records
 * whether a close is going ahead, and the Deactivated handler checks that so deactivation during
 * closing does not call Close again.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Elvadex.MeasurementModules.Gui.Settings
{
    /// <summary>
    /// Interaction logic for SettingsPanelWindow.xaml
    /// </summary>
    public partial class SettingsPanelWindow
    {
        public SettingsPanelWindow()
        {
            InitializeComponent();
            this.Deactivated += new EventHandler(SettingsPanelWindow_Deactivated);
        }

        private bool _closeOnDeactivated;
        private bool _isClosing;

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // Read after base.OnClosing so that any handler that cancels is taken into account; a
            // cancelled close sets the flag back to false.
            _isClosing = !e.Cancel;
        }

        public bool CloseOnDeactivated
        {
            get { return _closeOnDeactivated; }
            set { _closeOnDeactivated = value; }
        }

        public System.Windows.Controls.StackPanel Controls
        {
            get { return ControlsPanel; }
        }

        private void ToolStripDropDown_FocusChanged(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Unlike the deactivation path, this path requires the window to still be active.
            if (IsVisible && IsActive && CloseOnDeactivated)
            {
                Close();
                Owner.Focus();
            }
        }

        private void SettingsPanelWindow_Deactivated(object sender, EventArgs e)
        {
            // Only a visible panel that is not already closing is closed, and focus is handed to the owner after the close.
            if (IsVisible && !_isClosing && CloseOnDeactivated)
            {
                Close();
                Owner.Focus();
            }
        }
    }
}
