using System;
using System.Reflection;
using System.Windows;
using Xceed.Wpf.AvalonDock.Themes;
using Elvadex.Common;
using Elvadex.Common.Errors;
using Elvadex.Common.Gui;

namespace Elvadex.MeasurementModules.NSA_SAC.Gui
  {
  /// <summary>
  /// Interaction logic for MeasurementGUI.xaml
  /// </summary>
  public partial class MeasurementGui
    {
    /// <summary>
    /// Implementation of the measurement module.
    /// </summary>
    private readonly NSA_SACImpl _module;

    /// <summary>
    /// Initializes a new instance of the measurement module's Gui.
    /// </summary>
    /// <param name="module">Instance of the measurement module implementation.</param>
    public MeasurementGui(NSA_SACImpl module)
      {
      // Must run first, because the named controls used below only exist after it.
      InitializeComponent();

      // create the TraceView panel
      new TraceView(this, 0, 0, null);

      // The theme is applied to the docking panels only.
      _panels.Theme = new ExpressionLightTheme();

      _module = module;

      var applicationVersion = $" {Assembly.GetExecutingAssembly().GetName().Version.ToString(3)}";

      textBlockVersion.Text = Convert.ToString(applicationVersion);

      _panels.DataContext = module;

      // Developer tools get the settings bound at construction. Otherwise the binding is first set
      // by UpdateUI.
      if (ModuleController.ModuleSettings.ShowDeveloperTools)
        {
        DataContext = _module.MeasurementLogic.MeasurementSettings;
        }
      }


    /// <summary>
    /// Stores the current UI state within the module's <see cref="MeasurementLogic.MeasurementSettings"/>.
    /// </summary>
    public void SaveGUIState()
      {
      // Assigns the module's current UiState to the settings, so it is saved with them.
      _module.MeasurementLogic.MeasurementSettings.UiState = _module.UiState;
      }

    /// <summary>
    /// Loads the UI state from the modules <see cref="MeasurementLogic.MeasurementSettings"/>.
    /// </summary>
    public void LoadGUIState()
      {
      // load UI state
      _module.UiState = _module.MeasurementLogic.MeasurementSettings.UiState;
      }

    /// <summary>
    /// Removes the plot selection from the plot panel.
    /// </summary>
    public void RemovePlotSelection()
      {
      _traceView.RemovePlotSelection();
      }


    /// <summary>
    /// Updates the grid control.
    /// </summary>
    private void UpdateVerticalGrid()
      {
      _traceView.UpdateVerticalGrid();
      }


    /// <summary>
    /// Updates the whole UI.
    /// </summary>
    public void UpdateUI()
      {
      // verify if texbox font size is too small
      VerifyTextBoxFontSize();

      // The bindings are rebound on every update so they follow a replaced settings object.
      DataContext = _module.MeasurementLogic.MeasurementSettings;

      _leftPanel.DataContext = _module.MeasurementLogic.MeasurementSettings;

      // The first row is fixed at 30. The next two size to their content, and the 30 in them is
      // ignored for Auto.
      _leftPanelGrid.RowDefinitions[0].Height = new GridLength(30);
      _leftPanelGrid.RowDefinitions[1].Height = new GridLength(30, GridUnitType.Auto);
      _leftPanelGrid.RowDefinitions[2].Height = new GridLength(30, GridUnitType.Auto);

      UpdateDevicePanel();
      UpdateTransducersGui();

      _traceView.UpdateUI();

      // The warning shows while no height-scan trace exists.
      if (_module.MeasurementData.HeightScanData.TraceData.Count == 0)
        labelHeightScanWarning.Visibility = Visibility.Visible;
      else
        labelHeightScanWarning.Visibility = Visibility.Hidden;

      ///////////////////////////////////////////////
      UpdateResultsPanel();
      UpdatePositionPanel();
      ///////////////////////////////////////////////

      // if we have a limit we show a warning inside the results, otherwise
      // we tell the user about the missing limit.
      resultsPanel.ShowLimitMessage = _module.MeasurementLogic.MeasurementSettings.Limits != null;
      positionPanel.ShowLimitMessage = resultsPanel.ShowLimitMessage;
      }


    /// <summary>
    /// Updates the module's user interface.
    /// </summary>
    public void OnResultsCalculated()
      {
      if (_module.MeasurementData.HeightScanData.TraceData.Count == 0)
        labelHeightScanWarning.Visibility = Visibility.Visible;
      else
        labelHeightScanWarning.Visibility = Visibility.Hidden;

      UpdateResultsView();
      UpdatePositionView();
      
      _traceView.UpdateCharts();
      }


    /// <summary>
    /// Verifes font sizes and if they are too small, increases them.
    /// </summary>
    private void VerifyTextBoxFontSize()
      {
      // overlay
      const int minFontSizeOverlayTextBox = 14;
      // Only raises the font size; larger sizes are left unchanged.
      if (overlayTxt.FontSize < minFontSizeOverlayTextBox)
        overlayTxt.FontSize = minFontSizeOverlayTextBox;
      }
    }
  }
