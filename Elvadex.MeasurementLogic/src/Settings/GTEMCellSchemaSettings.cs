/*
 * Holds a saved GTEM cell setup: driver info for the selected instruments, the power, gain and
 * loss factor bundles, and the cell configuration, stored as a data contract in a .csf file. The
 * constructor takes a snapshot from a live device combination and its measurement settings. Load
 * and Save wrap the file dialogs around ObjectUtils serialization. Any exception is reported
 * through ApplicationMessageHandler rather than thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Elvadex.Common;
using Elvadex.Common.IO;
using Elvadex.Hardware.Drivers;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Devices;
using Microsoft.Win32;

namespace Elvadex.MeasurementLogic.Settings;

[Serializable]
[DataContract]
public class GTEMCellSchemaSettings
{
    public static GTEMCellSchemaSettings Load()
    {
        var openDia = new OpenFileDialog
        {
            Filter = "Daltalix Setting Files|*.csf",
            Title = "Open GTEM Cell settings file",
            Multiselect = false
        };
        var paths = Globals.FileOpenPaths;
        // The remembered folder is used only if it still exists on disk; otherwise the dialog
        // opens in its own default location.
        if (paths != null && paths.DaltalixFilePath != null && Directory.Exists(paths.DaltalixFilePath))
        {
            openDia.InitialDirectory = paths.DaltalixFilePath;
        }

        // ShowDialog returns a nullable bool, so comparing with true treats both a cancel and a
        // null result as no selection.
        if (openDia.ShowDialog() == true && !string.IsNullOrEmpty(openDia.FileName))
        {
            try
            {
                return ObjectUtils.LoadDataContract<GTEMCellSchemaSettings>(openDia.FileName);
            }
            catch (Exception e)
            {
                // After the error is shown, execution falls through to return null, so callers get
                // the same result for a failed load as for a cancelled dialog.
                ApplicationMessageHandler.ShowError(e);
            }
        }

        // Null means the user cancelled, picked no file, or the file could not be deserialized.
        return null;
    }

    public static bool Save(GTEMCellSchemaSettings settings)
    {
        var saveDia = new SaveFileDialog
        {
            InitialDirectory = Globals.FileOpenPaths?.DaltalixFilePath,
            Title = "Save GTEM Cell settings file",
            Filter = "Daltalix Setting Files|*.csf"
        };
        // Nothing is written on cancel; the false result matches the failure path below.
        if (saveDia.ShowDialog() != true || string.IsNullOrEmpty(saveDia.FileName))
        {
            return false;
        }

        try
        {
            ObjectUtils.SaveDataContract(settings, saveDia.FileName);
            return true;
        }
        catch (Exception e)
        {
            // A serialization or IO failure is shown to the user, and false is returned instead of
            // rethrowing.
            ApplicationMessageHandler.ShowError(e);
            return false;
        }
    }

    /// <summary>
    /// Constructor to instantiate settings from existing objects
    /// </summary>
    public GTEMCellSchemaSettings(DevicesCombination instruments, IGTEMCellMeasurementSettings measurementSettings)
    {
        DeviceInfos = new Dictionary<string, DeviceDriverInfo>();
        var diArr = instruments.Devices.DevicesDriverInfo;
        int i = 0;
        while (i < diArr.Length)
        {
            var di = diArr[i];
            // Only drivers with one of these five type names are kept, so any other instrument in
            // the combination is left out of the saved file.
            if (di.DeviceTypeName == "Signal Generator" ||
                di.DeviceTypeName == "Power Amplifier" ||
                di.DeviceTypeName == "Power Meter" ||
                di.DeviceTypeName == "Field Probe Readout" ||
                di.DeviceTypeName == "Antenna Turntable")
            {
                // The dictionary is keyed by type name, and Add throws if two matching drivers
                // share a name, so the constructor fails when there are duplicates.
                DeviceInfos.Add(di.DeviceTypeName, di);
            }

            i++;
        }

        SGPowerData = measurementSettings.SGPowerData;
        AmplifierPowerData = measurementSettings.AmplifierPowerData;
        AmplifierGainData = measurementSettings.AmplifierGainData;
        Loss1FactorData = measurementSettings.Loss1FactorData;
        Loss2FactorData = measurementSettings.Loss2FactorData;
        Loss3FactorData = measurementSettings.Loss3FactorData;
        Loss4FactorData = measurementSettings.Loss4FactorData;
        CellConfig = measurementSettings.CellConfig;
    }

    /// <summary>
    /// Keys are the device type names filtered in the constructor, such as "Power Meter".
    /// </summary>
    [DataMember]
    public Dictionary<string, DeviceDriverInfo> DeviceInfos { get; set; }

    [DataMember]
    public FactorDataBundle SGPowerData { get; set; }

    [DataMember]
    public FactorDataBundle AmplifierPowerData { get; set; }

    [DataMember]
    public FactorDataBundle AmplifierGainData { get; set; }

    [DataMember]
    public FactorDataBundle Loss1FactorData { get; set; }

    [DataMember]
    public FactorDataBundle Loss2FactorData { get; set; }

    [DataMember]
    public FactorDataBundle Loss3FactorData { get; set; }

    [DataMember]
    public FactorDataBundle Loss4FactorData { get; set; }

    [DataMember]
    public GTEMCellConfig CellConfig { get; set; }
}
