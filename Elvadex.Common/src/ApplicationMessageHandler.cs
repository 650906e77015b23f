/*
 * Shows message boxes and error messages for the application, and logs errors. ShowMessage moves
 * the box onto the UI dispatcher when one exists; otherwise it shows the box on the calling
 * thread. The warning and error helpers build on ShowMessage. The ShowError overloads then pass
 * the text to LogError, which ends the process if logging itself fails.
 */
using Elvadex.Common.Exceptions;
using Elvadex.Common.Gui;
using Elvadex.Common.IO;
using System;
using System.Windows;

namespace Elvadex.Common
{
    public static class ApplicationMessageHandler
    {
        public static MessageBoxResult ShowMessage(string message, string title = "", MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage image = MessageBoxImage.None)
        {
            // Set inside the closure; Dispatcher.Invoke is synchronous, so the value is filled in
            // before the return.
            MessageBoxResult res = MessageBoxResult.None;

            Action act = () =>
            {
                // Without a main window, a new topmost Window becomes the owner, so the box is not
                // hidden behind other windows.
                if (Application.Current == null || Application.Current.MainWindow == null)
                {
                    res = MessageBox.Show(new Window() { Topmost = true }, message, title, button, image);
                }
                else
                    res = MessageBox.Show(Application.Current.MainWindow, message, title, button, image);
            };

            try
            {
                // When Application.Current is null this line throws a NullReferenceException, and
                // the catch then shows the box directly on the calling thread.
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    act();
                }
                else
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, act);
            }
            catch (Exception)
            {
                act();
            }

            return res;
        }

        public static void ShowWarningMessage(string message, string title)
        {
            // Only a null title becomes "Warning"; an empty string stays empty.
            ShowMessage(message, title ?? "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public static void ShowWebLinkMessageBox(string title, string msg, string linkName, string address)
        {
         
            WebLinkMessageBox dlg = new WebLinkMessageBox(title, msg, linkName, address)
            {
                WindowStyle = WindowStyle.ToolWindow,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Topmost = true
            };
            dlg.ShowDialog();
        }

        public static void ShowError(string message)
        {
            ShowMessage(message, null, MessageBoxButton.OK, MessageBoxImage.Error);

            LogError(message, null);
        }

        public static void ShowError(Exception ex)
        {
            ShowError(null, ex);
        }

        public static void ShowError(string message, Exception ex)
        {
            // ex must not be null. With message "Save failed" and ex.Message "Disk full", the text
            // is "Save failed:\nDisk full"; with no message, only ex.Message is shown.
            string text = message == null ? (ex.Message ?? "") : message + ":\n" + ex.Message;

            ShowMessage(text, null, MessageBoxButton.OK, MessageBoxImage.Error);

            // MessageException errors are shown but not logged.
            if (ex is MessageException) return; // do not log message exceptions

            LogError(message ?? ex.Message, ex);
        }

        public static void LogError(string message, Exception ex)
        {
            try
            {
                if (ex == null)
                    Log.Error(message);
                else
                    Log.Error(message, ex);
            }
            catch (Exception ex2)
            {
                // If the logger throws, its exception is shown in a modal viewer and the process
                // then exits with code 1, so no caller code runs after it.
                TextViewer dlg = new TextViewer() { Title = "Log Exception", Text = ex2.ToString() };
                dlg.ShowDialog();

                Environment.Exit(1);
            }
        }
    }
}
