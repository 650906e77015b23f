/*
 * Searches a folder tree for driver assemblies of the older driver generation and creates each
 * concrete type that has the driver attribute, lacks the ignore attribute and derives from the old
 * base driver class. Each driver's XML description is turned into one row per model in a
 * caller-supplied device table. CreateDriverInstance reads the same Type and FrequencyMode
 * parameters to pick the matching wrapper from the newer driver hierarchy. If building or
 * describing one driver throws, the error goes to the message handler and the scan moves on to the
 * next type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using Daltalix.Measurement.Settings;
using Elvadex.Common;
using Elvadex.Hardware.Drivers;
using Daltalix10DeviceDriver = Daltalix.Hardware.Common.DeviceDriver;
using Daltalix10DriverAttribute = Daltalix.Hardware.Common.DriverAttribute;

namespace Elvadex.Hardware.Legacy
{
    public class Daltalix10DriverLoader
    {
        /// <summary>
        /// The path is saved in driverPath before the existence check. A missing folder returns at
        /// once and leaves the table unchanged.
        /// </summary>
        public void LoadDriversFromPath(string path, DataTable table)
        {
            driverPath = path;
            if (!Directory.Exists(driverPath))
            {
                return;
            }
            // The pattern is matched in every subfolder, so nested driver folders are scanned too.
            string[] files = Directory.GetFiles(driverPath, DriverFilePattern, SearchOption.AllDirectories);
            for (int i = 0; i < files.Length; i++)
            {
                string driverDll = files[i];
                // LoadFrom loads each matching file into the process; if some types in the file
                // cannot be loaded, the ones that did load are still scanned.
                Type[] types;
                try
                {
                    types = Assembly.LoadFrom(driverDll).GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    // ex.Types holds null for each type that failed to load, which is why the loop
                    // below skips null entries.
                    types = ex.Types;
                }
                for (int j = 0; j < types.Length; j++)
                {
                    Type type = types[j];
                    if (type == null || type.IsAbstract)
                    {
                        continue;
                    }
                    // Both checks pass inherit as true, so an attribute on a base class also
                    // counts. The ignore attribute overrides the driver attribute.
                    bool hasDriverAttribute = type.IsDefined(typeof(Daltalix10DriverAttribute), true) && !type.IsDefined(typeof(Daltalix.Hardware.Common.IgnoreDriverAttribute), true);
                    bool isDriver = typeof(Daltalix10DeviceDriver).IsAssignableFrom(type);
                    // A type needs both the attribute and the base class. A type with only one of
                    // them is skipped without any message.
                    if (!(hasDriverAttribute & isDriver))
                    {
                        continue;
                    }
                    // Construction sits inside the try below, so a driver without a public
                    // parameterless constructor, or one whose constructor throws, is reported
                    // and the scan continues.
                    try
                    {
                        Daltalix10DeviceDriver daltalix10DeviceDriver = (Daltalix10DeviceDriver)Activator.CreateInstance(type);
                        AddDriverRows(table, daltalix10DeviceDriver, driverDll);
                    }
                    catch (Exception ex)
                    {
                        ApplicationMessageHandler.ShowError(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Returns without adding a row if the table or driver is null, or if Manufacturer, Type,
        /// Interface or Model is missing. FrequencyMode is optional. Exceptions from GetDescription
        /// or LoadXml reach the catch in LoadDriversFromPath.
        /// </summary>
        private static void AddDriverRows(DataTable table, Daltalix10DeviceDriver driver, string driverDLL)
        {
            if (table == null || driver == null)
            {
                return;
            }
            XmlDocument document = new XmlDocument();
            document.LoadXml(driver.GetDescription());
            // The first child node of the parsed description is used as the root element that the
            // wrapper reads parameters from.
            DeviceDescriptionWrapper deviceDescriptionWrapper = new DeviceDescriptionWrapper((XmlElement)document.FirstChild);

            SettingsParameterWrapper manufacturerParameter = deviceDescriptionWrapper.GetParameter("Manufacturer");
            if (manufacturerParameter == null)
            {
                return;
            }
            string manufacturer = (string)manufacturerParameter.Value;

            SettingsParameterWrapper typeParameter = deviceDescriptionWrapper.GetParameter("Type");
            if (typeParameter == null)
            {
                return;
            }
            string deviceType = (string)typeParameter.Value;

            SettingsParameterWrapper frequencyModeParameter = deviceDescriptionWrapper.GetParameter("FrequencyMode");
            string frequencyMode = (frequencyModeParameter == null) ? null : (string)frequencyModeParameter.Value;

            SettingsParameterWrapper interfaceParameter = deviceDescriptionWrapper.GetParameter("Interface");
            if (interfaceParameter == null)
            {
                return;
            }
            // A parameter with several entries exposes them through Values. When Values is null,
            // the single Value becomes a one-item list.
            List<string> interfaces = interfaceParameter.Values;
            if (interfaces == null)
            {
                interfaces = new List<string>();
                interfaces.Add((string)interfaceParameter.Value);
            }

            float version;
            // The TryParse result is ignored, so an unparsable version leaves 0. Invariant culture
            // makes "2.5" parse as 2.5 under any locale.
            float.TryParse(driver.GetVersion(), NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat, out version);

            SettingsParameterWrapper modelParameter = deviceDescriptionWrapper.GetParameter("Model");
            if (modelParameter == null)
            {
                return;
            }
            object modelValue = modelParameter.Value;
            // A null model becomes the empty string before the ignore check. The empty string is
            // not on the ignore list, so the driver is kept.
            string model = (modelValue != null) ? modelValue.ToString() : null;
            if (model == null)
            {
                model = "";
            }
            // Only the single Value is checked here. Entries in Values are not filtered, so a list
            // that contains "Demo" still gives a "DEMO" row unless Value itself matches.
            if (IsModelToBeIgnored(model))
            {
                return;
            }
            List<string> models = modelParameter.Values;
            if (models == null)
            {
                models = new List<string>();
                models.Add((string)modelParameter.Value);
            }

            // Every other column is shared across the rows. For example, Values of ["x1", "y2"]
            // adds two rows whose models are "X1" and "Y2".
            foreach (string model2 in models)
            {
                DataRow dataRow = table.NewRow();
                dataRow[DevicesTableColumns.MANUFACTURER.ToString()] = DeviceDriverPool.CleanManufacturerName(manufacturer);
                dataRow[DevicesTableColumns.DEVICEMODEL.ToString()] = ((model2 != null) ? model2.ToUpper() : "");
                // A null frequencyMode is passed through unchanged. The column stores the
                // assembly-qualified name of the mapped type, not the Type object.
                dataRow[DevicesTableColumns.DEVICETYPE.ToString()] = Daltalix10ConversionUtils.ToNewDeviceType(deviceType, frequencyMode).AssemblyQualifiedName;
                dataRow[DevicesTableColumns.DEVICETYPENAME.ToString()] = Daltalix10ConversionUtils.ToNewDeviceTypeName(deviceType, frequencyMode);
                dataRow[DevicesTableColumns.INTERFACES.ToString()] = DeviceDriverPool.GetInterfacesString(interfaces.ToArray());
                dataRow[DevicesTableColumns.DRIVERVERSION.ToString()] = version;
                dataRow[DevicesTableColumns.DALTALIXVERSION.ToString()] = DeviceDriver.DALTALIX_VERSION.C10;
                // CLASSTYPE holds the driver's runtime Type, and the instance built during the
                // scan is not kept in the row.
                dataRow[DevicesTableColumns.CLASSTYPE.ToString()] = driver.GetType();
                dataRow[DevicesTableColumns.DRIVERDLL.ToString()] = driverDLL;
                dataRow[DevicesTableColumns.DRIVERINSTANCE.ToString()] = null;
                // The rank uses the raw manufacturer text, not the cleaned name, and the model in
                // its original case. So "ab1" is ranked as "ab1" but stored as "AB1".
                dataRow[DevicesTableColumns.USAGERANK.ToString()] = DeviceDriverPool.GetDeviceUsageRank(manufacturer, model2, version);
                table.Rows.Add(dataRow);
            }
        }

        /// <summary>
        /// Uses exact, case-sensitive comparisons against four names, so "demo" or "Demo " return
        /// false.
        /// </summary>
        public static bool IsModelToBeIgnored(string model)
        {
            if (model == "Demo")
            {
                return true;
            }
            if (model == "[None]")
            {
                return true;
            }
            if (model == "Manual")
            {
                return true;
            }
            return model == "Manual Site VSWR";
        }

        /// <summary>
        /// Unlike AddDriverRows, a missing Type parameter throws here instead of returning quietly.
        /// The description is parsed again from the driver each time this is called.
        /// </summary>
        public static DeviceDriver CreateDriverInstance(Daltalix10DeviceDriver driver)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(driver.GetDescription());
            DeviceDescriptionWrapper deviceDescriptionWrapper = new DeviceDescriptionWrapper((XmlElement)document.FirstChild);
            SettingsParameterWrapper settingsParameterWrapper = deviceDescriptionWrapper.GetParameter("Type");
            if (settingsParameterWrapper == null)
            {
                throw new Exception("Driver type parameter is missing.");
            }
            string text = (string)settingsParameterWrapper.Value;
            SettingsParameterWrapper parameter = deviceDescriptionWrapper.GetParameter("FrequencyMode");
            string deviceTypeName = (parameter == null) ? null : ((string)parameter.Value);
            // The FrequencyMode value is passed into a parameter named deviceTypeName, in the same
            // argument position as in AddDriverRows.
            Type left = Daltalix10ConversionUtils.ToNewDeviceType(text, deviceTypeName);

            // Each check is exact Type equality, so a subclass of one of these types does not
            // match and falls through to the unsupported exception.
            if (left == typeof(SignalGeneratorDriver))
            {
                return new Daltalix10SignalGeneratorDriverWrapper(driver);
            }
            if (left == typeof(SpectrumAnalyzerSFDriver))
            {
                return new Daltalix10SpectrumAnalyzerDriverWrapper(driver);
            }
            if (left == typeof(ReceiverSFDriver))
            {
                return new Daltalix10ReceiverSFDriverWrapper(driver);
            }
            if (left == typeof(ReceiverLFDriver))
            {
                return new Daltalix10ReceiverDriverWrapper(driver);
            }
            if (left == typeof(PowerMeterDriver))
            {
                return new Daltalix10PowerMeterDriverWrapper(driver);
            }
            if (left == typeof(NetworkAnalyzerDriver))
            {
                return new Daltalix10NetworkAnalyzerDriverWrapper(driver);
            }
            if (left == typeof(ImpedanceAnalyzerDriver))
            {
                return new Daltalix10ImpedanceAnalyzerDriverWrapper(driver);
            }
            if (left == typeof(AntennaMastDriver))
            {
                return new Daltalix10AntennaMastDriverWrapper(driver);
            }
            if (left == typeof(AntennaPositionerDriverFixPositions))
            {
                return new Daltalix10AntennaPositionerDriverWrapper(driver);
            }
            // If the mapping returns null, the message ends right after "Unsupported device type
            // ".
            string message = "Unsupported device type " + ((left != null) ? left.ToString() : null);
            throw new Exception(message);
        }

        /// <summary>
        /// Only files whose names fit this pattern are loaded, and any other file in the folder
        /// tree is ignored.
        /// </summary>
        private static readonly string DriverFilePattern = "Daltalix.Hardware.Drivers.*.dll";

        private string driverPath;
    }
}
