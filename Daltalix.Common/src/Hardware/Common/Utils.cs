using System.Collections.Generic;
using Daltalix.Common;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Common
{
    public static class Utils
    {
        /// <summary>
        /// What ReadParameterValue gives for a parameter the description does not hold.
        /// </summary>
        private const string NOT_AVAILABLE = "!N/A!";

        private const string PARAMETER_FILE = "ParameterFile";

        /// <summary>
        /// Reads a parameter value as text for a command. A value "ParameterFile" is taken from the
        /// Values list at index (one value per segment). A number (without unit it is in the
        /// parameter's unit) is multiplied by factor and given in its basic unit (MHz, s, cm) with
        /// the unit appended ("100MHz", "0.1s", "10dB"), or with inSIUnit as a bare number in the SI
        /// unit (Hz, s, m), as instruments take it without unit ("100000000", "0"). A word (Auto,
        /// Internal, S21 MLOG ...) is given as it is.
        /// Gives "!N/A!" when there is no such parameter.
        /// </summary>
        public static string ReadParameterValue(DeviceDescriptionWrapper parameters, string name, int index = 0, bool inSIUnit = false, double factor = 1d)
        {
            SettingsParameterWrapper parameter = parameters.GetParameter(name);
            if (parameter == null)
                return NOT_AVAILABLE;

            string text = parameter.Text;
            List<string> values = parameter.Values;
            if (text == PARAMETER_FILE && values != null && index < values.Count)
                text = values[index];

            double number;
            string unit;
            if (!parameter.TryGetNumberInBasicUnit(text, out number, out unit))
                return text;
            number *= factor;
            return inSIUnit ? Utility.DoubleToString(UnitConversion.ToSIUnit(number, unit)) : Utility.DoubleToString(number) + unit;
        }

        /// <summary>
        /// Sets the instrument's frequency range (FrequencyRange parameter), e.g. "9kHz", "3GHz".
        /// </summary>
        public static void SetFrequencyRange(DeviceDescriptionWrapper descWrapper, string min, string max)
        {
            SettingsParameterWrapper range = descWrapper.GetParameter("FrequencyRange");
            if (range == null)
                return;
            range.Min = min;
            range.Max = max;
            range.Value = min + " - " + max;
        }

        /// <summary>
        /// Sets the limits of a parameter, e.g. "10Hz", "5MHz" for Rbw.
        /// </summary>
        public static void SetParameterRange(DeviceDescriptionWrapper descWrapper, string min, string max, string name)
        {
            SettingsParameterWrapper parameter = descWrapper.GetParameter(name);
            if (parameter == null)
                return;
            parameter.Min = min;
            parameter.Max = max;
        }

        public static bool IsOptionPressent(string option, List<string> options)
        {
            return options != null && options.Contains(option);
        }
    }
}
