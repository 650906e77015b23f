using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Daltalix.Common;

namespace Daltalix.Measurement.Settings
{
    /// <summary>
    /// One parameter of a device description: an element named as the parameter, with the
    /// attributes unit, type (a .NET type name such as System.Double), editable and customval, and
    /// the children Min, Max, Values (a list of Val) and Value. Values carry their unit in the text
    /// ("10kHz"); a number without unit is in the parameter's unit. The special value
    /// "ParameterFile" means that the value is taken per segment from the Values list.
    /// </summary>
    public class SettingsParameterWrapper
    {
        private readonly XmlElement element;

        public SettingsParameterWrapper(XmlElement element)
        {
            this.element = element;
        }

        /// <summary>
        /// A new parameter element in the given document (not yet added to a description).
        /// </summary>
        public SettingsParameterWrapper(string name, object value, Type type, XmlDocument document, string unit)
        {
            element = document.CreateElement(name);
            if (type != null)
                element.SetAttribute("type", type.FullName);
            if (unit != null)
                element.SetAttribute("unit", unit);
            Value = value;
        }

        public XmlElement WrappedXmlElement
        {
            get { return element; }
        }

        public string Name
        {
            get { return element.Name; }
        }

        public string Unit
        {
            get { return Attribute(element, "unit"); }
        }

        public string ValueType
        {
            get { return Attribute(element, "type"); }
        }

        /// <summary>
        /// True when values outside the Values list may be entered (customval='true').
        /// </summary>
        public bool CustomValues
        {
            get
            {
                XmlElement values = element["Values"];
                string customval = (values != null ? Attribute(values, "customval") : null) ?? Attribute(element, "customval");
                return customval != null && customval.Trim().Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// The text of Value (null when there is none); a System.Boolean parameter gives a bool.
        /// Setting null removes the value.
        /// </summary>
        public object Value
        {
            get
            {
                bool b;
                if (ValueType == typeof(bool).FullName && bool.TryParse(Text, out b))
                    return b;
                return Text;
            }
            set { SetChild("Value", value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture)); }
        }

        /// <summary>
        /// The value in the parameter's unit and type: "10kHz" with unit MHz and type System.Double
        /// gives 0.01; a word such as Auto stays text.
        /// </summary>
        public object ConvertedValue
        {
            get
            {
                object value = Value;
                double number;
                if (!(value is string) || !TryGetNumber((string)value, out number))
                    return value;
                Type type = ValueType == null ? null : Type.GetType(ValueType);
                return type != null && type.IsPrimitive ? Convert.ChangeType(number, type, CultureInfo.InvariantCulture) : number;
            }
        }

        public object Min
        {
            get { return ChildText("Min"); }
            set { SetChild("Min", Convert.ToString(value, CultureInfo.InvariantCulture)); }
        }

        public object Max
        {
            get { return ChildText("Max"); }
            set { SetChild("Max", Convert.ToString(value, CultureInfo.InvariantCulture)); }
        }

        /// <summary>
        /// The texts of the Values list, or null when the parameter has no list.
        /// </summary>
        public List<string> Values
        {
            get
            {
                XmlElement values = element["Values"];
                if (values == null)
                    return null;
                List<string> result = new List<string>();
                foreach (XmlNode val in values.SelectNodes("Val"))
                    result.Add(val.InnerText.Trim());
                return result;
            }
        }

        /// <summary>
        /// The numeric entries of the Values list in their basic unit (MHz, s, cm; see
        /// UnitConversion), e.g. the per-segment start frequencies in MHz; words such as
        /// ParameterFile are left out.
        /// </summary>
        public List<double> ValuesInBasicUnit
        {
            get
            {
                List<double> result = new List<double>();
                double number;
                string unit;
                foreach (string val in Values ?? new List<string>())
                    if (TryGetNumberInBasicUnit(val, out number, out unit))
                        result.Add(number);
                return result;
            }
        }

        public void AddValueToList(string value)
        {
            XmlElement values = element["Values"];
            if (values == null)
                values = (XmlElement)element.AppendChild(element.OwnerDocument.CreateElement("Values"));
            values.AppendChild(element.OwnerDocument.CreateElement("Val")).InnerText = value;
        }

        /// <summary>
        /// The raw text of Value.
        /// </summary>
        internal string Text
        {
            get { return ChildText("Value"); }
        }

        /// <summary>
        /// Reads the number of a value text in the parameter's unit ("10kHz" with unit MHz gives
        /// 0.01). False for words and for units that cannot be converted.
        /// </summary>
        private bool TryGetNumber(string text, out double number)
        {
            string unit;
            return Utility.SplitValue(text, out number, out unit) && UnitConversion.TryConvert(number, unit, Unit, out number);
        }

        /// <summary>
        /// Reads the number of a value text in its basic unit ("10kHz" gives 0.01 and "MHz"; a
        /// number without unit is in the parameter's unit). False for words.
        /// </summary>
        internal bool TryGetNumberInBasicUnit(string text, out double number, out string unit)
        {
            if (!Utility.SplitValue(text, out number, out unit))
                return false;
            if (unit == "")
                unit = Unit ?? "";
            number = UnitConversion.ToBasicUnit(number, ref unit);
            return true;
        }

        private string ChildText(string name)
        {
            XmlElement child = element[name];
            return child == null ? null : child.InnerText.Trim();
        }

        private void SetChild(string name, string text)
        {
            XmlElement child = element[name];
            if (text == null)
            {
                if (child != null)
                    element.RemoveChild(child);
                return;
            }
            if (child == null)
                child = (XmlElement)element.AppendChild(element.OwnerDocument.CreateElement(name));
            child.InnerText = text;
        }

        private static string Attribute(XmlElement e, string name)
        {
            return e.HasAttribute(name) ? e.GetAttribute(name).Trim() : null;
        }
    }
}
