using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Daltalix.Measurement.Settings
{
    /// <summary>
    /// A device description, as returned by DeviceDriver.GetDescription(), and the commands and
    /// results built from it:
    /// &lt;Devicedescription&gt;
    ///   &lt;Parameters&gt; settings, one element per parameter (see SettingsParameterWrapper) &lt;/Parameters&gt;
    ///   &lt;DeviceInfo&gt; Manufacturer, Model, Type, FrequencyMode, FrequencyRange, Interface ... &lt;/DeviceInfo&gt;
    ///   &lt;Data&gt; &lt;Point x="frequency in MHz" y="level"/&gt; ... &lt;/Data&gt;  (measured data)
    /// &lt;/Devicedescription&gt;
    /// Parameters are looked up by name in both Parameters and DeviceInfo.
    /// </summary>
    public class DeviceDescriptionWrapper
    {
        private const string PARAMETERS = "Parameters";
        private const string DEVICEINFO = "DeviceInfo";
        private const string DATA = "Data";

        private readonly XmlElement element;

        /// <summary>
        /// An empty description, used for commands.
        /// </summary>
        public DeviceDescriptionWrapper()
        {
            XmlDocument document = new XmlDocument();
            element = (XmlElement)document.AppendChild(document.CreateElement("Devicedescription"));
            element.AppendChild(document.CreateElement(PARAMETERS));
        }

        public DeviceDescriptionWrapper(XmlElement element)
        {
            this.element = element;
        }

        public XmlElement WrappedElement
        {
            get { return element; }
        }

        /// <summary>
        /// The parameter of that name, or null.
        /// </summary>
        public SettingsParameterWrapper GetParameter(string name)
        {
            XmlElement parameter = FindParameter(name);
            return parameter == null ? null : new SettingsParameterWrapper(parameter);
        }

        public Dictionary<string, SettingsParameterWrapper> ParametersDictionary
        {
            get
            {
                Dictionary<string, SettingsParameterWrapper> result = new Dictionary<string, SettingsParameterWrapper>();
                foreach (XmlElement parameter in ParameterElements())
                    if (!result.ContainsKey(parameter.Name))
                        result.Add(parameter.Name, new SettingsParameterWrapper(parameter));
                return result;
            }
        }

        /// <summary>
        /// The parameters that are not marked editable='false'.
        /// </summary>
        public List<SettingsParameterWrapper> EditableParameters
        {
            get
            {
                List<SettingsParameterWrapper> result = new List<SettingsParameterWrapper>();
                foreach (XmlElement parameter in ParameterElements())
                    if (parameter.GetAttribute("editable").Trim() != "false")
                        result.Add(new SettingsParameterWrapper(parameter));
                return result;
            }
        }

        /// <summary>
        /// Adds a copy of the parameter element, replacing a parameter of the same name.
        /// </summary>
        public void AddParameter(XmlElement parameter)
        {
            RemoveParameter(parameter.Name);
            Section(PARAMETERS).AppendChild(element.OwnerDocument.ImportNode(parameter, true));
        }

        /// <summary>
        /// Adds a parameter, replacing one of the same name; a null value gives a marker parameter
        /// without value (e.g. SingleFrequency).
        /// </summary>
        public void AddParameter(string name, object value, Type type = null, string unit = null)
        {
            AddParameter(new SettingsParameterWrapper(name, value, type, element.OwnerDocument, unit).WrappedXmlElement);
        }

        /// <summary>
        /// False when there is no parameter of that name.
        /// </summary>
        public bool RemoveParameter(string name)
        {
            XmlElement parameter = FindParameter(name);
            if (parameter == null)
                return false;
            parameter.ParentNode.RemoveChild(parameter);
            return true;
        }

        /// <summary>
        /// A deep copy in a document of its own.
        /// </summary>
        public DeviceDescriptionWrapper Clone()
        {
            XmlDocument document = new XmlDocument();
            return new DeviceDescriptionWrapper((XmlElement)document.AppendChild(document.ImportNode(element, true)));
        }

        /// <summary>
        /// Adds a measured point: x is the frequency in MHz, y the level.
        /// </summary>
        public void AddDataPoint(double x, double y)
        {
            XmlElement point = (XmlElement)Section(DATA).AppendChild(element.OwnerDocument.CreateElement("Point"));
            point.SetAttribute("x", Utility.DoubleToString(x));
            point.SetAttribute("y", Utility.DoubleToString(y));
        }

        public List<DataPoint> DataPoints
        {
            get
            {
                List<DataPoint> result = new List<DataPoint>();
                XmlElement data = element[DATA];
                if (data != null)
                    foreach (XmlElement point in data.SelectNodes("Point"))
                        result.Add(new DataPoint(
                            double.Parse(point.GetAttribute("x"), CultureInfo.InvariantCulture),
                            double.Parse(point.GetAttribute("y"), CultureInfo.InvariantCulture)));
                return result;
            }
        }

        public override string ToString()
        {
            return element.OuterXml;
        }

        private XmlElement FindParameter(string name)
        {
            foreach (XmlElement parameter in ParameterElements())
                if (parameter.Name == name)
                    return parameter;
            return null;
        }

        private IEnumerable<XmlElement> ParameterElements()
        {
            foreach (string section in new[] { PARAMETERS, DEVICEINFO })
                if (element[section] != null)
                    foreach (XmlNode node in element[section].ChildNodes)
                        if (node is XmlElement)
                            yield return (XmlElement)node;
        }

        private XmlElement Section(string name)
        {
            return element[name] ?? (XmlElement)element.AppendChild(element.OwnerDocument.CreateElement(name));
        }
    }

    /// <summary>
    /// A measured point: X the frequency in MHz, Y the level.
    /// </summary>
    public class DataPoint
    {
        public DataPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; private set; }

        public double Y { get; private set; }
    }
}
