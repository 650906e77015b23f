/*
 * Wraps an XYSeriesDataTable in a user control that selects by cell, passes its series list
 * through and exposes the table itself. Each time the table gets focus, it reads the application
 * session and disables clipboard copying while the active measurement is in demo mode.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Elvadex.Common.Data;
using Elvadex.Common.Gui;

namespace Elvadex.MeasurementModules.Gui.Charting
{
    /// <summary>
    /// Interaction logic for ChartDataTablePanel.xaml
    /// </summary>
    public partial class ChartDataTablePanel : UserControl
    {
        public ChartDataTablePanel()
        {
            InitializeComponent();

            DataTableControl.SelectionUnit = DataGridSelectionUnit.Cell;
        }

        public List<XYDataSeries> Data
        {
            get => DataTableControl.Data;
            set => DataTableControl.Data = value;
        }

        public XYSeriesDataTable DataTable => DataTableControl;

        private void XYSeriesDataTable_GotFocus(object sender, RoutedEventArgs e)
        {
            // If Application.Current is null, the ?. makes the whole lookup null, so the session
            // check below skips the update.
            IApplicationSession session = (IApplicationSession)Application.Current?.Properties[typeof(IApplicationSession)];
            if (session != null)
            {
                DataTableControl.CopyToClipboardDisabled = ((MeasurementModule)session.ActiveMeasurement).IsDemoMode;
            }
        }
    }
}
