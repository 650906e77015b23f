/*
 * Each construction registers a class handler for PreviewMouseLeftButtonDown on the runtime type,
 * sending that event to EventHelper.DataGridPreviewMouseLeftButtonDownEvent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Elvadex.Common.Gui
{
    public class SingleClickEditingDataGrid : DataGrid
    {
        public SingleClickEditingDataGrid()
        {
            EventManager.RegisterClassHandler(GetType(), 
                PreviewMouseLeftButtonDownEvent, new RoutedEventHandler(EventHelper.DataGridPreviewMouseLeftButtonDownEvent));
        }
    }
}
