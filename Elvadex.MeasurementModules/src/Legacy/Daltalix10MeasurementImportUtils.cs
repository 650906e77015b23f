/*
 * Converts the contents of C10 measurement files into the newer measurement objects: info and
 * distance parameters, height scans, device drivers, frequency segments, factor data and plotted
 * series. Every method is static and they share no state. Each one reads a piece of the old file,
 * either an XML settings group, a parameter table or a DataSet, and then writes into an object the
 * caller passes or returns a new one. Driver creation resolves the device type through
 * GetDeviceType and asks the driver pool for a driver, falling back to a demo driver. Segments
 * built by ConvertFrequencyStepsToFrequencySegments are meant to be filled afterwards by
 * SetParameterValuesToFrequencySegments. The trace and table readers all turn DataSet rows holding
 * an "x" column and value columns into frequency/log-magnitude series.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Parameters;
using Daltalix.Measurement.Settings;
using Elvadex.Hardware.Legacy;
using Elvadex.Hardware;
using Daltalix.Measurement.Plugins.SiteVSWR;
using Daltalix.Measurement.MsmntLogic;
using Daltalix.Plugins;



namespace Elvadex.MeasurementModules.Legacy
{
    /// <summary>
    /// This class contains methods dealing with import of Daltalix 10 measurement files.
    /// </summary>
    public class Daltalix10MeasurementImportUtils
    {
        /// <summary>
        /// Copies each parameter of the info group into measurementInfo by name. A parameter that
        /// SetParameterValue rejects by throwing is skipped, so one unknown or malformed entry does
        /// not abort the rest of the import.
        /// </summary>
        public static void ImportMeasurementInfo(XmlElement infoXml, MeasurementInfo measurementInfo)
        {
            SettingsGroupWrapper info = new SettingsGroupWrapper(infoXml);

            foreach (SettingsParameterWrapper param in info.Parameters)
            {
                try
                {
                    // A null Value makes ToString throw here as well, and that exception is caught
                    // and skipped like any other.
                    measurementInfo.SetParameterValue(param.Name, param.Value.ToString());
                }
                catch (Exception)
                {
                    continue;
                }
            }
        }

        /// <summary>
        /// Joins number and unit text with no separator; for example, a Start of "30" and a
        /// StartUnit of "MHz" give "30MHz", which the Start parameter's ValueAsString setter has to
        /// parse.
        /// </summary>
        public static void ImportFrequencyRange(XmlElement xml, Elvadex.MeasurementLogic.Parameters.FrequencyRange frequencyRange)
        {
            FrequencyRangeWrapper frequencyRangeWrapper = new FrequencyRangeWrapper(xml);
            frequencyRange.Start.ValueAsString = frequencyRangeWrapper.Start + frequencyRangeWrapper.StartUnit;
            frequencyRange.Stop.ValueAsString = frequencyRangeWrapper.Stop + frequencyRangeWrapper.StopUnit;
        }

        public static void ImportMeasurementDistance(XmlElement xml, DistanceParameter distance)
        {
            MeasurementDistanceWrapper measurementDistance = new MeasurementDistanceWrapper(xml);
            // The wrapper's distance string is used unchanged, whereas the diameter and height
            // imports join a separate value and unit.
            distance.ValueAsString = measurementDistance.DistanceString;
        }


        public static void ImportVolumeDiameter(XmlElement xml, DistanceParameter distance)
        {
            VolumeDiameterWrapper volumeDiameter = new VolumeDiameterWrapper(xml);
            // For example, a Diameter of "2" and a Unit of "m" give "2m".
            distance.ValueAsString = volumeDiameter.Diameter + volumeDiameter.Unit;
        }

        public static void ImportVolumeHeight(XmlElement xml, DistanceParameter distance)
        {
            VolumeHeightWrapper volumeHeight = new VolumeHeightWrapper(xml);
            // For example, a Height of "4" and a Unit of "m" give "4m".
            distance.ValueAsString = volumeHeight.Height + volumeHeight.Unit;
        }

        /// <summary>
        /// Start and stop heights come from the receive antenna's min and max strings, and the step
        /// comes from the mast's HeightScan description parameter.
        /// </summary>
        public static void ImportHeightScan(XmlElement xml, DeviceSettings mastSettings, HeightScan heightScan)
        {
            ReceiveAntennaWrapper received = new ReceiveAntennaWrapper(xml);
            // The scan types have no direction (UP, DOWN or BOTH): a Daltalix 10 mast scan steps by
            // the mast's HeightScan step (read below), so it is a discrete scan.
            heightScan.ScanType.Magnitude.Value = HeightScanType.Discrete;

            // Start and stop are written before the mast check, so they keep the file's values
            // even when the scan type is then forced to None.
            heightScan.StartValueParameter.ValueAsString = received.MinString;
            heightScan.StopValueParameter.ValueAsString = received.MaxString;

            // Without a mast there is nothing to move, so the scan type is forced to None whatever
            // the file said, and no step is read.
            if (mastSettings == null || mastSettings.Name == "[None]")
            {
                heightScan.ScanType.Magnitude.Value = HeightScanType.None;
                return;
            }

            // A mast with no HeightScan parameter leaves the step as it was.
            SettingsParameterWrapper heightScanParam = (SettingsParameterWrapper)mastSettings.DescriptionWrapper.GetParameter("HeightScan");
            if (heightScanParam != null)
            {
                // Avoids doubling the unit: a value of "10cm" with unit "cm" is used as it is,
                // while a value of "10" becomes "10cm".
                if (heightScanParam.Value.ToString().EndsWith(heightScanParam.Unit))
                {
                    heightScan.Step.ValueAsString = heightScanParam.Value.ToString();
                }
                else
                {
                    heightScan.Step.ValueAsString = heightScanParam.Value + heightScanParam.Unit;
                }
            }
        }

        /// <summary>
        /// Returns null when Manufacturer, the device type, Interface or Model cannot be found, and
        /// also for the no-device names. Otherwise it builds a driver from the pool or a demo
        /// driver and copies every description parameter whose key the driver also has into that
        /// driver.
        /// </summary>
        public static Elvadex.Hardware.Drivers.DeviceDriver CreateDriverInstance(DeviceSettings deviceSettings, DeviceDriverPool driverPool)
        {
            DeviceDescriptionWrapper deviceDescription = (DeviceDescriptionWrapper)deviceSettings.DescriptionWrapper;

            SettingsParameterWrapper manufacturerParameter = (SettingsParameterWrapper)deviceDescription.GetParameter("Manufacturer");
            if (manufacturerParameter == null)
            {
                return null;
            }

            string manufacturer = (string)manufacturerParameter.Value;
            // The cleaned manufacturer name is also the one searched for in the settings name
            // below, so both steps use the same spelling.
            manufacturer = DeviceDriverPool.CleanManufacturerName(manufacturer);

            Type deviceType = GetDeviceType(deviceSettings);
            if (deviceType == null)
            {
                return null;
            }

            SettingsParameterWrapper interfaceParameter = (SettingsParameterWrapper)deviceDescription.GetParameter("Interface");
            if (interfaceParameter == null)
            {
                return null;
            }
            string deviceInterface = (string)interfaceParameter.Value;

            SettingsParameterWrapper modelParameter = (SettingsParameterWrapper)deviceDescription.GetParameter("Model");
            if (modelParameter == null)
            {
                return null;
            }

            string driverName = null;
            object o = modelParameter.Value;
            if (o != null)
            {
                driverName = o.ToString();
            }
            // A null Model value becomes an empty name, so the string comparisons below never meet
            // null.
            if (driverName == null)
            {
                driverName = "";
            }

            // When the settings name contains the manufacturer, the text before it replaces the
            // model; for example, name "XyzAcme" with manufacturer "Acme" gives driver name "Xyz".
            // A manufacturer found at position 0 gives an empty name.
            int manufacturerIndex = deviceSettings.Name.IndexOf(manufacturer);
            if (manufacturerIndex > -1)
            {
                driverName = deviceSettings.Name.Substring(0, manufacturerIndex);
            }

            // These names describe setups with no controllable instrument, so the import creates
            // no driver for them.
            if (driverName == "[None]" || driverName == "Manual" || driverName == "Manual Site VSWR")
            {
                return null;
            }

            Elvadex.Hardware.Drivers.DeviceDriver driver = null;

            if (driverName == "Demo")
            {
                driver = GetDemoDriver(driverPool, deviceType);
            }
            else
            {
                // The pool is asked for a driver with the C10 version flag. A null result falls
                // through to the demo replacement and a warning.
                driver = driverPool.CreateDriverInstance(deviceType, manufacturer, driverName, -1, Elvadex.Hardware.Drivers.DeviceDriver.DALTALIX_VERSION.C10);
                if (driver == null)
                {
                    // GetDemoDriver throws for device types that have no demo, so this fallback
                    // can end in an ArgumentException instead of a null.
                    driver = GetDemoDriver(driverPool, deviceType);
                    ApplicationMessageHandler.ShowWarningMessage(string.Format("Replacing {0} {1} {2} not available driver with demo driver.", deviceType, manufacturer, driverName), "C10 file import");
                }
                else
                {
                    // Only a real driver gets the file's interface; a demo driver keeps its own.
                    driver.Interface.ValueAsString = deviceInterface;
                }
            }

            if (driver == null)
            {
                return null;
            }

            // Only keys present both on the driver and in the description are copied, and entries
            // with a null value are skipped, so those driver parameters keep their defaults.
            foreach (KeyValuePair<string, IDeviceParameter> parParameter in driver.DeviceParameters.Parameters)
            {
                SettingsParameterWrapper dsParameter = null;

                if (!deviceDescription.ParametersDictionary.ContainsKey(parParameter.Key))
                {
                    continue;
                }
                dsParameter = deviceDescription.ParametersDictionary[parParameter.Key];

                if (dsParameter.Value == null)
                    continue;

                //convert C10 special values
                string value = Daltalix10ConversionUtils.ConvertSpecialValue(dsParameter.Value.ToString());

                // Frequency ranges take the converted text through RangeString and bypass the
                // on/off mapping and the unit handling below.
                if (parParameter.Value is Elvadex.Hardware.Drivers.Parameter.FrequencyRange)
                {
                    parParameter.Value.RangeString = value;
                    continue;
                }

                // Maps "on" and "off" to "True" and "False" so that boolean parameters can read
                // them.
                value = ConvertOnOffValue(value);

                decimal value_d;
                // The parse uses the invariant culture only to decide whether the text is a bare
                // number, and the parsed value itself is not used. For example, "10" with unit
                // "dB" becomes "10dB", while "True" or "10dB" fail to parse and are passed on
                // unchanged. AllowExponent also makes "1E3" count as a number.
                bool resultD = decimal.TryParse(value,
                                System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite
                                | System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowTrailingSign
                                | System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowThousands
                                | System.Globalization.NumberStyles.AllowExponent, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out value_d);

                if (resultD && !string.IsNullOrEmpty(dsParameter.Unit))
                    value = value + dsParameter.Unit;

                parParameter.Value.ValueAsString = value;
            }


            return driver;
        }

        /// <summary>
        /// Matches the exact type with ==, so a subclass of one of these driver types does not
        /// match and ends in the exception.
        /// </summary>
        private static Elvadex.Hardware.Drivers.DeviceDriver GetDemoDriver(DeviceDriverPool driverPool, Type deviceType)
        {
            if (deviceType == typeof(NetworkAnalyzerDriver))
            {
                return driverPool.GetDemoNetworkAnalyzer();
            }
            if (deviceType == typeof(SpectrumAnalyzerSFDriver))
            {
                return driverPool.GetDemoSpectrumAnalyzer();
            }
            if (deviceType == typeof(SignalGeneratorDriver))
            {
                return driverPool.GetDemoSignalGeneratorSingleFrequency();
            }
            if (deviceType == typeof(BroadbandSignalGeneratorDriver))
            {
                return driverPool.GetDemoSignalGeneratorBroadband();
            }
            if (deviceType == typeof(AntennaMastDriver))
            {
                return driverPool.GetDemoAntennaMast();
            }
            if (deviceType == typeof(ReceiverLFDriver))
            {
                return driverPool.GetDemoReceiver();
            }

            throw new ArgumentException("Demo device driver for type " + deviceType + " is not available.");
        }

        /// <summary>
        /// Compares case-insensitively. Null stays null, and any other text is returned as the same
        /// string.
        /// </summary>
        private static string ConvertOnOffValue(object o)
        {
            if (o == null)
            {
                return null;
            }

            string result;

            if (o.ToString().ToLower() == "on")
            {
                result = Boolean.TrueString;
                
            }
            else if (o.ToString().ToLower() == "off")
            {
                result = Boolean.FalseString;
            }

            else
            {
                result = (string)o;
            }

            
            return result;
        }

        /// <summary>
        /// Reads the description's Type and its optional FrequencyMode, which is null when absent,
        /// and lets ToNewDeviceType map the pair. Returns null when there is no Type parameter.
        /// </summary>
        public static Type GetDeviceType(DeviceSettings deviceSettings)
        {
            DeviceDescriptionWrapper deviceDescription = (DeviceDescriptionWrapper)deviceSettings.DescriptionWrapper;

            SettingsParameterWrapper nameParameter = (SettingsParameterWrapper)deviceDescription.GetParameter("Type");
            if (nameParameter == null)
                return null;

            string deviceName = (string)nameParameter.Value;

            SettingsParameterWrapper modeParameterVal = (SettingsParameterWrapper)deviceDescription.GetParameter("FrequencyMode");
            string modeValue = modeParameterVal == null ? null : (string)modeParameterVal.Value;

            return Daltalix10ConversionUtils.ToNewDeviceType(deviceName, modeValue);
        }

        /// <summary>
        /// Column 0 of each row is ignored; columns 1 to 3 hold start, stop and step in MHz and
        /// must be of type double, or the cast throws. Segments are numbered from 1 in row order;
        /// for example, the row (…, 30.0, 1000.0, 0.5) becomes segment 1, running from 30 MHz to
        /// 1000 MHz with a 0.5 MHz step.
        /// </summary>
        public static FrequencySegments ConvertFrequencyStepsToFrequencySegments(Params frequencySteps)
        {
            FrequencySegments frequencySegments = new FrequencySegments();
            uint segmentNumber = 1;
            foreach (System.Data.DataRow stepRow in frequencySteps.Data.Rows)
            {
                decimal start = Convert.ToDecimal((double)stepRow[1]);
                decimal stop = Convert.ToDecimal((double)stepRow[2]);
                decimal step = Convert.ToDecimal((double)stepRow[3]);
                
                {
                    frequencySegments.Add(new FrequencySegment(segmentNumber,
                        new FrequencyMagnitude(start, FrequencyUnit.MHz),
                        new FrequencyMagnitude(stop, FrequencyUnit.MHz),
                        new FrequencyMagnitude(step, FrequencyUnit.MHz)));
                }

                // The segment number goes up once per row, so numbering stays consecutive.
                segmentNumber++;
            }

            return frequencySegments;
        }

        /// <summary>
        /// Fills each segment's device parameters from the device's parameter table, in which every
        /// column from index 4 is named after a parameter. The segments are changed in place, and
        /// the same instance is returned. Null settings, or a table with fewer than four columns,
        /// return the segments untouched.
        /// </summary>
        public static FrequencySegments SetParameterValuesToFrequencySegments(FrequencySegments segments, DeviceSettings deviceSettings)
        {
            if (deviceSettings == null)
                return segments;

            Params frequencyTable = deviceSettings.Parameters;

            if (frequencyTable.Data.Columns.Count < 4)
                return segments;

            // The device type must be resolved before the loop because each segment looks its
            // parameters up by this type.
            Type deviceType = GetDeviceType(deviceSettings);

            if (deviceType == null)
            {
                throw new ArgumentNullException("Device type must be known for parameter determination.");
            }

            FrequencySegments retSegments = segments;

            foreach(FrequencySegment segment in segments)
            {
                //Parameters of the segment start on column no. 4 (index)
                for(int parameterIndex = 4; parameterIndex < frequencyTable.Data.Columns.Count; parameterIndex++)
                {
                    string parameterName = frequencyTable.Data.Columns[parameterIndex].ColumnName;                    

                    //Find corresponding device parameter
                    IDeviceParameter deviceParameter = (IDeviceParameter)segment.GetParameter(parameterName, deviceType, 0);

                    if(deviceParameter == null)
                    {
                        continue;
                    }

                    string frequencyTableValue;
                    try
                    {
                        // The value is read at the segment's start frequency here and at its stop
                        // frequency below, both in MHz.
                        frequencyTableValue = frequencyTable.GetValueForFrequency(
                            (double)segment.Start.Magnitude.GetValue(FrequencyUnit.MHz).Value, parameterName, true, false);
                    }
                    catch (Exception)
                    {
                        // A failed lookup ends the column loop for this segment only; the
                        // segment's remaining parameters stay unchanged and the next segment is
                        // processed.
                        break;
                    }

                    string frequencyTableToValue;
                    try
                    {
                        frequencyTableToValue = frequencyTable.GetValueForFrequency(
                            (double)segment.Stop.Magnitude.GetValue(FrequencyUnit.MHz).Value, parameterName, true, true);
                    }
                    catch (Exception)
                    {
                        break;
                    }
                    
                    // A segment must lie inside one band of the parameter table. For example, if
                    // the table changes value at 1000 MHz and a segment spans 500 to 1500 MHz, the
                    // two values differ and the import throws.
                    if(frequencyTableValue != frequencyTableToValue)
                        throw new Exception("Frequency steps table doesn't correspond with " + deviceType + " \nparameter file frequency table.");

                        
                    deviceParameter.ValueAsString = frequencyTableValue;
                   
                }
            }

            return retSegments;
        }

        /// <summary>
        /// Converts a Daltalix 10 limits table into limits factor data.
        /// </summary>
        public static List<FactorData> ConvertToFactorData(Params params0)
        {
            // Columns 1 to 4 of each row are start, stop, correction and limit, all doubles. Min
            // holds the correction values and Max holds the limit values.
            LimitsData limitsData = new LimitsData();
            // Cleared so the collection holds only the Min and Max series added next.
            limitsData.DataSeriesCollection.Clear();
            
            FrequencyLogMagnitudeSeries minSeries = new FrequencyLogMagnitudeSeries("Min", FrequencyUnit.MHz, LogUnit.dB);
            FrequencyLogMagnitudeSeries maxSeries = new FrequencyLogMagnitudeSeries("Max", FrequencyUnit.MHz, LogUnit.dB);
            limitsData.DataSeriesCollection.Add(minSeries);
            limitsData.DataSeriesCollection.Add(maxSeries);           

            foreach (System.Data.DataRow row in ((params0.Data)).Rows)
            {

                decimal freqStart = Convert.ToDecimal((double)row[1]);
                decimal freqStop = Convert.ToDecimal((double)row[2]);
                decimal correction = Convert.ToDecimal((double)row[3]);
                decimal limit = Convert.ToDecimal((double)row[4]);
                                                
                //add 2 data for the plot
                minSeries.Add(new FrequencyLogMagnitudeItem(new FrequencyMagnitude(freqStart, FrequencyUnit.MHz), new LogMagnitude(correction, LogUnit.dB)));
                // Two points per row with the same value give a flat step in the plot; for
                // example, the row (30, 230, 0, 40) adds (30, 0) and (230, 0) to Min and (30, 40)
                // and (230, 40) to Max.
                minSeries.Add(new FrequencyLogMagnitudeItem(new FrequencyMagnitude(freqStop, FrequencyUnit.MHz), new LogMagnitude(correction, LogUnit.dB)));

                maxSeries.Add(new FrequencyLogMagnitudeItem(new FrequencyMagnitude(freqStart, FrequencyUnit.MHz), new LogMagnitude(limit, LogUnit.dB)));
                maxSeries.Add(new FrequencyLogMagnitudeItem(new FrequencyMagnitude(freqStop, FrequencyUnit.MHz), new LogMagnitude(limit, LogUnit.dB)));
            }
            
            return new List<FactorData>() { limitsData};
        }

        /// <summary>
        /// Units come from the first "Traces" row whose id equals positionId, unless yUnitString is
        /// passed in. Each column of the per-trace height scan table except "x" becomes one series.
        /// Returns null when no series was built: no Traces table, no matching row, no data table,
        /// or only an "x" column.
        /// </summary>
        public static List<XYDataSeries> GetHeightScanData(System.Data.DataSet dataset, string positionId, int traceNumber, string yUnitString = null)
        {
            List<XYDataSeries> heightScanList = new List<XYDataSeries>();


            String tableName = MeasurementWorkerHeightScan.CreateHeightScanDataTableName(positionId, traceNumber);
            String tabTrace = "Traces";

            if (dataset.Tables.Contains(tabTrace))
            {
                foreach (System.Data.DataRow row in dataset.Tables[tabTrace].Rows)
                {
                    if ((string)row["id"] == positionId)
                    {

                        string xUnitString = (string)row["xunit"];
                        if (yUnitString == null)
                        {
                            yUnitString = (string)row["yunit"];
                        }
                        
                        FrequencyUnit xUnit;
                        // The parse ignores case, and when it fails xUnit keeps the enum's default
                        // value.
                        Enum.TryParse(xUnitString, true, out xUnit);
                        LogUnit yUnit = yUnitString.ToEnumValue<LogUnit>();

                        // Breaks instead of continuing, because only the first matching trace row
                        // is ever used.
                        if (!dataset.Tables.Contains(tableName))
                            break;

                        System.Data.DataTable table = dataset.Tables[tableName];

                        foreach (var column in table.Columns)
                        {
                            if (!column.ToString().Equals("x"))
                            {
                                FrequencyLogMagnitudeSeries set = new FrequencyLogMagnitudeSeries(column.ToString());
                                heightScanList.Add(set);

                                foreach (var dRow in table.Rows)
                                {
                                    double x = (double)((System.Data.DataRow)dRow)["x"];
                                    double y = (double)((System.Data.DataRow)dRow)[column.ToString()];

                                    // NaN becomes 0 so that every row still yields a point.
                                    y = double.IsNaN(y) ? 0 : y;

                                    set.Add(new FrequencyLogMagnitudeItem(new FrequencyMagnitude(Convert.ToDecimal(x), xUnit), new LogMagnitude(new decimal?(Convert.ToDecimal(y)), yUnit)));
                                }

                            }
                        }

                        break;
                    }
                }
            }

            if (heightScanList.Count <= 0)
                return null;
            else
                return heightScanList;
        }

        /// <summary>
        /// A missing plugin, or one with the custom name "None", gives a list holding one empty
        /// FactorData of the requested type. Otherwise the subclass is chosen by type and the other
        /// overload fills it.
        /// </summary>
        public static List<FactorData> ConvertToFactorData(GenericPlugin genericPlugin, FactorDataType factorDataType)
        {
            if(genericPlugin == null || genericPlugin.getCustomName() == "None")
                return new List<FactorData>() {new FactorData(factorDataType)};

            FactorData factorData;
            if(factorDataType == FactorDataType.DAF_OATS)
                factorData = new DAF_OATS();
            else if(factorDataType == FactorDataType.GSCF)
                factorData = new GSCFData();
            else if(factorDataType == FactorDataType.APR_OATS)
                factorData = new APR_OATS();
            else if(factorDataType == FactorDataType.Limits)
                factorData = new LimitsData();
            else if(factorDataType == FactorDataType.DAF_FREESPACE)
                factorData = new DAF_FreeSpace();
            else if(factorDataType == FactorDataType.APR_FREESPACE)
                factorData = new APR_FreeSpace();
            else
                factorData = new FactorData(factorDataType);

            // The type is set on every branch so that the APR/DAF renaming in the other overload
            // sees the requested type.
            factorData.FactorType = factorDataType;

            return ConvertToFactorData(genericPlugin, factorData);
        }

        /// <summary>
        /// Clears the series, takes the file name and description from the plugin, builds one
        /// series per default result row, and then settles which series is the default.
        /// </summary>
        public static List<FactorData> ConvertToFactorData(GenericPlugin genericPlugin, FactorData factorData)
        {
            factorData.DataSeriesCollection.Clear();

            //File
            factorData.File = genericPlugin.getRecentSaveFile();
            // The name is the file name without its extension, so "site1.xml" gives "site1".
            factorData.Name = System.IO.Path.GetFileNameWithoutExtension(factorData.File);

            //DataInfo
            System.Data.DataSet dataset = genericPlugin.Settings.Data;
            SettingsGroupWrapper measFileInfo = new SettingsGroupWrapper(genericPlugin.Settings.Description);

            //set datainfo as read-only, because we dont't want to import it to plugin before it gets saved
            factorData.DataInfo.IsReadOnly = true;

            List<SettingsParameterWrapper> remainingParameterWrappers = new List<SettingsParameterWrapper>();
            foreach (SettingsParameterWrapper parameterWrapper in measFileInfo.Parameters)
            {
                bool found = false;
                foreach (Elvadex.Common.Data.WritableKeyValuePair<string, string> data in factorData.DataInfo)
                {
                    // Matching removes spaces only from the existing key and ignores case on both
                    // sides, so the key "Serial Number" matches the parameter "SerialNumber". A
                    // matched key has its value overwritten.
                    if (data.Key.Replace(" ", "").ToLower().Equals(parameterWrapper.Name.ToLower()))
                    {
                        data.Value = parameterWrapper.Value.ToString();
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    remainingParameterWrappers.Add(parameterWrapper);
                }
            }
            //add the remainings
            foreach (SettingsParameterWrapper parameterWrapper in remainingParameterWrappers)
            {
                // Unmatched parameters are appended only after the loop because adding to DataInfo
                // while enumerating it would change the collection under its own enumerator.
                factorData.DataInfo.Add(parameterWrapper.Name, parameterWrapper.Value.ToString());
            }


            //DataSeriesCollection
            //Collect result info
            List<string> tableNames = new List<string>();
            List<LogUnit> yUnitsList = new List<LogUnit>();
            List<string> colIdsList = new List<string>();
            // Series are built only when both tables exist. Each Results row marked default
            // supplies a table name (id), a value column (no) and a y unit, and the x unit is
            // taken from the last default row.
            if (dataset.Tables.Contains("Positions") && dataset.Tables.Contains("Results"))
            {
                string xUnitString = null;
                
                    foreach (System.Data.DataRow row in dataset.Tables["Results"].Rows)
                    {
                        if ((bool)row["default"])
                        {
                            tableNames.Add(row["id"].ToString());
                            yUnitsList.Add(((string)row["yunit"]).ToEnumValue<LogUnit>());
                            colIdsList.Add(row["no"].ToString());
                            xUnitString = (string)row["xunit"];
                        }
                    }                


                FrequencyUnit xUnit;
                // With no default rows xUnitString stays null, the parse fails, and xUnit keeps
                // the enum default.
                Enum.TryParse(xUnitString, true, out xUnit);
                // TrimEnd removes any trailing '_' and 'r' characters, so the result table
                // "pos1_r" gives a series named "pos1".
                char[] tableNameCutChars = {'_', 'r'};

                //last inconsistency (changing AntennaCalibrationFreespace Level dataseries to field strength)
                //name property in DeviceSettings is always null when reading file, but it is there when creating the plugin localy
                //because of that GenericPlugin class has additional name property
                if(genericPlugin.getName() != null && genericPlugin.getName().Equals("AntennaCalibrationFreespace"))
                {
                    for(int i = 0; i < yUnitsList.Count; i++)
                    {
                        yUnitsList[i] = LogUnit.dBuVperm;
                    }
                }
            
                for (int i = 0; i < tableNames.Count; i++)
                {
                    string tableName = tableNames[i];
                    LogUnit yUnit = yUnitsList[i];
                    string colName = colIdsList[i];
                    // A listed result table that is missing from the dataset is skipped; the
                    // shared index keeps the three lists aligned.
                    if (dataset.Tables.Contains(tableName))
                    {
                        FrequencyLogMagnitudeSeries set = new FrequencyLogMagnitudeSeries(tableName.TrimEnd(tableNameCutChars));
                        set.FrequencyUnit = xUnit;
                        set.AmplitudeUnit = yUnit;
                        factorData.DataSeriesCollection.Add(set);
                        foreach (System.Data.DataRow dRow in dataset.Tables[tableName].Rows)
                        {
                            double x = (double)dRow["x"];
                            double y = (double)dRow[colName];

                            y = double.IsNaN(y) ? 0 : y;

                            set.Add(new FrequencyLogMagnitudeItem(new FrequencyMagnitude(Convert.ToDecimal(x), xUnit), new LogMagnitude(new decimal?(Convert.ToDecimal(y)), yUnit)));
                        }
                    }
                }
            }

            try
            {
                // When SetDefaultSeries throws, the default index is cleared and then set to the
                // first series only if the plugin named no default result and data exists.
                factorData.SetDefaultSeries(genericPlugin.Settings.DefaultResultId);
            }
            catch
            {
                factorData.DefaultSeriesIndex = -1;
                if (genericPlugin.Settings.DefaultResultId == null && !factorData.IsEmpty())
                {
                    factorData.DefaultSeriesIndex = 0; //if default plugin empty, set default data series index to be the first data series in the data series collection
                }
            }

            // When no default could be resolved, the first series is treated as the default for
            // the renaming below.
            FrequencyLogMagnitudeSeries defaultDataSeries = factorData.GetDefaultSeries();
            if (defaultDataSeries == null && factorData.DataSeriesCollection.Count > 0)
            {
                defaultDataSeries = factorData.DataSeriesCollection[0];
            }
            if (defaultDataSeries != null)
            {
                // For free-space APR and DAF data the default series is renamed "APR" or "DAF" and
                // the default index is set to 0.
                if (factorData.FactorType == FactorDataType.APR_FREESPACE)
                {
                    defaultDataSeries.Name = "APR";
                    factorData.DefaultSeriesIndex = 0;
                }
                else if (factorData.FactorType == FactorDataType.DAF_FREESPACE)
                {
                    defaultDataSeries.Name = "DAF";
                    factorData.DefaultSeriesIndex = 0;
                }
            }

            return new List<FactorData>() { factorData };
        }

        /// <summary>
        /// Units come from the metadata row whose id equals positionId; data comes from the table
        /// named positionId, in the column named after traceNo. A single NaN value makes the whole
        /// result null, unlike the other readers, which map NaN to 0. Every metadata row is
        /// checked, so a later matching row builds a new series that replaces the earlier one.
        /// </summary>
        public static FrequencyLogMagnitudeSeries GetTraceData(System.Data.DataSet dataset, string metaDataTableName, string positionId,
            int traceNo, string positionName, string yUnitString = null)
        {
            FrequencyLogMagnitudeSeries set = null;

            if (!dataset.Tables.Contains(metaDataTableName))
                return null;

            foreach (System.Data.DataRow metaDataRow in dataset.Tables[metaDataTableName].Rows)
            {
                if ((string)metaDataRow["id"] == positionId)
                {
                    string xUnitString = (string)metaDataRow["xunit"];
                    if (yUnitString == null)
                    {
                        yUnitString = (string)metaDataRow["yunit"];
                    }

                    FrequencyUnit xUnit;
                    Enum.TryParse(xUnitString, true, out xUnit);
                    LogUnit yUnit = LogMagnitude.ParseUnit(yUnitString);

                    if (dataset.Tables.Contains(positionId))
                    {
                        // The series name is built from the position name, a line break and the
                        // trace number.
                        set = new FrequencyLogMagnitudeSeries(Format.FormatTraceName(positionName + "\n", traceNo), xUnit, yUnit);
                        set.YLabel = GetLabelForUnit(yUnit);

                        foreach (System.Data.DataRow dRow in dataset.Tables[positionId].Rows)
                        {
                            double x = (double)dRow["x"];
                            double y = (double)dRow[traceNo.ToString()];

                            if (double.IsNaN(y))
                                return null;

                            set.Add(new FrequencyLogMagnitudeItem(new FrequencyMagnitude(Convert.ToDecimal(x), xUnit), new LogMagnitude(new decimal?(Convert.ToDecimal(y)), yUnit)));
                        }
                    }
                }
            }
            
            return set;
        }

        /// <summary>
        /// Returns null when the table or the column is missing. Units come from the caller rather
        /// than from metadata, NaN becomes 0, and the series is given no name.
        /// </summary>
        public static FrequencyLogMagnitudeSeries GetTableData(System.Data.DataSet dataset, string tableName, string columnName, FrequencyUnit frequencyUnit, LogUnit amplitudeUnit)
        {
            FrequencyLogMagnitudeSeries set = null;

            if (!dataset.Tables.Contains(tableName))
                return null;
            
            System.Data.DataTable dataTable = dataset.Tables[tableName];

            if (!dataTable.Columns.Contains(columnName))
                return null;

            set = new FrequencyLogMagnitudeSeries(frequencyUnit, amplitudeUnit);
            set.YLabel = GetLabelForUnit(amplitudeUnit);

            foreach (System.Data.DataRow dRow in dataTable.Rows)
            {
                double x = (double)dRow["x"];

                double y = (double)dRow[columnName];
                
                y = double.IsNaN(y) ? 0 : y;

                set.Add(new FrequencyLogMagnitudeItem(new FrequencyMagnitude(Convert.ToDecimal(x), frequencyUnit), new LogMagnitude(new decimal?(Convert.ToDecimal(y)), amplitudeUnit)));
            }
            return set;
        }

        /// <summary>
        /// Units without a label here, and any unit not listed, give a null label.
        /// </summary>
        public static string GetLabelForUnit(LogUnit yUnit)
        {
            switch (yUnit)
            {
                case LogUnit.dB: return "Attenuation";
                case LogUnit.dBm: return "Level";
                case LogUnit.dBuVperm: return "Field Strength";
                case LogUnit.VSWR: return "VSWR";
                default: return null;
            }
        }

        /// <summary>
        /// Takes the number of the default "dir" trace from Traces. Every default Results row named
        /// "&lt;position&gt;_r" for a finished position other than "dir" must then reference that
        /// same number. For example, if the default dir trace has number 2 and position "p1" is
        /// finished with a default "p1_r" reference of 3, the result is false. All three tables
        /// must be present.
        /// </summary>
        public static bool CheckDirectPositionValidity(System.Data.DataSet dataset)
        {
            System.Data.DataTable tableTraces = dataset.Tables["Traces"];
            System.Data.DataTable tablePositions = dataset.Tables["Positions"];
            System.Data.DataTable tableResults = dataset.Tables["Results"];

            // When no default direct trace exists, the command stays -1, and any checked result
            // with a different reference fails.
            int command = -1;
            //first find the command of the default direct trace
            foreach (System.Data.DataRow row in tableTraces.Rows)
            {
                if ((string)row["id"] == "dir" && (bool)row["default"])
                {
                    command =(int) row["no"];
                    break;
                }
            }

            //then check the default results of all other finished positions
            foreach (System.Data.DataRow row in tablePositions.Rows)
            {
                string id = (string) row[ "id"];


                if ( id != "dir" && (bool)row["finished"])
                {
                    // The position id is turned into the id of its result row in the Results
                    // table.
                    id = id + "_r";

                    foreach (System.Data.DataRow trow in tableResults.Rows)
                    {
                        if ( trow["id"].Equals(id) && (bool)trow["default"])
                        {
                            if((int)trow["reference"] != command)
                                return false;

                        }
                    }

                }
            }
            // True also covers the case where no finished non-direct position has a default
            // result.
            return true;
        }
    }

}
