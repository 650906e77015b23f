/*
 * Drives a site insertion loss loop measurement from a WPF panel: it forwards the measurement
 * logic's start, stop, finish, progress and trace events to the panel, and the event handlers use
 * Dispatcher.Invoke to do each update on the UI thread. Assigning Measurement is the entry point.
 * It gives the positions, traces and timeline sub-controls the same MeasurementData and one shared
 * MeasurementControlDataInfo, and it listens to their change events, so a selection made in any of
 * them updates the preview image and the current position. A selection in the layout panel is
 * mapped to position data by comparing the position's string form with each data Id. The start
 * button toggles between starting and stopping, and switching tabs sets the shared view and
 * selected trace.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic;
using Elvadex.MeasurementModules.Gui;
using Elvadex.MeasurementModules.Gui.MeasurementControl;
using Elvadex.Common.IO;
using Elvadex.Common;
using Elvadex.Common.Gui;
using System.Windows.Forms;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Common.Data;
using Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Logic.Settings;

namespace Elvadex.MeasurementModules.NSA_XYZ_Loop.Gui
{
	/// <summary>
	/// Interaction logic for MeasurementControlPanel.xaml
	/// </summary>
	public partial class MeasurementControlPanel
	{
        public MeasurementControlPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Backing field for Measurement; it stays null until the setter runs, and the other
        /// handlers assume it has been set.
        /// </summary>
        private Site_Insertion_Loss_Loop measurement;
        public Site_Insertion_Loss_Loop Measurement
        {
            get
            {
                return measurement;
            }
            set
            {
                // The value must not be null, because every following line dereferences
                // Measurement. All wiring below runs again on each assignment.
                this.measurement = value;

                this.bStartMeasurement.IsEnabled = !this.Measurement.IsVersionIncompatible;

                // Removing each handler before adding it keeps a repeated assignment of the same
                // measurement from subscribing twice. The removal acts on the newly assigned
                // measurement's logic.
                this.Measurement.MeasurementLogic.MeasurementStarted -= new global::Elvadex.MeasurementLogic.MeasurementLogicAdapter<global::Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Logic.Settings.MeasurementSettings>.MeasurementStartedEventHandler(OnMeasurementStarted);
                this.Measurement.MeasurementLogic.MeasurementStopped -= new global::Elvadex.MeasurementLogic.MeasurementLogicAdapter<global::Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Logic.Settings.MeasurementSettings>.MeasurementStoppedEventHandler(OnMeasurementStopped);
                this.Measurement.MeasurementLogic.MeasurementFinished -= new global::Elvadex.MeasurementLogic.MeasurementLogicAdapter<global::Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Logic.Settings.MeasurementSettings>.MeasurementFinishedEventHandler(OnMeasurementFinished);
                this.Measurement.MeasurementLogic.MeasurementProgress -= new global::Elvadex.MeasurementLogic.Modules.TaskProgressHandler(OnMeasurementProgress);
                this.Measurement.MeasurementLogic.TraceDataChanged -= new global::Elvadex.MeasurementLogic.MeasurementLogicAdapter<global::Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Logic.Settings.MeasurementSettings>.TraceDataChangeEventHandler(MeasurementLogic_TraceDataChanged);

                this.Measurement.MeasurementLogic.MeasurementStarted += new global::Elvadex.MeasurementLogic.MeasurementLogicAdapter<global::Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Logic.Settings.MeasurementSettings>.MeasurementStartedEventHandler(OnMeasurementStarted);
                this.Measurement.MeasurementLogic.MeasurementStopped += new global::Elvadex.MeasurementLogic.MeasurementLogicAdapter<global::Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Logic.Settings.MeasurementSettings>.MeasurementStoppedEventHandler(OnMeasurementStopped);
                this.Measurement.MeasurementLogic.MeasurementFinished += new global::Elvadex.MeasurementLogic.MeasurementLogicAdapter<global::Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Logic.Settings.MeasurementSettings>.MeasurementFinishedEventHandler(OnMeasurementFinished);
                this.Measurement.MeasurementLogic.MeasurementProgress += new global::Elvadex.MeasurementLogic.Modules.TaskProgressHandler(OnMeasurementProgress);
                this.Measurement.MeasurementLogic.TraceDataChanged += new global::Elvadex.MeasurementLogic.MeasurementLogicAdapter<global::Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Logic.Settings.MeasurementSettings>.TraceDataChangeEventHandler(MeasurementLogic_TraceDataChanged);

                // All three sub-controls get the same MeasurementData instance, so changes made
                // through one are seen by the others.
                this.MeasurementPositionsControl.MeasurementData = this.Measurement.MeasurementLogic.MeasurementData;
                this.MeasurementPositionsControl.IsPositionNameReadOnly = true;

                this.MeasurementTracesControl.ActiveMeasurement = this.Measurement;
                this.MeasurementTracesControl.MeasurementData = this.Measurement.MeasurementLogic.MeasurementData;

                this.MeasurementTimelineControl.ActiveMeasurement = this.Measurement;
                this.MeasurementTimelineControl.MeasurementData = this.Measurement.MeasurementLogic.MeasurementData;

                // An existing info object is kept across reassignments. This one instance is
                // handed to every sub-control, so SelectedPosition, SelectedTrace and View are
                // shared state.
                this.MeasurementControlDataInfo = this.MeasurementControlDataInfo ?? new MeasurementControlDataInfo();
                this.MeasurementControlDataInfo.SelectedPosition = this.Measurement.MeasurementLogic.MeasurementData.CurrentPosition;
                this.MeasurementPositionsControl.MeasurementControlDataInfo = MeasurementControlDataInfo;
                this.MeasurementTracesControl.MeasurementControlDataInfo = MeasurementControlDataInfo;
                this.MeasurementTimelineControl.MeasurementControlDataInfo = MeasurementControlDataInfo;

                // Same remove-then-add pattern as above, so reassigning the measurement leaves one
                // MeasurementControlDataChanged subscription per sub-control.
                this.MeasurementPositionsControl.MeasurementControlDataChanged -= new MeasurementControlDataInfoEventHandler(MeasurementControlDataChanged);
                this.MeasurementTracesControl.MeasurementControlDataChanged -= new MeasurementControlDataInfoEventHandler(MeasurementControlDataChanged);
                this.MeasurementTimelineControl.MeasurementControlDataChanged -= new MeasurementControlDataInfoEventHandler(MeasurementControlDataChanged);
                this.MeasurementPositionsControl.MeasurementControlDataChanged += new MeasurementControlDataInfoEventHandler(MeasurementControlDataChanged);
                this.MeasurementTracesControl.MeasurementControlDataChanged += new MeasurementControlDataInfoEventHandler(MeasurementControlDataChanged);
                this.MeasurementTimelineControl.MeasurementControlDataChanged += new MeasurementControlDataInfoEventHandler(MeasurementControlDataChanged);

                // The same pattern applies here: at most one SelectedPositionChanged subscription
                // from this panel to the layout.
                this.MeasurementLayout.SelectedPositionChanged -= MeasurementLayout_SelectedPositionChanged;
                this.MeasurementLayout.SelectedPositionChanged += MeasurementLayout_SelectedPositionChanged;
                // The status comes from the measured position matching the layout position passed
                // in; an unmatched position counts as not finished.
                this.MeasurementLayout.FinishStatusGetter = (NSAXYZLoopPositions o) => IsPositionFinished(o);

                // Advanced mode follows the measurement's flag. Deleting positions is switched off
                // unconditionally.
                this.MeasurementPositionsControl.AdvancedModeEnabled = this.Measurement.IsAdvancedMode;
                this.MeasurementPositionsControl.DeletePositionEnabled = false; // don't want to delete measurements
                this.MeasurementTracesControl.AdvancedModeEnabled = this.Measurement.IsAdvancedMode;
            }
        }

        void MeasurementLogic_TraceDataChanged() 
        {
            // If there is no dispatcher, the refresh is skipped. Invoke is synchronous, so the
            // thread raising the event waits until UpdateUI has run on the UI thread.
            object o = this.Dispatcher;
            if (o == null)
                return;
            MethodInvoker d = delegate { MeasurementTracesControl.UpdateUI(); };
            this.Dispatcher.Invoke(d);
        }

        /// <summary>
        /// Exposes the layout panel so code outside can reach it without going through the named
        /// XAML element.
        /// </summary>
        public NSAMeasurementLayoutPanel MeasurementLayoutPanel =>  MeasurementLayout; 

        /// <summary>
        /// Maps a layout position to its data by comparing o.ToString() with each position Id. For
        /// example, a value whose string form is "P1" selects the data whose Id is "P1". Only the
        /// first match is used. The logic's CurrentPosition is set even when the positions control
        /// does not list that Id, and if nothing matches, nothing changes.
        /// </summary>
        void MeasurementLayout_SelectedPositionChanged(NSAXYZLoopPositions o)
        {
            string oId = o.ToString();

            foreach (MeasurementPositionData<XYDataSeries> po in this.MeasurementPositionsControl.MeasurementData.PositionsData)
            {
                if (oId == po.Id)
                {
                    Measurement.MeasurementLogic.MeasurementData.CurrentPosition = po;
                    if (this.MeasurementPositionsControl.Contains(oId))
                    {
                        // After SelectedPosition changes, the info is assigned back to the
                        // control, so whatever the control does on assignment runs with the new
                        // selection before the notification goes out.
                        MeasurementPositionsControl.MeasurementControlDataInfo.SelectedPosition = po;
                        this.MeasurementPositionsControl.MeasurementControlDataInfo = this.MeasurementPositionsControl.MeasurementControlDataInfo;
                        this.MeasurementPositionsControl.SendStateChangeNotification();
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// A position counts as finished once its data holds at least one trace. TraceCount 0, or
        /// no data with that Id, gives false, so the layout shows the position as unfinished.
        /// </summary>
        private bool IsPositionFinished(NSAXYZLoopPositions o)
        {
            string oId = o.ToString();
            foreach (MeasurementPositionData<XYDataSeries> po in this.MeasurementPositionsControl.MeasurementData.PositionsData)
            {
                if (oId == po.Id)
                    return po.TraceCount > 0;
            }
            return false;
        }

        private void AddPositionToUI(string o)
        {
            this.MeasurementPositionsControl.AddNewPosition(o);
        }

        /// <summary>
        /// Shared selection and view state. It is set only from the Measurement setter through the
        /// private setter.
        /// </summary>
        MeasurementControlDataInfo measurementControlDataInfo;
        public MeasurementControlDataInfo MeasurementControlDataInfo
        {
            get { return measurementControlDataInfo; }
            private set { measurementControlDataInfo = value; }
        }
        /// <summary>
        /// Handles MeasurementControlDataChanged event from sub controls e.g Traces, Measurements. 
        /// </summary>
        void MeasurementControlDataChanged(MeasurementControlDataInfo o) 
        {
            // Chooses the preview image. The Positions view shows the selected position's picture,
            // and every other view shows the selected trace's picture. With nothing selected, bi
            // stays null and the image is cleared.
            BitmapImage bi = null;
            if (o.View == MeasurementDataControlView.Positions)
            {
                if (o.SelectedPosition != null)
                    bi = (BitmapImage)ImageUtils.BytesToBitmapImage(o.SelectedPosition.PictureBytes);
            }
            else if (o.SelectedTrace != null)
            {
                bi = (BitmapImage)ImageUtils.BytesToBitmapImage(o.SelectedTrace.PictureBytes);
            }
            MeasurementImage.ImageSource = bi;

            // Keeps the logic's current position in step with whatever a sub-control selected. A
            // null selection leaves CurrentPosition unchanged.
            if (o.SelectedPosition != null)
                this.Measurement.MeasurementLogic.MeasurementData.CurrentPosition = o.SelectedPosition;
        }

        /// <summary>
        /// Two separate synchronous Invoke calls. The first restores the Start caption and
        /// refreshes all three sub-controls. The second resets the progress bar to 0 and leaves it
        /// determinate, whatever state the first left it in.
        /// </summary>
        public void OnMeasurementFinished()
        {
            MethodInvoker d = delegate
            {
                if (pbMeasurement.IsIndeterminate)
                    pbMeasurement.IsIndeterminate = false;
                this.bStartMeasurement.Content = "Start";
                this.MeasurementPositionsControl.UpdateUI();
                this.MeasurementTracesControl.UpdateUI();
                this.MeasurementTimelineControl.UpdateUI();
            };
            this.Dispatcher.Invoke(d);

            MethodInvoker d1 = delegate
            {
                pbMeasurement.IsIndeterminate = false;
                pbMeasurement.Value = 0;
            };
            this.Dispatcher.Invoke(d1);
        }

        public void SetDataView(MeasurementDataChartViewEnum chartView)
        {
            this.MeasurementPositionsControl.SetDataView(chartView);
            this.MeasurementTracesControl.SetDataView(chartView);
            this.MeasurementTimelineControl.SetDataView(chartView);
        }

		/// <summary>
		/// Invoke blocks the reporting thread until the UI has handled the stop.
		/// </summary>
		public void OnMeasurementStopped(Exception ex)
		{
			MethodInvoker mi = delegate { MeasurementStoppedHandler(ex); };
            this.Dispatcher.Invoke(mi);
		}

        /// <summary>
        /// Updates the GUI once the thread died because of an exception.
        /// </summary>
        /// <param name="ex">the Exception which has been reported</param>
        public void MeasurementStoppedHandler(Exception ex)
        {
            // The progress bar is taken out of indeterminate mode first, so it does not keep
            // animating after the stop.
            if (pbMeasurement.IsIndeterminate)
                pbMeasurement.IsIndeterminate = false;

            // A null exception means the measurement stopped without an error, so only the UI is
            // reset. Otherwise one level of InnerException is unwrapped before the error is shown,
            // so the user sees the wrapped cause rather than the outer exception.
            if (ex != null)
            {
                if (ex.InnerException != null)
                    ex = ex.InnerException;

                ApplicationMessageHandler.ShowError(ex);
            }

            this.bStartMeasurement.Content = "Start";
        }

        /// <summary>
        /// Clears the progress bar and the antenna labels to "-" for the new run, and turns the
        /// button into a Stop button.
        /// </summary>
        public void OnMeasurementStarted()
        {
            MethodInvoker mi = delegate
            {
                pbMeasurement.Value = 0;
                lAntennaPolarization.Content = "-";
                lAntennaHeight.Content = "-";
                this.bStartMeasurement.Content = "Stop";
            };
            this.Dispatcher.Invoke(mi);
        }

        /// <summary>
        /// A value of -1 switches the bar to indeterminate. Any other value leaves indeterminate
        /// mode and is written directly to Value; for example, done = 40 sets Value to 40.
        /// </summary>
        public void OnMeasurementProgress(int done)
        {
            if (done == -1)
            {
                MethodInvoker di1 = delegate { pbMeasurement.IsIndeterminate = true; };
                this.Dispatcher.Invoke(di1);
                return;
            }
            MethodInvoker di = delegate 
            {
                if (pbMeasurement.IsIndeterminate == true)
					pbMeasurement.IsIndeterminate = false;
                pbMeasurement.Value = done;
            };
            this.Dispatcher.Invoke(di);
        }

        /// <summary>
        /// The magnitude is cast to DecimalMagnitude&lt;DistanceUnit&gt; and read in centimetres,
        /// and " cm" is appended to the number for the label.
        /// </summary>
        public void OnAntennaHeightChange(DistanceMagnitude done)
        {
            MethodInvoker di1 = delegate { lAntennaHeight.Content = ((DecimalMagnitude<DistanceUnit>)done).GetValue(DistanceUnit.cm) + " cm"; };
            this.Dispatcher.Invoke(di1);
        }

        private void SetAntennaPolarization(Polarization polarization)
        {
            MethodInvoker di1 = delegate
            {
                string o = "-";
                // Horizontal is shown as H and Vertical as V; any other polarization shows "-".
                switch (polarization)
                {
                    case Polarization.Horizontal:
                        o = "H";
                        break;
                    case Polarization.Vertical:
                        o = "V";
                        break;
                    default:
                        o = "-";
                        break;
                }
                lAntennaPolarization.Content = o;
            };
            this.Dispatcher.Invoke(di1);
        }

        /// <summary>
        /// One button does both jobs: Running decides whether this click stops or starts the
        /// measurement. The caption changes later, through the started, stopped and finished
        /// handlers.
        /// </summary>
        private void bStartMeasurement_Click(object sender, RoutedEventArgs e)
        {
            if (this.Measurement.MeasurementLogic.Running)
            {
                this.Measurement.MeasurementLogic.StopMeasurement();
            }
            else
            {
                this.Measurement.MeasurementLogic.StartMeasurement();
            }
        }

        /// <summary>
        /// SelectionChanged is a routed event, so selection changes inside child selectors bubble
        /// up here as well. The Source check limits the handling to the tab control itself.
        /// </summary>
        private void PositionsTabControl_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            if (args != null && args.Source is System.Windows.Controls.TabControl)
            {
                if (this.PositionsView != null && this.PositionsView.IsSelected)
                {
                    this.MeasurementPositionsControl.Focus();
                    this.MeasurementControlDataInfo.View = MeasurementDataControlView.Positions;
                    // The Positions tab clears SelectedTrace, so the preview falls back to the
                    // position's picture.
                    this.MeasurementControlDataInfo.SelectedTrace = null;
                    this.MeasurementPositionsControl.MeasurementControlDataInfo = this.MeasurementControlDataInfo;
                    this.MeasurementPositionsControl.RefreshView();
                }

                if (this.TracesView != null && this.TracesView.IsSelected)
                {
                    this.MeasurementControlDataInfo.View = MeasurementDataControlView.Traces;
                    // An already selected trace is kept. Otherwise the selected position's active
                    // trace is used, which needs SelectedPosition to be non-null when no trace is
                    // selected.
                    this.MeasurementControlDataInfo.SelectedTrace = this.MeasurementControlDataInfo.SelectedTrace ?? this.MeasurementControlDataInfo.SelectedPosition.ActiveTrace;
                    this.MeasurementTracesControl.MeasurementControlDataInfo = this.MeasurementControlDataInfo;
                    this.MeasurementTracesControl.RefreshView();
                }

                if (this.TimelineView != null && this.TimelineView.IsSelected)
                {
                    this.MeasurementControlDataInfo.View = MeasurementDataControlView.Timeline;
                    // Same fallback as the Traces tab, applied to the timeline view.
                    this.MeasurementControlDataInfo.SelectedTrace = this.MeasurementControlDataInfo.SelectedTrace ?? this.MeasurementControlDataInfo.SelectedPosition.ActiveTrace;
                    this.MeasurementTimelineControl.MeasurementControlDataInfo = this.MeasurementControlDataInfo;
                    this.MeasurementTimelineControl.RefreshView();
                }
            }
        }
	}
}
