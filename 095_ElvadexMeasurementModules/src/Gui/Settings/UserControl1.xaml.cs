using System.Windows;
using System.Windows.Controls;

namespace Elvadex.MeasurementModules.Gui.Settings
{
    /// <summary>
    /// Interaction logic for DeviceParameterRangeControlHorizontal.xaml
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        /// <summary>
        /// The name differs from its XAML file, but x:Class there names UserControl1, so both
        /// halves form this one class.
        /// </summary>
        public UserControl1()
        {
            InitializeComponent();
        }
    }
}
