/*
 * A dialog window that reports through IsCanceled whether it was closed by the handler that
 * confirms it; the other handler and any other way of closing leave the flag set.
 */
using System.Windows;

namespace Elvadex.ProjectManagement.Gui
{
    /// <summary>
    /// Interaction logic for NewOrderDetailDialog.xaml
    /// </summary>
    public partial class NewOrderDetailDialog : Window
    {
        public NewOrderDetailDialog()
        {
            this.InitializeComponent();
        }


        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void ButtonOk_Click_1(object sender, RoutedEventArgs e)
        {
            this.Close();
            this._isCanceled = false;
        }

        /// <summary>
        /// Starts true, so the dialog counts as canceled unless ButtonOk_Click_1 runs.
        /// </summary>
        private bool _isCanceled = true;
        public bool IsCanceled
        {
            get => _isCanceled;
        }
    }
}
