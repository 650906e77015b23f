using CopyProtectorLib;
using dotNETUtils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;

namespace ApplicationUpdater
{
    public class Program
    {
        private const String logFileName = "updater.log";
        private const String ARG_INSTALL = "install";
        private const String ARG_RUN = "-run";
        private const String ARG_SAVECONFIG = "saveconfig";

        /// <summary>
        /// Shared settings from UpdateConfig.getInstance. Main may overwrite RunFileName before
        /// either role runs.
        /// </summary>
        private readonly UpdateConfig config;
        /// <summary>
        /// Set by Install to a full path and read by Install0 on the worker thread.
        /// </summary>
        private string installationDirectory;

        /// <summary>
        /// Bookkeeping files that survive the wipe in Install0 and are refreshed by FixNSISFiles.
        /// </summary>
        private const String instfilFile = "instfil.un";
        private const String instldirFile = "instdir.un";
        private const String uninstallFile = "uninstall.exe";
        /// <summary>
        /// Marker file name. Its presence in the working directory makes CheckIfInstallAllPlugins
        /// return false, and Install0 creates it in the installed updater folder.
        /// </summary>
        private string ALL_PLUGINS_INSTALL_FILE = "all";

        public Program(UpdateConfig config)
        {
            this.config = config;
        }

        /// <summary>
        /// Parses arguments left to right, and both install and -run consume the next argument, so
        /// "install C:\Target -run Tool.exe" sets both and takes the install role. saveconfig
        /// writes a freshly constructed UpdateConfig, not the loaded one, to update-config.xml in
        /// the current directory and exits at once, ignoring later arguments. An unknown argument,
        /// a missing value or a nonexistent install directory shows a message and exits without
        /// doing anything.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Program instance = null;
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                UpdateConfig config = UpdateConfig.getInstance();
                String installationDirectory = null;
                String paramRunFileName = null;
                for (int i = 0; i < args.Length; i++)
                {
                    String arg = args[i];
                    if (ARG_SAVECONFIG == arg)
                    {

                        UpdateConfig obj = new UpdateConfig();
                        obj.save("update-config.xml");
                        return;
                    }
                    else if (ARG_INSTALL == arg)
                    {
                        // The value is missing when the flag is the last argument.
                        if (args.Length - 1 == i)
                        {
                            MessageBox.Show("Installation directory parameter is missing.");
                            return;
                        }
                        installationDirectory = args[i + 1];
                        if (installationDirectory == null || !Directory.Exists(installationDirectory))
                        {
                            MessageBox.Show("Invalid installation directory " + installationDirectory);
                            return;
                        }
                        // Skips the consumed directory value so it is not parsed as an argument.
                        i++;
                    }
                    else if (ARG_RUN == arg)
                    {
                        if (args.Length - 1 == i)
                        {
                            MessageBox.Show("Executable file parameter is missing.");
                            return;
                        }
                        paramRunFileName = args[i + 1];
                        i++;
                    }
                    else
                    {
                        MessageBox.Show("Invalid argument " + arg);
                        return;
                    }
                }

                // The -run override is applied to the shared config before either role starts, so
                // Install0 waits for and starts this file instead of the configured one.
                if (paramRunFileName != null)
                {
                    config.RunFileName = paramRunFileName;
                }
                if (installationDirectory != null)
                {

                    instance = new Program(config);
                    instance.Install(installationDirectory);
                    return;
                }

                instance = new Program(config);
                instance.DoUpdate();

            }
            catch (Exception ex)
            {
                // instance is still null when the failure came before a Program was built; then
                // nothing is logged and only the message box appears.
                if (instance != null)
                    instance.log(ex.ToString());
                MessageBox.Show((IWin32Window)null, ex.Message);
            }
        }

        /// <summary>
        /// ShowDialog blocks the main thread until the worker's finally block closes the dialog, so
        /// Main returns only after the update attempt ends.
        /// </summary>
        private void DoUpdate()
        {
            ProgressDialog pd = new ProgressDialog();
            pd.Text = config.ApplicationName;
            pd.StartPosition = FormStartPosition.CenterScreen;
            Thread t = new Thread(new ParameterizedThreadStart(DoUpdateByPackage));
            t.Start(pd);
            pd.ShowDialog();
        }

        /// <summary>
        /// Runs on the worker thread. The online config decides whether a full reinstall is
        /// required before anything is downloaded. The package is unpacked before the new updater
        /// starts, because that updater copies from its own folder.
        /// </summary>
        private void DoUpdateByPackage(object o)
        {
            ProgressDialog pd = (ProgressDialog)o;
            try
            {
                pd.SetMessage("Getting new version");
                pd.SetProgressIndetermined(true);
                UpdateConfig onlineConfig = DownloadUpdateInfo(pd);
                // Null means the user cancelled the config download.
                if (onlineConfig == null) return;

                bool needsUpdate = CheckIfUpdateIsAvailable(onlineConfig);
                // A newer build flagged NewInstallationNeeded is not applied by copying files.
                // Instead the user is shown a link to the installer and nothing is downloaded.
                if (needsUpdate && onlineConfig.NewInstallationNeeded)
                {
                    pd.Close();
                    // Trim('/') removes slashes at both ends and one is added back, so "a/b/" and
                    // "a/b" both give "a/b/" before the installer name is appended.
                    var base_dir = onlineConfig.DeploymentSourceLocation.Trim('/');
                    base_dir += "/";
                    String link = base_dir + onlineConfig.InstallerFileName;
                    HyperLinkMessageBox messageBox = new HyperLinkMessageBox("Update", onlineConfig.ApplicationName + " reinstallation is needed. Please download new version from \n" + link);
                    messageBox.StartPosition = FormStartPosition.CenterScreen;
                    messageBox.ShowDialog();
                    return;
                }

                bool installAllPlugins = CheckIfInstallAllPlugins();

                // installAllPlugins alone also triggers a download of the package, even when the
                // online build is not newer.
                if (needsUpdate || installAllPlugins)
                {
                    // The local file is named from the local config's bundle name, while the URL
                    // uses the online one.
                    String downloadFile = Path.Combine(Path.GetTempPath(), config.DistributionBundle);
                    String downloadLocation = onlineConfig.DeploymentSourceLocation + "/" + onlineConfig.DistributionBundle;
                    if (installAllPlugins)
                    {
                        pd.SetMessage("Downloading additional plugins...");
                    } else {
                        pd.SetMessage("Downloading new version...");
                    }
                    WebClient webClient = new WebClient();                    
                    webClient.DownloadProgressChanged += (object sender, DownloadProgressChangedEventArgs e) => {
                        pd.UpdateProgress(e.BytesReceived, e.TotalBytesToReceive);                        
                    };
                    webClient.DownloadFileCompleted += (object sender, AsyncCompletedEventArgs e) =>
                    {
                    };
                    webClient.DownloadFileAsync(new Uri(downloadLocation), downloadFile);                    
                    // Polls every 500 ms. A cancel click only requests cancellation, and the loop
                    // still waits until the client is no longer busy.
                    while (webClient.IsBusy)
                    {
                        Thread.Sleep(500);
                        // cancel has been clicked
                        if (pd.IsCanceled())
                        {
                            webClient.CancelAsync();
                        }
                    }
                    // After a cancel nothing is unpacked or started.
                    if (pd.IsCanceled())
                    {
                        return;
                    }
                    pd.SetMessage("Decompressing...");
                    pd.SetProgressIndetermined(true);

                    // The unpack folder is named after the online build number. An existing one
                    // from an earlier run is removed first so old files do not mix with the new
                    // package.
                    String unzipLoc = Path.Combine(Path.GetTempPath(), "daltalix" + onlineConfig.Build);
                    if (Directory.Exists(unzipLoc))
                    {
                        Directory.Delete(unzipLoc, true);
                    }
                    DirectoryInfo di = Directory.CreateDirectory(unzipLoc);

                    FileIO.unzip(downloadFile, unzipLoc);
                    File.Delete(downloadFile);

                    Process p = new Process();
                    p.StartInfo.FileName = Path.Combine(Path.Combine(unzipLoc, Path.GetFileName(Application.StartupPath)), Path.GetFileName(Application.ExecutablePath));
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                    // GetDistPath is computed here in the running, installed updater, so it names
                    // the installation root that the new updater will overwrite. RunFileName
                    // includes any -run override.
                    p.StartInfo.Arguments = "install \"" + GetDistPath() + "\" -run " + config.RunFileName;
                    p.Start();
                }
                else
                {
                    // Reached when there is no newer build and no all-plugins install is needed.
                    new UIUpdater(pd).Invoke(new Action(() =>
                    {
                        MessageBox.Show(pd, "No update available.");
                    }));
                }
            }
            catch (Exception ex)
            {
                new UIUpdater(pd).Invoke(new Action(() =>
                {
                    MessageBox.Show(pd, ex.Message, "ERROR");
                }));
                log(ex);
            }
            finally
            {
                // Closing the dialog ends ShowDialog in DoUpdate; the IsDisposed check skips a
                // dialog that is already gone.
                if (!pd.IsDisposed)
                {
                    pd.Close();
                }
            }
        }

        /// <summary>
        /// Only a strictly higher online build counts: online 91 against local 90 gives true, and
        /// equal builds give false.
        /// </summary>
        public bool CheckIfUpdateIsAvailable(UpdateConfig updateConfig)
        {
            return updateConfig.Build > config.Build;
        }

        /// <summary>
        /// True only when CopyProtectorLib.Utils.CheckAITComputer() is true and the marker file is
        /// absent from workingDir. The default "." is the process's current directory, not
        /// necessarily the executable's folder.
        /// </summary>
        public bool CheckIfInstallAllPlugins(string workingDir = ".")
        {
            return CopyProtectorLib.Utils.CheckAITComputer() && !File.Exists(Path.Combine(workingDir, ALL_PLUGINS_INSTALL_FILE));
        }

        /// <summary>
        /// Downloads update-config.xml from the local DeploymentSourceLocation into a temp file,
        /// through the default proxy with the user's default credentials. It polls every 500 ms so
        /// the dialog's cancel can stop it; pd may be null, and then there is no way to cancel.
        /// Returns null on cancel, otherwise the parsed config after the temp file is deleted.
        /// </summary>
        public UpdateConfig DownloadUpdateInfo(ProgressDialog pd)
        {
            String updateConfigFile = Path.GetTempFileName();
            String updateConfigUrl = config.DeploymentSourceLocation + "/" + UpdateConfig.UPDATE_CONFIG_FILE;
            WebClient webClient = new WebClient();      
            // This setting applies to the whole process, so later WebClient downloads in the same
            // run use these protocols too.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            proxy.Credentials = CredentialCache.DefaultCredentials;
            webClient.Proxy = proxy;
            webClient.DownloadFileAsync(new Uri(updateConfigUrl), updateConfigFile);
            while (webClient.IsBusy)
            {
                Thread.Sleep(500);
                if (pd != null && pd.IsCanceled())
                {
                    webClient.CancelAsync();
                }
            }
            if (pd != null && pd.IsCanceled())
            {
                return null;
            }
            UpdateConfig downloadedInfo = UpdateConfig.Load(updateConfigFile);
            File.Delete(updateConfigFile);
            return downloadedInfo;
        }

        /// <summary>
        /// Uses the same polling download as DownloadUpdateInfo, here for the change log named in
        /// the local config. Returns its text, or null on cancel.
        /// </summary>
        public string DownloadChangeLog(ProgressDialog pd)
        {
            String changeLogFile = Path.GetTempFileName();
            String updateConfigUrl = config.DeploymentSourceLocation + "/" + config.ChangeLogFileName;
            WebClient webClient = new WebClient();
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            proxy.Credentials = CredentialCache.DefaultCredentials;
            webClient.Proxy = proxy;
            webClient.DownloadFileAsync(new Uri(updateConfigUrl), changeLogFile);
            while (webClient.IsBusy)
            {
                Thread.Sleep(500);
                if (pd != null && pd.IsCanceled())
                {
                    webClient.CancelAsync();
                }
            }
            if (pd != null && pd.IsCanceled())
            {
                return null;
            }
            String result = File.ReadAllText(changeLogFile);
            File.Delete(changeLogFile);
            return result;
        }

        /// <summary>
        /// Finds licensed plugins that are not yet installed: license names minus the plugin folder
        /// names under installedPluginsPath. Licenses {A,B} with installed {A} give {B}.
        /// </summary>
        private List<string> GetLicensedPluginsToInstall(string licenseDirName, string licenseFileExtension, string installedPluginsPath)
        {


            var checker = new PluginLicenseChecker(licenseDirName, licenseFileExtension);
            List<string> licenseNames = checker.GetInstalledLicenseNames();

            List<string> installedPlugins = PluginsChecker.GetPluginNames(installedPluginsPath);

            return PluginsChecker.Compare(licenseNames, installedPlugins);
        }

        /// <summary>
        /// Returns plugins present both in the package and in the installation, in package order.
        /// Package {A,B,C} with installed {B,D} gives {B}.
        /// </summary>
        private List<string> GetPluginsToUpdate(string installedPluginsPath)
        {
            List<string> result = new List<string>();
            List<string> installedPlugins = PluginsChecker.GetPluginNames(installedPluginsPath);
            List<string> distributedPlugins = GetAvailablePlugins();
            foreach (string plugin in distributedPlugins)
            {
                if (installedPlugins.Contains(plugin))
                {
                    result.Add(plugin);
                }
            }
            return result;

        }

        /// <summary>
        /// Lists the package's plugins. In the install role this is the unpacked package, because
        /// paths resolve from this executable's folder.
        /// </summary>
        private List<string> GetAvailablePlugins()
        {
            return PluginsChecker.GetPluginNames(GetPluginsPath());
        }

        private string GetPluginsPath()
        {
            return Path.GetFullPath(Path.Combine(Application.StartupPath, config.PluginsDirectoryPath));
        }

        /// <summary>
        /// Returns the parent of the plugins folder, which is &lt;root&gt; in the example above.
        /// That is the installation root when run from the installed updater, and the unpacked
        /// package root when run from the unpacked copy.
        /// </summary>
        private String GetDistPath()
        {
            return Path.GetFullPath(Path.GetDirectoryName(GetPluginsPath()));
        }

        /// <summary>
        /// Uses the same threading as DoUpdate: the worker Install0 closes the dialog when it ends.
        /// </summary>
        private void Install(String dir)
        {
            installationDirectory = Path.GetFullPath(dir);

            ProgressDialog pd = new ProgressDialog();
            pd.Text = config.ApplicationName + " build " + config.Build;
            pd.StartPosition = FormStartPosition.CenterScreen;
            Thread t = new Thread(new ParameterizedThreadStart(Install0));
            t.Start(pd);
            pd.ShowDialog();
        }

        /// <summary>
        /// Runs on the worker thread. Nothing in the installation is touched until the application
        /// is closed and the set of plugins has been decided.
        /// </summary>
        private void Install0(object o)
        {
            ProgressDialog pd = (ProgressDialog)o;
            bool keepDist = false;
            try
            {
                pd.SetMessage("Application running check");
                pd.SetProgressIndetermined(true);

                bool cancel = false;
                // Asks again after each OK while the process is still running. Cancel ends the
                // install with nothing changed.
                while (SystemTools.IsProcessRunning(config.RunFileName) && !cancel)
                {
                    new UIUpdater(pd).Invoke(new Action(() =>
                    {
                        DialogResult result = MessageBox.Show(pd, "Please close " + config.ApplicationName + " before update can be performed.", null, MessageBoxButtons.OKCancel);
                        if (result == DialogResult.Cancel)
                        {
                            cancel = true;
                            return;
                        }
                    }));
                }
                if (cancel) return;
                pd.SetMessage("Collecting update data");
                pd.SetProgressIndetermined(true);
                // The installed plugins folder is found by the last segment of
                // PluginsDirectoryPath under the installation root, for example
                // <installation>\measurement.
                String installationPluginsPath = Path.Combine(installationDirectory, Path.GetFileName(config.PluginsDirectoryPath));
                List<string> additionalLicensedPlugins = GetLicensedPluginsToInstall(config.LicenseDirectoryName, config.LicenseFileNameExtension, installationPluginsPath);
                List<string> pluginsToBeUpdated = GetPluginsToUpdate(installationPluginsPath);

                List<String> distributedPlugins = GetAvailablePlugins();
                List<string> unnecessaryPlugins = new List<string>();

                // A package plugin is unnecessary when it is neither newly licensed nor already
                // installed. Package {A,B,C} with licensed-missing {B} and installed {A} gives
                // {C}.
                foreach (String plugin in distributedPlugins)
                {
                    if (!additionalLicensedPlugins.Contains(plugin) && !pluginsToBeUpdated.Contains(plugin))
                    {
                        unnecessaryPlugins.Add(plugin);
                    }
                }
                // When CheckAITComputer() is true, every package plugin is kept.
                if (CopyProtectorLib.Utils.CheckAITComputer())
                    unnecessaryPlugins.Clear();

                String pluginsPath = GetPluginsPath();

                // Plugins are deleted in the package's plugins folder before copying, so dropped
                // plugins never reach the installation.
                foreach (string plugin in unnecessaryPlugins)
                {
                    Directory.Delete(Path.Combine(pluginsPath, plugin), true);
                }


                String distPath = GetDistPath();
                DirectoryInfo distDi = new DirectoryInfo(distPath);
                DirectoryInfo[] dirs = distDi.GetDirectories();
                FileInfo[] files = distDi.GetFiles();

                pd.SetMessage("Updating files");
                // Cancel is disabled because stopping from here on would leave a partly wiped
                // installation.
                pd.SetCancelEnabled(false);
                // The installation is wiped from here on, so keepDist stops the finally block from
                // deleting the package, which would then be the only copy of the files.
                keepDist = true;

                // delete all directories
                String[] theDirs = Directory.GetDirectories(installationDirectory);
                // Every subdirectory is removed, including the plugins and updater folders.
                // Failures such as locked items are ignored, and the copy below overwrites what
                // remains.
                foreach (String dir in theDirs)
                {
                    try
                    {
                        Directory.Delete(dir, true);
                    }
                    catch (Exception)
                    {                        
                    }                    
                }
                // delete all files
                String[] theFiles = Directory.GetFiles(installationDirectory);
                foreach (String file in theFiles)
                {
                    // The NSIS bookkeeping files and the uninstaller stay in place; FixNSISFiles
                    // updates the lists afterwards.
                    if (IsNSISFile(file))
                    {
                        continue;
                    }
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception)
                    {
                    }
                }


                // copy all items
                int progressStep = 0;
                // Progress counts top-level entries only. With 3 folders and 5 files the maximum
                // is 8, and the reported steps run from 0 to 7 because each value is posted before
                // it is incremented.
                int progressMax = dirs.Length + files.Length;

                foreach (DirectoryInfo dir in dirs)
                {
                    FileIO.DirectoryCopy(dir.FullName, Path.Combine(installationDirectory, dir.Name), true);
                    pd.UpdateProgress(progressStep++, progressMax);
                }
                foreach (FileInfo file in files)
                {
                    file.CopyTo(Path.Combine(installationDirectory, file.Name), true);
                    pd.UpdateProgress(progressStep++, progressMax);
                }
                // All files are in place, so the finally block may now delete the package folder.
                keepDist = false;
                if (CheckIfInstallAllPlugins())
                {
                    File.CreateText(Path.Combine(Path.Combine(installationDirectory, "updater"), ALL_PLUGINS_INSTALL_FILE));
                }
                // Must run after the copy so the lists reflect the new files.
                FixNSISFiles(installationDirectory);

                Process process = new Process();
                // Starts the application from the installation root, with RunFileArguments and the
                // root as working directory.
                process.StartInfo.FileName = Path.Combine(installationDirectory, config.RunFileName);
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                process.StartInfo.Arguments = config.RunFileArguments;
                process.StartInfo.WorkingDirectory = installationDirectory;
                process.Start();
            }
            catch (Exception ex)
            {
                new UIUpdater(pd).Invoke(new Action(() =>
                {
                    MessageBox.Show(pd, ex.Message, "ERROR");
                }));
                log(ex);
            }
            finally
            {
                try
                {
                    pd.SetMessage("Deleting downloaded files");
                    pd.SetProgressIndetermined(true);
                    pd.SetCancelEnabled(false);
                    // The package is deleted on success and on failures before the wipe, but kept
                    // when the copy failed partway.
                    if (!keepDist)
                        Directory.Delete(GetDistPath(), true);
                }
                catch
                {
                    // ignore errors
                }

                if (!pd.IsDisposed)
                {
                    pd.Close();
                }
            }
        }

        /// <summary>
        /// Rewrites instfil.un with the file list from FileIO.GetFiles, leaving out the bookkeeping
        /// files themselves. Rewrites instdir.un with the list from FileIO.GetDirectories. Each
        /// list is written only when its file already exists, so installations without them get
        /// none.
        /// </summary>
        private void FixNSISFiles(String installationDir)
        {
            String instfilFilePath = Path.Combine(installationDir, instfilFile);
            if (File.Exists(instfilFilePath))
            {

                String[] currentFileList = FileIO.GetFiles(installationDir);
                StringBuilder sb = new StringBuilder();
                foreach (String file in currentFileList)
                {
                    if (IsNSISFile(file))
                    {
                        continue;
                    }
                    sb.AppendLine(file);
                }
                File.WriteAllText(instfilFilePath, sb.ToString());
            }
            String instldirFilePath = Path.Combine(installationDir, instldirFile);
            if (File.Exists(instldirFilePath))
            {
                String[] currentDirList = FileIO.GetDirectories(installationDir);
                File.WriteAllLines(instldirFilePath, currentDirList);
            }
        }

        private bool IsNSISFile(String file)
        {
            // Matches the end of the whole path, so any file whose name ends with one of the three
            // names counts; "olduninstall.exe" is kept as well.
            return file.EndsWith(instfilFile) || file.EndsWith(instldirFile) || file.EndsWith(uninstallFile);
        }

        private void log(Exception ex)
        {
            // Writes the message and the stack trace as separate lines.
            log(ex.Message);
            log(ex.StackTrace);
        }

        /// <summary>
        /// Appends a line to updater.log under the user's application data folder, in a subfolder
        /// named after ApplicationName, and creates the logs folder when needed. Any failure while
        /// logging is swallowed so it never replaces the error being reported.
        /// </summary>
        private void log(String str)
        {
            try
            {
                String appData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), config.ApplicationName);
                String logsDir = Path.Combine(appData, "logs");
                if (!Directory.Exists(logsDir))
                {
                    Directory.CreateDirectory(logsDir);
                }
                using (StreamWriter sw = File.AppendText(Path.Combine(logsDir, logFileName)))
                {
                    sw.WriteLine(str);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Installer-based flow. It downloads the config, and when the online build is newer it
        /// waits for the application to close, downloads DistributionBundle and runs it directly.
        /// Both URLs come from the local config, not the downloaded one. After starting the program
        /// it waits up to 1000 ms for input idle and brings its main window to the front.
        /// </summary>
        private void DoUpdateByInstaller(object o)
        {
            ProgressDialog pd = (ProgressDialog)o;
            try
            {
                pd.SetMessage("Looking for new version");
                pd.SetProgressIndetermined(true);

                String updateConfigFile = Path.GetTempFileName();
                String updateConfigUrl = config.DeploymentSourceLocation + "/" + UpdateConfig.UPDATE_CONFIG_FILE;
                WebClient webClient = new WebClient();
                IWebProxy proxy = WebRequest.DefaultWebProxy;
                proxy.Credentials = CredentialCache.DefaultCredentials;
                webClient.Proxy = proxy;
                webClient.DownloadFileAsync(new Uri(updateConfigUrl), updateConfigFile);
                while (webClient.IsBusy)
                {
                    Thread.Sleep(500);
                    if (pd.IsCanceled())
                    {
                        webClient.CancelAsync();
                    }
                }
                if (pd.IsCanceled())
                {
                    return;
                }
                UpdateConfig downloadedInfo = UpdateConfig.Load(updateConfigFile);
                File.Delete(updateConfigFile);
                if (downloadedInfo.Build > config.Build)
                {

                    bool cancel = false;
                    while (SystemTools.IsProcessRunning(config.RunFileName) && !cancel)
                    {
                        new UIUpdater(pd).Invoke(new Action(() =>
                        {
                            DialogResult result = MessageBox.Show(pd, "Please close " + downloadedInfo.ApplicationName + " before update can be performed.",
                                "New version available - build " + downloadedInfo.Build,
                                MessageBoxButtons.OKCancel);
                            if (result == DialogResult.Cancel)
                            {
                                cancel = true;
                            }
                        }));
                    }
                    if (cancel) return;


                    String downloadFile = Path.Combine(Path.GetTempPath(), config.DistributionBundle);
                    String downloadLocation = config.DeploymentSourceLocation + "/" + config.DistributionBundle;
                    pd.SetMessage("Downloading new version...");

                    webClient.DownloadProgressChanged += (object sender, DownloadProgressChangedEventArgs e) => {
                        pd.UpdateProgress(e.BytesReceived, e.TotalBytesToReceive);
                    };
                    webClient.DownloadFileCompleted += (object sender, AsyncCompletedEventArgs e) =>
                    {
                    };
                    // Reuses the same WebClient; the earlier loop made sure it is no longer busy.
                    webClient.DownloadFileAsync(new Uri(downloadLocation), downloadFile);

                    while (webClient.IsBusy)
                    {
                        Thread.Sleep(500);
                        // cancel has been clicked
                        if (pd.IsCanceled())
                        {
                            webClient.CancelAsync();
                        }
                    }
                    if (pd.IsCanceled())
                    {
                        return;
                    }


                    Process p = new Process();
                    // The downloaded file itself is run, so in this flow DistributionBundle must
                    // be an executable rather than the zip that DoUpdateByPackage unpacks.
                    p.StartInfo.FileName = downloadFile;
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                    p.Start();
                    p.WaitForInputIdle(1000);
                    UITools.SetForegroundWindow(p.MainWindowHandle);
                }
                else
                {
                    new UIUpdater(pd).Invoke(new Action(() =>
                    {
                        MessageBox.Show(pd, "No update available.");
                    }));
                }
            }
            catch (Exception ex)
            {
                new UIUpdater(pd).Invoke(new Action(() =>
                {
                    MessageBox.Show(pd, ex.Message, "ERROR");
                }));
                log(ex);
            }
            finally
            {
                if (!pd.IsDisposed)
                {
                    pd.Close();

                }
            }
        }

    }
}
