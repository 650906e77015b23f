/*
 * Binds an NSA_SACImpl to the positions, traces and timeline panels, a layout of NSA positions,
 * labels for antenna height and polarization, a start/stop button and a progress bar. Assigning
 * Measurement subscribes the panel to the logic's events and gives every data panel the same data
 * and selection info. The logic's events are applied on the UI thread through Dispatcher.Invoke,
 * which blocks the caller until the update is done. Selecting a position in the layout or in a
 * data panel sets the logic's current position. The layout marks a position as finished once its
 * data holds traces.
 */
namespace Elvadex.MeasurementModules.NSA_SAC.Gui
{
    using Elvadex.Common;
    using Elvadex.Common.Data;
    using Elvadex.Common.IO;
    using Elvadex.Common.Gui;
    using Elvadex.MeasurementLogic;
    using Elvadex.MeasurementLogic.Data;
    using Elvadex.MeasurementLogic.Modules;
    using Elvadex.Hardware.Drivers.Parameter;
    using Elvadex.MeasurementModules.Gui.MeasurementControl;
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using MethodInvoker = System.Windows.Forms.MethodInvoker;
    using Elvadex.MeasurementModules.NSA_SAC.Measurement_Logic.Settings;

    public partial class MeasurementControlPanel : UserControl
    {
        /// <summary>
        /// Stays null until Measurement is set. The button handler and the selection handlers
        /// dereference it without a check.
        /// </summary>
        private NSA_SACImpl measurement;

        public MeasurementControlPanel()
        {
            this.InitializeComponent();
        }


        public NSA_SACImpl Measurement
        {
            get { return measurement; }
            set
            {

                // A null value throws at the next line's member access, before any event is wired.
                this.measurement = value;
                // The start button's enabled state is re-evaluated each time a measurement is
                // assigned.
                bStartMeasurement.IsEnabled = !this.measurement.IsVersionIncompatible;
                this.measurement.MeasurementLogic.MeasurementStarted -= this.OnMeasurementStarted;
                this.measurement.MeasurementLogic.MeasurementStopped -= this.OnMeasurementStopped;
                this.measurement.MeasurementLogic.MeasurementFinished -= this.OnMeasurementFinished;
                this.measurement.MeasurementLogic.MeasurementProgress -= this.OnMeasurementProgress;
                this.measurement.MeasurementLogic.TraceDataChanged -= this.OnTraceDataChanged;
                // Besides the common events, this panel follows antenna height and polarization
                // changes so it can update its two labels.
                this.measurement.MeasurementLogic.HeightChanged -= this.OnAntennaHeightChange;
                this.measurement.MeasurementLogic.PolarizationChanged -= this.OnPolarizationChanged;
                this.measurement.MeasurementLogic.MeasurementStarted += this.OnMeasurementStarted;
                this.measurement.MeasurementLogic.MeasurementStopped += this.OnMeasurementStopped;
                this.measurement.MeasurementLogic.MeasurementFinished += this.OnMeasurementFinished;
                this.measurement.MeasurementLogic.MeasurementProgress += this.OnMeasurementProgress;
                this.measurement.MeasurementLogic.TraceDataChanged += this.OnTraceDataChanged;
                this.measurement.MeasurementLogic.HeightChanged += this.OnAntennaHeightChange;
                this.measurement.MeasurementLogic.PolarizationChanged += this.OnPolarizationChanged;

                // All three panels share the logic's MeasurementData object.
                this.MeasurementPositionsControl.MeasurementData = this.measurement.MeasurementLogic.MeasurementData;
                // Position names cannot be edited here; deletion is turned off further down.
                // Positions are matched to the layout by Id, so these limits keep that matching
                // intact.
                this.MeasurementPositionsControl.IsPositionNameReadOnly = true;
                this.MeasurementTracesControl.ActiveMeasurement = this.Measurement;
                this.MeasurementTracesControl.MeasurementData = this.measurement.MeasurementLogic.MeasurementData;
                this.MeasurementTimelineControl.ActiveMeasurement = this.Measurement;
                this.MeasurementTimelineControl.MeasurementData = this.measurement.MeasurementLogic.MeasurementData;
                // An existing info object is reused across assignments, with its selected position
                // reset to the logic's current position.
                this.MeasurementControlDataInfo = this.MeasurementControlDataInfo ?? new MeasurementControlDataInfo();
                this.MeasurementControlDataInfo.SelectedPosition = this.measurement.MeasurementLogic.MeasurementData.CurrentPosition;

                this.MeasurementPositionsControl.MeasurementControlDataInfo = this.MeasurementControlDataInfo;
                this.MeasurementTracesControl.MeasurementControlDataInfo = this.MeasurementControlDataInfo;
                this.MeasurementTimelineControl.MeasurementControlDataInfo = this.MeasurementControlDataInfo;
                // Each of the three panels reports selection changes to the same handler, and that
                // handler is attached at most once per panel.
                this.MeasurementPositionsControl.MeasurementControlDataChanged -= this.HandleMeasurementControlDataChange;
                this.MeasurementTracesControl.MeasurementControlDataChanged -= this.HandleMeasurementControlDataChange;
                this.MeasurementTimelineControl.MeasurementControlDataChanged -= this.HandleMeasurementControlDataChange;
                this.MeasurementPositionsControl.MeasurementControlDataChanged += this.HandleMeasurementControlDataChange;
                this.MeasurementTracesControl.MeasurementControlDataChanged += this.HandleMeasurementControlDataChange;
                this.MeasurementTimelineControl.MeasurementControlDataChanged += this.HandleMeasurementControlDataChange;

                // Detaching before attaching keeps a single layout subscription when Measurement
                // is assigned more than once.
                this.MeasurementLayout.SelectedPositionChanged -= this.MeasurementLayout_SelectedPositionChanged;
                this.MeasurementLayout.SelectedPositionChanged += this.MeasurementLayout_SelectedPositionChanged;
                // The getter reports whether position p has traces, matching by position Id.
                this.MeasurementLayout.FinishStatusGetter = p => this.MeasurementPositionsControl.MeasurementData.PositionsData.Any(d => string.Equals(p.ToString(), d.Id) && d.TraceCount > 0);

                // The advanced mode flag goes only to the positions and traces panels.
                this.MeasurementPositionsControl.AdvancedModeEnabled = this.Measurement.IsAdvancedMode;
                this.MeasurementTracesControl.AdvancedModeEnabled = this.Measurement.IsAdvancedMode;
                this.MeasurementPositionsControl.DeletePositionEnabled = false;
            }
        }

        /// <summary>
        /// The trace list is refreshed on the UI thread after the logic changes trace data; without
        /// a dispatcher, nothing is updated.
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
        /// Null until Measurement is first assigned. Only the Measurement setter creates it.
        /// </summary>
        public MeasurementControlDataInfo MeasurementControlDataInfo { get; private set; }


        void HandleMeasurementControlDataChange(MeasurementControlDataInfo dataInfo)
        {
            //Update the image on the Image Control
            BitmapImage source = null;
            // The positions view shows the selected position's picture. The traces and timeline
            // views show the selected trace's picture.
            if (dataInfo.View == MeasurementDataControlView.Positions)
            {
                if (dataInfo.SelectedPosition != null)
                {
                    source = ImageUtils.BytesToBitmapImage(dataInfo.SelectedPosition.PictureBytes);
                }
            }
            else if (dataInfo.SelectedTrace != null)
            {
                // If no trace is selected in the traces or timeline view, the picture stays null
                // and the image is cleared.
                source = ImageUtils.BytesToBitmapImage(dataInfo.SelectedTrace.PictureBytes);
            }

            this.MeasurementImage.ImageSource = source;

            //update the measurement position
            if (dataInfo.SelectedPosition != null)
            {
                this.measurement.MeasurementLogic.MeasurementData.CurrentPosition = dataInfo.SelectedPosition;
            }
        }

        /// <summary>
        /// Dispatcher.Invoke returns only after its delegate has run, so the second block runs
        /// after the panels have refreshed. When both are done, the bar is determinate at 0.
        /// </summary>
        public void OnMeasurementFinished()
        {
            //Update UI
            this.Dispatcher.Invoke((MethodInvoker)delegate
            {
                //Update UI informations
                if (this.pbMeasurement.IsIndeterminate)
                {
                    this.pbMeasurement.IsIndeterminate = false;
                }
                this.bStartMeasurement.Content = "Start";
                this.MeasurementPositionsControl.UpdateUI();
                this.MeasurementTracesControl.UpdateUI();
                this.MeasurementTimelineControl.UpdateUI();
            });
            this.Dispatcher.Invoke((MethodInvoker)delegate
            {
                //Update UI informations
                this.pbMeasurement.IsIndeterminate = false;
                this.pbMeasurement.Value = 0;
            });
        }

        /// <summary>
        /// Forwards one chart view to all three panels.
        /// </summary>
        public void SetDataView(MeasurementDataChartViewEnum chartView)
        {
            this.MeasurementPositionsControl.SetDataView(chartView);
            this.MeasurementTracesControl.SetDataView(chartView);
            this.MeasurementTimelineControl.SetDataView(chartView);
        }

        /// <summary>
        /// Gives outside code the layout control that is defined in the XAML.
        /// </summary>
        public NSAMeasurementLayoutPanel MeasurementLayoutPanel
        {
            get { return this.MeasurementLayout; }
        }

        /// <summary>
        /// Finds the data entry whose Id equals the layout position's text. If no entry matches,
        /// nothing changes.
        /// </summary>
        private void MeasurementLayout_SelectedPositionChanged(NSASACPositions o)
        {
            string strPosition = o.ToString();
            foreach (MeasurementPositionData<XYDataSeries> o1 in this.MeasurementPositionsControl.MeasurementData.PositionsData)
            {
                if (string.Equals(strPosition, o1.Id))
                {
                    // The current position is set even when the positions panel does not contain
                    // this position. The panel's selection is updated only when it does contain
                    // it.
                    this.measurement.MeasurementLogic.MeasurementData.CurrentPosition = o1;
                    if (!this.MeasurementPositionsControl.Contains(strPosition))
                    {
                        break;
                    }
                    this.MeasurementPositionsControl.MeasurementControlDataInfo.SelectedPosition = o1;
                    // The info object is assigned back to the panel and a state change
                    // notification is sent after the selected position is set.
                    this.MeasurementPositionsControl.MeasurementControlDataInfo = this.MeasurementPositionsControl.MeasurementControlDataInfo;
                    this.MeasurementPositionsControl.SendStateChangeNotification();
                    break;
                }
            }
        }


        /// <summary>
        /// Moves the stop handling onto the UI thread. MeasurementStoppedHandler accesses controls
        /// directly, so anyone calling it must already be on that thread.
        /// </summary>
        public void OnMeasurementStopped(Exception ex)
        {
            this.Dispatcher.Invoke((MethodInvoker)delegate
            {
                this.MeasurementStoppedHandler(ex);
            });
        }

        public void MeasurementStoppedHandler(Exception ex)
        {
            if (this.pbMeasurement.IsIndeterminate)
            {
                this.pbMeasurement.IsIndeterminate = false;
            }

            // Only one level of wrapping is removed, so the user sees the inner error when there
            // is one.
            if (ex != null)
            {
                if (ex.InnerException != null)
                {
                    ex = (Exception)ex.InnerException;
                }
                ApplicationMessageHandler.ShowError(ex);
            }

            // The bar's value is not reset here; it keeps the value it had when the measurement
            // stopped.
            this.bStartMeasurement.Content = "Start";
        }

        /// <summary>
        /// The height and polarization labels show "-" until the running measurement reports its
        /// first values.
        /// </summary>
        public void OnMeasurementStarted()
        {
            this.Dispatcher.Invoke((MethodInvoker)delegate
            {
                //Update UI information
                this.lAntennaPolarization.Content = "-";
                this.lAntennaHeight.Content = "-";
                this.bStartMeasurement.Content = "Stop";
                this.pbMeasurement.Value = 0;
            });
        }

        /// <summary>
        /// A value of -1 means progress is unknown and shows an indeterminate bar. Any other value
        /// makes the bar determinate and sets it to that value.
        /// </summary>
        public void OnMeasurementProgress(int done)
        {
            if (done == -1)
            {
                this.Dispatcher.Invoke((MethodInvoker)delegate
                {
                    //Update progress status
                    this.pbMeasurement.IsIndeterminate = true;
                });
            }
            else
            {
                this.Dispatcher.Invoke((MethodInvoker)delegate
                {
                    //Update progress status
                    if (this.pbMeasurement.IsIndeterminate)
                    {
                        this.pbMeasurement.IsIndeterminate = false;
                    }
                    this.pbMeasurement.Value = done;
                });
            }
        }

        /// <summary>
        /// The height is always shown converted to centimetres with a " cm" suffix, whatever unit
        /// it arrives in.
        /// </summary>
        public void OnAntennaHeightChange(DistanceMagnitude done)
        {
            this.Dispatcher.Invoke((MethodInvoker)delegate
            {
                this.lAntennaHeight.Content = done.GetValue(DistanceUnit.cm) + " cm";
            });
        }

        private void OnPolarizationChanged(Polarization polarization)
        {
            this.Dispatcher.Invoke((MethodInvoker)delegate
            {
                // Any polarization other than horizontal or vertical is shown as a dash, the same
                // as before a run reports one.
                string s;
                switch (polarization)
                {
                    case Polarization.Horizontal:
                        s = "H"; break;
                    case Polarization.Vertical:
                        s = "V"; break;
                    default:
                        s = "-"; break;
                }
                this.lAntennaPolarization.Content = s;
            });
        }

        /// <summary>
        /// The one button stops a running measurement and starts one otherwise; Measurement must be
        /// assigned before it is used.
        /// </summary>
        private void bStartMeasurement_Click(object sender, RoutedEventArgs e)
        {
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
            // This method uses MeasurementControlDataInfo without a null check, so Measurement
            // must be assigned before the tabs change.
            if (e == null || !(e.Source is TabControl))
            {
                return;
            }

            // Each tab item is checked for null before it is used.
            if (this.PositionsView != null && this.PositionsView.IsSelected)
            {
                // Focus moves to the positions panel when its tab is opened.
                this.MeasurementPositionsControl.Focus();

                //Update View
                this.MeasurementControlDataInfo.View = MeasurementDataControlView.Positions;
                // Clearing the trace makes the image show the selected position's picture.
                this.MeasurementControlDataInfo.SelectedTrace = null;

                //Update UI
                this.MeasurementPositionsControl.MeasurementControlDataInfo = this.MeasurementControlDataInfo;
                this.MeasurementPositionsControl.RefreshView();
            }
            else if (this.TracesView != null && this.TracesView.IsSelected)
            {
                this.MeasurementControlDataInfo.View = MeasurementDataControlView.Traces;
                // A trace that is already selected is kept; otherwise the selected position's
                // active trace is used. With no trace selected, a selected position must exist,
                // because it is dereferenced here.
                this.MeasurementControlDataInfo.SelectedTrace = this.MeasurementControlDataInfo.SelectedTrace ?? this.MeasurementControlDataInfo.SelectedPosition.ActiveTrace;

                //Update UI
                this.MeasurementTracesControl.MeasurementControlDataInfo = this.MeasurementControlDataInfo;
                this.MeasurementTracesControl.RefreshView();

            }
            else if (this.TimelineView != null && this.TimelineView.IsSelected)
            {
                this.MeasurementControlDataInfo.View = MeasurementDataControlView.Timeline;
                // Same trace choice as in the traces view, so switching between these two tabs
                // keeps the same trace.
                this.MeasurementControlDataInfo.SelectedTrace = this.MeasurementControlDataInfo.SelectedTrace ?? this.MeasurementControlDataInfo.SelectedPosition.ActiveTrace;

                //Update UI
                this.MeasurementTimelineControl.MeasurementControlDataInfo = this.MeasurementControlDataInfo;
                this.MeasurementTimelineControl.RefreshView();
            }
        }
    }
}
