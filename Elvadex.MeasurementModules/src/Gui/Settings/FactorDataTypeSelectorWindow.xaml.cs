/*
 * Modal-style picker window that fills a combo box with every FactorDataType value and reports
 * whether the user confirmed. Callers read IsCanceled after the window closes and use SelectedType
 * only when it is false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Elvadex.MeasurementLogic.Data;

namespace Elvadex.MeasurementModules.Gui.Settings
{
    /// <summary>
    /// Interaction logic for FactorDataTypeSelectorWindow.xaml
    /// </summary>
    public partial class FactorDataTypeSelectorWindow : Window
    {
        public FactorDataTypeSelectorWindow()
        {
            InitializeComponent();

            foreach (var variable in Enum.GetValues(typeof(FactorDataType)))
            {
                this.CbFactorType.Items.Add(variable);            
            }

            // Preselects the first enum value so SelectionBoxItem holds an item before the user
            // touches the list.
            this.CbFactorType.SelectedIndex = 0;
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            this.IsCanceled = false;
            this.Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.IsCanceled = true;
            this.Close();
        }

        /// <summary>
        /// Starts true, so closing the window any way other than OK still reads as canceled.
        /// </summary>
        public bool IsCanceled { get; private set; } = true;
        public FactorDataType SelectedType => (FactorDataType)this.CbFactorType.SelectionBoxItem;
    }
}
