/*
 * Lets the user pick a measurement position as a combination of three radio-button groups, or the
 * single Direct choice. The groups are polarization (Horizontal or Vertical), height (Lower,
 * Middle or Upper) and location (Front, Back, Left, Right or Center). Writing SelectedPosition
 * pushes an enum value onto the buttons, while Process_Check goes the other way: it turns the
 * checked buttons into a three-letter code, parses it into NSAFARPositions and raises
 * SelectedPositionChanged. Both paths share the isRaisingChange flag, so a subscriber that writes
 * SelectedPosition during the event does not rewrite the buttons. FinishStatusGetter decides
 * whether the checked location button is highlighted, and the orientation slider switches the
 * canvas between two button layouts.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Elvadex.Common;
using Elvadex.MeasurementLogic.Data;

namespace Elvadex.MeasurementModules.NSA_FAR.Gui
{
    /// <summary>
    /// Interaction logic for NSAMeasurementLayoutPanel.xaml
    /// </summary>
    public partial class NSAMeasurementLayoutPanel : UserControl
    {
        /// <summary>Occurs when the user selects another position.</summary>
        public event DataChangedHandler<NSAFARPositions> SelectedPositionChanged;

        /// <summary>
        /// HighlightBackground is assigned before InitializeComponent so it is already set if
        /// loading the XAML triggers any handler below that reads it.
        /// </summary>
        public NSAMeasurementLayoutPanel()
        {
            HighlightBackground = Brushes.Chartreuse;
            InitializeComponent();
        }
        /// <summary>
        /// Returns and sets the currently selected position.
        /// </summary>
        public NSAFARPositions SelectedPosition
        {
            get => selectedPosition;
            set
            {
                // While SelectedPositionChanged is being raised, the new value is ignored
                // entirely: neither selectedPosition nor the buttons change, and only the
                // highlight refresh below runs with the current position.
                if (!isRaisingChange)
                {
                    // Starts from a neutral state with Direct unchecked and every polarization and
                    // height button enabled, so leaving Direct re-enables them before the case
                    // below checks one button per group.
                    selectedPosition = value;
                    RbDirect.IsChecked = false;
                    RbHorizontal.IsEnabled = true;
                    RbVertical.IsEnabled = true;
                    RbUpper.IsEnabled = true;
                    RbMiddle.IsEnabled = true;
                    RbLower.IsEnabled = true;
                    switch (value)
                    {
                        // Direct has no polarization, height or location, so those groups are
                        // disabled and Center is unchecked to leave no location shown.
                        case NSAFARPositions.Direct:
                            RbHorizontal.IsEnabled = false;
                            RbVertical.IsEnabled = false;
                            RbUpper.IsEnabled = false;
                            RbMiddle.IsEnabled = false;
                            RbLower.IsEnabled = false;
                            RbCenter.IsChecked = false;
                            RbDirect.IsChecked = true;
                            break;
                        // Each remaining case reads the enum name letter by letter: H or V for
                        // polarization, L, M or U for height, then C, F, R, L or B for location.
                        // For example, HLC checks Horizontal, Lower and Center. A value matched by
                        // no case leaves only the reset above applied.
                        case NSAFARPositions.HLC:
                            RbHorizontal.IsChecked = true;
                            RbLower.IsChecked = true;
                            RbCenter.IsChecked = true;
                            break;
                        case NSAFARPositions.HMC:
                            RbHorizontal.IsChecked = true;
                            RbMiddle.IsChecked = true;
                            RbCenter.IsChecked = true;
                            break;
                        case NSAFARPositions.HUC:
                            RbHorizontal.IsChecked = true;
                            RbUpper.IsChecked = true;
                            RbCenter.IsChecked = true;
                            break;
                        case NSAFARPositions.VLC:
                            RbVertical.IsChecked = true;
                            RbLower.IsChecked = true;
                            RbCenter.IsChecked = true;
                            break;
                        case NSAFARPositions.VMC:
                            RbVertical.IsChecked = true;
                            RbMiddle.IsChecked = true;
                            RbCenter.IsChecked = true;
                            break;
                        case NSAFARPositions.VUC:
                            RbVertical.IsChecked = true;
                            RbUpper.IsChecked = true;
                            RbCenter.IsChecked = true;
                            break;
                        case NSAFARPositions.HLF:
                            RbHorizontal.IsChecked = true;
                            RbLower.IsChecked = true;
                            RbFront.IsChecked = true;
                            break;
                        case NSAFARPositions.HMF:
                            RbHorizontal.IsChecked = true;
                            RbMiddle.IsChecked = true;
                            RbFront.IsChecked = true;
                            break;
                        case NSAFARPositions.HUF:
                            RbHorizontal.IsChecked = true;
                            RbUpper.IsChecked = true;
                            RbFront.IsChecked = true;
                            break;
                        case NSAFARPositions.VLF:
                            RbVertical.IsChecked = true;
                            RbLower.IsChecked = true;
                            RbFront.IsChecked = true;
                            break;
                        case NSAFARPositions.VMF:
                            RbVertical.IsChecked = true;
                            RbMiddle.IsChecked = true;
                            RbFront.IsChecked = true;
                            break;
                        case NSAFARPositions.VUF:
                            RbVertical.IsChecked = true;
                            RbUpper.IsChecked = true;
                            RbFront.IsChecked = true;
                            break;
                        case NSAFARPositions.HLR:
                            RbHorizontal.IsChecked = true;
                            RbLower.IsChecked = true;
                            RbRight.IsChecked = true;
                            break;
                        case NSAFARPositions.HMR:
                            RbHorizontal.IsChecked = true;
                            RbMiddle.IsChecked = true;
                            RbRight.IsChecked = true;
                            break;
                        case NSAFARPositions.HUR:
                            RbHorizontal.IsChecked = true;
                            RbUpper.IsChecked = true;
                            RbRight.IsChecked = true;
                            break;
                        case NSAFARPositions.VLR:
                            RbVertical.IsChecked = true;
                            RbLower.IsChecked = true;
                            RbRight.IsChecked = true;
                            break;
                        case NSAFARPositions.VMR:
                            RbVertical.IsChecked = true;
                            RbMiddle.IsChecked = true;
                            RbRight.IsChecked = true;
                            break;
                        case NSAFARPositions.VUR:
                            RbVertical.IsChecked = true;
                            RbUpper.IsChecked = true;
                            RbRight.IsChecked = true;
                            break;
                        case NSAFARPositions.HLL:
                            RbHorizontal.IsChecked = true;
                            RbLower.IsChecked = true;
                            RbLeft.IsChecked = true;
                            break;
                        case NSAFARPositions.HML:
                            RbHorizontal.IsChecked = true;
                            RbMiddle.IsChecked = true;
                            RbLeft.IsChecked = true;
                            break;
                        case NSAFARPositions.HUL:
                            RbHorizontal.IsChecked = true;
                            RbUpper.IsChecked = true;
                            RbLeft.IsChecked = true;
                            break;
                        case NSAFARPositions.VLL:
                            RbVertical.IsChecked = true;
                            RbLower.IsChecked = true;
                            RbLeft.IsChecked = true;
                            break;
                        case NSAFARPositions.VML:
                            RbVertical.IsChecked = true;
                            RbMiddle.IsChecked = true;
                            RbLeft.IsChecked = true;
                            break;
                        case NSAFARPositions.VUL:
                            RbVertical.IsChecked = true;
                            RbUpper.IsChecked = true;
                            RbLeft.IsChecked = true;
                            break;
                        case NSAFARPositions.HLB:
                            RbHorizontal.IsChecked = true;
                            RbLower.IsChecked = true;
                            RbBack.IsChecked = true;
                            break;
                        case NSAFARPositions.HMB:
                            RbHorizontal.IsChecked = true;
                            RbMiddle.IsChecked = true;
                            RbBack.IsChecked = true;
                            break;
                        case NSAFARPositions.HUB:
                            RbHorizontal.IsChecked = true;
                            RbUpper.IsChecked = true;
                            RbBack.IsChecked = true;
                            break;
                        case NSAFARPositions.VLB:
                            RbVertical.IsChecked = true;
                            RbLower.IsChecked = true;
                            RbBack.IsChecked = true;
                            break;
                        case NSAFARPositions.VMB:
                            RbVertical.IsChecked = true;
                            RbMiddle.IsChecked = true;
                            RbBack.IsChecked = true;
                            break;
                        case NSAFARPositions.VUB:
                            RbVertical.IsChecked = true;
                            RbUpper.IsChecked = true;
                            RbBack.IsChecked = true;
                            break;
                    }
                }
                // Refreshes the highlight on every write, including ignored ones; a null
                // FinishStatusGetter or a false result for the current position counts as
                // unfinished.
                if (FinishStatusGetter != null && FinishStatusGetter(selectedPosition))
                {
                    // When finished, the checked button among the location buttons and Direct gets
                    // HighlightBackground, and the unchecked ones get the neutral background.
                    MarkSelection(RbFront);
                    MarkSelection(RbBack);
                    MarkSelection(RbLeft);
                    MarkSelection(RbRight);
                    MarkSelection(RbCenter);
                    MarkSelection(RbDirect);
                }
                else
                {
                    // RbTAntenna's background serves as the neutral colour, so an unfinished
                    // position shows no highlight on any location button or on Direct.
                    RbFront.Background = RbTAntenna.Background;
                    RbBack.Background = RbTAntenna.Background;
                    RbLeft.Background = RbTAntenna.Background;
                    RbRight.Background = RbTAntenna.Background;
                    RbCenter.Background = RbTAntenna.Background;
                    RbDirect.Background = RbTAntenna.Background;
                }
            }
        }
        /// <summary>
        /// Brush for the checked location button of a finished position; set in the constructor.
        /// </summary>
        private Brush HighlightBackground;

        /// <summary>
        /// Requires IsChecked to hold a value, because reading Value of a null bool? throws
        /// InvalidOperationException.
        /// </summary>
        private void MarkSelection(RadioButton button)
        {
            button.Background = button.IsChecked.Value ? HighlightBackground : RbTAntenna.Background;
        }

        /// <summary>
        /// Translates the current radio-button state into a position after a button event and
        /// announces it. Returns without raising anything when the sender is not a RadioButton or
        /// when a group has no checked button.
        /// </summary>
        private void Process_Check(object sender, RoutedEventArgs e)
        {
            RadioButton button = sender as RadioButton;
            if (button == null)
                return;

            // Direct is chosen only when the event comes from RbDirect itself; a check on any
            // other button falls through to the letter path even while RbDirect is still checked.
            if ((RbDirect.IsChecked == true) && button == RbDirect)
            {
                SelectedPosition = NSAFARPositions.Direct;
            }
            else
            {
                // Undoes the disabling applied by a previous Direct selection.
                RbHorizontal.IsEnabled = true;
                RbVertical.IsEnabled = true;
                RbUpper.IsEnabled = true;
                RbMiddle.IsEnabled = true;
                RbLower.IsEnabled = true;

                // Builds the code in enum-name order, with at most one letter per group; Vertical,
                // Middle and Front, for example, give VMF.
                string buttonsNames = "";
                if ((RbHorizontal.IsChecked == true))
                    buttonsNames = buttonsNames + "H";
                else if ((RbVertical.IsChecked == true))
                    buttonsNames = buttonsNames + "V";

                if ((RbLower.IsChecked == true))
                    buttonsNames = buttonsNames + "L";
                else if ((RbMiddle.IsChecked == true))
                    buttonsNames = buttonsNames + "M";
                else if ((RbUpper.IsChecked == true))
                    buttonsNames = buttonsNames + "U";

                // If several location buttons were checked, the first in this order wins. Lower
                // and Left both add L but in different positions, so HLL means Horizontal, Lower,
                // Left.
                if ((RbRight.IsChecked == true))
                    buttonsNames = buttonsNames + "R";
                else if ((RbBack.IsChecked == true))
                    buttonsNames = buttonsNames + "B";
                else if ((RbCenter.IsChecked == true))
                    buttonsNames = buttonsNames + "C";
                else if ((RbFront.IsChecked == true))
                    buttonsNames = buttonsNames + "F";
                else if ((RbLeft.IsChecked == true))
                    buttonsNames = buttonsNames + "L";

                // HLB's name has three letters, so a shorter code means some group had nothing
                // checked, and no position is set or announced.
                if (buttonsNames.Length < NSAFARPositions.HLB.ToString().Length)
                    return;
                // Each of the 2 x 3 x 5 codes this can build names a member that also appears in
                // the setter's switch, so the parse succeeds; the setter then syncs the buttons
                // and the highlight.
                SelectedPosition = (NSAFARPositions)System.Enum.Parse(typeof(NSAFARPositions), buttonsNames);
            }
            // isRaisingChange stays true while subscribers run so their writes to SelectedPosition
            // are ignored, and the finally block clears it even if a handler throws.
            if (SelectedPositionChanged != null)
            {
                try
                {
                    isRaisingChange = true;
                    SelectedPositionChanged(selectedPosition);
                }
                finally {  isRaisingChange = false; }
            }
        }
        /// <summary>Returns and sets the predicate of the property <c><see cref="FinishStatusGetter"/></c>.</summary>
        public System.Predicate<NSAFARPositions> FinishStatusGetter { get => finishStatusGetter; set => finishStatusGetter = value; }
        /// <summary>
        /// Backing field; while it is null, no position is treated as finished.
        /// </summary>
        private System.Predicate<NSAFARPositions> finishStatusGetter;

        /// <summary>
        /// Last accepted position; changed only by the SelectedPosition setter when no event raise
        /// is in progress.
        /// </summary>
        private NSAFARPositions selectedPosition;

        /// <summary>
        /// True only while SelectedPositionChanged handlers run.
        /// </summary>
        private bool isRaisingChange;

        /// <summary>
        /// Moves elements between two fixed canvas layouts, one when the slider sits at its Minimum
        /// and the other at its Maximum. Intermediate values leave everything where it is.
        /// </summary>
        private void SlOrientation_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (SlOrientation.Value == SlOrientation.Minimum)
            {
                Canvas.SetLeft(SElipse, 10);
                // NaN clears the explicit Left of the two lines, returning them to Canvas's unset
                // value for that property.
                Canvas.SetLeft(SLineH, double.NaN);
                Canvas.SetLeft(SLineV, double.NaN);
                Canvas.SetLeft(RbDirect, 149);
                Canvas.SetLeft(RbCenter, 58);
                Canvas.SetLeft(RbFront, 112);
                Canvas.SetLeft(RbLeft, 58);
                Canvas.SetLeft(RbRight, 58);
                // Left and Right swap their Top values (149 and 40) between the two layouts, and
                // the polarization and height column moves from Left 149 to 40.
                Canvas.SetTop(RbLeft, 149);
                Canvas.SetTop(RbRight, 40);
                Canvas.SetLeft(RbBack, 4);
                Canvas.SetLeft(RbUpper, 149);
                Canvas.SetLeft(RbMiddle, 149);
                Canvas.SetLeft(RbLower, 149);
                Canvas.SetLeft(RbHorizontal, 149);
                Canvas.SetLeft(RbVertical, 149);
                Canvas.SetLeft(RbTAntenna,220);
                // Returning here means that if Minimum equals Maximum, only this layout is
                // applied.
                return;
            }
            if (SlOrientation.Value == SlOrientation.Maximum)
            {
                // Every element moved in the Minimum layout gets a new coordinate here as well, so
                // switching back and forth restores each layout exactly.
                Canvas.SetLeft(SElipse, 123);
                Canvas.SetLeft(SLineH, 13);
                Canvas.SetLeft(SLineV, 114);
                Canvas.SetLeft(RbDirect, 40);
                Canvas.SetLeft(RbCenter, 172);
                Canvas.SetLeft(RbFront, 117);
                Canvas.SetLeft(RbLeft, 172);
                Canvas.SetLeft(RbRight, 172);
                Canvas.SetTop(RbLeft, 40);
                Canvas.SetTop(RbRight, 149);
                Canvas.SetLeft(RbBack, 225);
                Canvas.SetLeft(RbUpper, 40);
                Canvas.SetLeft(RbMiddle, 40);
                Canvas.SetLeft(RbLower, 40);
                Canvas.SetLeft(RbHorizontal, 40);
                Canvas.SetLeft(RbVertical,40);
                Canvas.SetLeft(RbTAntenna, 12);
            }

        }
    }
}
