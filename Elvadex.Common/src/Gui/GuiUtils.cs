using System.Windows;

namespace Elvadex.Common.Gui
{
    public static class GuiUtils
    {
        /// <summary>
        /// Shows the window, restores it when minimized and brings it to the front.
        /// </summary>
        public static void ShowWindow(Window window)
        {
            window.Show();
            if (window.WindowState == WindowState.Minimized)
            {
                window.WindowState = WindowState.Normal;
            }
            window.Activate();
        }
    }
}
