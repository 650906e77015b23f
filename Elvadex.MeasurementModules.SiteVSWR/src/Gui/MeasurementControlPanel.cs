/*
 * Connects a site VSWR measurement to its WPF control panel: a start/stop button, a progress bar,
 * an antenna distance label, a layout panel and three data views (positions, traces and timeline).
 * Assigning the Measurement property does all the wiring and must come before any handler runs,
 * since the handlers read _Measurement. Measurement events are marshalled onto the panel's
 * dispatcher before they touch controls. The three views share one MeasurementControlDataInfo, and
 * a selection made in them or in the layout panel is written back as the data's CurrentPosition.
 */
using System;
using System.Linq;
using Elvadex.MeasurementModules.Gui;
using Elvadex.MeasurementModules.Gui.MeasurementControl;
using Elvadex.MeasurementLogic;
using Elvadex.MeasurementLogic.Data;
using Elvadex.Common.IO;
using Elvadex.Common;
using Elvadex.Common.Gui;
using Elvadex.Common.Data;
using System.Windows.Media;
using System.Windows.Threading;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.MeasurementModules.SiteVSWR.Measurement_Logic;
using Elvadex.MeasurementModules.SiteVSWR.Measurement_Logic.Settings;
using System.Windows.Forms;
using Elvadex.Hardware.Drivers;

namespace Elvadex.MeasurementModules.SiteVSWR.Gui
{
    public partial class MeasurementControlPanel
    {
        #region Fields

        /// <summary>
        /// Set only through Measurement; the click, selection and data-info handlers dereference it
        /// without a null check.
        /// </summary>
        private SiteVSWRImpl _Measurement;

        #endregion

        #region Constructor

        public MeasurementControlPanel()
        {
			InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Assigning this wires every event and child control, so it must happen before the panel
        /// is used.
        /// </summary>
        public SiteVSWRImpl Measurement
        {
            get { return _Measurement; }
            set
            {
                _Measurement = value;

                // An incompatible version leaves the start button disabled, so no measurement can
                // be started from the panel.
                bStartMeasurement.IsEnabled = !_Measurement.IsVersionIncompatible;

                // Each handler is removed before it is added, so assigning the same logic object
                // again leaves one subscription per handler.
                _Measurement.MeasurementLogic.MeasurementStarted -= OnMeasurementStarted;

                _Measurement.MeasurementLogic.MeasurementStopped -= OnMeasurementStopped;

                _Measurement.MeasurementLogic.MeasurementFinished -= OnMeasurementFinished;

                _Measurement.MeasurementLogic.MeasurementProgress -= OnMeasurementProgress;

                _Measurement.MeasurementLogic.DistanceChanged -= OnAntennaDistanceChange;

                _Measurement.MeasurementLogic.MeasurementStarted += OnMeasurementStarted;

                _Measurement.MeasurementLogic.MeasurementStopped += OnMeasurementStopped;

                _Measurement.MeasurementLogic.MeasurementFinished += OnMeasurementFinished;

                _Measurement.MeasurementLogic.MeasurementProgress += OnMeasurementProgress;

                _Measurement.MeasurementLogic.DistanceChanged += OnAntennaDistanceChange;

                _Measurement.MeasurementLogic.TraceDataChanged -= OnTraceDataChanged;

                _Measurement.MeasurementLogic.TraceDataChanged += OnTraceDataChanged;

                // The positions, traces and timeline views all read the same MeasurementData, so
                // an update made by one is seen by the others.
                MeasurementPositionsControl.MeasurementData = _Measurement.MeasurementLogic.MeasurementData;

                MeasurementPositionsControl.IsPositionNameReadOnly = true;

                MeasurementTracesControl.ActiveMeasurement = _Measurement;

                MeasurementTracesControl.MeasurementData = _Measurement.MeasurementLogic.MeasurementData;

                MeasurementTimelineControl.ActiveMeasurement = _Measurement;

                MeasurementTimelineControl.MeasurementData = _Measurement.MeasurementLogic.MeasurementData;

                // An existing info object is kept on reassignment, so the three views and the
                // panel keep sharing one instance.
                MeasurementControlDataInfo = MeasurementControlDataInfo ?? new MeasurementControlDataInfo();
                // The initial selection comes from the data's current position.
                MeasurementControlDataInfo.SelectedPosition = _Measurement.MeasurementLogic.MeasurementData.CurrentPosition;

                MeasurementPositionsControl.MeasurementControlDataInfo = MeasurementControlDataInfo;

                MeasurementTracesControl.MeasurementControlDataInfo = MeasurementControlDataInfo;

                MeasurementTimelineControl.MeasurementControlDataInfo = MeasurementControlDataInfo;

                // One handler serves all three views, so a selection made in any of them updates
                // the image and the current position.
                MeasurementPositionsControl.MeasurementControlDataChanged -= MeasurementControlDataInfoChanged;

                MeasurementTracesControl.MeasurementControlDataChanged -= MeasurementControlDataInfoChanged;

                MeasurementTimelineControl.MeasurementControlDataChanged -= MeasurementControlDataInfoChanged;

                MeasurementPositionsControl.MeasurementControlDataChanged += MeasurementControlDataInfoChanged;

                MeasurementTracesControl.MeasurementControlDataChanged += MeasurementControlDataInfoChanged;

                MeasurementTimelineControl.MeasurementControlDataChanged += MeasurementControlDataInfoChanged;

                MeasurementLayout.SelectedPositionChanged -= MeasurementLayout_SelectedPositionChanged;

                MeasurementLayout.SelectedPositionChanged += MeasurementLayout_SelectedPositionChanged;

                // The getter matches the asked position to position data by the same string form
                // used for selection; a position without data reports as not finished.
                MeasurementLayout.FinishStatusGetter = finish =>
                {
                    string finishName = finish.ToString();

                    foreach (MeasurementPositionData<XYDataSeries> data in MeasurementPositionsControl.MeasurementData.PositionsData)
                    {
                        if (finishName == data.Id)
                            return data.TraceCount > 0;
                    }

                    return false;
                };

                // Advanced mode goes to the positions and traces views only. Position names are
                // read-only and deleting positions is off.
                MeasurementPositionsControl.AdvancedModeEnabled = _Measurement.IsAdvancedMode;

                MeasurementPositionsControl.DeletePositionEnabled = false;

                MeasurementTracesControl.AdvancedModeEnabled = _Measurement.IsAdvancedMode;
            }
        }

        /// <summary>
        /// The single selection and view state shared by the three data views.
        /// </summary>
        public MeasurementControlDataInfo MeasurementControlDataInfo { get; private set; }

        public MeasurementLayoutPanel MeasurementLayoutPanel
        {
            get { return MeasurementLayout; }
        }

        #endregion

        #region Event handling

        /// <summary>
        /// Trace data changes are pushed to the traces view only, on the dispatcher thread. Without
        /// a dispatcher the change is ignored.
        /// </summary>
        private void OnTraceDataChanged()
        {
            Dispatcher dispatcher = this.Dispatcher;

            if (dispatcher == null)
                return;

            dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                MeasurementTracesControl.UpdateUI();
            }));
        }

        /// <summary>
        /// The layout position is matched to position data by comparing its string form with
        /// data.Id. A name with no match changes nothing.
        /// </summary>
        private void MeasurementLayout_SelectedPositionChanged(SiteVSWRPositions o)
        {
            string positionName = o.ToString();

            foreach (MeasurementPositionData<XYDataSeries> data in MeasurementPositionsControl.MeasurementData.PositionsData)
            {
                if (positionName != data.Id)
                    continue;

                // CurrentPosition is set as soon as a match is found, even when the positions view
                // does not list that name.
                _Measurement.MeasurementLogic.MeasurementData.CurrentPosition = data;

                if (!MeasurementPositionsControl.Contains(positionName))
                    break;

                MeasurementPositionsControl.MeasurementControlDataInfo.SelectedPosition = data;
                // Assigning the same instance back runs the control's property setter again, this
                // time with the changed selection.
                MeasurementPositionsControl.MeasurementControlDataInfo = MeasurementPositionsControl.MeasurementControlDataInfo;

                MeasurementPositionsControl.SendStateChangeNotification();
                return;
            }
        }

        private void AddNewPosition(string position)
        {
            MeasurementPositionsControl.AddNewPosition(position);
        }

        /// <summary>
        /// In the Positions view the image comes from the selected position's picture. In the
        /// Traces and Timeline views it comes from the selected trace's picture. With no selection
        /// the image is cleared by setting it to null.
        /// </summary>
        private void MeasurementControlDataInfoChanged(MeasurementControlDataInfo o)
        {
            ImageSource image = null;

            if (o.View == MeasurementDataControlView.Positions)
            {
                if (o.SelectedPosition != null)
                {
                    image = ImageUtils.BytesToBitmapImage(
                        o.SelectedPosition.PictureBytes);
                }
            }
            else
            {
                if (o.SelectedTrace != null)
                {
                    image = ImageUtils.BytesToBitmapImage(
                        o.SelectedTrace.PictureBytes);
                }
            }

            MeasurementImage.ImageSource = image;

            // A position without an Id is shown but does not become the current position.
            if (o.SelectedPosition != null && o.SelectedPosition.Id != null)
            {
                _Measurement.MeasurementLogic.MeasurementData.CurrentPosition = o.SelectedPosition;
            }
        }

        /// <summary>
        /// Both Invoke calls are synchronous, so the three views are refreshed before the progress
        /// bar is reset to 0.
        /// </summary>
        public void OnMeasurementFinished()
        {
            Dispatcher dispatcher = this.Dispatcher;

            if (dispatcher == null)
                return;

            dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                if (pbMeasurement.IsIndeterminate)
                    pbMeasurement.IsIndeterminate = false;

                bStartMeasurement.Content = "Start";

                MeasurementPositionsControl.UpdateUI();
                MeasurementTracesControl.UpdateUI();
                MeasurementTimelineControl.UpdateUI();
            }));

            dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                pbMeasurement.IsIndeterminate = false;
                pbMeasurement.Value = 0;
            }));
        }

        /// <summary>
        /// Forwards one chart view to all three data views, so they always show the same kind of
        /// chart.
        /// </summary>
        public void SetDataView(MeasurementDataChartViewEnum chartView)
        {
            MeasurementPositionsControl.SetDataView(chartView);
            MeasurementTracesControl.SetDataView(chartView);
            MeasurementTimelineControl.SetDataView(chartView);
        }

        /// <summary>
        /// Runs MeasurementStoppedHandler on the dispatcher thread, because the stop can be
        /// reported from another thread.
        /// </summary>
        public void OnMeasurementStopped(Exception ex)
        {
            Dispatcher dispatcher = this.Dispatcher;

            if (dispatcher == null)
                return;

            dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                MeasurementStoppedHandler(ex);
            }));
        }

        /// <summary>
        /// Resets the progress bar and the button label. A null exception means a normal stop and
        /// shows no message.
        /// </summary>
        public void MeasurementStoppedHandler(Exception ex)
        {
            if (pbMeasurement.IsIndeterminate)
                pbMeasurement.IsIndeterminate = false;

            pbMeasurement.Value = 0;

            if (ex != null)
            {
                // Only one level is unwrapped. An exception nested two levels deep is shown as its
                // first inner exception.
                if (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                }

                ApplicationMessageHandler.ShowError(ex);
            }

            bStartMeasurement.Content = "Start";
        }

        /// <summary>
        /// Resets progress, switches the button label to Stop and shows "-" for the distance until
        /// the first DistanceChanged arrives.
        /// </summary>
        public void OnMeasurementStarted()
        {
            Dispatcher dispatcher = this.Dispatcher;

            if (dispatcher == null)
                return;

            dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                pbMeasurement.Value = 0;
                bStartMeasurement.Content = "Stop";
                lAntennaDistance.Content = "-";
            }));

        }

        /// <summary>
        /// A value of -1 puts the bar in indeterminate mode. Any other value is written straight to
        /// Value, for example 40 turns indeterminate mode off and sets Value to 40, within the
        /// bar's own range.
        /// </summary>
        public void OnMeasurementProgress(int done)
        {
            Dispatcher dispatcher = this.Dispatcher;

            if (dispatcher == null)
                return;

            if (done == -1)
            {
                dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() =>
                {
                    pbMeasurement.IsIndeterminate = true;
                }));
            }
            else
            {
                dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() =>
                {
                    pbMeasurement.IsIndeterminate = false;
                    pbMeasurement.Value = done;
                }));
            }
        }

        /// <summary>
        /// The distance is stored before the dispatcher check, so CurrentAntennaDistance updates
        /// even when the label cannot.
        /// </summary>
        public void OnAntennaDistanceChange(DistanceMagnitude done)
        {
            CurrentAntennaDistance = done;

            Dispatcher dispatcher = this.Dispatcher;

            if (dispatcher == null)
                return;

            dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                lAntennaDistance.Content = FrequencyDistanceScanLogic<MeasurementSettings>.FormatDistance(done);
            }));
        }

        /// <summary>
        /// The last distance reported by the measurement logic. It is not reset when a measurement
        /// starts.
        /// </summary>
        public DistanceMagnitude CurrentAntennaDistance { get; private set; }

        #endregion

        /// <summary>
        /// One button both starts and stops, choosing by the logic's Running flag at the moment of
        /// the click.
        /// </summary>
        private void OnStartMeasurementClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!_Measurement.MeasurementLogic.Running)
                _Measurement.MeasurementLogic.StartMeasurement();
            else
                _Measurement.MeasurementLogic.StopMeasurement();
        }

        private void PositionsTabControl_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // SelectionChanged is a routed event that also bubbles up from selectors inside the
            // tabs. Only events whose source is a TabControl are handled.
            if (e == null)
                return;

            if (!(e.Source is System.Windows.Controls.TabControl))
                return;

            if (TimelineView != null && TimelineView.IsSelected)
            {
                MeasurementControlDataInfo.View = MeasurementDataControlView.Timeline;
                // An existing trace selection is kept. Otherwise the selected position's active
                // trace is used, so a position must be selected whenever no trace is.
                MeasurementControlDataInfo.SelectedTrace = MeasurementControlDataInfo.SelectedTrace ?? MeasurementControlDataInfo.SelectedPosition.ActiveTrace;
                MeasurementTimelineControl.MeasurementControlDataInfo = MeasurementControlDataInfo;
                MeasurementTimelineControl.RefreshView();
            }
            else if (TracesView != null && TracesView.IsSelected)
            {
                MeasurementControlDataInfo.View = MeasurementDataControlView.Traces;
                MeasurementControlDataInfo.SelectedTrace = MeasurementControlDataInfo.SelectedTrace ?? MeasurementControlDataInfo.SelectedPosition.ActiveTrace;
                MeasurementTracesControl.MeasurementControlDataInfo = MeasurementControlDataInfo;
                MeasurementTracesControl.RefreshView();
            }
            else if (PositionsView != null && PositionsView.IsSelected)
            {
                MeasurementPositionsControl.Focus();
                MeasurementControlDataInfo.View = MeasurementDataControlView.Positions;
                // The trace selection is cleared, so the image handler falls back to the
                // position's picture in the Positions view.
                MeasurementControlDataInfo.SelectedTrace = null;
                MeasurementPositionsControl.MeasurementControlDataInfo = MeasurementControlDataInfo;
                MeasurementPositionsControl.RefreshView();
            }
        }

    }
}
