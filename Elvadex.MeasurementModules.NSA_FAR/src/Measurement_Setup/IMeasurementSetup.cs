using System.Collections.Generic;
using System.Windows;
using Elvadex.MeasurementModules.NSA_FAR.Measurement_Logic;
using Elvadex.MeasurementModules.NSA_FAR.Measurement_Setup;

namespace Elvadex.MeasurementModules.NSA_FAR.Measurement_Setup {

	/// <summary>
	/// A setup supplies the logic for a probe isotropy measurement and its own settings controls.
	/// </summary>
	public interface IMeasurementSetup {

		/// <summary>
		/// Measurement logic for measuring probe isotropy
		/// </summary>
		Measurement_Logic.MeasurementLogic ProbeIsotropyRotMeasurementLogic { get; }

		/// <summary>
		/// Method returns all UI elements of the setup, to be displayed in the settings window.
		/// </summary>
		List<UIElement> GetSettingsUiElements();
	}
}
