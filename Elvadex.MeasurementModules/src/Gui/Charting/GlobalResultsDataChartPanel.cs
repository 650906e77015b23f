/*
 * Draws only the single result series of a measurement. The base panel draws first. If
 * ChartDrawing is still null afterwards, the ResultData series goes to
 * ModuleController.DisplayDataInChart, with point shapes shown as DrawPointShapes says.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

using Elvadex.Common.Data;
using Elvadex.Gui.Charting;

using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementModules.Gui.MeasurementControl;

namespace Elvadex.MeasurementModules.Gui.Charting
{
    public class GlobalResultsDataChartPanel : FrequencySeriesChartPanel
    {
        #region Fields
        private bool drawPointShapes;
        #endregion
        #region Props
        public bool DrawPointShapes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return drawPointShapes; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { drawPointShapes = value; }
        }
        #endregion
        #region Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override List<XYDataSeries> Draw(MeasurementData<XYDataSeries> data, MeasurementControlDataInfo measurementControlDataInfo, bool refresh = true)
        {
            List<XYDataSeries> drawnData = base.Draw(data, measurementControlDataInfo);
            // When ChartDrawing is set, the base panel's list is returned as it is and nothing
            // more is drawn here.
            if (ChartDrawing != null) return drawnData;

            List<XYDataSeries> dataToDraw = new List<XYDataSeries>();
            // A null ResultData leaves the list empty, so the chart is still updated but shows no
            // series.
            if (data.ResultData != null) dataToDraw.Add(data.ResultData);
            
            ModuleController.DisplayDataInChart(Chart, dataToDraw, DrawPointShapes, refresh, null);
            return dataToDraw;
        }
        #endregion

        #region Constructors
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GlobalResultsDataChartPanel()
        {
        }
        #endregion

    }
}
