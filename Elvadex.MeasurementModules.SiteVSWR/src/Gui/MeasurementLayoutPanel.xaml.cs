/*
 * Maps between a SiteVSWRPositions value and three groups of radio buttons: polarisation
 * (horizontal/vertical), height (lower/upper) and location (left, center, right, front). Setting
 * SelectedPosition checks the matching buttons and recolours the location buttons. A user click
 * goes through OnPositionChanged, which builds a position code from the checked buttons, parses it
 * into the enum, assigns SelectedPosition and raises SelectedPositionChanged. FinishStatusGetter
 * decides whether the current position gets the highlight brush, and OnSlValueChanged mirrors the
 * drawing when the orientation slider reaches either end.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Elvadex.MeasurementLogic.Data;
using Elvadex.Common;
namespace Elvadex.MeasurementModules.SiteVSWR.Gui
{
	public partial class MeasurementLayoutPanel
	{
		/// <summary>
		/// True only while SelectedPositionChanged handlers run; while set, the setter leaves the
		/// selection and the checked buttons unchanged.
		/// </summary>
		private bool m_ignore_status;
		private SiteVSWRPositions m_selected;
		/// <summary>
		/// Brush for the checked location button when the position counts as finished.
		/// </summary>
		private Brush background_v;
		public MeasurementLayoutPanel()
		{
			InitializeComponent();
			background_v = (Brush)(Brushes.Chartreuse);
		}
		public SiteVSWRPositions SelectedPosition
		{
			get 
			{
				return m_selected;
			}
			set
			{
				if (!m_ignore_status)
				{
					m_selected = value;
					// The location buttons are re-enabled first; only the upper-front branch below
					// disables them again.
					RbLeft.IsEnabled = true;
					RbRight.IsEnabled = true;
					RbCenter.IsEnabled = true;
					if (value == SiteVSWRPositions.VLC)
					{
						RbVertical.IsChecked = true;
						RbLower.IsChecked = true;
						RbCenter.IsChecked = true;
					}
					else if (value == SiteVSWRPositions.HLC)
					{
						RbHorizontal.IsChecked = true;
						RbLower.IsChecked = true;
						RbCenter.IsChecked = true;
					}
					else if (value == SiteVSWRPositions.HUF || value == SiteVSWRPositions.VUF)
					{
						// Upper positions are only offered at the front, so left, right and center
						// are disabled and front is checked.
						RbLeft.IsEnabled = false;
						RbRight.IsEnabled = false;
						RbCenter.IsEnabled = false;
						RbFront.IsChecked = true;
						RbVertical.IsChecked = value == SiteVSWRPositions.VUF;
						RbHorizontal.IsChecked = value == SiteVSWRPositions.HUF;
						RbUpper.IsChecked = true;
					}
					else if (value == SiteVSWRPositions.VLL)
					{
						RbVertical.IsChecked = true;
						RbLower.IsChecked = true;
						RbLeft.IsChecked = true;
					}
					else if (value == SiteVSWRPositions.HLR)
					{
						RbHorizontal.IsChecked = true;
						RbLower.IsChecked = true;
						RbRight.IsChecked = true;
					}
					else if (value == SiteVSWRPositions.HLL)
					{
						RbHorizontal.IsChecked = true;
						RbLower.IsChecked = true;
						RbLeft.IsChecked = true;
					}
					else if (value == SiteVSWRPositions.VLR)
					{
						RbVertical.IsChecked = true;
						RbLower.IsChecked = true;
						RbRight.IsChecked = true;
					}
					else if (value == SiteVSWRPositions.HLF)
					{
						RbHorizontal.IsChecked = true;
						RbLower.IsChecked = true;
						RbFront.IsChecked = true;
					}
					else if (value == SiteVSWRPositions.VLF)
					{
						RbVertical.IsChecked = true;
						RbLower.IsChecked = true;
						RbFront.IsChecked = true;
					}
				}
				// This colour pass also runs while m_ignore_status is set, so a handler that
				// assigns SelectedPosition still refreshes the highlight. If the predicate is null
				// it counts as not finished.
				if (FinishStatusGetter != null && FinishStatusGetter(m_selected))
				{
					// When finished, the checked location button gets background_v and the other
					// three get the antenna button's background.
					SetButtonColour_2(RbFront);
					SetButtonColour_2(RbLeft);
					SetButtonColour_2(RbRight);
					SetButtonColour_2(RbCenter);
				}
				else
				{
					SetButtonColour(RbFront, (Brush)RbTAntenna.Background);
					SetButtonColour(RbLeft, (Brush)RbTAntenna.Background);
					SetButtonColour(RbRight, (Brush)RbTAntenna.Background);
					SetButtonColour(RbCenter, (Brush)RbTAntenna.Background);
				}
			}
		}
		private void SetButtonColour(RadioButton o, System.Windows.Media.Brush colour)
		{
			o.Background = colour;
		}
		private void SetButtonColour_2(RadioButton o)
		{
			SetButtonColour(o, o.IsChecked.Value ? background_v : (Brush)(RbTAntenna.Background));
		}
		public Predicate<SiteVSWRPositions> FinishStatusGetter
		{
			get;
			set;
		}
		public event DataChangedHandler<SiteVSWRPositions> SelectedPositionChanged;
		private void OnPositionChanged(object sender, RoutedEventArgs e)
		{
			var button = sender as RadioButton;
			if (button == null)
				return;
			// Only a click on the upper button itself forces front and disables the other
			// locations; any other click re-enables them.
			bool upper_v = RbUpper.IsChecked == true && button == RbUpper;
			if (upper_v)
				RbFront.IsChecked = true;
			RbLeft.IsEnabled = !upper_v;
			RbRight.IsEnabled = !upper_v;
			RbCenter.IsEnabled = !upper_v;
			// One letter per group, in the order polarisation, height, location, so horizontal +
			// lower + right gives "HLR", the enum member name. Left and lower both add "L"; their
			// place in the code keeps them apart.
			string value = "";
			if (RbHorizontal.IsChecked == true)
			{
				value += "H";
			}
			else if (RbVertical.IsChecked == true)
			{
				value += "V";
			}
			if (RbLower.IsChecked == true)
			{
				value += "L";
			}
			else if (RbUpper.IsChecked == true)
			{
				value += "U";
			}
			if (RbRight.IsChecked == true)
			{
				value += "R";
			}
			else if (RbCenter.IsChecked == true)
			{
				value += "C";
			}
			else if (RbFront.IsChecked == true)
			{
				value += "F";
			}
			else if (RbLeft.IsChecked == true)
			{
				value += "L";
			}
			// The length of "HUF" (three letters) is the threshold, so nothing is parsed until
			// each group has a checked button.
			if (value.Length >= ((SiteVSWRPositions.HUF).ToString()).Length)
			{
				// Assigning through the property updates the buttons and colours before the event
				// is raised.
				SelectedPosition = (SiteVSWRPositions)(Enum.Parse(typeof(SiteVSWRPositions), value));
				if (SelectedPositionChanged != null)
				{
					try
					{
						// Handlers see m_selected already updated; the flag is cleared in finally
						// even if a handler throws.
						m_ignore_status = true;
						SelectedPositionChanged(m_selected);
					}
					finally
					{
						m_ignore_status = false;
					}
				}
			}
		}
		private void OnSlValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// Only the exact minimum or maximum moves elements; values in between leave the layout
			// as it is. The maximum layout mirrors the minimum: the antenna moves from the right
			// side to the left, and the tops of the left and right buttons are swapped.
			if (SlOrientation.Value == SlOrientation.Minimum)
			{
				SElipse.SetValue(Canvas.LeftProperty, 10.0);
				// NaN leaves Canvas.Left unset for both lines in this layout.
				SLineH.SetValue(Canvas.LeftProperty, double.NaN);
				SLineV.SetValue(Canvas.LeftProperty, double.NaN);
				RbCenter.SetValue(Canvas.LeftProperty, 58.0);
				RbFront.SetValue(Canvas.LeftProperty, 112.0);
				RbLeft.SetValue(Canvas.LeftProperty, 58.0);
				RbRight.SetValue(Canvas.LeftProperty, 58.0);
				RbLeft.SetValue(Canvas.TopProperty, 149.0);
				RbRight.SetValue(Canvas.TopProperty, 40.0);
				RbUpper.SetValue(Canvas.LeftProperty, 149.0);
				RbLower.SetValue(Canvas.LeftProperty, 149.0);
				RbHorizontal.SetValue(Canvas.LeftProperty, 149.0);
				RbVertical.SetValue(Canvas.LeftProperty, 149.0);
				RbTAntenna.SetValue(Canvas.LeftProperty, 220.0);
			}
			else if (SlOrientation.Value == SlOrientation.Maximum)
			{
				SElipse.SetValue(Canvas.LeftProperty, 123.0);
				SLineH.SetValue(Canvas.LeftProperty, 13.0);
				SLineV.SetValue(Canvas.LeftProperty, 114.0);
				RbCenter.SetValue(Canvas.LeftProperty, 172.0);
				RbFront.SetValue(Canvas.LeftProperty, 117.0);
				RbLeft.SetValue(Canvas.LeftProperty, 172.0);
				RbRight.SetValue(Canvas.LeftProperty, 172.0);
				RbLeft.SetValue(Canvas.TopProperty, 40.0);
				RbRight.SetValue(Canvas.TopProperty, 149.0);
				RbUpper.SetValue(Canvas.LeftProperty, 40.0);
				RbLower.SetValue(Canvas.LeftProperty, 40.0);
				RbHorizontal.SetValue(Canvas.LeftProperty, 40.0);
				RbVertical.SetValue(Canvas.LeftProperty, 40.0);
				RbTAntenna.SetValue(Canvas.LeftProperty, 12.0);
			}
		}
	}
}
