/*
 * Code-behind for a horizontal user control that only loads its XAML layout; any behaviour it has
 * comes from that markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Elvadex.MeasurementModules.Gui.Settings
{
    /// <summary>
    /// Interaction logic for DeviceParameterRangeControlHorizontal.xaml
    /// </summary>
    public partial class DeviceParameterRangeControlHorizontal : UserControl
    {
        public DeviceParameterRangeControlHorizontal()
        {
            InitializeComponent();
        }
    }
}
