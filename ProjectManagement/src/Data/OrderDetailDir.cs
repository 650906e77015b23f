/*
 * Manages one order detail directory, whose path and name come from the order detail file given to
 * the constructor. GetOrderDetail keeps a cached OrderDetail that is reloaded only when the file's
 * write time moves forward. A measurement session for the directory is created on first use and
 * dropped when its main window closes. New, existing and pasted measurements all pass through a
 * filter by the order detail's Art before being added to the OrderDetail list, after which the
 * list is saved and MeasurementAdded is raised. Saves made inside the session update the matching
 * entry and raise MeasurementDataChanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Elvadex.Common;
using Elvadex.Common.IO;
using Elvadex.Gui;
using Elvadex.MeasurementModules;
using Elvadex.ProjectManagement.Gui;
using Microsoft.Win32;

namespace Elvadex.ProjectManagement.Data
{
    /// <summary>
    /// Directory and file paths are fixed at construction, while the OrderDetail and the session
    /// are loaded lazily and cached in fields.
    /// </summary>
    public class OrderDetailDir
    {
        /// <summary>
        /// UTC write time of the order detail file at its last load; it starts at
        /// DateTime.MinValue, so the first GetOrderDetail call always loads.
        /// </summary>
        private DateTime _latestChange;
        /// <summary>
        /// Cached result of OrderDetail.Load; it stays null until GetOrderDetail has run, and Save
        /// does nothing while it is null.
        /// </summary>
        private OrderDetail _orderDetail;
        /// <summary>
        /// Backing field for DaltalixSession; it is null until first access and again after the
        /// session's main window closes.
        /// </summary>
        private Elvadex.Session _daltalixSession;
        private readonly string _name;
        private readonly string _path;
        private readonly string _file;
        private readonly OrderDir _orderDir;

        public OrderDetailDir(OrderDir orderDir, string file)
        {
            _orderDir = orderDir;
            // Because this throws on null, File is never null for the rest of the object's life.
            _file = file ?? throw new ArgumentNullException("File argument must not be null.");

            _path = System.IO.Path.GetDirectoryName(file);
            // Name is the last segment of the directory that holds the file: for a file inside a
            // directory named "12_A", Path ends in "12_A" and Name is "12_A".
            _name = System.IO.Path.GetFileName(Path);
        }

        public string Name => _name;

        public string Path => _path;

        public string File => _file;

        public Elvadex.Session DaltalixSession
        {
            get
            { 
                // Lazily creates the session, so the first access may load session data from disk.
                if (_daltalixSession == null)
                {
                    _daltalixSession = CreateSession();
                    // Clearing the field when the window closes makes the next access build a
                    // fresh session instead of returning one whose window is gone.
                    _daltalixSession.MainWindow.Closed += (o, e) => _daltalixSession = null;
                }

                return _daltalixSession;
            }
        }

        public OrderDir OrderDir => _orderDir;

        /// <summary>
        /// Raised after a measurement that belongs to this order detail is saved from the
        /// measurement window.
        /// </summary>
        public event DataChangedHandler<OrderDetailMeasurement> MeasurementDataChanged;
        /// <summary>
        /// Raised after CreateNewMeasurement or AddExistingMeasurement has added an entry and saved
        /// the order detail.
        /// </summary>
        public event DataChangedHandler<OrderDetailMeasurement> MeasurementAdded;

        private Elvadex.Session CreateSession()
        {
            SessionPaths sessionPaths = new SessionPaths(Path);
            // The session is built from the directory's SessionPaths and the session data stored
            // in its SessioFile.
            Elvadex.Session session = Elvadex.Session.Load(sessionPaths, Elvadex.SessionData.Load(sessionPaths.SessioFile), false, true);

            session.IsLoadedByProjectManagement = true;

            // save order detail when a measurement module is saved in measurement window
            session.MeasurementModuleSaved += m =>
            {
                // The entry whose Module is the saved instance is refreshed, and the order detail
                // is written; only the first match is handled. _orderDetail is already loaded
                // here, because GetOrderDetail runs below before the session is returned.
                foreach (var measurement in _orderDetail.Measurements)
                {
                    if (measurement.Module == m)
                    {
                        measurement.Update();
                        Save();
                        MeasurementDataChanged?.Invoke(measurement);
                        break;
                    }
                }
            };

            OrderDetail orderDetail = GetOrderDetail();
            // The window title combines the order name, this directory's name and the order
            // detail's SerienNummer and KalMethode; missing order detail values appear as empty
            // text.
            session.ApplicationTitle = $"{session.ApplicationTitle} - {OrderDir.Name} : {Name} : {orderDetail?.SerienNummer} : {orderDetail?.KalMethode}";
            session.MainWindow.Title = session.ApplicationTitle;

            ((Elvadex.Gui.MainWindow)session.MainWindow).NewMeasurementAction = o => CreateNewMeasurement();

            return session;
        }

        /// <summary>
        /// Returns the whole module pool unless the text before the first comma of module is a key
        /// of Definitions.ArtSupportedMeasurements. In that case only pool modules whose Name is in
        /// that key's list are returned. With "PL10,Param" the key tried is "PL10"; an empty or
        /// unknown Art yields every module.
        /// </summary>
        private List<MeasurementModuleInfo> MeasurementsForModule(string module)
        {
            var moduleInfos = DaltalixSession.MeasurementModulePool.Modules;

            if (!String.IsNullOrEmpty(module))
            {
                // get art from module like /PL10/Param ...
                var art = module.Split(',')[0];

                if (Definitions.ArtSupportedMeasurements.ContainsKey(art))
                {
                    var supportedMeasurements = Definitions.ArtSupportedMeasurements[art];
                    moduleInfos = new List<MeasurementModuleInfo>();
                    foreach (MeasurementModuleInfo measurementInfo in DaltalixSession.MeasurementModulePool.Modules)
                    {
                        if (supportedMeasurements.Contains(measurementInfo.Name))
                        {
                            moduleInfos.Add(measurementInfo);
                        }
                    }
                }
            }

            return moduleInfos;
        }

        /// <summary>
        /// Also reachable from the session main window through NewMeasurementAction, which
        /// CreateSession sets.
        /// </summary>
        public void CreateNewMeasurement()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                OrderDetail orderDetail = GetOrderDetail();

                // The dialog offers only the modules allowed for the order detail's Art.
                List<MeasurementModuleInfo> moduleInfos = MeasurementsForModule(orderDetail.Art);

                NewMeasurementWindowWithTemplates newMeasurementWindowWithTemplates = new NewMeasurementWindowWithTemplates
                {
                    Modules = moduleInfos,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen
                };

                // preselect last measurement type that was in NewMeasurementWindowWithTemplates
                newMeasurementWindowWithTemplates.SelectMeasurement(DaltalixSession.SessionData.LastNewMeasurement);

                // restore cursor before showing modal dialog form
                Mouse.OverrideCursor = null;
                // If the user cancels here, the method returns and the finally block resets the
                // cursor.
                newMeasurementWindowWithTemplates.ShowDialog();

                if (newMeasurementWindowWithTemplates.IsCanceled)
                    return;

                Mouse.OverrideCursor = Cursors.Wait;
                MeasurementModule measurementModule;
                string moduleName;

                // A chosen module takes precedence over a chosen template; if the dialog returns
                // neither, nothing is created.
                if (newMeasurementWindowWithTemplates.SelectedModule != null)
                {
                    measurementModule = (MeasurementModule)DaltalixSession.CreateNewMeasurement(newMeasurementWindowWithTemplates.SelectedModule.Name);
                    moduleName = measurementModule.Name;
                }
                else if (newMeasurementWindowWithTemplates.SelectedTemplate != null)
                {
                    measurementModule = DaltalixSession.CreateNewMeasurementFromTemplate(newMeasurementWindowWithTemplates.SelectedTemplate, moduleInfos);
                    // For a template, the default name is the template's file name without its
                    // extension.
                    moduleName = System.IO.Path.GetFileNameWithoutExtension(newMeasurementWindowWithTemplates.SelectedTemplate);
                }
                else
                    return;

                // The default name is the order detail id joined to the module name with an
                // underscore, for example "<id>_<module>", which is then passed through
                // FileIO.GetFreeFile for this directory with the "c11" extension and stripped of
                // that extension.
                moduleName = $"{orderDetail.GetOrderDetailId()}_{moduleName}";
                moduleName = System.IO.Path.GetFileNameWithoutExtension(FileIO.GetFreeFile(Path, moduleName, "c11"));

                // restore cursor before showing modal dialog form
                Mouse.OverrideCursor = null;

                // update module info with order detail data
                if (measurementModule != null)
                {
                    // A failure while copying order data into the module only shows an error, and
                    // the naming step still runs.
                    try
                    {
                        OrderDetailMeasurement.UpdateMeasurementInfo(measurementModule, orderDetail);
                        measurementModule.UpdateUI();
                    }
                    catch(Exception e)
                    {
                        ApplicationMessageHandler.ShowError("Problem with setting order data.", e);
                    }
                }

                TextInputDialog textInputDialog = new TextInputDialog();
                // ValidateText rejects empty names and names whose .c11 file already exists in
                // this directory.
                textInputDialog.TextValidator += ValidateText;
                textInputDialog.Title = "Enter measurement name";
                textInputDialog.LabelText = "Name";
                textInputDialog.Text = moduleName;
                textInputDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                textInputDialog.ShowDialog();

                if (!textInputDialog.IsCanceled)
                {
                    // change name for module and save it
                    measurementModule.File = GenerateFileNameFromName(textInputDialog.Text);
                    DaltalixSession.SaveMeasurement(measurementModule);

                    OrderDetailMeasurement orderDetailMeasurement = new OrderDetailMeasurement(measurementModule);
                    orderDetailMeasurement.Remarks = measurementModule.MeasurementInfo.GetParameterValue("Remark");
                    // Every entry added by this class gets the order detail's KalMethode as its
                    // Comment and the module's "Remark" parameter as its Remarks.
                    orderDetailMeasurement.Comment = orderDetail.KalMethode;
                    orderDetail.Measurements.Add(orderDetailMeasurement);
                    Save();

                    MeasurementAdded?.Invoke(orderDetailMeasurement);

                    ((Elvadex.Gui.MainWindow) DaltalixSession.MainWindow).AddMeasurement(measurementModule);
                    DaltalixSession.MainWindow.Show();
                }
            }
            catch (Exception e)
            {
                ApplicationMessageHandler.ShowError(e);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Lets the user pick one .c11 file and hands it to the overload below.
        /// </summary>
        public void AddExistingMeasurement()
        {
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Filter = "Daltalix Files|*.c11";
                openFileDialog.Title = "Open file";
                openFileDialog.Multiselect = false;
                openFileDialog.InitialDirectory = Path;
                // Runs before the dialog closes. Setting Cancel for a file whose directory string
                // differs from Path keeps the dialog open, so only files directly in this
                // directory get through. Subfolders are rejected as well.
                openFileDialog.FileOk += (sender, args) =>
                {
                    string[] files = openFileDialog.FileNames;

                    for (int i = 0; i < files.Length; i++)
                    {
                        if (System.IO.Path.GetDirectoryName(files[i]) != Path)
                        {
                            ApplicationMessageHandler.ShowError("Only files from the project directory can be selected.");
                            args.Cancel = true;
                            return;
                        }
                    }
                };

                if (openFileDialog.ShowDialog() != true || string.IsNullOrEmpty(openFileDialog.FileName))
                    return;

                // try to load selected measurement
                AddExistingMeasurement(openFileDialog.FileName);
            }
            catch (Exception e)
            {
                ApplicationMessageHandler.ShowError(e);
            }
            finally
            {
                // No wait cursor is set in this method; the reset here still clears any cursor
                // left over from a failure in the overload.
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Adds an existing measurement file to the order detail.
        /// The measurement must be valid for the art of the order detail.
        /// </summary>
        /// <param name="measurementFile"></param>
        public void AddExistingMeasurement(string measurementFile)
        {
            OrderDetail orderDetail = GetOrderDetail();

            // load new measurement
            List<MeasurementModuleInfo> moduleInfos = MeasurementsForModule(orderDetail.Art);
            // The file is loaded and initialised against this directory's session before the Art
            // check, so a rejected file has still been loaded.
            MeasurementModule module = (MeasurementModule)Elvadex.Session.LoadMeasurement(measurementFile, DaltalixSession);
            module.Init(DaltalixSession);

            bool isValidForArt = false;
            foreach (MeasurementModuleInfo moduleInfo in moduleInfos)
            {
                // Compatibility is decided by exact runtime type: the loaded module's type must
                // equal the ModuleClassType of one of the Art's allowed modules.
                if (moduleInfo.ModuleClassType == module.GetType())
                {
                    isValidForArt = true;
                    break;
                }
            }

            if (!isValidForArt)
            {
                ApplicationMessageHandler.ShowMessage("Selected measurement is not valid for this Art.", "", MessageBoxButton.OK, MessageBoxImage.None);
                return;
            }

            OrderDetailMeasurement orderDetailMeasurement = new OrderDetailMeasurement(module)
            {
                Remarks = module.MeasurementInfo.GetParameterValue("Remark")
            };
            orderDetailMeasurement.Comment = orderDetail.KalMethode;

            orderDetail.Measurements.Add(orderDetailMeasurement);
            Save();

            // Unlike CreateNewMeasurement, this path does not add the module to the session main
            // window.
            MeasurementAdded?.Invoke(orderDetailMeasurement);
        }

        /// <summary>
        /// Saves copied measurements as templates in the order detail directory and adds them to the order detail.
        /// Measurements that are incompatible with or older than the current version of the module are skipped.
        /// </summary>
        public void PasteMeasurements()
        {
            // The copy list lives in the application-wide session, so measurements copied from any
            // order detail directory can be pasted here.
            Session session = (Session)App.Session;

            MeasurementModule measurementModule = null;

            foreach (OrderDetailMeasurement orderDetailMeasurement in session.MeasurementsToCopyAsTemplates)
            {
                // An already loaded module instance is reused; otherwise the file is loaded
                // through this directory's session.
                MeasurementModule m = (MeasurementModule)orderDetailMeasurement.Module;

                if (m != null)
                {
                    measurementModule = m;
                }
                else
                {
                    // if measurement module is not loaded load it
                    measurementModule =
                        (MeasurementModule)
                        Elvadex.Session.LoadMeasurement(orderDetailMeasurement.File, DaltalixSession);
                }

                // Incompatible and older versions are only reported and skipped; they are not
                // saved or added.
                if (measurementModule.IsVersionIncompatible)
                {
                    ApplicationMessageHandler.ShowWarningMessage(orderDetailMeasurement.File + "\nis not compatible with the current module version", "");
                }
                else if (measurementModule.IsOlderVersion)
                {
                    ApplicationMessageHandler.ShowMessage(
                        $"{orderDetailMeasurement.File} version is older than the current '{measurementModule.Name}' version,\ncan't be saved as template.",
                        null,
                        MessageBoxButton.OK,
                        MessageBoxImage.None);
                }
                else
                {
                    string name = measurementModule.Name;

                    // parse order id from name
                    string orderId = Utils.ParseOrderId(System.IO.Path.GetFileNameWithoutExtension(orderDetailMeasurement.File));
                    // When an order id can be parsed from the source file name, the template is
                    // named after that id and this directory's detail number. For a directory
                    // "12_A" this gives "<orderId>_12"; otherwise the module name is kept.
                    if (orderId != null)
                    {
                        name = $"{orderId}_{GetDetailNumber()}";
                    }

                    string templateName = FileIO.GetFreeFile(Path, name, "c11");
                    string tempPath = System.IO.Path.Combine(Path, templateName);
                    // The template is written directly into this directory and then goes through
                    // AddExistingMeasurement, so it is reloaded and must still pass the Art check
                    // there.
                    session.MeasurementModulePool.SaveTemplate(
                        measurementModule,
                        tempPath,
                        false);
                    AddExistingMeasurement(tempPath);
                }
            }

            // clear list of templates to copy
            session.MeasurementsToCopyAsTemplates.Clear();
        }

        /// <summary>
        /// Extracts detail number from the name of the order detail directory, or 0 if no number found
        /// </summary>
        /// <returns>(int) number</returns>
        public int GetDetailNumber()
        {
            int number;
            // "12_A" gives 12. A leading part that is not a number also gives 0, because TryParse
            // sets the out value to 0 on failure.
            int firstUnderscoreIndex = Name.IndexOf("_");
            // Only text before an underscore is parsed, so a name such as "12" with no underscore
            // gives 0 even though it is a number.
            if (firstUnderscoreIndex > -1)
            {
                Int32.TryParse(Name.Substring(0, firstUnderscoreIndex), out number);
            }
            else
            {
                number = 0;
            }

            return number;
        }

        private string GenerateFileNameFromName(string name)
        {
            // The name is passed through FileIO.FixExtension with "c11" and placed directly in
            // this directory. The same path is checked by ValidateText and assigned as the module
            // file.
            return System.IO.Path.Combine(Path, FileIO.FixExtension(name, "c11"));
        }

        /// <summary>
        /// Validator attached to the naming dialog in CreateNewMeasurement; each failure shows an
        /// error before returning false.
        /// </summary>
        private bool ValidateText(string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                ApplicationMessageHandler.ShowError("Measurement name must not be empty.");
                return false;
            }

            if (System.IO.File.Exists(GenerateFileNameFromName(name)))
            {
                ApplicationMessageHandler.ShowError("Measurement with name " + name + " exists already.");
                return false;
            }

            return true;
        }

        public OrderDetail GetOrderDetail()
        {
            // only reload order detail when file has changed

            DateTime lastChange;
            List<OrderDetailMeasurement> measurements;

            // A missing order detail file is an IOException. File cannot be null here because the
            // constructor rejects it.
            if (File != null && System.IO.File.Exists(File))
            {
                lastChange = System.IO.File.GetLastWriteTimeUtc(File);

                // Reload happens only when the file is newer than the last load. Save rewrites the
                // file, so the next call after a Save reloads it.
                if (lastChange > _latestChange)
                {
                    // The previous entries are kept so that their module instances can be moved to
                    // the freshly loaded entries below.
                    measurements = _orderDetail?.Measurements;
                    _orderDetail = OrderDetail.Load(File);

                    foreach (OrderDetailMeasurement orderDetailMeasurement in _orderDetail.Measurements)
                    {
                        // only paths relative to OrderDetail.xml file e.g A\dd.c11 are saved in xmlfile
                        // extract relative path and update orderDetailMeasurement.File
                        if (!String.IsNullOrEmpty(orderDetailMeasurement.File))
                        {
                            var splittedPath = orderDetailMeasurement.File.Split(System.IO.Path.DirectorySeparatorChar);

                            // Segment lists are tried from longest to shortest, each joined onto
                            // Path, and the first existing file wins. For "A\dd.c11" the code
                            // tries Path\A\dd.c11 and then Path\dd.c11. If neither exists, File
                            // keeps its stored value.
                            for (int i = 0; i < splittedPath.Length; i++)
                            {
                                string relativePath = splittedPath[splittedPath.Length - 1];
                                for (int j = splittedPath.Length - 2; j >= i; j--)
                                {
                                    relativePath = System.IO.Path.Combine(splittedPath[j], relativePath);
                                }

                                relativePath = System.IO.Path.Combine(path1: Path, path2: relativePath);

                                if (System.IO.File.Exists(relativePath))
                                {
                                    orderDetailMeasurement.File = relativePath;
                                    break;
                                }
                            }

                            // copy Meassurement instance that was in loaded order detail, this instance could already be open
                            if (measurements != null)
                            {
                                foreach (OrderDetailMeasurement m in measurements)
                                {
                                    if (orderDetailMeasurement.File == m.File)
                                    {
                                        orderDetailMeasurement.Module = m.Module;
                                    }
                                }
                            }
                        }
                    }

                    // The timestamp is updated only after a successful load and path fix-up, so a
                    // load that throws is retried on the next call.
                    _latestChange = lastChange;
                }
            }
            else
            {
                throw new IOException("Invalid order detail directory for order " + OrderDir.Path);
            }

            return _orderDetail;
        }

        public void Save()
        {
            // Writes the cached order detail into the directory, which changes the file's write
            // time and makes the next GetOrderDetail call reload it.
            _orderDetail?.Save(Path);
        }

        /// <summary>
        /// Expects GetOrderDetail to have run already, because it removes the entry from the cached
        /// _orderDetail list.
        /// </summary>
        public void DeleteMeasurement(OrderDetailMeasurement orderDetailMeasurement, bool deleteFile = true)
        {
            // delete file
            if (deleteFile)
                System.IO.File.Delete(orderDetailMeasurement.File);

            // remove measurement
            _orderDetail.Measurements.Remove(orderDetailMeasurement);

            // The field is read instead of the DaltalixSession property, so no session is created
            // just to remove a measurement from it.
            if (_daltalixSession != null)
            {
                // close measurement
                _daltalixSession.RemoveMeasurementToSession(orderDetailMeasurement.Module);
            }

            // The order detail is saved after removal, so the file on disk no longer lists the
            // measurement.
            Save();
        }
    }
}
