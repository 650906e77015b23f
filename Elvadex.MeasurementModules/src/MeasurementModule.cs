/*
 * Abstract base for a measurement module that holds the state and behaviour shared by all concrete
 * modules: build and version numbers, licence checks that tell demo mode from advanced mode, the
 * module's GUI state, and a MeasurementInfo block of string parameters grouped into categories for
 * order, device, conditions and software. Subclasses supply the instruments, measurement data,
 * settings, GUI and the abstract lifecycle methods. This class builds the default MeasurementInfo
 * layout and merges old values into it in UpdateMeasurementInfo. Report, height-scan and factor
 * exports all ask for a path through SelectFile, which returns null on cancel, so each caller
 * stops quietly when no file is chosen. CreateTemplate depends on the subclass's SetLock and
 * ResetMeasurement, and ReleaseResources shuts down each driver in Instruments.
 */
using Elvadex.MeasurementLogic.Devices;
using Elvadex.MeasurementLogic.Parameters;
using Elvadex.MeasurementModules.Gui;
using Elvadex.MeasurementModules.Report;
using Elvadex.Common.Data;
using Elvadex.Common.IO;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Microsoft.Win32;
using Elvadex.MeasurementLogic.Data;
using Elvadex.Common.Gui;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Windows.Controls;
using System.Xml.Serialization;
using Elvadex.Common;
using CopyProtectorLib;
using Utils = Elvadex.MeasurementLogic.Data.Utils;

namespace Elvadex.MeasurementModules
{
    [Serializable]
    [DataContract]
    public abstract partial class MeasurementModule : IMeasurementModule
    {
        #region
        /// <summary>
        /// Application build number; CreateMeasurementModuleInfo writes it into the Software
        /// category as "b" followed by the number, so 412 becomes "b412".
        /// </summary>
        private int _applicationBuild;
        private int _chartViewIndex;
        private string _publicLicenseKey;
        /// <summary>
        /// IsAdvancedMode and IsDemoMode read this on every call rather than caching a result, so
        /// assigning a new licence through License changes the mode at once.
        /// </summary>
        private LicenseWrapper _license;
        /// <summary>
        /// Build of the module itself; CreateMeasurementModuleInfo combines it with Name to form
        /// the Software/Module entry.
        /// </summary>
        private int _moduleBuild;
        private int _buildCompatibility;
        private string _versionHash;
        private bool _isTemplate;
        private bool _isVersionIncompatible;
        private bool _isOlderVersion;
        /// <summary>
        /// Stays null until a subclass assigns it through the protected setter of Commands.
        /// </summary>
        private List<RelayCommand> _commands;
        private IApplicationSession _applicationSession;
        private bool _isImported;
        #endregion
        #region Fields

        [DataMember]
        protected string _description;

        private string _file;

        /// <summary>
        /// Replaced as a whole by UpdateMeasurementInfo, CreateTemplate and ShowMeasurementInfo
        /// rather than edited in place, so a reference to the old object held elsewhere no longer
        /// matches the module afterwards.
        /// </summary>
        [DataMember]
        private MeasurementInfo _measurementInfo;

        /// <summary>
        /// Has no public setter; only subclasses fill it, and InstanceName falls back to it when no
        /// file is set.
        /// </summary>
        [DataMember]
        protected string _name;

        [DataMember]
        private GuiState _uiState;
        #endregion
        #region Properties

        /// <summary>
        /// Concrete modules must provide these. The helpers below read Instruments and
        /// MeasurementData directly, so both must be available before those helpers run.
        /// </summary>
        public abstract DevicesCombination Instruments { get; set; }
        public abstract MeasurementData<XYDataSeries> MeasurementData { get; }
        public abstract object MeasurementSettings { get; set; }
        public abstract UserControl Gui { get; }
        /// <summary>
        /// Serialized with the module and used for the application entry in the Software category.
        /// </summary>
        [DataMember]
        public int ApplicationBuild
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get
            {
                return _applicationBuild;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
set
            {
                this._applicationBuild = value;
            }
        }
        /// <summary>
        /// Kept separately from UiState.ChartViewIndex; CreateTemplate resets both to 0.
        /// </summary>
        [DataMember]
        public int ChartViewIndex
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get
            {
                return _chartViewIndex;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
set
            {
                this._chartViewIndex = value;
            }
        }
        /// <summary>
        /// True only for a licence that is present and valid and has the advanced feature set; a
        /// null licence gives false. Advanced mode adds the "Art (LE-dB)" choice in
        /// CreateMeasurementModuleInfo.
        /// </summary>
        public bool IsAdvancedMode
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get
            {
                return License != null && License.Valid && License.FeatureSet == CopyProtectorLib.License.ADVANCED_FEATURESET;
            }
        }
        /// <summary>
        /// True for a missing licence or for the demo feature set. A present licence with any other
        /// feature set counts as not demo whether or not it is valid. Demo mode switches off the
        /// height-scan and factor exports through their CanExecute properties.
        /// </summary>
        public bool IsDemoMode
        {
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get
            {
                return License == null || License.FeatureSet == CopyProtectorLib.License.DEMO_FEATURESET;
            }
        }
        public string PublicLicenseKey
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get
            {
                return _publicLicenseKey;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
protected set
            {
                this._publicLicenseKey = value;
            }
        }
        public LicenseWrapper License
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get
            {
                return _license;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
set
            {
                this._license = value;
            }
        }
        // only module specific options should be here, 
        // global UI settings should be under MainWindow and retrieved via
        // ApplicationSession
        public GuiState UiState
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get
            {
                return this._uiState;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
protected set
            {
                this._uiState = value;
            }
        }
        /// <summary>
        /// Serialized; only subclasses can set it through the protected setter.
        /// </summary>
        [DataMember]
        public int ModuleBuild
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get
            {
                return _moduleBuild;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
protected set
            {
                this._moduleBuild = value;
            }
        }
        public int BuildCompatibility
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get
            {
                return _buildCompatibility;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
protected set
            {
                this._buildCompatibility = value;
            }
        }
        /// <summary>
        /// Serialized with the module together with the build numbers.
        /// </summary>
        [DataMember]
        public string VersionHash
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get
            {
                return _versionHash;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
set
            {
                this._versionHash = value;
            }
        }
        /// <summary>
        /// Set to true by CreateTemplate. Because it is serialized, a saved template is loaded
        /// again as a template.
        /// </summary>
        [DataMember]
        public bool IsTemplate
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get
            {
                return _isTemplate;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
set
            {
                this._isTemplate = value;
            }
        }
        public bool IsVersionIncompatible
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get
            {
                return _isVersionIncompatible;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
set
            {
                this._isVersionIncompatible = value;
            }
        }
        public bool IsOlderVersion
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get
            {
                return _isOlderVersion;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
set
            {
                this._isOlderVersion = value;
            }
        }

        public List<RelayCommand> Commands
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get
            {
                return _commands;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
protected set
            {
                this._commands = value;
            }
        }

        public IApplicationSession ApplicationSession
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get
            {
                return _applicationSession;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
protected set
            {
                this._applicationSession = value;
            }
        }

        public string Name
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get
            {
                return _name;
            }
        }

        public string Description
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get
            {
                return _description;
            }
        }

        /// <summary>
        /// Path of the module's file; InstanceName derives from it, and SelectFile uses it to
        /// propose a file name.
        /// </summary>
        public String File
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get
            {
                return _file;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
set
            {
                _file = value;
            }
        }

        public bool IsImported
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get
            {
                return this._isImported;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
set
            {
                this._isImported = value;
            }
        }

        /// <summary>
        /// Uses the file's base name when one is set, so File "Run7.dat" gives "Run7". A null or
        /// empty File gives _name.
        /// </summary>
        public String InstanceName
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get
            {
                if (!string.IsNullOrEmpty(File))
                    return Path.GetFileNameWithoutExtension(File);

                return _name;
            }
        }

        public MeasurementInfo MeasurementInfo
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get
            {
                return _measurementInfo;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
set
            {
                _measurementInfo = value;
            }
        }
        #endregion
        #region

        /// <summary>
        /// Keeps, in their original order, the positions for which the getter returns a non-null
        /// series, and returns an empty list when none match. The caller's getter decides which
        /// result counts, so one filter serves every kind of result.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
public List<MeasurementPositionData<XYDataSeries>> GetPositionsWithResults(
            Func<MeasurementPositionData<XYDataSeries>, XYDataSeries> resultDataGetter)
        {
            List<MeasurementPositionData<XYDataSeries>> list = new List<MeasurementPositionData<XYDataSeries>>();
            foreach (MeasurementPositionData<XYDataSeries> posData in MeasurementData.PositionsData)
            {
                if (resultDataGetter(posData) != null)
                {
                    list.Add(posData);
                }
            }

            return list;
        }

        /// <summary>
        /// No limits by default; modules that have them override this.
        /// </summary>
        public virtual List<FactorData> Limits
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get
            {
                return null;
            }
        }

        /// <summary>
        /// Rebuilds the info from the current layout and build numbers, then copies over the user's
        /// old values by matching category and parameter names. Categories and parameters missing
        /// from the new layout are dropped. In Software only Template is carried over, so the build
        /// strings stay current: an old "Foo b5" Module entry is discarded, and "Foo b7" from the
        /// fresh layout stays when ModuleBuild is 7.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
public void UpdateMeasurementInfo()
        {
            var mi = CreateMeasurementModuleInfo(Name, this.ModuleBuild);
            var orderCategoryData = MeasurementInfo;

            // With no previous info, the fresh layout is used unchanged.
            if (orderCategoryData != null)
            {
                foreach (var catKvp in MeasurementInfo)
                {
                    string catKey = catKvp.Name;
                    // A category the new layout lacks gives null and is skipped (GetCategoryData
                    // throws for it).
                    var newCategoryData = mi.GetIndexOf(catKey) >= 0 ? mi.GetCategoryData(catKey) : null;

                    if (newCategoryData != null)
                    {
                        foreach (IDeviceParameter infoKvp in catKvp)
                        {
                            // A parameter that the new category does not have gives a negative
                            // index and is skipped.
                            int newIndex = newCategoryData.GetIndexOf(infoKvp.Name);

                            if (newIndex >= 0 && !(catKey == "Software" && infoKvp.Name != "Template"))
                            {
                                newCategoryData[newIndex].ValueAsString = infoKvp.ValueAsString;
                            }
                        }
                    }
                }
            }

            // Assigned only after the merge, so the loop still reads the old info through
            // MeasurementInfo.
            _measurementInfo = mi;
        }


        /// <summary>
        /// Builds the default layout of five categories in this order: Order, Device, Aux.
        /// Equipment, Conditions and Software, each filled with string parameters. It is virtual so
        /// subclasses can change the entries. UpdateMeasurementInfo and CreateTemplate both call
        /// it, so this layout decides which old values survive a merge.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
protected virtual MeasurementInfo CreateMeasurementModuleInfo(string moduleName, int moduleBuild)
        {
            MeasurementInfo measurementInfo = new MeasurementInfo();

            MeasurementInfoCategoryData orderCategoryData = new MeasurementInfoCategoryData("Order");
            orderCategoryData.Add(new StringParameter("Order No", null, true) { AllowMultilineValue = true });
            orderCategoryData.Add(new StringParameter("Report No", null, true));

            // In advanced mode, Order gains "Art (LE-dB)", a choice list that starts with an empty
            // entry followed by every name in the KalibrierungsArt enum, with the empty entry as
            // the default.
            if (IsAdvancedMode)
            {
                var artList = new List<string>();
                artList.Add("");
                foreach (string art in System.Enum.GetNames(typeof(MeasurementProjectTypes.KalibrierungsArt)))
                {
                    artList.Add(art);
                }

                orderCategoryData.Add(new StringParameter("Art (LE-dB)", "", artList.ToArray()));
            }

            orderCategoryData.Add(new StringParameter("Customer Address", null, true) { AllowMultilineValue = true });
            orderCategoryData.Add(new StringParameter("Remark", null, true));
            measurementInfo.Add(orderCategoryData);

            MeasurementInfoCategoryData deviceCategoryData = new MeasurementInfoCategoryData("Device");
            deviceCategoryData.Add(new StringParameter("Model/Type", null, true));
            deviceCategoryData.Add(new StringParameter("Serial No", null, true));
            deviceCategoryData.Add(new StringParameter("Description", null, true));
            measurementInfo.Add(deviceCategoryData);

            MeasurementInfoCategoryData auxEquipmentCategoryData = new MeasurementInfoCategoryData("Aux. Equipment");
            auxEquipmentCategoryData.Add(new StringParameter("Remark", null, true) { AllowMultilineValue = true });
            measurementInfo.Add(auxEquipmentCategoryData);

            MeasurementInfoCategoryData conditionsCategoryData = new MeasurementInfoCategoryData("Conditions");
            conditionsCategoryData.Add(new StringParameter("Standard", null, false));
            conditionsCategoryData.Add(new StringParameter("Institute", Globals.CompanyName, true));
            // Reading the user's display name can throw. In that case the error is logged and
            // Engineer is added with an empty value, so the category has the same entries either
            // way.
            try
            {
                conditionsCategoryData.Add(new StringParameter("Engineer", dotNETUtils.SystemTools.GetUserDisplayName(), true));
            }
            catch (Exception ex)
            {
                Log.Error("Unable to set user name.", ex);
                conditionsCategoryData.Add(new StringParameter("Engineer", "", true));
            }
            // Takes the date when the info is built. After UpdateMeasurementInfo a merged info
            // keeps the old Date value, because the old value is copied over this one.
            conditionsCategoryData.Add(new StringParameter("Date", Format.FormatDate(DateTime.Now), true));
            conditionsCategoryData.Add(new StringParameter("Site", "", new string[] { "OATS", "QFS", "FAR", "SAC", "Laboratory", "TEM Cell", "Helmholtz Coil", "Other" }, true));
            conditionsCategoryData.Add(new StringParameter("Site Temperature", "20°C - 27°C", true));
            conditionsCategoryData.Add(new StringParameter("Site Humidity", "30% - 80%", true));
            conditionsCategoryData.Add(new StringParameter("Control Temperature", "20°C - 27°C", true));
            conditionsCategoryData.Add(new StringParameter("Control Humidity", "30% - 80%", true));
            measurementInfo.Add(conditionsCategoryData);

            MeasurementInfoCategoryData softwareCategoryData = new MeasurementInfoCategoryData("Software");
            // The build is written as "b" plus its number: ApplicationBuild 412 gives "b412", and
            // module "Foo" with build 7 gives "Foo b7". Template starts out null.
            softwareCategoryData.Add(new StringParameter(Globals.ApplicationName, "b" + ApplicationBuild, false));
            softwareCategoryData.Add(new StringParameter("Module", moduleName + " b" + moduleBuild, false));
            softwareCategoryData.Add(new StringParameter("Template", null, false));
            measurementInfo.Add(softwareCategoryData);

            return measurementInfo;

        }

        /// <summary>
        /// Writes the model into the Device category's Model/Type parameter when that parameter
        /// exists, and otherwise changes nothing. MeasurementInfo must be set before this is
        /// called.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
public virtual void SetDeviceUnderTestModel(string model)
        {
            IDeviceParameter param = null;

            object obj = MeasurementInfo.GetCategoryData("Device");
            if (obj != null)
                param = ((MeasurementInfoCategoryData)obj).GetParameter("Model/Type");

            if (param != null)
                param.ValueAsString = model;

        }

        /// <summary>
        /// No device by default; ExportFactorFile0 copies whatever this returns into the exported
        /// factor data.
        /// </summary>
        public virtual DeviceUnderTest DeviceUnderTest
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get
            {
                return null;
            }
        }

        /// <summary>
        /// Does nothing here; subclasses that support project types override it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
public virtual void SetProjectType(string typeName)
        {
        }

        /// <summary>
        /// Opens the info window modally over the main window, then reads the window's Data back
        /// into _measurementInfo whatever the dialog returned. ApplicationSession must be set,
        /// because the owner window comes from it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowMeasurementInfo()
        {
            MeasurementInfoWindow da = new MeasurementInfoWindow
            {
                Data = this._measurementInfo,
                Owner = ApplicationSession.MainWindow
            };
            da.ShowDialog();
            _measurementInfo = (MeasurementInfo)da.Data;
        }

        /// <summary>
        /// Turns the loaded module into a template, unlocking it first with force. With the default
        /// false, the settings and info are kept, trace data is stripped from the positions, and
        /// UiState is replaced by a copy so the template no longer shares it. With true, the
        /// measurement is cleared and the module starts from a fresh info layout and a new
        /// GuiState.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
public virtual void CreateTemplate(bool templateForNewMeasurement = false)
        {
            SetLock(false, true);
            if (!templateForNewMeasurement)
            {
                MeasurementData.RemoveTraceDataFromPositions();
                UiState = ObjectUtils.Clone(UiState);
            }
            else
            {
                ResetMeasurement();
                MeasurementInfo = CreateMeasurementModuleInfo(Name, ModuleBuild);
                UiState = new GuiState();
            }
            // Both indices are reset because UiState and the module each keep their own chart view
            // index.
            UiState.ChartViewIndex = 0;
            ChartViewIndex = 0;
            IsTemplate = true;
        }

        /// <summary>
        /// Asks for an .xlsx path, lets the subclass write the report, then opens the file through
        /// the shell. Cancelling the dialog does nothing. Exceptions from writing or opening are
        /// not caught here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
public virtual void CreateReport()
        {
            string file = this.SelectFile("xlsx");

            if (file != null)
            {
                WriteReportToExcelFile(file);
                string s = file;
                System.Diagnostics.Process.Start(s);
            }
        }
        /// <summary>
        /// Needs height-scan data in the measurement and a licence that is not demo.
        /// </summary>
        protected bool ExportHeightScanDataCanExecute
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get
            {
                return Utils.ContainsHeightScanData(MeasurementData) && !IsDemoMode;
            }
        }

        /// <summary>
        /// Any failure while selecting, writing or opening the file is shown to the user as an
        /// error instead of being thrown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
protected virtual void ExportHeightScanData(object o)
        {
            try
            {
                string file = this.SelectFile("xlsx");
                if (file == null)
                {
                    return;
                }
                new HeightScanDataExport(MeasurementData).WriteToFile(file);
                System.Diagnostics.Process.Start(file);
            }
            catch (Exception e)
            {
                ApplicationMessageHandler.ShowError("Unable to export height scan data", e);
            }
        }
        /// <summary>
        /// Needs position data and a licence that is not demo; it is virtual so modules can change
        /// the check.
        /// </summary>
        protected virtual bool ExportFactorFileCanExecute
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
get
            {
                return Utils.ContainsPositionsData(MeasurementData, false) && !IsDemoMode;
            }
        }

        /// <summary>
        /// By default a module cannot serve as a factor source. Subclasses that can override this
        /// and can delegate to ExportFactorFile0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
public virtual FactorData ExportFactorFile(object o, bool saveToFile)
        {
            throw new NotSupportedException(Name + " can't be used as factor data.");
        }
        /// <summary>
        /// Packs results into FactorData. If no series are passed, it takes the active trace
        /// results of the positions, converts them to frequency/log-magnitude series, and attaches
        /// InstanceName, the info as key-value pairs, and DeviceUnderTest. With saveToFile false
        /// nothing is written to disk. With saveToFile true, cancelling the .cff dialog returns
        /// null and nothing is saved.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
protected FactorData ExportFactorFile0(object o, bool saveToFile, ICollection<XYDataSeries> factorSeries = null)
        {
            if (factorSeries == null)
            {
                factorSeries = MeasurementData.GetPositionsActiveTracesResultsData(false);
            }

            FactorData result = FactorData.Create(FactorDataType.NA);
            result.Name = this.InstanceName;
            result.DataSeriesCollection = DataUtils.ToFrequencyLogMagnitudeSeriesCollection(factorSeries);
            result.DataInfo = this.MeasurementInfo.ToKeyValuePairList();
            result.Device = this.DeviceUnderTest;

            if (saveToFile)
            {
                string file = this.SelectFile("cff");

                if (file == null)
                    return null;

                result.SaveToFile(file);
            }
            return result;
        }

        /// <summary>
        /// Shows a save dialog for one extension. For "xlsx" the filter is "xlsx Files|*.xlsx". It
        /// starts in the folder proposed by the module pool when that folder is not null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
protected string SelectFile(string extension)
        {
            Microsoft.Win32.SaveFileDialog saveReportDialog;
            // select report path
            saveReportDialog = new Microsoft.Win32.SaveFileDialog();

            saveReportDialog.Filter = "" + extension + " Files|*." + extension + "";
            saveReportDialog.Title = "Save Report";
            string path = MeasurementModulePool.ProposeSavePath(this);

            if (path != null)
                saveReportDialog.InitialDirectory = path;

            // Reuses the module file's base name, so File "Run7.dat" with extension "xlsx"
            // proposes "Run7.xlsx".
            if (File != null)
                saveReportDialog.FileName = Path.GetFileNameWithoutExtension(File) + "." + extension;

            bool? result = saveReportDialog.ShowDialog();

            // ShowDialog returns a nullable bool. Only an explicit true with a non-empty name
            // counts as a choice, so cancelling or closing the dialog both give null.
            if (result == true && !string.IsNullOrEmpty(saveReportDialog.FileName))
                return saveReportDialog.FileName;

            return null;
        }

        /// <summary>
        /// Single-file open dialog that starts in the same proposed folder. fileFilter uses the
        /// "label|pattern" form, and the result is null on cancel or on an empty name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
protected string SelectFileToOpen(string title = "Open File", string fileFilter = "Text File|*.txt")
        {
            Microsoft.Win32.OpenFileDialog saveReportDialog;
            // select report path
            saveReportDialog = new Microsoft.Win32.OpenFileDialog();
            saveReportDialog.Filter = fileFilter;
            saveReportDialog.Title = title;
            saveReportDialog.Multiselect = false;
            string path = MeasurementModulePool.ProposeSavePath(this);

            if (path != null)
                saveReportDialog.InitialDirectory = path;

            bool? result = saveReportDialog.ShowDialog();

            if (result == true && !string.IsNullOrEmpty(saveReportDialog.FileName))
                return saveReportDialog.FileName;

            return null;
        }
        /// <summary>
        /// Folder browser preset to the folder proposed by the module pool; returns null unless the
        /// user confirms a non-empty path.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
protected string SelectDirectory(string title = "Select Directory")
        {
            System.Windows.Forms.FolderBrowserDialog select;
            select = new System.Windows.Forms.FolderBrowserDialog();
            select.Description = title;
            select.SelectedPath = MeasurementModulePool.ProposeSavePath(this);

            if (select.ShowDialog() == System.Windows.Forms.DialogResult.OK && !string.IsNullOrEmpty(select.SelectedPath))
                return select.SelectedPath;

            return null;
        }

        /// <summary>
        /// Expresses the frequency in the unit chosen in UiState.FrequencyUnit and narrows the
        /// decimal value to double; UiState must not be null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
public double GetFrequencyInGlobalUnit(FrequencyMagnitude freq)
        {
            return (double)((DecimalMagnitude<FrequencyUnit>)freq).GetValue(UiState.FrequencyUnit).Value;
        }
        /// <summary>
        /// Wraps the value and unit in a FrequencyMagnitude first, then converts it to the UiState
        /// unit in the same way.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
public double GetFrequencyInGlobalUnit(decimal freq, FrequencyUnit unit)
        {
            return (double)((DecimalMagnitude<FrequencyUnit>)new FrequencyMagnitude(freq, unit)).GetValue(UiState.FrequencyUnit).Value;
        }

        /// <summary>
        /// Calls Deinit on each driver in Instruments. An exception from one driver is discarded,
        /// so the remaining drivers are still shut down.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
public void ReleaseResources()
        {
            foreach (DeviceDriver driver in this.Instruments.DeviceDrivers)
            {
                try
                {
                    driver.Deinit();
                }
                catch
                { }
            }
        }

        #endregion

        #region Methods
        #region Public Methods

        public abstract void SaveState();

        /// <summary>
        /// ApplicationSession has a protected setter, so the subclass stores the session itself;
        /// ShowMeasurementInfo needs it to be set.
        /// </summary>
        public abstract void Init(IApplicationSession applicationSession);

        public abstract void SaveLayout(string file);

        public abstract void LoadLayout(string file);

        public abstract void UpdateUI();

        #endregion

        #region Protected Methods

        /// <summary>
        /// CreateReport calls this with the chosen path and then opens the file it wrote.
        /// </summary>
        protected abstract void WriteReportToExcelFile(string file);

        /// <summary>
        /// CreateTemplate calls this with enabled false and force true before it changes the data.
        /// </summary>
        public abstract void SetLock(bool enabled, bool force = false);

        public abstract void RecalculateResults();

        /// <summary>
        /// CreateTemplate calls this for a template meant for a new measurement, before it builds a
        /// fresh info layout.
        /// </summary>
        public abstract void ResetMeasurement();

        public abstract Dictionary<string, string> GetParameters();

        #endregion

        #region Internal Methods

        /// <summary>
        /// Only subclasses can create instances. The constructor sets nothing, so each field keeps
        /// its default until a subclass or deserialization fills it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
protected MeasurementModule()
        {
        }
        #endregion

        #endregion
    }
}
