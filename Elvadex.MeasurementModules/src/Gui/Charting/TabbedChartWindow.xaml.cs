using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;


namespace Elvadex.MeasurementModules.Gui.Charting
	{
	/// <summary>
	/// Interaction logic for TabbedChartWindow.xaml
	/// </summary>
	public partial class TabbedChartWindow : Window
		{
		/// <summary>
		/// With no names the window opens with no tabs and ChartPanels stays empty.
		/// </summary>
		public TabbedChartWindow(params string[] tabNames)
			{
			InitializeComponent() ;

			// Holds a reference to all the charts
			ChartPanels = new List<LineChartPanel>() ;
			// Removes the design-time "Chart" tab so only the named tabs remain.
			TabControl1.Items.Clear() ;

			// Create one tab for each name in the collection
			foreach (string s in tabNames)
				{
				// Panels are added to ChartPanels in the same order as the names, so index 0
				// matches the first tab.
				TabControl1.Items.Add(Createtab(s)) ;
				}
			}

		/// <summary>
		/// Returns a list of references to all the chart panels
		/// </summary>
		public List<LineChartPanel> ChartPanels { get ; private set ; } 

		// Constructs a new chart tab and adds a chart view to it
		private TabItem Createtab(string nameOfTab)
			{
			// Create a new line chart panel
			LineChartPanel aChartPanel = new LineChartPanel() ;                        

			// Create a new tab page
			TabItem atab = new TabItem() ;
			// Name the tab		
			atab.Header = nameOfTab ;
			// add the panel to the tab
			atab.Content = aChartPanel ;

			// Add a reference to the chart panel to our list of chart panels
			ChartPanels.Add(aChartPanel) ;
			return atab ;
			}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
			{
			// close the window
			this.Close();
			}
		}
	}
