/*
 * Holds a chart's series; its Clear also calls ResetMarker on the chart given at construction,
 * unless that chart is null.
 */
using System.Collections.Generic;

namespace Elvadex.Gui.Charting
{
   public class ChartSeriesCollection : List<ChartSeries>
   {
      readonly ChartBase _parentChart;

      public ChartSeriesCollection(ChartBase parentChart)
      {
         _parentChart = parentChart;
      }

      new public void Clear()
      {
         base.Clear();
         if (_parentChart != null)
            _parentChart.ResetMarker();
      }
   }
}
