/*
 * Hosts the site attenuation measurement with height scan as a plug-in module. It owns the
 * serialized measurement logic, rebuilds the setup list and the WPF GUI in Init, and forwards
 * settings, data, limits and instruments to that logic. Init must run before any member that calls
 * the GUI directly, because the GUI field is not serialized and is created only there.
 * ImportDaltalix10 reads a legacy measurement file through the legacy plug-in form, selects a
 * setup from the standard name, copies settings, factors and instruments, and then fills the
 * position traces from the legacy data set.
 */
namespace Elvadex.MeasurementModules.NSA_FAR
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Runtime.Serialization;
    using System.Xml;
    using Elvadex.Common;
    using Elvadex.Common.Data;
    using Elvadex.Common.Gui;
    using Elvadex.Hardware.Drivers;
    using Elvadex.Hardware.Drivers.Parameter.Base;
    using Elvadex.MeasurementLogic.Data;
    using Elvadex.MeasurementLogic.Devices;
    using Elvadex.MeasurementModules.Legacy;
    using Elvadex.MeasurementModules.NSA_FAR.Measurement_Setup;
    using GuiState = Elvadex.MeasurementModules.Gui.GuiState;
    using MeasurementGui = Elvadex.MeasurementModules.NSA_FAR.Gui.MeasurementGui;
    using XlsReport = Elvadex.MeasurementModules.NSA_FAR.Report.XlsReport;
    using NsaMeasurementLogic = Elvadex.MeasurementModules.NSA_FAR.Measurement_Logic.MeasurementLogic;
    using NsaMeasurementSettings = Elvadex.MeasurementModules.NSA_FAR.Measurement_Logic.Settings.MeasurementSettings;
    using TransmitAntennaHeightSettings = Elvadex.MeasurementModules.NSA_FAR.Measurement_Logic.Settings.TransmitAntennaHeightSettings;
    using IBaseApplication = Daltalix.Plugins.IBaseApplication;
    using LegacyNsaFar = Daltalix.Measurement.Plugins.NSA_FAR;
    using LegacySettings = Daltalix.Measurement.Settings;

    [Serializable]
    [DataContract]
    [MeasurementModule]
    public partial class NSA_FARImpl : MeasurementModule, IDaltalix10MeasurementImport
    {
        /// <summary>
        /// Assigned to both ModuleBuild and BuildCompatibility in the constructor.
        /// </summary>
        public const int Build = 2;

        /// <summary>
        /// Kept across serialization as a data member, so Init creates a new logic instance only
        /// when none was restored.
        /// </summary>
        [DataMember]
        private NsaMeasurementLogic _measurementLogic;

        /// <summary>
        /// Not serialized; Init rebuilds the list and binds each setup's logic back to this module.
        /// </summary>
        [NonSerialized]
        private MeasurementSetupList _measurementSetups;

        /// <summary>
        /// Created in Init; UpdateUI, SaveLayout, LoadLayout, SaveState and the Instruments setter
        /// call it without a null check, so they expect Init to have run.
        /// </summary>
        [NonSerialized]
        private MeasurementGui _moduleGui;

        /// <summary>
        /// Serialized with the module, so the chosen setup index survives a save and reload.
        /// </summary>
        [DataMember]
        private int _selectedSetupIndex;

        public NSA_FARImpl()
        {
            ModuleBuild = Build;
            BuildCompatibility = Build;
            _name = "Site Attenuation FAR";
            _description = "Site attenuation with height scan module";
            PublicLicenseKey = "YOUR_PUBLIC_LICENSE_KEY";
            UiState = new GuiState();
        }

        public MeasurementSetupList MeasurementSetups
        {
            get { return _measurementSetups; }
        }

        public int SelectedSetupIndex
        {
            get { return _selectedSetupIndex; }
            set { _selectedSetupIndex = value; }
        }

        public override System.Windows.Controls.UserControl Gui
        {
            get { return _moduleGui; }
        }

        public NsaMeasurementLogic MeasurementLogic
        {
            get { return _measurementLogic; }
        }

        public override object MeasurementSettings
        {
            get { return MeasurementLogic.MeasurementSettings; }
            // The cast means a non-null object of any other type throws InvalidCastException
            // instead of being stored.
            set { MeasurementLogic.MeasurementSettings = (NsaMeasurementSettings)value; }
        }

        public override MeasurementData<XYDataSeries> MeasurementData
        {
            get { return MeasurementLogic.MeasurementData; }
        }

        public override List<FactorData> Limits
        {
            get { return MeasurementLogic.MeasurementSettings.Limits; }
        }

        public override DevicesCombination Instruments
        {
            get
            {
                // Returns null while no logic exists, rather than throwing.
                if (MeasurementLogic == null)
                {
                    return null;
                }
                return MeasurementLogic.Instruments;
            }
            set
            {
                // With no logic the assignment is silently dropped; otherwise the instruments are
                // stored and the GUI is refreshed.
                if (MeasurementLogic != null)
                {
                    MeasurementLogic.Instruments = value;
                    _moduleGui.UpdateUI();
                }
            }
        }

        public void ImportDaltalix10(string msmntFile, string[] additionalFiles)
        {
            // The legacy form is created without a host application and serves here only to parse
            // the file and attach its additional data files.
            var form = new LegacyNsaFar.frmNSA_FAR((IBaseApplication)null);
            try
            {
                form.LoadFromXml(msmntFile);
                form.SetAdditionalDataFiles(additionalFiles);
            }
            catch (Exception ex)
            {
                // Any load failure is rethrown with the original exception as the inner exception.
                throw new Exception("Unable to load Daltalix 10 NSA FAR Measurement from the given file.", ex);
            }

            var pluginSettings = (LegacyNsaFar.PluginSettings)form.Settings;
            var legacySettings = (LegacyNsaFar.MeasurementSettings)pluginSettings.MeasurementSettings;
            // The Standard parameter of the legacy scan norm decides both the setup selected below
            // and which extra factor is imported later.
            string standard = new LegacySettings.SettingsGroupWrapper((XmlElement)legacySettings.ScanNorm).GetParameter("Standard").Value.ToString();

            if (standard == "CISPR 16-1-4 (NSA method)")
            {
                MeasurementSetups.SelectedIndex = MeasurementSetups.List.IndexOf(MeasurementSetups.Cispr1614);
            }
            else if (standard == "ARC Transmission Loss Method")
            {
                MeasurementSetups.SelectedIndex = MeasurementSetups.List.IndexOf(MeasurementSetups.DualAntennaFactorSetup);
            }
            else if (standard == "CISPR 16-1-4 (Site Reference)")
            {
                MeasurementSetups.SelectedIndex = MeasurementSetups.List.IndexOf(MeasurementSetups.SitereRerenceSetup);
            }
            else
            {
                // An unknown standard aborts before the setup index, measurement info or settings
                // are changed.
                throw new Exception("Unsupported standard: " + standard);
            }

            Daltalix10MeasurementImportUtils.ImportMeasurementInfo((XmlElement)pluginSettings.Description, MeasurementInfo);

            // Settings are read only after the setup index is set, and are then filled in place.
            NsaMeasurementSettings settings = MeasurementLogic.MeasurementSettings;
            Daltalix10MeasurementImportUtils.ImportFrequencyRange((XmlElement)legacySettings.FrequencyRange, settings.FrequencyRange);
            Daltalix10MeasurementImportUtils.ImportMeasurementDistance((XmlElement)legacySettings.MeasurementDistance, settings.Distance);
            ImportTransmitAntenna((XmlElement)legacySettings.TransmitAntenna, settings.TransmitAntennaHeightSettings);
            // These segments are replaced further down once the instruments are known.
            settings.FrequencySegments = Daltalix10MeasurementImportUtils.ConvertFrequencyStepsToFrequencySegments(legacySettings.FrequencyStep);
            settings.ReceiveAntennaFactor = Daltalix10MeasurementImportUtils.ConvertToFactorData(legacySettings.ReceiveAntennaFactor, FactorDataType.AntennaFactor);
            settings.TransmitAntennaFactor = Daltalix10MeasurementImportUtils.ConvertToFactorData(legacySettings.TransmitAntennaFactor, FactorDataType.AntennaFactor);

            if (standard == "CISPR 16-1-4 (Site Reference)")
            {
                // Passes the first entry already in the list as the second argument, so the list
                // must hold at least one entry.
                settings.SiteReferenceFactor = Daltalix10MeasurementImportUtils.ConvertToFactorData(legacySettings.SiteReferenceFreeSpaceFactor, settings.SiteReferenceFactor[0]);
            }
            if (standard == "ARC Transmission Loss Method")
            {
                // Same pattern as the site reference factor: it needs an existing first entry in
                // the dual antenna factor list.
                settings.DualAntennaFactor = Daltalix10MeasurementImportUtils.ConvertToFactorData(legacySettings.SiteReferenceFreeSpaceFactor, settings.DualAntennaFactor[0]);
            }

            settings.ProtectiveAttenuatorFactor = Daltalix10MeasurementImportUtils.ConvertToFactorData(legacySettings.ProtectiveAttenuator, FactorDataType.ProtectiveAttenuator);
            settings.Limits = Daltalix10MeasurementImportUtils.ConvertToFactorData(legacySettings.Limit);

            // Transmitter and receiver drivers are created from the session pool; a null result is
            // left out, so the combination may hold one driver or none.
            var drivers = new List<DeviceDriver>();
            DeviceDriver driver = Daltalix10MeasurementImportUtils.CreateDriverInstance(legacySettings.Transmitter, ApplicationSession.DeviceDriverPool);
            if (driver != null)
            {
                drivers.Add(driver);
            }
            driver = Daltalix10MeasurementImportUtils.CreateDriverInstance(legacySettings.Receiver, ApplicationSession.DeviceDriverPool);
            if (driver != null)
            {
                drivers.Add(driver);
            }
            // Assigning through the property rather than the logic also refreshes the GUI.
            Instruments = new DevicesCombination(drivers.ToArray());

            // The segments are rebuilt against the new instruments first, and only then are the
            // legacy transmitter and receiver parameter values written into them; reversing this
            // order would write the values into segments that are then replaced.
            settings.FrequencySegments = settings.GetUpdatedFrequencySegments(Instruments, null);
            Daltalix10MeasurementImportUtils.SetParameterValuesToFrequencySegments(settings.FrequencySegments, legacySettings.Transmitter);
            Daltalix10MeasurementImportUtils.SetParameterValuesToFrequencySegments(settings.FrequencySegments, legacySettings.Receiver);

            var data = (DataSet)pluginSettings.Data;
            // An invalid data set throws here, after settings and instruments have already been
            // imported.
            if (!Daltalix10MeasurementImportUtils.CheckDirectPositionValidity(data))
            {
                throw new Exception("To import measurement position results must be computed \nwith the current active direct position trace.");
            }
            // Without a Positions table the import ends with settings but no measured data.
            if (!data.Tables.Contains("Positions"))
            {
                return;
            }

            foreach (DataRow positionRow in data.Tables["Positions"].Rows)
            {
                string id = (string)positionRow["id"];
                string position = (string)positionRow["position"];
                MeasurementPositionData<XYDataSeries> positionData;
                // The legacy id "dir" marks the reference position; every other row is matched to
                // an existing position by its position name.
                if (id == "dir")
                {
                    positionData = MeasurementLogic.MeasurementData.ReferencePosition;
                }
                else
                {
                    positionData = MeasurementLogic.MeasurementData.GetPositionByName(position);
                }

                // Without a Traces table every position is skipped and no trace data is added.
                if (!data.Tables.Contains("Traces"))
                {
                    continue;
                }

                foreach (DataRow traceRow in data.Tables["Traces"].Rows)
                {
                    // Only trace rows whose id equals the position's id belong to it; the whole
                    // Traces table is scanned again for each position.
                    if ((string)traceRow["id"] != id)
                    {
                        continue;
                    }

                    int traceNo = (int)traceRow["no"];
                    var trace = new MeasurementPositionTraceData<XYDataSeries>(traceNo, (string)traceRow["comment"]);
                    positionData.TraceData.Add(trace);
                    trace.IsActive = (bool)traceRow["default"];
                    if (trace.IsActive)
                    {
                        // Legacy trace numbers start at 1, so trace 3 marked as default becomes
                        // active index 2. If several rows are marked default, the last one
                        // processed wins.
                        positionData.ActiveTraceIndex = traceNo - 1;
                    }

                    trace.DataSeries = Daltalix10MeasurementImportUtils.GetTraceData(data, "Traces", id, traceNo, position, null);
                    // The reference position keeps only its raw trace; results, height scan data
                    // and theoretical values are read only for the other positions.
                    if (positionData.IsReference)
                    {
                        continue;
                    }

                    // Result series are looked up by the id with the suffixes _r and _dsa, while
                    // the height scan data uses the plain id.
                    trace.ResultData = Daltalix10MeasurementImportUtils.GetTraceData(data, "Results", id + "_r", traceNo, position, null);
                    trace.ResultsData1 = Daltalix10MeasurementImportUtils.GetTraceData(data, "_dsa", id + "_dsa", traceNo, position, null);
                    trace.IntermediateDataSeries = Daltalix10MeasurementImportUtils.GetHeightScanData(data, id, traceNo, null);

                    if (!data.Tables.Contains("Theoretical"))
                    {
                        continue;
                    }
                    DataTable theoretical = data.Tables["Theoretical"];
                    // The theoretical column is picked by the position type derived from the id,
                    // so every trace of that type gets the same column. A missing table or column
                    // leaves ResultData2 unset and moves on to the next trace.
                    string positionType = LegacySettings.Constants.GetNSAPositionType(id);
                    if (!theoretical.Columns.Contains(positionType))
                    {
                        continue;
                    }
                    trace.ResultData2 = Daltalix10MeasurementImportUtils.GetTableData(data, "Theoretical", positionType, FrequencyUnit.MHz, LogUnit.dB);
                }
            }
        }

        public override void ResetMeasurement()
        {
            // A module without logic has nothing to reset, so the call returns quietly.
            NsaMeasurementLogic logic = MeasurementLogic;
            if (logic == null)
            {
                return;
            }
            logic.ResetMeasurement();
        }

        /// <summary>
        /// Copies the legacy bottom, middle and top heights as text through ValueAsString on each
        /// target parameter.
        /// </summary>
        public static void ImportTransmitAntenna(XmlElement xml, TransmitAntennaHeightSettings target)
        {
            var wrapper = new LegacyNsaFar.TransmittAntennaWrapper(xml);
            target.Bottom.ValueAsString = wrapper.BottomString;
            target.Middle.ValueAsString = wrapper.MiddleString;
            target.Top.ValueAsString = wrapper.TopString;
        }

        public override void UpdateUI()
        {
            _moduleGui.UpdateUI();
        }

        public override void SetLock(bool enabled, bool force = false)
        {
            MeasurementLogic.MeasurementSettings.SetLock(enabled, force);
            // The null-conditional call lets the lock be applied before Init has created the GUI.
            _moduleGui?.UpdateUI();
        }

        public override void RecalculateResults()
        {
            try
            {
                // The GUI is told about new results only when the recalculation succeeds; any
                // exception is shown to the user instead of being rethrown.
                new DataHandler(this).RecalculateResults(false);
                _moduleGui.OnResultsCalculated();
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
            // The Excel report is built from this module and written straight to the given file.
            new XlsReport(this).WriteToFile(file);
        }

        public override void Init(IApplicationSession applicationSession)
        {
            // Measurement info restored from a saved measurement is kept; only a fresh module gets
            // new info built by the override below.
            if (MeasurementInfo == null)
            {
                MeasurementInfo = CreateMeasurementModuleInfo(_name, ModuleBuild);
            }
            // The module registers itself with the controller before the session and logic are set
            // up.
            ModuleController.Module = this;
            ApplicationSession = applicationSession;

            if (_measurementLogic == null)
            {
                _measurementLogic = new NsaMeasurementLogic();
            }
            if (_measurementSetups == null)
            {
                _measurementSetups = new MeasurementSetupList(this);
            }

            // Each setup's logic is pointed back at this module and takes over the module's
            // advanced mode flag.
            foreach (MeasurementSetup setup in _measurementSetups.List)
            {
                setup.MeasurementLogic.MeasurementImpl = this;
                setup.MeasurementLogic.MeasurementSettings.IsAdvancedMode = IsAdvancedMode;
                if (setup.MeasurementLogic.Instruments != null)
                {
                    DevicesCombination instruments = setup.MeasurementLogic.Instruments;
                    // Existing instruments, for example restored ones, are initialized against the
                    // session's driver pool and then assigned back through the setter.
                    instruments.Init(ApplicationSession.DeviceDriverPool);
                    setup.MeasurementLogic.Instruments = instruments;
                }
                else
                {
                    // A setup without instruments falls back to the pool's demo network analyzer,
                    // so its instruments are never left null.
                    DeviceDriver[] drivers = new DeviceDriver[] { ApplicationSession.DeviceDriverPool.GetDemoNetworkAnalyzer() };
                    setup.MeasurementLogic.Instruments = new DevicesCombination(drivers);
                }
            }

            // The GUI is created last, once logic and setups exist, and its saved state is loaded
            // immediately.
            _moduleGui = new MeasurementGui(this);
            _moduleGui.LoadGUIState();
            // The module exposes one extra command, enabled through CanExportHeightScanData.
            base.Commands = new List<RelayCommand>
            {
                new RelayCommand("Export Height Scan Data...", new Action<object>(ExportHeightScanData), new Predicate<object>(CanExportHeightScanData))
            };
        }

        public override Dictionary<string, string> GetParameters()
        {
            var parameters = new Dictionary<string, string>();
            NsaMeasurementSettings settings = MeasurementLogic.MeasurementSettings;
            // Only the frequency range is reported, keyed by the simple name of its runtime type.
            parameters.Add(settings.FrequencyRange.GetType().Name, settings.FrequencyRange.ToString());
            return parameters;
        }

        public override void SaveState()
        {
            _moduleGui.SaveGUIState();
        }

        protected override MeasurementInfo CreateMeasurementModuleInfo(string moduleName, int moduleBuild)
        {
            MeasurementInfo info = base.CreateMeasurementModuleInfo(moduleName, moduleBuild);
            // Removes the Device category and one Order parameter from the base info, then adds
            // four string parameters for cables and attenuators under Aux. Equipment.
            info.RemoveCategory("Device");
            info.GetCategoryData("Order").RemoveParameter("Art (LE-dB)");
            MeasurementInfoCategoryData auxEquipment = info.GetCategoryData("Aux. Equipment");
            auxEquipment.Add(new StringParameter("Transmit Cable", null, true));
            auxEquipment.Add(new StringParameter("Receive Cable", null, true));
            auxEquipment.Add(new StringParameter("Transmit Attenuator", null, true));
            auxEquipment.Add(new StringParameter("Receive Attenuator", null, true));
            return info;
        }

        private bool CanExportHeightScanData(object parameter)
        {
            // The command parameter is ignored; availability comes only from the
            // ExportHeightScanDataCanExecute flag.
            return ExportHeightScanDataCanExecute;
        }
    }
}
