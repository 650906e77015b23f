/*
 * A WPF panel that hosts a line chart, turns off automatic zero inclusion and turns on tight X
 * scaling at construction, and starts with its log-axis buttons collapsed. Each radio-button
 * handler sets one axis to linear or logarithmic and then calls Refresh.
 */
using System.Windows;
using System.Windows.Controls;


namespace Elvadex.MeasurementModules.Gui.Charting
	{
	/// <summary>
	/// Interaction logic for LineChartPanel.xaml
	/// </summary>
	public partial class LineChartPanel : UserControl
		{
		public LineChartPanel()
			{
			// This must run first, because the hosted chart and the axis controls exist only after
			// the XAML loads.
			InitializeComponent() ;

			// Configure the chart hosted in the panel
			Elvadex.Gui.Charting.LineChart c = (Elvadex.Gui.Charting.LineChart)LineChart.Child ;
			c.AutoincludeZero = false ;
			c.XAxisTightScaling = true ;
			IsAxisLogControlsVisible = false ;
			}

		public Elvadex.Gui.Charting.LineChart Chart
			{
			get
				{ 
				return (Elvadex.Gui.Charting.LineChart)LineChart.Child ; 
				}
			}
		public bool IsAxisLogControlsVisible
			{
			get
				{
				// Reports false for both Hidden and Collapsed.
				return (LogAxisControls.Visibility == Visibility.Visible) ;
				}
			set
				{
				LogAxisControls.Visibility = value ? Visibility.Visible : Visibility.Collapsed ;
				}
			}

		private void RbButtonLinearX_Checked(object o, RoutedEventArgs x)
			{
			Chart.XAxisLog = false ;
			Chart.Refresh();
			}

		private void RbButtonLogX_Checked(object o, RoutedEventArgs x)
			{
			Chart.XAxisLog = true ;
			Chart.Refresh();
			}

		private void RbButtonLinearY_Checked(object o, RoutedEventArgs x)
			{
			Chart.YAxisLog = false ;
			Chart.Refresh();
			}

		private void RbButtonLogY_Checked(object o, RoutedEventArgs x)
			{
			Chart.YAxisLog = true ;
			Chart.Refresh();
			}
		}
	}
