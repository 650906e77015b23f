/*
 * Binds a CableLossImpl to three data panels (positions, traces and timeline), a picture, a
 * start/stop button and a progress bar. Assigning Measurement subscribes the panel to the
 * measurement logic's events and hands every data panel the same data and the same
 * MeasurementControlDataInfo. The logic's events arrive through Dispatcher.Invoke, which runs each
 * update on the UI thread and blocks the calling thread until it is done. Selection changes from
 * any data panel reach HandleMeasurementControlDataChange, which sets the picture and the position
 * measured next. Tab changes set the shared view and pick a trace for it.
 */
namespace Elvadex.MeasurementModules.CableLoss.Gui
{
    using Elvadex.Common;
    using Elvadex.Common.Gui;
    using Elvadex.MeasurementModules.Gui.MeasurementControl;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;
    using MethodInvoker = System.Windows.Forms.MethodInvoker;

    /// <summary>
    /// Positions, traces and timeline of the cable loss measurement, the picture of the selection,
    /// and the start/stop button with the progress bar (after the NSA FAR panel).
    /// </summary>
    public partial class MeasurementControlPanel : UserControl
    {
        /// <summary>
        /// Stays null until Measurement is set. The button handler and
        /// HandleMeasurementControlDataChange dereference it without a check.
        /// </summary>
        private CableLossImpl measurement;

        public MeasurementControlPanel()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The setter needs a non-null value: a null assignment throws at the first member access,
        /// before any event is wired.
        /// </summary>
        public CableLossImpl Measurement
        {
            get { return measurement; }
            set
            {
                this.measurement = value;
                // Assigning an incompatible measurement disables the start button. The check runs
                // again on each assignment, so a later compatible measurement enables the button
                // again.
                bStartMeasurement.IsEnabled = !this.measurement.IsVersionIncompatible;
                // Unsubscribing before subscribing keeps each handler attached once when the same
                // measurement is assigned again.
                this.measurement.MeasurementLogic.MeasurementStarted -= this.OnMeasurementStarted;
                this.measurement.MeasurementLogic.MeasurementStopped -= this.OnMeasurementStopped;
                this.measurement.MeasurementLogic.MeasurementFinished -= this.OnMeasurementFinished;
                this.measurement.MeasurementLogic.MeasurementProgress -= this.OnMeasurementProgress;
                this.measurement.MeasurementLogic.TraceDataChanged -= this.OnTraceDataChanged;
                this.measurement.MeasurementLogic.MeasurementStarted += this.OnMeasurementStarted;
                this.measurement.MeasurementLogic.MeasurementStopped += this.OnMeasurementStopped;
                this.measurement.MeasurementLogic.MeasurementFinished += this.OnMeasurementFinished;
                this.measurement.MeasurementLogic.MeasurementProgress += this.OnMeasurementProgress;
                this.measurement.MeasurementLogic.TraceDataChanged += this.OnTraceDataChanged;

                // All three panels receive the same MeasurementData object from the logic, so they
                // show one shared set of positions and traces.
                this.MeasurementPositionsControl.MeasurementData = this.measurement.MeasurementLogic.MeasurementData;
                // The traces and timeline panels also get the measurement itself; the positions
                // panel gets only its data.
                this.MeasurementTracesControl.ActiveMeasurement = this.Measurement;
                this.MeasurementTracesControl.MeasurementData = this.measurement.MeasurementLogic.MeasurementData;
                this.MeasurementTimelineControl.ActiveMeasurement = this.Measurement;
                this.MeasurementTimelineControl.MeasurementData = this.measurement.MeasurementLogic.MeasurementData;
                // One MeasurementControlDataInfo is shared by the three data panels, so a selection
                // made in one panel is seen by the others.
                this.MeasurementControlDataInfo = this.MeasurementControlDataInfo ?? new MeasurementControlDataInfo();
                // On a later assignment the existing info object is kept, but its selected
                // position is reset to the logic's current position.
                this.MeasurementControlDataInfo.SelectedPosition = this.measurement.MeasurementLogic.MeasurementData.CurrentPosition;

                this.MeasurementPositionsControl.MeasurementControlDataInfo = this.MeasurementControlDataInfo;
                this.MeasurementTracesControl.MeasurementControlDataInfo = this.MeasurementControlDataInfo;
                this.MeasurementTimelineControl.MeasurementControlDataInfo = this.MeasurementControlDataInfo;
                // The same unsubscribe-then-subscribe pattern keeps
                // HandleMeasurementControlDataChange attached once to each of the three panels.
                this.MeasurementPositionsControl.MeasurementControlDataChanged -= this.HandleMeasurementControlDataChange;
                this.MeasurementTracesControl.MeasurementControlDataChanged -= this.HandleMeasurementControlDataChange;
                this.MeasurementTimelineControl.MeasurementControlDataChanged -= this.HandleMeasurementControlDataChange;
                this.MeasurementPositionsControl.MeasurementControlDataChanged += this.HandleMeasurementControlDataChange;
                this.MeasurementTracesControl.MeasurementControlDataChanged += this.HandleMeasurementControlDataChange;
                this.MeasurementTimelineControl.MeasurementControlDataChanged += this.HandleMeasurementControlDataChange;

                // The advanced mode flag goes only to the positions and traces panels; the
                // timeline panel does not receive it.
                this.MeasurementPositionsControl.AdvancedModeEnabled = this.Measurement.IsAdvancedMode;
                this.MeasurementTracesControl.AdvancedModeEnabled = this.Measurement.IsAdvancedMode;
            }
        }

        /// <summary>
        /// Null until Measurement is first assigned. The private setter means only the Measurement
        /// setter creates it.
        /// </summary>
        public MeasurementControlDataInfo MeasurementControlDataInfo { get; private set; }

        /// <summary>
        /// Raised by the measurement logic. The trace list is refreshed on the UI thread, and the
        /// update is skipped when there is no dispatcher.
        /// </summary>
        private void OnTraceDataChanged()
        {
            if (this.Dispatcher == null)
            {
                return;
            }
            this.Dispatcher.Invoke((MethodInvoker)delegate
            {
                this.MeasurementTracesControl.UpdateUI();
            });
        }

        /// <summary>
        /// The picture comes from the selected position in the positions view and from the
        /// selected trace otherwise; the selected position becomes the one measured next.
        /// </summary>
        void HandleMeasurementControlDataChange(MeasurementControlDataInfo dataInfo)
        {
            // The picture stays null, which clears the image, when the active view has nothing
            // selected.
            BitmapImage source = null;
            // For example, in the traces or timeline view with no trace selected, the image is
            // cleared even when a position is selected.
            if (dataInfo.View == MeasurementDataControlView.Positions)
            {
                if (dataInfo.SelectedPosition != null)
                {
                    source = ImageUtils.BytesToBitmapImage(dataInfo.SelectedPosition.PictureBytes);
                }
            }
            else if (dataInfo.SelectedTrace != null)
            {
                source = ImageUtils.BytesToBitmapImage(dataInfo.SelectedTrace.PictureBytes);
            }

            this.MeasurementImage.ImageSource = source;

            // This runs in every view, so selecting a position anywhere changes where the next
            // measurement is taken.
            if (dataInfo.SelectedPosition != null)
            {
                this.measurement.MeasurementLogic.MeasurementData.CurrentPosition = dataInfo.SelectedPosition;
            }
        }

        /// <summary>
        /// Puts the bar back to determinate at 0, labels the button "Start" again and refreshes all
        /// three panels so the new data appears.
        /// </summary>
        public void OnMeasurementFinished()
        {
            this.Dispatcher.Invoke((MethodInvoker)delegate
            {
                this.pbMeasurement.IsIndeterminate = false;
                this.pbMeasurement.Value = 0;
                this.bStartMeasurement.Content = "Start";
                this.MeasurementPositionsControl.UpdateUI();
                this.MeasurementTracesControl.UpdateUI();
                this.MeasurementTimelineControl.UpdateUI();
            });
        }

        /// <summary>
        /// Forwards one chart view to all three panels so they stay in step.
        /// </summary>
        public void SetDataView(MeasurementDataChartViewEnum chartView)
        {
            this.MeasurementPositionsControl.SetDataView(chartView);
            this.MeasurementTracesControl.SetDataView(chartView);
            this.MeasurementTimelineControl.SetDataView(chartView);
        }

        /// <summary>
        /// Unlike OnMeasurementFinished, this leaves the bar's value where it was when the
        /// measurement stopped.
        /// </summary>
        public void OnMeasurementStopped(Exception ex)
        {
            this.Dispatcher.Invoke((MethodInvoker)delegate
            {
                this.pbMeasurement.IsIndeterminate = false;
                if (ex != null)
                {
                    // Only one level of wrapping is removed, so the user sees the error thrown
                    // inside the measurement.
                    ApplicationMessageHandler.ShowError(ex.InnerException ?? ex);
                }
                this.bStartMeasurement.Content = "Start";
            });
        }

        /// <summary>
        /// Only the label and the value change here; the indeterminate state is left to
        /// OnMeasurementProgress.
        /// </summary>
        public void OnMeasurementStarted()
        {
            this.Dispatcher.Invoke((MethodInvoker)delegate
            {
                this.bStartMeasurement.Content = "Stop";
                this.pbMeasurement.Value = 0;
            });
        }

        /// <summary>
        /// A value of -1 means progress is unknown and switches the bar to indeterminate.
        /// </summary>
        public void OnMeasurementProgress(int done)
        {
            this.Dispatcher.Invoke((MethodInvoker)delegate
            {
                // For example, done = 40 makes the bar determinate at 40. done = -1 keeps the
                // earlier value underneath the indeterminate display.
                this.pbMeasurement.IsIndeterminate = done == -1;
                if (done != -1)
                {
                    this.pbMeasurement.Value = done;
                }
            });
        }

        /// <summary>
        /// Uses the logic's Running flag to choose the action, so Measurement must be assigned
        /// before the button can be used.
        /// </summary>
        private void bStartMeasurement_Click(object sender, RoutedEventArgs e)
        {
            // The one button stops a running measurement and starts one otherwise.
            if (this.measurement.MeasurementLogic.Running)
            {
                this.measurement.MeasurementLogic.StopMeasurement();
            }
            else
            {
                this.measurement.MeasurementLogic.StartMeasurement();
            }
        }

        private void PositionsTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from inner selectors; only the TabControl's own changes
            // switch the view.
            if (e == null || !(e.Source is TabControl) || this.MeasurementControlDataInfo == null)
            {
                return;
            }

            // Clearing the selected trace makes HandleMeasurementControlDataChange show the
            // selected position's picture in this view.
            if (this.PositionsView.IsSelected)
            {
                this.MeasurementControlDataInfo.View = MeasurementDataControlView.Positions;
                this.MeasurementControlDataInfo.SelectedTrace = null;
                // The updated info is handed to the panel again before RefreshView so that the
                // panel redraws with the new view.
                this.MeasurementPositionsControl.MeasurementControlDataInfo = this.MeasurementControlDataInfo;
                this.MeasurementPositionsControl.RefreshView();
            }
            else if (this.TracesView.IsSelected)
            {
                this.MeasurementControlDataInfo.View = MeasurementDataControlView.Traces;
                // A trace that is already selected is kept. Otherwise the selected position's
                // active trace is used; with no position selected, the trace stays null.
                this.MeasurementControlDataInfo.SelectedTrace = this.MeasurementControlDataInfo.SelectedTrace ?? this.MeasurementControlDataInfo.SelectedPosition?.ActiveTrace;
                this.MeasurementTracesControl.MeasurementControlDataInfo = this.MeasurementControlDataInfo;
                this.MeasurementTracesControl.RefreshView();
            }
            else if (this.TimelineView.IsSelected)
            {
                this.MeasurementControlDataInfo.View = MeasurementDataControlView.Timeline;
                // The timeline view uses the same trace choice as the traces view, so switching
                // between the two keeps the same trace.
                this.MeasurementControlDataInfo.SelectedTrace = this.MeasurementControlDataInfo.SelectedTrace ?? this.MeasurementControlDataInfo.SelectedPosition?.ActiveTrace;
                this.MeasurementTimelineControl.MeasurementControlDataInfo = this.MeasurementControlDataInfo;
                this.MeasurementTimelineControl.RefreshView();
            }
        }
    }
}
