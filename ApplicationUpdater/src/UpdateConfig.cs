/*
 * Holds the updater's settings and reads or writes them as XML with XmlSerializer. getInstance
 * lazily loads update-config.xml from the executable's folder, or falls back to built-in defaults,
 * and keeps one shared instance. Program also uses Load to parse the online copy it downloads.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace ApplicationUpdater
{
    public class UpdateConfig
    {

        public const String UPDATER_DIR = "updater";
        public const String UPDATER_EXE = "ApplicationUpdater.exe";
        public const String UPDATE_CONFIG_FILE = "update-config.xml";

        
        private static UpdateConfig instance;

        /// <summary>
        /// XmlSerializer calls this constructor before setting the elements found in the XML, so
        /// any setting missing from a file keeps these defaults.
        /// </summary>
        public UpdateConfig()
        {
            ApplicationName = "Daltalix 10";
            DeploymentSourceLocation = "http://updates.example/app/";
            DistributionBundle = "package.zip";
            InstallerFileName = "Elvadex_setup.exe";
            NewInstallationNeeded = false;
            RunFileName = "Daltalix.exe";
            Build = 90;
            PluginsDirectoryPath = "..\\measurement";
            LicenseDirectoryName = "licenses";
            LicenseFileNameExtension = "lic";
            RunFileArguments = "--clear";
            ChangeLogFileName = "changelog.txt";

        }
        public int Build { get; set; }
        public String ApplicationName { get; set; }
        public String DeploymentSourceLocation { get; set; }
        public String DistributionBundle { get; set; }
        public String InstallerFileName { get; set; }
        public bool NewInstallationNeeded { get; set; }
        public String RunFileName { get; set; }
        public String RunFileArguments { get; set; }
        public String PluginsDirectoryPath { get; set; }
        public String LicenseDirectoryName { get; set; }
        public String LicenseFileNameExtension { get; set; }

        public String ChangeLogFileName { get; set; }

        /// <summary>
        /// The first call fixes the instance, and later calls return it even if the file has
        /// changed.
        /// </summary>
        public static UpdateConfig getInstance()
        {
            if (instance == null)
            {
                String configFile = Path.Combine(Application.StartupPath, UPDATE_CONFIG_FILE);
                if (File.Exists(configFile))
                {
                    instance = Load(configFile);
                } else {
                    instance = new UpdateConfig();
                }
            }
            return instance;
        }

        public void save(String file)
        {
            // Serializes every public read-write property, overwriting the file.
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(UpdateConfig));
            TextWriter textWriter = new StreamWriter(file);
            xmlSerializer.Serialize(textWriter, this);
            textWriter.Close();
        }

        public static UpdateConfig Load(String file)
        {
            // Throws if the file is missing or is not a valid serialized UpdateConfig.
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(UpdateConfig));
            TextReader textReader = new StreamReader(file);
            UpdateConfig readBox = (UpdateConfig)xmlSerializer.Deserialize(textReader);
            textReader.Close();
            return readBox;
        }
    }
}
