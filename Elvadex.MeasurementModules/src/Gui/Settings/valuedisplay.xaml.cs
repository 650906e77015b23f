/*
 * Shows a caption next to a text value as a settings control; both properties read and write
 * straight through to the child controls, so the control keeps no state of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
namespace Elvadex.MeasurementModules.Gui.Settings
{
    /// <summary>
    /// Interaction logic for ValueDisplay.xaml
    /// </summary>
    public partial class ValueDisplay : UserControl
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ValueDisplay()
        {
            // Creates LabelControl and ValueControl, so Label and Value work only after this has
            // run.
            InitializeComponent();
        }

        public string Label
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Content is an object, so it is converted with ToString; an unset caption gives
                // null rather than an empty string.
                if (LabelControl.Content != null)
                    return LabelControl.Content.ToString();
                return null;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                LabelControl.Content = value;
            }
        }

        public string Value
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                ValueControl.Text = value;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return ValueControl.Text;
            }
        }
    }
}
