using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using ApplicationUpdater;
using Elvadex.Common;

namespace Elvadex.ProjectManagement
{
    /// <summary>
    /// Reads update-config.xml from the update server named by the updater's own configuration
    /// (updater/update-config.xml beside the program) and shows the label when the server's build
    /// is newer than this program's. A click on the label starts the updater for this program.
    /// </summary>
    public static class UpdateHandler
    {
        public static void CheckForUpdate(Label label, string exe)
        {
            string updaterDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, UpdateConfig.UPDATER_DIR);
            string updaterExe = Path.Combine(updaterDir, UpdateConfig.UPDATER_EXE);
            if (!File.Exists(updaterExe))
                return;

            string configFile = Path.Combine(updaterDir, UpdateConfig.UPDATE_CONFIG_FILE);
            UpdateConfig config = File.Exists(configFile) ? UpdateConfig.Load(configFile) : new UpdateConfig();

            label.MouseLeftButtonUp += (sender, e) =>
                Process.Start(new ProcessStartInfo(updaterExe, "-run " + exe) { WorkingDirectory = updaterDir });

            Thread thread = new Thread(() =>
            {
                try
                {
                    string tempFile = Path.GetTempFileName();
                    using (WebClient client = new WebClient())
                    {
                        IWebProxy proxy = WebRequest.DefaultWebProxy;
                        proxy.Credentials = CredentialCache.DefaultCredentials;
                        client.Proxy = proxy;
                        client.DownloadFile(config.DeploymentSourceLocation + "/" + UpdateConfig.UPDATE_CONFIG_FILE, tempFile);
                    }
                    UpdateConfig onlineConfig = UpdateConfig.Load(tempFile);
                    File.Delete(tempFile);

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
