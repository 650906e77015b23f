/*
 * Finds the row and cell containers of a WPF DataGrid by index. With virtualization, a container
 * exists only for realized items. So GetRow and GetCell first ask the container generator; if it
 * returns null, they scroll the item or column into view and ask once more. The result can still
 * be null. GetCell then searches the row's visual tree for its cells presenter.
 */
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Elvadex.Common
{
    public static class DataGridHelper
    {
        public static DataGridCell GetCell(DataGrid dg, int row, int column)
        {
            // Asserts run only in debug builds; in release an out-of-range index fails at the
            // Items or Columns indexer instead.
            Debug.Assert(dg != null);
            Debug.Assert(row >= 0);
            Debug.Assert(column >= 0);

            DataGridRow rowel = GetRow(dg, row);
            if (rowel != null)
            {
                DataGridCellsPresenter presenter = GetVisualChild<DataGridCellsPresenter>(rowel);
                if (presenter != null)
                {
                    DataGridCell cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);

                    if (cell == null)
                    {
                        // Scrolling realizes the cell of that column, and the lookup is then
                        // repeated.
                        dg.ScrollIntoView(rowel, dg.Columns[column]);
                        cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
                    }

                    return cell;
                }
            }

            return null;
        }

        public static DataGridRow GetRow(DataGrid dg, int index)
        {
            Debug.Assert(dg != null);
            Debug.Assert(index >= 0);

            DataGridRow rowel = (DataGridRow)dg.ItemContainerGenerator.ContainerFromIndex(index);

            if (rowel == null)
            {
                dg.ScrollIntoView(dg.Items[index]);
                rowel = (DataGridRow)dg.ItemContainerGenerator.ContainerFromIndex(index);
            }

            return rowel;
        }

        /// <summary>
        /// Depth-first search that returns the first descendant of type T in visual-tree order, or
        /// null when none is found.
        /// </summary>
        private static T GetVisualChild<T>(Visual parent) where T : Visual
        {
            T child = default(T);
            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }
    }
}
