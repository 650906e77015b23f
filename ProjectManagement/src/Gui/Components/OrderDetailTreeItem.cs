using System;
using Elvadex.ProjectManagement;
using Elvadex.ProjectManagement.Data;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Diagnostics;
using Elvadex.ProjectManagement.Reports;
using Elvadex.Common;

namespace Elvadex.ProjectManagement.Gui.Components
{
    /// <summary>
    /// Tree node for one order position; its context menu forwards each action to the
    /// OrderDetailDir it was built from.
    /// </summary>
    public class OrderDetailTreeItem : TreeViewItem
    {
        private MenuItem miNewMeasurement;
        private MenuItem miAddMeasurement;
        private MenuItem miPasteMeasurement;
        private MenuItem miOpenDir;
        private readonly OrderBrowser orderBrowser;

        /// <summary>
        /// Initializes a new instance of the <see cref="OrderDetailTreeItem"/> class.
        /// </summary>
        public OrderDetailTreeItem(OrderDetailDir orderDetailDir, OrderBrowser orderBrowser)
        {
            OrderDetailDir = orderDetailDir;
            Header = orderDetailDir.Name;

            // The menu handlers read OrderDetailDir, so it is assigned before the menu is built.
            ContextMenu = CreateOrderDetailEntryContextMenu();

            this.orderBrowser = orderBrowser;
        }

        /// <summary>
        /// Gets or sets the order detail directory.
        /// </summary>
        /// <value>The order detail directory.</value>
        public OrderDetailDir OrderDetailDir { get; private set; }

        /// <summary>
        /// Creates the order detail entry context menu.
        /// </summary>
        /// <returns></returns>
        private ContextMenu CreateOrderDetailEntryContextMenu()
        {
            ContextMenu menu = new ContextMenu();

            // Add new Measurement
            miNewMeasurement = new MenuItem();
            miNewMeasurement.Header = "New Measurement...";
            menu.Items.Add(miNewMeasurement);
            miNewMeasurement.Click += miNewMeasurement_Click;

            // Add existing meassurement
            miAddMeasurement = new MenuItem();
            miAddMeasurement.Header = "Add Measurement...";
            miAddMeasurement.ToolTip = "Add existing measurement to this entry.";
            menu.Items.Add(miAddMeasurement);
            miAddMeasurement.Click += miAddExistingMeasurement_Click;

            // Paste
            miPasteMeasurement = new MenuItem();
            miPasteMeasurement.Header = "Paste Measurement(s)";
            miPasteMeasurement.ToolTip = "Paste measurement(s) to this entry.";
            menu.Items.Add(miPasteMeasurement);
            miPasteMeasurement.Click += miPaste_Click;

            menu.Items.Add(new Separator());

            // Open directory
            miOpenDir = new MenuItem();
            miOpenDir.Header = "Open Directory";
            menu.Items.Add(miOpenDir);
            miOpenDir.Click += miOpenDir_Click;

            menu.Items.Add(new Separator());
            // Remove
            MenuItem miRemoveOrderDetailDir = new MenuItem();
            miRemoveOrderDetailDir.Header = "Remove from view";
            menu.Items.Add(miRemoveOrderDetailDir);
            miRemoveOrderDetailDir.Click += miRemoveOrderDetailDir_Click;

            // Create Report
            MenuItem miCreateReport = new MenuItem();
            miCreateReport.Header = "Create Report";
            menu.Items.Add(miCreateReport);
            miCreateReport.Click += miCreateReport_Click;

            return menu;
        }

        #region Event Handler
        /// <summary>
        /// Opens the explorer.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void miOpenDir_Click(object e, RoutedEventArgs o)
        {
            // Hands the folder path to the shell, which opens it in the default file browser.
            Process.Start(OrderDetailDir.Path);
        }

        /// <summary>
        /// Handles the Click event of the miNewMeasurement control.
        /// </summary>
        /// <remarks>
        /// Creates a new measurement at this order detail position and adds
        /// it to the list.
        /// </remarks>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void miNewMeasurement_Click(object e, RoutedEventArgs o)
        {
            OrderDetailDir.CreateNewMeasurement();
        }

        /// <summary>
        /// Handles the Click event of the miAddMeasurement control.
        /// </summary>
        /// <remarks>
        /// Show open file dialog and add file to order entry.
        /// </remarks>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void miAddExistingMeasurement_Click(object e, RoutedEventArgs o)
        {
            OrderDetailDir.AddExistingMeasurement();
        }

        /// <summary>
        /// Handles the Click event of the miPasteMeasurement control.
        /// </summary>
        /// <remarks>
        /// Take measurements from the clipboard and saves them to the position 
        /// in the project item tree.
        /// </remarks>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void miPaste_Click(object e, RoutedEventArgs o)
        {
            OrderDetailDir.PasteMeasurements();
        }

        /// <summary>
        /// Removes order detail dir node from tree view.
        /// Path remains.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void miRemoveOrderDetailDir_Click(object e, RoutedEventArgs o)
        {
            // Remove from order dir
            OrderDetailDir.OrderDir.GetOrderDetailDirs().Remove(OrderDetailDir);

            // and remove the tree item from its parent
            var parent = (TreeViewItem)this.Parent;
            // Assumes the parent is a TreeViewItem; if the node sat directly in a TreeView, the
            // cast would throw.
            parent.Items.Remove(this);

            // Need to go for the main application, because it is possible, that
            // only the tree item has been focused
            var mainWindow = (OrderBrowser)Application.Current.MainWindow;
            if (mainWindow != null)
            {
                // Saves the view so that the removal persists; the folder on disk is left as it
                // is.
                mainWindow.SaveView(null);
            }
        }

        /// <summary>
        /// Handles the Click event of the miCreateReport control.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        /// <remarks>
        /// Creates the report for this order detail directory.
        /// </remarks>
        private void miCreateReport_Click(object e, RoutedEventArgs o)
        {
            // The wait cursor covers report creation, and the finally block resets it even when an
            // error is shown.
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                CalReport report = new CalReport();
                // Any exception is reported to the user rather than passed on to the WPF
                // dispatcher.
                report.CreateReport(OrderDetailDir);

            }
            catch (Exception ex)
            {
                ApplicationMessageHandler.ShowError(ex);
            }
            finally
            {
                // Null gives each element back its own cursor.
                Mouse.OverrideCursor = null;
            }
        }
        #endregion

    }
}
