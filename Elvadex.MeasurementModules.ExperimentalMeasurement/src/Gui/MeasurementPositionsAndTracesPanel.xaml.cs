/*
 * A WPF panel that lists a measurement's positions in a grid. Each position row's details hold a
 * nested traces grid, and selections in both grids are kept in a shared
 * MeasurementControlDataInfo. Setting MeasurementData fills the positions grid. Handlers and
 * command predicates reach the selected row's traces grid through GetTracesGrid. The
 * MeasurementControlDataChanged event reports position clicks, added trace selections and loaded
 * pictures.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Elvadex.Common.Gui;
using Elvadex.Common.IO;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementModules.Gui;
using Elvadex.MeasurementModules.Gui.MeasurementControl;
using System.Windows.Controls.Primitives;
using System.Drawing.Printing;
using Microsoft.Win32;
using Elvadex.Common.Data;
using System.Windows.Markup;


namespace Elvadex.MeasurementModules.ExperimentalMeasurement.Gui
{
    /// <summary>
    /// Displays positions and traces of a measurement.
    /// </summary>
    [Obsolete]
    public partial class MeasurementPositionsAndTracesPanel : UserControl
    {
        ICommand mExportTracePictureCommand;
        /// <summary>
        /// Holds the selected position and trace. The MeasurementControlDataInfo setter swaps in a
        /// new instance, while the selection handlers write into whichever instance is current.
        /// </summary>
        MeasurementControlDataInfo mMeasurementControlDataInfo;
        MeasurementData<XYDataSeries> mMeasurementData;
        ICommand mRemoveTracePictureCommand;

        public MeasurementPositionsAndTracesPanel()
        {
            InitializeComponent();

            // A default instance lets the selection handlers write SelectedPosition before any
            // caller assigns MeasurementControlDataInfo.
            mMeasurementControlDataInfo = new MeasurementControlDataInfo();

            // Row details are shown for every row, so the selected row's details presenter exists
            // for GetTracesGrid to search.
            PositionsGrid.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.Visible;

            // XAML bindings, such as the command bindings, resolve against this control's own
            // properties.
            DataContext = this;
        }

        public MeasurementData<XYDataSeries> MeasurementData
        {
            get { return mMeasurementData; }

            set
            {
                mMeasurementData = value;
                // The field is assigned first, because OnMeasurementDataChanged reads
                // mMeasurementData. A null value leaves the grid showing the previous positions.
                OnMeasurementDataChanged(value);
            }
        }




        public MeasurementControlDataInfo MeasurementControlDataInfo
        {
            get { return mMeasurementControlDataInfo; }
            set
            {
                // Pushes the info's selection into the grids without raising
                // MeasurementControlDataChanged.
                mMeasurementControlDataInfo = value;

                if (value.SelectedPosition == null) { return; }

                // Changing the selection fires PositionsGrid_SelectionChanged, which writes this
                // position back into the info.
                PositionsGrid.SelectedItem = value.SelectedPosition;

                // The lookup runs after the selection change. It returns null if the row container
                // for the new selection is not yet generated, and then no trace is selected.
                DataGrid myTracesGrid = GetTracesGrid();

                if (myTracesGrid == null) { return; }

                // An explicit SelectedTrace takes precedence over the position's ActiveTrace.
                if (value.SelectedTrace != null)
                {
                    myTracesGrid.SelectedItem = value.SelectedTrace;
                }
                else if (value.SelectedPosition.ActiveTrace != null)
                {
                    myTracesGrid.SelectedItem = value.SelectedPosition.ActiveTrace;
                }


            }
        }



        public ICommand RemoveTracePictureCommand
        {
            get
            {
                // The command is created on first read and cached, so every binding gets the same
                // instance. Its enabled state comes from CanRemoveTracePicture.
                return mRemoveTracePictureCommand ?? (mRemoveTracePictureCommand =
                  new RelayCommand(param => RemoveTracePicture(),
                                   param => CanRemoveTracePicture()));
            }
        }



        /// <summary>
        /// True only when the selected row's traces grid exists, a trace is selected in it, and
        /// that trace has PictureBytes.
        /// </summary>
        bool CanRemoveTracePicture()
        {

            MeasurementPositionTraceData<XYDataSeries> myTracesGridItem;
            var myGrid = GetTracesGrid();

            if (myGrid == null)
            { 
                return false; 
            }
            
            myTracesGridItem = (MeasurementPositionTraceData<XYDataSeries>)myGrid.SelectedItem;
            if (myTracesGridItem == null) 
            { 
                return false;
            }



            if (myTracesGridItem.PictureBytes != null)
            {
                return true;
            }

            return false;

        }



        public ICommand ExportTracePictureCommand
        {
            get
            {
                // Built lazily and cached like RemoveTracePictureCommand, and enabled by the same
                // rule.
                return mExportTracePictureCommand ?? (mExportTracePictureCommand =
                  new RelayCommand(param => ExportsTracePicture(),
                                   param => CanExportTracePicture()));
            }
        }


        bool CanExportTracePicture()
        {

            MeasurementPositionTraceData<XYDataSeries> myTracesGridItem;
            var myGrid = GetTracesGrid();

            if (myGrid == null)
            {
                return false;
            }

            myTracesGridItem = (MeasurementPositionTraceData<XYDataSeries>)myGrid.SelectedItem;
            if (myTracesGridItem == null)
            {
                return false;
            }



            if (myTracesGridItem.PictureBytes != null)
            {
                return true;
            }

            return false;
        }




        void RemoveTracePicture()
        {
            DataGrid myGrid;


            myGrid = GetTracesGrid();
            // Runs after CanRemoveTracePicture has allowed it. Clearing PictureBytes makes both
            // the remove and the export predicates return false for this trace.
            if (myGrid != null) 
            {
                    ((MeasurementPositionTraceData<XYDataSeries>)myGrid.SelectedItem).PictureBytes = null;
              }

        }


        void ExportsTracePicture()
        {

            DataGrid myGrid;


            myGrid = GetTracesGrid();
            if (myGrid != null)
            {
                var trace = (MeasurementPositionTraceData<XYDataSeries>)myGrid.SelectedItem;
                // The file name is built from the selected position's Name and the trace's Number.
                ImageUtils.SaveJpgImage(trace.PictureBytes, Elvadex.Common.Format.FormatTraceName(((MeasurementPositionData<XYDataSeries>)PositionsGrid.SelectedItem).Name, trace.Number));
            }

        }


        /// <summary>
        /// Raised with the current info object after a position-row click, a trace selection that
        /// adds items, or a picture load.
        /// </summary>
        public event MeasurementControlDataInfoEventHandler MeasurementControlDataChanged;



        void OnMeasurementDataChanged(MeasurementData<XYDataSeries> aMeasurementData)
        {

            if (aMeasurementData == null) { return; }


            PositionsGrid.ItemsSource = aMeasurementData.PositionsData;

            // CurrentPosition is selected in the grid and also stored in the info.
            PositionsGrid.SelectedItem = mMeasurementData.CurrentPosition;


            MeasurementControlDataInfo.SelectedPosition = mMeasurementData.CurrentPosition;

        }

        /// <summary>
        /// Refreshes the positions grid. If the first refresh throws, the calling thread sleeps 900
        /// ms and retries once, and a second failure is only written to the console.
        /// </summary>
        public void UpdateUI()
        {

            try
            {

                PositionsGrid.Items.Refresh();
            }
            catch (Exception e)
            {
                Thread.Sleep(900);
                try
                {
                    PositionsGrid.Items.Refresh();
                }
                catch (Exception exc)
                {
                    Console.WriteLine(exc);
                }


            }

        }

        private void PositionsGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This is null when the grid selection is cleared.
            MeasurementControlDataInfo.SelectedPosition = (MeasurementPositionData<XYDataSeries>)PositionsGrid.SelectedItem;

        }



        // Positions grid

        private void Grid_MouseUp(object sender, MouseButtonEventArgs e)
        {

            // Only clicks whose original source is a Border count as position-row clicks.
            if (e.OriginalSource is Border == false) { return; }

            Console.WriteLine("Position row clicked");

            // Clearing the trace makes listeners see a position-level selection.
            MeasurementControlDataInfo.SelectedTrace = null;

            MeasurementControlDataChanged?.Invoke(MeasurementControlDataInfo); 
        }

        DataGrid GetTracesGrid()
        {
            DataGrid myGrid = null;
            DataGridRow myRow;
            DataGridDetailsPresenter myDetailsPresenter;

            // The result is null when nothing is selected or when the row container for the
            // selected item has not been generated.
            myRow = (DataGridRow)PositionsGrid.ItemContainerGenerator.ContainerFromItem(PositionsGrid.SelectedItem);

            if (myRow == null)
            {
                return null;
            }

            myDetailsPresenter = DataGridUtils.FindVisualChild<DataGridDetailsPresenter>(myRow);
            // Finds the element named TracesGrid inside the details template of that row.
            myGrid = (DataGrid)myDetailsPresenter.ContentTemplate.FindName("TracesGrid", myDetailsPresenter);

            return myGrid;

        }


        // Traces grid

        private void TracesGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataGrid myTracesGrid = GetTracesGrid();

            if (myTracesGrid == null) { return; }

            // Every row's traces grid shares this handler, so events from grids other than the
            // selected row's are ignored.
            if (sender != myTracesGrid) { return; }

            // SelectedTrace is updated even when the selection is cleared, in which case it
            // becomes null.
            MeasurementControlDataInfo.SelectedTrace = (MeasurementPositionTraceData<XYDataSeries>)myTracesGrid.SelectedItem;

            Console.WriteLine("Trace selection changed: " + MeasurementControlDataInfo.SelectedPosition.Name + " Trace " + MeasurementControlDataInfo.SelectedTrace?.Number.ToString());

            // Only selections that add an item are reported. Clearing a selection updates the info
            // silently.
            if (e.AddedItems.Count == 0) { return; }

            MeasurementControlDataChanged?.Invoke(MeasurementControlDataInfo);
        }


        private void TraceCell_LostFocus(object sender, RoutedEventArgs e)
        {
        }


        private void TraceCheckBox_Click(object sender, RoutedEventArgs e)
        {
        }



        // Add position
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The count is read before the add, so with 3 positions the new one is named
            // "Measurement 3".
            string myName = "Measurement " + MeasurementData.PositionsData.Count;
            
            MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>(myName, false));

            // The refresh makes the grid show the added item.
            PositionsGrid.Items.Refresh();

            // The last index is the new row, and selecting it fires
            // PositionsGrid_SelectionChanged.
            PositionsGrid.SelectedIndex = MeasurementData.PositionsData.Count - 1;
            
        }


        private void MenuItem_Opened(object sender, RoutedEventArgs e)
        {
        }



        // Sets the active trace
        void SetActiveTrace_Click(object sender, RoutedEventArgs e)
        {

            if (MeasurementControlDataInfo.SelectedTrace == null) { return; }

            DataGrid myTracesGrid = GetTracesGrid();

            // The selected trace must belong to the selected position's traces grid.
            if (myTracesGrid != null && !myTracesGrid.Items.Contains(MeasurementControlDataInfo.SelectedTrace)) { return; }

            // If no traces grid is found, the containment check is skipped and the active trace is
            // still set.
            MeasurementControlDataInfo.SelectedPosition.ActiveTrace = MeasurementControlDataInfo.SelectedTrace; 

            if (myTracesGrid == null) { return; }

            // Forces an update of the traces grid display
            myTracesGrid.Items.Refresh();

        }


        // Loads a picture into the selected trace
        void LoadTracePicture_Click(object sender, RoutedEventArgs e)
        {
            DataGrid myGrid = GetTracesGrid();

            // A trace must be selected in the selected position's traces grid.
            if (myGrid == null || myGrid.SelectedItem == null) { return; }

            string myFileName = ImageUtils.OpenPictureFile();

            // A null file name ends the handler without changing the trace.
            if (myFileName == null) { return; }

            byte[] myBytes = ImageUtils.LoadAndNormalizeImage(myFileName);

            ((MeasurementPositionTraceData<XYDataSeries>)myGrid.SelectedItem).PictureBytes = myBytes;

            // Listeners are notified so they can pick up the new picture bytes.
            MeasurementControlDataChanged?.Invoke(MeasurementControlDataInfo);
        }



    }
}
