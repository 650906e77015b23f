using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Elvadex.Common;
using Elvadex.Common.IO;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Legacy;
using System.Data;
using System.Text;
using Elvadex.Common.Data;
using CopyProtectorLib;
using System.Threading;

namespace Elvadex.Hardware
{
    /// <summary>
    /// It stores all the drivers currently installed on the computer
    /// 
    /// </summary>
    public sealed class DeviceDriverPool
    {
        /// <summary>
        /// Placeholder manufacturer name for demo driver instances.
        /// </summary>
        public const String DemoDevicesManufacturer = "Talvotro Labor GmbH";

        private readonly String driverNamespace;
        private String driversPath;

        /// <summary>
        /// How many drivers are used in daltalixs.
        /// Target dictionary key is string: manufacturer + model + version.
        /// Value is how much times is driver used in daltalixs. 
        /// </summary>
        public static Dictionary<string, int> DeviceUsageRanking;

        private List<FieldProbeDriver> fieldProbeDrivers;
        /// <summary>
        /// Contains information about all loaded driver dlls. 
        /// </summary>
        /// <remarks>
        /// DataTable enables queries with various devices properties like interface and device model.
        /// </remarks>
        private DataTable devicesTable;

        private static DeviceDriverPool instance;

        #region Devices Table
        /// <summary>
        /// Table with all loaded drivers.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1044:PropertiesShouldNotBeWriteOnly")]
        public DataTable DevicesTable
        {
            get { return this.devicesTable; }
            private set { this.devicesTable = value; }
        }
        #endregion

        /// <summary>
        /// The single pool instance. Drivers are loaded on first access.
        /// </summary>
        public static DeviceDriverPool Instance
        {
            get
            {
                // The check and the assignment are not locked. Concurrent first accesses can each
                // build a pool and scan the folders, and the last one assigned wins.
                DeviceDriverPool pool = instance;

                if (pool == null)
                {
                    pool = new DeviceDriverPool(Elvadex.Common.IO.Paths.DriversPath,
                        Globals.ApplicationDevelopmentMode ? @"c:\Users\developer\workspace\Daltalix\Src\Daltalix 10\bin\Debug\drivers\" : Elvadex.Common.IO.Paths.LegacyDriversPath);
                    instance = pool;
                }

                return pool;
            }
        }

        private DeviceDriverPool(String driversPath, String legacyDriversPath)
        {
            // This is a file search pattern, for example "Elvadex.Hardware.Drivers*.dll", used
            // with Directory.GetFiles.
            driverNamespace = GetType().Namespace + ".Drivers*.dll";
            FillDevicesDataTable(driversPath, legacyDriversPath);
        }

        #region Static
        #region Device Driver Usage



        /// <summary>
        /// Gets the usage rank for specified device.
        /// </summary>
        /// <param name="manufacturer">Device manufacturer.</param>
        /// <param name="model">Device model.</param>
        /// <param name="version">Driver version.</param>
        /// <returns>Number how many times device was used in daltalixs.
        /// Device with highest rank should be ranked to the top.</returns>
        public static int GetDeviceUsageRank(String manufacturer, String model, Single version)
        {
            String deviceKey = CreateDeviceUsageDictionaryKey(manufacturer, model, version);

            // Until the ranking is set, every device ranks 0.
            if (DeviceUsageRanking == null)
                return 0;

            if (DeviceUsageRanking.ContainsKey(deviceKey))
                return DeviceUsageRanking[deviceKey];
            return 0;
        }


        /// <summary>
        /// Creates unique key for device driver usage statistics.
        /// </summary>
        /// <param name="manufacturer">Device manufacturer.</param>
        /// <param name="model">Device model.</param>
        /// <param name="version">Driver version.</param>
        /// <returns>Unique key for dictionary.</returns>
        public static String CreateDeviceUsageDictionaryKey(String manufacturer, String model, Single version)
        {
            StringBuilder buff = new StringBuilder(manufacturer);
            // Only the model is upper-cased, so the manufacturer must match in case. Version uses
            // culture formatting, so for example "ACME_X1_1.5".
            buff.Append("_").Append(model == null ? "" : model.ToUpper()).Append("_").Append(version);
            return buff.ToString();
        }
        #endregion
        #region Table Functions

        /// <summary>
        /// Creats a DataTable instance that containes all the columns necessary to hold information about drivers
        /// </summary>
        /// <returns> a DataTable instance with all the necessary columns</returns>
        public static DataTable CreateDevicesTable()
        {
            DataTable res = new DataTable("DevicesTable");

            res.Columns.Add(new DataColumn(DevicesTableColumns.MANUFACTURER.ToString(), typeof(String)));
            res.Columns.Add(new DataColumn(DevicesTableColumns.DEVICEMODEL.ToString(), typeof(String)));
            res.Columns.Add(new DataColumn(DevicesTableColumns.DEVICESENSOR.ToString(), typeof(String)));
            res.Columns.Add(new DataColumn(DevicesTableColumns.DEVICETYPE.ToString(), typeof(String)));
            res.Columns.Add(new DataColumn(DevicesTableColumns.DEVICETYPENAME.ToString(), typeof(String)));
            res.Columns.Add(new DataColumn(DevicesTableColumns.INTERFACES.ToString(), typeof(String)));
            res.Columns.Add(new DataColumn(DevicesTableColumns.DRIVERVERSION.ToString(), typeof(Single)));
            res.Columns.Add(new DataColumn(DevicesTableColumns.DALTALIXVERSION.ToString(), typeof(Single)));
            res.Columns.Add(new DataColumn(DevicesTableColumns.CLASSTYPE.ToString(), typeof(Type)));
            res.Columns.Add(new DataColumn(DevicesTableColumns.DRIVERDLL.ToString(), typeof(String)));
            res.Columns.Add(new DataColumn(DevicesTableColumns.DRIVERINSTANCE.ToString(), typeof(DeviceDriver)));
            res.Columns.Add(new DataColumn(DevicesTableColumns.USAGERANK.ToString(), typeof(Int32)));

            return res;
        }

        private void FillDevicesDataTable(String path, String pathLegacy)
        {
            this.FillDetailsData(path, pathLegacy);
        }

        /// <summary>
        /// Loads the driver dlls with several work threads.
        /// </summary>
        private void FillDetailsDataParallel(String path, String pathLegacy)
        {
            // Sets up the same work as FillDetailsData, but it keeps only the first usable driver
            // from each dll and does not fill fieldProbeDrivers.
            driversPath = path;

            if (!Directory.Exists(driversPath))
                throw new ArgumentException(driversPath + " directory doesn't exists.");

            ParallelProcessor<String, DriverFileOutput> masterProcessor =
               new ParallelProcessor<String, DriverFileOutput>
            (
                new DriverFileLoader(), ApartmentState.MTA
            );

            String[] files = Directory.GetFiles(driversPath, driverNamespace, SearchOption.AllDirectories);

            for (int i = 0; i < files.Length; i++)
            {
                String file = files[i];

                masterProcessor.PutWork(file);
            }

            // All dlls must have finished loading before the table is built. Results are read only
            // after the workers stop.
            masterProcessor.WaitForFinishAndStop();

            DevicesTable = CreateDevicesTable();

            var results = masterProcessor.GetResults();

            // DoWork returns null for a dll without a usable driver. AddDriverRows skips a null
            // driver, but a null result item itself would throw here.
            foreach (var di in results)
            {
                AddDriverRows(DevicesTable, di.Driver, di.File);
            }

            new Elvadex.Hardware.Legacy.Daltalix10DriverLoader().LoadDriversFromPath(pathLegacy, this.DevicesTable);
        }

        private void FillDetailsData(String path, String pathLegacy)
        {
            driversPath = path;

            // A missing drivers folder throws. Because this runs from the constructor, the first
            // Instance access fails.
            if (!Directory.Exists(driversPath))
                throw new ArgumentException(driversPath + " directory doesn't exists.");

            DevicesTable = CreateDevicesTable();

            bool internalComputer = CopyProtectorLib.Utils.CheckAITComputer();

            fieldProbeDrivers = new List<FieldProbeDriver>();

            // This matches files such as "Elvadex.Hardware.Drivers.X.dll" anywhere below the
            // folder.
            String[] files = Directory.GetFiles(driversPath, driverNamespace, SearchOption.AllDirectories);

            for (int i = 0; i < files.Length; i++)
            {
                String file = files[i];

                // A dll that fails to load throws here and stops the whole fill; if some types in
                // it cannot be loaded, the ones that did load are still scanned.
                Assembly assembly = Assembly.LoadFrom(file);
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    types = ex.Types;
                }

                for (int j = 0; j < types.Length; j++)
                {
                    Type t = types[j];

                    if (t == null || t.IsAbstract)
                        continue;

                    // Only concrete DeviceDriver subclasses that carry DeviceDriverAttribute,
                    // including inherited ones, are instantiated. One without a public
                    // parameterless constructor, or whose constructor throws, is reported and
                    // the scan continues.
                    if (!(t.IsDefined(typeof(DeviceDriverAttribute), true) && typeof(DeviceDriver).IsAssignableFrom(t)))
                        continue;

                    DeviceDriver d;
                    try
                    {
                        d = (DeviceDriver)Activator.CreateInstance(t);
                    }
                    catch (Exception ex)
                    {
                        ApplicationMessageHandler.ShowError(ex);
                        continue;
                    }

                    // A driver is listed when its version is above 0.7 and it is not
                    // internal-only. Development mode or an internal computer lists every driver.
                    if ((d.Version > DeviceDriver.NOT_TESTED_VERSION1 && !d.DriverForInternalUse) || Globals.ApplicationDevelopmentMode || internalComputer)
                    {
                        FieldProbeDriver fieldProbe = d as FieldProbeDriver;

                        if (fieldProbe != null)
                        {
                            fieldProbeDrivers.Add(fieldProbe);
                        }

                        AddDriverRows(DevicesTable, d, file);
                    }
                }
            }

            // Legacy drivers are added after the current ones into the same table, so current
            // drivers appear first in searches.
            new Elvadex.Hardware.Legacy.Daltalix10DriverLoader().LoadDriversFromPath(pathLegacy, this.DevicesTable);
        }

        /// <summary>
        /// Creates device display name from model, manufacturer and type.
        /// </summary>
        /// <param name="manufacturer">Device manufacturer.</param>
        /// <param name="model">Device model.</param>
        /// <param name="type">Device type.</param>
        /// <returns>Device display name.</returns>
        public static String CreateDeviceName(String manufacturer, String model, String type)
        {
            // Demo models are shown as the bare model name. Real devices show as "model
            // manufacturer type".
            return IsRealDevice(model) ? String.Format("{0} {1} {2}", model, manufacturer, type) : model;
        }


        /// <summary>
        /// Checks whether it's real or placeholder driver.
        /// </summary>
        /// <param name="deviceModel"></param>
        /// <returns></returns>
        public static bool IsRealDevice(string deviceModel)
        {
            // A null model counts as a real device.
            if (deviceModel == null)
                return true;

            deviceModel = deviceModel.ToUpper();

            return !deviceModel.StartsWith("DEMO");
        }

        /// <summary>
        /// Adds one row per model of the driver to the table. Field probe drivers get one row per probe and sensor.
        /// </summary>
        /// <param name="table">The DataTable.</param>
        /// <param name="driver">The driver instance.</param>
        /// <param name="file">The loaded file.</param>
        private static void AddDriverRows(DataTable table, DeviceDriver driver, String file)
        {
            // Null input is ignored so that a failed load does not stop the table fill.
            if (table == null || driver == null)
                return;

            FieldProbeDriver fieldProbe = driver as FieldProbeDriver;

            if (fieldProbe != null)
            {
                // Each probe/sensor pair becomes one row. When the sensor is null, the probe name
                // is stored as the sensor and the driver's current model is used as the model.
                foreach (var description in fieldProbe.GetProbeSensorDescription())
                {
                    String model = description.Probe;
                    String sensor = description.Sensor;

                    if (sensor == null)
                    {
                        model = driver.Models.ValueAsString;
                        sensor = description.Probe;
                    }

                    DataRow row = table.NewRow();
                    FillTableRow(row, driver, model, sensor, file);
                    table.Rows.Add(row);
                }

                return;
            }

            // Ordinary drivers get one row per predefined model. An empty list adds no rows.
            String[] models = driver.Models.PredefinedValues;

            for (int i = 0; i < models.Length; i++)
            {
                DataRow row = table.NewRow();
                FillTableRow(row, driver, models[i], null, file);
                table.Rows.Add(row);
            }
        }

        /// <summary>
        /// Adapts a moved row into the DataColumns of the class DevicesTable
        /// </summary>
        /// <param name="dataRow">Moved row from another table.</param>
        /// <param name="driver">The driver instance.</param>
        /// <param name="model">The device model.</param>
        /// <param name="sensor">The sensor.</param>
        /// <param name="file">The loaded file.</param>
        public static void FillTableRow(DataRow dataRow, DeviceDriver driver, String model, String sensor, String file)
        {
            // The manufacturer is cleaned here so that CreateQueryString, which cleans the search
            // term the same way, can match it.
            dataRow[DevicesTableColumns.MANUFACTURER.ToString()] = CleanManufacturerName(driver.Manufacturer);
            dataRow[DevicesTableColumns.DEVICEMODEL.ToString()] = (model == null ? "" : model.ToUpper());
            dataRow[DevicesTableColumns.DEVICESENSOR.ToString()] = (sensor == null ? "" : sensor.ToUpper());

            dataRow[DevicesTableColumns.DEVICETYPE.ToString()] = driver.DeviceType.AssemblyQualifiedName;
            dataRow[DevicesTableColumns.DEVICETYPENAME.ToString()] = driver.DeviceTypeName;
            dataRow[DevicesTableColumns.INTERFACES.ToString()] = driver.Interface != null ? GetInterfacesString(driver.Interface.PredefinedValues) : "";
            dataRow[DevicesTableColumns.DRIVERVERSION.ToString()] = driver.Version;

            dataRow[DevicesTableColumns.DALTALIXVERSION.ToString()] = driver.DaltalixVersion;
            dataRow[DevicesTableColumns.CLASSTYPE.ToString()] = driver.GetType();
            dataRow[DevicesTableColumns.DRIVERDLL.ToString()] = file;
            // Instances are created on demand by CreateTypeInstance, so this column stays empty.
            dataRow[DevicesTableColumns.DRIVERINSTANCE.ToString()] = null;
            // The rank key uses the raw manufacturer, not the cleaned one. It must match the key
            // format used to fill DeviceUsageRanking.
            dataRow[DevicesTableColumns.USAGERANK.ToString()] = GetDeviceUsageRank(driver.Manufacturer, model, driver.Version);
        }

        /// <summary>
        /// Adapts a moved row into the DataColumns of the class DevicesTable
        /// </summary>
        /// <param name="dataRow">Moved row from another table.</param>
        /// <param name="driver">The driver instance.</param>
        public static void FillTableRow(DataRow dataRow, DeviceDriver driver)
        {
            // Unlike the overload above, the manufacturer is stored uncleaned and no sensor or
            // file is written.
            dataRow[DevicesTableColumns.MANUFACTURER.ToString()] = driver.Manufacturer;
            dataRow[DevicesTableColumns.DEVICEMODEL.ToString()] = driver.Models.ValueAsString == null ? "" : driver.Models.ValueAsString.ToUpper();
            dataRow[DevicesTableColumns.DEVICETYPE.ToString()] = driver.DeviceType.AssemblyQualifiedName;
            dataRow[DevicesTableColumns.DEVICETYPENAME.ToString()] = driver.DeviceTypeName;
            dataRow[DevicesTableColumns.INTERFACES.ToString()] = driver.Interface != null ? GetInterfacesString(driver.Interface.PredefinedValues) : "";
            dataRow[DevicesTableColumns.DRIVERVERSION.ToString()] = driver.Version;
            dataRow[DevicesTableColumns.DALTALIXVERSION.ToString()] = driver.DaltalixVersion;
            dataRow[DevicesTableColumns.CLASSTYPE.ToString()] = driver.GetType();
            dataRow[DevicesTableColumns.DRIVERDLL.ToString()] = null;
            dataRow[DevicesTableColumns.DRIVERINSTANCE.ToString()] = null;
            dataRow[DevicesTableColumns.USAGERANK.ToString()] = GetDeviceUsageRank(driver.Manufacturer,driver.Models.ValueAsString, driver.Version);
        }

        /// <summary>
        /// Simple calls the method that FillTableRow(DevicesTable, driver) does.
        /// </summary>
        /// <param name="table">The DataTable</param>
        /// <param name="driver">The Driver</param>
        /// <returns>Generated DataRow</returns>
        [Obsolete]
        public static DataRow AddRowToTable(DataTable table, DeviceDriver driver)
        {

            if (table == null || driver == null)
                return null;

            DataRow dr = table.NewRow();
            FillTableRow(dr, driver);

            table.Rows.Add(dr);

            return dr;

        }
        #endregion
        /// <summary>
        /// Transforms the array containing the possible interfaces to a string
        /// </summary>
        /// <param name="array">input</param>
        /// <returns>String with the interfaces are separated by "," </returns>
        public static String GetInterfacesString(String[] array)
        {
            StringBuilder interfaces = new StringBuilder();

            // A null array throws. Callers check driver.Interface before passing PredefinedValues.
            for (int i = 0; i < array.Length; i++)
            {
                String s = array[i];

                // A GPIB entry is kept only when it is exactly "GPIB". Numbered forms such as
                // "GPIB0" are skipped, so each driver lists GPIB once.
                if (s.StartsWith(Comunication.Interfaces.GPIB.ToString()))
                {
                    // The comparison uses StartsWith and is case-sensitive.
                    if (s.Length != Comunication.Interfaces.GPIB.ToString().Length)
                        continue;
                }

                if (interfaces.Length > 0)
                    interfaces.Append(',');

                interfaces.Append(s);
            }

            return interfaces.ToString();
        }

        /// <summary>
        /// Unifies original manufacturer name:
        /// dashes and underscores are replaced by blanks and the name is converted to upper case.
        /// </summary>
        /// <param name="manufacturer">Original driver manufacturer.</param>
        /// <returns>Unified manufacturer name.</returns>
        public static string CleanManufacturerName(string manufacturer)
        {
            if (manufacturer == null)
                return null;

            // Example: "Foo-Bar_Inc" becomes "FOO BAR INC".
            return manufacturer.Replace("-", " ").Replace("_", " ").ToUpper();
        }

        #endregion
        #region Instanz members

        /// <summary>
        /// Searches the DataTable containing all the driver information for drivers with the specified manufacturer, model and interface and returns an array with found results.
        /// </summary>
        /// <param name="manufacturer">The desired manufacturer.</param>
        /// <param name="model">The desired model.</param>
        /// <param name="interfce">The desired interface.</param>
        /// <returns></returns>
        public DeviceDriver[] GetDriverInstances(String manufacturer, String model, String interfce)
        {
            if (manufacturer == null || model == null)
                return null;

            // The C11 drivers are listed before the C10 legacy drivers in the result, and only C11
            // results are filtered.
            Type[] types = SearchForDevices(null, manufacturer, model, interfce, null, DeviceDriver.DALTALIX_VERSION.C11);
            Type[] legacyTypes = SearchForDevices(null, manufacturer, model, interfce, null, DeviceDriver.DALTALIX_VERSION.C10);

            bool internalComputer = CopyProtectorLib.Utils.CheckAITComputer();

            List<DeviceDriver> ds = new List<DeviceDriver>();

            for (int i = 0; i < types.Length; i++)
            {
                DeviceDriver driver = CreateTypeInstance(types[i]);

                // Same visibility rule as during loading. Legacy drivers below are added without
                // this check.
                if ((driver.Version > DeviceDriver.NOT_TESTED_VERSION1 && !driver.DriverForInternalUse) || Globals.ApplicationDevelopmentMode || internalComputer)
                    ds.Add(driver);
            }

            for (int i = 0; i < legacyTypes.Length; i++)
            {
                ds.Add(CreateTypeInstance(legacyTypes[i]));
            }

            return ds.ToArray();
        }
        #region Driver Instantiation

        /// <summary>
        /// Create an instance of a driver with the desired properties
        /// </summary>
        /// <param name="di">info about the driver to load.</param>
        /// <returns></returns>
        public DeviceDriver CreateDriverInstance(DeviceDriverInfo di)
        {
            // Builds the driver from the stored info and then copies the info back onto it, so the
            // instance reflects the saved settings.
            DeviceDriver driver = CreateDriverInstance(di.DeviceType.Type, di.Manufacturer, di.Models.ValueAsString, di.DriverVersion, di.DaltalixVersion);

            di.SynchronizeWithDriver(driver);

            return driver;
        }

        /// <summary>
        /// Create an instance of a driver with the desired properties. the interface property isn't used here
        /// </summary>
        /// <param name="deviceType">The desired type of drivers.</param>
        /// <param name="manufacturer">The desired manufacturer.</param>
        /// <param name="model">The desired model.</param>
        /// <param name="driverVersion">The desired version.</param>
        /// <param name="daltalixVersion">Version of the driver - it exists in both "old" and "new" Daltalix software.</param>
        /// <returns></returns>
        public DeviceDriver CreateDriverInstance(
                                                Type deviceType,
                                                String manufacturer,
                                                String model,
                                                Single? driverVersion,
                                                DeviceDriver.DALTALIX_VERSION daltalixVersion = DeviceDriver.DALTALIX_VERSION.C11)
        {
            if (manufacturer == null || model == null)
                return null;

            bool useNoVersion = false;

            Single? version = driverVersion;

            // A version of -1 means "any version". It is turned into a null filter so that
            // SearchForDevices skips the DRIVERVERSION condition.
            if (driverVersion != null && driverVersion == -1)
            {
                version = null;
                useNoVersion = true;
            }

            var types = SearchForDevices(deviceType, manufacturer, model, null, version, daltalixVersion);

            if (types.Length != 0)
            {
                //normal devices
                int index = useNoVersion ? types.Length - 1 : 0;

                DeviceDriver d = CreateTypeInstance(types[index]);

                // The found row may match only by prefix, so the requested model name is written
                // back into the instance.
                d.Models.ValueAsString = model;

                return d;
            }
            
            ApplicationMessageHandler.ShowError(deviceType != null ? 
                String.Format("Driver for device '{0} {1} {2} v{3} {4}' is not available.", deviceType.Name, manufacturer, model, driverVersion, daltalixVersion) :
                String.Format("Driver for device '{0} {1} v{2} {3}' is not available.", manufacturer, model, driverVersion, daltalixVersion));

            //demo device; when the demo device itself is missing there is nothing left to fall back to
            if (manufacturer == DemoDevicesManufacturer && model == "Demo")
                return null;

            return CreateDriverInstance(deviceType, DemoDevicesManufacturer, "Demo", 1.0f);
        }

        /// <summary>
        /// Searches the database to check the desired parameters
        /// </summary>
        /// <param name="deviceType">The type of the device for wich we want to search</param>
        /// <param name="manufacturer">The desired manufacturer.</param>
        /// <param name="model">The desired model.</param>
        /// <param name="interfce">the interface of the device wich we want to use</param>
        /// <param name="version">the version of the driver</param>
        /// <param name="daltalixVersion">the daltalix version of the driver wich we want</param>
        /// <returns></returns>
        private Type[] SearchForDevices(Type deviceType, String manufacturer, String model, String interfce, Object version, DeviceDriver.DALTALIX_VERSION daltalixVersion = DeviceDriver.DALTALIX_VERSION.All)
        {
            if (manufacturer == null || model == null)
                return new Type[0];

            String filter = CreateQueryString(deviceType, manufacturer.Trim(), model.Trim(), interfce, version, daltalixVersion);

            // DataTable.Select throws on a malformed filter expression, which is why values pass
            // through EscapeQueryValue.
            DataRow[] rows = DevicesTable.Select(filter);

            List<Type> list = new List<Type>();

            if (rows.Length != 0)
            {
                foreach (var row in rows)
                {
                    list.Add((Type)row[DevicesTableColumns.CLASSTYPE.ToString()]);
                }

                return list.ToArray();
            }

            /*if a driver is not found with the specific model, a driver whose model the requested one starts with is taken*/
            filter = CreateQueryString(deviceType, manufacturer, null, interfce, null, daltalixVersion);
            rows = DevicesTable.Select(filter);

            foreach (var row in rows)
            {
                String rowModel = (String)row[DevicesTableColumns.DEVICEMODEL.ToString()];

                // For "Demo" the row model must start with the request, so "Demo" matches
                // "DEMONA", "DEMO TUNER" and the rest. For other models the request must start
                // with the row model: "ABC100X" matches a row "ABC100".
                bool matches = model == "Demo"
                    ? rowModel.ToUpperInvariant().StartsWith(model.ToUpperInvariant())
                    : model.ToUpperInvariant().StartsWith(rowModel.ToUpperInvariant());

                if (matches)
                    list.Add((Type)row[DevicesTableColumns.CLASSTYPE.ToString()]);
            }

            return list.ToArray();
        }


        /// <summary>
        /// Field probe drivers found while loading the driver dlls.
        /// </summary>
        public List<FieldProbeDriver> FieldProbeDrivers

        {
            get { return fieldProbeDrivers; }
        }

        /// <summary>
        /// Creates instances of all field probe drivers in the table.
        /// </summary>
        /// <returns></returns>
        public List<FieldProbeDriver> GetFieldProbeDrivers()
        {
            Type t = typeof(FieldProbeDriver);

            String filter = CreateQueryString(t, null, null, null, null, DeviceDriver.DALTALIX_VERSION.C11);

            DataRow[] rows = DevicesTable.Select(filter);

            // Rows are turned into fresh instances through CreateTypeInstance, so each call
            // returns new proxied drivers rather than the ones kept in FieldProbeDrivers.
            var fds = new List<FieldProbeDriver>();

            foreach (var row in rows)
            {
                Type d = (Type)row[DevicesTableColumns.CLASSTYPE.ToString()];
                fds.Add((FieldProbeDriver)CreateTypeInstance(d));
            }
            return fds;
        }

        /// <summary>
        /// Transform inmput parameters into a query string wich can then be used for searching a Database
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="manufacturer"></param>
        /// <param name="model"></param>
        /// <param name="interfce"></param>
        /// <param name="version"></param>
        /// <param name="daltalixVersion"></param>
        /// <returns></returns>
        private String CreateQueryString(Type deviceType, String manufacturer, String model, String interfce, Object version, DeviceDriver.DALTALIX_VERSION daltalixVersion = DeviceDriver.DALTALIX_VERSION.All)
        {
            String res = "";

            if (manufacturer != null)
            {
                manufacturer = CleanManufacturerName(manufacturer);

                // The manufacturer is cleaned the same way as in FillTableRow and matched as a
                // substring, so "rohde" finds "ROHDE SCHWARZ".
                res = String.Format("{0} LIKE '%{1}%'", DevicesTableColumns.MANUFACTURER, EscapeQueryValue(manufacturer));
            }

            if (model != null)
            {
                res += String.IsNullOrEmpty(res) ? "" : " AND ";
                // A model without wildcards makes LIKE an exact comparison. Case-insensitivity
                // depends on the table's CaseSensitive setting, which is false by default, so the
                // upper-case stored models still match.
                res += String.Format("{0} LIKE '{1}'", DevicesTableColumns.DEVICEMODEL, EscapeQueryValue(model));
            }

            if (deviceType != null)
            {
                res += (String.IsNullOrEmpty(res) ? "" : " AND ") + String.Format("{0} = '{1}'", DevicesTableColumns.DEVICETYPE, deviceType.AssemblyQualifiedName);
            }

            if (interfce != null)
            {
                /*all GPIB interfaces are searched as GPIB*/
                interfce = interfce.StartsWith("GPIB") ? "GPIB" : interfce;

                res += String.IsNullOrEmpty(res) ? "" : " AND ";
                res += String.Format("{0} LIKE '*{1}*'", DevicesTableColumns.INTERFACES, EscapeQueryValue(interfce));
            }

            if (version != null)
            {
                // The version is compared as text and converted to Single by the DataTable, for
                // example '1.5' against 1.5f. It is not escaped, so it must be a number.
                res += (String.IsNullOrEmpty(res) ? "" : " AND ") + String.Format("{0} = '{1}'", DevicesTableColumns.DRIVERVERSION, version);
            }

            if (daltalixVersion != DeviceDriver.DALTALIX_VERSION.All)
            {
                res += String.IsNullOrEmpty(res) ? "" : " AND ";
                // The enum is cast to float because the DALTALIXVERSION column is Single. The enum
                // values are therefore the stored version numbers.
                res += String.Format("{0} = '{1}'", DevicesTableColumns.DALTALIXVERSION, (float)daltalixVersion);
            }

            return res;
        }

        /// <summary>
        /// Doubles single quotes so that the value can be placed in a filter expression.
        /// </summary>
        /// <param name="value">Value for the filter expression.</param>
        /// <returns>Escaped value.</returns>
        private static String EscapeQueryValue(String value)
        {
            // A doubled quote is the filter-expression escape inside a quoted literal, so "O'Neil"
            // becomes "O''Neil".
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Create an instance of the specified device driver type.
        /// </summary>
        /// <param name="t">Device driver type.</param>
        /// <returns>Device driver instance.</returns>
        private DeviceDriver CreateTypeInstance(Type t)
        {
            DeviceDriver driver;

            if (typeof(Daltalix.Hardware.Common.DeviceDriver).IsAssignableFrom(t))
            {
                driver = (DeviceDriver)Elvadex.Hardware.Legacy.Daltalix10DriverLoader.CreateDriverInstance((Daltalix.Hardware.Common.DeviceDriver)Activator.CreateInstance(t));
            }
            else
                driver = (DeviceDriver)Activator.CreateInstance(t);

            // Every instance returned is wrapped in a proxy. Legacy types are first adapted
            // through the legacy loader.
            return (DeviceDriver)DeviceDriverProxy.CreateProxy(driver);
        }

        public DeviceDriver GetDemoNetworkAnalyzer()
        {
            return CreateDriverInstance(typeof(NetworkAnalyzerDriver), DemoDevicesManufacturer, "DemoNA", 1.0f);
        }

        public DeviceDriver GetDemoNetworkAnalyzerSF()
        {
            return CreateDriverInstance(typeof(NetworkAnalyzerSFDriver), DemoDevicesManufacturer, "DemoNASF", 1.0f);
        }

        public DeviceDriver GetDemoSpectrumAnalyzer()
        {
            return CreateDriverInstance(typeof(SpectrumAnalyzerSFDriver), DemoDevicesManufacturer, "DemoSA", 1.1f);
        }

        public DeviceDriver GetDemoSignalGeneratorSingleFrequency()
        {
            return CreateDriverInstance(typeof(SignalGeneratorDriver), DemoDevicesManufacturer, "Demo Generator Single Frequency", 1.0f);
        }

        public DeviceDriver GetDemoSignalGeneratorBroadband()
        {
            return CreateDriverInstance(typeof(BroadbandSignalGeneratorDriver), DemoDevicesManufacturer, "Demo Generator Broadband", 1.0f);
        }

        public DeviceDriver GetDemoReceiver()
        {
            return CreateDriverInstance(typeof(ReceiverLFDriver), DemoDevicesManufacturer, "Demo Receiver", 1.0f);
        }

        public DeviceDriver GetDemoPowerAmplifier()
        {
            return CreateDriverInstance(typeof(PowerAmplifierDriver), DemoDevicesManufacturer, "Demo Power Amplifier", 1.0f);
        }

        public DeviceDriver GetDemoPowerMeter()
        {
            return CreateDriverInstance(typeof(PowerMeterDriver), DemoDevicesManufacturer, "Demo Power Meter", 1.0f);
        }

        public DeviceDriver GetDemoFieldProbeReadout()
        {
            return CreateDriverInstance(typeof(FieldProbeDriver), DemoDevicesManufacturer, "Demo Field Probe", 1.0f);
        }

        public DeviceDriver GetDemoAntennaTurntable()
        {
            return CreateDriverInstance(typeof(AntennaTurntableDriver), DemoDevicesManufacturer, "Demo Turntable", 1.0f);
        }

        public DeviceDriver GetDemoAntennaMast()
        {
            return CreateDriverInstance(typeof(AntennaMastDriver), DemoDevicesManufacturer, "DemoMast", 1.0f);
        }

        public DeviceDriver GetDemoAntennaPositioner()
        {
            return CreateDriverInstance(typeof(AntennaPositionerDriver), DemoDevicesManufacturer, "DemoAntennaPositioner", 1.0f);
        }

        public DeviceDriver GetDemoProbePositioner()
        {
            return CreateDriverInstance(typeof(ProbePositionerDriver), DemoDevicesManufacturer, "DemoProbePositioner", 1.0f);
        }

        public DeviceDriver GetDemoTuner()
        {
            return CreateDriverInstance(typeof(TunerDriver), DemoDevicesManufacturer, "Demo Tuner", 1.0f);
        }
        #endregion
        #endregion

        /// <summary>
        /// Driver found in a driver dll.
        /// </summary>
        private class DriverFileOutput
        {
            public readonly DeviceDriver Driver;
            public readonly String File;

            public DriverFileOutput(DeviceDriver driver, String file)
            {
                Driver = driver;
                File = file;
            }
        }

        /// <summary>
        /// Loads a driver dll and returns the first usable driver in it.
        /// </summary>
        private class DriverFileLoader : IDoWorkInterface<String, DriverFileOutput>
        {
            private readonly bool internalComputer;

            public DriverFileLoader()
            {
                internalComputer = CopyProtectorLib.Utils.CheckAITComputer();
            }

            public DriverFileOutput DoWork(String file)
            {
                Type[] types = Assembly.LoadFrom(file).GetTypes();

                for (int i = 0; i < types.Length; i++)
                {
                    Type t = types[i];

                    if (t.IsAbstract)
                        continue;

                    if (!(t.IsDefined(typeof(DeviceDriverAttribute), true) && typeof(DeviceDriver).IsAssignableFrom(t)))
                        continue;

                    DeviceDriver driver = (DeviceDriver)Activator.CreateInstance(t);

                    // Returns on the first usable type, so further drivers in the same dll are not
                    // listed by the parallel path.
                    if ((driver.Version > DeviceDriver.NOT_TESTED_VERSION1 && !driver.DriverForInternalUse) || Globals.ApplicationDevelopmentMode || internalComputer)
                        return new DriverFileOutput(driver, file);
                }

                return null;
            }
        }
    }
}
