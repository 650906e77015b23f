/*
 * Static helpers that build WPF settings UI for factor data lists and bundles, power meter
 * sensors, field probes, cell configurations and device selection, and host that UI in
 * SettingsPanelWindow dialogs. The Create* methods return an EntryOpenControl or a list of
 * elements, and the window methods find the owning Window by walking up from a clicked shape with
 * GetTopParent, then add those elements to the window's Controls panel. Event handlers subscribed
 * inside these methods are closures over the displays, labels and editing handlers they refresh,
 * so no state is held in the class. The TEM, GTEM and DC window methods call ShowDialog
 * themselves; every other window method returns the window unshown.
 */
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Gui.Charting;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Devices;
using Elvadex.MeasurementLogic.Parameters;
using Elvadex.MeasurementLogic.Settings;
using Elvadex.MeasurementModules.Gui.Settings;
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;


namespace Elvadex.MeasurementModules.Gui
{
        public class Tools
        {
                /// <summary>
                /// Computes a point just below the element. The window's Left/Top is mapped through
                /// the element-to-window transform. Example with a plain translation: window at
                /// (100, 50), element offset (20, 40) inside it, Height 25 gives p = (120, 90) and
                /// a result of (120, 115). If Height was never set, WPF reports NaN and the Y
                /// result is NaN too.
                /// </summary>
                public static Point GetDialogOpenPosition(Window ancestor, FrameworkElement rect)
                {
                        Point p = new Point();
                        double y;

                        // Only needed when no window is passed. GetTopParent either returns a
                        // non-null Window or throws, so the body runs at most once. The search
                        // starts at the element's logical Parent, so an element with no parent
                        // throws here.
                        while (ancestor == null)
                        {
                                ancestor = (Window)GetTopParent(rect.Parent as FrameworkElement);
                        }
                        {
                                // TransformToAncestor throws if the element is not a descendant of
                                // the window.
                                p = rect.TransformToAncestor(ancestor)
                                    .Transform(new Point(ancestor.Left, ancestor.Top));
                        }
                        y = p.Y + rect.Height;
                        return new Point(p.X, y);
                }

                /// <summary>
                /// Walks the logical Parent chain to its root and returns it as a Window. A parent
                /// that is not a FrameworkElement, or a root that is not a Window (for example an
                /// element not yet placed in a window), makes a cast throw. A null control throws
                /// on the first Parent access.
                /// </summary>
                public static Window GetTopParent(FrameworkElement control)
                {
                        while (control.Parent != null)
                        {
                                control = (FrameworkElement)control.Parent;
                        }

                        return (Window)control;
                }

                /// <summary>
                /// Same calculation as the FrameworkElement overload, chosen by overload resolution
                /// when the caller holds a Path.
                /// </summary>
                public static Point GetDialogOpenPosition(Window ancestor, Path rect)
                {
                        Point p = new Point();
                        double y;

                        while (ancestor == null)
                        {
                                ancestor = (Window)GetTopParent(rect.Parent as FrameworkElement);
                        }
                        {
                                p = rect.TransformToAncestor(ancestor).
                                    Transform(new Point(ancestor.Left, ancestor.Top));
                        }
                        y = p.Y + rect.Height;
                        return new Point(p.X, y);
                }

                /// <summary>
                /// Builds a list control with one editable entry per FactorData. All entries share
                /// the same list, entry name and start directory. When name is null, both the title
                /// and the entry name fall back to "Factor File". An empty list yields a control
                /// with no entries, but its factory can still add new ones.
                /// </summary>
                public static EntryOpenControl CreateAntennaFactorControl(List<FactorData> factorDataList, string name, bool locked,
                    DataChangedHandler<EntryActionHandler> editingFinishedHandler = null, string initialDirectory = null)
                {
                        string entryName = name == null ? "Factor File" : name;
                        EntryOpenControl ctrl = new EntryOpenControl();
                        ctrl.Title = entryName;

                        foreach (FactorData factorData in factorDataList)
                        {
                                ctrl.AddControl(new ModuleController.FactorDataEditingHandler(entryName, factorData, factorDataList, initialDirectory));
                        }
                        // The factory is what the control uses to create handlers for entries
                        // added later. It gets the same entry name, list and directory so new
                        // entries behave like the initial ones.
                        ctrl.ActionHandlerFactory = new ModuleController.FactorDataEditingHandlerFactory(entryName, factorDataList, initialDirectory);

                        // Locking only hides the context menu; the entries stay editable through
                        // their handlers.
                        ctrl.ContextMenuEnabled = !locked;

                        if (editingFinishedHandler != null)
                        {
                                // Optional hook so the caller learns when any entry finishes
                                // editing.
                                ctrl.EntryEditingFinished += editingFinishedHandler;
                        }
                        return ctrl;
                }

                /// <summary>
                /// Like CreateAntennaFactorControl, but the entry name is always "Factor File"
                /// whatever name is, and no start directory is passed.
                /// </summary>
                public static EntryOpenControl CreateLossFactorControl(List<FactorData> factorDataList, string name, bool locked)
                {
                        EntryOpenControl ctrl = new EntryOpenControl();
                        ctrl.Title = name == null ? "" : name;
                        string entryName = "Factor File";

                        foreach (FactorData factorData in factorDataList)
                        {
                                ctrl.AddControl(new ModuleController.FactorDataEditingHandler(entryName, factorData, factorDataList));
                        }

                        ctrl.ActionHandlerFactory = new ModuleController.FactorDataEditingHandlerFactory(entryName, factorDataList);

                        ctrl.ContextMenuEnabled = !locked;
                        // With a null name the concatenation treats it as empty, so the tooltip
                        // begins with " of signal...".
                        ctrl.TitleLabelControl.ToolTip = name + " of signal cables/attenuators, see schema for details.";
                        return ctrl;
                }

                /// <summary>
                /// Generic XYDataSeries variant of CreateLossFactorControl. The factory is seeded
                /// with factorDataList[0], so the list must hold at least one entry or indexing
                /// throws.
                /// </summary>
                public static EntryOpenControl CreateFactorControl(List<FactorDataGeneric<XYDataSeries>> factorDataList, string name, bool locked)
                {
                        EntryOpenControl ctrl = new EntryOpenControl();
                        ctrl.Title = name == null ? "" : name;
                        string entryName = "Factor File";

                        foreach (FactorDataGeneric<XYDataSeries> factorData in factorDataList)
                        {
                                ctrl.AddControl(new ModuleController.FactorDataGenericEditingHandler(entryName, factorData, factorDataList));
                        }

                        ctrl.ActionHandlerFactory = new ModuleController.FactorDataGenericEditingHandlerFactory(factorDataList[0], factorDataList);

                        ctrl.ContextMenuEnabled = !locked;
                        ctrl.TitleLabelControl.ToolTip = name + " of signal cables/attenuators, see schema for details.";
                        return ctrl;
                }


                /// <summary>
                /// Creates one control per bundle, each editing only the bundle's first entry while
                /// passing the whole bundle as the shared list. Each bundle must therefore contain
                /// at least one entry. The context menu is disabled, so entries cannot be added or
                /// removed through it.
                /// </summary>
                public static List<UIElement> CreateSingleFactorControl(params FactorDataBundle[] factorBundleList)
                {
                        List<UIElement> uiList = new List<UIElement>();
                        foreach (FactorDataBundle factorBundle in factorBundleList)
                        {
                                EntryOpenControl ctrl = new EntryOpenControl();
                                string name = factorBundle.Name;
                                ctrl.Title = name;
                                ctrl.AddControl(new ModuleController.FactorDataEditingHandler(name, factorBundle[0], factorBundle));
                                ctrl.ContextMenuEnabled = false;
                                uiList.Add(ctrl);
                        }
                        return uiList;
                }

                /// <summary>
                /// Each FactorData gets its own one-element list. Edits made through one control
                /// never touch a list another control holds.
                /// </summary>
                public static List<UIElement> CreateSingleFactorControl(params FactorData[] factorDataList)
                {
                        List<UIElement> uiList = new List<UIElement>();
                        foreach (FactorData factorData in factorDataList)
                        {
                                EntryOpenControl ctrl = new EntryOpenControl();
                                string name = factorData.Name;
                                ctrl.Title = name;
                                ctrl.AddControl(new ModuleController.FactorDataEditingHandler(name, factorData, new List<FactorData>() { factorData }));
                                ctrl.ContextMenuEnabled = false;
                                uiList.Add(ctrl);
                        }
                        return uiList;
                }

                /// <summary>
                /// Edits a single FactorData read from an accessor. When editing finishes, the
                /// handler's current FactorData is written back through the accessor, so the owner
                /// sees the result even if the handler now holds a different object. The closure
                /// captures this specific handler instance.
                /// </summary>
                public static UIElement CreateSingleFactorControl(FactorDataAccessor factorDataAccessor)
                {
                        FactorData factorData = factorDataAccessor.FactorData;
                        EntryOpenControl ctrl = new EntryOpenControl();
                        string name = factorData.Name;
                        ModuleController.FactorDataEditingHandler editingHandler = new ModuleController.FactorDataEditingHandler(name, factorData, new List<FactorData>() { factorData });
                        ctrl.Title = name;
                        ctrl.AddControl(editingHandler);
                        ctrl.EntryEditingFinished += delegate (EntryActionHandler value)
                        {
                                factorDataAccessor.FactorData = editingHandler.FactorData;
                        };
                        ctrl.ContextMenuEnabled = false;
                        return ctrl;
                }
                /// <summary>
                /// Generic XYDataSeries counterpart of the accessor overload above, with the same
                /// write-back on EditingFinished.
                /// </summary>
                public static UIElement CreateSingleFactorControl(FactorDataGenericAccessor<XYDataSeries> factorDataAccessor)
                {
                        FactorDataGeneric<XYDataSeries> factorData = factorDataAccessor.FactorData;
                        EntryOpenControl ctrl = new EntryOpenControl();
                        string name = factorData.Name;
                        ModuleController.FactorDataGenericEditingHandler editingHandler = new ModuleController.FactorDataGenericEditingHandler(name, factorData, new List<FactorDataGeneric<XYDataSeries>>() { factorData });
                        ctrl.Title = name;
                        ctrl.AddControl(editingHandler);
                        ctrl.EntryEditingFinished += delegate (EntryActionHandler value)
                        {
                                factorDataAccessor.FactorData = editingHandler.FactorData;
                        };
                        ctrl.ContextMenuEnabled = false;
                        return ctrl;
                }

                /// <summary>
                /// Like the bundle overload of CreateSingleFactorControl, but every entry of each
                /// bundle is listed, and the caller decides whether the context menu is available.
                /// </summary>
                public static List<UIElement> CreateMultiFactorControl(bool contextMenuEnabled, params FactorDataBundle[] factorBundleList)
                {
                        List<UIElement> uiList = new List<UIElement>();
                        foreach (FactorDataBundle factorBundle in factorBundleList)
                        {
                                EntryOpenControl ctrl = new EntryOpenControl();
                                string name = factorBundle.Name;
                                ctrl.Title = name;
                                foreach (FactorData factorData in factorBundle)
                                {
                                        ctrl.AddControl(new ModuleController.FactorDataEditingHandler(name, factorData, factorBundle));
                                }
                                ctrl.ContextMenuEnabled = contextMenuEnabled;
                                uiList.Add(ctrl);
                        }
                        return uiList;
                }

                /// <summary>
                /// Returns an empty list for a null driver. Each sensor parameter missing from
                /// DeviceParameters (a null result) is skipped.
                /// </summary>
                public static List<UIElement> CreateSensorsControl(PowerMeterDriver powerMeter)
                {
                        List<UIElement> uiList = new List<UIElement>();
                        if (powerMeter != null)
                        {
                                StringParameter sensor1 = powerMeter.DeviceParameters.Get<StringParameter>("Sensor1");
                                StringParameter sensor2 = powerMeter.DeviceParameters.Get<StringParameter>("Sensor2"); ;
                                if (sensor1 != null)
                                {
                                        // The "Sensors" title is added only with Sensor1. If
                                        // Sensor1 is absent but Sensor2 exists, the Sensor2 combo
                                        // box appears without a title.
                                        uiList.Add(new SettingControlTitle("Sensors"));
                                        uiList.Add(new SettingControlComboBox(sensor1));
                                }
                                if (sensor2 != null)
                                {
                                        uiList.Add(new SettingControlComboBox(sensor2));
                                }
                        }
                        return uiList;
                }

                /// <summary>
                /// Returns an empty list for a null driver. Factor controls are appended only when
                /// both a driver and factorData are given, and they always come after the probe
                /// sensor control.
                /// </summary>
                public static List<UIElement> CreateFieldProbeDriverControl(FieldProbeDriver driver, FactorDataGenericBundle factorData = null)
                {
                        List<UIElement> uiList = new List<UIElement>();
                        if (driver != null)
                        {
                                FieldProbeSpecsValueParameter probeSpecsParam = driver.DeviceParameters.Get<FieldProbeSpecsValueParameter>("Probe");
                                if (probeSpecsParam != null)
                                {
                                        FieldProbeSensorControl specsCntrl = new FieldProbeSensorControl();
                                        specsCntrl.SensorParameter = probeSpecsParam;
                                        uiList.Add(specsCntrl);
                                }
                                if (factorData != null)
                                {
                                        uiList.AddRange(CreateFactorDataControls(factorData));
                                }
                        }
                        return uiList;
                }

                /// <summary>
                /// Builds, but does not open, a window with a summary over the bundle above its
                /// factor-file list. The caller must call Show or ShowDialog and owns the result.
                /// </summary>
                public static SettingsPanelWindow ShowFactorDataBundleControlWindow(FrameworkElement rect, FactorDataBundle factorDataBundle, bool locked)
                {
                        // The window's owner is the top-level window containing rect, so the
                        // dialog centers on it.
                        Window top = (Window)GetTopParent(rect);

                        FactorDataSummaryControl factorSummary = new FactorDataSummaryControl(factorDataBundle);

                        // Reuses the loss-factor list, so the entry name is "Factor File" and the
                        // tooltip reads "Factor Files of signal cables/attenuators...".
                        EntryOpenControl factorDataCntrl = CreateLossFactorControl(factorDataBundle, "Factor Files", locked);

                        // The summary is recomputed on every change that can alter the bundle's
                        // content or order: edit, add, remove and both moves. Dropping one of
                        // these leaves the summary stale after that action.
                        factorDataCntrl.EntryEditingFinished += delegate (EntryActionHandler value) { factorSummary.Refresh(); };
                        factorDataCntrl.EntryAdded += delegate (EntryActionHandler value) { factorSummary.Refresh(); };
                        factorDataCntrl.EntryRemoved += delegate (EntryActionHandler value) { factorSummary.Refresh(); };
                        factorDataCntrl.EntryMovedUp += delegate (EntryActionHandler value) { factorSummary.Refresh(); };
                        factorDataCntrl.EntryMovedDown += delegate (EntryActionHandler value) { factorSummary.Refresh(); };
                        // Keeps the list usable when SizeToContent shrinks the window to its
                        // content height.
                        factorDataCntrl.MinHeight = 100;

                        SettingsPanelWindow panelWindow = new SettingsPanelWindow();
                        panelWindow.Title = factorDataBundle.Name;
                        panelWindow.Controls.Children.Add(factorSummary);
                        panelWindow.Controls.Children.Add(factorDataCntrl);
                        panelWindow.SizeToContent = SizeToContent.Height;
                        panelWindow.Owner = top;
                        panelWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                        return panelWindow;
                }

                /// <summary>
                /// Builds, but does not open, a window holding the read-only controls from
                /// CreateFactorDataControls. It is placed manually below rect instead of centered.
                /// Unlike the other window builders, it does not set SizeToContent.
                /// </summary>
                public static SettingsPanelWindow ShowFactorDataControlWindow(string title, FrameworkElement rect, FactorDataBundle factorData)
                {
                        Window top = (Window)GetTopParent(rect);

                        List<UIElement> uiList = CreateFactorDataControls(factorData);

                        SettingsPanelWindow panelWindow = new SettingsPanelWindow();
                        panelWindow.Title = title;
                        foreach (UIElement ui in uiList)
                        {
                                panelWindow.Controls.Children.Add(ui);
                        }
                        panelWindow.Owner = top;
                        panelWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                        // Example: a point of (120, 115) from GetDialogOpenPosition puts the
                        // window's top-left at (120, 145), 30 units lower.
                        Point p = GetDialogOpenPosition(top, rect);
                        panelWindow.Left = p.X;
                        panelWindow.Top = p.Y + 30;

                        return panelWindow;
                }
                /// <summary>
                /// Builds read-only controls for a bundle whose first entry determines which device
                /// displays appear. The bundle must have at least one entry. Output order is Max
                /// Power, then Ref. Field Strength (either, both or neither, depending on what the
                /// device implements), then the factor-file list.
                /// </summary>
                public static List<UIElement> CreateFactorDataControls(FactorDataBundle factorData)
                {
                        List<UIElement> uiList = new List<UIElement>();

                        // A display is created only when the device supports the value. The later
                        // null checks are how the rest of the method tells whether that value
                        // applies.
                        ValueDisplay maxPowerDisplay = !(factorData[0].Device is IMaxPowerLimited) ? null : new ValueDisplay();
                        if (maxPowerDisplay != null)
                        {
                                maxPowerDisplay.Label = "Max Power";
                                maxPowerDisplay.Value = ((IMaxPowerLimited)factorData[0].Device).MaxPower.ValueAsString;
                        };

                        ValueDisplay refFieldStrengthDisplay = !(factorData[0].Device is FieldProbe) ? null : new ValueDisplay();
                        if (refFieldStrengthDisplay != null)
                        {
                                refFieldStrengthDisplay.Label = "Ref. Field Strength";
                                refFieldStrengthDisplay.Value = ((FieldProbe)factorData[0].Device).ReferenceFieldStrength.ValueAsString;
                        };
                        // Passing locked = true disables the context menu, so only EditingFinished
                        // is wired to refresh the displays.
                        EntryOpenControl factorDataCntrl = CreateLossFactorControl(factorData, "Factor File", true);
                        // Editing a factor file can change the device's limits, so both values are
                        // re-read from factorData[0].Device after each edit rather than kept from
                        // the first read.
                        factorDataCntrl.EntryEditingFinished += delegate (EntryActionHandler value)
                        {
                                if (maxPowerDisplay != null)
                                {
                                        maxPowerDisplay.Value = ((IMaxPowerLimited)factorData[0].Device).MaxPower.ValueAsString;
                                }
                                if (refFieldStrengthDisplay != null)
                                {
                                        refFieldStrengthDisplay.Value = ((FieldProbe)factorData[0].Device).ReferenceFieldStrength.ValueAsString;
                                }
                        };
                        factorDataCntrl.MinHeight = 100;

                        if (maxPowerDisplay != null)
                        {
                                uiList.Add(maxPowerDisplay);
                        }

                        if (refFieldStrengthDisplay != null)
                        {
                                uiList.Add(refFieldStrengthDisplay);
                        }
                        uiList.Add(factorDataCntrl);
                        return uiList;
                }

                /// <summary>
                /// Same layout and refresh logic as the FactorDataBundle overload, but the list
                /// comes from CreateFactorControl. Its factory also indexes [0], so an empty bundle
                /// fails in both places.
                /// </summary>
                public static List<UIElement> CreateFactorDataControls(FactorDataGenericBundle factorData)
                {
                        List<UIElement> uiList = new List<UIElement>();

                        ValueDisplay maxPowerDisplay = !(factorData[0].Device is IMaxPowerLimited) ? null : new ValueDisplay();
                        if (maxPowerDisplay != null)
                        {
                                maxPowerDisplay.Label = "Max Power";
                                maxPowerDisplay.Value = ((IMaxPowerLimited)factorData[0].Device).MaxPower.ValueAsString;
                        };

                        ValueDisplay refFieldStrengthDisplay = !(factorData[0].Device is FieldProbe) ? null : new ValueDisplay();
                        if (refFieldStrengthDisplay != null)
                        {
                                refFieldStrengthDisplay.Label = "Ref. Field Strength";
                                refFieldStrengthDisplay.Value = ((FieldProbe)factorData[0].Device).ReferenceFieldStrength.ValueAsString;
                        };
                        EntryOpenControl factorDataCntrl = CreateFactorControl(factorData, "Factor File", true);
                        factorDataCntrl.EntryEditingFinished += delegate (EntryActionHandler value)
                        {
                                if (maxPowerDisplay != null)
                                {
                                        maxPowerDisplay.Value = ((IMaxPowerLimited)factorData[0].Device).MaxPower.ValueAsString;
                                }
                                if (refFieldStrengthDisplay != null)
                                {
                                        refFieldStrengthDisplay.Value = ((FieldProbe)factorData[0].Device).ReferenceFieldStrength.ValueAsString;
                                }
                        };
                        factorDataCntrl.MinHeight = 100;

                        if (maxPowerDisplay != null)
                        {
                                uiList.Add(maxPowerDisplay);
                        }

                        if (refFieldStrengthDisplay != null)
                        {
                                uiList.Add(refFieldStrengthDisplay);
                        }
                        uiList.Add(factorDataCntrl);
                        return uiList;
                }

                /// <summary>
                /// Opens the TEM cell configuration modally and returns the control only after the
                /// window closes, so the caller reads the edited configuration from it. rect serves
                /// only to find the owner window.
                /// </summary>
                public static TEMCellControl ShowTEMCellControlWindow(Path rect, TEMCellConfig cellConfig, bool locked)
                {
                        Window top = (Window)GetTopParent(rect);

                        SettingsPanelWindow panelWindow = new SettingsPanelWindow();
                        panelWindow.Title = "TEM Cell Configuration";
                        TEMCellControl cellCtrl = new TEMCellControl() { TemCellConfig = cellConfig };

                        panelWindow.Controls.Children.Add(cellCtrl);
                        panelWindow.SizeToContent = SizeToContent.Height;
                        panelWindow.Owner = top;
                        panelWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                        // Blocks until the user closes the dialog.
                        panelWindow.ShowDialog();
                        return cellCtrl;
                }

                /// <summary>
                /// GTEM counterpart of ShowTEMCellControlWindow: modal, and it returns the control
                /// after the window closes.
                /// </summary>
                public static GTEMCellControl ShowGTEMCellControlWindow(Path rect, GTEMCellConfig cellConfig, bool locked)
                {
                        Window top = (Window)GetTopParent(rect);

                        SettingsPanelWindow panelWindow = new SettingsPanelWindow();
                        panelWindow.Title = "GTEM Cell Configuration";
                        GTEMCellControl cellCtrl = new GTEMCellControl() { CellConfig = cellConfig };

                        panelWindow.Controls.Children.Add(cellCtrl);
                        panelWindow.SizeToContent = SizeToContent.Height;
                        panelWindow.Owner = top;
                        panelWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                        panelWindow.ShowDialog();
                        return cellCtrl;
                }

                /// <summary>
                /// Opens a modal window for the bundle, showing a max-power label, the min..max
                /// ranges of the first entry's first two data series, and the factor-file list. The
                /// labels are recomputed after every list change. The first entry must have at
                /// least two series in DataSeriesCollection.
                /// </summary>
                public static SettingsPanelWindow ShowDCControlWindow(Rectangle rect, FactorDataBundle dcFactorData)
                {
                        Window top = (Window)GetTopParent(rect);
                        FactorDataBundle factorDataBundle = dcFactorData;

                        Label MaxPowerLabel = new Label();
                        Label FactorRangeLabelFwd = new Label();
                        Label FactorRangeLabelThru = new Label();
                        // Used only as a callback. Its argument is ignored and its true result is
                        // not read.
                        Predicate<object> labelUpdate = delegate (object o)
                        {
                                FrequencyLogMagnitudeSeries factorSeries = null, referenceSeries = null;
                                // Shows the smallest amplitude of the series GetMaxPowerLimit
                                // returns, converted with toW and rounded to 6 decimals. Example:
                                // 0.00012345678 W becomes "Max Power: 0.000123 W". A null or empty
                                // series shows "-".
                                referenceSeries = factorDataBundle.GetMaxPowerLimit(double.MaxValue, true);
                                MaxPowerLabel.Content = "Max Power: " + (referenceSeries == null || referenceSeries.Count == 0 ? "-" : Math.Round(referenceSeries.GetMinAmplitude().toW(), 6).ToString() + " W");
                                factorSeries = factorDataBundle[0].DataSeriesCollection[0];
                                // Shows "<series name>: <min> .. <max>" from the series' own
                                // formatted values, or "-" after the name when the series is
                                // empty.
                                FactorRangeLabelFwd.Content = factorSeries.Name + ": " + (factorSeries == null || factorSeries.Count == 0 ? "-" : factorSeries.GetMinAmplitude().ValueAsString + " .. " + factorSeries.GetMaxAmplitude().ValueAsString);
                                factorSeries = factorDataBundle[0].DataSeriesCollection[1];
                                FactorRangeLabelThru.Content = factorSeries.Name + ": " + (factorSeries == null || factorSeries.Count == 0 ? "-" : factorSeries.GetMinAmplitude().ValueAsString + " .. " + factorSeries.GetMaxAmplitude().ValueAsString);
                                return true;
                        };
                        // Run once before the window is built so the labels have content when it
                        // first appears.
                        labelUpdate(null);

                        EntryOpenControl factorDataCntrl = CreateLossFactorControl(factorDataBundle, "Factor Files", true);
                        // All five list events re-run the update, because adding, removing or
                        // reordering entries changes which entry is [0].
                        factorDataCntrl.EntryEditingFinished += delegate (EntryActionHandler value) { labelUpdate(null); };
                        factorDataCntrl.EntryAdded += delegate (EntryActionHandler value) { labelUpdate(null); };
                        factorDataCntrl.EntryRemoved += delegate (EntryActionHandler value) { labelUpdate(null); };
                        factorDataCntrl.EntryMovedUp += delegate (EntryActionHandler value) { labelUpdate(null); };
                        factorDataCntrl.EntryMovedDown += delegate (EntryActionHandler value) { labelUpdate(null); };
                        factorDataCntrl.MinHeight = 100;

                        SettingsPanelWindow panelWindow = new SettingsPanelWindow();
                        panelWindow.Title = factorDataBundle.Name;
                        panelWindow.Controls.Children.Add(MaxPowerLabel);
                        panelWindow.Controls.Children.Add(FactorRangeLabelFwd);
                        panelWindow.Controls.Children.Add(FactorRangeLabelThru);
                        panelWindow.Controls.Children.Add(factorDataCntrl);
                        panelWindow.SizeToContent = SizeToContent.Height;
                        panelWindow.Owner = top;
                        panelWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                        // Blocks until closed; the returned window is already closed.
                        panelWindow.ShowDialog();
                        return panelWindow;
                }

                /// <summary>
                /// Builds, but does not open, a window whose first child is the device selector.
                /// The elements below it come from deviceSelectionHandler for the current device
                /// name. The handler must return a non-null list.
                /// </summary>
                public static SettingsPanelWindow CreateDeviceSelectionWindow(Rectangle rect, DeviceSelectorEntry selectorEntry, Func<string, List<UIElement>> deviceSelectionHandler)
                {
                        SettingsPanelWindow panelWindow = new SettingsPanelWindow()
                        {
                                Title = selectorEntry.DeviceEntry.Name,
                                SizeToContent = SizeToContent.Height,
                                Owner = GetTopParent(rect),
                                WindowStartupLocation = WindowStartupLocation.CenterOwner
                        };
                        DeviceSelectionControl devSelCntrl = new DeviceSelectionControl(selectorEntry);
                        // On a device change, every child after index 0 is removed and the
                        // handler's elements for the new device are added. The selector must stay
                        // at index 0 for this to work. With only the selector present, Count - 1
                        // is 0 and nothing is removed.
                        devSelCntrl.DeviceChanged += delegate (DevicesSetupEntry value)
                        {
                                panelWindow.Controls.Children.RemoveRange(1, panelWindow.Controls.Children.Count - 1);
                                deviceSelectionHandler(value.Name).ForEach(ui => panelWindow.Controls.Children.Add(ui));
                        };
                        // Adding the selector before the initial elements is what establishes the
                        // index-0 invariant the DeviceChanged handler relies on.
                        panelWindow.Controls.Children.Add(devSelCntrl);

                        // A WPF element can have only one parent, so the handler must not return
                        // elements already placed in another panel.
                        deviceSelectionHandler(selectorEntry.DeviceEntry.Name).ForEach(ui => panelWindow.Controls.Children.Add(ui));

                        return panelWindow;
                }

                /// <summary>
                /// Builds, but does not open, a window that is sized to content height, centered on
                /// the window containing rect, and lists the given elements in order. The elements
                /// must not already have a parent panel, or Children.Add throws.
                /// </summary>
                public static SettingsPanelWindow ShowControlWindow(Rectangle rect, string windowTitle, List<UIElement> elements)
                {
                        Window top = GetTopParent(rect);

                        SettingsPanelWindow panelWindow = new SettingsPanelWindow();
                        panelWindow.Title = windowTitle;
                        foreach (UIElement ui in elements)
                        {
                                panelWindow.Controls.Children.Add(ui);
                        }
                        panelWindow.SizeToContent = SizeToContent.Height;
                        panelWindow.Owner = top;
                        panelWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                        return panelWindow;
                }

                /// <summary>
                /// Same as the Rectangle overload, for a Path.
                /// </summary>
                public static SettingsPanelWindow ShowControlWindow(Path rect, string windowTitle, List<UIElement> elements)
                {
                        Window top = GetTopParent(rect);

                        SettingsPanelWindow panelWindow = new SettingsPanelWindow();
                        panelWindow.Title = windowTitle;
                        foreach (UIElement ui in elements)
                        {
                                panelWindow.Controls.Children.Add(ui);
                        }
                        panelWindow.SizeToContent = SizeToContent.Height;
                        panelWindow.Owner = top;
                        panelWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                        return panelWindow;
                }

                /// <summary>
                /// Same as the Rectangle overload, for an Ellipse.
                /// </summary>
                public static SettingsPanelWindow ShowControlWindow(Ellipse rect, string windowTitle, List<UIElement> elements)
                {
                        Window top = GetTopParent(rect);

                        SettingsPanelWindow panelWindow = new SettingsPanelWindow();
                        panelWindow.Title = windowTitle;
                        foreach (UIElement ui in elements)
                        {
                                panelWindow.Controls.Children.Add(ui);
                        }
                        panelWindow.SizeToContent = SizeToContent.Height;
                        panelWindow.Owner = top;
                        panelWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                        return panelWindow;
                }
        }
}
