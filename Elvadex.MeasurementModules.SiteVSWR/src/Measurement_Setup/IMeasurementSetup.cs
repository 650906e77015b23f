using Elvadex.MeasurementModules.SiteVSWR.Measurement_Logic;
using System.Collections.Generic;
using System.Windows;
using Daltalix.Measurement.Plugins;
using Elvadex.MeasurementModules.SiteVSWR.Measurement_Logic.Settings;

namespace Elvadex.MeasurementModules.SiteVSWR.Measurement_Setup
{
    /// <summary>
    /// Measurement setup interface.
    /// </summary>
    public interface IMeasurementSetup
    {
        /// <summary>
        /// Gets specific settings UI elements.
        /// </summary>
        /// <returns>specific settings UI elements</returns>
        List<UIElement> GetSettingsUiElements();

        /// <summary>
        /// Measurement logic.
        /// </summary>
        Measurement_Logic.MeasurementLogic ProbeIsotropyRotMeasurementLogic { get; }
    }
}
