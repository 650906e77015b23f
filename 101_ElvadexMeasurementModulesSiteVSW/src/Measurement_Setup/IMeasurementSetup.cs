using Elvadex.MeasurementModules.SiteVSWR.Measurement_Logic;
using System.Collections.Generic;
using System.Windows;
using Daltalix.Measurement.Plugins;
using Elvadex.MeasurementLogic.Scanning.Measurement;
using Elvadex.MeasurementModules.SiteVSWR.Measurement_Logic.Settings;
using Elvadex.MeasurementModules.SiteVSWR.Measurement_Logic.Data;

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
        MeasurementLogic ProbeIsotropyRotMeasurementLogic { get; }
    }
}
