/*
 * A WPF user control that wraps a combo box of EntryActionHandler items. Callers fill it with
 * AddEntry, read or set the selection by value or by index, and lock it by disabling the box. Each
 * selection change raises SchemaChanged with the new index. The edit handler calls EditEntry on
 * the selected item and both shows and logs any exception.
 */
namespace Elvadex.MeasurementModules.Gui.Settings
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Elvadex.Common;
    using Elvadex.Common.IO;

    /// <summary>
    /// Interaction logic for EntrySelectionElement.xaml
    /// </summary>
    public partial class EntrySelectionElement : System.Windows.Controls.UserControl
    {
        public event DataChangedHandler<int> SchemaChanged;

        public EntrySelectionElement()
        {
            InitializeComponent();
        }

        public bool IsLocked
        {
            get => this.ListControComboBox.IsEnabled == false;
            set => this.ListControComboBox.IsEnabled = !value;
        }

        public System.Windows.Controls.ComboBox ListControl => this.ListControComboBox;

        public void AddEntry(EntryActionHandler entry)
        {
            this.ListControComboBox.Items.Add(entry);
        }

        public EntryActionHandler SelectedEntry
        {
            // With nothing selected this yields null, but a selected value of any other type makes
            // the cast throw.
            get => (EntryActionHandler)this.ListControComboBox.SelectedValue;
        }

        public int SelectedEntryIndex
        {
            get => this.ListControComboBox.SelectedIndex;
            set => this.ListControComboBox.SelectedIndex = value;
        }

        private void OnEdit(object sender, RoutedEventArgs e)
        {
            try
            {
                EntryActionHandler _sEntry = this.SelectedEntry;
                // With no selection there is nothing to edit, so it returns without a message.
                if (_sEntry == null)
                    return;
                _sEntry.EditEntry();
            }
            catch (Exception _e1)
            {
                ApplicationMessageHandler.ShowMessage(_e1.Message, "", MessageBoxButton.OK, MessageBoxImage.None);
                Log.Error("Entry editing error", _e1);
            }
        }

        private void OnSelection(object sender, SelectionChangedEventArgs e)
        {
            // The index is -1 when the selection is cleared, including when set through
            // SelectedEntryIndex.
            this.SchemaChanged?.Invoke(this.SelectedEntryIndex);
        }
    }
}
