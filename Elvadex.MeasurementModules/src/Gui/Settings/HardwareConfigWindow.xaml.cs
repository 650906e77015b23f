/*
 * Implements a modal WPF editor for one factor data set. The data comes from a file, a text import
 * or the clipboard, and the result is handed back to the caller. Setting FactorData stores the
 * caller's object, builds a working object from it with ObjectUtils.CloneDataContract, fills the
 * table, info grid, device control, series selector and chart, and records a hash as the baseline.
 * Every edit, import and load changes only the working object. On OK it is checked against that
 * hash, the user may save it to a .cff file, and then it becomes the returned FactorData. Cancel
 * leaves the returned value and IsCanceled as they were.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Common.IO;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Parameters;
using Elvadex.MeasurementModules.Legacy;
namespace Elvadex.MeasurementModules.Gui.Settings
{
	/// <summary>
	/// Interaction logic for the factor data editor window
	/// </summary>
	public partial class FactorDataEditorWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector
	{
		
		// Title prefix
		private readonly string firstTitle = "Factor Data Editor";
		/// <summary>
		/// Hash of the working data as last assigned or saved; OK compares against it to decide
		/// whether to offer saving.
		/// </summary>
		private string lastFactorDataFileHashCode;
		
		// The returned factor data
		private FactorData returnedFactorData;
		/// <summary>
		/// Working object that every control and menu handler reads and writes; it is distinct from
		/// returnedFactorData until OK is pressed.
		/// </summary>
		private FactorData originalFactorData;
		private bool deviceSelectionEnabled;
		
		private string initialDirectory;
		/// <summary>
		/// Starts true so closing by Cancel or the window frame reports a cancel; only the OK
		/// handler clears it.
		/// </summary>
		private bool isCanceled = true;

		public bool DeviceSelectionEnabled
		{
		    get
		    {
		        return this.deviceSelectionEnabled;
		    }
		    set
		    {
		        this.deviceSelectionEnabled = value;
		        // DisplayData re-applies this flag to the device control after every redisplay, so
		        // the setting survives loads and imports.
		        this.DeviceUnderTestControl.IsEnabled = value;
		    }
		}

        /// <summary>
		/// Constructor
		/// </summary>
		public FactorDataEditorWindow()
		{
			// Call generated code
            this.InitializeComponent();

			// Numeric formats for table entries
			this.DataTable.YValueStringFormat = "G17";
            this.DataTable.IsFrequencyReadOnly = false;
			this.DataTable.IsAmplitudesReadOnly = false;
			this.DataTable.EnableDomainUnitSelector = true;
			// Redraws the chart after a unit change or a cell move, so table edits show up in the
			// chart without a full DisplayData.
			this.DataTable.DomainUnitChanged += delegate { DisplayChart( this.originalFactorData ); }; 
            ((System.Windows.Controls.DataGrid)this.DataTable.Table).CurrentCellChanged += delegate { DisplayChart( this.originalFactorData ); }; 
			
			// OK button
			this.ButtonOk.Click += delegate 
			{
                // A table entry that fails validation keeps the window open and leaves IsCanceled
                // untouched.
                if (this.DataTable.HasError)
                {
                    ApplicationMessageHandler.ShowError("Please correct invalid entry in the table.");
                    return;
                }

				this.IsCanceled = false;

				// The device control is visible only when the working data has a device, so a
				// device-less data set never gets one assigned here.
				if (this.DeviceUnderTestControl.Visibility == Visibility.Visible)
				{
					this.originalFactorData.Device = this.DeviceUnderTestControl.DevicesUnderTest.Selected;
				}

			    try
			    {
                    // If this assignment throws, the error is shown and the handler returns before
                    // the window closes.
                    this.originalFactorData.DataInfo = this.originalFactorData.DataInfo;
			    }
			    catch(Exception e)
			    {
			        ApplicationMessageHandler.ShowError(e);
			        return;
			    }

                // The save prompt appears only for non-empty data whose hash differs from the
                // baseline, for example after a clipboard import or a cell edit.
                if (!this.originalFactorData.IsEmpty() && lastFactorDataFileHashCode != this.GetFactorDataHash(this.originalFactorData))
                {
                    bool isSaved = false;
                    if (MessageBox.Show("Save modification in file?", "Data Modified",MessageBoxButton.YesNo, MessageBoxImage.Information,MessageBoxResult.Yes) == MessageBoxResult.Yes)
			        {
			            // SaveToFile returns the dialog result, so answering Yes and then
			            // cancelling the save dialog counts as not saved.
			            isSaved = this.SaveToFile();
			        }

                    // Not saved, so the data no longer matches any file
                    if (!isSaved)
                    {
                        this.originalFactorData.File = null;
                    }
			    }

                // Only here does the working object replace the caller's value, so FactorData
                // reads back the original object after a cancel.
                this.returnedFactorData = this.originalFactorData;
			    this.Close();
			};
			
            //
            this.MenuItemImportFromFile.Click += delegate 
            { 
				try
				{
					// Which tab is selected decides whether the file is parsed as key/value
					// description text or as frequency/log-magnitude series.
					if (this.InfoView.IsSelected)
					{
						// Create OpenFileDialog 
						Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
						dlg.Filter = "Text File|*.txt";
						dlg.Title = "Import factor data description";
						
						//
						if (this.InitialDirectory != null)
							dlg.InitialDirectory = this.InitialDirectory;
						dlg.Multiselect = false;
						
						//
						if (dlg.ShowDialog() != true || String.IsNullOrEmpty(dlg.FileName))
							return;
						
						// Parse file
						this.originalFactorData.DataInfo = new KeyValuePairsParser().ParseFile(dlg.FileName);
						
                        this.DisplayData(this.originalFactorData);
					}
					else if (this.DataView.IsSelected)
					{
						// Create OpenFileDialog 
						Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                        dlg.Filter = "Text File|*.txt";
                        dlg.Title = "Import factor data";
                        if (this.InitialDirectory != null)
                            dlg.InitialDirectory = this.InitialDirectory;
                        dlg.Multiselect = false;
						
						//
						if (dlg.ShowDialog() != true || String.IsNullOrEmpty(dlg.FileName))
							return;
						
						// Import readout data into factor data
                        string filePath = dlg.FileName;
						this.originalFactorData.DataSeriesCollection = new MeasurementDataTableParser().ParseFrequencyLogMagnitudeDataFromFile(filePath);
						// Pointing File at the imported text file makes the title show its name
						// and makes the save dialog propose it.
						this.originalFactorData.File = filePath;
						
                        this.DisplayData(this.originalFactorData);
					}
				}
				catch (Exception x)
				{
					ApplicationMessageHandler.ShowError(x);
				}
            };
			
			// 
			this.MenuItemImportFromClipboard.Click += delegate 
            { 
                // Nothing happens unless the clipboard holds plain text; a parse error is caught
                // and shown without changing the display.
                string s = null;
				try
				{
					// Get text from clipboard
					if (Clipboard.ContainsText(System.Windows.TextDataFormat.Text))
					{
						s = Clipboard.GetText(System.Windows.TextDataFormat.Text);
						//
						if (this.InfoView.IsSelected)
						{
							this.originalFactorData.DataInfo = new KeyValuePairsParser().Parse(s);
						}
						else if (this.DataView.IsSelected)
						{
							this.originalFactorData.DataSeriesCollection = new MeasurementDataTableParser().ParseFrequencyLogMagnitudeDataFromText(s);
						}
						else
						{
							// With neither the info nor the data tab selected, the clipboard text
							// is ignored and nothing is redrawn.
							return;
						}
						//
                        this.DisplayData(this.originalFactorData);
					}
				}
				catch (Exception x)
				{
					ApplicationMessageHandler.ShowError(x);
				}
            };

            this.MenuItemOpen.Click += delegate
            {
				try
				{
					FactorData newFactorData = this.LoadFromFile();
					if (newFactorData == null)
						return;

					// With no working data every loaded type is accepted; otherwise the types must
					// match. For example, a working TotalRadiatedOutputPower cable factor accepts
					// a TotalIsotropicSensitivity cable factor, while any other type must be the
					// same type.
					bool isValid = true;
					if (originalFactorData != null)
					{
						// Radiated cable factors of both kinds are interchangeable
						if (originalFactorData.FactorType == FactorDataType.TotalRadiatedOutputPowerRadiatedCableFactor ||
							originalFactorData.FactorType == FactorDataType.TotalIsotropicSensitivityRadiatedCableFactor)
						{
							isValid = newFactorData.FactorType == FactorDataType.TotalRadiatedOutputPowerRadiatedCableFactor ||
								newFactorData.FactorType == FactorDataType.TotalIsotropicSensitivityRadiatedCableFactor;
						}
						else
						{
							isValid = newFactorData.FactorType == originalFactorData.FactorType;
						}
					}
						
					if (!isValid)
					{
						// The exception goes to the catch below, so a mismatched file only shows
						// an error and the working data is unchanged.
						throw new ArgumentException("Loaded file is not " + originalFactorData.FactorType.ToString());
					}
						
	                // Going through the property replaces the returned value, rebuilds the working
	                // object, redraws everything and resets the hash baseline, so a freshly loaded
	                // file counts as unmodified.
	                this.FactorData = newFactorData;
				}
				catch (Exception x)
				{
					ApplicationMessageHandler.ShowError(x);
				}
            };
			
			//
			this.MenuItemClear.Click += delegate
			{
				// Create clean factor data of the same type
				originalFactorData = FactorData.Create(originalFactorData.FactorType);
				
				// Clear data series
				originalFactorData.DataSeriesCollection.Clear();
				
				// Display clean factor data
                this.DisplayData(this.originalFactorData);
            };
			
            this.CbDataToUse.SelectionChanged += delegate
            {
                // SelectedIndex is -1 while the items are cleared or empty; that value is not
                // written back, but the chart is still redrawn.
                if (this.CbDataToUse.SelectedIndex > -1)
                {
                    this.originalFactorData.DefaultSeriesIndex = this.CbDataToUse.SelectedIndex;
                }
                DisplayChart(originalFactorData);
                // Column numbers are offset by one from series indices, so series 0 highlights
                // column 1 and no selection gives column 0.
                this.DataTable.HighlightedColumn = this.CbDataToUse.SelectedIndex + 1;
            };
            //
            this.FactorData = null;

            //
            InfoDataTable.EntryChanged += new DataChangedHandler<Elvadex.Common.Data.WritableKeyValuePair<string, string>>(infoDataTable_EntryChanged);

        }

		/// <summary>
		/// Mirrors two named info entries into matching device properties. The key strings must
		/// match the info keys exactly, and any other key is ignored. Reassigning Selected makes
		/// the device control show the new value.
		/// </summary>
		private void infoDataTable_EntryChanged(WritableKeyValuePair<string, string> obj)  
		{
			if (obj.Key == "Max Power")
			{
				IMaxPowerLimited powerLimited = originalFactorData.Device as IMaxPowerLimited;
				if (powerLimited != null)
				{
					powerLimited.MaxPower.ValueAsString = obj.Value;
				}
				this.DeviceUnderTestControl.Selected = originalFactorData.Device; // refresh View
			}

			if (obj.Key == "Reference Field Strength")
			{
				FieldProbe fieldProbe = originalFactorData.Device as FieldProbe;
				if (fieldProbe != null)
				{
					fieldProbe.ReferenceFieldStrength.ValueAsString = obj.Value;
				}
				this.DeviceUnderTestControl.Selected = originalFactorData.Device; // refresh View
			}
		}

		// The returned factor data
        public FactorData FactorData
        {
            get
            {
                return this.returnedFactorData;
            }
            set
            {
				this.returnedFactorData = value;
                // A null value gives an empty working FactorData, so the handlers never
                // dereference a null working object; the returned value stays null.
                this.originalFactorData = (value == null) ? new FactorData() : (FactorData)ObjectUtils.CloneDataContract(value);
                DisplayData(originalFactorData);
                this.lastFactorDataFileHashCode = this.GetFactorDataHash(this.originalFactorData);
            }
        }
        
        /// <summary>
		/// Initial directory for file open and save dialog boxes
		/// </summary>
		public string InitialDirectory
		{
			get
			{
				return this.initialDirectory;
			}
			set
			{
				this.initialDirectory = value;
			}
		}
		
		/// <summary>
		/// Flag indicating if dialog was canceled
		/// </summary>
		public bool IsCanceled
		{
			get
			{
				return this.isCanceled;
			}
			private set
			{
				this.isCanceled = value;
			}
		}

	    public bool DataSelectorVisible
	    {
	        // IsVisible is false while the window or any ancestor is hidden, so reading this
	        // before the window is shown returns false even after setting it true.
	        get { return ( this.lDataToUse.IsVisible ); }
	        set
	        {
	            this.lDataToUse.Visibility = this.CbDataToUse.Visibility = ((value) ? Visibility.Visible : Visibility.Collapsed);
                // When hidden, -1 removes the highlight; when shown, it follows the current
                // selection as in the selection handler.
                this.DataTable.HighlightedColumn = (value) ? this.CbDataToUse.SelectedIndex + 1 : -1;
	        }
	    }

		/// <summary>
		/// The hash comes from the data contract form, so any change that serialization captures
		/// (name, file, series, info) makes the data count as modified.
		/// </summary>
		private string GetFactorDataHash(FactorData factorData)
		{
			return (string)ObjectUtils.GetDataContractHash(factorData);
		}

        private void DisplayData(FactorData factorData)
        {
            //
            // Info view
            //
            this.InfoDataTable.Data = factorData.DataInfo;

            //
            // Device under test
            //
			if ( factorData.Device != null )
			{
				this.DeviceUnderTestControl.Visibility = Visibility.Visible;
				this.DeviceUnderTestControl.Selected = factorData.Device;
			}
			else
			{
				this.DeviceUnderTestControl.Visibility = Visibility.Collapsed;
			}
			this.DeviceUnderTestControl.IsEnabled = DeviceSelectionEnabled;
	        
			// Add text to the title bar
            string title = String.IsNullOrEmpty(factorData.Name) ? EnumExtensions.ToText(factorData.FactorType) : factorData.Name;
            if (!String.IsNullOrEmpty(factorData.File))
            {
                string fileName = Path.GetFileNameWithoutExtension(factorData.File);
                if (!fileName.Equals(title.Trim()))
                {
                    title = title + ": " + fileName;
                }
            }
            this.Title = title;
			
            //
            // Data view
            //
            List<XYDataSeries> dataToDisplay = new List<XYDataSeries>();
            List<FrequencyLogMagnitudeSeries> list = factorData.DataSeriesCollection;
            foreach (FrequencyLogMagnitudeSeries series in list)
            {
                dataToDisplay.Add(series);
            }
            this.DataTable.Data = dataToDisplay;
            
            // The series selector is filled only when series exist; with none, its previous items
            // stay until DataSelectorVisible below decides visibility.
            if (factorData.DataSeriesCollection != null && factorData.DataSeriesCollection.Count > 0)
            {
                this.lDataToUse.Visibility = Visibility.Visible;
                this.CbDataToUse.Visibility = Visibility.Visible;

                this.CbDataToUse.Items.Clear();
	            foreach(FrequencyLogMagnitudeSeries series in factorData.DataSeriesCollection)
	            {
	                this.CbDataToUse.Items.Add((series.Name == null) ?
	                    "" : series.Name.Replace("\n", ""));
	            }

	            // Setting SelectedIndex raises SelectionChanged, which writes the index back to
	            // DefaultSeriesIndex, redraws the chart and sets the column highlight.
	            this.CbDataToUse.SelectedIndex = factorData.DefaultSeriesIndex;
            }

            //
			// File menu
			//
			bool flag = !factorData.IsLocked;
			this.MenuItemOpen.IsEnabled = flag;
			this.MenuItemImportFromClipboard.IsEnabled = flag;
			this.MenuItemImportFromFile.IsEnabled = flag;
			this.MenuItemClear.IsEnabled = flag;
	        // Runs after the visibility set above, so IsSeriesSelectionNotAllowed can hide the
	        // selector again.
	        this.DataSelectorVisible = ( factorData.IsSeriesSelectionNotAllowed == false );
			this.CbDataToUse.IsEnabled = flag;
			this.ButtonOk.IsEnabled = flag;

	        //
			// Chart view
			//
	        this.DisplayChart(factorData);
        }

        private void DisplayChart(FactorData factorData)
        {
	        // Both axis limits are reset before every redraw, so each chart is drawn without
	        // limits left over from an earlier call.
	        this.ChartPanel.Chart.XAxisMin = Double.NaN;
            this.ChartPanel.Chart.XAxisMax = Double.NaN;
	        ModuleController.DisplayDataInChart(this.ChartPanel.Chart, false, DataUtils.ToXYDataSeriesCollection(factorData.DataSeriesCollection), false, true, null);
        }

        /// <summary>
        /// Returns null when the dialog is cancelled. The branch is chosen by the file name suffix,
        /// which is tested case-sensitively; any name not ending in "cmf" or "c11" goes to the
        /// factor-file loader of the working object.
        /// </summary>
        public FactorData LoadFromFile()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "Daltalix Files|*.cmf;*.c11;*.cff";
            dlg.Title = "Open factor data";
            dlg.Multiselect = false;
            // Unlike the import dialogs, a directory that no longer exists is skipped here instead
            // of being passed to the dialog.
            if (this.InitialDirectory != null && Directory.Exists(this.InitialDirectory))
            {
                dlg.InitialDirectory = this.InitialDirectory;
            }
            if (dlg.ShowDialog() != true || String.IsNullOrEmpty(dlg.FileName))
                return null;

            String filePath = dlg.FileName;
            FactorData factorData;
            if (filePath.EndsWith("cmf"))
            {
                // Legacy measurement file
                factorData = Daltalix10MeasurementFileHandler.ImportFactorData(filePath, this.originalFactorData.FactorType);
            }
            else if (filePath.EndsWith("c11"))
            {
                // Measurement file
                factorData = ModuleController.MeasurementModulePool.LoadMeasurement(filePath).ExportFactorFile(null, false);
                // Only this branch sets File explicitly; the other two rely on what their loaders
                // return.
                factorData.File = filePath;
            }
            else
            {
                // Factor file
                factorData = this.originalFactorData.LoadFromFile(filePath);
            }
            // A loaded file stays editable even if its stored data was locked.
            factorData.IsLocked = false;
	        return factorData;
        }

        /// <summary>
        /// Returns true whenever the dialog was confirmed with a name. The directory goes into
        /// Globals.FileOpenPaths, the data is named after the file, and the hash baseline is reset
        /// so the saved state counts as unmodified.
        /// </summary>
        private bool SaveToFile()
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = "Save File As";
            dlg.Filter = "Daltalix Factor File|*.cff";
            if (this.InitialDirectory != null)
                dlg.InitialDirectory = this.InitialDirectory;
            if (!String.IsNullOrEmpty(this.originalFactorData.File))
                dlg.FileName = Path.GetFileNameWithoutExtension( this.originalFactorData.File );
            bool? result = dlg.ShowDialog();
            String filePath = dlg.FileName;

            if (result == true && !String.IsNullOrEmpty(filePath))
            {
                try
                {
                    Globals.FileOpenPaths.FactorFilePath = Path.GetDirectoryName(filePath);

                    // Name and File are set before writing, so they are part of the saved content
                    // and of the new hash.
                    originalFactorData.Name = Path.GetFileNameWithoutExtension(filePath);
                    originalFactorData.File = filePath;
                    originalFactorData.SaveToFile(filePath);
                    this.lastFactorDataFileHashCode = this.GetFactorDataHash(originalFactorData);
                }
                catch (Exception x)
                {
                    ApplicationMessageHandler.ShowError(x);
                }
            }

            return result == true;
        }

		/// <summary>
		/// Saves without closing; IsCanceled and the returned value are not changed.
		/// </summary>
		private void button1_Click(object sender, RoutedEventArgs e)
		{
			SaveToFile();
		}
		
		private void button4_Click(object sender, RoutedEventArgs e)
		{
			// Create help text window
			Elvadex.Common.Gui.TextViewer viewer = new Elvadex.Common.Gui.TextViewer();
			viewer.Owner = this;
			viewer.Title = "Help";
			
			// Without a help key the viewer opens with no text set.
			if (this.originalFactorData.HowToImportTextKey != null)
			{
				viewer.Text = Elvadex.MeasurementModules.Properties.Resources.ResourceManager.GetString(this.originalFactorData.HowToImportTextKey);
			}
			
			viewer.ShowDialog();
		}

		private void ButtonCancel_Click(object sender, RoutedEventArgs e)
		{
			// Closes without touching returnedFactorData or IsCanceled, so the caller sees a
			// cancel.
			this.Close();
		}
		
		/// <summary>
		/// Runs each time the menu opens and overrides the import enabled state that DisplayData
		/// set from IsLocked. Importing is blocked only while the chart tab is selected.
		/// </summary>
		private void ContextMenu_OnOpened(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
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
	}
}
