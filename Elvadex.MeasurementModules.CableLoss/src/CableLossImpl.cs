/*
 * Runs a cable loss measurement as a pluggable module. A serialized MeasurementLogic owns the
 * settings, instruments and data, and the base-class properties forward to it. A non-serialized
 * MeasurementGui is rebuilt on every Init. Most members need Init to have run, because Init
 * creates the logic when it is absent, links it back to this module, sets up default or restored
 * instruments and builds the GUI that UpdateUI, SaveLayout and similar calls use without null
 * checks. ImportDaltalix10 rebuilds settings, drivers and position traces from an older file
 * through a legacy form and shared import helpers.
 */
using Daltalix.Measurement.Plugins.CableLoss;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Common.Gui;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Devices;
using Elvadex.MeasurementLogic.Parameters;
using Elvadex.MeasurementLogic.Settings;
using Elvadex.MeasurementModules.CableLoss.Gui;
using Elvadex.MeasurementModules.CableLoss.Report;
using Elvadex.MeasurementModules.Gui;
using Elvadex.MeasurementModules.Legacy;
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;
using System.Windows.Controls;
using DaltalixMeasurementSettings = Daltalix.Measurement.Plugins.CableLoss.MeasurementSettings;

namespace Elvadex.MeasurementModules.CableLoss
{
  [Serializable]
  [DataContract]
  [MeasurementModule]
  public class CableLossImpl : MeasurementModule, IDaltalix10MeasurementImport
  {
    /// <summary>
    /// Assigned to ModuleBuild in the constructor; BuildCompatibility is set to the same value 3
    /// there.
    /// </summary>
    public const int Build = 3;

    /// <summary>
    /// Serialized with the module, so a restored module keeps its settings, instruments and data;
    /// Init creates a fresh logic only when this is null.
    /// </summary>
    [DataMember] private MeasurementLogic _measurementLogic;
    /// <summary>
    /// Not serialized, so it is null before Init and after deserialization until Init runs again;
    /// members that use it without a null check throw until then.
    /// </summary>
    [NonSerialized] private MeasurementGui _moduleGui;

    #region Constructor

    /// <summary>
    /// Sets identity, licensing and UI state only; measurement info, logic, instruments and GUI are
    /// created later in Init.
    /// </summary>
    public CableLossImpl() : base()
    {
      ModuleBuild = Build;
      BuildCompatibility = 3;

      _name = "Cable Loss Measurement";
      _description = "Cable Loss measurement module";

      PublicLicenseKey = "<DSAKeyValue><P>pRIMlco4BDKKIHoqA0f7pqNukulkh9p54JbXsWDaW6Bb57umqbcHtHXK795hdWRkpph7RwrKW41ctVs40KAmcrjfBiwyhI/GnUMgxH0uiUuxDsLWL17SZDay/kETTAofr2KSJJF+NJknxYfUaoJMEv2H7Hs4MSLD302bR2cBvQM=</P><Q>+oNuSpgakCJ6w5HfU3R+R2q+YNc=</Q><G>nbLjLtnmDJd23/5TNPjsVOugqDnwPR3Zzoid7AZeJsm52dkqS2BD5FnADpIlfZHWkW4a7VGOnYZ8E6v27C35dK2iHixZ7HWEw4B8O4Jhz1mD4cl7NeRg6VxsWnHdFlPL+b510hD889y16ftA6UMYheZlju0O1bnDz9oNSk3Woq8=</G><Y>iEkSzdnglxxUgDaoc+dOhRLq1206rZsW7ZDAsEdgYHlGGmlq2mwP09s4vXOWk5/TaCwtv9kKUCV/cb+3qxo9rnmKgC3WFl+8YfSE19kXHHg2EQNfuYLBvZ7uRjY88xuqvlj/qx4/C4QCtN5v862mvsNGoWh8PPHovzpP0dmrdPs=</Y><Seed>NyhVoGfzSCUU7v5fz/4XGxi4bGc=</Seed><PgenCounter>AWQ=</PgenCounter></DSAKeyValue>";

      UiState = new GuiState();
    }

    #endregion Constructor

    #region MeasurementModule overrides

    public override UserControl Gui { get { return _moduleGui; } }

    public MeasurementLogic MeasurementLogic
    {
      get { return _measurementLogic; }
    }

    public override object MeasurementSettings
    {
      get { return MeasurementLogic.MeasurementSettings; }
      // Casts the incoming object to MeasurementSettings, so a value of any other type throws
      // InvalidCastException.
      set { MeasurementLogic.MeasurementSettings = (MeasurementSettings)value; }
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
      get { return MeasurementLogic?.Instruments; }
      // Without a logic the assigned value is dropped silently; with one, the GUI is refreshed, so
      // the GUI must already exist.
      set
      {
        if (MeasurementLogic != null)
        {
          MeasurementLogic.Instruments = value;
          _moduleGui.UpdateUI();
        }
      }
    }

    /// <summary>
    /// Rebuilds settings, instruments and traces from an older Daltalix 10 file; existing position
    /// data is discarded before the import.
    /// </summary>
    public void ImportDaltalix10(string msmntFile, string[] additionalFiles)
    {
      // The form is created with a null argument only to parse the file and expose its Settings;
      // any failure while loading is rethrown wrapped, keeping the original as inner exception.
      var frm = new frmCableLoss(null);
      try
      {
        frm.LoadFromXml(msmntFile);
        frm.SetAdditionalDataFiles(additionalFiles);
      }
      catch (Exception e)
      {
        throw new Exception("Unable to load Daltalix 10 Cable Loss Measurement from the given file.", e);
      }
      var settings = (frm.Settings.MeasurementSettings as DaltalixMeasurementSettings);

      Daltalix10MeasurementImportUtils.ImportMeasurementInfo(frm.Settings.Description, MeasurementInfo);

      var measurementSettings = MeasurementLogic.MeasurementSettings;
      // The frequency range is copied into the existing settings object, and the legacy step
      // definition becomes the initial frequency segments.
      Daltalix10MeasurementImportUtils.ImportFrequencyRange(settings.FrequencyRange, measurementSettings.FrequencyRange);
      measurementSettings.FrequencySegments =
          Daltalix10MeasurementImportUtils.ConvertFrequencyStepsToFrequencySegments(settings.FrequencyStep);

      measurementSettings.ProtectiveAttenuatorFactor =
          Daltalix10MeasurementImportUtils.ConvertToFactorData(settings.ProtectiveAttenuator, FactorDataType.ProtectiveAttenuator);

      // Transmitter and receiver drivers come from the session's driver pool, so Init must have
      // set ApplicationSession; a null driver is left out, so the combination holds zero, one or
      // two drivers.
      var drivers = new List<DeviceDriver>();

      DeviceDriver driver;
      driver = Daltalix10MeasurementImportUtils.CreateDriverInstance(settings.Transmitter, ApplicationSession.DeviceDriverPool);
      if (driver != null)
      {
        drivers.Add(driver);
      }
      driver = Daltalix10MeasurementImportUtils.CreateDriverInstance(settings.Receiver, ApplicationSession.DeviceDriverPool);
      if (driver != null)
      {
        drivers.Add(driver);
      }
      // Assigned through the Instruments property, so the GUI is refreshed here as well.
      Instruments = new DevicesCombination(drivers.ToArray());

      // Update and create frequency segments
      measurementSettings.FrequencySegments =
          measurementSettings.GetUpdatedFrequencySegments(
              Instruments,
              null);
      // Segments are regenerated for the new instruments first, so these parameter values land on
      // the final segment list and not on segments that would then be replaced.
      Daltalix10MeasurementImportUtils.SetParameterValuesToFrequencySegments(measurementSettings.FrequencySegments, settings.Transmitter);
      Daltalix10MeasurementImportUtils.SetParameterValuesToFrequencySegments(measurementSettings.FrequencySegments, settings.Receiver);
      // Import data
      var data = frm.Settings.Data;
      // Existing positions are cleared, so the import replaces earlier data instead of appending
      // to it.
      MeasurementLogic.MeasurementData.PositionsData.Clear();
      if (data.Tables.Contains("Positions"))
      {
        foreach (DataRow positionRow in data.Tables["Positions"].Rows)
        {
          var id = (string)positionRow["id"];
          var positionName = (string)positionRow["position"];
          // Only a position whose id equals "dir" gets true as the second constructor argument.
          var pos = new MeasurementPositionData<XYDataSeries>(positionName, id == "dir");
          MeasurementLogic.MeasurementData.PositionsData.Add(pos);
          // Every trace row is scanned for each position and matched on id, so work grows with
          // positions times traces.
          if (data.Tables.Contains("Traces"))
          {
            foreach (DataRow traceRow in data.Tables["Traces"].Rows)
            {
              if ((string)traceRow["id"] != id)
              {
                continue;
              }
              var traceindex = (int)traceRow["no"];
              var currentTrace = new MeasurementPositionTraceData<XYDataSeries>(traceindex, (string)traceRow["comment"]);
              // Set active trace
              currentTrace.IsActive = (bool)traceRow["default"];
              if (currentTrace.IsActive)
              {
                // Legacy trace numbers are one-based: trace no 3 marked default gives
                // ActiveTraceIndex 2. If several traces of one position are marked default, the
                // last one read wins.
                pos.ActiveTraceIndex = traceindex - 1;
              }

              // Series are read from the tables Traces, Results and _fieldstrength, keyed by the
              // position id (plain, with "_r", with "_fieldstrength") plus the trace number.
              currentTrace.DataSeries = Daltalix10MeasurementImportUtils.GetTraceData(data, "Traces", id, traceindex,
                                                                                        positionName, null);
              currentTrace.ResultData = Daltalix10MeasurementImportUtils.GetTraceData(data, "Results", id + "_r",
                                                                                        traceindex, positionName, null);
              currentTrace.ResultsData1 = Daltalix10MeasurementImportUtils.GetTraceData(data, "_fieldstrength",
                                                                                        id + "_fieldstrength",
                                                                                        traceindex, positionName, null);
              pos.TraceData.Add(currentTrace);
            }
          }
        }
      }
    }

    /// <summary>
    /// Clears out Measurement Data
    /// </summary>
    public override void ResetMeasurement()
    {
      MeasurementLogic?.ResetMeasurement();
    }

    public override void UpdateUI()
    {
      // Throws if Init has not created the GUI yet.
      _moduleGui.UpdateUI();
    }

    public override void SetLock(bool enabled, bool force = false)
    {
      // The lock is applied to the settings even without a GUI; only the refresh is skipped when
      // the GUI is null.
      MeasurementLogic.MeasurementSettings.SetLock(enabled, force);
      _moduleGui?.UpdateUI();
    }

    public override void RecalculateResults()
    {
      // Any exception from recalculation or from the GUI notification is caught and shown as an
      // error, so it never reaches the caller.
      try
      {
        var dataHandler = new DataHandler(this);
        dataHandler.RecalculateResults();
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

    #endregion MeasurementModule overrides

    #region Protected members

    /// <summary>
    /// Extends the base info: four device fields are added, the aux equipment category is cleared
    /// and refilled with five entries, and Standard is removed from Conditions. Device fields pass
    /// false and aux fields pass true as the third argument. Device and Max Power are later written
    /// by UpdateMeasurementInfoAccordingDeviceUnderTest.
    /// </summary>
    protected override MeasurementInfo CreateMeasurementModuleInfo(string moduleName, int moduleBuild)
    {
      var measurementInfo = base.CreateMeasurementModuleInfo(moduleName, moduleBuild);
      {
        var device = measurementInfo.GetCategoryData("Device");
        device.Add(new StringParameter("Device", null, false));
        device.Add(new StringParameter("Max Power", null, false));
        device.Add(new StringParameter("Jig", null, false));
        device.Add(new StringParameter("Cal Kit", null, false));
      }
      {
        var aux = measurementInfo.GetCategoryData("Aux. Equipment");
        aux.Clear();
        aux.Add(new StringParameter("Transmit Cable", null, true));
        aux.Add(new StringParameter("Receive Cable", null, true));
        aux.Add(new StringParameter("Transmit Attenuator", null, true));
        aux.Add(new StringParameter("Receive Attenuator", null, true));
        aux.Add(new StringParameter("Termination", null, true));
      }
      {
        var conditions = measurementInfo.GetCategoryData("Conditions");
        conditions.RemoveParameter("Standard");
      }
      return measurementInfo;
    }

    protected override void WriteReportToExcelFile(string file)
    {
      new XlsReport(this).WriteToFile(file);
    }

    #endregion Protected members

    #region IDaltalixMeasurement members

    /// <summary>
    /// MeasurementInfo and ApplicationSession are set first, because the device under test is
    /// written into the info and the driver pool is used for the instruments further down.
    /// </summary>
    public override void Init(IApplicationSession applicationSession)
    {
      // A restored module keeps its deserialized info; only a missing one is rebuilt.
      if (MeasurementInfo == null)
      {
        MeasurementInfo = CreateMeasurementModuleInfo(_name, ModuleBuild);
      }
      ModuleController.Module = this;
      ApplicationSession = applicationSession;

      if (_measurementLogic == null)
      {
        _measurementLogic = new MeasurementLogic(new MeasurementSettings());
      }
      // Links the logic back to this module on every Init, including a logic restored from
      // serialization.
      _measurementLogic.MeasurementImpl = this;

      UpdateMeasurementInfoAccordingDeviceUnderTest(_measurementLogic.MeasurementSettings.DevicesUnderTest.Selected);

      _measurementLogic.MeasurementSettings.IsAdvancedMode = IsAdvancedMode;

      // A new logic starts with only the demo network analyzer from the pool. A restored
      // combination is initialised against the current pool and then assigned to the logic again.
      if (MeasurementLogic.Instruments == null)
      {
        var drivers = new[]
                        {
                          ApplicationSession.DeviceDriverPool.GetDemoNetworkAnalyzer()
                        };

        MeasurementLogic.Instruments = new DevicesCombination(drivers);
      }
      else
      {
        var combination = MeasurementLogic.Instruments as DevicesCombination;
        combination.Init(ApplicationSession.DeviceDriverPool);
        MeasurementLogic.Instruments = combination;
      }

      // The GUI is built after the logic and instruments exist, then its saved state is loaded.
      _moduleGui = new MeasurementGui(this);
      _moduleGui.LoadGUIState();

      // The command calls ExportFactorFile with saveToFile true, and ExportFactorFileCanExecute
      // decides whether it is enabled.
      Commands = new List<RelayCommand>
                {
                  new RelayCommand("Export factor file...", o => ExportFactorFile(o, true),
                      param => ExportFactorFileCanExecute)
                };
    }

    public override FactorData ExportFactorFile(object o, bool saveToFile)
    {
      // Delegates to the base helper with null as the third argument.
      return ExportFactorFile0(o, saveToFile, null);
    }

    public override Dictionary<string, string> GetParameters()
    {
      // Holds the frequency range under its runtime type name, and Description only when the
      // Device category has a non-null Description value.
      var ret = new Dictionary<string, string>();

      var settings = _measurementLogic.MeasurementSettings;
      ret.Add(settings.FrequencyRange.GetType().Name, settings.FrequencyRange.ToString());

      var description = MeasurementInfo.GetCategoryData("Device")?.GetParameter("Description")?.ValueAsString;
      if (description != null)
      {
        ret.Add("Description", description);
      }
      return ret;
    }

    public override void SaveState()
    {
      _moduleGui.SaveGUIState();
    }

    public override DeviceUnderTest DeviceUnderTest
    {
      get
      {
        return MeasurementLogic.MeasurementSettings.DevicesUnderTest.Selected;
      }
    }

    public override void SetDeviceUnderTestModel(string kalibrierungsArt)
    {
      // After the base handling, picks the device under test by name. Other "Attenuation" is the
      // default, Stromzange switches to CurrentProbe "Transfer Impedance", and LISN returns
      // without changing the selection. All other values, listed or not, keep the default.
      base.SetDeviceUnderTestModel(kalibrierungsArt);

      string name = new Other("Attenuation").Name;
      switch (kalibrierungsArt)
      {
        case "Stromzange":
          {
            name = new CurrentProbe("Transfer Impedance").Name;
            break;
          }

        case "LISN":
          return;

        case "Kammgenerator":
        case "Dämpfung":
        case "Sonde":
        case "Antenne":
        case "Sonstiges":
          break;
      }

      // SetByName's result is written straight into the measurement info, so the Device and Max
      // Power fields follow the new selection.
      UpdateMeasurementInfoAccordingDeviceUnderTest(_measurementLogic.MeasurementSettings.DevicesUnderTest.SetByName(name));
    }

    /// <summary>
    /// Intentionally does nothing for this module.
    /// </summary>
    public override void SetProjectType(string typeName)
    {
    }

    /// <summary>
    /// Writes the device under test into the measurement info: its name, and its maximum power
    /// (empty for devices without one).
    /// </summary>
    public void UpdateMeasurementInfoAccordingDeviceUnderTest(DeviceUnderTest deviceUnderTest)
    {
      MeasurementInfo.SetParameterValue("Device", deviceUnderTest.Name);
      // The null-conditional gives null when the device has no max power parameter, which clears
      // the field.
      MeasurementInfo.SetParameterValue("Max Power", deviceUnderTest.GetParameter(DeviceUnderTest.MAX_POWER_KEY)?.ValueAsString);
    }

    #endregion IDaltalixMeasurement members
  }
}
