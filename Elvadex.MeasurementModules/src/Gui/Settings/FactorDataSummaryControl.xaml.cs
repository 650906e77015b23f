/*
 * Shows a summary of a factor data bundle. Assigning the bundle recomputes two labels: a maximum
 * power in watts, taken from the smallest amplitude of the bundle's power-limit series, and a
 * factor range, taken from the smallest and largest amplitudes of the bundle's intersecting factor
 * data. Two buttons open modal chart windows that plot the series of that intersecting factor
 * data.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

using Elvadex.MeasurementLogic.Data;
using Elvadex.Common.Data;
using Elvadex.Common;
using Elvadex.MeasurementModules.Gui.Charting;

namespace Elvadex.MeasurementModules.Gui.Settings
{
	public partial class FactorDataSummaryControl : UserControl
	{
		private FactorDataBundle factorDataBundle;

		public FactorDataSummaryControl()
		{
			InitializeComponent();
		}

		public FactorDataSummaryControl(FactorDataBundle factorDataBundle) : this()
		{
			FactorDataBundle = factorDataBundle;
		}

		public FactorDataBundle FactorDataBundle
		{
			get { return factorDataBundle; }
			// Setting the bundle refreshes the labels at once. The parameterless constructor
			// leaves them untouched until a bundle is assigned.
			set { factorDataBundle = value; Refresh(); }
		}

		public void Refresh()
		{
			try
			{
				FrequencyLogMagnitudeSeries series = (FrequencyLogMagnitudeSeries)FactorDataBundle.GetMaxPowerLimit(Double.MaxValue, true/*showTooltips*/);

				// A missing or empty series shows "-". Otherwise the minimum amplitude is
				// converted to watts and rounded to six decimals.
				MaxPowerLabel.Content = "Max Power: " + (series == null || series.Count == 0 ? "-" : Math.Round(((LogMagnitude)series.GetMinAmplitude()).toW(), 6) + " W");

				series = (FrequencyLogMagnitudeSeries) ((FactorData)FactorDataBundle.GetIntersectingFactorData()).GetDefaultSeries();
				// Each bound is rounded to two decimals and followed by its own unit string,
				// giving "min unit .. max unit".
				FactorRangeLabel.Content = "Factor Range: " + (series == null || series.Count == 0 ? "-" : Math.Round(Convert.ToDouble(((LogMagnitude)series.GetMinAmplitude()).Value), 2) + " " + ((LogMagnitude)series.GetMinAmplitude()).UnitString + " .. " + Math.Round(Convert.ToDouble(((LogMagnitude)series.GetMaxAmplitude()).Value), 2) + " " + ((LogMagnitude)series.GetMaxAmplitude()).UnitString);
					
			}
			catch (Exception exc)
			{
				// Failures, including a null bundle, are shown to the user and not rethrown.
				ApplicationMessageHandler.ShowError(exc);
			}
		}

		private void OpenMaxFactorButton_Click(object sender, RoutedEventArgs e)
		{
			FactorData factorData = (FactorData)factorDataBundle.GetIntersectingFactorData();

			// ShowDialog blocks until the chart window is closed.
			ChartWindow chartWindow = new ChartWindow();
			chartWindow.Title = factorDataBundle.Name + " - Combined attenuations";
			chartWindow.ChartData = DataUtils.ToXYDataSeriesCollection((ICollection<FrequencyLogMagnitudeSeries>)factorData.DataSeriesCollection);
			chartWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			chartWindow.ShowDialog();
	
		}

		private void OpenComFactorButton_Click(object sender, RoutedEventArgs e)
		{
			FactorData factorData = (FactorData)factorDataBundle.GetIntersectingFactorData();

			ChartWindow chartWindow = new ChartWindow();
			chartWindow.Title = factorDataBundle.Name + " - Combined factors";
			chartWindow.ChartData = DataUtils.ToXYDataSeriesCollection((ICollection<FrequencyLogMagnitudeSeries>)factorData.DataSeriesCollection);
			chartWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			chartWindow.ShowDialog();

		}
	}
}
