using System.Collections.Generic;
using System.Xml;

namespace Daltalix.Measurement.Settings
{
    /// <summary>
    /// A group of settings in a plug-in file: an element whose child elements are parameters
    /// (see SettingsParameterWrapper), e.g.
    /// &lt;FrequencyRange&gt; &lt;Start unit="MHz"&gt;&lt;Value&gt;30&lt;/Value&gt;&lt;/Start&gt; ... &lt;/FrequencyRange&gt;
    /// </summary>
    public class SettingsGroupWrapper
    {
        private readonly XmlElement element;

        public SettingsGroupWrapper(XmlElement element)
        {
            this.element = element;
        }

        public XmlElement WrappedElement
        {
            get { return element; }
        }

        public List<SettingsParameterWrapper> Parameters
        {
            get
            {
                List<SettingsParameterWrapper> result = new List<SettingsParameterWrapper>();
                foreach (XmlNode node in element.ChildNodes)
                    if (node is XmlElement)
                        result.Add(new SettingsParameterWrapper((XmlElement)node));
                return result;
            }
        }

        /// <summary>
        /// The parameter of that name, or null.
        /// </summary>
        public SettingsParameterWrapper GetParameter(string name)
        {
            XmlElement parameter = element[name];
            return parameter == null ? null : new SettingsParameterWrapper(parameter);
        }

        /// <summary>
        /// The text of the parameter's value, or null.
        /// </summary>
        protected string GetText(string name)
        {
            SettingsParameterWrapper parameter = GetParameter(name);
            return parameter == null ? null : parameter.Text;
        }

        /// <summary>
        /// The parameter's unit, or null.
        /// </summary>
        protected string GetUnit(string name)
        {
            SettingsParameterWrapper parameter = GetParameter(name);
            return parameter == null ? null : parameter.Unit;
        }

        /// <summary>
        /// The parameter's value with its unit: 3 with unit m gives "3m"; a value that already
        /// ends with the unit is kept as it is.
        /// </summary>
        protected string GetValueString(string name)
        {
            string text = GetText(name);
            string unit = GetUnit(name);
            return text == null || unit == null || text.EndsWith(unit) ? text : text + unit;
        }
    }
}
