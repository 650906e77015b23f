/*
 * Runs a loop-antenna site insertion loss measurement as a module of the host application. Init
 * connects the module to the session. It creates the measurement logic and setup list if loading
 * left them null, links each setup's logic back to this module, gives each setup instruments, and
 * then builds the GUI and the command list. Most overrides hand their work to the measurement
 * logic (settings, data, limits, instruments) or to the GUI (layout, state, refresh). The GUI and
 * setup list are not persisted, so Init must run before any member that uses them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows.Controls;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Devices;
using Elvadex.MeasurementLogic.Parameters;
using Elvadex.MeasurementLogic.Settings;
using Elvadex.MeasurementModules.Gui;
using Elvadex.MeasurementModules.NSA_XYZ_Loop.Gui;
using Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Logic;
using Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Setup;
using Elvadex.MeasurementModules.Site_Insertion_Loss_Loop.Report;
using RelayND = Elvadex.Common.Gui.RelayCommand;
using FrequencyRange = Elvadex.Hardware.Drivers.Parameter.FrequencyRange;

namespace Elvadex.MeasurementModules.NSA_XYZ_Loop
{
	/// <summary>
	/// Only fields marked DataMember are written by the data contract, so the setup list and GUI
	/// are rebuilt by Init after loading.
	/// </summary>
	[DataContract]
	[Serializable]
	[MeasurementModule]
	public class Site_Insertion_Loss_Loop : MeasurementModule
	{
		public const int Build = 2;

		[DataMember]
		private Measurement_Logic.MeasurementLogic _measurementLogic;
		[NonSerialized]
		private MeasurementSetupList _measurementSetups;
		[NonSerialized]
		private MeasurementGui _moduleGui;
		/// <summary>
		/// Persisted index into the setup list; the setter does no range check, so any integer is
		/// stored as given.
		/// </summary>
		[DataMember]
		private int _selectedSetupIndex;		

		public Site_Insertion_Loss_Loop()
		{
			_name = "Site Insertion Loss (Loop)";
			ModuleBuild = 2;
			BuildCompatibility = 2;
			// Public key in XML DSA key-value form, handed to the base class.
			PublicLicenseKey = "<DSAKeyValue><P>ybJjenmHVafZSCcvqK2lwC0E/prak343TSYjHOXmBJpSigzF2DvABIofuYFBd5QISdocVqryLBNalX98cBZVXBXedOLSxxsUCas6cqUTO4M3ZzSlnn7ZeNEUCsgxSsp+EGykaNd/jkZr+nWs/HjnPW2eg5Hj5QF1QAnhaeGcV9U=</P><Q>0ZCXXL2I2Puhh0w0rVFMsrSMS8c=</Q><G>Qjd6pG82MlAXgX6wTkYuK7SUUp28+cI+wd1FWAH0jV0PU6O6RXpX7gakRTQBlVtTv0sVXgHw7cccbspxBDYM+via7D7TcAG85SwTIgZkp9iGSIgvgx6/e//6LBHhgFi3eSs7w1tupcgoJTL98/5kVe8mPAbWeYdHs/8QTOgb11g=</G><Y>unES43v64tKyaqsS+YeGUQ29ba6Ci3a68xQFN6XgSAhr6GMe/FSRqN5RDyArd+Ossyx1IGX9FoXrsygiiLkZEjkPXqpxzyitAZTpsAzt6v8n9sbnHbcb90B67+DCu/xMR/EPPjoObxcO6x7aA7Bx6cN8+zUjlccspRujhbFFLHw=</Y><Seed>RBcBQaNYp1OPeUqxlqAHOWl4ggE=</Seed><PgenCounter>Zg==</PgenCounter></DSAKeyValue>";
			UiState = new GuiState();

			_description = "Site Insertion Loss 9 kHz - 30 MHz with loop antennas";
		}

		public MeasurementSetupList MeasurementSetups => _measurementSetups;

		public int SelectedSetupIndex
		{
			get { return _selectedSetupIndex; }
			set { _selectedSetupIndex = value; }
		}

		public override System.Windows.Controls.UserControl Gui => _moduleGui;

		public Measurement_Logic.MeasurementLogic MeasurementLogic => _measurementLogic;

		/// <summary>
		/// The setter casts to this module's own settings type, so passing any other object throws
		/// InvalidCastException.
		/// </summary>
		public override object MeasurementSettings
		{
			get => MeasurementLogic.MeasurementSettings;
			set => MeasurementLogic.MeasurementSettings = (Measurement_Logic.Settings.MeasurementSettings)value;
		}

		public override MeasurementData<XYDataSeries> MeasurementData => MeasurementLogic.MeasurementData;

		public override List<FactorData> Limits => MeasurementLogic.MeasurementSettings.Limits;

		public override DevicesCombination Instruments
		{
			get
			{
				// Returns null when no logic exists, while the setter quietly ignores the
				// assignment in that case.
				return MeasurementLogic?.Instruments;
			}

			set
			{
				if (MeasurementLogic == null) return;
				MeasurementLogic.Instruments = value;

				// Refreshes the GUI to show the new instruments, which needs Init to have created
				// it.
				_moduleGui.UpdateUI();
			}
		}

		public override void ResetMeasurement()
		{
			MeasurementLogic?.ResetMeasurement();
		}

		public override void UpdateUI()
		{
			_moduleGui.UpdateUI();
		}

		public override void SetLock(bool enabled, bool force = false)
		{
			// The lock changes first so the refresh shows the new state; the null check on the GUI
			// lets this run before Init.
			MeasurementLogic.MeasurementSettings.SetLock(enabled, force);
			_moduleGui?.UpdateUI();
		}

		public override void RecalculateResults()
		{
			// A failure in recalculation is shown to the user instead of propagating, and
			// OnResultsCalculated is then skipped.
			try
			{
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
			new XlsReport(this).WriteToFile(file);
		}

        public override void Init(IApplicationSession applicationSession)
		{
			// Only built when none was restored, so loaded measurement info is kept.
			if (MeasurementInfo == null)
				MeasurementInfo = CreateMeasurementModuleInfo(_name, ModuleBuild);

			// Registers this instance as the controller's current module.
			ModuleController.Module = this;

			ApplicationSession = applicationSession;

			if (_measurementLogic == null)
				_measurementLogic = new Measurement_Logic.MeasurementLogic();

			if (_measurementSetups == null)
				_measurementSetups = new MeasurementSetupList(this);

			// Restored setups need their link back to this module and the advanced-mode flag
			// applied again.
			foreach (MeasurementSetup setup in _measurementSetups.List)
			{
				setup.MeasurementLogic.Measurement = this;
				setup.MeasurementLogic.MeasurementSettings.IsAdvancedMode = IsAdvancedMode;

				// A setup with no instruments gets a combination holding only the pool's demo
				// network analyzer.
				if (setup.MeasurementLogic.Instruments == null)
				{
					var driverList = new DeviceDriver[] { ApplicationSession.DeviceDriverPool.GetDemoNetworkAnalyzer() };
					setup.MeasurementLogic.Instruments = new DevicesCombination(driverList);
				}
				else
				{
					// Restored instruments are re-initialized against the session's driver pool,
					// which is why ApplicationSession is assigned above before this loop.
					DevicesCombination instruments = setup.MeasurementLogic.Instruments;
					instruments.Init(ApplicationSession.DeviceDriverPool);
					setup.MeasurementLogic.Instruments = instruments;
				}
			}

			// The GUI is created only after the setups are ready, and then its saved state is
			// loaded.
			_moduleGui = new MeasurementGui(this);

			_moduleGui.LoadGUIState();

			// The single command's enabled state comes from CanExportHeightScanData.
			Commands = new List<RelayND>()
				{
					new RelayND("Export Height Scan Data...", ExportHeightScanData, CanExportHeightScanData)
				};
		}

		public override Dictionary<string, string> GetParameters()
		{
			var parameters = new Dictionary<string, string>();
            DeviceParameterRange<FrequencyRange> freq = MeasurementLogic.MeasurementSettings.FrequencyRange;
			// The key is the runtime type name of the range object and the value is its string
			// form, so the result holds exactly one entry.
			parameters.Add(freq.GetType().Name, freq.ToString());

			return parameters;
		}

		public override void SaveState()
		{
			_moduleGui.SaveGUIState();
		}

		protected override MeasurementInfo CreateMeasurementModuleInfo(string moduleName, int moduleBuild)
		{
			// Starts from the base info, drops the Device category and one Order parameter, then
			// adds four string entries with a null value to Aux. Equipment.
			MeasurementInfo info = (MeasurementInfo)base.CreateMeasurementModuleInfo(moduleName, moduleBuild);
			info.RemoveCategory("Device");
			info.GetCategoryData("Order").RemoveParameter("Art (LE-dB)");
			var list = info.GetCategoryData("Aux. Equipment");
			list.Add(new StringParameter("Transmit Cable", null, true));
			list.Add(new StringParameter("Receive Cable", null, true));
			list.Add(new StringParameter("Transmit Attenuator", null, true));
			list.Add(new StringParameter("Receive Attenuator", null, true));
			return info;
		}

		private bool CanExportHeightScanData(object param)
		{
			// Passes through the flag inherited from the base class.
			return ExportHeightScanDataCanExecute;
		}
	}
}
