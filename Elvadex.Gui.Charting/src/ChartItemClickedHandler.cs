/*
 * Declares the callback signature for a clicked chart point, passing its PointInfo.
 */
namespace Elvadex.Gui.Charting
{
    public delegate void ChartItemClickedHandler(PointInfo pointInfo);
}
