/*
 * MeasurementDataControlView selects which series Draw charts, and MeasurementDataChartViewEnum
 * lists the kinds of chart content.
 */
using Elvadex.Common.Data;
using Elvadex.MeasurementLogic;
using Elvadex.MeasurementLogic.Data;

namespace Elvadex.MeasurementModules.Gui.MeasurementControl
{
    public enum MeasurementDataControlView
    {
        Positions,
        Traces,
        Timeline
    }

    public enum MeasurementDataChartViewEnum
    {
        Measurement,
        Traces,
        NoReferencePosition,
        Results,
        GlobalResult
    }
}
