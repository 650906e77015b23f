using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Elvadex.Common;
using Elvadex.Common.IO;
using Elvadex.Hardware;
using Elvadex.MeasurementModules;

namespace Elvadex
{
    /// <summary>
    /// A measurement session: the measurements open in one main window, the module pool they come
    /// from and the session data. The modules reach it through IApplicationSession.
    /// </summary>
    public class Session : IApplicationSession
    {
        private readonly SessionPaths _paths;
        private readonly List<MeasurementModule> _measurements = new List<MeasurementModule>();

        private Session(SessionPaths paths, SessionData data, SessionMode mode)
        {
            _paths = paths;
            SessionData = data;
            Mode = mode;
            // One pool serves all sessions: the one the program loaded at start, else it is loaded here.
            MeasurementModulePool = ModuleController.MeasurementModulePool ?? MeasurementModulePool.Load(Paths.ModulesPath);
            ApplicationTitle = Globals.ApplicationName;
        }

        /// <summary>
        /// Creates the session with its main window. The window is shown at once unless hidden is
        /// set (ProjectManagement shows it when a measurement is opened).
        /// </summary>
        public static Session Load(SessionPaths paths, SessionData data, bool developmentMode, bool hidden)
        {
            Session session = new Session(paths, data, developmentMode ? SessionMode.Development : SessionMode.Normal);
            session.MainWindow = new Gui.MainWindow(session) { Title = session.ApplicationTitle };
            session.SetCurrent();

            if (!hidden)
                session.MainWindow.Show();

            return session;
        }

        /// <summary>
        /// Loads a measurement file and readies it for this session; null when the file cannot be
        /// loaded (the pool has shown the error).
        /// </summary>
        public static MeasurementModule LoadMeasurement(string file, Session session)
        {
            MeasurementModule module = session.MeasurementModulePool.LoadMeasurement(file);

            if (module != null)
                module.Init(session);

            return module;
        }

        #region IApplicationSession

        public DeviceDriverPool DeviceDriverPool => DeviceDriverPool.Instance;

        public MeasurementModulePool MeasurementModulePool { get; }

        Window IApplicationSession.MainWindow => MainWindow;

        /// <summary>
        /// The measurement shown in front in the main window (set by the window).
        /// </summary>
        public MeasurementModule ActiveMeasurement { get; internal set; }

        public SessionMode Mode { get; }

        public bool IsLoadedByProjectManagement { get; set; }

        /// <summary>
        /// Saves a copy of every open measurement into the backup folder, as it is now; the
        /// measurements' own files are not touched.
        /// </summary>
        public void SaveBackup()
        {
            Directory.CreateDirectory(_paths.BackupDir);

            foreach (MeasurementModule module in _measurements.ToArray())
            {
                // Saving clears the imported flag; a backup must not, or the next save would write over the imported file.
                bool isImported = module.IsImported;
                MeasurementModulePool.SaveMeasurement(module, Path.Combine(_paths.BackupDir, module.InstanceName + "." + FileTypeExtensions.ELVADEX_MESUREMENT));
                module.IsImported = isImported;
            }
        }

        #endregion

        public Gui.MainWindow MainWindow { get; private set; }

        public SessionData SessionData { get; }

        public string ApplicationTitle { get; set; }

        /// <summary>
        /// The measurements open in this session, in the order they were added.
        /// </summary>
        public List<MeasurementModule> Measurements => _measurements;

        /// <summary>
        /// Raised with the module after it was saved to its file.
        /// </summary>
        public event Action<MeasurementModule> MeasurementModuleSaved;

        /// <summary>
        /// Creates a new measurement of the named module, ready to be shown; the module is
        /// remembered as the last one used.
        /// </summary>
        public MeasurementModule CreateNewMeasurement(string moduleName)
        {
            MeasurementModule module = MeasurementModulePool.CreateModuleInstance(moduleName);
            module.Init(this);

            SessionData.LastNewMeasurement = moduleName;
            SessionData.Save(_paths.SessioFile);

            return module;
        }

        /// <summary>
        /// Creates a new measurement from a template file. The template must be of one of the given
        /// modules; the new measurement has no file yet and names its template.
        /// </summary>
        public MeasurementModule CreateNewMeasurementFromTemplate(string templateFile, List<MeasurementModuleInfo> modules)
        {
            MeasurementModule module = MeasurementModulePool.LoadMeasurement(templateFile);

            if (module == null || !modules.Exists(info => info.ModuleClassType == module.GetType()))
                throw new ArgumentException("Template " + Path.GetFileName(templateFile) + " can't be used for this measurement.");

            module.File = null;
            module.IsTemplate = false;
            module.MeasurementInfo.SetParameterValue(MeasurementInfo.TEMPLATE_KEY, Path.GetFileNameWithoutExtension(templateFile));
            module.Init(this);

            return module;
        }

        /// <summary>
        /// Saves the module to its file (asks for one when it has none or was imported).
        /// </summary>
        public bool SaveMeasurement(MeasurementModule module)
        {
            module.SaveState();

            if (!MeasurementModulePool.SaveMeasurement(module))
                return false;

            MeasurementModuleSaved?.Invoke(module);
            return true;
        }

        /// <summary>
        /// Saves the module to a file the user picks.
        /// </summary>
        public bool SaveMeasurementAs(MeasurementModule module)
        {
            module.SaveState();

            if (!MeasurementModulePool.SaveMeasurementAs(module))
                return false;

            MeasurementModuleSaved?.Invoke(module);
            return true;
        }

        public bool IsLoaded(string file)
        {
            return _measurements.Exists(m => m.File == file);
        }

        public void AddMeasurementToSession(MeasurementModule module)
        {
            if (module != null)
                MainWindow.AddMeasurement(module);
        }

        /// <summary>
        /// Closes the measurement in this session; a module that is not open (or null) is ignored.
        /// </summary>
        public void RemoveMeasurementToSession(MeasurementModule module)
        {
            if (module != null)
                MainWindow.RemoveMeasurement(module);
        }

        /// <summary>
        /// Makes this the session the modules' panels reach through the application properties.
        /// </summary>
        internal void SetCurrent()
        {
            if (Application.Current != null)
                Application.Current.Properties[typeof(IApplicationSession)] = this;
        }
    }
}
