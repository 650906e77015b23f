/*
 * User control that pairs a text label with a button and runs a caller-supplied Action on each
 * click. The action can be passed to the constructor or assigned later through ButtonAction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Elvadex.MeasurementLogic.Data;

namespace Elvadex.MeasurementModules.Gui.Settings
{
    /// <summary>
    /// Interaction logic for SettingControlButton.xaml
    /// </summary>
    public partial class SettingControlButton : UserControl
    {
        public Action ButtonAction { get; set; }

        /// <summary>
        /// The parameterless form, used by XAML, starts with no action, so clicks do nothing until
        /// ButtonAction is set.
        /// </summary>
        public SettingControlButton():this(null)
        {
        }

        public SettingControlButton(Action buttonAction)
        {
            this.ButtonAction = buttonAction;

            this.InitializeComponent();
        }

        public String Label
        {
            // Returns null when no content has been set, rather than throwing.
            get => this.LabelControl.Content?.ToString();
            set => this.LabelControl.Content = value;
        }


        public String ButtonLabel
        {
            get => this.ButtonControl.Content?.ToString();
            set => this.ButtonControl.Content = value;
        }

        private void ButtonControl_OnClick(object sender, RoutedEventArgs e)
        {
            // The null-conditional call makes clicks with no action assigned harmless.
            this.ButtonAction?.Invoke();
        }
    }
}
