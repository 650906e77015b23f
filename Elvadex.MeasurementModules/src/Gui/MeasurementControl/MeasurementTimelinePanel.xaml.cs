/*
 * Shows every position/trace pair of a measurement as a row in a WPF grid, ordered with a
 * timestamp comparer, and lets the user select a trace, delete it, or attach, remove and export a
 * trace picture from the clipboard, a file dialog or a file dropped on a row. Whenever the
 * measurement data, the control data or the chart view is set, createTimelineTableData rebuilds
 * the row list and uses it as the grid's ItemsSource. Selection state lives in the shared
 * MeasurementControlDataInfo object. Changes go out through MeasurementControlDataChanged, but a
 * selection change raises it only while the mouse is over the control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using Elvadex.Common.Gui;
using Elvadex.MeasurementLogic.Data;
using System.Windows.Input;
using Elvadex.Common.Data;
using Elvadex.Common.IO;
using System.Windows.Media.Imaging;
using Elvadex.Common;

namespace Elvadex.MeasurementModules.Gui.MeasurementControl
{
    /// <summary>
    /// Interaction logic for MeasurementTimelinePanel.xaml
    /// </summary>
    public partial class MeasurementTimelinePanel : UserControl
    {
        /// <summary>
        /// Used only to build the export file name, so it must be set before
        /// ExportTracePictureCommand runs.
        /// </summary>
        private MeasurementModule activeMeasurement_;
        private MeasurementData<XYDataSeries> measurementData_;
        /// <summary>
        /// Holds the enum's default value until SetDataView is called; a rebuild reads it to decide
        /// whether reference positions are skipped.
        /// </summary>
        private MeasurementDataChartViewEnum chartView_;
        private ICommand deleteTraceCommand_;
        private ICommand removeTracePictureCommand_;
        private ICommand pasteTracePictureCommand_;
        private ICommand exportTracePictureCommand_;
        /// <summary>
        /// Shared selection state: the rebuild writes SelectedPosition into it, and each non-null
        /// grid selection writes both SelectedPosition and SelectedTrace into it.
        /// </summary>
        private MeasurementControlDataInfo controlData_;
        /// <summary>
        /// The same list instance is the grid's ItemsSource, so removing rows from it needs an
        /// Items.Refresh before the grid shows the change. It is null while there is no measurement
        /// data.
        /// </summary>
        private List<TimelineTableItem<XYDataSeries>> timelineTableData_;

        public MeasurementTimelinePanel()
        {
            InitializeComponent();

            // Must exist before MeasurementData is first set, because the rebuild writes
            // SelectedPosition into this object.
            controlData_ = new MeasurementControlDataInfo();

            // Makes the XAML bindings resolve the command properties on this control itself.
            DataContext = this;
            TracesGrid.FontSize = 11;  // make all UI items the same size
        }

        public MeasurementModule ActiveMeasurement
        {
            get { return activeMeasurement_; }
            set { activeMeasurement_ = value; }
        }

        public MeasurementData<XYDataSeries> MeasurementData
        {
            get { return measurementData_; }
            set 
            {
                // The field is assigned before the rebuild because createTimelineTableData reads
                // measurementData_.CurrentPosition from the field, not from the argument.
                // Assigning null clears the grid.
                measurementData_ = value;
                createTimelineTableData(value);
            }
        }

        #region Commands (functions to be executed when some action takes place in the user interface)
        public ICommand DeleteTraceCommand
        {
            get
            {
                // Each command is created on first access and the same instance is returned
                // afterwards. The same pattern is used for the other three commands.
                if (deleteTraceCommand_ == null)
                    deleteTraceCommand_ = new RelayCommand(new Action<object>(commandDeleteTrace), new Predicate<object>(commandDeleteTrace_CanExecute));

                return deleteTraceCommand_;
            }
        }

        private bool commandDeleteTrace_CanExecute(object o)
        {
            // Deleting needs only a selected row.
            return TracesGrid.SelectedItem != null;
        } 

        public ICommand RemoveTracePictureCommand
        {
            get
            {
                if (removeTracePictureCommand_ == null)
                    removeTracePictureCommand_ = new RelayCommand(new Action<object>(commandRemoveTracePicture), new Predicate<object>(commandRemoveTracePicture_CanExecute));

                return removeTracePictureCommand_;
            }
        }

        private bool commandRemoveTracePicture_CanExecute(object o)
        {
            TimelineTableItem<XYDataSeries> item = (TimelineTableItem<XYDataSeries>)this.TracesGrid.SelectedItem;
            // Remove and export are enabled only when the selected row's trace already has picture
            // bytes.
            return item != null && item.Trace.PictureBytes != null;
        }

        public ICommand PasteTracePictureCommand
        {
            get
            {
                if (pasteTracePictureCommand_ == null)
                    pasteTracePictureCommand_ = new RelayCommand(new Action<object>(commandPasteTracePicture), new Predicate<object>(commandPasteTracePicture_CanExecute));

                return pasteTracePictureCommand_;
            }
        }

        private bool commandPasteTracePicture_CanExecute(object o)
        {
            // Paste needs both a selected row and an image on the clipboard.
            return TracesGrid.SelectedItem != null && Clipboard.ContainsImage();
        }

        public ICommand ExportTracePictureCommand
        {
            get
            {
                if (exportTracePictureCommand_ == null)
                    exportTracePictureCommand_ = new RelayCommand(new Action<object>(commandExportTracePicture), new Predicate<object>(commandExportTracePicture_CanExecute));

                return exportTracePictureCommand_;
            }
        }

        private bool commandExportTracePicture_CanExecute(object o)
        {
            TimelineTableItem<XYDataSeries> item = (TimelineTableItem<XYDataSeries>)this.TracesGrid.SelectedItem;
            return item != null && item.Trace.PictureBytes != null;
        }

        public MeasurementControlDataInfo MeasurementControlDataInfo
        {
            get { return controlData_; }
            set
            {
                controlData_ = value;
                // The rebuild overwrites SelectedPosition with the measurement's CurrentPosition,
                // so the incoming value is saved here and put back afterwards.
                var selectedPosition = value.SelectedPosition;
                createTimelineTableData(measurementData_);
                value.SelectedPosition = selectedPosition;

                // A null position leaves the rebuilt grid with no selection change and raises no
                // event.
                if (value.SelectedPosition == null)
                    return;

                // set current selected Position/Trace as given data
                if(value.SelectedTrace != null)
                    this.TracesGrid.SelectedItem = findTimelineTableItem(value.SelectedPosition.Name, value.SelectedTrace.Number);
                else if(value.SelectedPosition.ActiveTrace != null)
                    this.TracesGrid.SelectedItem = findTimelineTableItem(value.SelectedPosition.Name, value.SelectedPosition.ActiveTrace.Number);
                else
                    this.TracesGrid.SelectedItem = null;

                // An explicit SelectedTrace wins over the position's ActiveTrace. If no row
                // matches, findTimelineTableItem returns null and the selection is cleared. The
                // refresh redraws the grid, and handleTraceSelectionChanged then copies the chosen
                // row back into the control data.
                this.TracesGrid.Items.Refresh();
                handleTraceSelectionChanged();
            }
        }

        private void commandDeleteTrace(object o)
        {
            TimelineTableItem<XYDataSeries> item = (TimelineTableItem<XYDataSeries>)TracesGrid.SelectedItem;
            // With no selection, the trace data and rows are left alone, but the grid is still
            // refreshed.
            if (item != null)
            {
                // delete trace from measurement data
                item.Position.DeleteTrace(item.Trace);

                // delete timeline row
                this.timelineTableData_.Remove(item);
            }

            // The list is a plain List, so the removed row disappears from the grid only after
            // this refresh. After the delete the selection is usually empty, so the following call
            // returns without changes.
            this.TracesGrid.Items.Refresh();
            handleTraceSelectionChanged();
        }

        // locate timeline row by position and trace (very inefficient because it will have do iterate all rows)
        private TimelineTableItem<XYDataSeries> findTimelineTableItem(string posName, int traceNumber)
        {
            // A linear scan that returns the first row whose position name and trace number both
            // match. For example, ("P1", 3) matches only a row whose position is named "P1" and
            // whose trace is number 3.
            foreach (TimelineTableItem<XYDataSeries> item in this.timelineTableData_)
            {                
                if (item.Position.Name == posName && item.Trace.Number == traceNumber)
                    return item;
            }

            return null;
        }
       
        private void commandPasteTracePicture(object o)
        {
            TimelineTableItem<XYDataSeries> item = (TimelineTableItem<XYDataSeries>)this.TracesGrid.SelectedItem;
            if (item == null)
                return;

            // The clipboard is checked again because its content may change between the CanExecute
            // check and the execution.
            if (!Clipboard.ContainsImage())
                return;

            BitmapSource img = Clipboard.GetImage();
            byte[] jpg = ImageUtils.LoadAndNormalizeImage(img);
            // The normalized image bytes replace any existing picture of the selected trace.
            setupdateTracePictureBytes(jpg);
        }

        private void commandRemoveTracePicture(object o)
        {
            if (this.TracesGrid.SelectedItem == null)
                return;

            // Passing null removes the picture, which also disables the remove and export
            // commands.
            setupdateTracePictureBytes(null);
        }

        private void commandExportTracePicture(object o)
        {
            TimelineTableItem<XYDataSeries> item = (TimelineTableItem<XYDataSeries>)this.TracesGrid.SelectedItem;
            if (item == null)
                return;

            // The name combines the measurement instance name, " - " and the formatted trace name.
            // For instance "Run1" gives "Run1 - " followed by FormatTraceName's result. No
            // extension is added here.
            string filePath = ActiveMeasurement.InstanceName + " - " + Format.FormatTraceName(item.Position.Name, item.Trace.Number);
            ImageUtils.SaveJpgImage(item.Trace.PictureBytes, filePath);
        }

        private void TracesGrid_ContextMenuOpened(object sender, RoutedEventArgs e)
        {
            TimelineTableItem<XYDataSeries> item = (TimelineTableItem<XYDataSeries>)this.TracesGrid.SelectedItem;
            // With no selected row, the menu item keeps its previous header text.
            if (item != null)
                this.TimeStampMenuItem.Header = "TS: " + Format.FormatDateTimeLocal(item.Trace.Timestamp);

            // Any cell edit in progress is cancelled when the context menu opens.
            this.TracesGrid.CancelEdit();
        }

        private void commandLoadFromFile_Click(object sender, RoutedEventArgs e)
        {
            if (this.TracesGrid.SelectedItem == null)
                return;

            string filePath = ImageUtils.OpenPictureFile();
            // A null path ends the action without changing the picture.
            if (filePath == null)
                return;            

            byte[] jpg = ImageUtils.LoadAndNormalizeImage(filePath);
            setupdateTracePictureBytes(jpg);
        }
   
        #endregion  commands

        #region Change Events
        public event MeasurementControlDataInfoEventHandler MeasurementControlDataChanged;
        #endregion

        #region Refresh
        public void RefreshView()
        {
            try
            {
                // The event is raised with the current control data before the grid refresh. An
                // InvalidOperationException from either step is swallowed, and if the handler
                // throws it, the refresh is skipped.
                MeasurementControlDataInfoEventHandler handler = this.MeasurementControlDataChanged;
                if (handler != null)
                    handler(MeasurementControlDataInfo);

                TracesGrid.Items.Refresh();    // refresh in case new records added/removed

            }
            catch (InvalidOperationException)
            {
            }
        }
        #endregion

        /// <summary>
        /// Creates a chart view
        /// </summary>
        /// <param name="chartView">
        /// The view type to create
        /// </param>
        public void SetDataView(MeasurementDataChartViewEnum chartView)
        {
            // With NoReferencePosition, the rebuild leaves out positions flagged IsReference.
            this.chartView_ = chartView;

            createTimelineTableData(measurementData_);
        }

        /// <summary>
        /// Created a list of Position/Trace combination; this list is used as ItemSource for the UI TracesGrid
        /// </summary>
        private void createTimelineTableData(MeasurementData<XYDataSeries> data)
        {
            // no data available -> return
            if (data == null)
            {
                // With no data the row list is dropped and the grid is cleared as well.
                this.timelineTableData_ = null;
                TracesGrid.ItemsSource = null;
                return;
            }

            // A new list replaces the old one on every rebuild, so rows held from an earlier list
            // are no longer in the grid.
            this.timelineTableData_ = new List<TimelineTableItem<XYDataSeries>>();

            // iterate all Position/Trace combination and create item for each one
            foreach (MeasurementPositionData<XYDataSeries> posData in data.PositionsData)
            {
                // decimate data (if required by view)
                if (chartView_ == MeasurementDataChartViewEnum.NoReferencePosition && posData.IsReference)
                    continue;

                // cycle over all position's trace
                foreach (MeasurementPositionTraceData<XYDataSeries> traceData in posData.TraceData)
                {
                    // create timeline-table tem
                    TimelineTableItem<XYDataSeries> item = new TimelineTableItem<XYDataSeries>(posData, traceData);

                    // add to the new list which is used as an ItemSource for the UI TracesGrid
                    this.timelineTableData_.Add(item);
                }
            }

            // sort items bi timestamp
            this.timelineTableData_.Sort(new TimestampComparer<XYDataSeries>());

            // The new list is made the ItemsSource before the selection state is written, so the
            // grid shows the fresh rows.
            TracesGrid.ItemsSource = timelineTableData_;

            // set selected row as the active position/trace
            MeasurementControlDataInfo.SelectedPosition = measurementData_.CurrentPosition;
        }

        /// <summary>
        /// Rebuilds the rows from the current data and view.
        /// </summary>
        public void UpdateUI()
        {
            createTimelineTableData(measurementData_);
        }

        #region Handle changes in UI

        private void TraceGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            handleTraceSelectionChanged();
        }

        private void handleTraceSelectionChanged()
        {
            // An empty selection leaves the control data unchanged.
            TimelineTableItem<XYDataSeries> timelineItem = (TimelineTableItem<XYDataSeries>)TracesGrid.SelectedItem;
            if(timelineItem == null)
                return;

            MeasurementControlDataInfo.SelectedPosition = timelineItem.Position;
            MeasurementControlDataInfo.SelectedTrace = timelineItem.Trace;

            // Selection set from code, as in the MeasurementControlDataInfo setter, is not echoed
            // back to subscribers unless the pointer happens to be over the control.
            if(this.IsMouseOver == true)    // fire only if changed by user
                raiseMeasurementControlDataChanged();
        }

        private void raiseMeasurementControlDataChanged()
        {
            // The handler is copied into a local first, so it cannot become null between the check
            // and the call.
            MeasurementControlDataInfoEventHandler handler = this.MeasurementControlDataChanged;

            if (handler == null)
                return;

            handler(MeasurementControlDataInfo);
        }

        #endregion  handle changes in UI

        private void TracesGrid_DragEnter(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.None;
                return;
            }

            // For an event raised on a child element, Effects is left as it came in. File drags
            // aimed at the grid itself get None.
            if (sender != e.Source)
                return;

            e.Effects = DragDropEffects.None;
        }

        private void TracesGrid_Drop(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
                return;

            string[] droppedFiles =
                  e.Data.GetData(DataFormats.FileDrop) as string[];

            if (droppedFiles == null)
                return;
            if (droppedFiles.Length == 0)
                return;

            // The picture goes to the row under the drop point, not to the selected row. Only the
            // first dropped file is used.
            System.Windows.Point p = e.GetPosition(TracesGrid);
            DataGridRow row = DataGridUtils.GetDataGridRow(TracesGrid, p);

            // Any exception while locating the row or loading the file is swallowed, and the trace
            // picture stays unchanged.
            try
            {
                TimelineTableItem<XYDataSeries> item = (TimelineTableItem<XYDataSeries>)TracesGrid.Items[row.GetIndex()];
                byte[] jpg = ImageUtils.LoadAndNormalizeImage(droppedFiles[0]);

                item.Trace.PictureBytes = jpg;

                RefreshView();
                raiseMeasurementControlDataChanged();   // fire ocntrol data changed so trace and picture stays in sync
            }
            catch
            {
                // image file specified not valid
            }
        }

        private void setupdateTracePictureBytes(byte[] pictJpg)
        {
            // Callers check for a selected row before calling, because this method uses it without
            // a null test.
            TimelineTableItem<XYDataSeries> item = (TimelineTableItem<XYDataSeries>)this.TracesGrid.SelectedItem;
            item.Trace.PictureBytes = pictJpg;

            // Subscribers are notified twice: once inside RefreshView and again by the next call.
            RefreshView();
            raiseMeasurementControlDataChanged();   // fire ocntrol data changed so trace and picture stays in sync
        }

    }
}
