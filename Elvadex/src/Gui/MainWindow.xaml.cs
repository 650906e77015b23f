using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Elvadex.Common;
using Elvadex.Common.Gui;
using Elvadex.MeasurementModules;
using Elvadex.MeasurementModules.Legacy;
using Microsoft.Win32;

namespace Elvadex.Gui
{
    /// <summary>
    /// Main window of a measurement session: one tab per open measurement, showing the module's
    /// Gui; the menus run the session's and the active module's commands.
    /// </summary>
    public partial class MainWindow
    {
        private readonly Session _session;

        public MainWindow(Session session)
        {
            _session = session;
            this.InitializeComponent();
        }

        /// <summary>
        /// When set, "New Measurement..." runs it instead of the window's own new-measurement dialog.
        /// </summary>
        public Action<object> NewMeasurementAction { get; set; }

        /// <summary>
        /// True once the window has closed; stays false when the user cancelled closing.
        /// </summary>
        public bool IsClosed { get; private set; }

        /// <summary>
        /// Shows the measurement in a new tab and brings it to front.
        /// </summary>
        public void AddMeasurement(MeasurementModule module)
        {
            _session.Measurements.Add(module);

            TabItem tab = new TabItem { Header = module.InstanceName, Content = module.Gui, Tag = module };
            this.MeasurementsTabControl.Items.Add(tab);
            this.MeasurementsTabControl.SelectedItem = tab;
        }

        /// <summary>
        /// Closes the measurement's tab and releases its instruments; a module not shown here is ignored.
        /// </summary>
        public void RemoveMeasurement(MeasurementModule module)
        {
            TabItem tab = FindTab(m => m == module);
            if (tab == null)
                return;

            this.MeasurementsTabControl.Items.Remove(tab);
            _session.Measurements.Remove(module);
            module.ReleaseResources();
        }

        /// <summary>
        /// Brings the open measurement with that file to front.
        /// </summary>
        public void SetActiveMeasurement(string file)
        {
            TabItem tab = FindTab(m => m.File == file);
            if (tab != null)
                this.MeasurementsTabControl.SelectedItem = tab;
        }

        protected override void OnClosed(EventArgs e)
        {
            foreach (MeasurementModule module in _session.Measurements.ToArray())
                module.ReleaseResources();

            _session.Measurements.Clear();
            this.IsClosed = true;

            base.OnClosed(e);
        }

        private TabItem FindTab(Predicate<MeasurementModule> match)
        {
            foreach (TabItem tab in this.MeasurementsTabControl.Items)
            {
                if (match((MeasurementModule)tab.Tag))
                    return tab;
            }

            return null;
        }

        /// <summary>
        /// Runs a command on the active measurement, shows its errors, and renames the tab after
        /// the measurement's file, which the command may have changed.
        /// </summary>
        private void RunOnActiveMeasurement(Action<MeasurementModule> action)
        {
            MeasurementModule module = _session.ActiveMeasurement;
            if (module == null)
                return;

            try
            {
                action(module);
            }
            catch (Exception ex)
            {
                ApplicationMessageHandler.ShowError(ex);
            }

            ((TabItem)this.MeasurementsTabControl.SelectedItem).Header = module.InstanceName;
        }

        private void MainWindowActivated(object sender, EventArgs e)
        {
            // The modules' panels and ModuleController follow the window in front.
            _session.SetCurrent();

            if (_session.ActiveMeasurement != null)
                ModuleController.Module = _session.ActiveMeasurement;
        }

        private void MeasurementsTabControlSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes of lists inside a module's Gui bubble up to here as well.
            if (e.OriginalSource != this.MeasurementsTabControl)
                return;

            MeasurementModule module = (this.MeasurementsTabControl.SelectedItem as TabItem)?.Tag as MeasurementModule;
            _session.ActiveMeasurement = module;

            if (module != null)
                ModuleController.Module = module;
        }

        /// <summary>
        /// Asks to save the open measurements; Cancel, or a save that fails or is cancelled, keeps
        /// the window open.
        /// </summary>
        private void MainWindowClosing(object sender, CancelEventArgs e)
        {
            if (_session.Measurements.Count == 0)
                return;

            MessageBoxResult result = ApplicationMessageHandler.ShowMessage("Save the measurements before closing?", this.Title, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

            if (result == MessageBoxResult.Cancel)
            {
                e.Cancel = true;
                return;
            }

            if (result == MessageBoxResult.Yes)
            {
                foreach (MeasurementModule module in _session.Measurements.ToArray())
                {
                    if (!_session.SaveMeasurement(module))
                    {
                        e.Cancel = true;
                        return;
                    }
                }
            }
        }

        private void NewMeasurementClick(object sender, RoutedEventArgs e)
        {
            if (this.NewMeasurementAction != null)
            {
                this.NewMeasurementAction(null);
                return;
            }

            NewMeasurementWindowWithTemplates window = new NewMeasurementWindowWithTemplates
            {
                Modules = _session.MeasurementModulePool.Modules,
                Owner = this
            };
            window.SelectMeasurement(_session.SessionData.LastNewMeasurement);
            window.ShowDialog();

            if (window.IsCanceled)
                return;

            try
            {
                if (window.SelectedModule != null)
                    AddMeasurement(_session.CreateNewMeasurement(window.SelectedModule.Name));
                else if (window.SelectedTemplate != null)
                    AddMeasurement(_session.CreateNewMeasurementFromTemplate(window.SelectedTemplate, window.Modules));
            }
            catch (Exception ex)
            {
                ApplicationMessageHandler.ShowError(ex);
            }
        }

        private void ImportDaltalix10Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Filter = "Daltalix 10 Measurement|*." + FileTypeExtensions.DALTALIX10_MESUREMENT,
                Title = "Import Daltalix 10 Measurement"
            };

            if (dialog.ShowDialog(this) != true)
                return;

            try
            {
                AddMeasurement(Daltalix10MeasurementFileHandler.Import(dialog.FileName, _session));
            }
            catch (Exception ex)
            {
                ApplicationMessageHandler.ShowError(ex);
            }
        }

        private void SaveClick(object sender, RoutedEventArgs e)
        {
            RunOnActiveMeasurement(m => _session.SaveMeasurement(m));
        }

        private void SaveAsClick(object sender, RoutedEventArgs e)
        {
            RunOnActiveMeasurement(m => _session.SaveMeasurementAs(m));
        }

        private void SaveAsTemplateClick(object sender, RoutedEventArgs e)
        {
            RunOnActiveMeasurement(m => _session.MeasurementModulePool.SaveTemplate(m));
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void MeasurementInfoClick(object sender, RoutedEventArgs e)
        {
            RunOnActiveMeasurement(m => m.ShowMeasurementInfo());
        }

        private void CreateReportClick(object sender, RoutedEventArgs e)
        {
            RunOnActiveMeasurement(m => m.CreateReport());
        }

        /// <summary>
        /// Offers the active module's own commands below the fixed items.
        /// </summary>
        private void MeasurementMenuOpened(object sender, RoutedEventArgs e)
        {
            while (this.MeasurementMenu.Items.Count > 2)
                this.MeasurementMenu.Items.RemoveAt(2);

            MeasurementModule module = _session.ActiveMeasurement;
            if (module?.Commands == null || module.Commands.Count == 0)
                return;

            this.MeasurementMenu.Items.Add(new Separator());
            foreach (RelayCommand command in module.Commands)
                this.MeasurementMenu.Items.Add(new MenuItem { Header = command.Name, Command = command });
        }

        private void SaveLayoutClick(object sender, RoutedEventArgs e)
        {
            RunOnActiveMeasurement(m => _session.MeasurementModulePool.SaveLayout(m));
        }

        private void LoadLayoutClick(object sender, RoutedEventArgs e)
        {
            RunOnActiveMeasurement(m => _session.MeasurementModulePool.LoadLayout(m));
        }
    }
}
