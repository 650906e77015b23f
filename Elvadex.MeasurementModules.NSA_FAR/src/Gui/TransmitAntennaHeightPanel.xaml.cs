/*
 * WPF panel that keeps a TransmitAntennaHeightSettings object and, when one is assigned, passes
 * its Top, Middle and Bottom parts on to the child controls of the same names.
 */
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementModules.NSA_FAR.Measurement_Logic.Settings;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace Elvadex.MeasurementModules.NSA_FAR.Gui
{
    /// <summary>
    /// Interaction logic for TransmitAntennaHeightPanel.xaml
    /// </summary>
    public partial class TransmitAntennaHeightPanel
    {
        private TransmitAntennaHeightSettings _parameter;


        public TransmitAntennaHeightPanel()
        {
            // Builds the XAML-defined content; the Parameter setter reads the Top, Middle and
            // Bottom children, so it depends on this having run.
            InitializeComponent();
        }


        /// <summary>
        /// Gets or sets the parameter object this panel configures </summary>
        public TransmitAntennaHeightSettings Parameter
        {
            get
            {
                return _parameter;
            }
            set
            {
                // The field is stored first, so assigning null keeps null and then throws on the
                // next line before any child changes.
                _parameter = value;
                Top.Parameter = _parameter.Top;
                Middle.Parameter = _parameter.Middle;
                Bottom.Parameter = _parameter.Bottom;
            }
        }
    }
}
