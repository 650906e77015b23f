/*
 * Keeps one shared session that holds the active SessionData, a web service wrapper built from
 * that data's address, and the reading and writing of the order view file. GetInstance builds the
 * instance on its first call. It loads saved order-management data when that file exists and
 * otherwise saves a fresh production instance, then switches to production mode, which creates
 * LEDBService. Setting OperationMode swaps SessionData between the kept production data and a new
 * test instance, and recreates LEDBService each time. LoadOrders turns the tab-separated view file
 * into OrderDir objects, and SaveOrdersView writes the same format back.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using Elvadex.Common;
using Elvadex.ProjectManagement.Data;
using System.IO;
using Elvadex.Common.IO;
using Elvadex.MeasurementModules;
using LE_DB_Connector;

namespace Elvadex.ProjectManagement
{
    /// <summary>
    /// Session stores current variables in effect.
    /// </summary>
    public class Session
    {
        public const char ORDER_DETAIL_SEPARATOR = '\t';

        private readonly App app;
        private OperationMode operationMode;
        /// <summary>
        /// The single shared instance, created lazily by GetInstance; the app passed on later calls
        /// is ignored.
        /// </summary>
        static Session session;
        /// <summary>
        /// The production data kept aside so that switching back to Production restores it after a
        /// Development or Testing session.
        /// </summary>
        private SessionData productionSessionData;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Session GetInstance(App app)
        {
            if (Session.session == null)
            {
                Session.session = new Session(app);
                SessionData data = SessionData.CreateProductionInstance();
                try
                {
                    // Any exception from loading, such as an unreadable file, is swallowed and
                    // leaves data as the fresh production instance.
                    if (File.Exists(Paths.OrderManagementSessionFile))
                    {
                        SessionData orderManagementData = ObjectUtils.LoadDataContract<SessionData>(Paths.OrderManagementSessionFile);
                        // When the saved data has no OrderPaths, only its view definition file is
                        // taken over and all other settings come from the fresh production
                        // instance.
                        if (orderManagementData.OrderPaths == null)
                        {
                            data.ViewDefinitionFile = orderManagementData.ViewDefinitionFile;
                        }
                        else
                        {
                            data = orderManagementData;
                        }
                    }
                    else
                    {
                        data.Save();
                    }
                }
                catch (Exception)
                {
                }

                // The production data must be stored before OperationMode is set, because the
                // Production branch of the setter copies productionSessionData into SessionData
                // and then builds LEDBService from its address.
                Session.session.SessionData = data;
                Session.session.productionSessionData = data;
                Session.session.OperationMode = OperationMode.Production;
            }

            return Session.session;
        }

        /// <summary>
        /// GetInstance is on singleton pattern.
        /// All access to session is done by GetInstance.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Session(App app)
        {
            this.app = app;
            // Starts empty, so callers can add templates without a null check.
            MeasurementsToCopyAsTemplates = new List<OrderDetailMeasurement>();
        }

        public OperationMode OperationMode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return operationMode;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                operationMode = value;
                // Development and Testing each get a new test instance on every set, so changes
                // made to earlier test data are not carried over.
                if (value == OperationMode.Production)
                {
                    SessionData = productionSessionData;
                }
                else if (value == OperationMode.Development)
                {
                    SessionData = SessionData.CreateTestInstance();
                }
                else if (value == OperationMode.Testing)
                {
                    SessionData = SessionData.CreateTestInstance();
                }

                // Recreated on every assignment, even when the mode is unchanged, so the service
                // always points at the current SessionData's address.
                this.LEDBService = new LEDBWSWrapper(this.SessionData.LEDBWebserviceAddress);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetFreeFile(string path, string name, string fileExtension)
        {
            return FileIO.GetFreeFile(path, name, fileExtension);
        }

        /// <summary>
        /// Stays null until OperationMode is first set, which GetInstance does before returning.
        /// </summary>
        public LE_DB_Connector.LEDBWSWrapper LEDBService{ get; private set; }

        public MeasurementModulePool MeasurementModulePool
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return app.MeasurementModulePool;
            }
        }

        public SessionData SessionData{ get; private set; }

        public List<OrderDetailMeasurement> MeasurementsToCopyAsTemplates{ get; private set; }


        /// <summary>
        /// Loads the order directories listed in the view definition file, looking in the archive
        /// when an order is not found in the projects root directory.
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<OrderDir> LoadOrders()
        {
            // Maps each order key to its distinct detail names. For example, the lines "A-7\tx"
            // and "A-7\ty" give A-7 → [x, y].
            Dictionary<string, List<string>> orderDetailDirs = new Dictionary<string, List<string>>();
            if (File.Exists(SessionData.ViewDefinitionFile))
            {
                foreach (string line in FileIO.ReadTextFromFile(SessionData.ViewDefinitionFile).Split(new char[] { '\n' }))
                {
                    if (!string.IsNullOrEmpty(line))
                    {
                        // Trim removes the carriage return left by splitting on '\n' alone. Lines
                        // without exactly one tab are skipped.
                        string[] row = line.Trim().Split(new char[] { ORDER_DETAIL_SEPARATOR });
                        if (row.Length == 2)
                        {
                            if (!orderDetailDirs.ContainsKey(row[0]))
                            {
                                orderDetailDirs.Add(row[0], new List<string>());
                            }
                            if (!orderDetailDirs[row[0]].Contains(row[1]))
                            {
                                orderDetailDirs[row[0]].Add(row[1]);
                            }
                        }
                    }
                }
            }
            List<OrderDir> orderDirs = new List<OrderDir>();

            // Each configured root is checked and throws when it is unset or missing, even if the
            // view file listed no orders.
            foreach (OrderPaths orderPaths in SessionData.OrderPaths)
            {
                string projectsRootDir = orderPaths.ProjectsRootDir;
                string projectsArchiveRootDir = orderPaths.ProjectsArchiveRootDir;
                if (projectsRootDir == null)
                {
                    throw new Exception("Orders path not set.");
                }
                if (!Directory.Exists(projectsRootDir))
                {
                    throw new Exception("Orders path " + projectsRootDir + " doesn't exists.");
                }
                if (orderDetailDirs.Count > 0)
                {
                    string[] orderDirAll = Directory.GetDirectories(projectsRootDir);
                    foreach (KeyValuePair<string, List<string>> orderVisible in orderDetailDirs)
                    {
                        string key = orderVisible.Key;
                        // The text before the first '-' selects the category, so the key "A-7" is
                        // looked up only under roots whose Category is "A".
                        if (key.Split('-')[0] == orderPaths.Category)
                        {
                            // The order's directory is looked for under the projects root first,
                            // and the archive is tried only when it is not found there.
                            string value = GetPath(key, orderDirAll);
                            if (value != null)
                            {
                                orderDirs.Add(new OrderDir(value, orderVisible.Value));
                            }
                            if (value == null && !string.IsNullOrEmpty(projectsArchiveRootDir))
                            {
                                value = GetArchivePath(key, projectsArchiveRootDir);
                                if (value != null)
                                {
                                    orderDirs.Add(new OrderDir(value, orderVisible.Value));
                                }
                            }
                            if (value == null)
                            {
                                // A missing order is reported to the user and skipped, and loading
                                // continues with the next key.
                                ApplicationMessageHandler.ShowMessage(key + " order directory not found.", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.None);
                            }
                        }
                    }
                }
            }
            return orderDirs;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetPath(object orderVisible, object orderDirsAll)
        {
            if (orderDirsAll != null)
            {
                foreach (string orderDirPath in (string[])orderDirsAll)
                {
                    string orderDirName = Path.GetFileName(orderDirPath);
                    if (orderDirName.StartsWith((string)orderVisible))
                    {
                        return orderDirPath;
                    }
                }
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetArchivePath(object orderVisible, object archiveDir)
        {
            // Archive folders are grouped by number ranges, so the key must contain a number that
            // ParseNumber can read. Otherwise nothing is searched.
            int? orderNumber = DocumentIdFormat.ParseNumber((string)orderVisible);

            if (orderNumber.HasValue)
            {
                string[] rangeDirs = Directory.GetDirectories((string)archiveDir);

                foreach (string rangeDirPath in rangeDirs)
                {
                    string rangeDirName = Path.GetFileName(rangeDirPath);

                    int[] orderRange = DocumentIdFormat.GetOrderRange(rangeDirName);
                    if (orderRange != null)
                    {
                        int lower = orderRange[0];
                        int upper = orderRange[1];
                        // Bounds are inclusive. For example, order 1500 falls in a folder whose
                        // range parses to [1000, 1999].
                        if (orderNumber >= lower && orderNumber <= upper)
                        {
                            // Only the first range folder that contains the number is searched. If
                            // the order is not in it, null is returned and later ranges are not
                            // tried.
                            return GetPath(orderVisible, Directory.GetDirectories(rangeDirPath));
                        }
                    }
                }
            }

            return null;
        }
        #region Save order view
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SaveOrdersView(List<OrderDir> orderDirs)
        {
            // With no view file configured, nothing is written.
            if (string.IsNullOrEmpty(SessionData.ViewDefinitionFile))
            {
                return;
            }
            StringBuilder sb = new StringBuilder();
            foreach (OrderDir orderDir in orderDirs)
            {
                foreach (OrderDetailDir orderDetailDir2 in orderDir.GetOrderDetailDirs())
                {
                    // Writes one "order\tdetail" line per detail directory, the format LoadOrders
                    // reads back. An order with no detail directories writes no line and drops out
                    // of the view.
                    sb.AppendLine(orderDir.Name + '\t' + orderDetailDir2.Name);
                }
            }
            FileIO.WriteTextToFile(SessionData.ViewDefinitionFile, sb.ToString(), false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SaveOrdersView(List<OrderDetailDir> orderDetailDirs)
        {
            if (string.IsNullOrEmpty(SessionData.ViewDefinitionFile))
            {
                return;
            }
            StringBuilder sb = new StringBuilder();
            foreach (OrderDetailDir orderDetailDir2 in orderDetailDirs)
            {
                // Uses the order's Id rather than the directory name as the key, so the line still
                // matches by prefix when the directory name is longer than the Id.
                sb.AppendLine(orderDetailDir2.OrderDir.GetOrder().Id + '\t' + orderDetailDir2.Name);
            }

            FileIO.WriteTextToFile(SessionData.ViewDefinitionFile, sb.ToString(), false);
        } 
        #endregion save view

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Save()
        {
            // Only production data is persisted. Test data from the other modes is never saved,
            // and the result is true in every case.
            if (this.OperationMode == OperationMode.Production)
            {
                SessionData.Save();
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public OrderDir CreateOrder(Order order)
        {
            string orderDir = null;
            foreach (OrderPaths orderPaths in SessionData.OrderPaths)
            {
                // The category is the Id text before the first '-'. If several OrderPaths share
                // that category, the last one's root is used.
                if (order.Id.Split(new char[] {'-'})[0] == orderPaths.Category)
                {
                    orderDir = orderPaths.ProjectsRootDir;
                }
            }

            if (orderDir == null)
            {
                ApplicationMessageHandler.ShowMessage("Orders root dir not set. GetInstance orders first.", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.None);
                return null;
            }

            string orderPath;
			try
            {
                orderPath = Path.Combine(orderDir, order.Id);
                // CreateDirectory does nothing when the directory already exists, so creating an
                // existing order still returns its OrderDir.
                Directory.CreateDirectory(orderPath);
            }
            catch (Exception e)
            {
                ApplicationMessageHandler.ShowError("File save error.", e);
                return null;
            }
			return new OrderDir(orderPath);
		}
    }
}
