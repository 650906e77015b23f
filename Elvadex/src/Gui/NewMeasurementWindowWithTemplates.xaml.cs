using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Elvadex.Common;
using Elvadex.Common.IO;
using Elvadex.MeasurementModules;

namespace Elvadex.Gui
{
    /// <summary>
    /// Picks the module of a new measurement, or a measurement template (the templates saved into
    /// the templates folder by "Save As Template...").
    /// </summary>
    public partial class NewMeasurementWindowWithTemplates
    {
        /// <summary>
        /// True unless the dialog was left by OK with a selection.
        /// </summary>
        private bool isCanceled = true;

        private List<MeasurementModuleInfo> modules;

        public NewMeasurementWindowWithTemplates()
        {
            this.InitializeComponent();

            if (Directory.Exists(Paths.TemplatesPath))
            {
                foreach (string file in Directory.GetFiles(Paths.TemplatesPath, "*." + FileTypeExtensions.DALTALIX_MESUREMENT_TEMPLATE))
                    this.TemplatesListBox.Items.Add(new ListBoxItem { Content = Path.GetFileNameWithoutExtension(file), Tag = file });
            }
        }

        /// <summary>
        /// The modules offered.
        /// </summary>
        public List<MeasurementModuleInfo> Modules
        {
            get
            {
                return this.modules;
            }
            set
            {
                this.modules = value;
                this.ModulesListBox.ItemsSource = value;
            }
        }

        public bool IsCanceled => this.isCanceled;

        /// <summary>
        /// The module picked, or null when a template was picked.
        /// </summary>
        public MeasurementModuleInfo SelectedModule => this.ModulesListBox.SelectedItem as MeasurementModuleInfo;

        /// <summary>
        /// The template file picked, or null when a module was picked.
        /// </summary>
        public string SelectedTemplate => (this.TemplatesListBox.SelectedItem as ListBoxItem)?.Tag as string;

        /// <summary>
        /// Preselects the module of that name, if it is offered.
        /// </summary>
        public void SelectMeasurement(string moduleName)
        {
            if (this.modules != null)
                this.ModulesListBox.SelectedItem = this.modules.Find(info => info.Name == moduleName);
        }

        private void ModulesListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Either a module or a template is picked, never both.
            if (this.ModulesListBox.SelectedItem != null)
                this.TemplatesListBox.SelectedItem = null;
        }

        private void TemplatesListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.TemplatesListBox.SelectedItem != null)
                this.ModulesListBox.SelectedItem = null;
        }

        private void ListBoxMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ButtonOkClick(sender, e);
        }

        private void ButtonOkClick(object sender, RoutedEventArgs e)
        {
            if (this.SelectedModule == null && this.SelectedTemplate == null)
            {
                ApplicationMessageHandler.ShowError("Select a measurement or a template.");
                return;
            }

            this.isCanceled = false;
            this.Close();
        }

        private void ButtonCancelClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
