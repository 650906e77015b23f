/*
 * A WPF dialog that edits a copy of factor data. The data holds XY series, key/value info and an
 * optional device under test. Assigning FactorData clones the given object and shows the clone in
 * the info table, the data table, the series selector and the chart. It also records a hash of the
 * clone. Edits, imports and file opens act on the clone and redraw from it. OK validates, offers
 * to save when the clone is non-empty and its hash changed, then hands the clone back through
 * FactorData and clears IsCanceled; closing any other way leaves IsCanceled true.
 */
using Elvadex.Common.Data;
using Elvadex.Common.Gui;
using Elvadex.Gui.Charting;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Parameters;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.IO;
using Elvadex.Common;
using Elvadex.Common.IO;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementModules.Gui.Charting;

namespace Elvadex.MeasurementModules.Gui.Settings
{
   /// <summary>
   /// An editor for factor data.
   /// </summary>
   public partial class FactorDataGenericEditorWindow : Window
   {
      private readonly string fileName = "Factor Data Editor";

      // Hash of the edited data before editing started.
      private string originalDataHash;

      // Factor data to return.
      private FactorDataGeneric<XYDataSeries> returnData;

      // Data edited in the window.
      private FactorDataGeneric<XYDataSeries> editData;

      // Indicates, whether user is allowed to select the device under test.
      public bool DeviceSelectionEnabled
      {
         get { return this.deviceSelectionEnabled; }
         set
         {
            // The setter also pushes the value onto the device control right away, and DisplayData
            // applies it again, because each redisplay resets the control.
            this.deviceSelectionEnabled = value;
            this.DeviceUnderTestControl.IsEnabled = value;
         }
      }

      private bool deviceSelectionEnabled;

      // Indicated whether edit was cancelled.
      private bool isCanceled = true;

      // Initial directory to use when opening an empty file dialog.
      private string initialDirectory;

      /// <summary>
      /// Wires the table events and makes the amplitude and frequency cells and the domain unit
      /// selector editable. The public constructor chains here, so this wiring runs before
      /// FactorData first displays any data.
      /// </summary>
      private FactorDataGenericEditorWindow()
      {
         InitializeComponent();

         this.DataTable.DomainUnitChanged += new DataChangedHandler<string>(this.DataTable_DomainUnitChanged);
         this.DataTable.Table.CurrentCellChanged += new EventHandler<EventArgs>(this.Table_CurrentCellChanged);
         this.DataTable.IsAmplitudesReadOnly = false;
         this.DataTable.IsFrequencyReadOnly = false;
         this.DataTable.EnableDomainUnitSelector = true;
         this.InfoDataTable.EntryChanged += this.InfoDataTable_EntryChanged;
      }

      public FactorDataGenericEditorWindow(FactorDataGeneric<XYDataSeries> factorData)
         : this()
      {
         this.FactorData = factorData;
      }

      /// <summary>
      /// Only the two keys handled below act on the device. The text is written into the matching
      /// device parameter through ValueAsString, and the device is then assigned to the selector
      /// again so it shows the new value. If the device lacks that parameter, only the reassignment
      /// happens. Other keys fall through with no effect.
      /// </summary>
      private void InfoDataTable_EntryChanged(WritableKeyValuePair<string, string> o)
      {
         if (o.Key == "Max Power")
         {
            IMaxPowerLimited maxPowerLimited = this.editData.Device as IMaxPowerLimited;
            if (maxPowerLimited != null)
               ((AbstractMagnitude<decimal?, PowerUnit>)maxPowerLimited.MaxPower).ValueAsString = o.Value;

            this.DeviceUnderTestControl.Selected = this.editData.Device;
         }
         else
         {
            if (o.Key == "Reference Field Strength")
            {
               FieldProbe fieldProbe = this.editData.Device as FieldProbe;
               if (fieldProbe != null)
                  ((DeviceParameter<FieldStrengthMagnitude>)fieldProbe.ReferenceFieldStrength).ValueAsString = o.Value;

               this.DeviceUnderTestControl.Selected = this.editData.Device;
            }
         }
      }

      public FactorDataGeneric<XYDataSeries> FactorData
      {
         // Returns the caller's object until OK replaces it with the edited clone, or until File
         // Open assigns a loaded instance.
         get { return this.returnData; }
         set
         {
            this.returnData = value;
            // Edits go to a data-contract clone, so the caller's object stays untouched until OK.
            // The hash is taken from the clone after it is displayed, and it is the baseline OK
            // compares against.
            this.editData = (FactorDataGeneric<XYDataSeries>)ObjectUtils.CloneDataContract(value);

            this.DisplayData(this.editData);
            this.originalDataHash = DataHash(this.editData);
         }
      }

      public string InitialDirectory
      {
         get { return initialDirectory; }
         set { this.initialDirectory = value; }
      }

      public bool IsCanceled
      {
         get { return this.isCanceled; }
         private set { this.isCanceled = value; }
      }

      public bool DataSelectorVisible
      {
         // IsVisible reports the rendered state, so this can read false before the window is shown
         // even after true was set.
         get { return this.lDataToUse.IsVisible; }
         set
         {
            this.lDataToUse.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            this.CbDataToUse.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            // Series i is shown in table column i + 1, so selecting series 0 highlights column 1;
            // -1 removes the highlight.
            this.DataTable.HighlightedColumn = value ? this.CbDataToUse.SelectedIndex + 1 : -1;
         }
      }

      #region Helper methods

      // Calculates a hash of the XY data.
      private string DataHash(FactorDataGeneric<XYDataSeries> o)
      {
         // A change in this hash is how OK detects that the data was modified.
         return ObjectUtils.GetDataContractHash(o);
      }

      // Displays measured data in the UI.
      private void DisplayData(FactorDataGeneric<XYDataSeries> o)
      {
         this.InfoDataTable.Data = o.DataInfo;

         // The device control is shown only when the data carries a device; OK reads the control
         // back only while it is visible.
         if (o.Device != null)
         {
            this.DeviceUnderTestControl.Visibility = Visibility.Visible;
            this.DeviceUnderTestControl.Selected = o.Device;
         }
         else
            this.DeviceUnderTestControl.Visibility = Visibility.Collapsed;

         this.DeviceUnderTestControl.IsEnabled = this.DeviceSelectionEnabled;

         // Title of the dialog window:
         string title = string.IsNullOrEmpty(o.Name) ? "Factor Data" : o.Name;
         if (!string.IsNullOrEmpty(o.File))
         {
            string data = Path.GetFileNameWithoutExtension(o.File);
            if (!data.Equals(title.Trim()))
               title = title + ": " + data;
         }

         this.Title = title;

         // The table gets a new list, but it holds the same series objects, so cell edits reach
         // editData directly.
         List<XYDataSeries> seriesCollection = o.DataSeriesCollection;
         List<XYDataSeries> result = new List<XYDataSeries>();
         foreach (XYDataSeries item in seriesCollection)
            result.Add(item);
         this.DataTable.Data = result;

         if (o.DataSeriesCollection != null && o.DataSeriesCollection.Count > 0)
         {
            this.lDataToUse.Visibility = Visibility.Visible;
            this.CbDataToUse.Visibility = Visibility.Visible;
            // The combo box is refilled from the series names with newlines removed, and a null
            // name shows as an empty entry.
            this.CbDataToUse.Items.Clear();

            foreach (XYDataSeries item in o.DataSeriesCollection)
               this.CbDataToUse.Items.Add(item.Name == null ? "" : item.Name.Replace("\n", ""));

            // The stored default series becomes the selection; DataSelectorVisible below uses it
            // to pick the highlighted column, so it must be set first.
            this.CbDataToUse.SelectedIndex = o.DefaultSeriesIndex;
         }

         // Locked data disables open, import, clear, series choice and OK, but Save As stays
         // available.
         bool editingEnabled = !o.IsLocked;
         this.MenuItemOpen.IsEnabled = editingEnabled;
         this.MenuItemImportFromClipboard.IsEnabled = editingEnabled;
         this.MenuItemImportFromFile.IsEnabled = editingEnabled;
         this.MenuItemClear.IsEnabled = editingEnabled;
         // This overrides the visibility set just above, so series selection can be hidden even
         // when series exist.
         this.DataSelectorVisible = !o.IsSeriesSelectionNotAllowed;
         this.CbDataToUse.IsEnabled = editingEnabled;
         this.ButtonOk.IsEnabled = editingEnabled;
         this.DrawChart(o);
      }

      // Shows the factor data chart.
      private void DrawChart(FactorDataGeneric<XYDataSeries> o)
      {
         // Both X limits are set to NaN on every draw before the series are plotted.
         this.ChartPanel.Chart.XAxisMin = double.NaN;
         this.ChartPanel.Chart.XAxisMax = double.NaN;
         ModuleController.DisplayDataInChart(this.ChartPanel.Chart, false, DataUtils.ToXYDataSeriesCollection(o.DataSeriesCollection), false, true, null);
      }
      #endregion

      #region UI Event Handlers

      private void Cancel_Click(object sender, RoutedEventArgs e)
      {
         this.Close();
      }

      private void OK_Click(object sender, RoutedEventArgs e)
      {
         // A table cell error blocks OK and keeps the window open.
         if (this.DataTable.HasError)
         {
            ApplicationMessageHandler.ShowError("Please correct invalid entry in the table.");
            return;
         }

         this.IsCanceled = false;

         if (this.DeviceUnderTestControl.Visibility == Visibility.Visible)
            this.editData.Device = this.DeviceUnderTestControl.DevicesUnderTest.Selected;

         try
         {
            // Test whether data are within allowed range:
            this.editData.DataInfo = this.editData.DataInfo;
         }
         catch (Exception ex)
         {
            ApplicationMessageHandler.ShowError(ex);
            return;
         }

         // Empty data are not offered for saving:
         if (!this.editData.IsEmpty() && DataHash(this.editData) != this.originalDataHash)
         {
            bool saved = false;
            if (MessageBox.Show("Save modification in file?",  // message
                    "Data Modified",                           // caption
                    MessageBoxButton.YesNo,                    // button
                    MessageBoxImage.Asterisk,                  // icon
                    MessageBoxResult.Yes                       // resut
                )
                == MessageBoxResult.Yes)
            {
               saved = this.SaveAsClick();
            }

            // When the user declines or cancels the dialog, File is cleared so the returned data
            // no longer points at a file that does not hold it.
            if (!saved)
               this.editData.File = null;
         }

         // The edited clone becomes the result, replacing the caller's object as FactorData's
         // value.
         this.returnData = this.editData;
         this.Close();
      }

      private void InputType_Selected(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
      {
         // The index is -1 while the combo box is empty, for example right after DisplayData
         // clears its items, so the stored default is kept then.
         if (this.CbDataToUse.SelectedIndex > -1)
         {
            this.editData.DefaultSeriesIndex = this.CbDataToUse.SelectedIndex;
         }

         this.DrawChart(this.editData);

         this.DataTable.HighlightedColumn = this.CbDataToUse.SelectedIndex + 1;
      }

      private void Table_CurrentCellChanged(object sender, EventArgs e)
      {
         // Cell edits change the shared series objects, so redrawing from editData shows them at
         // once.
         this.DrawChart(this.editData);
      }

      private void DataTable_DomainUnitChanged(string o)
      {
         this.DrawChart(this.editData);
      }

      private void MenuFileOpen_Click(object sender, System.Windows.RoutedEventArgs e)
      {
         try
         {
            // A null result means the dialog was cancelled, and nothing changes.
            FactorDataGeneric<XYDataSeries> instance = this.LoadFromFile();
            if (instance == null)
               return;

            // The loaded object must have the same runtime type as the one being edited, otherwise
            // an error is shown.
            if (this.editData != null && (this.editData.GetType() != instance.GetType()))
               throw new ArgumentException("Loaded file is not " + this.editData.GetType().Name);

            // Going through FactorData clones the loaded data, redisplays it and resets the hash,
            // so a freshly opened file counts as unmodified.
            this.FactorData = instance;
         }
         catch (Exception ex)
         {
            ApplicationMessageHandler.ShowError(ex);
         }
      }

      private void MenuImportFromFile_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            // The selected tab decides the target: the info tab parses a key/value text file into
            // DataInfo, and the data tab parses series into the data. Any other tab returns
            // without asking for a file.
            if (this.InfoView.IsSelected)
            {
               OpenFileDialog openFileDialog = new OpenFileDialog();
               if (this.InitialDirectory != null)
                  openFileDialog.InitialDirectory = this.InitialDirectory;

               openFileDialog.Title = "Import factor data description";
               openFileDialog.Filter = "Text File|*.txt";

               bool? result = openFileDialog.ShowDialog();

               if (result == true && !string.IsNullOrEmpty(openFileDialog.FileName))
               {
                  this.editData.DataInfo = (new KeyValuePairsParser()).ParseFile(openFileDialog.FileName);
               }
               else
                  return;
            }
            else if (this.DataView.IsSelected)
            {
               OpenFileDialog openFileDialog = new OpenFileDialog();
               if (this.InitialDirectory != null)
                  openFileDialog.InitialDirectory = this.InitialDirectory;

               openFileDialog.Title = "Import factor data";
               openFileDialog.Multiselect = false;
               openFileDialog.Filter = "Text File|*.txt";

               bool? result = openFileDialog.ShowDialog();

               if (result == true && !string.IsNullOrEmpty(openFileDialog.FileName))
               {
                  this.editData.ParseDataFromFile(openFileDialog.FileName);
               }
               else
                  return;
            }
            else
               return;

            // The window is redrawn only after an import succeeded; parse errors are shown and
            // leave the display as it was.
            this.DisplayData(this.editData);
         }
         catch (Exception ex)
         {
            ApplicationMessageHandler.ShowError(ex);
         }
      }

      private void MenuImportFromClipboard_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            // Nothing happens when the clipboard holds no text. Otherwise the same tab split as
            // file import applies, and the chart tab ignores the text.
            if (Clipboard.ContainsText(TextDataFormat.Text))
            {
               string data = (string)Clipboard.GetText(TextDataFormat.Text);

               if (this.InfoView.IsSelected)
               {
                  this.editData.DataInfo = (new KeyValuePairsParser()).Parse(data);
               }
               else
                  if (this.DataView.IsSelected)
               {
                  this.editData.ParseDataFromText(data);
               }
               else
                  return;

               this.DisplayData(this.editData);
            }
         }
         catch (Exception ex)
         {
            ApplicationMessageHandler.ShowError(ex);
         }
      }

      /// <summary>
      /// Handles a click on the Save as menu item.
      /// </summary>
      /// <returns> false if no file was selected and saved. </returns>
      private bool SaveAsClick()
      {
         // Suggests the current file's base name. On success it stores the folder as the global
         // factor file path, renames the data after the file, saves it and rebases the hash. It
         // returns whether the dialog was confirmed, and a save error is only reported.
         SaveFileDialog saveFileDialog = new SaveFileDialog();
         if (this.InitialDirectory != null)
            saveFileDialog.InitialDirectory = this.InitialDirectory;

         saveFileDialog.Title = "Save File As";
         if (!string.IsNullOrEmpty(this.editData.File))
            saveFileDialog.FileName = System.IO.Path.GetFileNameWithoutExtension(this.editData.File);
         saveFileDialog.Filter = "Daltalix Factor File|*.cff";
         bool? result = saveFileDialog.ShowDialog();
         string file = saveFileDialog.FileName;
         if (result == true && !string.IsNullOrEmpty(file))
         {
            try
            {
               Globals.FileOpenPaths.FactorFilePath = Path.GetDirectoryName(file);
               this.editData.Name = Path.GetFileNameWithoutExtension(file);
               this.editData.File = file;
               this.editData.SaveToFile(file);
               this.originalDataHash = DataHash(this.editData);
            }
            catch (Exception ex)
            {
               ApplicationMessageHandler.ShowError(ex);
            }
         }

         return result == true;
      }

      private void MenuFileSaveAs_Click(object sender, RoutedEventArgs e)
      {
         this.SaveAsClick();
      }

      /// <summary>
      /// The current data object does the loading, which ties the file format to the type being
      /// edited. The loaded instance is unlocked so its contents can be edited, and null is
      /// returned when no file was chosen.
      /// </summary>
      public FactorDataGeneric<XYDataSeries> LoadFromFile()
      {
         OpenFileDialog openFileDialog = new OpenFileDialog();
         openFileDialog.Filter = "Daltalix Factor Files|*.cff";
         openFileDialog.Title = "Open factor data";
         openFileDialog.Multiselect = false;
         if (this.InitialDirectory != null)
            openFileDialog.InitialDirectory = this.InitialDirectory;

         bool? results = openFileDialog.ShowDialog();

         if (results != true || string.IsNullOrEmpty(openFileDialog.FileName))
            return null;

         FactorDataGeneric<XYDataSeries> instance = this.editData.LoadFromFile(openFileDialog.FileName);
         instance.IsLocked = false;
         return instance;
      }

      private void Erase_Click(object sender, RoutedEventArgs e)
      {
         // Clearing the series changes the hash, so OK will offer to save the emptied data only if
         // it is still non-empty by IsEmpty.
         this.editData.DataSeriesCollection.Clear();
         this.DisplayData(this.editData);
      }

      private void Help_Click(object sender, System.Windows.RoutedEventArgs e)
      {
         TextViewer helpWindow = new TextViewer();
         // The help text comes from the module resources under the data's import help key; without
         // a key the viewer opens empty.
         if (this.editData.HowToImportTextKey != null)
         {
            helpWindow.Text = Elvadex.MeasurementModules.Properties.Resources.ResourceManager.GetString(this.editData.HowToImportTextKey);
         }

         helpWindow.Owner = this;
         helpWindow.Title = "Help";

         helpWindow.ShowDialog();
      }

      // Enables/disables import depending on the selected tab.
      private void ContextMenu_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
      {
         // Import makes no sense on the chart tab, so both import items are disabled there and
         // re-enabled on the other tabs each time the menu opens.
         if (this.ChartView.IsSelected)
         {
            this.MenuItemImportFromFile.IsEnabled = false;
            this.MenuItemImportFromClipboard.IsEnabled = false;
         }
         else
         {
            this.MenuItemImportFromFile.IsEnabled = true;
            this.MenuItemImportFromClipboard.IsEnabled = true;
         }
      }
      #endregion
   }
}
