/*
 * Reads legacy measurement files packaged as zip archives. The first entry is extracted to a
 * temporary file and loaded as the measurement XML. Every later entry is extracted to its own
 * temporary file and passed to the GenericPlugin as additional data. Import maps the plugin's
 * reported name to a module name, creates that module from the session pool and hands it the same
 * extracted paths, while ImportFactorData converts the loaded plugin to factor data instead. A
 * separate helper loads an assembly and instantiates its first suitable measurement type; all
 * methods are static and share no state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daltalix.Plugins;
using Elvadex.MeasurementLogic.Data;
using Ionic.Zip;

namespace Elvadex.MeasurementModules.Legacy
{
    public class Daltalix10MeasurementFileHandler
    {
        /// <summary>
        /// Member names double as the names the plugin reports through getName. Import compares
        /// against their ToString values and IsImportSupported against Enum.GetNames, so renaming a
        /// member changes which files are accepted.
        /// </summary>
        public enum SupportedDaltalix10Measurements
        {
            ExperimentalMeasurement,
            CableLoss,
            NSA_SAC,
            NSA_FAR,
            SiteVSWR
        }

        #region Public methods

        /// <summary>
        /// Entry order matters: entry 0 must be the XML, and entry i lands in dataFiles[i - 1]. For
        /// example, a three-entry zip yields one XML path and a two-element data array. An empty
        /// archive throws IOException before anything is extracted.
        /// </summary>
        public static GenericPlugin LoadGenericPlugin(string file)
        {
            GenericPlugin plugin;
            using (ZipFile zipFile = ZipFile.Read(file))
            {
                if (zipFile.Count == 0)
                {
                    throw new IOException("Error reading Daltalix 10 file, no entries found.");
                }

                // Load measurement xml
                string xmlFileName = ExtractEntryAsFile(zipFile[0]);
                plugin = new GenericPlugin();
                plugin.LoadFromXml(xmlFileName);

                // Load additional data files
                string[] dataFiles = new string[zipFile.Count - 1];
                for (int i = 1; i < zipFile.Count; i++)
                {
                    dataFiles[i - 1] = ExtractEntryAsFile(zipFile[i]);
                }

                plugin.SetAdditionalDataFiles(dataFiles);
            }

            return plugin;
        }

        /// <summary>
        /// Only the first converted item is returned, with File set to the zip path; an empty
        /// conversion result gives null rather than an exception.
        /// </summary>
        public static FactorData ImportFactorData(string file, FactorDataType factorDataType)
        {
            List<FactorData> factorDataList = Daltalix10MeasurementImportUtils.ConvertToFactorData(LoadGenericPlugin(file), factorDataType);
            if (factorDataList.Count > 0)
            {
                factorDataList[0].File = file;
                return factorDataList[0];
            }
            return null;
        }

        /// <summary>
        /// Extraction is repeated inline rather than calling LoadGenericPlugin because the XML path
        /// and the additional data array are both needed later for ImportDaltalix10.
        /// </summary>
        public static MeasurementModule Import(string file, IApplicationSession applicationSession)
        {
            GenericPlugin plugin;
            string measurementName = null;
            string xmlFileName;
            string[] additionalData = null;
            string measureType;

            using (ZipFile zipFile = ZipFile.Read(file))
            {
                if (zipFile.Count == 0)
                {
                    throw new IOException("Error reading Daltalix 10 file, no entries found.");
                }

                // Load measurement xml
                xmlFileName = ExtractEntryAsFile(zipFile[0]);
                plugin = new GenericPlugin();
                plugin.LoadFromXml(xmlFileName);

                // Load additional data files
                additionalData = new string[zipFile.Count - 1];
                for (int i = 1; i < zipFile.Count; i++)
                {
                    additionalData[i - 1] = ExtractEntryAsFile(zipFile[i]);
                }

                plugin.SetAdditionalDataFiles(additionalData);
            }

            // The name is read after the zip is disposed, from the plugin already loaded from the
            // extracted temporary files. For example, "NSA_SAC" maps to "Site Attenuation SAC",
            // which must be the name of a module known to the pool.
            measureType = plugin.getName();
            if (measureType == SupportedDaltalix10Measurements.ExperimentalMeasurement.ToString())
            {
                measurementName = "Experimental Measurement";
            }
            else if (measureType == SupportedDaltalix10Measurements.CableLoss.ToString())
            {
                measurementName = "Cable Loss Measurement";
            }
            else if (measureType == SupportedDaltalix10Measurements.NSA_SAC.ToString())
            {
                measurementName = "Site Attenuation SAC";
            }
            else if (measureType == SupportedDaltalix10Measurements.NSA_FAR.ToString())
            {
                measurementName = "Site Attenuation FAR";
            }
            else if (measureType == SupportedDaltalix10Measurements.SiteVSWR.ToString())
            {
                measurementName = "Site VSWR";
            }

            // A name matching no enum member leaves measurementName null and ends in
            // NotSupportedException.
            if (measurementName != null)
            {
                // Create measurement
                MeasurementModule measurement = (MeasurementModule)applicationSession.MeasurementModulePool.CreateModuleInstance(measurementName);
                // The pool result is cast directly, so a module that is not a MeasurementModule or
                // lacks IDaltalix10MeasurementImport raises InvalidCastException to the caller.
                measurement.Init(applicationSession);
                ((IDaltalix10MeasurementImport)measurement).ImportDaltalix10(xmlFileName, additionalData);
                // File and IsImported are set only after the import call returns, so a failing
                // import leaves them unset.
                measurement.File = file;
                measurement.IsImported = true;

                return measurement;
            }
            else
            {
                throw new NotSupportedException("Daltalix 10 " + measureType + " import is no supported.");
            }

        }

        /// <summary>
        /// Performs an exact, case-sensitive match on enum member names: "CableLoss" returns true,
        /// while the display name "Cable Loss Measurement" returns false.
        /// </summary>
        public static bool IsImportSupported(string measurementName)
        {
            return Enum.GetNames(typeof(SupportedDaltalix10Measurements)).Contains(measurementName);
        }

        /// <summary>
        /// Behaves like LoadGenericPlugin, except the XML temporary path is passed straight to
        /// LoadFromXml and not kept.
        /// </summary>
        public static GenericPlugin LoadGenericPluginFromFile(string file)
        {
            GenericPlugin plugin;
            using (ZipFile zipFile = ZipFile.Read(file))
            {
                if (zipFile.Count == 0)
                {
                    throw new IOException("Error reading Daltalix 10 file, no entries found.");
                }

                // Load measurement xml
                plugin = new GenericPlugin();
                plugin.LoadFromXml(ExtractEntryAsFile(zipFile[0]));

                // Load additional data files
                string[] dataFiles = new string[zipFile.Count - 1];
                for (int i = 1; i < zipFile.Count; i++)
                {
                    dataFiles[i - 1] = ExtractEntryAsFile(zipFile[i]);
                }

                plugin.SetAdditionalDataFiles(dataFiles);
            }

            return plugin;
        }

        /// <summary>
        /// Types are scanned in the order GetTypes returns them, and the first match wins; null
        /// means none qualified. Only InvalidCastException and BadImageFormatException are
        /// rewrapped as InvalidDataException, and any other exception passes through unchanged.
        /// </summary>
        public static IMeasurement CreateMeasurementInstanceFromDllFile(string file)
        {
            try
            {
                System.Reflection.Assembly dll = System.Reflection.Assembly.LoadFrom(file);
                if (dll != null)
                {
                    // Process all assembly types to find the measurement type
                    Type measurementType = null;
                    foreach (Type type in dll.GetTypes())
                    {
                        if (!type.IsAbstract)
                        {
                            // Passing true means an attribute declared on a base class also
                            // qualifies the type.
                            bool isMeasurement = type.IsDefined(typeof(MeasurementAttribute), true);
                            bool implementsInterface = typeof(IMeasurement).IsAssignableFrom(type);
                            if (isMeasurement && implementsInterface)
                            {
                                measurementType = type;
                                break;
                            }
                        }
                    }

                    if (measurementType != null)
                    {
                        // new object[1] supplies one null argument, so the chosen type needs a
                        // public constructor with a single parameter that accepts null. Otherwise
                        // Activator throws MissingMethodException, which is not caught here.
                        return (IMeasurement)Activator.CreateInstance(measurementType, new object[1]);
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    throw new InvalidDataException(string.Format("Invalid assembly file '{0}'", file));
                }
            }
            catch (InvalidCastException icex)
            {
                throw new InvalidDataException(string.Format("The '{0}' object does not implement the correct interface.", file), icex);
            }
            catch (BadImageFormatException bifex)
            {
                throw new InvalidDataException(string.Format("Invalid assembly file '{0}'", file), bifex);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Extract zip entry as file and return the zip entry file name.
        /// </summary>
        /// <param name="entry">Zip entry.</param>
        /// <returns>Zip entry file name.</returns>
        private static string ExtractEntryAsFile(ZipEntry entry)
        {
            // GetTempFileName creates an empty file with a unique name, so OpenOrCreate opens that
            // file and the entry's bytes are written into it. The returned value is this temporary
            // path, not the entry's name inside the zip.
            string tempFile = System.IO.Path.GetTempFileName();
            using (FileStream fs = new FileStream(tempFile, FileMode.OpenOrCreate))
            {
                entry.Extract(fs);
                fs.Close();
            }
            return tempFile;
        }
        #endregion
    }
}
