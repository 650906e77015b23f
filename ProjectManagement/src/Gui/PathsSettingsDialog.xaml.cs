/*
 * Lets the user edit the two order-path entries (projects root and archive root for each) and the
 * view definition file path held by a SessionData object. The caller sets SessionData first, which
 * fills the text boxes and locks the path controls for a test instance. Browse buttons and Default
 * only change the text boxes. OK writes the boxes back into that same SessionData object and
 * clears IsCanceled, so the caller checks IsCanceled after the dialog closes to see whether
 * anything was stored.
 */
using System.Windows;
using System.Windows.Controls;
using System.IO;
using MessageBox = System.Windows.MessageBox;

namespace Elvadex.ProjectManagement.Gui
{
    // PathsSettingsDialog.xaml
    public partial class PathsSettingsDialog
    {
        /// <summary>
        /// The caller's object; OK changes it in place instead of returning a copy.
        /// </summary>
        private SessionData sessionData;

        #region ctor

        public PathsSettingsDialog()
        {
            // Set before the window exists, so every close other than through OK, including the
            // title-bar close, reports a cancel.
            IsCanceled = true;
            InitializeComponent();
        }

        #endregion

        #region Properties

        public bool IsCanceled { get; private set; }

        /// <summary>
        /// Must be assigned before the dialog is shown; OK and Default read it and would fail on
        /// null.
        /// </summary>
        public SessionData SessionData
        {
            set
            {
                sessionData = value;

                TxtOrdersPathA.Text = value.OrderPaths[0].ProjectsRootDir;
                TxtOrdersPathP.Text = value.OrderPaths[1].ProjectsRootDir;
                TxtOrdersArchivePathA.Text = value.OrderPaths[0].ProjectsArchiveRootDir;
                TxtOrdersArchivePathP.Text = value.OrderPaths[1].ProjectsArchiveRootDir;
                TxtViewFile.Text = value.ViewDefinitionFile;

                // A test instance disables the path boxes, their browse buttons, Default and OK,
                // so its data cannot be written back from this dialog.
                TxtOrdersPathA.IsEnabled = !value.IsTestInstance;
                OrdersPathOpenButtonA.IsEnabled = !value.IsTestInstance;
                TxtOrdersArchivePathA.IsEnabled = !value.IsTestInstance;
                OrdersArchivePathOpenButtonA.IsEnabled = !value.IsTestInstance;

                TxtOrdersPathP.IsEnabled = !value.IsTestInstance;
                OrdersPathOpenButtonP.IsEnabled = !value.IsTestInstance;

                TxtOrdersArchivePathP.IsEnabled = !value.IsTestInstance;
                OrdersArchivePathOpenButtonP.IsEnabled = !value.IsTestInstance;

                ButtonDefault.IsEnabled = !value.IsTestInstance;
                ButtonOk.IsEnabled = !value.IsTestInstance;
            }
            get { return sessionData; }
        }
        #endregion

        #region Private Methods

        private void ButtonCancel_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ButtonOk_OnClick(object sender, RoutedEventArgs e)
        {
            // Entry 0 always maps to the A boxes and entry 1 to the P boxes, matching the setter
            // and Default.
            SessionData.OrderPaths[0].ProjectsRootDir = TxtOrdersPathA.Text;
            SessionData.OrderPaths[0].ProjectsArchiveRootDir = TxtOrdersArchivePathA.Text;
            SessionData.OrderPaths[1].ProjectsRootDir = TxtOrdersPathP.Text;
            SessionData.OrderPaths[1].ProjectsArchiveRootDir = TxtOrdersArchivePathP.Text;
            SessionData.ViewDefinitionFile = TxtViewFile.Text;
            Close();
            // This is the only place IsCanceled becomes false.
            IsCanceled = false;
        }

        private void OrdersPathOpenButtonA_OnClick(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            {
                dialog.Description = "Projects directory selection";
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return; ;
            }

            // An empty selection leaves the current text unchanged.
            if (string.IsNullOrEmpty(dialog.SelectedPath))
                return;

            // If the P browse button is wired to this handler, the sender check routes the path to
            // the P box; any other sender fills the A box.
            if (ReferenceEquals(sender, OrdersPathOpenButtonP))
                TxtOrdersPathP.Text = dialog.SelectedPath;
            else
                TxtOrdersPathA.Text = dialog.SelectedPath;
        }

        private void OrdersArchivePathOpenButtonA_OnClick(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            {
                dialog.Description = "Projects archive directory selection";
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return; ;
            }

            if (string.IsNullOrEmpty(dialog.SelectedPath))
                return;

            // Same sender routing as the projects browse handler, for the archive boxes.
            if (ReferenceEquals(sender, OrdersArchivePathOpenButtonP))
                TxtOrdersArchivePathP.Text = dialog.SelectedPath;
            else
                TxtOrdersArchivePathA.Text = dialog.SelectedPath;

        }

        private void ViewFileOpenButton_OnClick(object sender, RoutedEventArgs e)
        {
            var dlg = new System.Windows.Forms.OpenFileDialog();

            // Set filter for file extension
            dlg.Filter = "Text File|*.txt";

            dlg.Multiselect = false;

            dlg.Title = "Projects view definition file selection";

            // Display OpenFileDialog by calling ShowDialog method
            if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;

            if (string.IsNullOrEmpty(dlg.FileName))
                return;

            TxtViewFile.Text = dlg.FileName;
         }

        private void ButtonDefault_OnClick(object sender, RoutedEventArgs e)
        {
            SessionData defaultData;
            // Builds fresh defaults of the same kind as the current data.
            if (SessionData.IsTestInstance)
                defaultData = SessionData.CreateTestInstance();
            else
                defaultData = SessionData.CreateProductionInstance();

            // Only the text boxes change; SessionData keeps its values until OK copies them in.
            TxtOrdersPathA.Text = defaultData.OrderPaths[0].ProjectsRootDir;
            TxtOrdersArchivePathA.Text = defaultData.OrderPaths[0].ProjectsArchiveRootDir;
            TxtOrdersPathP.Text = defaultData.OrderPaths[1].ProjectsRootDir;
            TxtOrdersArchivePathP.Text = defaultData.OrderPaths[1].ProjectsArchiveRootDir;
            TxtViewFile.Text = defaultData.ViewDefinitionFile;

        }
        #endregion

    }
}
