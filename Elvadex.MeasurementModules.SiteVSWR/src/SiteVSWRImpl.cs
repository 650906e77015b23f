/*
 * Implements the Site VSWR measurement module that the host application drives through the
 * overridden members of its base class. Init must run before most other members: it creates the
 * measurement logic, the setup list and the GUI, and wires each setup's logic back to this module.
 * The measurement logic and the selected setup index are serialized; the setup list and GUI are
 * rebuilt on every Init. ImportDaltalix10 fills the current settings, instruments and position
 * trace data from a legacy measurement file and its extra data files.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using Daltalix.Measurement.Plugins.SiteVSWR;
using Daltalix.Measurement.Settings;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Common.Gui;
using Elvadex.Hardware;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Devices;
using Elvadex.MeasurementLogic.Parameters;
using Elvadex.MeasurementLogic.Settings;
using Elvadex.MeasurementModules.Gui;
using Elvadex.MeasurementModules.Legacy;
using Elvadex.MeasurementModules.SiteVSWR.Gui;
using Elvadex.MeasurementModules.SiteVSWR.Measurement_Logic;
using Elvadex.MeasurementModules.SiteVSWR.Measurement_Setup;
using Elvadex.MeasurementModules.SiteVSWR.Report;
using LegacyMeasurementSettings = Daltalix.Measurement.Plugins.SiteVSWR.MeasurementSettings;

namespace Elvadex.MeasurementModules.SiteVSWR
{
    /// <summary>
    /// Describes the Measurement Implementation
    /// </summary>
    [Serializable, MeasurementModule, DataContract]
    public class SiteVSWRImpl : MeasurementModule, IDaltalix10MeasurementImport
    {
        /// <summary>
        /// Build version of the plugin
        /// </summary>
        public const int Build = 2;

        #region Members

        /// <summary>
        /// Serialized, so a deserialized module keeps its logic; Init only creates a fresh one when
        /// this is still null.
        /// </summary>
        [DataMember]
        private Measurement_Logic.MeasurementLogic _measurementLogic;

        /// <summary>
        /// Not serialized; Init rebuilds it each time and then initializes every setup in it.
        /// </summary>
        [NonSerialized]
        private MeasurementSetupList _measurementSetups;

        /// <summary>
        /// Created in Init, so members that call into the GUI without a null check depend on Init
        /// having run.
        /// </summary>
        [NonSerialized]
        private MeasurementGui _moduleGui;

        [DataMember] private int _selectedSetupIndex;

        #endregion Members

        #region c'tor(s)

        /// <summary>
        /// Constructor
        /// </summary>
        public SiteVSWRImpl()
        {
            // XML-encoded DSA public key value, assigned as is.
            PublicLicenseKey = "<DSAKeyValue><P>zuZp4RMg7Sig15DmJDKEtB36dJ/ltykQaid0u/muyfJZNLZxOVst3imX8Fe9f9RSHH1fY//b2w9mSgCrTGhYYXV07f09C5lf3k1BRAIm59QCncb1ihEeqonnv1DddXuvXtcz37xE8YoycH8wNwPJqWahcsjl+EJsAv4B2iJDZVE=</P><Q>lAnU+/wXnZK4eOOHw471AyEMMmE=</Q><G>XED04DrCivxZlMH+1yyjcie/+/+WVzJ702TXIoYMd6E5DHf4DlfYcdXiLZx/Sn6Ammy2Bcl90oqXVKaBAxz7LjBSW6f7y6J0nxlLtvYTPIWn6E+pXdO8WWUjMPhju0njtd1+rqlmlK0WUbt00TnTwAF1ne3hPrTQk+B0s5NHflI=</G><Y>KDlzkWFry0ocACWSCEvCa83Qqz/8dAbAPp+GullxAIkOLxuRX5LKtIu4Gg2oos1445JtgJS6U3PJoH9WJeojEpv0f2fqJLaJIpxclbL5piWYE69uf3n5zwyn5T9aN+sEyDqv3cOH6Bmfk2r8/S1GlZEiNDfJCnP/gCG+iBkNxog=</Y><Seed>NNvbcbxhFcryzHi7B4ayEcThFh0=</Seed><PgenCounter>ATY=</PgenCounter></DSAKeyValue>";

            _name = "Site VSWR";
            _description = "Site attenuation measurement";

            // The same Build constant is used for both the compatibility level and the module
            // build.
            BuildCompatibility = Build;
            ModuleBuild = Build;

            // Create a new GuiState for this MeasurementModule
            UiState = new GuiState();
        }

        #endregion c'tor(s)

        #region Properties

        /// <summary>
        /// Gets the list of measurement setups
        /// </summary>
        public MeasurementSetupList MeasurementSetups => _measurementSetups;

        /// <summary>
        /// Gets or sets the measurement setup index that shall be selected to process the measurement
        /// </summary>
        public int SelectedSetupIndex
        {
            get => _selectedSetupIndex;
            set => _selectedSetupIndex = value;
        }

        /// <summary>
        /// Gets the gui of this <see cref="MeasurementModule"/> that will be integrated in MeasurementWizard
        /// </summary>
        public override UserControl Gui => _moduleGui;

        /// <summary>
        /// Gets the MeasurementLogic
        /// </summary>
        public Measurement_Logic.MeasurementLogic MeasurementLogic => _measurementLogic;

        /// <summary>
        /// Gets/Sets the MeasurementSettings
        /// </summary>
        public override object MeasurementSettings
        {
            get => MeasurementLogic.MeasurementSettings;
            // The cast throws InvalidCastException for any object that is not the module's own
            // settings type.
            set => MeasurementLogic.MeasurementSettings = (Measurement_Logic.Settings.MeasurementSettings)value;
        }

        /// <summary>
        /// Gets the latest measurement data stored in the given module
        /// </summary>
        public override MeasurementData<XYDataSeries> MeasurementData => MeasurementLogic.MeasurementData;

        /// <summary>
        /// Reads straight through the logic and its settings, so both must already exist.
        /// </summary>
        public override List<FactorData> Limits => MeasurementLogic.MeasurementSettings.Limits;

        /// <summary>
        /// Gets/Sets the device setup
        /// </summary>
        public override DevicesCombination Instruments
        {
            // Returns null instead of throwing when no logic exists yet.
            get => MeasurementLogic == null ? null : MeasurementLogic.Instruments;
            set
            {
                // Assignments are silently dropped while there is no logic.
                if (MeasurementLogic != null)
                {
                    MeasurementLogic.Instruments = value;

                    // Refreshes the GUI so it shows the new devices; this relies on Init having
                    // created the GUI.
                    _moduleGui.UpdateUI();
                }
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Import the given Daltalix 10 measurement file
        /// </summary>
        /// <param name="msmntFile">Measurement file</param>
        /// <param name="additionalFiles">Measurement file with additional data</param>
        public void ImportDaltalix10(string msmntFile, string[] additionalFiles)
        {
            // The legacy form is created without an owner and used only to parse the file; any
            // load failure is rethrown wrapped with a descriptive message.
            var frmSiteVSWR = new frmSiteVSWR(null);
            try {
                frmSiteVSWR.LoadFromXml(msmntFile);
                frmSiteVSWR.SetAdditionalDataFiles(additionalFiles);
            } catch (Exception e) {
                throw new Exception("Unable to load Daltalix 10 Site VSWR Measurement from the given file.", e);
            }

            var daltalixSettings = frmSiteVSWR.Settings;
            var siteVswrSettings = (LegacyMeasurementSettings)daltalixSettings.MeasurementSettings;

            Daltalix10MeasurementImportUtils.ImportMeasurementInfo(daltalixSettings.Description, MeasurementInfo);
            // Settings are copied into the existing settings object of the current logic, not into
            // a new one.
            var measurementSettings = MeasurementLogic.MeasurementSettings;
            Daltalix10MeasurementImportUtils.ImportFrequencyRange(siteVswrSettings.FrequencyRange, measurementSettings.FrequencyRange);
            Daltalix10MeasurementImportUtils.ImportMeasurementDistance(siteVswrSettings.MeasurementDistance, measurementSettings.Distance);

            Daltalix10MeasurementImportUtils.ImportVolumeDiameter(siteVswrSettings.VolumeDiameter, measurementSettings.Diameter);
            Daltalix10MeasurementImportUtils.ImportVolumeHeight(siteVswrSettings.VolumeHeight, measurementSettings.Height);
            // These frequency segments come from the legacy steps and are replaced again once the
            // instruments are known.
            measurementSettings.FrequencySegments = Daltalix10MeasurementImportUtils.ConvertFrequencyStepsToFrequencySegments(siteVswrSettings.FrequencyStep);
            // The scan distance is fixed at 0 to 40 cm whatever the file holds.
            measurementSettings.ScanDistance.Start.ValueAsString = "0cm";
            measurementSettings.ScanDistance.Stop.ValueAsString = "40cm";
            measurementSettings.ScanDistanceSegments.Clear();
            // The four segments yield scan points 0, 2, 10, 18, 30 and 40 cm: 0→2 step 2, 2→18
            // step 8, 18→30 step 12 and 30→40 step 10. These are the same six distances
            // PosNumberToDistance maps to.
            measurementSettings.ScanDistanceSegments.Add(new DistanceSegment(1, new DistanceMagnitude("0cm"), new DistanceMagnitude("2cm"), new DistanceMagnitude("2cm")));
            measurementSettings.ScanDistanceSegments.Add(new DistanceSegment(2, new DistanceMagnitude("2cm"), new DistanceMagnitude("18cm"), new DistanceMagnitude("8cm")));
            measurementSettings.ScanDistanceSegments.Add(new DistanceSegment(3, new DistanceMagnitude("18cm"), new DistanceMagnitude("30cm"), new DistanceMagnitude("12cm")));
            measurementSettings.ScanDistanceSegments.Add(new DistanceSegment(4, new DistanceMagnitude("30cm"), new DistanceMagnitude("40cm"), new DistanceMagnitude("10cm")));


            measurementSettings.Limits = Daltalix10MeasurementImportUtils.ConvertToFactorData(siteVswrSettings.Limit);

            var deviceDrivers = new List<DeviceDriver>();
            DeviceDriver deviceDriver;

            // A transmitter or receiver that cannot be created is left out, so the device
            // combination may hold fewer than three drivers.
            deviceDriver = Daltalix10MeasurementImportUtils.CreateDriverInstance(siteVswrSettings.Transmitter, ApplicationSession.DeviceDriverPool);
            if (deviceDriver != null)
                deviceDrivers.Add(deviceDriver);

            deviceDriver = Daltalix10MeasurementImportUtils.CreateDriverInstance(siteVswrSettings.Receiver, ApplicationSession.DeviceDriverPool);
            if (deviceDriver != null)
                deviceDrivers.Add(deviceDriver);

            var orientracDriverName = siteVswrSettings.Positioner.Name;

            // Only an exact name match creates the dedicated positioner driver; any other name
            // triggers a notice and falls back to the demo positioner.
            if (orientracDriverName == "Site VSWR SPA1 TALVOTRO LABORATORIES Positioner")
                deviceDriver = ApplicationSession.DeviceDriverPool.CreateDriverInstance(typeof(AntennaPositionerDriver), "Talvotro Labor GmbH", "Site VSWR SPA1", -1);
            else
            {
                ApplicationMessageHandler.ShowMessage("For compatibility reasons replacing " + orientracDriverName + " with  demo driver.", "");
                deviceDriver = ApplicationSession.DeviceDriverPool.GetDemoAntennaPositioner();
            }

            if (deviceDriver != null)
                deviceDrivers.Add(deviceDriver);

            // Going through the property also refreshes the GUI.
            Instruments = new DevicesCombination(deviceDrivers.ToArray());
            // Frequency segments are regenerated against the new instruments before legacy
            // parameter values are written into them; the transmitter's values are applied first,
            // then the receiver's.
            measurementSettings.FrequencySegments = measurementSettings.GetUpdatedFrequencySegments(Instruments, null);

            Daltalix10MeasurementImportUtils.SetParameterValuesToFrequencySegments(measurementSettings.FrequencySegments, siteVswrSettings.Transmitter);
            Daltalix10MeasurementImportUtils.SetParameterValuesToFrequencySegments(measurementSettings.FrequencySegments, siteVswrSettings.Receiver);

            var data = (DataSet)daltalixSettings.Data;
            // Without a Positions table only settings and instruments are imported, with no trace
            // data.
            if (!data.Tables.Contains("Positions")) return;

            // Traces are matched to the positions already present in the current measurement data;
            // legacy rows for other positions are ignored.
            foreach (var position in MeasurementLogic.MeasurementData.PositionsData) {
                var positionId = SiteVSWRPositionUtils.To2CH(position.Id);
                var positions = data.Tables["Positions"];
                var dataSeriesList = new List<XYDataSeries>();

                foreach (DataRow row in positions.Rows) {
                    // Position rows are selected by id prefix, for example prefix "P1" matches
                    // "P13".
                    if (!((string)row["id"]).StartsWith(positionId)) continue;
                    // Scanning this position's rows stops at the first matching row not marked
                    // finished, so later rows are not read.
                    if (!(bool)row["finished"]) break;

                    // The id suffix after the prefix is the position number; for "P13" this is 3,
                    // which PosNumberToDistance turns into 18 cm. A non-numeric suffix makes
                    // int.Parse throw.
                    var measurement = int.Parse(((string)row["id"]).Substring(positionId.Length));

                    if (data.Tables.Contains("Traces"))
                        foreach (DataRow row2 in data.Tables["Traces"].Rows) {
                            if ((string)row2["id"] != (string)row["id"]) continue;
                            // Only traces flagged as default are imported.
                            if (!(bool)row2["default"]) continue;

                            var frequencyDistanceMagnitudeSeries = (FrequencyLogMagnitudeSeries)Daltalix10MeasurementImportUtils.GetTraceData(data, "Traces", (string)row["id"], (int)row2["no"], position.Id, null);
                            frequencyDistanceMagnitudeSeries.Distance = PosNumberToDistance(measurement);
                            // Each series is named from the prefix and its distance, for example
                            // "P1 18cm".
                            frequencyDistanceMagnitudeSeries.Name = $"{SiteVSWRPositionUtils.To2CH(position.Id)} {frequencyDistanceMagnitudeSeries.Distance.ValueAsString}";
                            dataSeriesList.Add(frequencyDistanceMagnitudeSeries);
                        }
                }

                // Trace data is attached only when all six distance series were found; any other
                // count leaves the position without an imported trace.
                if (dataSeriesList.Count == 6) {
                    var measurementPositionTraceData = new MeasurementPositionTraceData<XYDataSeries>(1, null);
                    measurementPositionTraceData.IntermediateDataSeries = dataSeriesList;
                    measurementPositionTraceData.DataSeries =
                        (XYDataSeries)Daltalix10MeasurementImportUtils.GetTraceData(data, "Results", positionId + "_r", 1, position.Id, null);
                    position.TraceData.Add(measurementPositionTraceData);
                    // The new trace data also becomes the position's active trace.
                    position.ActiveTrace = measurementPositionTraceData;
                }
            }
        }

        /// <summary>
        /// Resets the measurement
        /// </summary>
        public override void ResetMeasurement()
        {
            var measurementLogic = MeasurementLogic;
            // Does nothing when there is no logic yet.
            measurementLogic?.ResetMeasurement();
        }

        /// <summary>
        /// Converts a position index to a distance in cm
        /// </summary>
        private static DistanceMagnitude PosNumberToDistance(int no)
        {
            // Numbers 1 to 6 map to descending distances, 1 → 40 cm through 6 → 0 cm.
            decimal distance = 0;

            switch (no) {
            case 1:
                distance = 40;
                break;
            case 2:
                distance = 30;
                break;
            case 3:
                distance = 18;
                break;
            case 4:
                distance = 10;
                break;
            case 5:
                distance = 2;
                break;
            case 6:
                distance = 0;
                break;
            default:
                // Any other number throws, and the exception leaves ImportDaltalix10 unhandled.
                throw new ArgumentException("Illegal position number " + no);
            }

            return new DistanceMagnitude(distance, DistanceUnit.cm);
        }

        /// <summary>
        /// Refreshes the GUI with the latest data
        /// </summary>
        public override void UpdateUI()
        {
            // Calls the GUI without a null check, so it must not run before Init.
            _moduleGui.UpdateUI();
        }

        public override void SetLock(bool enabled, bool force = false)
        {
            // The lock is applied to the settings first; the GUI refresh is skipped while no GUI
            // exists.
            MeasurementLogic.MeasurementSettings.SetLock(enabled, force);

            _moduleGui?.UpdateUI();
        }

        public override void RecalculateResults()
        {
            try
            {
                // The GUI is told about new results only when recalculation succeeds; any
                // exception is caught and shown as an error instead of being thrown to the caller.
                new DataHandler(this).RecalculateResults(false);

                _moduleGui.OnResultsCalculated();
            }
            catch (Exception e)
            {
                ApplicationMessageHandler.ShowError("Results calculation failed.", e);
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
            // The report is built from this module's current state and written to the given file.
            new XlsReport(this).WriteToFile(file);
        }

        public override void Init(IApplicationSession applicationSession)
        {
            // An existing info object, for example one restored from a saved measurement, is kept.
            if (MeasurementInfo == null)
                MeasurementInfo = CreateMeasurementModuleInfo(_name, ModuleBuild);

            // The module registers itself with the controller before any setup is initialized.
            ModuleController.Module = this;

            ApplicationSession = applicationSession;

            if (_measurementLogic == null)
                _measurementLogic = new Measurement_Logic.MeasurementLogic();

            if (_measurementSetups == null)
                _measurementSetups = new MeasurementSetupList(this);

            // Each setup's logic receives a back-reference to this module and the current
            // advanced-mode flag before its instruments are checked.
            foreach (var setup in _measurementSetups.List)
            {
                // set me first
                setup.MeasurementLogic.MeasurementImpl = this;
                setup.MeasurementLogic.MeasurementSettings.IsAdvancedMode = IsAdvancedMode;

                if (setup.MeasurementLogic.Instruments == null)
                {
                    // A setup without instruments gets a demo network analyzer and a demo antenna
                    // positioner.
                    var instruments = new DeviceDriver[] { applicationSession.DeviceDriverPool.GetDemoNetworkAnalyzer(), applicationSession.DeviceDriverPool.GetDemoAntennaPositioner() };

                    // create the device combination and add it to the current MeasurementLogic
                    setup.MeasurementLogic.Instruments = new DevicesCombination(instruments);
                }
                else
                {
                    // Existing instruments are initialized against the session's driver pool and
                    // then assigned back to the logic.
                    var instruments = setup.MeasurementLogic.Instruments;

                    // init the device combination so all devices used are initialized after this call
                    instruments.Init(applicationSession.DeviceDriverPool);
                    setup.MeasurementLogic.Instruments = instruments;
                }
            }

            // The GUI is created only after the logic and setups exist, and then restores its
            // saved state.
            _moduleGui = new MeasurementGui(this);
            _moduleGui.LoadGUIState();

            // Replaces the base command list with one export command, whose availability comes
            // from CanExportHeightScanData.
            base.Commands = new List<RelayCommand> {
                new RelayCommand("Export Distance Scan Data...", ExportHeightScanData, CanExportHeightScanData)
            };
        }

        public override Dictionary<string, string> GetParameters()
        {
            var parameters = new Dictionary<string, string>();

            var measSettings = MeasurementLogic.MeasurementSettings;
            // Yields a single entry, keyed by the runtime type name of the frequency range and
            // holding its string form.
            parameters.Add(measSettings.FrequencyRange.GetType().Name, measSettings.FrequencyRange.ToString());
            return parameters;
        }

        public override void SaveState()
        {
            // Persists only the GUI state; measurement data is not saved here.
            _moduleGui.SaveGUIState();
        }

        protected override MeasurementInfo CreateMeasurementModuleInfo(string moduleName, int moduleBuild)
        {
            // Starts from the base info, removes the Device category and one parameter from the
            // Order category, then adds seven string parameters to Aux. Equipment, each with a
            // null value and the flag set to true.
            var measurementModuleInfo = base.CreateMeasurementModuleInfo(moduleName, moduleBuild);

            measurementModuleInfo.RemoveCategory("Device");
            measurementModuleInfo.GetCategoryData("Order").RemoveParameter("Art (LE-dB)");

            var auxEquipment = measurementModuleInfo.GetCategoryData("Aux. Equipment");
            auxEquipment.Add(new StringParameter("Transmit Antenna", null, true));
            auxEquipment.Add(new StringParameter("Receive Antenna", null, true));
            auxEquipment.Add(new StringParameter("Transmit Cable", null, true));
            auxEquipment.Add(new StringParameter("Receive Cable", null, true));
            auxEquipment.Add(new StringParameter("Transmit Attenuator", null, true));
            auxEquipment.Add(new StringParameter("Receive Attenuator", null, true));
            auxEquipment.Add(new StringParameter("Preamplifier", null, true));
            return measurementModuleInfo;
        }

        private bool CanExportHeightScanData(object param)
        {
            // Forwards the base class's flag, so the export command's state follows it.
            return ExportHeightScanDataCanExecute;
        }

        #endregion Methods
    }
}
