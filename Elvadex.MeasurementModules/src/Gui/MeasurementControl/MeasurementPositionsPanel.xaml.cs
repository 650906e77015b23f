/*
 * Shows the positions of one measurement in a single-column grid and keeps the grid selection in
 * step with a shared MeasurementControlDataInfo, raising MeasurementControlDataChanged when the
 * user changes it. Setting MeasurementData or calling SetDataView or RefillGrid sends control
 * through FillGrid, which builds the visible list from the reference-position view mode and the
 * optional filter, then restores the current position as the selection. Context-menu handlers and
 * commands act on the selected row, adding, deleting or activating positions and managing each
 * position's picture bytes from a file, the clipboard or a drag-drop. Trace copy and paste go
 * through nested command classes that hand the work to whichever copy or paste interfaces the
 * assigned DataHandler implements.
 */
using Elvadex.MeasurementLogic.Data;
using Elvadex.Common;
using Elvadex.Common.Gui;
using Elvadex.Common.IO;
using System.Windows.Input;
using System.Collections.Generic;
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows;
using Elvadex.Common.Data;
using System.Threading;
namespace Elvadex.MeasurementModules.Gui.MeasurementControl
{
    /// <summary>
    /// Interaction logic for MeasurementPositionsPanel.xaml
    /// </summary>
    public partial class MeasurementPositionsPanel : UserControl
    {
        /// <summary>
        /// Chosen by SetDataView; with NoReferencePosition, FillGrid leaves the reference position
        /// out of the grid.
        /// </summary>
        private MeasurementDataChartViewEnum _dataView = MeasurementDataChartViewEnum.Measurement;
        private ICommand _copyTraceCommand;
        private ICommand _pasteTraceCommand;
        /// <summary>
        /// Shared selection state; UpdateSelectedPosition writes the grid's selected row into it
        /// and the trace commands read the position they act on from it.
        /// </summary>
        private MeasurementControlDataInfo _measurementControlDataInfo = new MeasurementControlDataInfo();
        private MeasurementData<XYDataSeries> _measurementData = null;
        private ICommand _removePositionPictureCommand;
        private ICommand _exportPositionPictureCommand;
        private ICommand _pastePositionPictureCommand;
        /// <summary>
        /// DataContext is set to the panel itself so that XAML bindings, such as the menu items'
        /// commands, resolve against this control's properties.
        /// </summary>
        public MeasurementPositionsPanel()
        {
            InitializeComponent();
            PositionsGrid.FontSize = 11;
            PositionsGrid.SelectionMode = DataGridSelectionMode.Single;
            DeletePositionEnabled = true;
            DataContext = this;
        }

        /// <summary>
        /// Replaces the binding of the first grid column with a binding to the given path; the
        /// column must be a DataGridBoundColumn or the cast throws.
        /// </summary>
        public string NameColumnBinding
        {
            set
            {
                ((DataGridBoundColumn)PositionsGrid.Columns[0]).Binding = new Binding(value);
            }
        }

        /// <summary>
        /// Applied by FillGrid; positions for which it returns false are hidden, and null shows
        /// every position.
        /// </summary>
        private Predicate<MeasurementPositionData<XYDataSeries>> _positionsFilter;

        public Predicate<MeasurementPositionData<XYDataSeries>> PositionsFilter
        {
            set
            {
                _positionsFilter = value;
            }
        }

        private DataHandlerAdapter _dataHandler;

        public DataHandlerAdapter DataHandler
        {
            get => _dataHandler;
            set => _dataHandler = value;
        }

        /// <summary>
        /// Shows or hides the trace copy and paste items together with the delete item and both
        /// separators, so turning it off also hides deletion.
        /// </summary>
        public bool AdvancedModeEnabled
        {
            get { return CopyTraceMenuItem.IsVisible; }
            set
            {
                Separator2.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                CopyTraceMenuItem.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                PasteTraceMenuItem.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                Separator1.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                DeleteMenuItem.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Toggles only the delete item and its separator; the constructor turns it on.
        /// </summary>
        public bool DeletePositionEnabled
        {
            get { return DeleteMenuItem.IsVisible; }
            set
            {
                Separator1.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                DeleteMenuItem.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Setting the data rebuilds the grid at once through FillGrid; a null value is stored but
        /// leaves the grid contents unchanged.
        /// </summary>
        public MeasurementData<XYDataSeries> MeasurementData
        {
            get
            {
                return _measurementData;
            }
            set
            {
                _measurementData = value;
                FillGrid(value);
            }
        }

        /// <summary>
        /// Selecting value.SelectedPosition in the grid raises SelectionChanged, which writes the
        /// grid selection back into the new info object.
        /// </summary>
        public MeasurementControlDataInfo MeasurementControlDataInfo
        {
            get
            {
                return _measurementControlDataInfo;
            }
            set
            {
                _measurementControlDataInfo = value;
                PositionsGrid.SelectedItem = value.SelectedPosition;
            }
        }

        /// <summary>
        /// Created lazily on first access unless a command was assigned earlier through the setter.
        /// </summary>
        public ICommand CopyTraceCommand
        {
            get
            {
                return _copyTraceCommand ?? (_copyTraceCommand = new CopyTracesNewCommand(this));
            }
            set
            {
                _copyTraceCommand = value;
            }
        }

        public ICommand PasteTraceCommand
        {
            get
            {
                return _pasteTraceCommand ?? (_pasteTraceCommand = new PasteTracesNewCommand(this));
            }
            set
            {
                _pasteTraceCommand = value;
            }
        }

        /// <summary>
        /// Lazily built command that is enabled only while a row is selected and that position has
        /// picture bytes.
        /// </summary>
        public ICommand RemovePositionPictureCommand
        {
            get
            {
                return _removePositionPictureCommand ??
                    (_removePositionPictureCommand = new RelayCommand(
                        param => RemovePositionPicture_Clicked(param), param => CanRemovePositionPicture(param)));
            }
        }

        private bool CanRemovePositionPicture(object param)
        {
            var measurementPositionData = PositionsGrid.SelectedItem as MeasurementPositionData<XYDataSeries>;
            return measurementPositionData != null && measurementPositionData.PictureBytes != null;
        }

        /// <summary>
        /// Same enable rule as the remove command: a selected row whose picture bytes are not null.
        /// </summary>
        public ICommand ExportPositionPictureCommand
        {
            get
            {
                return _exportPositionPictureCommand ??
                    (_exportPositionPictureCommand = new RelayCommand(
                        param => ExportPositionPictureMenuItem_Click(param), param => CanExportPositionPicture(param)));
            }
        }
        private bool CanExportPositionPicture(object param)
        {
            var measurementPositionData = PositionsGrid.SelectedItem as MeasurementPositionData<XYDataSeries>;
            return measurementPositionData != null && measurementPositionData.PictureBytes != null;
        }

        /// <summary>
        /// Enabled only while a row is selected and the clipboard holds an image.
        /// </summary>
        public ICommand PastePositionPictureCommand
        {
            get
            {
                return _pastePositionPictureCommand ??
                    (_pastePositionPictureCommand = new RelayCommand(
                        param => PastePositionPictureMenuItem_Click(param), param => CanPastePositionPicture(param)));
            }
        }

        private bool CanPastePositionPicture(object param)
        {
            return (PositionsGrid.SelectedItem as MeasurementPositionData<XYDataSeries>) != null && Clipboard.ContainsImage();
        }

        public bool IsPositionNameReadOnly
        {
            get
            {
                return PositionsGrid.Columns[0].IsReadOnly;
            }
            set
            {
                PositionsGrid.Columns[0].IsReadOnly = value;
            }
        }

        private MeasurementPositionData<XYDataSeries> GetSelectedPosition()
        {
            return PositionsGrid.SelectedItem as MeasurementPositionData<XYDataSeries>;
        }

        /// <summary>
        /// Casts every selected item, so the grid must only ever hold MeasurementPositionData rows.
        /// </summary>
        public List<MeasurementPositionData<XYDataSeries>> SelectedPositions
        {
            get
            {
                List<MeasurementPositionData<XYDataSeries>> positions = new List<MeasurementPositionData<XYDataSeries>>();
                foreach(var selectedItem in PositionsGrid.SelectedItems)
                {
                    positions.Add((MeasurementPositionData<XYDataSeries>)selectedItem);
                }
                return positions;
            }
        }

        /// <summary>
        /// Names that occur more than once among the selected rows appear once in the set.
        /// </summary>
        public HashSet<string> SelectedPositionNames
        {
            get
            {
                HashSet<string> selectedNames = new HashSet<string>();
                foreach (var selectedItem in PositionsGrid.SelectedItems)
                {
                    selectedNames.Add(((MeasurementPositionData<XYDataSeries>)selectedItem).Name);
                }
                return selectedNames;
            }
        }

        public HashSet<string> SelectedPositionIds
        {
            get
            {
                HashSet<string> selectedIds = new HashSet<string>();
                foreach (var selectedItem in PositionsGrid.SelectedItems)
                {
                    selectedIds.Add(((MeasurementPositionData<XYDataSeries>)selectedItem).Id);
                }
                return selectedIds;
            }

            // Clears the selection, then for each id finds the first position in MeasurementData
            // with that id; in Extended mode every match is added, in Single mode each match
            // replaces the last, so the last matching id ends up selected. Ids with no match are
            // skipped, and MeasurementData must be set.
            set
            {
                PositionsGrid.UnselectAllCells();
                foreach (var id in value)
                {
                    foreach (var position in MeasurementData.PositionsData)
                    {
                        if (position.Id.Equals(id))
                        {
                            if (PositionsGrid.SelectionMode == DataGridSelectionMode.Extended)
                            {
                                PositionsGrid.SelectedItems.Add(position);
                            }
                            if (PositionsGrid.SelectionMode == DataGridSelectionMode.Single)
                            {
                                PositionsGrid.SelectedItem = position;
                            }
                            break;
                        }
                    }
                }
            }
        }

        public DataGridSelectionMode RowSelectionMode
        {
            get
            {
                return PositionsGrid.SelectionMode;
            }
            set
            {
                PositionsGrid.SelectionMode = value;
            }
        }

        /// <summary>
        /// Redraws the rows and then raises MeasurementControlDataChanged whether or not anything
        /// changed.
        /// </summary>
        public void RefreshView()
        {
            PositionsGrid.Items.Refresh();
            var handler = MeasurementControlDataChanged;
            if (handler != null)
            {
                handler(MeasurementControlDataInfo);
            }
        }

        /// <summary>
        /// Stores the view mode and rebuilds the grid so a change of the reference-position mode
        /// takes effect immediately.
        /// </summary>
        public void SetDataView(MeasurementDataChartViewEnum chartView)
        {
            _dataView = chartView;
            FillGrid(_measurementData);
        }

        public event MeasurementControlDataInfoEventHandler MeasurementControlDataChanged;

        /// <summary>
        /// Iterates the list FillGrid assigned as ItemsSource, so it should be called only after
        /// the grid has been filled.
        /// </summary>
        public bool Contains(string positionId)
        {
            foreach (var position in (List<MeasurementPositionData<XYDataSeries>>)PositionsGrid.ItemsSource)
            {
                if (position.Id == positionId)
                {
                    return true;
                }
            }
            return false;
        }

        public void RefillGrid()
        {
            FillGrid(_measurementData);
        }

        /// <summary>
        /// Builds the visible list in two stages and keeps the current position selected only if it
        /// survives both. Example: positions [R, A, B] with R the reference and current, view
        /// NoReferencePosition, filter rejecting B: the list becomes [A, B] with no selection, then
        /// [A]. Without either stage the PositionsData list itself becomes the ItemsSource.
        /// </summary>
        private void FillGrid(MeasurementData<XYDataSeries> measurementData)
        {
            if (measurementData == null)
            {
                return;
            }
            var list = measurementData.PositionsData;
            MeasurementPositionData<XYDataSeries> newSelectedItem = measurementData.CurrentPosition;
            if (_dataView == MeasurementDataChartViewEnum.NoReferencePosition)
            {
                // Copies the list so removing the reference position does not alter the
                // measurement data itself.
                list = new List<MeasurementPositionData<XYDataSeries>>(measurementData.PositionsData);
                list.Remove(measurementData.ReferencePosition);
                if (newSelectedItem == measurementData.ReferencePosition)
                {
                    newSelectedItem = null;
                }
            }
            if (_positionsFilter != null)
            {
                var filteredList = new List<MeasurementPositionData<XYDataSeries>>();
                foreach (var position in list)
                {
                    if (_positionsFilter(position))
                    {
                        filteredList.Add(position);
                    }
                    else if (newSelectedItem == position)
                    {
                        newSelectedItem = null;
                    }
                }
                list = filteredList;
            }
            PositionsGrid.ItemsSource = list;
            // Setting SelectedItem here raises SelectionChanged; because UpdateSelectedPosition
            // ignores a null selection, a cleared selection keeps the previous SelectedPosition in
            // the shared info.
            PositionsGrid.SelectedItem = newSelectedItem;
            PositionsGrid.Items.Refresh();
        }

        /// <summary>
        /// Refreshes the rows; on any exception it waits 900 ms on the calling thread and tries
        /// once more, writing a second failure to the console instead of throwing.
        /// </summary>
        public void UpdateUI()
        {
            try
            {
                PositionsGrid.Items.Refresh();
            }
            catch (Exception)
            {
                Thread.Sleep(900);
                try
                {
                    PositionsGrid.Items.Refresh();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }
        }

        private void PositionsGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var dispatcher = this.Dispatcher;
            if (dispatcher == null)
            {
                return;
            }
            // Invoke runs UpdateSelectedPosition synchronously on the panel's dispatcher thread.
            dispatcher.Invoke(new Action(UpdateSelectedPosition));
        }

        /// <summary>
        /// A null or non-position selection leaves the shared info unchanged. The change event is
        /// raised only while the mouse is over the panel, so selections made in code (FillGrid,
        /// SelectedPositionIds, the MeasurementControlDataInfo setter) update the shared info
        /// without notifying listeners.
        /// </summary>
        private void UpdateSelectedPosition()
        {
            var position = PositionsGrid.SelectedItem as MeasurementPositionData<XYDataSeries>;
            if (position == null)
            {
                return;
            }
            this.MeasurementControlDataInfo.SelectedPosition = position;
            if (this.IsMouseOver)
            {
                SendStateChangeNotification();
            }
        }

        public void SendStateChangeNotification()
        {
            var handler = MeasurementControlDataChanged;
            if (handler != null)
            {
                handler(MeasurementControlDataInfo);
            }
        }

        /// <summary>
        /// Syncs the check mark of the active item with the selected position each time the menu
        /// opens, since the same menu item serves every row.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            var selectedPosition = PositionsGrid.SelectedItem as MeasurementPositionData<XYDataSeries>;
            if (selectedPosition != null)
            {
                SetActiveMenuItem.IsChecked = selectedPosition.Active;
            }
        }

        private void SetActiveMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var position = PositionsGrid.SelectedItem as MeasurementPositionData<XYDataSeries>;
            if (position != null)
            {
                position.Active = SetActiveMenuItem.IsChecked;
                PositionsGrid.Items.Refresh();
            }
        }

        /// <summary>
        /// Refuses to delete the reference position or the only remaining position; the count check
        /// uses all positions, not the filtered grid rows. After a confirmed delete, the first
        /// position becomes current and the grid is rebuilt.
        /// </summary>
        private void DeleteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var position = PositionsGrid.SelectedItem as MeasurementPositionData<XYDataSeries>;
            if (position == null)
            {
                return;
            }
            if (position.IsReference)
            {
                MessageBox.Show("Reference position can't be deleted.");
            }
            else if (MeasurementData.PositionsData.Count == 1)
            {
                MessageBox.Show("Last position can't be deleted.");
            }
            else if (MessageBox.Show("Delete selected position?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) ==
                MessageBoxResult.Yes)
            {
                MeasurementData.PositionsData.Remove(position);
                MeasurementData.CurrentPositionIndex = 0;
                this.MeasurementControlDataInfo.SelectedPosition = MeasurementData.CurrentPosition;
                FillGrid(MeasurementData);
            }
            // Runs on every path, including refused or cancelled deletes.
            PositionsGrid.Items.Refresh();
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
        }

        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Names the new position from the current count, e.g. three existing positions give
        /// "Measurement 3"; names are not checked for uniqueness.
        /// </summary>
        private void AddPositionMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var newPositionName = "Measurement " + MeasurementData.PositionsData.Count;
            AddNewPosition(newPositionName);
        }

        /// <summary>
        /// Appends the position, rebuilds the grid, selects the last row and notifies listeners.
        /// The last row is the new position only when the view mode and filter let it through.
        /// </summary>
        public void AddNewPosition(string name)
        {
            MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>(name, false));
            FillGrid(MeasurementData);
            PositionsGrid.SelectedIndex = PositionsGrid.Items.Count - 1;
            SendStateChangeNotification();
        }

        /// <summary>
        /// Relies on the command's enable rule for a selected row; GetSelectedPosition is not
        /// null-checked here.
        /// </summary>
        private void RemovePositionPicture_Clicked(object param)
        {
            GetSelectedPosition().PictureBytes = null;
            SendStateChangeNotification();
        }

        private void ExportPositionPictureMenuItem_Click(object param)
        {
            // The file name joins the active measurement's instance name and the position name,
            // e.g. "Run1 - Measurement 2", read from the application session stored in the
            // application properties.
            string filePath = ((IApplicationSession)Application.Current.Properties[typeof(IApplicationSession)]).ActiveMeasurement.InstanceName + " - " + GetSelectedPosition().Name;
            ImageUtils.SaveJpgImage(GetSelectedPosition().PictureBytes, filePath);
        }

        /// <summary>
        /// Returns quietly when the file dialog yields no file; otherwise the image is normalized
        /// before being stored on the selected position.
        /// </summary>
        private void LoadPositionPictureFromFileMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var file = ImageUtils.OpenPictureFile();
            if (file == null)
            {
                return;
            }
            byte[] image = ImageUtils.LoadAndNormalizeImage(file);
            SetPositionPicture(image);
        }

        /// <summary>
        /// Shared by the file and clipboard paths; with no selected row the image is dropped
        /// without notification.
        /// </summary>
        private void SetPositionPicture(byte[] image)
        {
            var position = GetSelectedPosition();
            if (position == null)
            {
                return;
            }
            position.PictureBytes = image;
            SendStateChangeNotification();
        }

        /// <summary>
        /// Repeats the selection and clipboard checks of CanPastePositionPicture because the
        /// clipboard can change between enabling and executing.
        /// </summary>
        private void PastePositionPictureMenuItem_Click(object param)
        {
            var position = PositionsGrid.SelectedItem as MeasurementPositionData<XYDataSeries>;
            if (position == null)
            {
                return;
            }
            if (!Clipboard.ContainsImage())
            {
                return;
            }
            BitmapSource image = Clipboard.GetImage();
            SetPositionPicture(ImageUtils.LoadAndNormalizeImage(image));
        }

        /// <summary>
        /// Only file drops are handled and only the first dropped path is used; the picture goes to
        /// the row under the drop point, not the selected row.
        /// </summary>
        private void MeasurementPositionsPanel_Drop(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
                return;
            string[] paths = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (paths == null)
            {
                return;
            }
            if (paths.Length == 0)
                return;
            // Any failure, such as no row under the cursor or a file that cannot be loaded as an
            // image, is caught below and the drop is ignored.
            var target = DataGridUtils.GetDataGridRow(PositionsGrid, e.GetPosition(PositionsGrid));
            try
            {
                var position = PositionsGrid.Items[target.GetIndex()] as MeasurementPositionData<XYDataSeries>;
                position.PictureBytes = ImageUtils.LoadAndNormalizeImage(paths[0]);
                SendStateChangeNotification();
            }
            catch { }
        }

        /// <summary>
        /// Refuses drags that carry no files and drags whose source is the handler's sender.
        /// </summary>
        private void MeasurementPositionsPanel_DragEnter(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.FileDrop) || sender == e.Source)
            {
                e.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Copy command that lets the DataHandler take over copying and falls back to the base
        /// behaviour otherwise.
        /// </summary>
        private class CopyTracesNewCommand : CopyTracesCommand
        {
            private readonly MeasurementPositionsPanel _panel;

            public CopyTracesNewCommand(MeasurementPositionsPanel panel)
            {
                _panel = panel;
            }

            /// <summary>
            /// Collects the traces of every selected row into one flat list, in selection order.
            /// </summary>
            public override List<MeasurementPositionTraceData<XYDataSeries>> GetTracesToCopy()
            {
                var traces = new List<MeasurementPositionTraceData<XYDataSeries>>();
                foreach (var selectedItem in _panel.PositionsGrid.SelectedItems)
                {
                    traces.AddRange(((MeasurementPositionData<XYDataSeries>)selectedItem).TraceData);
                }
                return traces;
            }

            /// <summary>
            /// Uses the shared info's selected position rather than the grid selection.
            /// </summary>
            public override MeasurementPositionData<XYDataSeries> GetTracesPosition()
            {
                return _panel._measurementControlDataInfo.SelectedPosition;
            }

            /// <summary>
            /// Checks in priority order: a handler implementing ICopyPosition copies the whole
            /// position, else one implementing ICopyTrace copies the selected traces, else the base
            /// command runs.
            /// </summary>
            protected override void CopyTraces(object param)
            {
                if (_panel.DataHandler is ICopyPosition)
                {
                    ((ICopyPosition)_panel.DataHandler).Copy(GetTracesPosition());
                    return;
                }
                if (_panel.DataHandler is ICopyTrace)
                {
                    ((ICopyTrace)_panel.DataHandler).Copy(GetTracesPosition(), GetTracesToCopy().ToArray());
                    return;
                }
                base.CopyTraces(param);
            }
        }

        /// <summary>
        /// Paste command whose enable rule and paste action come from the DataHandler.
        /// </summary>
        private class PasteTracesNewCommand : PasteTracesCommand
        {
            private readonly MeasurementPositionsPanel _panel;

            public PasteTracesNewCommand(MeasurementPositionsPanel panel)
            {
                _panel = panel;
            }

            /// <summary>
            /// Asks the handler whether the shared selected position accepts a paste when it
            /// implements ICanPasteTrace; otherwise the base rule applies.
            /// </summary>
            protected override bool CanExecute
            {
                get
                {
                    if (_panel.DataHandler is ICanPasteTrace)
                    {
                        return ((ICanPasteTrace)_panel.DataHandler).CanPaste(_panel._measurementControlDataInfo.SelectedPosition);
                    }
                    return base.CanExecute;
                }
            }

            /// <summary>
            /// Paste runs only through a handler implementing IPasteTrace; the base paste is not
            /// called.
            /// </summary>
            protected override void PasteTraces(object param)
            {
                if (_panel.DataHandler is IPasteTrace)
                {
                    try
                    {
                        ((IPasteTrace)_panel.DataHandler).Paste(_panel._measurementControlDataInfo.SelectedPosition);
                        // After pasting, the rows are redrawn and the selection is re-applied so
                        // listeners are notified when the mouse is over the panel; any exception
                        // is shown to the user instead of propagating.
                        _panel.PositionsGrid.Items.Refresh();
                        _panel.UpdateSelectedPosition();
                    }
                    catch (Exception e)
                    {
                        ApplicationMessageHandler.ShowError(e);
                    }
                }
            }
        }
    }
}
