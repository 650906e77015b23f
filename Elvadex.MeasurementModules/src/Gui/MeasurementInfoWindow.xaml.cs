/*
 * Shows a MeasurementInfo for editing. Assigning Data builds the controls in DataPanel over a
 * clone of the object. OK closes with the clone left in Data, and Cancel puts the original object
 * back before closing.
 */
using System.Windows;
using Elvadex.Common;
using Elvadex.MeasurementModules.Gui.Settings;

namespace Elvadex.MeasurementModules.Gui
{
    /// <summary>
    /// Interaction logic for MeasurementInfoWindow.xaml
    /// </summary>
    public partial class MeasurementInfoWindow
    {
        /// <summary>
        /// The caller's object, which Data returns again after Cancel.
        /// </summary>
        private MeasurementInfo _initialData;
        private MeasurementInfo _data;

        public MeasurementInfo Data
        {
            get => _data;
            set
            {
                _initialData = value;
                // The controls receive items of this clone, so anything they change stays off the
                // caller's object.
                _data = Elvadex.Common.ObjectUtils.Clone(value);
                SetSettingControls(_data);
            }
        }

        private void SetSettingControls(MeasurementInfo o)
        {
            if (o != null)
            {
                // Each group gets a title followed by one control per setting. A null info adds
                // nothing.
                foreach (var i in o)
                {
                    DataPanel.Children.Add(new SettingControlTitle(i.Name));

                    foreach (var j in i)
                    {
                        // Settings without predefined values get a wide text box, and the others
                        // get a combo box.
                        if (j.PredefinedValues == null)
                        {
                            DataPanel.Children.Add(new SettingControlTextBoxWide(j));
                        }
                        else
                        {
                            DataPanel.Children.Add(new SettingControlComboBox(j));
                        }

                    }
                }
            }

        }

        public MeasurementInfoWindow()
        {
            InitializeComponent();
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Drops the edited clone so Data hands back the untouched original.
            _data = _initialData;
            Close();
        }
    }
}
