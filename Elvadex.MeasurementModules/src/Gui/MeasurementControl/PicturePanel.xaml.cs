/*
 * Shows an image in a small control and, on mouse down, opens a larger top-most viewer window
 * centred over the application's main window. The viewer is created lazily, cached in a field and
 * cleared when it closes, so the next click builds a fresh one.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Elvadex.MeasurementModules.Gui.MeasurementControl
{
    /// <summary>
    /// Interaction logic for MeasurementPicturePanel.xaml
    /// </summary>
    public partial class PicturePanel
    {
        /// <summary>
        /// Null until the first click and again after the viewer closes.
        /// </summary>
        private PictureViewWindow mPictureViewWindow;

        public PicturePanel()
        {
            InitializeComponent();
            TraceImageControl.Cursor = Cursors.Hand;
        }

        public ImageSource ImageSource
        {
            get => TraceImageControl.Source;
            set => TraceImageControl.Source = value;
        }

        private PictureViewWindow GetPictureViewWindow()
        {
            if (mPictureViewWindow == null)
            {
                mPictureViewWindow = new PictureViewWindow();
                mPictureViewWindow.Topmost = true;
                mPictureViewWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                mPictureViewWindow.Owner = (Window)Application.Current.MainWindow;
                // A closed WPF window cannot be shown again, so dropping the reference makes the
                // next click create a new one.
                mPictureViewWindow.Closed += (sender, e) => mPictureViewWindow = null;
                // The image is copied only when the window is created, so changing ImageSource
                // while the viewer is open does not update it.
                mPictureViewWindow.ImageSource = TraceImageControl.Source;
            }
            return mPictureViewWindow;
        }

        private void TraceImageControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks while the viewer is open reuse the same window instead of opening another.
            GetPictureViewWindow().Show();
        }
    }
}
