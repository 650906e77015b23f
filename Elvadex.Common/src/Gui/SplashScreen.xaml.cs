/*
 * Provides one shared splash window, shown with a wait cursor, whose status text any thread can
 * update.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Elvadex.Common.Gui
{
    /// <summary>
    /// Interaction logic for SplashScreen.xaml
    /// </summary>
    public partial class SplashScreen : Window
    {
        #region Singleton

        private static SplashScreen _instance;
        /// <summary>
        /// The window is created on first access and the same one is returned afterwards.
        /// </summary>
        public static SplashScreen Instance => _instance ?? (_instance = new SplashScreen());

        private SplashScreen()
        {
            InitializeComponent();
            Cursor = Cursors.Wait;
        }

        #endregion

        #region Public Methods

        public void SetText(string text)
        {
            // Invoke runs the update on the window's thread and blocks the caller until it has run
            // at Background priority.
            TextBlock.Dispatcher.Invoke(() => TextBlock.Text = text, DispatcherPriority.Background);
        }

        #endregion
    }
}
