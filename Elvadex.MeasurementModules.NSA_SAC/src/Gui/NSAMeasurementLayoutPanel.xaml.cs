/*
 * A WPF user control that maps a measurement position to and from radio buttons for polarization
 * (horizontal or vertical), height (lower or upper) and location (center, front, back, left,
 * right), plus a separate direct option. Setting SelectedPosition checks the matching buttons and
 * recolors them through FinishStatusGetter. A button click rebuilds the position name from the
 * checked buttons, parses it into the enum, and raises SelectedPositionChanged. While that event
 * runs, a flag stops handlers from writing SelectedPosition back into the buttons. The orientation
 * slider switches the buttons between two fixed canvas layouts.
 */
namespace Elvadex.MeasurementModules.NSA_SAC.Gui
{
    using Elvadex.Common;
    using Elvadex.MeasurementLogic.Data;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

	/// <summary>
	/// Interaction logic for NSAMeasurementLayoutPanel.xaml
	/// </summary>
	public partial class NSAMeasurementLayoutPanel : UserControl
	{
		#region Fields

		/// <summary>
		/// Brush given to checked location buttons when FinishStatusGetter returns true for the
		/// stored position.
		/// </summary>
		private Brush normalButtonBackGround = Brushes.Chartreuse;
		/// <summary>
		/// True only while SelectedPositionChanged is raised from a click; the setter then neither
		/// stores the value nor touches the buttons.
		/// </summary>
		private bool isCalledWithinSlSelChanged;

		#endregion

		#region Events 

		/// <summary>
		/// Raised with the resulting position after a button click; setting SelectedPosition from
		/// code does not raise it.
		/// </summary>
		public event DataChangedHandler<NSASACPositions> SelectedPositionChanged;

		#endregion Events

		#region Constructors 

		public NSAMeasurementLayoutPanel()
		{
			InitializeComponent();
		}

		#endregion Constructors

		#region Properties 

		private NSASACPositions selectedPosition;
		public NSASACPositions SelectedPosition
		{
			get	{return selectedPosition;}
			set
			{
				// During a click-driven event, a handler's write changes neither the stored
				// position nor the check states; only the background refresh below runs.
				if (!isCalledWithinSlSelChanged)
				{
					selectedPosition = value;
					// Direct is cleared and the polarization and height buttons re-enabled first,
					// so any non-Direct value restores them; only the Direct case disables them
					// again.
					RbDirect.IsChecked = false;
					RbHorizontal.IsEnabled = RbVertical.IsEnabled = true;
					RbUpper.IsEnabled = RbLower.IsEnabled = true;
					switch(value)
					{
						case NSASACPositions.Direct:
							RbHorizontal.IsEnabled = RbVertical.IsEnabled = false;
							RbUpper.IsEnabled = RbLower.IsEnabled = false;
							RbCenter.IsChecked = false;
							RbDirect.IsChecked = true;
							break;
						case NSASACPositions.HLC:
							// Enum names read as polarization, height, location letters: HLC
							// checks Horizontal, Lower and Center.
							CheckButtons(RbHorizontal, RbLower, RbCenter);
							break;
						case NSASACPositions.HUC:
							CheckButtons(RbHorizontal, RbUpper, RbCenter);
							break;
						case NSASACPositions.VLC:
							CheckButtons(RbVertical, RbLower, RbCenter);
							break;
						case NSASACPositions.VUC:
							CheckButtons(RbVertical, RbUpper, RbCenter);
							break;
						case NSASACPositions.HLF:
							CheckButtons(RbHorizontal, RbLower, RbFront);
							break;
						case NSASACPositions.HUF:
							CheckButtons(RbHorizontal, RbUpper, RbFront);
							break;
						case NSASACPositions.VLF:
							CheckButtons(RbVertical, RbLower, RbFront);
							break;
						case NSASACPositions.VUF:
							CheckButtons(RbVertical, RbUpper, RbFront);
							break;
						case NSASACPositions.HLR:
							CheckButtons(RbHorizontal, RbLower, RbRight);
							break;
						case NSASACPositions.HUR:
							CheckButtons(RbHorizontal, RbUpper, RbRight);
							break;
						case NSASACPositions.VLR:
							CheckButtons(RbVertical, RbLower, RbRight);
							break;
						case NSASACPositions.VUR:
							CheckButtons(RbVertical, RbUpper, RbRight);
							break;
						case NSASACPositions.HLL:
							CheckButtons(RbHorizontal, RbLower, RbLeft);
							break;
						case NSASACPositions.HUL:
							CheckButtons(RbHorizontal, RbUpper, RbLeft);
							break;
						case NSASACPositions.VLL:
							CheckButtons(RbVertical, RbLower, RbLeft);
							break;
						case NSASACPositions.VUL:
							CheckButtons(RbVertical, RbUpper, RbLeft);
							break;
						case NSASACPositions.HLB:
							CheckButtons(RbHorizontal, RbLower, RbBack);
							break;
						case NSASACPositions.HUB:
							CheckButtons(RbHorizontal, RbUpper, RbBack);
							break;
						case NSASACPositions.VLB:
							CheckButtons(RbVertical, RbLower, RbBack);
							break;
						case NSASACPositions.VUB:
							CheckButtons(RbVertical, RbUpper, RbBack);
							break;
					}
				}
				// Tests the stored field, which differs from value while the flag is set; with no
				// getter or a false result every location button takes the RbTAntenna background.
				if (FinishStatusGetter != null && FinishStatusGetter(selectedPosition))
				{
					UpdateButtonBackground(RbFront);
					UpdateButtonBackground(RbBack);
					UpdateButtonBackground(RbLeft);
					UpdateButtonBackground(RbRight);
					UpdateButtonBackground(RbCenter);
					UpdateButtonBackground(RbDirect);
				}
				else
				{
					RbFront.Background = RbBack.Background = RbLeft.Background = RbRight.Background = RbCenter.Background = RbDirect.Background = RbTAntenna.Background;
				}
			}
		}

        void CheckButtons(RadioButton polarization, RadioButton height, RadioButton position)
        {
            polarization.IsChecked = true;
            height.IsChecked = true;
            position.IsChecked = true;
        }

        void UpdateButtonBackground(RadioButton rbControl)
        {
            // Requires IsChecked to hold a value, since .Value is read directly.
            rbControl.Background = rbControl.IsChecked.Value ? normalButtonBackGround : RbTAntenna.Background;
        }


		/// <summary>
		/// Optional; while null no button is highlighted.
		/// </summary>
		public Predicate<NSASACPositions> FinishStatusGetter { get; set; }

		#endregion Properties

		#region Methods

		#region Private Methods

		private void RbPositionSelected_Event(object sender, RoutedEventArgs e)
		{
			RadioButton selectedRB = sender as RadioButton;
			if (selectedRB == null)
				return;
			#region Determine the position of slider
			// Direct is chosen only when Direct itself was clicked and is checked; any other click
			// rebuilds the name from the three groups.
			if (RbDirect.IsChecked == true && selectedRB == RbDirect)
				SelectedPosition = NSASACPositions.Direct;
			else
			{
				RbHorizontal.IsEnabled = RbVertical.IsEnabled = true;
				RbUpper.IsEnabled = RbLower.IsEnabled = true;

				// Example: Vertical, Upper and Front checked gives "VUF"; Left and Lower both add
				// "L" but in different slots, as in "HLL".
				string selPos = "";
				if (RbHorizontal.IsChecked == true)
					selPos += "H";
				else if (RbVertical.IsChecked == true)
					selPos += "V";
				if (RbLower.IsChecked == true)
					selPos += "L";
				else if (RbUpper.IsChecked == true)
					selPos += "U";
				if (RbRight.IsChecked == true)
					selPos += "R";
				else if (RbBack.IsChecked == true)
					selPos += "B";
				else if (RbCenter.IsChecked == true)
					selPos += "C";
				else if (RbFront.IsChecked == true)
					selPos += "F";
				else if (RbLeft.IsChecked == true)
					selPos += "L";

				// Fewer than three letters means a group has nothing checked yet; the method
				// returns without raising the event.
				if (selPos.Length < NSASACPositions.HLB.ToString().Length)
					return;
				// Runs with the flag still false, so the setter rechecks buttons; every
				// three-letter combination built above names a member used in the setter's switch.
				SelectedPosition = (NSASACPositions)Enum.Parse(typeof(NSASACPositions), selPos);
			}
			#endregion
			#region try
			try
			{
				// The finally block clears the flag even if a handler throws, so later writes to
				// SelectedPosition update the buttons again; the event is raised for Direct too.
				isCalledWithinSlSelChanged = true;
				if (SelectedPositionChanged != null)
					SelectedPositionChanged(selectedPosition);
			}
			finally
			{
				isCalledWithinSlSelChanged = false;
			}
			#endregion try
		}

		private void SlOrientation_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{

			#region set horizontal
			// Compared for exact equality, so slider values between Minimum and Maximum leave the
			// layout unchanged.
			if (SlOrientation.Value == SlOrientation.Minimum)
			{
				Canvas.SetLeft(SElipse, 10);
				// NaN clears the left offsets the vertical layout gives the two lines.
				Canvas.SetLeft(SLineH, double.NaN);
				Canvas.SetLeft(SLineV, double.NaN);

				Canvas.SetLeft(RbDirect, 149);
				Canvas.SetLeft(RbCenter, 58);
				Canvas.SetLeft(RbFront, 112);

				Canvas.SetLeft(RbLeft, 58);
				Canvas.SetTop(RbLeft, 149);
				Canvas.SetLeft(RbRight, 58);
				Canvas.SetTop(RbRight, 40);

				Canvas.SetLeft(RbBack, 4);

				Canvas.SetLeft(RbUpper, 149);
				Canvas.SetLeft(RbLower, 149);

				Canvas.SetLeft(RbHorizontal, 149);
				Canvas.SetLeft(RbVertical, 149);

				Canvas.SetLeft(RbTAntenna, 220);
				return;
			}
			#endregion
			#region set vertical
			if (SlOrientation.Value == SlOrientation.Maximum)
			{
				#region v3.0
				// Offsets are written relative to the horizontal layout: Direct moves from 149 to
				// 149-109 = 40, and RbLeft and RbRight swap tops (40 and 149).
				Canvas.SetLeft(SElipse, 123);

				Canvas.SetLeft(SLineH, 13);
				Canvas.SetLeft(SLineV, 114);

				Canvas.SetLeft(RbDirect, 149-109);
				Canvas.SetLeft(RbCenter, 58 + 114);
				Canvas.SetLeft(RbFront, 112 + 5);

				Canvas.SetLeft(RbLeft, 58 + 114);
				Canvas.SetTop(RbLeft, 149-109);
				Canvas.SetLeft(RbRight, 58 + 114);
				Canvas.SetTop(RbRight, 149);

				Canvas.SetLeft(RbBack, 4 + 221);

				Canvas.SetLeft(RbUpper, 149-109);
				Canvas.SetLeft(RbLower, 149-109);

				Canvas.SetLeft(RbHorizontal, 149-109);
				Canvas.SetLeft(RbVertical, 149-109);

				Canvas.SetLeft(RbTAntenna, 220-208);
				#endregion
			}
			#endregion
		}
		#endregion Methods
        #endregion
    }
}
