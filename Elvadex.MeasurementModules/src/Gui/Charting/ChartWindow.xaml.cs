/*
 * Hosts a chart panel in a window that the button closes. Assigning either write-only series
 * property sends the list to ModuleController.DisplayDataInChart for the panel's chart, and Chart
 * exposes that same chart to callers.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Elvadex.Common.Data;
using Elvadex.Gui.Charting;

namespace Elvadex.MeasurementModules.Gui.Charting
{
    /// <summary>
    /// Interaction logic for ChartWindow.xaml
    /// </summary>
    public partial class ChartWindow : Window
    {
        public ChartWindow()
        {
            InitializeComponent();
        }

        public List<XYDataSeries> ChartData1
        {
            set => ModuleController.DisplayDataInChart(ChartPanel.Chart, value);
        }

        public List<XYDataSeries> ChartData
        {
            set => ModuleController.DisplayDataInChart(ChartPanel.Chart, value);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public LineChart Chart => ChartPanel.Chart;
    }
}
