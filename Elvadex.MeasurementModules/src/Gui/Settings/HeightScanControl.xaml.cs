/*
 * Binds a HeightScan's movement type, start, step, stop and polarisation to labelled child inputs
 * and shows only the range inputs that apply to the chosen movement. The constructor wires the
 * movement list's selection handler once, and the Parameter setter then fills every input from the
 * given scan, disabling all of them while the scan is locked.
 */
using System;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Parameters;
using DistanceRange = Elvadex.Hardware.Drivers.Parameter.DistanceRange;

namespace Elvadex.MeasurementModules.Gui.Settings
{
	/// <summary>
	///     Defines a settings control for a HS Scan
	/// </summary>
	public partial class HeightScanControl : UserControl, IComponentConnector
	{
		private HeightScan _parameter;


		public HeightScanControl()
		{
			InitializeComponent();

			Movement.InputControl.IsEditable = false;
			// The selected index is used as a position in HeightScanType's declared names, so the
			// list's items must follow that order.
			Movement.InputControl.SelectionChanged += delegate(object o, SelectionChangedEventArgs x)
			{
				// -1 means nothing is selected; indexing the name array with it would throw.
				if (Movement.InputControl.SelectedIndex == -1)
				{
					return;
				}

				// For example, Continuous shows Start and Stop but hides Step, Discrete shows all
				// three, and None hides all three; any other name leaves visibility unchanged.
				if (Enum.GetNames(typeof(HeightScanType))[Movement.InputControl.SelectedIndex] ==
					HeightScanType.Continuous.ToString())
				{
					Start.Visibility = Visibility.Visible;
					Step.Visibility = Visibility.Collapsed;
					Stop.Visibility = Visibility.Visible;
				}
				else if (Enum.GetNames(typeof(HeightScanType))[Movement.InputControl.SelectedIndex] ==
						 HeightScanType.Discrete.ToString())
				{
					Start.Visibility = Visibility.Visible;
					Step.Visibility = Visibility.Visible;
					Stop.Visibility = Visibility.Visible;
				}
				else if (Enum.GetNames(typeof(HeightScanType))[Movement.InputControl.SelectedIndex] ==
						 HeightScanType.None.ToString())
				{
					Start.Visibility = Visibility.Collapsed;
					Step.Visibility = Visibility.Collapsed;
					Stop.Visibility = Visibility.Collapsed;
				}
			};
		}

		public string Title
		{
			get => TitleControl.Text;
			set => TitleControl.Text = value;
		}

		public bool IsPolarisationVisible
		{
			get => Polarization.Visibility == Visibility.Visible;
			set => Polarization.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
		}

		public HeightScan Parameter
		{
			get => _parameter;
			set
			{
				// A null value leaves the inputs showing the previous scan's values while the
				// stored parameter becomes null.
				if (null != value)
				{
					Movement.Label = "Movement";
					Movement.Parameter = value.ScanType;
					Movement.IsEnabled = !value.IsLocked;

					Start.Label = "Start";
					// Start and Stop are read through the RangeParameter<DistanceRange> view of
					// the scan.
					Start.Parameter = ((RangeParameter<DistanceRange>)value).Start;
					Start.IsEnabled = !value.IsLocked;

					Step.Label = "Step";
					Step.Parameter = value.Step;
					Step.IsEnabled = !value.IsLocked;

					Stop.Label = "Stop";
					Stop.Parameter = ((RangeParameter<DistanceRange>)value).Stop;
					Stop.IsEnabled = !value.IsLocked;

					Polarization.Label = "Polarization";
					Polarization.Parameter = value.Polarization;
					Polarization.IsEnabled = !value.IsLocked;
					Polarization.IsEditable = false;
				}

				_parameter = value;
			}
		}
	}
}
