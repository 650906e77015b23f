/*
 * A WPF dialog for editing an XYDataCollection through a working copy. Setting XYDataCollection
 * clones the value into that copy and records a data-contract hash of it. Each import, load or New
 * action changes the copy and calls Initialize, which refreshes the info grid, the data table, the
 * series selector and the chart. OK hands the copy back through XYDataCollection, clears
 * IsCanceled, and offers to save when the hash has changed. Cancel leaves the caller's object
 * untouched and IsCanceled true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.Win32;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Common.Gui;
using Elvadex.Common.IO;
using Elvadex.Gui.Charting;
using Elvadex.MeasurementModules.Gui.Charting;
using Globals=Elvadex.Common.Globals;
using MessageBox = System.Windows.MessageBox;

namespace Elvadex.MeasurementModules.Gui.Settings
{
	/// <summary>
	/// Interaction logic for XYDataCollectionEditorWindow.xaml
	/// </summary>
	public partial class XYDataCollectionEditorWindow : Window
	{
		public XYDataCollectionEditorWindow()
		{
			InitializeComponent();
			DataTable.IsFrequencyReadOnly = false;
			DataTable.IsAmplitudesReadOnly = false;
			m_LocalXYDataCollection = new XYDataCollection();
			DataSelectorVisible = false;
			// Each time the current table cell moves, the chart is redrawn from the working copy.
			DataTable.Table.CurrentCellChanged += delegate(object o, EventArgs x) { ReloadChart(m_LocalXYDataCollection); };
		}

		/// <summary>
		/// m_XYDataCollection is what the caller gets back. m_LocalXYDataCollection is the working
		/// copy that every edit touches.
		/// </summary>
		XYDataCollection m_XYDataCollection, m_LocalXYDataCollection;

		public XYDataCollection XYDataCollection
		{
			get { return m_XYDataCollection; }
			set
			{
				m_XYDataCollection = value;
				// Cloning through the data contract keeps edits away from the caller's object
				// until OK is pressed. A null value starts an empty collection.
				m_LocalXYDataCollection = value == null ? new XYDataCollection() : ObjectUtils.CloneDataContract<XYDataCollection>(value);
				// The hash is taken straight after cloning, so it is the baseline that
				// okButton_Click compares against.
				m_DataCollectionHash = GetDataContractHash(m_LocalXYDataCollection);
				Initialize(m_LocalXYDataCollection);
			}
		}

		string m_DataCollectionHash;
	
		/// <summary>
		/// This stays true unless OK is pressed, so closing by Cancel or by the window frame both
		/// count as cancelled.
		/// </summary>
		bool _isCanceled = true;

		public bool IsCanceled
		{
			get { return _isCanceled; }
			private set { _isCanceled = value; }
		}

		public bool DataSelectorVisible
		{
			// IsVisible is also false while the window is not shown, so the getter can differ from
			// the last value set.
			get { return lDataToUse.IsVisible; }
			set
			{
				lDataToUse.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
				CbDataToUse.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		private string GetDataContractHash(XYDataCollection data)
		{
			return ObjectUtils.GetDataContractHash(data);
		}
	
		/// <summary>
		/// Rebuilds every view from data. It runs after each replacement or change of the working
		/// copy.
		/// </summary>
		void Initialize(XYDataCollection data)
		{
			InfoDataGrid.Data = data.DataInfo;

			// The file name without its extension becomes the title when the title is empty.
			// Otherwise it is appended after ": ".
			if (!string.IsNullOrEmpty(data.File))
				Title += string.IsNullOrEmpty(Title) ? Path.GetFileNameWithoutExtension(data.File) : ": " + Path.GetFileNameWithoutExtension(data.File);

			List<XYDataSeries> chartedSeriesCollection = new List<XYDataSeries>();
			foreach (XYDataSeries dataSerie in data.DataSeriesCollection)
				chartedSeriesCollection.Add(dataSerie);
			DataTable.Data = chartedSeriesCollection;

			// The selector is shown only when series exist, which overrides the hidden state set
			// in the constructor.
			if (data.DataSeriesCollection != null && data.DataSeriesCollection.Count > 0)
			{
				lDataToUse.Visibility = Visibility.Visible;
				CbDataToUse.Visibility = Visibility.Visible;
				CbDataToUse.Items.Clear();

				foreach (XYDataSeries ds in data.DataSeriesCollection)
				{
					if (ds.Name == null) continue;
					// Line breaks are removed so that each series name fits on one combo box line.
					CbDataToUse.Items.Add(ds.Name.Replace("\n", ""));
				}
				// When this index changes, SelectionChanged fires and CbDataToUse_SelectionChanged
				// writes the index back and redraws.
				CbDataToUse.SelectedIndex = data.DefaultSeriesIndex;
			}

			// For a locked collection, importing, series selection and OK are disabled, so the
			// data can only be viewed and the dialog closed through Cancel.
			bool isEditable = !data.IsLocked;
			MenuItemOpen.IsEnabled = isEditable;
			MenuItemImportFromClipboard.IsEnabled = isEditable;
			MenuItemImportFromFile.IsEnabled = isEditable;
			CbDataToUse.IsEnabled = isEditable;
			ButtonOk.IsEnabled = isEditable;
			ReloadChart(data);
		}

		void ReloadChart(XYDataCollection data)
		{
		    ModuleController.DisplayDataInChart((ChartBase)ChartPanel.Chart, data.DataSeriesCollection);
		}

		#region event handlers

		void cancelButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		void okButton_Click(object sender, RoutedEventArgs e)
		{
			IsCanceled = false;
			// The working copy itself, not a further clone, is handed back.
			m_XYDataCollection = m_LocalXYDataCollection;

			// The save prompt appears only when the content hash differs from the one taken on
			// assignment. If saving fails, the error is shown and the window still closes.
			if (!string.Equals(m_DataCollectionHash, GetDataContractHash(m_LocalXYDataCollection)))
			{
				if (System.Windows.MessageBox.Show("Save data modifications?", "Data Modified", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.Yes) == MessageBoxResult.Yes)
					SaveAs(null, null);
			}
			Close();
		}

		private void CbDataToUse_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// An index of -1 means nothing is selected, and the stored default is then kept.
			if (CbDataToUse.SelectedIndex > -1)
				m_LocalXYDataCollection.DefaultSeriesIndex = CbDataToUse.SelectedIndex;
			ReloadChart(m_LocalXYDataCollection);
			// The column is offset by one, so series 0 highlights table column 1.
			DataTable.HighlightedColumn = CbDataToUse.SelectedIndex + 1;
		}

		private void ImportData(object sender, RoutedEventArgs e)
		{
			try
			{
				// The selected tab decides the target. InfoView imports a key/value description,
				// DataView imports series, and any other tab does nothing.
				if (InfoView.IsSelected)
				{
					OpenFileDialog openFileDialog = new OpenFileDialog();
					openFileDialog.Filter = "Text File|*.txt";
					openFileDialog.Title = "Import data description";
					openFileDialog.Multiselect = false;
					if (openFileDialog.ShowDialog() == true)
					{
						if (!string.IsNullOrEmpty(openFileDialog.FileName))
						{
							m_LocalXYDataCollection.DataInfo = new KeyValuePairsParser().ParseFile(openFileDialog.FileName);
							Initialize(m_LocalXYDataCollection);
						}
					}
				}
				else
				{
					if (DataView.IsSelected)
					{
						OpenFileDialog openFileDialog = new OpenFileDialog();
						openFileDialog.Filter = "Text File|*.txt";
						openFileDialog.Title = "Import data";
						openFileDialog.Multiselect = false;
						if (openFileDialog.ShowDialog() == true)
						{
							if (!string.IsNullOrEmpty(openFileDialog.FileName))
							{
								string fileName = openFileDialog.FileName;
								// All existing series are replaced. The file path is recorded so
								// it feeds the title and the default save name.
								m_LocalXYDataCollection.DataSeriesCollection = new MeasurementDataTableParser().ParseXYDataFromFile(fileName);
								m_LocalXYDataCollection.File = fileName;
								Initialize(m_LocalXYDataCollection);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				ApplicationMessageHandler.ShowError(ex);
			}
		}

		private void ImportFromClipboard(object sender, RoutedEventArgs e)
		{
			try
			{
				// paste data from clipboard
				if (System.Windows.Clipboard.ContainsText(System.Windows.TextDataFormat.Text))
				{
					string data = (string)System.Windows.Clipboard.GetText(System.Windows.TextDataFormat.Text);
					if (InfoView.IsSelected)
					{
						m_LocalXYDataCollection.DataInfo = new KeyValuePairsParser().Parse(data);
						Initialize(m_LocalXYDataCollection);
					}
					else
						if (DataView.IsSelected)
						{
							m_LocalXYDataCollection.DataSeriesCollection = new MeasurementDataTableParser().ParseXYDataFromText(data);
							Initialize(m_LocalXYDataCollection);
						}
				}
			}
			catch (Exception ex)
			{
				ApplicationMessageHandler.ShowError(ex);
			}
		}


		/// <summary>
		/// Called from the menu and from okButton_Click (with null arguments) after a confirmed
		/// save prompt.
		/// </summary>
		private void SaveAs(object sender, RoutedEventArgs e)
		{
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.Title = "Save File";

			saveFileDialog.Filter = "Daltalix Data File|*.cdf";
			if (ModuleController.SaveLoadDirectory != null && Directory.Exists(ModuleController.SaveLoadDirectory))
				saveFileDialog.InitialDirectory = ModuleController.SaveLoadDirectory;

			if (!string.IsNullOrEmpty(m_LocalXYDataCollection.File))
				saveFileDialog.FileName = Path.GetFileNameWithoutExtension(m_LocalXYDataCollection.File);

			if (saveFileDialog.ShowDialog() != true) return;

			string fileName = saveFileDialog.FileName;
			if (string.IsNullOrEmpty(fileName)) return;

			try
			{
				// Remembers the chosen folder in the global path settings.
				Globals.FileOpenPaths.FactorFilePath = Path.GetDirectoryName(fileName);

				// Name and File are updated before writing, so they keep the new values even if
				// SaveToFile throws.
				m_LocalXYDataCollection.Name = Path.GetFileNameWithoutExtension(fileName);
				m_LocalXYDataCollection.File = fileName;
				m_LocalXYDataCollection.SaveToFile(fileName); // save carefully; may throw exception
			}
			catch (Exception ex)
			{
				ApplicationMessageHandler.ShowError(ex);
			}
		}

		private void LoadFromDir(object sender, RoutedEventArgs e)
		{
			try
			{
				XYDataCollection data = XYDataCollection.LoadFromDir(ModuleController.SaveLoadDirectory);
				// A null result means nothing was loaded, and the current copy is kept.
				if (data == null) return;
				// The loaded collection replaces the working copy, but the baseline hash is not
				// reset, so OK compares it with the data first assigned.
				m_LocalXYDataCollection = data;
				Initialize(m_LocalXYDataCollection);
			}
			catch (Exception ex)
			{
				ApplicationMessageHandler.ShowError(ex);
			}
		}

		private void New(object sender, RoutedEventArgs e)
		{
			// Starts an empty working copy. The baseline hash is unchanged.
			m_LocalXYDataCollection = new XYDataCollection();
			Initialize(m_LocalXYDataCollection);
		}

		private void MenuItemHelp_Click(object sender, RoutedEventArgs e)
		{
			TextViewer w = new TextViewer();
			w.Owner = this;
			w.Title = "Help";
			// The help text is read from the module's resources under the key
			// "How_import_factor_file".
			w.Text = (string)Elvadex.MeasurementModules.Properties.Resources.ResourceManager.GetString("How_import_factor_file");
			w.ShowDialog();
		}

		#endregion

		private void MenuItemFile_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
		{
			// Both import items are disabled while the chart tab is selected and enabled for any
			// other tab.
			MenuItemImportFromFile.IsEnabled = false;
			MenuItemImportFromClipboard.IsEnabled = false;
			if (ChartView.IsSelected) return;
			MenuItemImportFromFile.IsEnabled = true;
			MenuItemImportFromClipboard.IsEnabled = true;
		}
	}
}
