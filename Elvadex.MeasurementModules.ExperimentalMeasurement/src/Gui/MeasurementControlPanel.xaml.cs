/*
 * Connects one experimental measurement's logic and data to three child views (positions, traces
 * and timeline), a start/stop button, a progress bar and antenna labels. Setting Measurement gives
 * all three views a single shared MeasurementControlDataInfo. It also subscribes to the views'
 * change events and to the logic's start, stop, finish, progress, height, polarization and
 * trace-data events. Each logic handler runs its UI work through the control's Dispatcher with a
 * blocking Invoke, so it can be raised from any thread. Tab switches and selections update the
 * shared info, the displayed picture and the data's current position.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using Daltalix;
using Daltalix.Common;

using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Common.Gui;
using Elvadex.Common.IO;
using Elvadex.MeasurementModules;
using Elvadex.MeasurementModules.Gui;
using Elvadex.MeasurementModules.Gui.MeasurementControl;
using Elvadex.MeasurementLogic;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Modules;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Gui.Charting;

namespace Elvadex.MeasurementModules.ExperimentalMeasurement.Gui
{
	/// <summary>
	/// Interaction logic for MeasurementControlPanel.xaml
	/// </summary>
	public partial class MeasurementControlPanel : UserControl
	{
		/// <summary>
		/// Null until Measurement is assigned; the start button handler dereferences it without a
		/// check.
		/// </summary>
		private ExperimentalMeasurementImpl measurement;

		/// <summary>
		/// Stays null until Measurement is assigned, which is why the tab handler tests it before
		/// use.
		/// </summary>
		private MeasurementControlDataInfo mcInfo;

		public MeasurementControlPanel()
		{
			InitializeComponent();
		}

		public ExperimentalMeasurementImpl Measurement
		{
			get
			{
				return this.measurement;
			}
			set
			{
				// The value must not be null, because the next lines read its MeasurementLogic at
				// once.
				measurement = value;
				MeasurementPositionsControl.MeasurementData = measurement.MeasurementLogic.MeasurementData;
				MeasurementTracesControl.MeasurementData = measurement.MeasurementLogic.MeasurementData;
				MeasurementTimelineControl.MeasurementData = measurement.MeasurementLogic.MeasurementData;

				MeasurementTimelineControl.ActiveMeasurement = measurement;
				MeasurementTracesControl.ActiveMeasurement = measurement;

				// An incompatible version leaves the button disabled, so such a measurement can't
				// be started from here.
				bStartMeasurement.IsEnabled = !measurement.IsVersionIncompatible;

				NewMeasurementRowControl.PositionNameEntered += OnPositionNameEntered;
				// A fresh info object, seeded with the data's current position, is handed to every
				// view below as the same instance, so a selection made in one view is seen by the
				// others.
				MeasurementControlDataInfo = new MeasurementControlDataInfo();
				MeasurementControlDataInfo.SelectedPosition = measurement.MeasurementLogic.MeasurementData.CurrentPosition;

				MeasurementPositionsControl.MeasurementControlDataInfo = MeasurementControlDataInfo;
				MeasurementTracesControl.MeasurementControlDataInfo = MeasurementControlDataInfo;
				MeasurementTimelineControl.MeasurementControlDataInfo = MeasurementControlDataInfo;
				// All three views report changes to one handler, which keeps the picture and the
				// current position in step.
				MeasurementPositionsControl.MeasurementControlDataChanged += ActiveMeasurement_MeasurementControlDataChanged;
				MeasurementTracesControl.MeasurementControlDataChanged += ActiveMeasurement_MeasurementControlDataChanged;
				MeasurementTimelineControl.MeasurementControlDataChanged += ActiveMeasurement_MeasurementControlDataChanged;

				MeasurementPositionsControl.AdvancedModeEnabled = measurement.IsAdvancedMode;
				MeasurementTracesControl.AdvancedModeEnabled = measurement.IsAdvancedMode;

				measurement.MeasurementLogic.MeasurementStarted += OnMeasurementStarted;

				measurement.MeasurementLogic.MeasurementStopped += OnMeasurementStopped;

				measurement.MeasurementLogic.MeasurementFinished += OnMeasurementFinished;

				measurement.MeasurementLogic.MeasurementProgress += OnMeasurementProgress;

				measurement.MeasurementLogic.HeightChanged += OnAntennaHeightChange;
				measurement.MeasurementLogic.PolarizationChanged += OnPolarizationChanged;

				measurement.MeasurementLogic.TraceDataChanged += OnTraceDataChanged;
			}
		}
		/// <summary>
		/// Forwards a name typed into the new-row control to the positions view, which creates the
		/// position.
		/// </summary>
		private void OnPositionNameEntered(string o)
		{
			this.MeasurementPositionsControl.AddNewPosition(o);
		}

    public MeasurementControlDataInfo MeasurementControlDataInfo
		{
			get
			{
				return this.mcInfo;
			}
			private set
			{
				this.mcInfo = value;
			}
		}

		/// <summary>
		/// Outside the Positions view the picture comes from the selected trace. So in Timeline
		/// with no trace selected, img stays null and the image is cleared even when a position is
		/// selected.
		/// </summary>
		private void ActiveMeasurement_MeasurementControlDataChanged(MeasurementControlDataInfo o)
		{
			BitmapImage img = null;
			
			if (o.View == MeasurementDataControlView.Positions)
			{
				if (o.SelectedPosition != null)
					img = (BitmapImage)ImageUtils.BytesToBitmapImage(o.SelectedPosition.PictureBytes);
			}
			else if (o.SelectedTrace != null)
				img = (BitmapImage)ImageUtils.BytesToBitmapImage(o.SelectedTrace.PictureBytes);
			
			this.MeasurementImage.ImageSource = img;

			// Pushing the selection into the data keeps the logic's current position equal to what
			// the user picked.
			if (o.SelectedPosition != null)
			{
				measurement.MeasurementLogic.MeasurementData.CurrentPosition = o.SelectedPosition;
			}
		}

		public void OnMeasurementFinished()
		{
			Dispatcher d = this.Dispatcher;

			if (d == null)
			{
				return;
			}
			// Resets the button and redraws all three views with the finished data.
			d.Invoke(new System.Windows.Forms.MethodInvoker(delegate
				{
					if (pbMeasurement.IsIndeterminate)
						pbMeasurement.IsIndeterminate = false;
					bStartMeasurement.Content = "Start";

					MeasurementPositionsControl.UpdateUI();

					MeasurementTracesControl.UpdateUI();

					MeasurementTimelineControl.UpdateUI();
				}));
			// Invoke blocks, so this runs after the block above and leaves the bar empty and
			// determinate.
			d.Invoke(new System.Windows.Forms.MethodInvoker(FinishMeasurementView));
		}

		/// <summary>
		/// Leaves the progress bar empty and determinate once a measurement has finished.
		/// </summary>
		private void FinishMeasurementView()
		{
			pbMeasurement.IsIndeterminate = false;
			pbMeasurement.Value = 0;
		}

		/// <summary>
		/// Applies the same chart view to all three views so they stay consistent.
		/// </summary>
		public void SetDataView(MeasurementDataChartViewEnum chartView)
		{
			this.MeasurementPositionsControl.SetDataView(chartView);
			this.MeasurementTracesControl.SetDataView(chartView);
			this.MeasurementTimelineControl.SetDataView(chartView);
		}

		public void OnMeasurementStopped(Exception ex)
		{
			Dispatcher d = this.Dispatcher;

			if (d == null)
			{
				return;
			}
			d.Invoke(new System.Windows.Forms.MethodInvoker(delegate
			{
				MeasurementStoppedHandler(ex);
			}));

		}

		/// <summary>
		/// A null exception means a plain stop: only the button and bar are reset, and no error is
		/// shown.
		/// </summary>
		public void MeasurementStoppedHandler(Exception ex)
		{
			if (pbMeasurement.IsIndeterminate)
				pbMeasurement.IsIndeterminate = false;
			if (ex != null)
			{
				// Only one level is unwrapped; deeper inner exceptions are shown as their wrapper.
				if (ex.InnerException != null)
					ex = ex.InnerException;
				ApplicationMessageHandler.ShowError(ex);
			}
			bStartMeasurement.Content = "Start";
		}

		public void OnMeasurementStarted()
		{
			Dispatcher d = this.Dispatcher;
			if (d == null)
				return;

			d.Invoke(new System.Windows.Forms.MethodInvoker(delegate
				{
					// Labels show "-" until the first height and polarization events of this run
					// arrive.
					bStartMeasurement.Content = "Stop";
					
					lMeasurementMessage.Content = null;

					lAntennaPolarization.Content = "-";
					lAntennaHeight.Content = "-";

					pbMeasurement.Value = 0;
				}));
		}

		public void OnMeasurementProgress(int done)
		{
			Dispatcher d = this.Dispatcher;
			if (d == null)
				return;

			d.Invoke(new System.Windows.Forms.MethodInvoker(delegate
				{
					// -1 switches the bar to indeterminate; any other value, e.g. 40, sets Value
					// to 40 and leaves indeterminate mode.
					if (done == -1)
					{
						pbMeasurement.IsIndeterminate = true;

					}
					else
					{
						pbMeasurement.Value = done;
						if (pbMeasurement.IsIndeterminate)
							pbMeasurement.IsIndeterminate = false;

					}
				}));
		}


		public void OnAntennaHeightChange(DistanceMagnitude done)
		{
			Dispatcher d = this.Dispatcher;
			if (d == null)
				return;
			d.Invoke(new System.Windows.Forms.MethodInvoker(delegate
				{
					// Shown in centimetres whatever unit the magnitude holds, e.g. a cm value of
					// 150 gives "150 cm".
					lAntennaHeight.Content = done.GetValue(DistanceUnit.cm).ToString() + " cm";
				}));
		}

		private void OnPolarizationChanged(Polarization polarization)
		{
			Dispatcher d = this.Dispatcher;
			if (d == null)
				return;
			d.Invoke(new System.Windows.Forms.MethodInvoker(delegate
				{
					string s;
					// Horizontal and Vertical map to "H" and "V"; any other value shows "-".
					switch (polarization)
					{
						case Polarization.Horizontal:
							s = "H"; break;
						case Polarization.Vertical:
							s = "V"; break;
						default:
							s = "-"; break;
					}
					lAntennaPolarization.Content = s;
				}));
		}

		private void OnTraceDataChanged()
		{
			Dispatcher d = this.Dispatcher;
			if (d == null)
				return;
			d.Invoke(new System.Windows.Forms.MethodInvoker(delegate
				{
					// Only the traces view is redrawn; the positions and timeline views aren't
					// touched here.
					this.MeasurementTracesControl.UpdateUI();
				}));
		}


		#region EventHandlers

		/// <summary>
		/// Toggles on the logic's Running flag; the caption change to Stop or Start comes later
		/// from the started and stopped events, not from this click.
		/// </summary>
		private void bStartMeasurement_Click(object sender, RoutedEventArgs e)
		{
			if (measurement.MeasurementLogic.Running)
			{
				measurement.MeasurementLogic.StopMeasurement();
			}
			else
			{
				measurement.MeasurementLogic.StartMeasurement();
			}
		}

		private void PositionsTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			
			// SelectionChanged bubbles up from lists inside the tabs, so only events raised by a
			// TabControl are handled. The null check skips events fired before Measurement is
			// assigned.
			if (e != null && e.Source is TabControl && this.MeasurementControlDataInfo != null)
			{
				if (PositionsView != null && PositionsView.IsSelected)
				{
					this.MeasurementControlDataInfo.View = MeasurementDataControlView.Positions;
					// Clearing the trace makes the picture handler fall back to the selected
					// position's picture.
					this.MeasurementControlDataInfo.SelectedTrace = null;
					// The same shared instance is reassigned before RefreshView so the view
					// redraws with the new View value.
					this.MeasurementPositionsControl.MeasurementControlDataInfo = this.MeasurementControlDataInfo;
					this.MeasurementPositionsControl.RefreshView();
				}
				else if (TimelineView != null && TimelineView.IsSelected)
				{
					this.MeasurementControlDataInfo.View = MeasurementDataControlView.Timeline;
					// An existing trace selection is kept; otherwise the selected position's
					// ActiveTrace is used, or null when no position is selected.
					this.MeasurementControlDataInfo.SelectedTrace = this.MeasurementControlDataInfo.SelectedTrace ?? (this.MeasurementControlDataInfo.SelectedPosition != null ? this.MeasurementControlDataInfo.SelectedPosition.ActiveTrace : null);
					this.MeasurementTimelineControl.MeasurementControlDataInfo = this.MeasurementControlDataInfo;
					this.MeasurementTimelineControl.RefreshView();
				}
				else if (TracesView != null && TracesView.IsSelected)
				{
					this.MeasurementControlDataInfo.View = MeasurementDataControlView.Traces;
					// Same fallback as for the timeline, so switching between these two tabs keeps
					// the chosen trace.
					this.MeasurementControlDataInfo.SelectedTrace = this.MeasurementControlDataInfo.SelectedTrace ?? (this.MeasurementControlDataInfo.SelectedPosition != null ? this.MeasurementControlDataInfo.SelectedPosition.ActiveTrace : null);
					this.MeasurementTracesControl.MeasurementControlDataInfo = this.MeasurementControlDataInfo;
					this.MeasurementTracesControl.RefreshView();
				}
			}
		}
		#endregion
	}
}
