using System.Data;
using System.Xml;
using Daltalix.Measurement.Settings;

namespace Daltalix.Plugins
{
    /// <summary>
    /// A measurement plug-in of the previous generation as saved in its file (.cmf: a zip whose
    /// first entry is the plug-in XML and the others its data files). The plug-in XML:
    /// &lt;Plugin&gt;
    ///   &lt;Name&gt; plug-in name, e.g. NSA_SAC &lt;/Name&gt;  &lt;CustomName&gt; name given by the user &lt;/CustomName&gt;
    ///   &lt;RecentSaveFile&gt; path the plug-in was last saved to &lt;/RecentSaveFile&gt;
    ///   &lt;DefaultResultId&gt; name of the default result &lt;/DefaultResultId&gt;
    ///   &lt;Description&gt; measurement info, a settings group (see SettingsGroupWrapper) &lt;/Description&gt;
    ///   &lt;MeasurementSettings&gt; the plug-in's settings (see the plug-ins' MeasurementSettings) &lt;/MeasurementSettings&gt;
    ///   &lt;Data&gt; optional: a DataSet as written by DataSet.WriteXml with its schema &lt;/Data&gt;
    /// &lt;/Plugin&gt;
    /// Each data file is such a DataSet (tables Positions, Traces, Results, one table per
    /// position ...); SetAdditionalDataFiles merges them all into Settings.Data. A plug-in kept
    /// inside another one (a factor of a measurement) is an element of the same shape, its data
    /// inline in Data.
    /// </summary>
    public class GenericPlugin : IMeasurement
    {
        private string name;
        private string customName;
        private string recentSaveFile;

        /// <summary>
        /// Null until the plug-in XML is loaded.
        /// </summary>
        public PluginSettings Settings { get; private set; }

        public void LoadFromXml(string file)
        {
            XmlDocument document = new XmlDocument();
            document.Load(file);
            Load(document.DocumentElement);
        }

        public void SetAdditionalDataFiles(string[] files)
        {
            foreach (string file in files)
            {
                DataSet data = new DataSet();
                data.ReadXml(file);
                Settings.Data.Merge(data);
            }
        }

        public string getName()
        {
            return name;
        }

        public string getCustomName()
        {
            return customName;
        }

        public string getRecentSaveFile()
        {
            return recentSaveFile;
        }

        /// <summary>
        /// The plug-in kept in that element, or null when there is none.
        /// </summary>
        internal static GenericPlugin FromXml(XmlElement element)
        {
            if (element == null)
                return null;
            GenericPlugin plugin = new GenericPlugin();
            plugin.Load(element);
            return plugin;
        }

        /// <summary>
        /// The settings object of the plug-in; plug-ins that are known by name give their own.
        /// </summary>
        protected virtual PluginSettings CreateSettings()
        {
            return new PluginSettings();
        }

        /// <summary>
        /// Reads the MeasurementSettings element; a generic plug-in keeps the element itself.
        /// </summary>
        protected virtual object CreateMeasurementSettings(XmlElement element)
        {
            return element;
        }

        private void Load(XmlElement element)
        {
            name = Utility.ChildText(element, "Name");
            customName = Utility.ChildText(element, "CustomName");
            recentSaveFile = Utility.ChildText(element, "RecentSaveFile");

            PluginSettings settings = CreateSettings();
            settings.Description = element["Description"];
            settings.DefaultResultId = Utility.ChildText(element, "DefaultResultId");
            settings.Data = Utility.ReadDataSet(element["Data"]) ?? new DataSet();
            XmlElement measurementSettings = element["MeasurementSettings"];
            if (measurementSettings != null)
                settings.MeasurementSettings = CreateMeasurementSettings(measurementSettings);
            Settings = settings;
        }
    }
}
