/*
 * Holds the measurement data view together with the currently selected position and trace, both on
 * XYDataSeries, so callers can pass them around as one object.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Gui.Charting;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementModules.Gui;
using Microsoft.Win32;

namespace Elvadex.MeasurementModules.Gui.MeasurementControl
{
	public class MeasurementControlDataInfo 
	{
		
		public MeasurementDataControlView View { get; set; }
		public MeasurementPositionData<XYDataSeries> SelectedPosition { get; set; }
		public MeasurementPositionTraceData<XYDataSeries> SelectedTrace { get; set; }
	}
}
