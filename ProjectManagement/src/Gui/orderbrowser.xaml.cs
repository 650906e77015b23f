/*
 * Shows a project browser window: a tree of orders grouped by category, with a grid of the
 * measurements that belong to the selected category, order or order detail. Selecting a tree node
 * rebuilds the grid. That rebuild maps each measurement to its order detail directory, subscribes
 * to that directory's change events and puts file monitors on the detail files, so that edits on
 * disk or in memory rebuild the grid again. Grid rows wrap each measurement, and their setters
 * write edits straight back through the directory's Save. Closing the window first closes every
 * open detail window, then saves the view, the expanded tree nodes and the session, and exits the
 * process.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Elvadex.Common;
using Elvadex.Common.Gui;
using Elvadex.Common.IO;
using Elvadex.Gui;
using Elvadex.Hardware;
using Elvadex.ProjectManagement.Data;
using Elvadex.ProjectManagement.Gui.Components;

namespace Elvadex.ProjectManagement.Gui
{
    /// <summary>
    /// Interaction logic for OrderBrowser.xaml
    /// </summary>
    public partial class OrderBrowser
    {
        #region Variables
        /// <summary>
        /// Maps every measurement shown in the grid to the order detail directory it came from. It
        /// is rebuilt on each refresh and used to delete or remove rows, to filter change events
        /// and to find the directories to reload after a file change.
        /// </summary>
        private Dictionary<OrderDetailMeasurement, OrderDetailDir> _measurementParents;
        private int _lastItemsCount;
        /// <summary>
        /// Guards the rebuild of the grid data and of the measurement map in
        /// RefreshCurrentMeasurements.
        /// </summary>
        private readonly object _measurementsDataLock = new object();
        private ICommand _newOrderCommand;
        /// <summary>
        /// Cache of order detail tree items keyed by directory path, so a reload reuses the same
        /// item for the same path. It is reset only by LoadOrders, and it must exist before any
        /// order item is created because FillOrderInfo reads it.
        /// </summary>
        private Dictionary<string, OrderDetailTreeItem> _orderDetailDirs;
        private int _selectedTabIndex;
        /// <summary>
        /// Detail that the new-measurement button acts on. It is set only when a single detail node
        /// is selected and is null for category and order selections.
        /// </summary>
        private OrderDetailDir _selectedOrderDetailDir;
        private OrderDir _selectedOrderDir;
        private ICommand _settingsPathsCommand;
        private ICommand _testSystemCommand;
        /// <summary>
        /// Monitors on the detail files of the current selection. They are replaced on each new
        /// selection and kept as they are on reloads triggered by the monitors themselves.
        /// </summary>
        private List<FileMonitor> _fileMonitors;

        #endregion Variables

        /// <summary>
        ///     Initializes a new instance of the <see cref="OrderBrowser" /> class.
        /// </summary>
        /// <param name="session">The session.</param>
        public OrderBrowser(Session session)
        {
            // Session is assigned before InitializeComponent and before DataContext is set, so
            // bindings to the Session property and the checks below find it.
            Session = session;
            InitializeComponent();

            // The test-system menu item starts checked in any mode other than Production.
            miTestSystem.IsChecked = Session.OperationMode != OperationMode.Production;
            UpdateAvailableLabel.Cursor = Cursors.Hand;
            UpdateAvailableLabel.Visibility = Visibility.Collapsed;

            Grid2.Background = MeasurementsDataGrid.Background;
            DetailInfoPanel.Visibility = Visibility.Collapsed;

            // The handler is attached before LoadOrders fills the tree, so selection changes made
            // while restoring nodes are handled the same way as user clicks.
            ProjectsTreeView.SelectedItemChanged += ProjectsTreeView_OnSelectedItemChanged;
            DataContext = this;
            LoadOrders();
        }

        #region Public methods

        /// <summary>
        ///     Adds the order dir.
        /// </summary>
        /// <param name="orderDir">The order dir.</param>
        public void AddOrderDir(OrderDir orderDir)
        {
            // A null order is ignored, for example when creating the order gave nothing back.
            if (orderDir == null)
            {
                return;
            }

            CategoryTreeItem item = null;

            // check if root item is already in list
            foreach (CategoryTreeItem parentItem in ProjectsTreeView.Items)
            {
                // Categories are matched by exact header text. A new order goes at the end of its
                // category, or under a new category at the end of the tree, and is only sorted
                // into place on the next full reload.
                if ((string)parentItem.Header == orderDir.Category)
                {
                    item = parentItem;
                    break;
                }
            }

            // create root item
            if (item == null)
            {
                item = new CategoryTreeItem(orderDir.Category);
                ProjectsTreeView.Items.Add(item);
            }

            // create sub dir item
            var subItem = CreateTreeViewItem(orderDir);
            item.Items.Add(subItem);
        }

        /// <summary>
        ///     Loads the orders.
        /// </summary>
        public void LoadOrders()
        {
            // A fresh cache means every detail tree item is created anew. This must happen before
            // the tree is rebuilt, because CreateTreeViewItem reads the cache through
            // FillOrderInfo.
            _orderDetailDirs = new Dictionary<string, OrderDetailTreeItem>();

            try
            {
                ProjectsTreeView_OnReloadOrders(Session.LoadOrders());

                // Expanded state comes from the saved session data and not from the current tree,
                // which is what sets this apart from ReloadOrders.
                TreeViewSetExpandedNodes(Session.SessionData.ExpandedTreeNodes);

                Title = "Project Management  (build " + Globals.ApplicationBuild + ")";
                if (Session.OperationMode != OperationMode.Production)
                {
                    // For example, with OperationMode.Testing the title ends in "  * TESTING *".
                    Title += "  * " + Session.OperationMode.ToString().ToUpper() + " *";
                }
            }
            catch (Exception ex)
            {
                ApplicationMessageHandler.ShowError("Loading projects failed", ex);
            }
        }

        /// <summary>
        ///     Reloads the orders.
        /// </summary>
        public void ReloadOrders()
        {
            // Keeps the detail item cache and the current expanded nodes, so the tree looks the
            // same after the orders are read again.
            try
            {
                var expandedNodes = TreeViewGetExpandedNodes();

                List<OrderDir> orders = Session.LoadOrders();

                ProjectsTreeView_OnReloadOrders(orders);
                TreeViewSetExpandedNodes(expandedNodes);
            }
            catch (Exception ex)
            {
                ApplicationMessageHandler.ShowError("Loading projects failed", ex);
            }
        }

        /// <summary>
        ///     Called when the order browser is closing
        /// </summary>
        private void OrderBrowser_OnClosing(object sender, CancelEventArgs e)
        {
            // Every open detail window must close before the browser can. If any of them stays
            // open, for instance because it refused to close, closing is cancelled and nothing is
            // saved.
            var orderDetailDirs = GetAllOrderDetails();
            foreach (var orderDetailDir in orderDetailDirs)
            {
                Window window = orderDetailDir.DaltalixSession?.MainWindow;
                if (window == null)
                {
                    continue;
                }

                window.Close();
                if (!((Elvadex.Gui.MainWindow)window).IsClosed)
                {
                    e.Cancel = true;
                    return;
                }
            }

            // With no session, the window closes without saving the view.
            if (Session == null)
            {
                return;
            }

            SaveView(orderDetailDirs);
            Session.SessionData.ExpandedTreeNodes = TreeViewGetExpandedNodes();
            // A failed session save keeps the window open, so the expanded nodes and view are not
            // lost.
            if (!Session.Save())
            {
                e.Cancel = true;
            }
        }

        private void OrderBrowser_OnClosed(object sender, EventArgs e)
        {
            // Ends the whole process once the browser has closed, including any detail windows or
            // threads still running.
            Environment.Exit(0);
        }

        /// <summary>
        /// Collects the header text of each expanded category and order node, two levels deep.
        /// Restoring matches by this text, so two nodes with the same header share one state.
        /// </summary>
        private List<string> TreeViewGetExpandedNodes()
        {
            var res = new List<string>();
            foreach (var node in ProjectsTreeView.Items)
            {
                if (node is CategoryTreeItem item)
                {
                    if (item.IsExpanded)
                        res.Add(item.Header.ToString());
                    foreach (OrderTreeItem orderItem in item.Items)
                    {
                        if (orderItem.IsExpanded)
                            res.Add(orderItem.Header.ToString());
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// A null list leaves every node as it is. Any other list collapses every node whose header
        /// text is not in it.
        /// </summary>
        private void TreeViewSetExpandedNodes(List<string> nodes)
        {
            if (nodes == null)
                return;

            foreach (var node in ProjectsTreeView.Items)
            {
                if (node is CategoryTreeItem item)
                {
                    item.IsExpanded = nodes.Contains(item.Header.ToString());
                    foreach (OrderTreeItem orderItem in item.Items)
                    {
                        orderItem.IsExpanded = nodes.Contains(orderItem.Header.ToString());
                    }
                }
            }
        }

        /// <summary>
        ///     Saves the session info.
        /// </summary>
        public void SaveView(List<OrderDetailDir> orderDetailDirs = null)
        {
            try
            {
                // With no list passed, the details are read from the tree's third level (category,
                // then order, then detail).
                orderDetailDirs = orderDetailDirs ?? GetAllOrderDetails();
                Session.SaveOrdersView(orderDetailDirs);
            }
            catch (Exception ex)
            {
                ApplicationMessageHandler.ShowError("Orders view save failed.", ex);
            }
        }

        /// <summary>
        /// Gets all order details in the tree
        /// </summary>
        private List<OrderDetailDir> GetAllOrderDetails()
        {
            // Only detail items that already sit under an order item are counted. An order whose
            // details were never filled adds nothing.
            List<OrderDetailDir> res = new List<OrderDetailDir>();
            // iterate categories
            foreach (CategoryTreeItem catItem in ProjectsTreeView.Items)
            {
                foreach (var catChild in catItem.Items)
                {
                    if (catChild is OrderTreeItem orderItem)
                    {
                        foreach (var item in orderItem.Items)
                        {
                            if (item is OrderDetailTreeItem detailItem)
                            {
                                res.Add(detailItem.OrderDetailDir);
                            }
                        }
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Rebuilds the tree from scratch: orders are grouped by category, categories are sorted by
        /// name and orders by Name within each. For example, orders in categories "B" and "A" give
        /// A first, then B.
        /// </summary>
        void ProjectsTreeView_OnReloadOrders(List<OrderDir> orderDirs)
        {
            ProjectsTreeView.Items.Clear();

            var dict = new Dictionary<string, List<OrderDir>>();
            foreach (var item in orderDirs)
            {
                if (!dict.ContainsKey(item.Category))
                    dict.Add(item.Category, new List<OrderDir>());
                dict[item.Category].Add(item);
            }

            List<string> keys = new List<string>(dict.Keys);
            keys.Sort();

            foreach (var key in keys)
            {
                var categoryItem = new CategoryTreeItem(key);
                ProjectsTreeView.Items.Add(categoryItem);
                List<OrderDir> orders = new List<OrderDir>(dict[key]);
                orders.Sort((dir1, dir2) => dir1.Name.CompareTo(dir2.Name));
                foreach (var item in orders)
                {
                    var orderItem = CreateTreeViewItem(item);
                    categoryItem.Items.Add(orderItem);
                }
            }
        }

        private void ProjectsTreeView_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                // The detail panel is hidden first and shown again only for a detail node.
                // RefreshCurrentMeasurements reads this visibility to decide whether to fill the
                // panel.
                DetailInfoPanel.Visibility = Visibility.Collapsed;

                if (e.NewValue is CategoryTreeItem)
                {
                    FillMeasurements((CategoryTreeItem)e.NewValue);
                }
                else if (e.NewValue is OrderTreeItem)
                {
                    var orderTreeItem = (OrderTreeItem)e.NewValue;
                    FillOrderInfo(orderTreeItem);
                    // The details are added to the tree first. The grid then shows measurements
                    // from every detail of the order.
                    RefreshCurrentMeasurements(orderTreeItem.OrderDir);
                }
                else if (e.NewValue is OrderDetailTreeItem)
                {
                    var orderDetailTreeItem = (OrderDetailTreeItem)e.NewValue;
                    DetailInfoPanel.Visibility = Visibility.Visible;

                    // A detail directory removed from disk triggers a full reload instead of
                    // showing stale rows.
                    if (!Directory.Exists(orderDetailTreeItem.OrderDetailDir.Path))
                    {
                        ReloadOrders();
                        return;
                    }

                    RefreshCurrentMeasurements(orderDetailTreeItem.OrderDetailDir);
                }
            }
            catch (Exception ex)
            {
                ApplicationMessageHandler.ShowError("Error loading project data", ex);
            }
        }

        /// <summary>
        /// A category shows the measurements of all its orders together. Nothing is selected for
        /// creating a new measurement.
        /// </summary>
        private void FillMeasurements(CategoryTreeItem item)
        {
            _selectedOrderDir = null;
            _selectedOrderDetailDir = null;

            var orderDetailDirs = new List<OrderDetailDir>();

            foreach (OrderTreeItem subItem in item.Items)
            {
                orderDetailDirs.AddRange(((OrderDir)subItem.OrderDir).GetOrderDetailDirs());
            }

            RefreshCurrentMeasurements(orderDetailDirs);
        }

        /// <summary>
        /// Adds the order detail items of an order item that has none yet, sorted by name
        /// </summary>
        private void FillOrderInfo(OrderTreeItem item)
        {
            // An order item that already has children is left unchanged, so this runs once per
            // item, usually when CreateTreeViewItem creates it.
            if (item.Items.Count != 0)
            {
                return;
            }

            var orderDetailDirs = ((OrderDir)item.OrderDir).GetOrderDetailDirs();
            var sortedDirs = new List<OrderDetailDir>(orderDetailDirs);
            sortedDirs.Sort((dir1, dir2) => dir1.Name.CompareTo(dir2.Name));
            // The returned list is emptied and refilled in name order with the directories of the
            // tree items, so a cached item's directory replaces a newly found one that has the
            // same path.
            orderDetailDirs.Clear();

            foreach (var foundOrderDetail in sortedDirs)
            {
                OrderDetailTreeItem orderDetailItem = null;
                if (_orderDetailDirs.ContainsKey(foundOrderDetail.Path))
                {
                    orderDetailItem = _orderDetailDirs[foundOrderDetail.Path];
                    // A cached item may still be a child of an order item from before a reload. It
                    // is detached first because a WPF element can have only one logical parent.
                    if (orderDetailItem.Parent is OrderTreeItem parentItem)
                    {
                        parentItem.Items.Remove(orderDetailItem);
                    }
                }
                else
                {
                    orderDetailItem = new OrderDetailTreeItem(foundOrderDetail, this);
                    _orderDetailDirs.Add(foundOrderDetail.Path, orderDetailItem);
                }

                orderDetailDirs.Add(orderDetailItem.OrderDetailDir);
                item.Items.Add(orderDetailItem);
            }
        }

        void RefreshCurrentMeasurements(OrderDir orderDir)
        {
            // The order becomes the selection, but no single detail is selected, so creating a new
            // measurement does nothing.
            _selectedOrderDir = orderDir;
            _selectedOrderDetailDir = null;

            RefreshCurrentMeasurements(orderDir.GetOrderDetailDirs());
        }

        void FillOrderDetailInfo(OrderDetailDir detailDir)
        {
            OrderDetail detail = detailDir.GetOrderDetail();
            OrderDetailArt.Content = detail.Art;
            OrderDetailMethod.Content = detail.KalMethode;
            OrderDetailSubject.Content = detail.Subject;
            OrderDetailSN.Content = detail.SerienNummer;
        }

        void RefreshCurrentMeasurements(OrderDetailDir orderDetailDir)
        {
            // The owning order and the detail are both recorded, so the new-measurement button
            // acts on this detail.
            _selectedOrderDir = (OrderDir)orderDetailDir.OrderDir;
            _selectedOrderDetailDir = orderDetailDir;

            List<OrderDetailDir> orderDetailDirs = new List<OrderDetailDir>();
            orderDetailDirs.Add(orderDetailDir);
            RefreshCurrentMeasurements(orderDetailDirs);
        }

        /// <summary>
        /// Rebuilds the grid from the given directories. It rebuilds the measurement map, moves the
        /// change handlers onto each directory and, when save is true, replaces the file monitors.
        /// Monitor-triggered reloads pass false so the current monitors stay in place.
        /// </summary>
        private void RefreshCurrentMeasurements(List<OrderDetailDir> orderDetailDirs, bool save = true)
        {
            bool outdated = false;
            lock (_measurementsDataLock)
            {
                // The detail panel is filled only for a single directory while it is visible, that
                // is, when a detail node is selected.
                if (DetailInfoPanel.Visibility == Visibility.Visible && orderDetailDirs.Count == 1)
                {
                    FillOrderDetailInfo(orderDetailDirs[0]);
                }

                _measurementParents = new Dictionary<OrderDetailMeasurement, OrderDetailDir>();
                List<LocalMeasurement> data = new List<LocalMeasurement>();
                foreach (OrderDetailDir dir in orderDetailDirs)
                {
                    // A missing directory stops the scan. The grid gets only the rows collected so
                    // far, and ReloadOrders runs after the lock is released, because it rebuilds
                    // the tree and can come back into this method.
                    if (!Directory.Exists(dir.Path))
                    {
                        outdated = true;
                        break;
                    }
                    SetSaveHandlers(dir);
                    var orderDetail = dir.GetOrderDetail();
                    if (orderDetail.Measurements != null)
                    {
                        foreach (OrderDetailMeasurement item in orderDetail.Measurements)
                        {
                            // A measurement object already mapped is skipped, so the same
                            // measurement appearing in two directories gives a single row tied to
                            // the first.
                            if (!_measurementParents.ContainsKey(item))
                            {
                                _measurementParents.Add(item, dir);
                                data.Add(new LocalMeasurement(item, dir, Session));
                            }
                        }
                    }
                }

                // The grid is bound to a plain list, so later removals from it need Items.Refresh
                // to show up.
                MeasurementsDataGrid.ItemsSource = data;

                // watch the order detail files
                if (!outdated && save)
                {
                    SetFileMonitors(orderDetailDirs);
                }
            }

            if (outdated)
            {
                ReloadOrders();
            }
        }

        private void SetFileMonitors(List<OrderDetailDir> orderDetailDirs)
        {
            // Old monitors are shut down first so they stop raising events for the previous
            // selection.
            if (_fileMonitors != null)
            {
                foreach (var monitor in _fileMonitors)
                {
                    monitor.Deinit();
                }
            }

            _fileMonitors = new List<FileMonitor>();
            foreach (var dir in orderDetailDirs)
            {
                // Only directories that still exist get a monitor on their detail file.
                if (Directory.Exists(dir.Path))
                {
                    var monitor = new FileMonitor(dir.File);
                    monitor.FileChanged += FileMonitor_OnFileChanged;
                    _fileMonitors.Add(monitor);
                }
            }
        }

        private void FileMonitor_OnFileChanged(FileSystemEventArgs e)
        {
            // Marshals the reload onto the grid's dispatcher thread and blocks until it is done,
            // since a file change event may arrive on another thread.
            MeasurementsDataGrid.Dispatcher.Invoke(new Action(ReloadMonitoredMeasurements));
        }

        /// <summary>
        /// Reloads the directories that currently have rows. Each one is taken once and only if it
        /// still exists. For example, if the map holds A, A and C, and C was deleted, only A is
        /// reloaded. A directory with no measurements has no map entry and drops out.
        /// </summary>
        private void ReloadMonitoredMeasurements()
        {
            var directories = new Dictionary<OrderDetailDir, object>();
            foreach (var dir in _measurementParents.Values)
            {
                if (!Directory.Exists(dir.Path))
                {
                    continue;
                }

                if (directories.ContainsKey(dir))
                {
                    continue;
                }

                directories.Add(dir, null);
            }

            RefreshCurrentMeasurements(new List<OrderDetailDir>(directories.Keys), false);
        }

        private void SetSaveHandlers(OrderDetailDir dir)
        {
            // Removing before adding leaves at most one subscription per directory from this
            // browser, however often the same directory is refreshed.
            dir.MeasurementDataChanged -= Dir_MeasurementDataChanged;
            dir.MeasurementAdded -= Dir_MeasurementAdded;
            dir.MeasurementAdded += Dir_MeasurementAdded;
            dir.MeasurementDataChanged += Dir_MeasurementDataChanged;
        }

        private void Dir_MeasurementAdded(OrderDetailMeasurement e)
        {
           // Any added measurement rebuilds the grid for the current selection, even when it
           // belongs to a directory that is not shown.
           UpdateSelectedItemUI();
        }

        private void Dir_MeasurementDataChanged(OrderDetailMeasurement e)
        {
            // Only changes to measurements currently in the grid cause a rebuild.
            if (_measurementParents != null && e != null && _measurementParents.ContainsKey(e))
            {
                Console.WriteLine(" OnMeasurementDataChanged called");
                UpdateSelectedItemUI();
            }
        }

        public void FinishedColumnHandler(object sender, RoutedEventArgs e)
        {
        }

        private TreeViewItem CreateTreeViewItem(OrderDir orderDir)
        {
            // The order item is created collapsed with its detail items already filled, so it can
            // be expanded at once.
            OrderTreeItem newItem = new OrderTreeItem(orderDir, this);
            newItem.IsExpanded = false;
            FillOrderInfo(newItem);
            return newItem;
        }

        /// <summary>
        /// Creates the header content of a measurement: state image and description
        /// </summary>
        public static object GetMeasurementHeader(OrderDetailMeasurement projectItemMeasurement)
        {
            Image image = new Image();
            // A finished measurement gets the "yes" icon and an open one the "no" icon, followed
            // by its description.
            if (projectItemMeasurement.IsFinished)
            {
                image.Source = ImageUtils.GetBitmapFromResource("Elvadex.Common", "./Gui/Graphics/yes_12x12.png");
            }
            else
            {
                image.Source = ImageUtils.GetBitmapFromResource("Elvadex.Common", "./Gui/Graphics/no_12x12.png");
            }

            StackPanel panel = new StackPanel();
            panel.Orientation = Orientation.Horizontal;
            Label label = new Label();
            label.Padding = new Thickness(3, 0, 0, 0);
            label.Content = GetMeasurementDescription(projectItemMeasurement);
            panel.Children.Add(image);
            panel.Children.Add(label);
            return panel;
        }

        /// <summary>
        /// Gets the file name and the parameters of a measurement
        /// </summary>
        public static string GetMeasurementDescription(OrderDetailMeasurement projectItemMeasurement)
        {
            // Takes the file name without folder or extension, then a semicolon, then the
            // parameter string. For example, a file run1.xml gives "run1;" followed by the
            // parameters.
            StringBuilder description = new StringBuilder(System.IO.Path.GetFileNameWithoutExtension(projectItemMeasurement.File));
            description.Append(";");
            description.Append(projectItemMeasurement.GetMeasurementParametersString());
            return description.ToString();
        }

        /// <summary>
        /// create new order chart
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CreateNewMeasurement_OnClick(object sender, RoutedEventArgs e)
        {
            // Does nothing unless a single detail node is selected.
            _selectedOrderDetailDir?.CreateNewMeasurement();
        }

        /// <summary>
        /// Re-runs the grid refresh that matches the type of the selected node. For an order node
        /// the detail items are not filled again.
        /// </summary>
        public void UpdateSelectedItemUI()
        {
            if (ProjectsTreeView.SelectedItem is CategoryTreeItem)
                FillMeasurements((CategoryTreeItem)ProjectsTreeView.SelectedItem);
            else if (ProjectsTreeView.SelectedItem is OrderTreeItem)
                RefreshCurrentMeasurements(((OrderDir)((OrderTreeItem)ProjectsTreeView.SelectedItem).OrderDir));
            else if (ProjectsTreeView.SelectedItem is OrderDetailTreeItem)
                RefreshCurrentMeasurements(((OrderDetailTreeItem)ProjectsTreeView.SelectedItem).OrderDetailDir);
        }

        #endregion
        #region Commands

        public Session Session { get; }

        /// <summary>
        /// Each command is created on first access and then cached. Its can-execute check always
        /// returns true.
        /// </summary>
        public ICommand NewOrderCommand =>
            _newOrderCommand ?? (_newOrderCommand = new RelayCommand(DoNewOrderCommand, CanDoNewOrderCommand));

        private bool CanDoNewOrderCommand(object obj)
        {
            return true;
        }

        public ICommand SettingsPathsCommand =>
            _settingsPathsCommand ?? (_settingsPathsCommand = new RelayCommand(DoSettingsPathsCommand, CanDoSettingsPathsCommand));

        private bool CanDoSettingsPathsCommand(object obj)
        {
            return true;
        }

        public ICommand TestSystemCommand => _testSystemCommand ?? (_testSystemCommand = new RelayCommand(DoTestSystemCommand, CanDoTestSystemCommand));

        private bool CanDoTestSystemCommand(object obj)
        {
            return true;
        }

        #endregion Commands

        #region Command implementation

        /// <summary>
        /// Creates a new Order
        /// </summary>
        /// <param name="parameter"></param>
        private void DoNewOrderCommand(object parameter)
        {
            try
            {
                NewOrderDialog newOrderDialog = new NewOrderDialog();
                newOrderDialog.Owner = this;
                newOrderDialog.ShowDialog();
                if (!newOrderDialog.IsCanceled)
                {
                    // The new order is added to the existing tree and does not trigger a full
                    // reload.
                    var orderDir = (OrderDir)Session.CreateOrder(newOrderDialog.Order);

                    AddOrderDir(orderDir);
                }
            }
            catch (Exception ex)
            {
                ApplicationMessageHandler.ShowError(ex);
            }
        }

        /// <summary>
        /// Open settings paths
        /// </summary>
        /// <param name="parameter"></param>
        private void DoSettingsPathsCommand(object parameter)
        {
            PathsSettingsDialog pathSettings = new PathsSettingsDialog();
            pathSettings.SessionData = Session.SessionData;
            pathSettings.Owner = this;
            pathSettings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            pathSettings.ShowDialog();
            // On cancel nothing is saved. Otherwise the session is saved and the tree is rebuilt
            // from the saved expanded nodes, dropping the detail item cache.
            if (pathSettings.IsCanceled)
                return;
            Session.Save();
            LoadOrders();
        }

        /// <summary>
        /// Switches between the test and the production system
        /// </summary>
        /// <param name="parameter"></param>
        private void DoTestSystemCommand(object parameter)
        {
            // Reads the menu item's checked state to pick the mode. LoadOrders then rebuilds the
            // tree and the window title for that mode.
            if (miTestSystem.IsChecked)
            {
                Session.OperationMode = OperationMode.Testing;
            }
            else
            {
                Session.OperationMode = OperationMode.Production;
            }
            LoadOrders();
        }

        #endregion Command implementation

        private void DeleteMeasurement_Click(object sender, RoutedEventArgs e)
        {

            // Only an explicit Yes goes on. No and Cancel both leave the files alone.
            if (ApplicationMessageHandler.ShowMessage("Doy you really want to delete the measurement file(s)?", "", MessageBoxButton.YesNoCancel, MessageBoxImage.None) != MessageBoxResult.Yes)
                return;

            try
            {

                List<LocalMeasurement> selected = (List<LocalMeasurement>)MeasurementsDataGrid.ItemsSource;

                // The selection is copied first so that removals in the loop below don't change
                // the collection being enumerated.
                List<object> removedItems = new List<object>();
                foreach (var item in MeasurementsDataGrid.SelectedItems)
                {
                    removedItems.Add(item);
                }

                foreach (var item in removedItems)
                {
                    OrderDetailMeasurement measurement = (OrderDetailMeasurement)((LocalMeasurement)item).Measurement;
                    if (_measurementParents != null && _measurementParents.ContainsKey(measurement))
                    {
                        // Passes true to DeleteMeasurement. The remove handler below is the same
                        // except that it passes false.
                        _measurementParents[measurement].DeleteMeasurement(measurement, true);
                    }

                    selected.Remove((LocalMeasurement)item);
                }

                try
                {
                    // The grid's source list has no change notification, so a refresh is needed
                    // for removed rows to disappear. A failure here is ignored because the data is
                    // already changed.
                    MeasurementsDataGrid.Items.Refresh();
                }
                catch (Exception)
                {
                    // nothing to do
                }
            }
            catch (Exception ex)
            {
                ApplicationMessageHandler.ShowError(ex);
            }

        }

        private void RemoveMeasurement_Click(object sender, RoutedEventArgs e)
        {
            // Same steps as deleting, but DeleteMeasurement gets false. Only Yes goes on.
            if (ApplicationMessageHandler.ShowMessage("Remove selected measurement(s)?", "", MessageBoxButton.YesNoCancel, MessageBoxImage.None) != MessageBoxResult.Yes)
                return;

            try
            {

                List<LocalMeasurement> selected = (List<LocalMeasurement>)MeasurementsDataGrid.ItemsSource;

                List<object> removedItems = new List<object>();
                foreach (var item in MeasurementsDataGrid.SelectedItems)
                {
                    removedItems.Add(item);
                }

                foreach (var item in removedItems)
                {
                    OrderDetailMeasurement measurement = (OrderDetailMeasurement)((LocalMeasurement)item).Measurement;
                    if (_measurementParents != null && _measurementParents.ContainsKey(measurement))
                    {
                        _measurementParents[measurement].DeleteMeasurement(measurement, false);
                    }

                    selected.Remove((LocalMeasurement)item);
                }

                try
                {
                    MeasurementsDataGrid.Items.Refresh();
                }
                catch (Exception)
                {
                    // nothing to do
                }
            }
            catch (Exception ex)
            {
                ApplicationMessageHandler.ShowError(ex);
            }

        }

        private void CopyMeasurementTemplateMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The session's copy list is replaced and not extended, so it holds only the
                // latest selection.
                Session.MeasurementsToCopyAsTemplates.Clear();

                // move all selected measurements to the copy bank
                foreach (var item in MeasurementsDataGrid.SelectedItems)
                {
                    Session.MeasurementsToCopyAsTemplates.Add(((LocalMeasurement)item).Measurement);
                }
            }
            catch (Exception exp)
            {
                ApplicationMessageHandler.ShowError(exp);
            }
        }

        /// <summary>
        /// Opens the selected measurements
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenMeasurementMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // Each selected row is opened with the session of its own detail directory. An
                // exception stops the loop, so later rows are not opened, and the cursor is reset
                // in finally.
                foreach (var item in MeasurementsDataGrid.SelectedItems)
                {
                    // get measurement
                    var measurement = ((LocalMeasurement)item).Measurement;
                    // get order detail dir
                    var selectedOrderDetailDir = ((LocalMeasurement)item).ParentOrderDetailDir;

                    // load measurement
                    measurement.OpenMeasurement(selectedOrderDetailDir.DaltalixSession);

                }

            }
            catch (Exception ex)
            {
                ApplicationMessageHandler.ShowError(ex);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        #region Expander
        private void ProjectsTreeView_OnChecked(object sender, RoutedEventArgs e)
        {
            // Returns focus to the tree after a toggle inside it.
            ProjectsTreeView.Focus();
        }

        #endregion Expander

        /// <summary>
        /// Row of the measurements grid
        /// </summary>
        private class LocalMeasurement
        {
            /// <summary>
            /// Order detail read once when the row is created. OrderId and Item come from it and
            /// are not updated afterwards.
            /// </summary>
            private readonly OrderDetail _orderDetail;
            private readonly object _stateLock = new object();
            private readonly Session _session;
            private readonly OrderDetailMeasurement _measurement;
            private readonly OrderDetailDir _parentDir;

            public LocalMeasurement(OrderDetailMeasurement measurement, OrderDetailDir parentDir, Session session)
            {
                _measurement = measurement;
                _parentDir = parentDir;
                _session = session;
                _orderDetail = parentDir.GetOrderDetail();
            }

            /// <summary>
            /// Setting the flag saves the detail, then reads it again. If every measurement in it
            /// is finished, the detail is reported through SetKalibriert with its id. The work runs
            /// on a new thread, but Join blocks the caller until it is done, so the UI waits under
            /// a wait cursor. The lock belongs to each row and serializes only that row's saves.
            /// </summary>
            public bool IsFinished
            {
                get { return Measurement.IsFinished; }
                set
                {
                    var thread = new System.Threading.Thread(() =>
                    {
                        lock (_stateLock)
                        {
                            try
                            {
                                Measurement.IsFinished = value;
                                ParentOrderDetailDir.Save();
                                OrderDetail orderDetail = ParentOrderDetailDir.GetOrderDetail();
                                bool allFinished = true;
                                foreach (OrderDetailMeasurement measurement in orderDetail.Measurements)
                                {
                                    // With no measurements the loop leaves allFinished true. One
                                    // open measurement makes it false.
                                    allFinished &= measurement.IsFinished;
                                }

                                if (allFinished)
                                {
                                    _session.LEDBService.SetKalibriert(orderDetail.GetOrderDetailId());
                                }
                            }
                            catch (Exception ex)
                            {
                                ApplicationMessageHandler.ShowError("State save failed.", ex);
                            }
                        }
                    });
                    Mouse.OverrideCursor = Cursors.Wait;
                    thread.Start();
                    thread.Join();
                    Mouse.OverrideCursor = null;
                }
            }

            public string OrderId => _orderDetail.GetOrderDetailId();

            public string Item => _orderDetail.Subject;

            public string MeasurementType => Measurement.MeasurementType;

            /// <summary>
            /// The grid shows the file name without folder or extension. Editing it renames the
            /// file on disk through FileIO.RenameFile and keeps the path it returns.
            /// </summary>
            public string File
            {
                get { return System.IO.Path.GetFileNameWithoutExtension(Measurement.File); }
                set
                {
                    // A file missing from disk gets a warning, and the stored path is left
                    // unchanged.
                    if (!System.IO.File.Exists(Measurement.File))
                    {
                        ApplicationMessageHandler.ShowWarningMessage("File " + Measurement.File + " doesn't exist.", null);
                        return;
                    }

                    try
                    {
                        Measurement.File = FileIO.RenameFile(Measurement.File, value);
                        ParentOrderDetailDir.Save();
                    }
                    catch (Exception ex)
                    {
                        ApplicationMessageHandler.ShowError(ex);
                    }
                }
            }

            public string Parameters => Measurement.GetMeasurementParametersString();

            public int Results => Measurement.ResultsCount;

            public string Comment
            {
                get { return Measurement.Comment; }
                // Each edit saves the whole detail at once. The same applies to Remarks below.
                set { Measurement.Comment = value; ParentOrderDetailDir.Save(); }
            }

            public string Remarks
            {
                get { return Measurement.Remarks; }
                set { Measurement.Remarks = value; ParentOrderDetailDir.Save(); }
            }

            public OrderDetailMeasurement Measurement => _measurement;

            public OrderDetailDir ParentOrderDetailDir => _parentDir;
        }

        /// <summary>
        /// Checkbox column that attaches a handler to the Checked and Unchecked events of its
        /// editing checkbox.
        /// </summary>
        public class CustomDataGridCheckBoxColumn : DataGridCheckBoxColumn
        {
            private readonly RoutedEventHandler _checkedHandler;

            public CustomDataGridCheckBoxColumn()
            {
            }

            /// <summary>
            /// The handler set here is attached to every editing checkbox the column creates. With
            /// the parameterless constructor it stays null, and adding a null handler to an event
            /// has no effect in C#.
            /// </summary>
            public CustomDataGridCheckBoxColumn(RoutedEventHandler checkedHandler)
            {
                _checkedHandler = checkedHandler;
            }

            protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
            {
                CheckBox checkBox = base.GenerateEditingElement(cell, dataItem) as CheckBox;
                checkBox.Checked += _checkedHandler;
                checkBox.Unchecked += _checkedHandler;
                return checkBox;
            }
        }
    }
}
