/*
 * Declares the contract for a panel that exposes a line chart and draws measurement series into
 * it, returning the series it displayed.
 */
using Elvadex.Gui.Charting;
using Elvadex.Common.Data;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementModules.Gui.MeasurementControl;
using System.Collections.Generic;

namespace Elvadex.MeasurementModules.Gui.Charting
{
    public interface IChartDrawing
    {
        LineChart Chart { get;}

        List<XYDataSeries> Draw(MeasurementData<XYDataSeries> data, MeasurementControlDataInfo measurementControlDataInfo, bool refresh = true);
    }
}
