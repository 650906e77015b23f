/*
 * Callback signature for passing a measurement control's data info.
 */
using Elvadex.MeasurementModules.Gui.MeasurementControl;

namespace Elvadex.MeasurementModules.Gui
{
    public delegate void MeasurementControlDataInfoEventHandler(MeasurementControlDataInfo info);
}
