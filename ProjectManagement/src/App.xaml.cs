using Elvadex.Common;
using Elvadex.Common.Gui;
using Elvadex.Common.IO;
using Elvadex.MeasurementModules;
using Elvadex.ProjectManagement.Data;
using Elvadex.ProjectManagement.Gui;
using System;
using System.Diagnostics;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using CopyProtectorLib;
using Elvadex.Hardware;
using System.Threading;
using ApplicationUpdater;
using dotNETUtils;

namespace Elvadex.ProjectManagement
{
    /// <summary>
    /// Interaction logic for App.xaml.
    /// </summary>
    public partial class App : Application, System.Windows.Markup.IComponentConnector
    {
        #region Constants and Fields

        public const string APPLICATION_NAME = "Project Management";

        #endregion

        #region Properties

        public MeasurementModulePool MeasurementModulePool { get; private set; }

        public static Session Session { get; private set; }

        #endregion

        #region Methods

        [STAThread]
        private static void Main(string[] args)
        {
            try
            {
                if (!CopyProtectorLib.Utils.CheckAITComputer())
                    return;

                #region Special section that just updates the measurement info and leaves.

                for (int i = 0; i < args.Length; i++)
                {
                    if (args[i] == "--updatemsinfo")
                    {
                        if (args.Length <= i + 2 || !FileTypeExtensions.IsElvadexMeasurementFile(args[i + 1]))
                            throw new ArgumentException("Illegal use of --updatemsinfo argument. It must be followed by Daltalix 11 measurement file path and meta data file path.");
                        MeasurementModulePool modulePool = MeasurementModulePool.Load(Paths.ModulesPath);
                        string measurementPath = args[++i];
                        MeasurementModule measurementModule = modulePool.LoadMeasurement(measurementPath);
                        if (measurementModule != null)
                        {
                            OrderDetailMeasurement.UpdateMeasurementInfo(measurementModule, OrderDetail.Load(args[++i]));
                            modulePool.SaveMeasurement(measurementModule, measurementPath);
                        }
                        return;
                    }
                }

                #endregion

                if (!SingleInstanceApplication.AlreadyExists)
                {
                    App app = new App();
                    app.InitializeComponent();
                    app.Run(app.Initialize(args));
                    Environment.Exit(0);
                    return;
                }

                SingleInstanceApplication.NotifyExistingInstance(args);
            }
            catch (Exception ex)
            {
                ApplicationMessageHandler.ShowError(ex);
            }
        }

        private void App_NewInstanceMessage(object sender, object e)
        {
            if (e is string[])
            {
                this.ParseArgs((string[])e);
            }
            OrderBrowser ob = this.MainWindow as OrderBrowser;
            if (ob != null)
            {
                ob.ReloadOrders();
            }
            GuiUtils.ShowWindow(this.MainWindow);
        }

        private void ParseArgs(string[] args)
        {
            string[] specifiedArgs = args;
            int currentArg = 0;
            while (currentArg < specifiedArgs.Length)
            {
                string arg = specifiedArgs[currentArg];
                if (arg == "--testing")
                {
                    App.Session.OperationMode = OperationMode.Testing;
                }
                else
                {
                    bool flag = arg == "--development";
                    if (flag)
                    {
                        App.Session.OperationMode = OperationMode.Development;
                    }
                }
                currentArg++;
            }
        }

        private OrderBrowser Initialize(string[] args)
        {
            #region Initialize

            SingleInstanceApplication.Initialize();

            // initialize device drivers
            DeviceDriverPool ddp = DeviceDriverPool.Instance;

            // initialize devices
            this.MeasurementModulePool = MeasurementModulePool.Load(Paths.ModulesPath);

            // initialize session
            Session = Session.GetInstance(this);

            if (this.IsRunningInDevelopmentMode())
            {
                Session.OperationMode = OperationMode.Development;
            }

            ParseArgs(args);

            #endregion

            #region OrderBrowser

            OrderBrowser ob = new OrderBrowser(Session);
            SingleInstanceApplication.NewInstanceMessage += this.App_NewInstanceMessage;
            ob.Closed += (sender, eventArgs) =>
            {
                SingleInstanceApplication.Close();
            };

            UpdateHandler.CheckForUpdate(ob.UpdateAvailableLabel, System.IO.Path.GetFileName(System.Windows.Forms.Application.ExecutablePath));

            #endregion

            return ob;
        }

        public ApplicationUpdater.UpdateConfig DownloadUpdateInfo(ProgressDialog pd)
        {
            #region Provide basic configuration for this machine (explicitly configure the secure protocols)

            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            #endregion

            #region Configure the download of the configuration file

            string tempFile = System.IO.Path.GetTempFileName();

            string updateConfigDownloadUrl = "https://updates.example/daltalix/elvadex//update-config.xml";

            WebClient client = new WebClient();

            // Get the authentication credentials from the proxy to bypass the proxies authentication barrier (needed for devices that are behind a company proxy, for example).
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            proxy.Credentials = CredentialCache.DefaultCredentials;

            client.Proxy = proxy;

            #endregion

            #region Download the configuration file and obtain the configuration data.

            client.DownloadFileAsync(new Uri(updateConfigDownloadUrl), tempFile);
            while (client.IsBusy)
            {
                Thread.Sleep(500);
                if (pd != null && pd.IsCanceled())
                {
                    client.CancelAsync();
                }
            }

            try
            {
                client.DownloadString(new Uri(updateConfigDownloadUrl));
            }
            catch (Exception)
            {
            }

            ApplicationUpdater.UpdateConfig updateConfig = ApplicationUpdater.UpdateConfig.Load(tempFile);
            System.IO.File.Delete(tempFile);
            return updateConfig;

            #endregion
        }
        
        public bool IsRunningInDevelopmentMode()
        {
            return System.IO.File.Exists("build.number") == false;
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;

            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/ProjectManagement;component/app.xaml", System.UriKind.Relative);

            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        #endregion

        #region IComponentConnector Members

        bool _contentLoaded = false;

        /// <summary>
        /// Connect
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            this._contentLoaded = true;
        }

        #endregion
    }


    public class AcceptAllCertificatePolicy : System.Net.ICertificatePolicy
    {
        #region ICertificatePolicy Members

        public bool CheckValidationResult(ServicePoint srvPoint, System.Security.Cryptography.X509Certificates.X509Certificate certificate, WebRequest request, int certificateProblem)
        {
            return certificateProblem == 0;
        }

        #endregion
    }
}
