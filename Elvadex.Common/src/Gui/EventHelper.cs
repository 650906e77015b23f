using System.Windows;
using System.Windows.Controls;

namespace Elvadex.Common.Gui
{
    public static class EventHelper
    {
        /// <summary>
        /// Starts editing a grid cell on the first click: the clicked cell gets the focus and is
        /// selected (its row, when the grid selects full rows).
        /// </summary>
        public static void DataGridPreviewMouseLeftButtonDownEvent(object sender, RoutedEventArgs e)
        {
            DataGridCell cell = e.OriginalSource as DataGridCell ?? DataGridUtils.GetParentOfType<DataGridCell>(e.OriginalSource as DependencyObject);
            if (cell == null || cell.IsEditing || cell.IsReadOnly) return;
            if (!cell.IsFocused) cell.Focus();
            DataGrid dataGrid = DataGridUtils.GetParentOfType<DataGrid>(cell);
            if (dataGrid == null) return;
            if (dataGrid.SelectionUnit != DataGridSelectionUnit.FullRow)
            {
                if (!cell.IsSelected) cell.IsSelected = true;
            }
            else
            {
                DataGridRow row = DataGridUtils.GetParentOfType<DataGridRow>(cell);
                if (row != null && !row.IsSelected) row.IsSelected = true;
            }
        }
    }
}
