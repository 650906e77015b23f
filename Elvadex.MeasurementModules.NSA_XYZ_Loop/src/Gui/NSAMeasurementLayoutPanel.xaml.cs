/*
 * A WPF panel for picking one measurement position with radio buttons: side buttons (front, back,
 * left, right, center), axis buttons (X, Y, Z) and a separate Direct choice that disables the
 * axes. A click turns the checked side and axis into a position name, parses it into
 * NSAXYZLoopPositions, assigns it through SelectedPosition and raises SelectedPositionChanged.
 * Assigning SelectedPosition from outside checks the matching buttons. The isChanging flag stops
 * handlers of that event from re-driving the buttons. A caller-supplied FinishStatusGetter decides
 * whether checked buttons are highlighted, and a slider switches the canvas between two fixed
 * arrangements.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


using Elvadex.MeasurementLogic.Data;

namespace Elvadex.MeasurementModules.NSA_XYZ_Loop.Gui
{
    public partial class NSAMeasurementLayoutPanel : UserControl
    {
        /// <summary>
        /// Highlight for checked buttons when the position is finished; the constructor sets it to
        /// Chartreuse.
        /// </summary>
        Brush brushDefault;
        public event Elvadex.Common.DataChangedHandler<NSAXYZLoopPositions> SelectedPositionChanged;
        /// <summary>
        /// True only while SelectedPositionChanged is being raised; the setter then leaves
        /// selectedPosition and the radio buttons untouched.
        /// </summary>
        bool isChanging = false;
        NSAXYZLoopPositions selectedPosition;
        public NSAXYZLoopPositions SelectedPosition
        {
            get { return selectedPosition; }
            set
            {
                // Skipped during the event, so a handler that writes the position back does not
                // re-check buttons mid-click; the finish marking below still runs on the stored
                // position.
                if (!isChanging)
                {
                    selectedPosition = value;
                    //do uncheck first
                    RbDirect.IsChecked = false;
                    // Axes are re-enabled on every assignment, because only the Direct case
                    // disables them again.
                    RbX.IsEnabled = true;
                    RbY.IsEnabled = true;
                    RbZ.IsEnabled = true;
                    // Each positional value checks one axis button and one side button. The name
                    // is the side letter followed by the axis letter, so RY checks RbY and
                    // RbRight. Values not listed leave the buttons as they were.
                    switch (value)
                    {
                        case NSAXYZLoopPositions.Direct:
                            RbX.IsEnabled = false;
                            RbY.IsEnabled = false;
                            RbZ.IsEnabled = false;
                            RbCenter.IsChecked = false;
                            RbDirect.IsChecked = true;
                            break;
                        case NSAXYZLoopPositions.CX:
                            RbX.IsChecked = true;
                            RbCenter.IsChecked = true;
                            break;
                        case NSAXYZLoopPositions.CY:
                            RbY.IsChecked = true;
                            RbCenter.IsChecked = true;
                            break;
                        case NSAXYZLoopPositions.CZ:
                            RbZ.IsChecked = true;
                            RbCenter.IsChecked = true;
                            break;
                        case NSAXYZLoopPositions.FX:
                            RbX.IsChecked = true;
                            RbFront.IsChecked = true;
                            break;
                        case NSAXYZLoopPositions.FY:
                            RbY.IsChecked = true;
                            RbFront.IsChecked = true;
                            break;
                        case NSAXYZLoopPositions.FZ:
                            RbZ.IsChecked = true;
                            RbFront.IsChecked = true;
                            break;
                        case NSAXYZLoopPositions.RX:
                            RbX.IsChecked = true;
                            RbRight.IsChecked = true;
                            break;
                        case NSAXYZLoopPositions.RY:
                            RbY.IsChecked = true;
                            RbRight.IsChecked = true;
                            break;
                        case NSAXYZLoopPositions.RZ:
                            RbZ.IsChecked = true;
                            RbRight.IsChecked = true;
                            break;
                        case NSAXYZLoopPositions.LX:
                            RbX.IsChecked = true;
                            RbLeft.IsChecked = true;
                            break;
                        case NSAXYZLoopPositions.LY:
                            RbY.IsChecked = true;
                            RbLeft.IsChecked = true;
                            break;
                        case NSAXYZLoopPositions.LZ:
                            RbZ.IsChecked = true;
                            RbLeft.IsChecked = true;
                            break;
                        case NSAXYZLoopPositions.BX:
                            RbX.IsChecked = true;
                            RbBack.IsChecked = true;
                            break;
                        case NSAXYZLoopPositions.BY:
                            RbY.IsChecked = true;
                            RbBack.IsChecked = true;
                            break;
                        case NSAXYZLoopPositions.BZ:
                            RbZ.IsChecked = true;
                            RbBack.IsChecked = true;
                            break;
                        default:
                            break;
                    }
                }
                // With no FinishStatusGetter, or when it reports the position unfinished, every
                // side button and Direct go back to RbTAntenna's background.
                if (this.FinishStatusGetter != null && FinishStatusGetter(selectedPosition))
                {
                    SetButtonMarked(RbFront);
                    SetButtonMarked(RbBack);
                    SetButtonMarked(RbLeft);
                    SetButtonMarked(RbRight);
                    SetButtonMarked(RbCenter);
                    SetButtonMarked(RbDirect);
                }
                else
                {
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
        /// A checked button gets brushDefault, and an unchecked one gets RbTAntenna's background,
        /// so only the current choice stands out.
        /// </summary>
        void SetButtonMarked(RadioButton o)
        {

            o.Background = ((bool)o.IsChecked) ? brushDefault : RbTAntenna.Background;
        }

        /// <summary>
        /// Predicate telling whether the measurement at a position is finished; it is consulted on
        /// every SelectedPosition assignment.
        /// </summary>
        public Predicate<NSAXYZLoopPositions> FinishStatusGetter { get; set; }
        /// <summary>
        /// Click handler for the radio buttons: it reads back which side and axis are checked and
        /// turns them into a position.
        /// </summary>
        void buttonClick(object o, RoutedEventArgs e)
        {
            var rb = o as RadioButton;
            if (rb == null) return;
            if (RbDirect.IsChecked == true && rb == RbDirect)
            {
                SelectedPosition = NSAXYZLoopPositions.Direct;
            }
            else
            {
                RbX.IsEnabled = true;
                RbY.IsEnabled = true;
                RbZ.IsEnabled = true;
                string name = "";
                // Side letter first, with priority R, B, C, F, L if several are checked; then the
                // axis letter, with priority Z, Y, X.
                if (RbRight.IsChecked == true)
                    name += "R";
                else if (RbBack.IsChecked == true)
                    name += "B";
                else if (RbCenter.IsChecked == true)
                    name += "C";
                else if (RbFront.IsChecked == true)
                    name += "F";
                else if (RbLeft.IsChecked == true)
                    name += "L";

                if (RbZ.IsChecked == true)
                    name += "Z";
                else if (RbY.IsChecked == true)
                    name += "Y";
                else if (RbX.IsChecked == true)
                    name += "X";

                // A name shorter than two letters means a side or an axis is still unpicked, so
                // nothing is selected or announced yet. For example, RbFront and RbY checked give
                // "FY", which parses to FY.
                if (name.Length < NSAXYZLoopPositions.BX.ToString().Length) return;
                SelectedPosition = (NSAXYZLoopPositions)Enum.Parse(typeof(NSAXYZLoopPositions), name);
            }
            // Reached for Direct and for every parsed position, so listeners hear of each complete
            // selection.
            UpdateSelectedText();
        }



        void UpdateSelectedText()
        {
            if (SelectedPositionChanged != null)
            {
                // isChanging stays set for the whole callback and is cleared even if a handler
                // throws.
                try { isChanging = true; SelectedPositionChanged(selectedPosition); }
                finally { isChanging = false; }
            }
        }
        public NSAMeasurementLayoutPanel()
        {
            InitializeComponent();
            // No initializer sets brushDefault, so this branch always runs and the highlight is
            // Chartreuse.
            if (brushDefault == null)
                this.brushDefault = Brushes.Chartreuse;
        }

        /// <summary>
        /// Only the slider's two ends change anything; values in between keep the current layout.
        /// The two branches mirror each other: RbLeft and RbRight swap their tops, and RbBack and
        /// RbTAntenna move to opposite sides.
        /// </summary>
        private void SlOrientation_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (SlOrientation.Value == SlOrientation.Minimum)
            {
                Canvas.SetLeft(SElipse, 10);
                // NaN is Canvas.Left's default, so this drops the horizontal offsets the maximum
                // branch gives the two lines.
                Canvas.SetLeft(SLineH, double.NaN);
                Canvas.SetLeft(SLineV, double.NaN);
                Canvas.SetLeft(RbDirect, (149));
                Canvas.SetLeft(RbCenter, (58));
                Canvas.SetLeft(RbFront, (112));
                Canvas.SetLeft(RbLeft, (58));
                Canvas.SetLeft(RbRight, (58));
                Canvas.SetTop(RbLeft, (149));
                Canvas.SetTop(RbRight, (40));
                Canvas.SetLeft(RbBack, (4));
                Canvas.SetLeft(RbX, (149));
                Canvas.SetLeft(RbY, (149));
                Canvas.SetLeft(RbZ, (149));
                Canvas.SetLeft(RbTAntenna, (220));

            }
            else if (SlOrientation.Value == SlOrientation.Maximum)
            {
                Canvas.SetLeft(SElipse, 123);
                Canvas.SetLeft(SLineH, 13);
                Canvas.SetLeft(SLineV, 114);
                Canvas.SetLeft(RbDirect, (40));
                Canvas.SetLeft(RbCenter, (172));
                Canvas.SetLeft(RbFront, (117));
                Canvas.SetLeft(RbLeft, (172));
                Canvas.SetLeft(RbRight, (172));
                Canvas.SetTop(RbLeft, (40));
                Canvas.SetTop(RbRight, (149));
                Canvas.SetLeft(RbBack, (225));
                Canvas.SetLeft(RbX, (40));
                Canvas.SetLeft(RbY, (40));
                Canvas.SetLeft(RbZ, (40));
                Canvas.SetLeft(RbTAntenna, 12);
            }
        }
    }
}
