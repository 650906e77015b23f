/*
 * A measurement module exposes its user interface as a WPF UserControl.
 */
using Elvadex.MeasurementLogic;
using System.Windows.Controls;

namespace Elvadex.MeasurementModules
{
    public interface IMeasurementModule
    {
        UserControl Gui { get; }
    }
}
