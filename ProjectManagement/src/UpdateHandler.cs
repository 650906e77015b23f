using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using ApplicationUpdater;
using Elvadex.Common;

namespace Elvadex.ProjectManagement
{
    /// <summary>
    /// Reads the update server's update-config.xml through App.DownloadUpdateInfo and shows the
    /// label when the server's build is newer than this program's. A click on the label starts the
    /// updater (updater/ApplicationUpdater.exe beside the program) for this program.
    /// </summary>
    public static class UpdateHandler
    {
        public static void CheckForUpdate(Label label, string exe)
        {
            string updaterDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, UpdateConfig.UPDATER_DIR);
            string updaterExe = Path.Combine(updaterDir, UpdateConfig.UPDATER_EXE);
            if (!File.Exists(updaterExe))
                return;

            label.MouseLeftButtonUp += (sender, e) =>
                Process.Start(new ProcessStartInfo(updaterExe, "-run " + exe) { WorkingDirectory = updaterDir });

            // The download has no progress dialog and runs in the background, so the order browser
            // does not wait for the server.
            App app = (App)Application.Current;
            Thread thread = new Thread(() =>
            {
                try
                {
                    UpdateConfig onlineConfig = app.DownloadUpdateInfo(null);

                    if (onlineConfig.Build > Globals.ApplicationBuild)
                    {
                        label.Dispatcher.BeginInvoke(new Action(() => label.Visibility = Visibility.Visible));
                    }
                }
                catch (Exception)
                {
                    // Without an answer from the server no update is offered.
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
