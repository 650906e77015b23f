/*
 * Builds the report inputs for one measurement module. The public constructor copies the module's
 * device drivers and driver info. It gathers auxiliary-equipment entries from the settings, the
 * measurement info and the device category. It then picks one or more results accessors according
 * to the module's display name. Each ResultsDataAccessor pairs the order directory and module with
 * a selector that maps a position's data to the series to report, returning null when there is
 * nothing to take. GetResultsCount totals the results across all accessors.
 */
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Devices;
using Elvadex.MeasurementLogic.Parameters;
using Elvadex.MeasurementLogic.Settings;
using Elvadex.MeasurementModules;
using static Elvadex.MeasurementModules.Report.XlsReportUtils;
using Elvadex.ProjectManagement.Data;
using System;
using System.Collections.Generic;

namespace Elvadex.ProjectManagement.Reports
{
    public class MeasurementModuleReportHandler
    {
        /// <summary>
        /// Assigned only by the public constructor; stays null when a derived type uses the
        /// parameterless one.
        /// </summary>
        public readonly MeasurementModule Module;

        /// <summary>
        /// Leaves Module and every property unset, so a derived type must fill ResultsDataAccessors
        /// before GetResultsCount is called.
        /// </summary>
        protected MeasurementModuleReportHandler()  
        {
        }

        public List<IResultsDataAccessor> ResultsDataAccessors { get; protected set; }
        public List<DeviceDriver> DeviceDrivers { get; protected set; }
        public List<DeviceDriverInfo> DevicesInfo { get; protected set; }
        public MeasurementInfoCategoryData AuxiliaryEquipment { get; protected set; }
        
        public MeasurementModuleReportHandler(OrderDetailDir orderDetailDir, MeasurementModule module)
        {
            Module = module;

            ResultsDataAccessors = new List<IResultsDataAccessor>();

            // Read here but used only at the end of the auxiliary-equipment section, to pull the
            // Jig and Cal Kit parameters.
            MeasurementInfoCategoryData deviceCategoryData = (MeasurementInfoCategoryData)module.MeasurementInfo.GetCategoryData("Device");


            // Copying into new lists means later Add or Remove calls on these properties do not
            // change the membership of the module's own collections.
            DeviceDrivers = new List<DeviceDriver>();
            DeviceDrivers.AddRange(module.Instruments.DeviceDrivers);

            DevicesInfo = new List<DeviceDriverInfo>();
            DevicesInfo.AddRange(module.Instruments.Devices.DevicesDriverInfo);

            // Entries are added in a fixed order: TEM cell, Helmholtz coil, filled auxiliary
            // parameters, Jig, Cal Kit, and, for the SAM and SSM modules, the site last.
            AuxiliaryEquipment = new MeasurementInfoCategoryData("Auxiliary Equipment");

            TEMCellConfig temCellConfig;
            // Reflection lets this run against any settings type. GetProperty returns null when
            // the type has no public property with this name, and the entry is then skipped.
            System.Reflection.PropertyInfo pr = module.MeasurementSettings.GetType().GetProperty("TemCellConfig");
            if (pr != null)
            {
                temCellConfig = (TEMCellConfig)pr.GetValue(module.MeasurementSettings, null);
                // Name and value are the same text; a config named X gives "TEM Cell - X" for
                // both.
                AuxiliaryEquipment.Add(new StringParameter("TEM Cell - "+temCellConfig.Name, "TEM Cell - "+temCellConfig.Name));
            }

            HelmholtzCoilConfig hhConfig;
            // Same reflection lookup as the TEM cell, reusing pr for the Helmholtz coil property.
            pr = module.MeasurementSettings.GetType().GetProperty("HelmholtzCoilConfig");
            if (pr != null)
            {
                hhConfig = (HelmholtzCoilConfig)pr.GetValue(module.MeasurementSettings, null);
                AuxiliaryEquipment.Add(new StringParameter("Helmholtz Coil - " + hhConfig.Name, "Helmholtz Coil - " + hhConfig.Name));
            }

            // Remark entries and parameters whose value is null or empty are left out of the
            // report.
            foreach (IDeviceParameter parameter in (List<IDeviceParameter>)module.MeasurementInfo.GetCategoryData("Aux. Equipment"))
            {
                if (parameter.Name == "Remark" || string.IsNullOrEmpty(parameter.ValueAsString))
                    continue;

                AuxiliaryEquipment.Add(parameter);
            }

            // GetParameter can come back null when the device category has no such entry, so Jig
            // and Cal Kit are each added only when found.
            var parameter2 = deviceCategoryData.GetParameter("Jig");
            if (parameter2 != null)
                AuxiliaryEquipment.Add(parameter2);

            parameter2 = deviceCategoryData.GetParameter("Cal Kit");
            if (parameter2 != null)
                AuxiliaryEquipment.Add(parameter2);


            // Accessors are chosen by exact match on the module's name; an unrecognised name falls
            // through to the final branch, which reports ResultData alone. Within a branch, the
            // order of the Add calls sets the order of ResultsDataAccessors.
            if (module.Name == "VSWR Measurement")
            {
                // VSWR reports three series per position: the raw DataSeries, then ResultsData1,
                // then ResultData.
                ResultsDataAccessors.Add(new ResultsDataAccessor(orderDetailDir, module, positionData =>
                {
                    if (positionData != null && positionData.ActiveTrace != null)
                        return positionData.ActiveTrace.DataSeries;
                    return null;
                }));
                ResultsDataAccessors.Add(new ResultsDataAccessor(orderDetailDir, module, positionData =>
                {
                    if (positionData != null && positionData.ActiveTrace != null)
                        return positionData.ActiveTrace.ResultsData1;
                    return null;
                }));
                ResultsDataAccessors.Add(new ResultsDataAccessor(orderDetailDir, module, positionData =>
                {
                    if (positionData != null && positionData.ActiveTrace != null)
                        return positionData.ActiveTrace.ResultData;
                    return null;
                }));
            }
            else if (module.Name == "Experimental Measurement")
            {
                // Unlike VSWR, the raw DataSeries is not reported here, only ResultsData1 then
                // ResultData.
                ResultsDataAccessors.Add(new ResultsDataAccessor(orderDetailDir, module, positionData =>
                {
                    if (positionData != null && positionData.ActiveTrace != null)
                        return positionData.ActiveTrace.ResultsData1;
                    return null;
                }));
                ResultsDataAccessors.Add(new ResultsDataAccessor(orderDetailDir, module, positionData =>
                {
                    if (positionData != null && positionData.ActiveTrace != null)
                        return positionData.ActiveTrace.ResultData;
                    return null;
                }));
            }
            else if (module.Name == "Cable Loss Measurement")
            {
                // Defaults to ResultData and is replaced below for LISN devices under test, so
                // exactly one accessor is added either way.
                Func<MeasurementPositionData<XYDataSeries>, XYDataSeries> dataSelector = positionData =>
                {
                    if (positionData != null && positionData.ActiveTrace != null)
                        return positionData.ActiveTrace.ResultData;
                    return null;
                };

                // For either LISN device type the raw DataSeries is reported instead of
                // ResultData.
                if (module.DeviceUnderTest is LISN_Impedance || module.DeviceUnderTest is LISN_VDF)
                {
                    dataSelector = positionData =>
                    {
                        if (positionData != null && positionData.ActiveTrace != null)
                            return positionData.ActiveTrace.DataSeries;
                        return null;
                    };
                }

                ResultsDataAccessors.Add(new ResultsDataAccessor(orderDetailDir, module, dataSelector));
            }
            else if (module.Name == "Antenna Factor Loop (TEM)" ||
                     module.Name == "Antenna Factor Loop (Helmholtz)")
            {
                // Both loop variants report ResultData before ResultsData1, the reverse of the
                // Experimental order.
                ResultsDataAccessors.Add(new ResultsDataAccessor(orderDetailDir, module, positionData =>
                {
                    if (positionData != null && positionData.ActiveTrace != null)
                        return positionData.ActiveTrace.ResultData;
                    return null;
                }));
                ResultsDataAccessors.Add(new ResultsDataAccessor(orderDetailDir, module, positionData =>
                {
                    if (positionData != null && positionData.ActiveTrace != null)
                        return positionData.ActiveTrace.ResultsData1;
                    return null;
                }));
            }
            else if (module.Name == "Antenna Factor Monopole")
            {
                ResultsDataAccessors.Add(new ResultsDataAccessor(orderDetailDir, module, positionData =>
                {
                    if (positionData != null && positionData.ActiveTrace != null)
                        return positionData.ActiveTrace.ResultData;
                    return null;
                }));
            }
            else if (module.Name == "Antenna Factor SAM")
            {
                ResultsDataAccessors.Add(new ResultsDataAccessor(orderDetailDir, module, positionData =>
                {
                    if (positionData != null && positionData.ActiveTrace != null)
                        return positionData.ActiveTrace.ResultData;
                    return null;
                }));
                ResultsDataAccessors.Add(new ResultsDataAccessor(orderDetailDir, module, positionData =>
                {
                    if (positionData != null && positionData.ActiveTrace != null)
                        return positionData.ActiveTrace.ResultsData1;
                    return null;
                }));

                // Site is recorded among the auxiliary equipment for the SAM and SSM modules only.
                AddSite(module);
            }
            else if (module.Name == "Antenna Factor SSM")
            {
                ResultsDataAccessors.Add(new ResultsDataAccessor(orderDetailDir, module, positionData =>
                {
                    // Only positions whose name contains this text contribute; any other position
                    // yields null. The text uses an en dash, so a name written with a plain hyphen
                    // does not match.
                    if ((positionData != null && positionData.ActiveTrace != null && positionData.Name.Contains("A1 (DUT) – A2")))
                        return positionData.ActiveTrace.ResultData;
                    return null;
                }));
                ResultsDataAccessors.Add(new ResultsDataAccessor(orderDetailDir, module, positionData =>
                {
                    if ((positionData != null && positionData.ActiveTrace != null && positionData.Name.Contains("A1 (DUT) – A2")))
                        return positionData.ActiveTrace.ResultsData1;
                    return null;
                }));

                AddSite(module);
            }
            else if (module.Name == "Probe Linearity")
            {
                // Reports ResultData2 under the single result name Linearity. Each series' column
                // heading is taken from its Y-axis label, which the selector sets per position.
                ResultsDataAccessor linearityAccessor = new ResultsDataAccessor(orderDetailDir, module, positionData =>
                {
                    XYDataSeries series = positionData != null && positionData.ActiveTrace != null ? positionData.ActiveTrace.ResultData2 : null;
                    if (series != null)
                    {
                        // The label is written on the result of Clone, not on ResultData2 itself.
                        series = series.Clone();
                        string[] nameParts = positionData.Name.Split(' ');
                        // The label takes the second space-separated word of the position name.
                        // For example, "Probe X" gives "Linearity X" and a one-word name gives
                        // "Linearity". A double space gives "Linearity " because the second part
                        // is empty.
                        series.YLabel = nameParts.Length > 1 ? "Linearity " + nameParts[1] : "Linearity";
                    }
                    return series;
                });
                linearityAccessor.ResultName = "Linearity";
                linearityAccessor.ColumnNameSource = ColumnNameSource.SeriesYAxisName;
                ResultsDataAccessors.Add(linearityAccessor);
            }
            else if (module.Name == "Probe Isotropy")
            {
                // Isotropy and antenna pattern use dedicated accessor types built from the order
                // directory and module alone, with no selector passed in.
                ResultsDataAccessors.Add(new ProbeIsotropyResultsDataAccessor(orderDetailDir, module));
            }
            else if (module.Name == "Antenna Pattern")
            {
                ResultsDataAccessors.Add(new AntennaPatternResultsDataAccessor(orderDetailDir, module));
            }
            else
            {
                // Any other module reports only ResultData per position.
                ResultsDataAccessors.Add(new ResultsDataAccessor(orderDetailDir, module, positionData =>
                {
                    if (positionData != null && positionData.ActiveTrace != null)
                        return positionData.ActiveTrace.ResultData;
                    return null;
                }));
            }
        }

        private void AddSite(MeasurementModule module)
        {
            // The cast assumes the Conditions data is a MeasurementInfoCategoryData; a missing
            // Site parameter leaves site null.
            IDeviceParameter siteParameter = ((MeasurementInfoCategoryData)module.MeasurementInfo.GetCategoryData("Conditions")).GetParameter("Site");
            string site = siteParameter != null ? siteParameter.ValueAsString : null;

            // A missing site is still listed with an empty value, so the Site entry appears either
            // way.
            AuxiliaryEquipment.Add(new StringParameter("Site", site ?? ""));
        }

        /// <summary>
        /// Sums ResultsCount over every accessor; three VSWR accessors reporting 2 each give 6, and
        /// an empty list gives 0.
        /// </summary>
        public int GetResultsCount()
        {
            int res = 0;

            foreach (IResultsDataAccessor dataAccessor in ResultsDataAccessors)
            {
                res += dataAccessor.ResultsCount;
            }

            return res;
        }
    }
}
