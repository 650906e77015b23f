/*
 * Delegate handling a data-grid cell click, receiving that cell's CellInfo.
 */
namespace Elvadex.Common.Gui
{
    public delegate void DataGridCellClickHandler(CellInfo cellInfo);
}
