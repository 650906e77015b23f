/*
 * Wraps a persisted MeasurementLogic object as a pluggable measurement module. The properties and
 * most methods forward either to that logic object or to the MeasurementGui view. Init must run
 * before anything that touches the GUI, because it builds the GUI and wires the logic object back
 * to this module. The import method reads an older measurement file through a legacy form. It then
 * copies that file's info, settings, correction factors, instruments and per-position trace data
 * into the current logic object. Results, reports and parameter summaries are produced from that
 * same logic object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Controls;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Common.Gui;
using Elvadex.Hardware;
using Elvadex.Hardware.Drivers;
using Elvadex.MeasurementLogic;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Devices;
using Elvadex.MeasurementLogic.Parameters;
using Elvadex.MeasurementLogic.Settings;
using Elvadex.MeasurementModules.ExperimentalMeasurement.Gui;
using Elvadex.MeasurementModules.ExperimentalMeasurement.Report;
using Elvadex.MeasurementModules.Gui;
using Elvadex.MeasurementModules.Legacy;
using FrequencyRange = Elvadex.MeasurementLogic.Parameters.FrequencyRange;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.MeasurementModules.ExperimentalMeasurement
{
    /// <summary>
    /// Only [DataMember] fields take part in data-contract persistence. The GUI field is excluded
    /// and is recreated by Init.
    /// </summary>
    [Serializable]
    [DataContract]
    [MeasurementModule]
    public class ExperimentalMeasurementImpl:MeasurementModule, IDaltalix10MeasurementImport
    {
        #region MEMBERS

        /// <summary>
        /// Holds settings, instruments and measurement data. Init creates a new one only when none
        /// was restored, so a deserialized module keeps its data.
        /// </summary>
        [DataMember]
        MeasurementLogic _measurementLogic;
        /// <summary>
        /// Null until Init runs, including after deserialization. UpdateUI, SaveLayout, LoadLayout,
        /// SaveState and the Instruments setter use it without a null check, so they require Init
        /// first.
        /// </summary>
        [NonSerialized]
        MeasurementGui _moduleGui;

        /// <summary>
        /// Copied into ModuleBuild by the constructor. Init compares ModuleBuild against 3 to
        /// decide whether to replace the Distance parameter.
        /// </summary>
        public const int Build = 4;

        #endregion		// MEMBERS

        #region CONSTRUCTOR

        /// <summary>
        /// Sets only identity, license and UI-state values. No logic object or GUI exists until
        /// Init runs.
        /// </summary>
        public ExperimentalMeasurementImpl()
        {
            ModuleBuild = Build;
            BuildCompatibility = 3;
            _name = "Experimental Measurement";
            _description = "Experimental measurement module";
            PublicLicenseKey = "<DSAKeyValue><P>4wciC2OQSVqIYO9DUqDht0iwafm4nBVJW3nq9jU7DTy9wq/Y60ppCpxQ1U7Npb46a6vcPH5pTkgwVvIjpwOug3wkZsd45vfsg6kDScwGUHo/7RfcrjwBA5xqGCR7ID52cj7ytu+Hq80VWiCN9a7bXTDPv/ao+1F4LN86ZjYBKeE=</P><Q>vIr2F5MIovafwhHBFrPG4JSF1pM=</Q><G>IwPk9mKYeb80rY2RwIeH4Ma0qdmVhe2gBq4KjF+WFDjnXbhOMYp7yGMn9vCd0nC0em8sDCIKjahW/6TY8AHkuqkQ29fmEHdgwoBCf0/7xDoBMMvad6bOXJsLjyLCfzACSy8/UvbSviSBFoOjT/nRcqu8ETPKzkMIV6FKIYffm+s=</G><Y>tcTtFSszB59CL9nxYepymCwQWGcCpvrc0UIU4PlmuhJ0RS6ZCHgKUzzpL6gtYxs0+w5Ov8pZYyAcj7pbhn6GSqpDZIlKZvx6qZ98DB4nZYgZUIGpXLel73tRPsOwklPvF6IyO9okKqKHQ8wPzY3EoD6a37UE8H+pUWt+dzuLTvc=</Y><Seed>kRvTm88S5ZhcpN8a+qWUdl9b9hw=</Seed><PgenCounter>ASY=</PgenCounter></DSAKeyValue>";
            UiState = new GuiState();
        }

        #endregion		// CONSTRUCTOR

        #region PROPERTIES

        public override System.Windows.Controls.UserControl Gui
        {
            get { return _moduleGui; }
        }

        public MeasurementLogic MeasurementLogic
        {
            get { return _measurementLogic; }
        }

        /// <summary>
        /// Forwards to the logic object, so reading it before Init (with no restored logic) throws
        /// NullReferenceException.
        /// </summary>
        public override MeasurementData<XYDataSeries> MeasurementData
        {
            get
            {
                return MeasurementLogic.MeasurementData;
            }
        }

        public override object MeasurementSettings
        {
            get { return _measurementLogic.MeasurementSettings; }
            // The setter casts, so assigning anything that is not a MeasurementSettings throws
            // InvalidCastException.
            set { _measurementLogic.MeasurementSettings = (MeasurementSettings)value; }
        }

        public override List<FactorData> Limits
        {
            // Requires the live settings object to be a FrequencyScanMeasurementSettings or a
            // subtype; any other settings type makes the cast throw.
            get { return ((FrequencyScanMeasurementSettings)MeasurementLogic.MeasurementSettings).Limits; }
        }

        /// <summary>
        /// Both accessors do nothing useful while no logic object exists: the getter returns null
        /// and the setter is ignored. Once a logic object exists, the setter refreshes the GUI, so
        /// a module with logic but without Init would fail there.
        /// </summary>
        public override DevicesCombination Instruments
        {
            get
            {
                if (MeasurementLogic == null)
                    return null;

                return MeasurementLogic.Instruments;
            }
            set
            {
                if (MeasurementLogic == null)
                    return;

                MeasurementLogic.Instruments = value;

                _moduleGui.UpdateUI();
            }
        }

        #endregion		// PROPERTIES

        #region IMPORT

        /// <summary>
        /// Works in three phases: load the legacy form, copy settings and instruments, then rebuild
        /// position and trace data. Only load failures are wrapped in an exception carrying the
        /// original as inner exception; later failures propagate unchanged. Settings are written
        /// into the live settings object, so a failure part-way leaves it partly updated.
        /// </summary>
        public void ImportDaltalix10(string msmntFile, string[] additionalFiles)
        {
            Daltalix.Measurement.Plugins.ExperimentalMeasurement.frmExperimentalMeasurement form;

            form = new Daltalix.Measurement.Plugins.ExperimentalMeasurement.frmExperimentalMeasurement(null);

            // load measurement file
            try
            {
                form.LoadFromXml(msmntFile);
                form.SetAdditionalDataFiles(additionalFiles);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to load Daltalix 10 Experimental Measurement from the given file.", ex);
            }

            // The cast assumes the loaded file holds experimental-measurement settings; any other
            // settings type throws here, outside the wrapping try block.
            var settings = (Daltalix.Measurement.Plugins.ExperimentalMeasurement.MeasurementSettings)form.Settings.MeasurementSettings;

            Daltalix10MeasurementImportUtils.ImportMeasurementInfo(form.Settings.Description, MeasurementInfo);
            var newSettings = MeasurementLogic.MeasurementSettings;

            Daltalix10MeasurementImportUtils.ImportFrequencyRange(settings.FrequencyRange, newSettings.FrequencyRange);
            Daltalix10MeasurementImportUtils.ImportHeightScan(settings.ReceiveAntenna, settings.Mast, newSettings.HeightScan);
            // This first segment list is replaced after instruments are set, which keeps only the
            // list returned by GetUpdatedFrequencySegments.
            newSettings.FrequencySegments = Daltalix10MeasurementImportUtils.ConvertFrequencyStepsToFrequencySegments(settings.FrequencyStep);

            // import factors
            newSettings.ReceiveAntennaFactor = Daltalix10MeasurementImportUtils.ConvertToFactorData(settings.ReceiveAntennaFactor, FactorDataType.AntennaFactor);
            newSettings.CableLossFactor = Daltalix10MeasurementImportUtils.ConvertToFactorData(settings.CableLossFactor, FactorDataType.CableLossFactor);
            newSettings.ProtectiveAttenuatorFactor = Daltalix10MeasurementImportUtils.ConvertToFactorData(settings.ProtectiveAttenuator, FactorDataType.ProtectiveAttenuator);


            // import instruments
            var instrs = new List<DeviceDriver>();
            DeviceDriver drv;

            // A null driver, for example for an unmatched device, is skipped. The combination can
            // therefore hold anywhere from zero to three drivers.
            drv = Daltalix10MeasurementImportUtils.CreateDriverInstance(settings.Transmitter, ApplicationSession.DeviceDriverPool);
            if (drv != null)
                instrs.Add(drv);

            drv = Daltalix10MeasurementImportUtils.CreateDriverInstance(settings.Receiver, ApplicationSession.DeviceDriverPool);
            if (drv != null)
                instrs.Add(drv);

            drv = Daltalix10MeasurementImportUtils.CreateDriverInstance(settings.Mast, ApplicationSession.DeviceDriverPool);
            if (drv != null)
                instrs.Add(drv);

            // Assigned through the property so the GUI is refreshed. That requires Init to have
            // created the GUI before importing.
            Instruments = new DevicesCombination(instrs.ToArray());


            // Segments are recomputed only after the instruments exist because the update takes
            // them as input. The legacy parameter values are then applied per device in the order
            // transmitter, receiver, mast.
            newSettings.FrequencySegments = newSettings.GetUpdatedFrequencySegments(Instruments, null);
            Daltalix10MeasurementImportUtils.SetParameterValuesToFrequencySegments(newSettings.FrequencySegments, settings.Transmitter);
            Daltalix10MeasurementImportUtils.SetParameterValuesToFrequencySegments(newSettings.FrequencySegments, settings.Receiver);
            Daltalix10MeasurementImportUtils.SetParameterValuesToFrequencySegments(newSettings.FrequencySegments, settings.Mast);

            // import measurement data
            var oData = form.Settings.Data;

            // Clearing first makes the import replace existing positions rather than append.
            // Without a Positions table the data stays empty.
            MeasurementLogic.MeasurementData.PositionsData.Clear();

            if (oData.Tables.Contains("Positions"))
            {
                foreach (System.Data.DataRow oPosition in oData.Tables["Positions"].Rows)
                {
                    string id = (string)oPosition["id"];
                    string pos = (string)oPosition["position"];

                    // A position counts as a reference position when its id is "dir" or
                    // "Reference".
                    var oPositionData = new MeasurementPositionData<XYDataSeries>(pos, id == "dir" || id == "Reference");
                    MeasurementLogic.MeasurementData.PositionsData.Add(oPositionData);

                    if(oData.Tables.Contains("Traces"))
                    {
                        // Every position scans the whole Traces table and keeps rows whose id
                        // matches, so work grows with positions times trace rows.
                        foreach (System.Data.DataRow oTrace in oData.Tables["Traces"].Rows)
                        {
                            if ((string)oTrace["id"] != id)
                                continue;

                            // Direct casts throw InvalidCastException if a column holds a
                            // different type or DBNull.
                            int scanNumber = (int)oTrace["no"];

                            var oTraceData = new MeasurementPositionTraceData<XYDataSeries>(scanNumber, (string)oTrace["comment"]);

                            oTraceData.IsActive = (bool)oTrace["default"];

                            // Scan numbers are one-based, so scan 2 gives ActiveTraceIndex 1. If
                            // several rows are marked default, the last one read wins.
                            if (oTraceData.IsActive)
                                oPositionData.ActiveTraceIndex = scanNumber - 1;

                            // trace data
                            oTraceData.DataSeries = Daltalix10MeasurementImportUtils.GetTraceData(oData, "Traces", id, scanNumber, pos, null);

                            // results data
                            oTraceData.ResultData = Daltalix10MeasurementImportUtils.GetTraceData(oData, "Results", id + "_r", scanNumber, pos, null);

                            // field strength data
                            oTraceData.ResultsData1 = Daltalix10MeasurementImportUtils.GetTraceData(oData, "_fieldstrength", id + "_fieldstrength", scanNumber, pos, null);

                            // height scan data
                            oTraceData.IntermediateDataSeries = Daltalix10MeasurementImportUtils.GetHeightScanData(oData, id, scanNumber, null);

                            // Added only after all four series are filled. Each series is looked
                            // up by the same scan number and position, using id suffixes "_r" and
                            // "_fieldstrength" for the result and field-strength tables.
                            oPositionData.TraceData.Add(oTraceData);
                        }
                    }
                }
            }
        }

        #endregion // IMPORT

        #region METHODS

        /// <summary>
        /// Safe to call before Init; with no logic object it does nothing.
        /// </summary>
        public override void ResetMeasurement()
        {
            var ml = MeasurementLogic;

            if (ml != null)
                ml.ResetMeasurement();
        }

        public override void UpdateUI()
        {
            _moduleGui.UpdateUI();
        }

        /// <summary>
        /// Needs the logic object but not the GUI. The null-conditional refresh lets it run before
        /// Init created the view.
        /// </summary>
        public override void SetLock(bool enabled, bool force = false)
        {
            MeasurementLogic.MeasurementSettings.SetLock(enabled, force);

            _moduleGui?.UpdateUI();
        }

        /// <summary>
        /// Failures are reported to the user and swallowed rather than rethrown. The GUI is
        /// notified only after a successful recalculation.
        /// </summary>
        public override void RecalculateResults()
        {
            try
            {
                new DataHandler(this).RecalculateResults();

                _moduleGui?.OnResultsCalculated();
            }
            catch (Exception ex)
            {
                ApplicationMessageHandler.ShowError("Results calculation failed.", ex);
            }
        }

        public override void SaveLayout(string file)
        {
            _moduleGui.SaveLayout(file);
        }

        public override void LoadLayout(string file)
        {
            _moduleGui.LoadLayout(file);
        }

        protected override void WriteReportToExcelFile(string file)
        {
            new XlsReport(this).WriteToFile(file);
        }

        /// <summary>
        /// Order matters here. The logic object must exist before the back-link, device name and
        /// instruments are set, and the GUI is created last so it sees complete settings.
        /// Instruments are assigned directly on the logic object because the module's Instruments
        /// setter would call into a GUI that does not exist yet.
        /// </summary>
        public override void Init(IApplicationSession applicationSession)
        {
            if (MeasurementInfo == null)
                MeasurementInfo = CreateMeasurementModuleInfo(_name, ModuleBuild);

            ModuleController.Module = this;
            ApplicationSession = applicationSession;

            if (_measurementLogic == null)
                _measurementLogic = new MeasurementLogic(new MeasurementSettings());

            MeasurementLogic.MeasurementImpl = this;

            // Assumes Selected is non-null whenever DevicesUnderTest is set.
            if (MeasurementLogic.MeasurementSettings.DevicesUnderTest != null)
                MeasurementInfo.SetParameterValue("Device", MeasurementLogic.MeasurementSettings.DevicesUnderTest.Selected.Name);

            MeasurementLogic.MeasurementSettings.IsAdvancedMode = IsAdvancedMode;

            if (MeasurementLogic.Instruments != null)
            {
                var instruments = MeasurementLogic.Instruments;

                // Restored instruments are re-initialized against the session's driver pool and
                // assigned back so the logic object picks them up.
                instruments.Init(applicationSession.DeviceDriverPool);
                MeasurementLogic.Instruments = instruments;
            }
            else
            {
                // With no saved instruments, the module starts with a single demo network analyzer
                // from the pool.
                var devs = new DeviceDriver[] { applicationSession.DeviceDriverPool.GetDemoNetworkAnalyzer() };

                MeasurementLogic.Instruments = new DevicesCombination(devs);
            }

            // Replaces the Distance setting with a fresh parameter offering "-", "3m" and "10m",
            // discarding any earlier distance value.
            if (ModuleBuild <= 3)
                MeasurementLogic.MeasurementSettings.Distance = new DistanceParameter("Test Distance", "-", null, null, new[] { "-", "3m", "10m" });

            _moduleGui = new MeasurementGui(this);
            _moduleGui.LoadGUIState();

            // The command list is replaced on every Init. Its can-execute check reads
            // ExportHeightScanDataCanExecute.
            Commands = new List<RelayCommand>()
			{
				new RelayCommand("Export Height Scan Data...", ExportHeightScanData, CanExportHeightScanData)
			};
        }

        /// <summary>
        /// Keys are runtime type names. For example, a Distance value of "3m" is stored as "d=3m"
        /// under the Distance parameter's type name. It is added only if some position's active
        /// trace has field-strength results, and the break keeps it to one entry so Dictionary.Add
        /// cannot hit a duplicate key.
        /// </summary>
        public override Dictionary<string, string> GetParameters()
        {
            var dict = new Dictionary<string, string>();

            var settings = _measurementLogic.MeasurementSettings;

            dict.Add(settings.FrequencyRange.GetType().Name, settings.FrequencyRange.ToString());

            foreach (MeasurementPositionData<XYDataSeries> measurementPositionData in _measurementLogic.MeasurementData.PositionsData)
            {
                if (settings.Distance != null && measurementPositionData.ActiveTrace != null && measurementPositionData.ActiveTrace.ResultsData1 != null && measurementPositionData.ActiveTrace.ResultsData1.YLabel == "Field Strength")
                {
                    dict.Add(settings.Distance.GetType().Name, "d=" + settings.Distance.ValueAsString);
                    break;
                }
            }

            // Any missing category or parameter yields null through the null-conditional chain,
            // and then no Description entry is added.
            var ordernumber = MeasurementInfo.GetCategoryData("Device")?.GetParameter("Description")?.ValueAsString;

            if (ordernumber != null)
                dict.Add("Description", ordernumber);

            return dict;
        }

        public override void SaveState()
        {
            _moduleGui.SaveGUIState();
        }

        /// <summary>
        /// Extends the base info object with device and auxiliary-equipment fields. The Device,
        /// Aux. Equipment and Conditions categories are dereferenced without null checks, so the
        /// base method must supply them.
        /// </summary>
        protected override MeasurementInfo CreateMeasurementModuleInfo(string moduleName, int moduleBuild)
        {
            // create measurement info object
            var minfo = base.CreateMeasurementModuleInfo(moduleName, moduleBuild);


            // device
            var catDevice = minfo.GetCategoryData("Device");

            catDevice.Add(new StringParameter("Device", null, false));
            var remk = new StringParameter("Remark", null, true);
            // Only Remark accepts multi-line input; the other string parameters keep the default.
            remk.AllowMultilineValue = true;
            catDevice.Add(remk);


            // aux. equipment
            var catEquip = minfo.GetCategoryData("Aux. Equipment");

            catEquip.Add(new StringParameter("Transmit Antenna", null, true));
            catEquip.Add(new StringParameter("Receive Antenna", null, true));
            catEquip.Add(new StringParameter("Transmit Cable", null, true));
            catEquip.Add(new StringParameter("Receive Cable", null, true));
            catEquip.Add(new StringParameter("Transmit Attenuator", null, true));
            catEquip.Add(new StringParameter("Receive Attenuator", null, true));

			// conditions
			var catConditions = minfo.GetCategoryData("Conditions");
			// Drops the Standard parameter from the Conditions category.
			catConditions.RemoveParameter("Standard");

            return minfo;
        }

        public override void SetDeviceUnderTestModel(string model)
        {
            base.SetDeviceUnderTestModel(model);

            // Runs after the base handling. When the model equals this enum member's string form,
            // the selected device under test is replaced by a new CombGenerator.
            if (MeasurementProjectTypes.KalibrierungsArt.Combinierter_Generator_Empfaenger_20dB_.ToString() == model)
                MeasurementLogic.MeasurementSettings.DevicesUnderTest.Selected = new CombGenerator(null);
        }

        /// <summary>
        /// The order type is read before the base call and written back afterwards, only for
        /// templates meant for new measurements. The parameter is looked up again after the base
        /// call rather than reusing the earlier reference. If it is absent then, the base result
        /// stands.
        /// </summary>
        public override void CreateTemplate(bool templateForNewMeasurement = false)
        {
            // keep the order type across the template
            var orderTypeParameter = MeasurementInfo.GetCategoryData("Order")?.GetParameter("Art (LE-dB)");
            var orderType = orderTypeParameter?.ValueAsString;

            base.CreateTemplate(templateForNewMeasurement);

            if (!templateForNewMeasurement)
                return;

            orderTypeParameter = MeasurementInfo.GetCategoryData("Order")?.GetParameter("Art (LE-dB)");
            if (orderTypeParameter == null) return;

            orderTypeParameter.ValueAsString = orderType;
        }

        /// <summary>
        /// Can-execute callback for the export command registered in Init.
        /// </summary>
        private bool CanExportHeightScanData(object param)
        {
            return ExportHeightScanDataCanExecute;
        }

        #endregion		// METHODS
    }
}
