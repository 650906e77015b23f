using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace Elvadex.Common.Gui
{
    /// <summary>
    /// Static helpers for finding, reading and focusing cells in a WPF DataGrid, including rows and
    /// cells that virtualization has not generated yet.
    /// </summary>
    public class DataGridUtils
    {
        /// <summary>
        /// Returns the row's position among the item containers of the grid that owns it.
        /// </summary>
        public static int GetTableRowIndex(System.Windows.Controls.DataGridRow row)
        {
            return (ItemsControl.ItemsControlFromItemContainer(row) as DataGrid).ItemContainerGenerator.IndexFromContainer(row);
        }

        public static DataGridCell GetTableCell(DataGrid dataGrid, int rowIndex, int columnIndex)
        {
            // Valid rows are 0 to Items.Count - 1, so a grid with 5 items accepts 0..4 and an
            // empty grid rejects every index.
            if (rowIndex < 0 || rowIndex > dataGrid.Items.Count - 1)
            {
                throw new ArgumentException(string.Format("{0} is an invalid rowIndex index.", rowIndex));
            }
            if (columnIndex < 0 || columnIndex > dataGrid.Columns.Count - 1)
            {
                throw new ArgumentException(string.Format("{0} is an invalid columnIndex index.", columnIndex));
            }

            object item = dataGrid.Items[rowIndex];
            
            // Under virtualization a row outside the viewport has no container, so
            // ContainerFromIndex returns null until the row is scrolled into view.
            var dataGridRow = dataGrid.ItemContainerGenerator.ContainerFromIndex(rowIndex) as System.Windows.Controls.DataGridRow;
            if (dataGridRow == null)
            {
                // Scrolling generates the row's container so the second lookup can find it; the
                // result can still be null.
                dataGrid.ScrollIntoView(item);
                dataGridRow = dataGrid.ItemContainerGenerator.ContainerFromIndex(rowIndex) as System.Windows.Controls.DataGridRow;
            }
            if (dataGridRow != null)
            {
                DataGridCell cell = GetTableCell(dataGrid, dataGridRow, columnIndex);
                if (cell != null)
                {
                    return cell;
                }
            }

            // Null means the row or cell could not be generated, so callers must check for it.
            return null;
        }

        public static object GetTableCellValue(System.Windows.Controls.DataGridRow row, DataGridCell cell)
        {
            // The column must be a bound column with a Binding; its path names a property of the
            // row item, read through TypeDescriptor so custom type descriptors are honoured.
            string propertyName = ((cell.Column as DataGridBoundColumn).Binding as Binding).Path.Path;
            object rowItem = row.Item;
            return TypeDescriptor.GetProperties(rowItem)[propertyName].GetValue(rowItem);
        }

        /// <summary>
        /// scrolls to given cell
        /// </summary>
        public static void ScrollToCell(DataGrid dataGrid, int rowIndex, int columnIndex)
        {
            // if cannot locate the viewelement, return
            if (dataGrid == null) return;

            // if there is no cell on rowIndex and columnIndex, return
            if (dataGrid.Items.Count <= rowIndex || rowIndex < 0) return;
            // Out-of-range or null input is ignored silently here, while GetTableCell throws for
            // bad indices.
            if (dataGrid.Columns.Count <= columnIndex || columnIndex < 0) return;

            // get item on row index
            object item = dataGrid.Items[rowIndex];

            // if row is not loaded yet (your datagrid row height is not constant), 
            // then scroll your wpf datagrid so that the row with item you are trying to 
            // to locate is visible in visual tree
            dataGrid.ScrollIntoView(item, dataGrid.Columns[columnIndex]);

            // locate the cell
            DataGridCell cell = GetTableCell(dataGrid, rowIndex, columnIndex);
            // if we are able to locate the cell
            if (cell != null)
            {
                // switch the keyboard focus to that
                cell.Focus();

                // set it as current cell in datagrid
                dataGrid.CurrentCell = new DataGridCellInfo(cell);
                // single select code
                if (dataGrid.SelectionUnit.Equals(DataGridSelectionUnit.Cell))
                {
                    // In cell selection mode the previous selection is dropped so only the new
                    // cell stays selected; in other modes the cell is added to the existing
                    // selection.
                    dataGrid.SelectedCells.Clear();
                }
                // multiselect
                if (!dataGrid.SelectedCells.Contains(dataGrid.CurrentCell))
                    dataGrid.SelectedCells.Add(dataGrid.CurrentCell);
            }
        }

        /// <summary>
        /// Given the datagrid and row, locate the cell specified by column
        /// </summary>
        public static DataGridCell GetTableCell(DataGrid dataGrid, System.Windows.Controls.DataGridRow rowContainer, int column)
        {
            // check if row is valid
            if (rowContainer != null)
            {
                // set values
                DataGridCellsPresenter presenter =
                    FindVisualChild<DataGridCellsPresenter>(rowContainer);
                // presenter will be null if it is not in the current view
                if (presenter == null)
                {
                    // make the datagrid update elements
                    rowContainer.ApplyTemplate();
                    // ApplyTemplate builds the row's visual tree so the cells presenter exists
                    // before the cell lookup.
                    presenter = FindVisualChild<DataGridCellsPresenter>(rowContainer);
                }
                if (presenter != null)
                {
                    // if cell is in the current view, 
                    // it should be able to be located.
                    DataGridCell cell =
                        presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;
                    // if cell is not in current view, horizional scrolling did not happen,
                    // which means cell in current column is not in the visual tree of wpf
                    if (cell == null)
                    {
                        // x scrolling on demand - column mechanism, often, a solution for virtualizing mode
                        dataGrid.ScrollIntoView(rowContainer.Item, dataGrid.Columns[column]);
                        // Columns are virtualized too, so horizontal scrolling generates the cell
                        // for this second lookup; otherwise null is returned.
                        cell = presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;
                        //  get the cell again to avoid the null
                    }

                    return cell;
                }
            }

            // return null if cell cannot be located according to function parameters passed in
            return null;
        }

        /// <summary>
        /// to find presenter, a visual tree child node in datagridrow.
        /// presenter's item container generator can return cell with container from index.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            // get the child count of the parent dependency object. If count > 0,
            // check if it is the child that you are trying to locate
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                // retrieve a child
                var child = VisualTreeHelper.GetChild(obj, i);
                // check if not null
                if (child != null &&
                    child is T)
                {
                    // return
                    return (T)(object)child;
                }

                // if no, try look recursively into the child dependency objects of
                // the object you are looking at
                T childOfChild = FindVisualChild<T>(child);
                // Depth-first search, so the first match in child order wins, and each child is
                // checked before the search descends into it.
                if (childOfChild != null)
                    return childOfChild;
            }

            // Null when no descendant of type T exists.
            return null;
        }

        public static System.Windows.Controls.DataGridRow GetDataGridRow(DataGrid grid, Point point)
        {
            // The point is relative to the grid; walking up from the hit visual yields the
            // enclosing row, or null when the point is over no row.
            DependencyObject inputElement = VisualTreeHelper.HitTest(grid, point).VisualHit;
            System.Windows.Controls.DataGridRow tableRow = GetParentOfType<System.Windows.Controls.DataGridRow>(inputElement);

            return tableRow;
        }

        /// <summary>
        /// search for a certain type of parent related to a dependency object
        /// </summary>
        public static T GetParentOfType<T>(DependencyObject element) where T : DependencyObject
        {
            Type type = typeof(T);
            if (element == null) return null;
            DependencyObject parent = VisualTreeHelper.GetParent(element);

            // workaround for items that are not visual
            if (parent == null && ((FrameworkElement)element).Parent != null)
            {
                // Elements outside the visual tree, such as flow document content, report their
                // parent only through the logical Parent property.
                parent = ((FrameworkElement)element).Parent;
            }
            if (parent == null) return null;

            // Subclasses of T also match, so the nearest ancestor of T or a derived type is
            // returned.
            if (parent.GetType() == type ||
                parent.GetType().IsSubclassOf(type))
            {
                return parent as T;
            }

            return GetParentOfType<T>(parent);
        }
        
        /// <summary>
        /// Plain data row, separate from the WPF DataGridRow, that holds cell values and the row's
        /// index.
        /// </summary>
        public class DataGridRow
        {
            public DataGridRow(IDataGridCell[] cells, int index)
            {
                Cells = cells;
                Index = index;
            }
            public IDataGridCell[] Cells { get; private set; }
            public int Index { get; private set; }
        }
        
        public interface IDataGridCell
        {
            object Value { get; set; }
        }

        /// <summary>
        /// Value is stored as object, so the setter accepts values of any type, not only T.
        /// </summary>
        public class DataGridCell<T> : IDataGridCell
        {
            private object _value;

            public DataGridCell()
            {
            }

            public DataGridCell(T val)
            {
                _value = val;
            }

            public virtual object Value
            {
                get { return _value; }
                set { _value = value; }
            }
        }
    }
}
