/*
 * Shows the traces of the selected measurement position in a data grid and lets the user pick,
 * delete, copy, paste, average and smooth traces and attach pictures to them. Setting
 * MeasurementData or MeasurementControlDataInfo, or calling SetDataView, goes through
 * UpdateMeasurementData, which binds the grid to the selected position's TraceData and reselects
 * the remembered or active trace. Most changes end in the private RefreshView, which can write the
 * grid selection back into the shared MeasurementControlDataInfo and then raises
 * MeasurementControlDataChanged with that same object. The host form and this panel therefore
 * share one selection object. Copy and paste go to DataHandler when it implements ICopyTrace or
 * IPasteTrace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;

using Elvadex.MeasurementLogic;
using Elvadex.MeasurementLogic.Data;
using Daltalix.Common;
using Elvadex.Common;
using Elvadex.Gui.Charting;
using Elvadex.Common.IO;
using Elvadex.Common.Data;
using Elvadex.MeasurementLogic.Settings;
using Elvadex.Common.Gui;
using Elvadex.Common.Algo;
using Elvadex.MeasurementLogic.Algo;
using Smoothing = Elvadex.MeasurementLogic.Algo.Smoothing;

namespace Elvadex.MeasurementModules.Gui.MeasurementControl
{
    /// <summary>
    /// Interaction logic for MeasurementTracesPanel.xaml
    /// </summary>
    public partial class MeasurementTracesPanel : UserControl
    {
        /// <summary>
        /// With NoReferencePosition, a selected reference position shows an empty grid instead of
        /// its traces.
        /// </summary>
        private MeasurementDataChartViewEnum _chartView;

        /// <summary>
        /// Each command is built on first access to its property and cached, so every binding gets
        /// the same instance.
        /// </summary>
        private ICommand _copyTraceCommand = null, _pasteTraceCommand = null;
        private ICommand _deleteTraceCommand = null;
        private ICommand _removeTracePictureCommand = null, _pasteTracePictureCommand = null, _exportTracePictureCommand = null;

        public MeasurementTracesPanel()
        {
            InitializeComponent();

            // Created here so that code reading SelectedPosition has an object before any host
            // assigns its own.
            _measurementControlDataInfo = new MeasurementControlDataInfo();
            // Makes the XAML bindings resolve against this panel's command and data properties.
            DataContext = this;

            TracesGrid.FontSize = 11;
        }

        #region Data refreshing routines

        /// <summary>
        /// A call to RefreshView() with no arguments binds to this overload rather than the private
        /// one with an optional parameter. It only refreshes the grid and raises the event. It does
        /// not copy the grid selection into SelectedTrace.
        /// </summary>
        public void RefreshView()
        {
            TracesGrid.Items.Refresh();

            if (MeasurementControlDataChanged != null)
                MeasurementControlDataChanged(MeasurementControlDataInfo);
        }

        #endregion

        #region Display customization properties

        public bool ShowActiveTraceColumn
        {
            set
            {
                // Index 2 is the third column declared in the XAML, so the grid needs at least
                // three columns or this throws.
                TracesGrid.Columns[2].Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public bool ShowContextMenu
        {
            set
            {
                TracesGridContextMenu.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public DataHandlerAdapter DataHandler { get; set; }

        public bool AdvancedModeEnabled
        {
            // IsVisible is also false while the context menu is closed, so the getter can differ
            // from the last value set.
            get { return CopyTraceMenuItem.IsVisible; }
            set
            {
                Separator1.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                CopyTraceMenuItem.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                PasteTraceMenuItem.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                DeleteTraceMenuItem.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                ApplyMenuItem.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public bool TraceOperationsEnabled
        {
            // Both this setter and AdvancedModeEnabled drive ApplyMenuItem, so the setter that
            // runs last decides its visibility.
            get { return ApplyMenuItem.Visibility == Visibility.Visible; }
            set
            {
                ApplyMenuItem.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        #endregion

        #region Properties

        private MeasurementSettings _measurementSettings;

        public MeasurementSettings MeasurementSettings
        {
            get { return _measurementSettings; }
            set { _measurementSettings = value; }
        }

        private MeasurementData<XYDataSeries> _measurementData;

        public MeasurementData<XYDataSeries> MeasurementData
        {
            get { return _measurementData; }
            // Rebinds the grid at once. A null value leaves the previous grid contents in place
            // because UpdateMeasurementData returns early.
            set
            {
                _measurementData = value;
                this.UpdateMeasurementData(value);
            }
        }

        private MeasurementControlDataInfo _measurementControlDataInfo;

        public MeasurementControlDataInfo MeasurementControlDataInfo
        {
            get { return _measurementControlDataInfo; }
            set 
            { 
                // Replacing the info object rebinds the grid against its SelectedPosition, using
                // the data already held.
                _measurementControlDataInfo = value;
                this.UpdateMeasurementData(_measurementData);
            }
        }

        public ICommand CopyTraceCommand
        {
            get
            {
                return _copyTraceCommand ?? (_copyTraceCommand = new MeasurementTracesPanel_InternalCopyTracesCommand(this));
            }
        }

        public ICommand PasteTraceCommand
        {
            get
            {
                return _pasteTraceCommand ?? (_pasteTraceCommand = new MeasurementTracesPanel_InternalPasteTracesCommand(this));
            }
        }

        public ICommand DeleteTraceCommand
        {
            get
            {
                // CanExecute is true only while the grid's selected item is a trace, so the delete
                // menu item follows the selection.
                _deleteTraceCommand = _deleteTraceCommand ?? new RelayCommand(o => OnDeleteTraceCommandClick(o), o => CanDeleteTrace());
                return _deleteTraceCommand;
            }
        }

        bool CanDeleteTrace()
        {
            return (TracesGrid.SelectedItem as MeasurementPositionTraceData<XYDataSeries>) != null;
        }

        public ICommand RemoveTracePictureCommand
        {
            get
            {
                return _removeTracePictureCommand ?? (_removeTracePictureCommand = new RelayCommand(new Action<object>(o => OnRemoveTracePictureCommandClick(o)), new Predicate<object>(o => CanRemoveTracePicture())));
            }
        }

        bool CanRemoveTracePicture()
        {
            var trace = TracesGrid.SelectedItem as MeasurementPositionTraceData<XYDataSeries>;
            // Remove and export are enabled only when the selected trace already holds picture
            // bytes.
            return trace != null && (trace.PictureBytes != null);
        }

        public ICommand PasteTracePictureCommand
        {
            get
            {
                return _pasteTracePictureCommand ?? (_pasteTracePictureCommand = new RelayCommand(new Action<object>(o => OnPasteTracePictureCommandClick(o)), new Predicate<object>(o => CanPasteTracePicture())));
            }
        }

        bool CanPasteTracePicture()
        {
            // This checks only that something is selected. PasteTracePicture itself returns when
            // the selection is not a trace.
            return TracesGrid.SelectedItem != null && Clipboard.ContainsImage();
        }

        public ICommand ExportTracePictureCommand
        {
            get
            {
                return _exportTracePictureCommand ?? (_exportTracePictureCommand = new RelayCommand(new Action<object>(o => OnExportTracePictureCommandClick(o)), new Predicate<object>(o => CanExportTracePicture())));
            }
        }

        bool CanExportTracePicture()
        {
            var trace = TracesGrid.SelectedItem as MeasurementPositionTraceData<XYDataSeries>;
            return trace != null && (trace.PictureBytes != null);
        }

        public MeasurementModule ActiveMeasurement { get; set; }

        #endregion

        #region Event handlers

        void OnDeleteTraceCommandClick(object o)
        {
            // The trace is deleted from the position in the shared info object, whose TraceData
            // UpdateMeasurementData bound to the grid. RefreshView(true) then stores the new grid
            // selection, which may be null, as SelectedTrace.
            var position = MeasurementControlDataInfo.SelectedPosition;
            var trace = TracesGrid.SelectedItem as MeasurementPositionTraceData<XYDataSeries>;
            if (position != null && trace != null)
                position.DeleteTrace(trace);

            TracesGrid.Items.Refresh();

            RefreshView(true);
        }

        void OnPasteTracePictureCommandClick(object o)
        {
            BitmapSource pic;

            if (TracesGrid.SelectedItem == null)
                return;

            if (Clipboard.ContainsImage())
            {
                pic = Clipboard.GetImage();
                // The clipboard bitmap is converted to normalized bytes and stored on the selected
                // trace by PasteTracePicture.
                PasteTracePicture(ImageUtils.LoadAndNormalizeImage(pic));
            }
            return;
        }

        /// <summary>
        /// Set all the MeasurementTracesPanel data from selected position
        /// </summary>
        public void SetDataView(MeasurementDataChartViewEnum chartView)
        {
            _chartView = chartView;

            UpdateMeasurementData(_measurementData);
        }

        void UpdateMeasurementData(MeasurementData<XYDataSeries> measurementData)
        {
            // A null argument leaves the grid and the selection untouched and raises no event.
            if (measurementData == null)
                return;

            var position = MeasurementControlDataInfo.SelectedPosition;
            // With no selected position, the grid keeps whatever source it had before.
            if (position != null)
            {
                if (_chartView == MeasurementDataChartViewEnum.NoReferencePosition && position.IsReference)
                {
                    TracesGrid.ItemsSource = null;
                }
                else
                {
                    TracesGrid.ItemsSource = MeasurementControlDataInfo.SelectedPosition.TraceData;
                    // The remembered SelectedTrace wins. Only when it is null is the position's
                    // ActiveTrace selected, so a new position opens on its active trace.
                    var trace = MeasurementControlDataInfo.SelectedTrace ?? MeasurementControlDataInfo.SelectedPosition.ActiveTrace;
                    TracesGrid.SelectedItem = trace;
                }
            }

            // Refresh can throw, for example while the grid is in an edit. The failure is
            // swallowed, and listeners are then not notified.
            try
            {
                TracesGrid.Items.Refresh();
            }
            catch 
            {
                return;
            }

            // With false, the selection is copied into SelectedTrace only while the mouse is over
            // the panel. Rebinding from code therefore keeps the remembered trace.
            RefreshView(false); //notify form
        }

        void OnRemoveTracePictureCommandClick(object o)
        {
            PasteTracePicture(null); //delete/remove picture
        }

        void OnExportTracePictureCommandClick(object o)
        {
            MeasurementPositionTraceData<XYDataSeries> trace;

            trace = TracesGrid.SelectedItem as MeasurementPositionTraceData<XYDataSeries>;
            if (trace != null)
            {
                string filePath;

                // The file name is the module's instance name, a dash, and the formatted trace
                // name. ActiveMeasurement and SelectedPosition must be set for this to work.
                filePath = ActiveMeasurement.InstanceName + " - " + Format.FormatTraceName(MeasurementControlDataInfo.SelectedPosition.Name, trace.Number);
                ImageUtils.SaveJpgImage(trace.PictureBytes, filePath);
            }
        }

        #endregion

        #region Events

        public event MeasurementControlDataInfoEventHandler MeasurementControlDataChanged;

        public void UpdateUI()
        {
            // On failure, the calling thread waits 900 ms and tries exactly once more. A second
            // failure is only written to the console.
            try
            {
                TracesGrid.Items.Refresh();
            }
            catch (Exception ex)
            {
                System.Threading.Thread.Sleep(900);

                try
                {
                    TracesGrid.Items.Refresh();
                }
                catch (Exception ex2)
                {
                    Console.WriteLine(ex2);
                }
            }
        }

        #endregion

        #region Event Handling

        private void OnTrace_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RefreshView(false);
        }

        void RefreshView(bool refreshYourSelves = false)
        {
            // refreshYourSelves forces the copy of the grid selection. Otherwise the selection is
            // copied only when the change happens with the mouse over the panel. The event is
            // raised in both cases.
            if (this.IsMouseOver || refreshYourSelves)
                MeasurementControlDataInfo.SelectedTrace = TracesGrid.SelectedItem as MeasurementPositionTraceData<XYDataSeries>;

            if (MeasurementControlDataChanged == null)
                return;

            MeasurementControlDataChanged(MeasurementControlDataInfo);
        }

        public event DataChangedHandler ActiveTraceChanged;

        private void OntraceGrid_Set_ActiveMenu_Click(object sender, RoutedEventArgs e)
        {
            // This uses the shared SelectedTrace, not the grid's current row. The grid is
            // refreshed afterwards so the active-trace column redraws.
            if (MeasurementControlDataInfo.SelectedTrace == null)
                return;
            
            MeasurementControlDataInfo.SelectedPosition.ActiveTrace = MeasurementControlDataInfo.SelectedTrace;

            if (ActiveTraceChanged != null)
                ActiveTraceChanged();

            if (TracesGrid != null)
                TracesGrid.Items.Refresh();
        }

        private void OntraceGrid_Load_Picture_File_Click(object sender, RoutedEventArgs e)
        {
            string filePath;
            Byte[] fileImageData;

            filePath = ImageUtils.OpenPictureFile();
            // A null path skips loading, and nothing changes.
            if (filePath != null)
            {
                fileImageData = ImageUtils.LoadAndNormalizeImage(filePath);
                PasteTracePicture(fileImageData);
            }
        }

        /// <summary>
        /// Passing null removes the picture, which is how the remove command clears it. Any change
        /// is pushed to listeners through RefreshView(true).
        /// </summary>
        void PasteTracePicture(Byte[] imageData)
        {
            var trace = TracesGrid.SelectedItem as MeasurementPositionTraceData<XYDataSeries>;
            if (trace == null)
                return;
            trace.PictureBytes = imageData;
            RefreshView(
                true);
        }

        private void OntraceGrid_DragEnter(object sender, DragEventArgs e)
        {
            // Rejects drags that carry no file list and drags whose source is the grid itself.
            if (!e.Data.GetDataPresent(DataFormats.FileDrop) || sender == e.Source)
                e.Effects = DragDropEffects.None;
        }

        private void OntraceGrid_Drop(object sender, DragEventArgs e)
        {
            //First, check that the data is appropriate
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
                return;

            string[] fileSpecifications = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (fileSpecifications != null && fileSpecifications.Length > 0)
            {
                // The row is found under the drop point, and only the first dropped file is used.
                // If no row is under the pointer, or loading fails, the exception is swallowed and
                // the drop is ignored.
                Point p = e.GetPosition(TracesGrid);
                DataGridRow row = DataGridUtils.GetDataGridRow(TracesGrid, p);
                try
                {
                    MeasurementPositionTraceData<XYDataSeries> trace = (MeasurementPositionTraceData<XYDataSeries>)TracesGrid.Items[row.GetIndex()];
                    trace.PictureBytes = ImageUtils.LoadAndNormalizeImage(fileSpecifications[0]);
                    this.RefreshView(true);
                }
                catch
                {
                }
            }
        }

        #region Computing Traces

        /// <summary>
        /// All selected rows are combined into one averaged trace. That trace is added to the
        /// selected position and made active, so selecting three traces adds one new trace.
        /// </summary>
        private void OnAveraging_Click(object sender, RoutedEventArgs e)
        {
            List<MeasurementPositionTraceData<XYDataSeries>> tracesToCompute = null;
            MeasurementPositionTraceData<XYDataSeries> result = null;
            MeasurementPositionData<XYDataSeries> position;

            // The copy command is reused only for its list of selected grid rows.
            tracesToCompute = new MeasurementTracesPanel_InternalCopyTracesCommand(this).GetTracesToCopy();

            if (tracesToCompute == null || tracesToCompute.Count == 0)
                return;

            result = Averaging.Compute(tracesToCompute);

            position = MeasurementControlDataInfo.SelectedPosition;
            if (position == null || result == null)
                return;

            position.AddTrace(result);
            position.ActiveTrace = result;

            if (ActiveTraceChanged != null)
                ActiveTraceChanged();

            TracesGrid.Items.Refresh();

            RefreshView(true);
        }

        /// <summary>
        /// Each selected trace is smoothed separately with one factor from a modal dialog. Each
        /// result is added and made active in turn, so with two traces selected, two traces are
        /// added and the second ends up active.
        /// </summary>
        private void OnSmoothing_Click(object sender, RoutedEventArgs e)
        {
            List<MeasurementPositionTraceData<XYDataSeries>> tracesToCopy = null;

            tracesToCopy = new MeasurementTracesPanel_InternalCopyTracesCommand(this).GetTracesToCopy();
            if (tracesToCopy == null || tracesToCopy.Count == 0)
                return;

            var dlg = Smoothing.GetParametersGUI();
            dlg.Owner = Application.Current.MainWindow;

            dlg.ShowDialog();

            if (dlg.IsCanceled)
                return;

            try
            {
                var smootinFactor = dlg.SmoothingFactor; 
                // ActiveTraceChanged fires once per added result. An exception stops the remaining
                // traces, but results already added stay, and the grid is still refreshed below.
                foreach (MeasurementPositionTraceData<XYDataSeries> position in tracesToCopy)
                {
                    MeasurementPositionTraceData<XYDataSeries> result = Smoothing.Compute(position, smootinFactor);

                    var selectedPosition = MeasurementControlDataInfo.SelectedPosition;
                    if (selectedPosition == null || result == null)
                        continue;

                    selectedPosition.AddTrace(result);
                    
                    selectedPosition.ActiveTrace = result;

                    if (ActiveTraceChanged != null)
                        ActiveTraceChanged();
                 }
            }
            catch (Exception ex)
            {
                ApplicationMessageHandler.ShowError(ex);
            }
            TracesGrid.Items.Refresh();

            RefreshView(true);
        }

        #endregion
        #endregion

        #region Inner Types

        /// <summary>
        /// Supplies the base copy command with the grid's selected rows and the shared selected
        /// position.
        /// </summary>
        class MeasurementTracesPanel_InternalCopyTracesCommand : CopyTracesCommand
        {
            readonly MeasurementTracesPanel _measurementTracesPanel;

            public MeasurementTracesPanel_InternalCopyTracesCommand(MeasurementTracesPanel measurementTracesPanel)
            {
                _measurementTracesPanel = measurementTracesPanel;
            }

            public override List<MeasurementPositionTraceData<XYDataSeries>> GetTracesToCopy()
            {
                List<MeasurementPositionTraceData<XYDataSeries>> copiedTraces;
                copiedTraces = new List<MeasurementPositionTraceData<XYDataSeries>>();

                foreach (var trace in _measurementTracesPanel.TracesGrid.SelectedItems)
                {
                    // The cast throws if a selected item is not a trace.
                    copiedTraces.Add((MeasurementPositionTraceData<XYDataSeries>)trace);
                }
                return copiedTraces;
            }

            public override MeasurementPositionData<XYDataSeries> GetTracesPosition()
            {
                return _measurementTracesPanel.MeasurementControlDataInfo.SelectedPosition;
            }

            protected override void CopyTraces(object o)
            {
                // A DataHandler that implements ICopyTrace takes over copying. Otherwise the base
                // class behaviour runs.
                if (_measurementTracesPanel.DataHandler is ICopyTrace)
                    ((ICopyTrace)_measurementTracesPanel.DataHandler).Copy(GetTracesPosition(), GetTracesToCopy().ToArray());
                else
                    base.CopyTraces(o);
            }
        }

        /// <summary>
        /// Pastes only when DataHandler implements IPasteTrace, and does nothing otherwise.
        /// </summary>
        class MeasurementTracesPanel_InternalPasteTracesCommand : PasteTracesCommand
        {
            readonly MeasurementTracesPanel _measurementTracesPanel;

            public MeasurementTracesPanel_InternalPasteTracesCommand(MeasurementTracesPanel measurementTracesPanel) 
            {
                _measurementTracesPanel = measurementTracesPanel;
            }

            protected override void PasteTraces(object o)
            {
                IPasteTrace pc = _measurementTracesPanel.DataHandler as IPasteTrace;
                if (pc != null)
                {
                    try
                    {

                        // Traces are pasted into the shared selected position. The grid and
                        // listeners are refreshed only if the paste succeeds, and errors are shown
                        // to the user.
                        pc.Paste(_measurementTracesPanel.MeasurementControlDataInfo.SelectedPosition);

                        _measurementTracesPanel.TracesGrid.Items.Refresh();

                        _measurementTracesPanel.RefreshView(true);
                    }
                    catch (Exception e)                     
                    {
                        ApplicationMessageHandler.ShowError(e);
                    }                    
                }
            }
        }

        #endregion
    }
}
