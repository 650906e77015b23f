/*
 * Shows one order directory as a tree node with a two-item context menu. "Remove from view" takes
 * the node out of its parent's items and then calls SaveView on the main window. "New Order
 * Detail..." runs a dialog, saves a new order detail inside the order's directory, registers that
 * directory on the OrderDir and adds a selected child node for it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Elvadex.ProjectManagement.Gui.Components
{
    public class OrderTreeItem : TreeViewItem
    {
        public Data.OrderDir OrderDir { get; private set; }
        /// <summary>
        /// Used as the owner of the new-detail dialog and handed to each created child node.
        /// </summary>
        private readonly OrderBrowser orderBrowser;

        public OrderTreeItem(Data.OrderDir orderDir, OrderBrowser orderBrowser)
        {
            this.OrderDir = orderDir;
            this.orderBrowser = orderBrowser;
            Header = orderDir.Name;
            ContextMenu = CreateContextMenu();
        }

        private ContextMenu CreateContextMenu()
        {
            ContextMenu contextMenu = new ContextMenu();
            MenuItem miRemoveFromView = new MenuItem();
            miRemoveFromView.Header = "Remove from view";
            miRemoveFromView.Click += MiRemoveFromView_Click;
            contextMenu.Items.Add(miRemoveFromView);
            MenuItem miNewSubordinated = new MenuItem();
            miNewSubordinated.Header = "New Order Detail...";
            miNewSubordinated.Click += MiNew_Subordinated_Click;
            contextMenu.Items.Add(miNewSubordinated);
            return contextMenu;
        }

        /// <summary>
        /// Assumes the node's parent is a TreeViewItem; the cast fails for a node placed directly
        /// in a TreeView.
        /// </summary>
        private void MiRemoveFromView_Click(object sender, RoutedEventArgs e)
        {
            ((TreeViewItem)Parent).Items.Remove(this);
            OrderBrowser browser = (OrderBrowser)Application.Current.MainWindow;
            if (browser != null)
            {
                browser.SaveView(null);
            }
        }

        private void MiNew_Subordinated_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                NewOrderDetailDialog newOrderDetailDialog = new NewOrderDetailDialog();
                newOrderDetailDialog.Title = "Create new Order Detail (Project)";
                newOrderDetailDialog.Owner = orderBrowser;
                newOrderDetailDialog.ShowDialog();
                // A cancelled dialog returns before anything is created or saved.
                if (newOrderDetailDialog.IsCanceled)
                {
                    return;
                }

                // The new detail is numbered one past the existing detail directories. For
                // example, with 2 already listed it gets 3.
                Data.OrderDetail orderDetail = new Data.OrderDetail(OrderDir.GetOrderDetailDirs().Count + 1, newOrderDetailDialog.TxtSubject.Text, OrderDir.GetOrder().Id);
                string odDir = orderDetail.Save(System.IO.Path.Combine(OrderDir.Path, orderDetail.GetName()));
                Data.OrderDetailDir orderDetailDir = new Data.OrderDetailDir(OrderDir, odDir);
                // Adding after Save keeps the count in step, so the next detail gets the following
                // number.
                OrderDir.GetOrderDetailDirs().Add(orderDetailDir);
                OrderDetailTreeItem childNode = new OrderDetailTreeItem(orderDetailDir, orderBrowser);
                this.Items.Add(childNode);
                // Expanding first lets the selected new child be seen.
                this.IsExpanded = true;
                childNode.IsSelected = true;
                OrderBrowser browser = (OrderBrowser)Application.Current.MainWindow;
                if (browser != null)
                {
                    browser.SaveView(null);
                }
            }
            catch (System.Exception ex)
            {
                // Any failure along the way is shown to the user, but steps already done, such as
                // the saved directory, are not undone.
                Common.ApplicationMessageHandler.ShowError(ex);
            }
        }
    }
}
