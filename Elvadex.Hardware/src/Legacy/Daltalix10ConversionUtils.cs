/*
 * Converts between a settings-wrapper representation of devices and the driver model in both
 * directions. A device-type string plus a frequency mode picks a driver class, whose display name
 * can then be read by reflection. ConvertParameter builds a typed device parameter from a settings
 * wrapper: it chooses the class by unit when one is set and by value type otherwise.
 * SetDeviceParameters copies values the other way, by parameter name. The special texts "Auto",
 * "None" and "ParameterFile" are rewritten to SpecialValuesEnum names, and the two DeviceInfo
 * overloads copy device records across, turning the interface between enum and text.
 */
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter.Base;
using System;
using System.Collections.Generic;
using System.Reflection;

using Daltalix.Measurement.Settings;
using Elvadex.Hardware.Comunication;

namespace Elvadex.Hardware.Legacy
{
    public class Daltalix10ConversionUtils
    {
        /// <summary>
        /// Reads the public static "Displayname" field of the type chosen by ToNewDeviceType. It
        /// returns null when that type declares no such field; because FlattenHierarchy is not
        /// passed, a field inherited from a base class is not found. An unknown val throws before
        /// any lookup happens.
        /// </summary>
        public static string ToNewDeviceTypeName(String val, String frequencyMode)
        {
            FieldInfo field = ToNewDeviceType(val, frequencyMode).GetField("Displayname", BindingFlags.Public | BindingFlags.Static);
            if (field == null)
            {
                return null;
            }
            return (string) field.GetValue(null);
        }

        /// <summary>
        /// Matching is exact and case-sensitive, and a null val falls through to the exception.
        /// frequencyMode only matters for two cases: ("Transmitter", "List") gives
        /// BroadbandSignalGeneratorDriver and any other mode gives SignalGeneratorDriver.
        /// ("Receiver", "Single") gives ReceiverSFDriver and anything else, null included, gives
        /// ReceiverLFDriver.
        /// </summary>
        public static Type ToNewDeviceType(String val, String frequencyMode)
        {
            switch (val)
            {
                case "Positioner":
                    return typeof(AntennaPositionerDriverFixPositions);
                case "SpectrumAnalyzer":
                    return typeof(SpectrumAnalyzerSFDriver);
                case "Transmitter":
                    if ("List" == frequencyMode)
                    {
                        return typeof(BroadbandSignalGeneratorDriver);
                    }
                    return typeof(SignalGeneratorDriver);
                case "Mast":
                    return typeof(AntennaMastDriver);
                case "NetworkAnalyzer":
                    return typeof(NetworkAnalyzerDriver);
                case "Receiver":
                    if ("Single" == frequencyMode)
                    {
                        return typeof(ReceiverSFDriver);
                    }
                    return typeof(ReceiverLFDriver);
                case "ImpedanceAnalyzer":
                    return typeof(ImpedanceAnalyzerDriver);
                case "Turntable":
                    return typeof(AntennaTurntableDriver);
                case "PowerMeter":
                    return typeof(PowerMeterDriver);
            }
            throw new Exception("Unknown device type " + val);
        }

        /// <summary>
        /// When Values is set, the caller gets that same list instance rather than a copy.
        /// Otherwise the single Value is wrapped in a new one-element list, which holds a null
        /// element if Value is null. A null parameter gives an empty list.
        /// </summary>
        public static List<string> GetParameterValues(SettingsParameterWrapper parameter)
        {
            if (parameter != null)
            {
                List<string> values = parameter.Values;
                if (values == null)
                {
                    values = new List<string>();
                    values.Add((string)parameter.Value);
                }

                return values;
            }
            return new List<string>();
        }

        /// <summary>
        /// Only target parameters whose name matches a source parameter are written, and all other
        /// target values stay as they were. Source names with no target counterpart are skipped
        /// because GetParameter yields null. Each value is written as text in the parameter's
        /// default units.
        /// </summary>
        public static void SetDeviceParameters(DeviceParameters srcParameters, DeviceDescriptionWrapper targetParameters)
        {
            foreach (KeyValuePair<string, IDeviceParameter> pair in srcParameters.Parameters)
            {
                IDeviceParameter srcParameter = pair.Value;

                SettingsParameterWrapper targetParameter = (SettingsParameterWrapper)targetParameters.GetParameter(srcParameter.Name);
                if (targetParameter != null)
                {
                    targetParameter.Value = srcParameter.ValueInDefaultUnitsAsString;
                }
            }
        }

        /// <summary>
        /// Only the three exact texts are rewritten, to the enum member names; "ParameterFile"
        /// becomes the name of SpecialValuesEnum.Param. Any other input, null included, is returned
        /// unchanged.
        /// </summary>
        public static string ConvertSpecialValue(String specialValue)
        {
            Elvadex.Common.Data.SpecialValuesEnum converted;

            if ("Auto" == specialValue)
            {
                converted = Elvadex.Common.Data.SpecialValuesEnum.Auto;
                specialValue = converted.ToString();
            } else if ("None" == specialValue)
            {
                converted = Elvadex.Common.Data.SpecialValuesEnum.None;
                specialValue = converted.ToString();
            }
            else if ("ParameterFile" == specialValue)
            {
                converted = Elvadex.Common.Data.SpecialValuesEnum.Param;
                specialValue = converted.ToString();
            }

            return specialValue;
        }

        /// <summary>
        /// Parameters with a unit become magnitude-type parameters, while those without become
        /// plain typed parameters chosen by the CLR type name in ValueType. Any combination not
        /// matched leaves dest null and ends in the exception below.
        /// </summary>
        public static IDeviceParameter ConvertParameter(SettingsParameterWrapper param)
        {
            IDeviceParameter dest = null;

            string[] enumValues;
            string unit;
            Elvadex.Common.Data.SpecialValuesEnum si;
            string convertedSI = null;
            string min = null;
            string max = null;

            unit = param.Unit;

            string valueType = param.ValueType;

            if (unit != null)
            {
                enumValues = ToValueArray(param);
                string valueAsString = param.Value != null ? param.Value.ToString() : null;
                min = param.Min != null ? param.Min.ToString() : null;
                max = param.Max != null ? param.Max.ToString() : null;
                // Min and max get the unit appended when they carry none of their own, so the
                // magnitude constructors receive self-describing text.
                AdjustValue(ref min, unit);
                AdjustValue(ref max, unit);

                // A special value is removed from the value passed to the constructor and kept in
                // convertedSI. It is assigned after construction, which avoids parsing it as a
                // number.
                if ("Auto" == valueAsString)
                {
                    valueAsString = null;
                    si = Elvadex.Common.Data.SpecialValuesEnum.Auto;
                    convertedSI = si.ToString();
                }
                else if ("ParameterFile" == valueAsString)
                {
                    valueAsString = null;
                    si = Elvadex.Common.Data.SpecialValuesEnum.Param;
                    convertedSI = si.ToString();
                }
                else if ("None" == valueAsString)
                {
                    valueAsString = null;
                    si = Elvadex.Common.Data.SpecialValuesEnum.None;
                    convertedSI = si.ToString();
                }

                // Only ordinary values get the unit suffix. For example, if GetUnit finds no unit
                // in "5" and the unit is "ms", the value becomes "5ms" and leads to a
                // TimeParameter.
                if (convertedSI == null)
                {
                    AdjustValue(ref valueAsString, unit);
                }

                // The unit is tested in this order; a unit outside these groups leaves dest null.
                // PercentParameter is the one class built without min and max.
                if (unit == Daltalix.Common.UnitConversion.DBM_UNIT || unit == Daltalix.Common.UnitConversion.DB_UNIT)
                {
                    dest = new LogMagnitudeParameter(param.Name, valueAsString, min, max, enumValues);
                }
                else if (unit == Daltalix.Common.UnitConversion.FREQUENCY_UNIT)
                {
                    dest = new FrequencyParameter(param.Name, valueAsString, min, max, enumValues);
                }
                else if ("m" == unit || "cm" == unit || "mm" == unit)
                {
                    dest = new DistanceParameter(param.Name, valueAsString, min, max, enumValues);
                }
                else if ("s" == unit || "ms" == unit)
                {
                    dest = new TimeParameter(param.Name, valueAsString, min, max, enumValues);
                }
                else if (unit == Daltalix.Common.UnitConversion.PERCENT_UNIT)
                {
                    dest = new PercentParameter(param.Name, valueAsString, enumValues);
                }
            }
            else
            {
                // A missing ValueType is treated as a string.
                if (valueType == null || "System.String" == valueType)
                {
                    dest = new StringParameter(param.Name, (string)param.Value, param.Values == null ? null : param.Values.ToArray());
                }
                else if ("System.Boolean" == valueType)
                {
                    // The texts "On" and "Off" map to true and false; any other value is cast
                    // directly to bool.
                    if ("On" == param.Value.ToString())
                    {
                        dest = new BooleanParameter(param.Name, true);
                    }
                    else if ("Off" == param.Value.ToString())
                    {
                        dest = new BooleanParameter(param.Name, false);
                    }
                    else
                    {
                        dest = new BooleanParameter(param.Name, (bool)param.Value);
                    }
                }
                else if ("System.Double" == valueType)
                {
                    // Uses ConvertedValue rather than Value, and each allowed value is parsed with
                    // StringToDouble.
                    dest = new DoubleParameter(param.Name, (double) param.ConvertedValue, ToDoubleArray(param.Values));
                }
                else if ("System.Integer" == valueType || "System.Int32" == valueType)
                {
                    // Allowed integer values are passed on as strings, not parsed.
                    dest = new IntegerParameter(param.Name, (int) param.ConvertedValue, ToStringArray(param.Values));
                }
            }

            if (dest == null)
            {
                throw new Exception("Unsupported parameter type " + valueType);
            }

            // Applies the special value held back earlier, replacing the null value given to the
            // constructor.
            if (convertedSI != null)
            {
                dest.ValueAsString = convertedSI;
            }
            dest.CanHaveCustomValue = param.CustomValues;
            return dest;
        }

        /// <summary>
        /// List.ToArray copies, so replacing "ParameterFile" entries does not change param.Values.
        /// "Auto" and "None" entries are left as they are.
        /// </summary>
        private static string[] ToValueArray(SettingsParameterWrapper param)
        {
            string[] values = param.Values == null ? null : param.Values.ToArray();
            if (values != null)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    if (values[i] == "ParameterFile")
                    {
                        values[i] = Elvadex.Common.Data.SpecialValuesEnum.Param.ToString();
                    }
                }
            }
            return values;
        }

        /// <summary>
        /// Appends the unit's text to dest only when dest is non-null and GetUnit reports no unit
        /// in it; a null dest stays null.
        /// </summary>
        private static void AdjustValue(ref String dest, Object value)
        {
            if (dest != null && Elvadex.Common.Data.AbstractMagnitude<object, object>.GetUnit(dest) == null)
            {
                dest += value;
            }
        }

        /// <summary>
        /// A null list gives null, so the parameter gets no allowed values instead of an empty set.
        /// </summary>
        private static double[] ToDoubleArray(List<string> src)
        {
            if (src == null)
            {
                return null;
            }
            else
            {
                double[] result = new double[src.Count];
                int i = 0;
                foreach(var item in src)
                {
                    result[i++] = Elvadex.Common.IO.Utils.StringToDouble(item);
                }
                return result;
            }
        }

        /// <summary>
        /// Copies the list into a new array in order, and a null list gives null.
        /// </summary>
        private static string[] ToStringArray(List<string> src)
        {
            if (src == null)
            {
                return null;
            }
            else
            {
                string[] result = new string[src.Count];
                int i = 0;
                foreach (var item in src)
                {
                    result[i++] = item;
                }
                return result;
            }
        }

        #region DeviceInfo

        /// <summary>
        /// Copies each field one to one, except Interface, which becomes the name of the enum
        /// value.
        /// </summary>
        public static Daltalix.Hardware.Communication.DeviceInfo Convert(DeviceInfo deviceInfo)
        {
            var result = new Daltalix.Hardware.Communication.DeviceInfo();
            result.Slot = deviceInfo.Slot;
            result.Address = deviceInfo.Address;
            result.Interface = deviceInfo.Interface.ToString();
            result.IDNResponse = deviceInfo.IDNResponse;
            result.Manufacturer = deviceInfo.Manufacturer;
            result.Model = deviceInfo.Model;
            result.SerialNo = deviceInfo.SerialNo;
            result.Version = deviceInfo.Version;
            return result;
        }


        /// <summary>
        /// Parses the interface text case-insensitively, and a numeric string also parses as
        /// Enum.TryParse allows. Text that does not parse throws before any result is built.
        /// </summary>
        public static DeviceInfo Convert(Daltalix.Hardware.Communication.DeviceInfo deviceInfo)
        {
            Comunication.Interfaces value;
            if (!Enum.TryParse(deviceInfo.Interface, true, out value))
            {
                throw new Exception("Unsupported interfaces type " + deviceInfo.Interface);
            }
            var result = new DeviceInfo();
            result.Slot = deviceInfo.Slot;
            result.Address = deviceInfo.Address;
            result.Interface = value;
            result.IDNResponse = deviceInfo.IDNResponse;
            result.Manufacturer = deviceInfo.Manufacturer;
            result.Model = deviceInfo.Model;
            result.SerialNo = deviceInfo.SerialNo;
            result.Version = deviceInfo.Version;
            return result;
        }

        #endregion

    }
}
