/*
 * Shows string key/value pairs in a data grid, with a context menu to insert and delete rows and a
 * callback when a cell edit ends. Insertions and deletions change the bound list directly, and the
 * grid is refreshed afterwards. Setting the list also copies its read-only flag onto the grid.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Elvadex.Common.Data;

namespace Elvadex.Common.Gui
{
    /// <summary>
    /// Interaction logic for PropertiesDataTable.xaml
    /// </summary>
    public partial class PropertiesDataTable : UserControl
    {
        /// <summary>
        /// Called with the row's key and the edited text before the edit is committed; if it
        /// throws, the edit is cancelled.
        /// </summary>
        public DataChangedHandler<WritableKeyValuePair<string, string>> EntryChanged;

        public PropertiesDataTable()
        {
            InitializeComponent();
        }

        public KeyValuePairList<string, string> Data
        {
            get { return (KeyValuePairList<string, string>)DataTableControl.ItemsSource; }
            set
            {
                DataTableControl.IsReadOnly = value.IsReadOnly;
                DataTableControl.ItemsSource = value;
            }
        }

        private void ContextMenu_OnOpened(object sender, RoutedEventArgs e)
        {
            MenuItemDeleteRow.IsEnabled = DataTableControl.SelectedItems.Count > 0;
        }

        private void InsertBeforeMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            DataTableControl.CommitEdit();
            int irow = DataTableControl.SelectedIndex;
            // With no selection SelectedIndex is -1, so the new row goes to the top of the list.
            irow = Math.Max(0, irow);
            InsertRow(irow);
        }
        private void InsertAfterMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            DataTableControl.CommitEdit();
            int irow = DataTableControl.SelectedIndex + 1;
            irow = Math.Max(0, irow);
            InsertRow(irow);
        }

        private void InsertRow(int irow)
        {
            Data.Insert(irow, new WritableKeyValuePair<string, string>("", ""));
            // The list is changed directly, so the grid needs a refresh to show the new row.
            DataTableControl.Items.Refresh();
        }

        private void DeleteMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            DataTableControl.CommitEdit();
            foreach (var item in DataTableControl.SelectedItems)
            {
                Data.Remove((WritableKeyValuePair<string, string>)item);
            }
            DataTableControl.Items.Refresh();
        }

        private void DataTable_OnCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // The row is found by its grid index; the key comes from the existing row and only the
            // value comes from the text box.
            var row = (WritableKeyValuePair<string, string>) DataTableControl.Items[e.Row.GetIndex()];

            var tbEdit = e.EditingElement as TextBox;
            if (tbEdit != null) 
            {
                try
                {
                    EntryChanged?.Invoke(new WritableKeyValuePair<string, string>(row.Key, tbEdit.Text));
                }
                catch (Exception)
                {
                    e.Cancel = true;
                }
            }
        }
    }
}
