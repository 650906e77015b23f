using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Xml;
using System.Xml.Serialization;

using System.Windows.Controls;

using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Common.Gui;
using Elvadex.Hardware;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

using Elvadex.MeasurementModules.Gui;
using Elvadex.MeasurementModules.Legacy;
using Elvadex.MeasurementModules.NSA_SAC.Measurement_Logic;
using Elvadex.MeasurementModules.NSA_SAC.Gui;
using Elvadex.MeasurementModules.NSA_SAC.Measurement_Logic.Settings;
using Elvadex.MeasurementModules.NSA_SAC.Report;
using Elvadex.MeasurementModules.NSA_SAC.Measurement_Setup;

using Elvadex.MeasurementLogic;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Devices;
using Elvadex.MeasurementLogic.Settings;
using Elvadex.MeasurementLogic.Parameters;

using Daltalix.Measurement.Settings;
using PluginSettings = Daltalix.Measurement.Plugins.NSA_SAC.PluginSettings;
using LegacyMeasurementSettings = Daltalix.Measurement.Plugins.NSA_SAC.MeasurementSettings;
using Params = Daltalix.Measurement.Settings.Params;
using Daltalix.Measurement.Plugins.NSA_SAC;

using System.Data;
using System.Runtime.Serialization;

namespace Elvadex.MeasurementModules.NSA_SAC
  {
  /// <summary>
  /// NSA SAC implementation of the <see cref="MeasurementModule"/> interface.
  /// </summary>
  [Serializable]
  [DataContract]
  [MeasurementModule]
  public class NSA_SACImpl : MeasurementModule, IDaltalix10MeasurementImport
    {
    /// <summary>
    /// Current revision of the module.
    /// </summary>
    public const int Build = 2;

    /// <summary>
    /// Implementation of the logic part of the measurement module.
    /// </summary>
    [DataMember]
    private Measurement_Logic.MeasurementLogic _measurementLogic;

    /// <summary>
    /// List of all measurement setups supported by the measurement module.
    /// </summary>
    [NonSerialized]
    private MeasurementSetupList _measurementSetups;

    /// <summary>
    /// Implementation of the GUI part of the measurement module.
    /// </summary>
    [NonSerialized]
    private MeasurementGui _moduleGui;

    /// <summary>
    /// Index of the currently selected setup within the list of all supported setups.
    /// </summary>
    [DataMember]
    private int _selectedSetupIndex;

    /// <summary>
    /// Initializes a new instance of the NSA SAC measurement module implementation.
    /// </summary>
    public NSA_SACImpl()
      {
      _name = "Site Attenuation SAC";
      _description = "Site attenuation with height scan module";
      ModuleBuild = Build;
      // Build and BuildCompatibility come from the same constant, so raising Build also raises the
      // compatibility level.
      BuildCompatibility = Build;

      // Public DSA key for checking this module's licence. Replace it only together with the
      // matching signing key.
      PublicLicenseKey = 
        "<DSAKeyValue><P>mO0Q0WBSfj6jIZuUgFzpDV7Ishpm1PlhK9pRylbs+ZRK" +
        "pWAOwkEUH2PLtwyacKHSyay8u6WFDTccNegs751YM4zR5DPLA+jwORticWbq" +
        "RyW9eo1Ex2Zjg+iwYjEgSzKBrW6ta1fhETvhQOuS2oX6w2IWR6do5vg1crfA" +
        "deEueps=</P><Q>0gTVUbCO7ePCCc2BJJx6qiuQHP0=</Q><G>Hlauj2k5NBKF" +
        "1oWBTnz8vzG22MsCg2Hke0vvmZw7uG0I5F+IxdZPt5IdpXu8Zq7NfrgtUVou" +
        "A5Bsvk//pAHGC+bWeQp1r4PKsGgiDkoyijlhfF+1mYOnYRJrlT8O62YKf9Yy" +
        "EQz6c5Nk10LR91fDJta3FTzrsaEpdbwd3pd7ICw=</G><Y>VFzdNkT5ySPx" +
        "XYh21MLWv0MK7vr30CDZ28GP8qyJUW2GPqr0dy5jfNC+phZ/moybmXvOGdUU" +
        "LK8I7OMygHtZI0iG+R77H254Wo4+jzNTsVuckOdyhEgIaTPswoy4Xrp4C3fd" +
        "ZyHRXrgN063fTS+KCSpKVJZlTdn/6AE3mQsCNQs=</Y><Seed>HYTCJ+YRxG/u" +
        "kslLo6AEv3zh2FA=</Seed><PgenCounter>AZ4=</PgenCounter></DSAKeyValue>";
      // A default GUI state exists from construction on. Init later replaces it through
      // LoadGUIState with the state stored in the settings.
      UiState = new GuiState();
      }


    /// <summary>
    /// Gets the supported and configured measurement setups.
    /// </summary>
    public MeasurementSetupList MeasurementSetups
      {
      get { return _measurementSetups; }
      }

    /// <summary>
    /// Gets and sets the index of the currently selected measurement setup within the 
    /// <see cref="MeasurementSetupList.List"/>.
    /// </summary>
    public int SelectedSetupIndex
      {
      get { return _selectedSetupIndex; }
      set { _selectedSetupIndex = value; }
      }

    /// <summary>
    /// Gets a reference to the measurement module's GUI.
    /// </summary>
    public override UserControl Gui
      {
      get { return _moduleGui; }
      }

    /// <summary>
    /// Gets a reference to the logic part of the measurement module.
    /// </summary>
    public Measurement_Logic.MeasurementLogic MeasurementLogic
      {
      get { return _measurementLogic; }
      }

    /// <summary>
    /// Transforms all GUI items into their initial state.
    /// </summary>
    public override void ResetMeasurement()
      {
      // Before Init the logic is null, so a reset is then a no-op. Most other members here
      // dereference it without this check.
      if (MeasurementLogic == null)
        return;

      MeasurementLogic.ResetMeasurement();
      }

    /// <summary>
    /// Gets and sets the current measurement parameter settings.
    /// </summary>
    public override object MeasurementSettings
      {
      // Throws InvalidCastException if the value is not this module's own MeasurementSettings
      // type, such as the legacy settings class.
      get { return MeasurementLogic.MeasurementSettings; }
      set { MeasurementLogic.MeasurementSettings = (Elvadex.MeasurementModules.NSA_SAC.Measurement_Logic.Settings.MeasurementSettings)value; }
      }

    /// <summary>
    /// Gets a reference to the measurement data of this measurement.
    /// </summary>
    public override MeasurementData<XYDataSeries> MeasurementData
      {
      get { return MeasurementLogic.MeasurementData; }
      }

    /// <summary>
    /// Gets a reference to defined limit data of the measurement. When no limit is
    /// defined, <c>null</c> is returned.
    /// </summary>
    public override List<FactorData> Limits
      {
      get { return MeasurementLogic.MeasurementSettings.Limits; }
      }

    /// <summary>
    /// Sets or gets the instruments used for performing the measurement.
    /// </summary>
    public override DevicesCombination Instruments
      {
      // Returns null before Init instead of throwing, unlike the other settings-backed properties.
      get { return MeasurementLogic == null ? null : (DevicesCombination)MeasurementLogic.Instruments; }

      set
        {
        // Before Init the assignment is dropped silently. Afterwards _moduleGui also exists,
        // because Init creates both.
        if (MeasurementLogic != null)
          {
          MeasurementLogic.Instruments = value;

          _moduleGui.UpdateUI();
          }
        }
      }

    /// <summary>
    /// Imports a Daltalix 10 measurement
    /// </summary>
    /// <param name="msmntFile">The full path to the .MSM file.</param>
    /// <param name="additionalFiles">The full path to the associated files.</param>
    public void ImportDaltalix10(string msmntFile, string[] additionalFiles)
      {
      // create a new measurement legacy import form
      frmNSA_SAC f = new frmNSA_SAC(null);

      // import the data from file
      try
        {
        // The XML is loaded before the additional data files are attached. Either failure is
        // rethrown with the original as inner exception.
        f.LoadFromXml(msmntFile);
        f.SetAdditionalDataFiles(additionalFiles);
        }
      catch (Exception e)
        {
        throw new Exception("Unable to load Daltalix 10 NSA SAC Measurement from the given file.", e);
        }

      // acess the newly populated data
      PluginSettings settings = (PluginSettings)f.Settings;
      LegacyMeasurementSettings daltalixMsmntSettings = (LegacyMeasurementSettings)settings.MeasurementSettings;

      // get standard setup
      string standard = new SettingsGroupWrapper(daltalixMsmntSettings.ScanNorm).GetParameter("Standard").Value.ToString();

      // Exact, case-sensitive match on the stored standard name. Any other text throws below,
      // after a setup may already have been selected.
      if (standard == "ANSI C63.5 (GSCF)")
        {
        MeasurementSetups.SelectedIndex = MeasurementSetups.List.IndexOf(MeasurementSetups.AnsiC634Setup);
        }
      else if (standard == "ARC Dual Antenna Factor Method")
        {
        MeasurementSetups.SelectedIndex = MeasurementSetups.List.IndexOf(MeasurementSetups.DualAntennaFactorSetup);
        }
      else if (standard == "Site Reference Method")
        {
        MeasurementSetups.SelectedIndex = MeasurementSetups.List.IndexOf(MeasurementSetups.SiteReferenceMethodSetup);
        }
      else if (standard == "CISPR 16-1-4 (clause 5.7.1)")
        {
        MeasurementSetups.SelectedIndex = MeasurementSetups.List.IndexOf(MeasurementSetups.Cispr1614);
        }
      else
        {
        // Thrown before measurement info, settings or instruments are changed.
        throw new Exception("Unsupported standard: " + standard);
        }

      // import the measurement information
      Daltalix10MeasurementImportUtils.ImportMeasurementInfo(settings.Description, MeasurementInfo);

      // get reference to measurement settings
      Elvadex.MeasurementModules.NSA_SAC.Measurement_Logic.Settings.MeasurementSettings measurementParameters = MeasurementLogic.MeasurementSettings;

      // import frequency, distance, antenna and height scan details
      Daltalix10MeasurementImportUtils.ImportFrequencyRange(daltalixMsmntSettings.FrequencyRange, measurementParameters.FrequencyRange);
      // Each import writes into the existing target parameter objects instead of replacing them.
      Daltalix10MeasurementImportUtils.ImportMeasurementDistance(daltalixMsmntSettings.MeasurementDistance, measurementParameters.Distance);
      // Copies only the four transmit-antenna height limits as strings.
      ImportTransmitAntenna(daltalixMsmntSettings.TransmitAntenna, measurementParameters.TransmitAntennaHeightSettings);
      Daltalix10MeasurementImportUtils.ImportHeightScan(daltalixMsmntSettings.ReceiveAntenna, daltalixMsmntSettings.Mast, measurementParameters.HeightScan);

      // import frequency details
      measurementParameters.FrequencySegments = Daltalix10MeasurementImportUtils.ConvertFrequencyStepsToFrequencySegments(daltalixMsmntSettings.FrequencyStep);

      // import factors and limits
      measurementParameters.ReceiveAntennaFactor = Daltalix10MeasurementImportUtils.ConvertToFactorData(daltalixMsmntSettings.ReceiveAntennaFactor, FactorDataType.AntennaFactor);
      // Each factor list is replaced as a whole. Lists already in the settings are discarded, not
      // merged.
      measurementParameters.TransmitAntennaFactor = Daltalix10MeasurementImportUtils.ConvertToFactorData(daltalixMsmntSettings.TransmitAntennaFactor, FactorDataType.AntennaFactor);
      measurementParameters.GeometrySpecificAntennaFactor = Daltalix10MeasurementImportUtils.ConvertToFactorData(daltalixMsmntSettings.GSCFactor, FactorDataType.GSCF);
      measurementParameters.SiteReferenceFactor = Daltalix10MeasurementImportUtils.ConvertToFactorData(daltalixMsmntSettings.SiteReferenceFactor, FactorDataType.APR_OATS);
      measurementParameters.DualAntennaFactor = Daltalix10MeasurementImportUtils.ConvertToFactorData(daltalixMsmntSettings.DualAntennaFactor, FactorDataType.DAF_OATS);
      measurementParameters.ProtectiveAttenuatorFactor = Daltalix10MeasurementImportUtils.ConvertToFactorData(daltalixMsmntSettings.ProtectiveAttenuator, FactorDataType.ProtectiveAttenuator);
      measurementParameters.Limits = Daltalix10MeasurementImportUtils.ConvertToFactorData(daltalixMsmntSettings.Limit);

	  // Drivers are collected in the order transmitter, receiver, mast. A device that yields no
	  // driver is left out, so the list may hold fewer than three or none.
	  DeviceDriver driver = null;

	  // get the tx driver of the measurement
	  driver = Daltalix10MeasurementImportUtils.CreateDriverInstance(daltalixMsmntSettings.Transmitter, ApplicationSession.DeviceDriverPool);
	  List<DeviceDriver> list = new List<DeviceDriver>();
	  if (driver != null) list.Add(driver);

	  // get the rx driver of the measurement
	  driver = Daltalix10MeasurementImportUtils.CreateDriverInstance(daltalixMsmntSettings.Receiver, ApplicationSession.DeviceDriverPool);
	  if (driver != null) list.Add(driver);

	  // get the mast driver of the measurement
	  driver = Daltalix10MeasurementImportUtils.CreateDriverInstance(daltalixMsmntSettings.Mast, ApplicationSession.DeviceDriverPool);
	  if (driver != null) list.Add(driver);

	  // create the implementation equivalent instruments
	  Instruments = new DevicesCombination(list.ToArray());

      // adapt the frequency segments to the instruments
      measurementParameters.FrequencySegments = measurementParameters.GetUpdatedFrequencySegments(Instruments, null);
      Daltalix10MeasurementImportUtils.SetParameterValuesToFrequencySegments(measurementParameters.FrequencySegments, daltalixMsmntSettings.Transmitter);
      Daltalix10MeasurementImportUtils.SetParameterValuesToFrequencySegments(measurementParameters.FrequencySegments, daltalixMsmntSettings.Receiver);
      Daltalix10MeasurementImportUtils.SetParameterValuesToFrequencySegments(measurementParameters.FrequencySegments, daltalixMsmntSettings.Mast);

      // Results must be computed with the current active direct position trace. Otherwise the
      // whole import stops before any position data is added.
      DataSet data = settings.Data;

      // check validity of the Direct position
      if (!Daltalix10MeasurementImportUtils.CheckDirectPositionValidity(data))
        {
        throw new Exception("To import measurement position results must be computed \nwith the current active direct position trace.");
        }

      // import positions results if any
      if (data.Tables.Contains("Positions"))
        {
        // The row fields are cast directly, so a DBNull or a wrongly typed cell throws
        // InvalidCastException.
        foreach (DataRow row in data.Tables["Positions"].Rows)
          {
          // import the position data
          string positionName = (string)row["id"];
          string positionString = (string)row["position"];
          MeasurementPositionData<XYDataSeries> positionData = null;

          // The id "dir" marks the direct position and maps to the reference position. Other
          // positions are found by their position text, not their id.
          if (positionName == "dir")
            {
            positionData = MeasurementData.ReferencePosition;
            }
          else
            {
            positionData = MeasurementData.GetPositionByName(positionString);
            }

          // import traces
          if (data.Tables.Contains("Traces"))
            {
            foreach (DataRow traceRow in data.Tables["Traces"].Rows)
              {
              // Every position scans the whole Traces table, keeping only rows whose id equals its
              // own.
              if (((string)traceRow["id"]) != positionName)
                continue;

              int traceNumber = (int)traceRow["no"];

              MeasurementPositionTraceData<XYDataSeries> data1 = new MeasurementPositionTraceData<XYDataSeries>(
                traceNumber, (string)traceRow["comment"]);

              positionData.TraceData.Add(data1);

              data1.IsActive = (bool)traceRow["default"];
              // Legacy trace numbers are 1-based. For example, trace 3 becomes ActiveTraceIndex 2.
              // If several rows are marked default, the last one wins.
              if (data1.IsActive == true) positionData.ActiveTraceIndex = traceNumber - 1;

              // Receive data
              data1.DataSeries = Daltalix10MeasurementImportUtils.GetTraceData(data, "Traces", positionName, traceNumber, positionString, null);

              // the reference position has no results
              if (positionData.IsReference)
                continue;

              // Results data
              data1.ResultData = Daltalix10MeasurementImportUtils.GetTraceData(data, "Results", positionName + "_r", traceNumber, positionString, null);
              // Dsa data
              data1.ResultsData1 = Daltalix10MeasurementImportUtils.GetTraceData(data, "_dsa", positionName + "_dsa", traceNumber, positionString, null);
              // Height scan data
              data1.IntermediateDataSeries = Daltalix10MeasurementImportUtils.GetHeightScanData(data, positionName, traceNumber, null);

              // import theoretical data if available
              if (!data.Tables.Contains("Theoretical"))
                continue;

              // search for the expected trace number
              string expectedTraceName = Daltalix.Measurement.Settings.Constants.GetNSAPositionType(positionName);

              // for some reason, Daltalix 10 can handle a result trace
              // that does not have an expected trace number linked to it.
              if (data.Tables["Theoretical"].Columns.Contains(expectedTraceName) == true)
                {
                // Theoretical values are read as MHz against dB.
                data1.ResultData2 = Daltalix10MeasurementImportUtils.GetTableData(data, "Theoretical", expectedTraceName, FrequencyUnit.MHz, LogUnit.dB);
                }
              }
            }
          }
        }
      }


    /// <summary>
    /// Imports Daltalix 10 NSA SAC Mast Transmit Antenna height parameters
    /// </summary>
    /// <param name="xml">xml node with the data</param>
    /// <param name="target">target settings</param>
    public static void ImportTransmitAntenna(XmlElement xml, TransmitAntennaHeightSettings target)
      {
      // Values pass through as strings, so parsing and units are handled by each
      // DistanceParameter.
      TransmittAntennaWrapper daltalix10Settings = new Daltalix.Measurement.Settings.TransmittAntennaWrapper(xml);

      // import the settings
      target.HorizontalLower.ValueAsString = daltalix10Settings.HorizontalLowerString;
      target.HorizontalUpper.ValueAsString = daltalix10Settings.HorizontalUpperString;
      target.VerticalLower.ValueAsString = daltalix10Settings.VerticalLowerString;
      target.VerticalUpper.ValueAsString = daltalix10Settings.VerticalUpperString;
      }


    /// <summary>
    /// Updates the module's user interface.
    /// </summary>
    public override void UpdateUI()
      {
      // Requires Init, because the GUI is created there.
      _moduleGui.UpdateUI();
      }

    /// <summary>
    /// Locks or unlocks measurement settings
    /// </summary>
    /// <param name="enabled">Determines whether to enable or disable the ability to change
    /// the settings.</param>
    /// <param name="force">Determines whether to force settings changes only if the parameter
    /// <paramref name="enabled"/> is <c>true</c>.</param>
    public override void SetLock(bool enabled, bool force = false)
      {
      MeasurementLogic.MeasurementSettings.SetLock(enabled, force);
      // The GUI refresh is skipped when no GUI exists, but the logic is dereferenced
      // unconditionally.
      _moduleGui?.UpdateUI();
      }


    /// <summary>
    /// Recalculates the results of the current measurement data.
    /// </summary>
    public override void RecalculateResults()
      {
      try
        {
        // A failure is reported to the user and not rethrown. In that case the results views are
        // not refreshed.
        new Elvadex.MeasurementModules.NSA_SAC.DataHandler(this).RecalculateResults(false);
        _moduleGui.OnResultsCalculated();
        }
      catch (Exception e)
        {
        ApplicationMessageHandler.ShowError("Results calculation failed.", e);
        }
      }


    /// <summary>
    /// Saves the module's layout, i.e. it's display content and state, in the specified file.
    /// </summary>
    /// <param name="file">Absolute path to the file in which the modules layout shall
    /// be stored.</param>
    public override void SaveLayout(string file)
      {
      // Requires Init, because the GUI is created there.
      _moduleGui.SaveLayout(file);
      }


    /// <summary>
    /// Loads the module's layout, i.e. it's display content and state, from the specified file.
    /// </summary>
    /// <param name="file">Absolute path to the file in which the modules layout shall
    /// be loaded from.</param>
    public override void LoadLayout(string file)
      {
      // Requires Init, because the GUI is created there.
      _moduleGui.LoadLayout(file);
      }


    /// <summary>
    /// Writes the report of the measurement module into a Excel report file.
    /// </summary>
    /// <param name="file">The complete file path to the report file that shall be created.</param>
    protected override void WriteReportToExcelFile(string file)
      {
      XlsReport report = new XlsReport(this);
      report.WriteToFile(file);
      }


    /// <summary>
    /// Initializes all references after the object (de)serialization process.
    /// </summary>
    /// <param name="applicationSession">Implementation of the application session interface.</param>
    public override void Init(IApplicationSession applicationSession)
      {
      // create info data
      if (MeasurementInfo == null)
        MeasurementInfo = CreateMeasurementModuleInfo(_name, ModuleBuild);

      // assign module controller reference. This reference is not serialized.
      ModuleController.Module = this;

      // The session is assigned before the setup loop, which reads its DeviceDriverPool.
      ApplicationSession = applicationSession;

      // Deserialized logic is kept. A new one is created only when none was restored.
      if (_measurementLogic == null)
        {
        _measurementLogic = new Measurement_Logic.MeasurementLogic();
        }

      if (_measurementSetups == null)
        {
        _measurementSetups = new MeasurementSetupList(this);
        }

      // Every setup gets the back-reference and the current advanced-mode flag on every Init.
      foreach (MeasurementSetup setup in _measurementSetups.List)
        {
        // assign measurement reference
        setup.MeasurementLogic.MeasurementImpl = this;

        setup.MeasurementLogic.MeasurementSettings.IsAdvancedMode = IsAdvancedMode;

        // protect from missing devices list
        if (setup.MeasurementLogic.Instruments == null)
          {
          // Setups without instruments default to the demo network analyzer and demo antenna mast.
          setup.MeasurementLogic.Instruments = new DevicesCombination(new DeviceDriver[]
            {
            ApplicationSession.DeviceDriverPool.GetDemoNetworkAnalyzer(),
            ApplicationSession.DeviceDriverPool.GetDemoAntennaMast()
            });
          }
        else
          {
          DevicesCombination instruments = (DevicesCombination)setup.MeasurementLogic.Instruments;
          // Restored instruments are re-bound to the current session's driver pool before being
          // assigned again.
          instruments.Init(ApplicationSession.DeviceDriverPool);
          setup.MeasurementLogic.Instruments = instruments;
          }
        }

      // The GUI is created last, because its constructor reads MeasurementLogic and its settings.
      _moduleGui = new MeasurementGui(this);

  						// load initial GUI state
						_moduleGui.LoadGUIState();

      // The command list is rebuilt on every Init, replacing any previous list.
      Commands = new List<RelayCommand>()
        {
				new RelayCommand("Export Height Scan Data...", ExportHeightScanData, CanExportHeightScanData),
        }
      ;
      }



    private bool CanExportHeightScanData(object param)
      {
       return ExportHeightScanDataCanExecute;
      }

    /// <summary>
    /// Gets the parameters and their values selected for this module in a readable format (string).
    /// </summary>
    /// <returns>Dictionary containing parameters PropertyName vs. parameters ReadableValue</returns>
    public override Dictionary<string, string> GetParameters()
      {
      Dictionary<string, string> parameters = new Dictionary<string, string>();

      // Only the frequency range is reported. Add throws if the same type name is added twice.
      Elvadex.MeasurementModules.NSA_SAC.Measurement_Logic.Settings.MeasurementSettings measurementParameters = MeasurementLogic.MeasurementSettings;

  		// frequency parameters
  		parameters.Add(measurementParameters.FrequencyRange.GetType().Name, measurementParameters.FrequencyRange.ToString());

      return parameters;
      }


    /// <summary>
    /// Saves the current state of the implementation.
    /// </summary>
    public override void SaveState()
      {
			// save GUI state
			_moduleGui.SaveGUIState();
      }

    /// <summary>
    /// Creates a MeasurementInfoData object to be displayed on the user interface.
    /// </summary>
    /// <param name="moduleName">Name of the measurement module.</param>
    /// <param name="moduleBuild">Current build revision of the measurement module.</param>
    /// <returns>Measurement module information on success, otherwise <c>null</c>.</returns>
    protected override MeasurementInfo CreateMeasurementModuleInfo(string moduleName, int moduleBuild)
      {
      // The base info is trimmed: the Device category and the "Art (LE-dB)" order parameter are
      // removed.
      var info = base.CreateMeasurementModuleInfo(moduleName, moduleBuild);

      // we do not need the Device category
      info.RemoveCategory("Device");

      // we do not need the "Art" parameter of the general "Order" category
      info.GetCategoryData("Order").RemoveParameter("Art (LE-dB)");

      // add auxiliary equipment category
      var auxEquipmentCategory = info.GetCategoryData("Aux. Equipment");

			// Four free-text auxiliary equipment entries, each starting with no value.
			auxEquipmentCategory.Add(new StringParameter("Transmit Cable", null, true));
			auxEquipmentCategory.Add(new StringParameter("Receive Cable", null, true));

			auxEquipmentCategory.Add(new StringParameter("Transmit Attenuator", null, true));
			auxEquipmentCategory.Add(new StringParameter("Receive Attenuator", null, true));

      return info;
      }
    }
  }
