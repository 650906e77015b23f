/*
 * Runs a frequency-scan measurement over a fixed list of sixteen positions: Direct, plus X, Y and
 * Z entries for each of Center, Front, Right, Left and Back. ResetMeasurement builds that list.
 * CheckDeviceCombination picks the instruments the sweep will use. The start, store, finish and
 * compute overrides hook into the base scan sequence. The Measurement property must be assigned
 * before starting or computing, because those steps and the finish handler reach the session,
 * info, setups and data handler through it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Devices;
using Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Logic.Settings;
using Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Setup;
using Elvadex.MeasurementLogic;

namespace Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Logic
{
  [Serializable]
  [DataContract]
  public class MeasurementLogic : FrequencyScanLogic<MeasurementSettings>
  {
    /// <summary>
    /// Not serialized, so after deserialization this is null until the Measurement property is set
    /// again; StartMeasurement, StartMeasurement0, ComputeResults0 and OnMeasurementFinished all
    /// dereference it.
    /// </summary>
    [NonSerialized] private Site_Insertion_Loss_Loop _measurementImpl;

    /// <summary>
    /// Hands fresh default settings to the base, then fills the position list, so a new instance
    /// already holds all sixteen positions.
    /// </summary>
    public MeasurementLogic() : base(new MeasurementSettings())
    {
      ResetMeasurement();
    }

    /// <summary>
    /// Replaces MeasurementData with a new container, which discards any traces collected so far.
    /// </summary>
    public override void ResetMeasurement()
    {
      //Reset to Default
      MeasurementData = new MeasurementData<XYDataSeries>();
      // Direct is the only position built with true as its second argument; every other entry
      // passes false and shares a trace colour with the other two axes of its group.
      MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Direct", true, NSAXYZLoopPositions.Direct.ToString()));
      MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Center X", false, NSAXYZLoopPositions.CX.ToString()) { TracesColor = System.Drawing.Color.FromArgb(0, 128, 128) });
      MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Center Y", false, NSAXYZLoopPositions.CY.ToString()) { TracesColor = System.Drawing.Color.FromArgb(0, 128, 128) });
      MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Center Z", false, NSAXYZLoopPositions.CZ.ToString()) { TracesColor = System.Drawing.Color.FromArgb(0, 128, 128) });
      MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Front X", false, NSAXYZLoopPositions.FX.ToString()) { TracesColor = System.Drawing.Color.FromArgb(255, 128, 64) });
      MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Front Y", false, NSAXYZLoopPositions.FY.ToString()) { TracesColor = System.Drawing.Color.FromArgb(255, 128, 64) });
      MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Front Z", false, NSAXYZLoopPositions.FZ.ToString()) { TracesColor = System.Drawing.Color.FromArgb(255, 128, 64) });
      MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Right X", false, NSAXYZLoopPositions.RX.ToString()) { TracesColor = System.Drawing.Color.FromArgb(0, 0, 255) });
      MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Right Y", false, NSAXYZLoopPositions.RY.ToString()) { TracesColor = System.Drawing.Color.FromArgb(0, 0, 255) });
      MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Right Z", false, NSAXYZLoopPositions.RZ.ToString()) { TracesColor = System.Drawing.Color.FromArgb(0, 0, 255) });
      MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Left X", false, NSAXYZLoopPositions.LX.ToString()) { TracesColor = System.Drawing.Color.FromArgb(255, 0, 255) });
      MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Left Y", false, NSAXYZLoopPositions.LY.ToString()) { TracesColor = System.Drawing.Color.FromArgb(255, 0, 255) });
      MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Left Z", false, NSAXYZLoopPositions.LZ.ToString()) { TracesColor = System.Drawing.Color.FromArgb(255, 0, 255) });
      MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Back X", false, NSAXYZLoopPositions.BX.ToString()) { TracesColor = System.Drawing.Color.FromArgb(128, 255, 0) });
      MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Back Y", false, NSAXYZLoopPositions.BY.ToString()) { TracesColor = System.Drawing.Color.FromArgb(128, 255, 0) });
      MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Back Z", false, NSAXYZLoopPositions.BZ.ToString()) { TracesColor = System.Drawing.Color.FromArgb(128, 255, 0) });
    }
    /// <summary>
    /// Checks instrument setups in a fixed order and appends only the first match: a network
    /// analyzer, else a receiver, else a signal generator paired with a spectrum analyzer, else a
    /// spectrum analyzer alone with a tracking generator. Any drivers already in driversToUse stay
    /// ahead of the new ones.
    /// </summary>
    public override DevicesCombination CheckDeviceCombination(List<DeviceDriver> driversToUse, DevicesCombination instruments)
    {
      if (driversToUse == null)
        driversToUse = new List<DeviceDriver>();

      // Saved so the check below can tell whether any branch added a driver.
      int cntDriversOld = driversToUse.Count;

      if (instruments.GetNetworkAnalyzerDriver(false) != null)
        driversToUse.Add(instruments.GetNetworkAnalyzerDriver(false));
      else if (instruments.GetReceiverDriver(false) != null)
        driversToUse.Add(instruments.GetReceiverDriver(false));
      else if (instruments.GetSingleFrequencySignalGeneratorDriver(false) != null && instruments.GetSpectrumAnalyzerSFDriver(false) != null)
      {
        // The generator and analyzer are added together, generator first.
        driversToUse.Add((DeviceDriver)(object)instruments.GetSingleFrequencySignalGeneratorDriver(false));
        driversToUse.Add(instruments.GetSpectrumAnalyzerSFDriver(false));
      }
      else if (instruments.GetSpectrumAnalyzerSFDriver(false) != null)
      {
        var saSFDriver = instruments.GetSpectrumAnalyzerSFDriver(false);
        if (!saSFDriver.IsTrackingGeneratorSupported)
          throw new ArgumentException("Spectrum analyzer must support tracking generator when used alone please correct the selected devices combination.");

        driversToUse.Add(saSFDriver);
      }

      // Throws when no branch matched, for example when a generator is selected without a spectrum
      // analyzer.
      if (driversToUse.Count == cntDriversOld)
        throw new ArgumentException("No suitable devices for the frequency sweep measurement found.");

      // The result must be exactly as long as the selected combination. For example, with both a
      // network analyzer and a receiver selected, only the analyzer is added, so the count is 1
      // against 2 and the call throws. Entries passed in through driversToUse also count toward
      // this total.
      if (driversToUse.Count != instruments.DeviceDrivers.Length)
        throw new ArgumentException("Please correct the selected devices combination.");

      return new DevicesCombination(driversToUse.ToArray());
    }

    public Site_Insertion_Loss_Loop Measurement
    {
      get { return _measurementImpl; }
      set { _measurementImpl = value; }
    }

    /// <summary>
    /// Backs up the session after a run; any failure is shown through the message handler instead
    /// of propagating.
    /// </summary>
    protected override void OnMeasurementFinished()
    {
      try
      {
        _measurementImpl.ApplicationSession.SaveBackup();
      }
      catch (Exception ex)
      {
        ApplicationMessageHandler.ShowError(ex);
      }
    }

    /// <summary>
    /// Lets the base store the scan first, then sets the Y-axis label on the active trace of the
    /// current position.
    /// </summary>
    protected override void StoreMeasuredData()
    {
      base.StoreMeasuredData();
      _measurementData.CurrentPosition.ActiveTrace.DataSeries.YLabel = "Level";
    }

    /// <summary>
    /// Starts the current measurement.
    /// </summary>
    public override void StartMeasurement()
    {
      // The backup and the engineer and date stamp both happen before the base start; unlike in
      // the finish handler, a backup error here is not caught, so it stops the start.
      _measurementImpl.ApplicationSession.SaveBackup();

      _measurementImpl.MeasurementInfo.UpdateEngineerAndDate();

      base.StartMeasurement();
    }

    protected override void StartMeasurement0()
    {
      // Validates the selected setup before the base scan starts; any exception raised here keeps
      // the scan from running.
      _measurementImpl.MeasurementSetups.Selected.CheckMeasurementSettings();

      base.StartMeasurement0();
    }

    protected override void ComputeResults0()
    {
      // Builds a new DataHandler on each call and computes results only for the current position.
      var dataHandler = new DataHandler(_measurementImpl);
      dataHandler.ComputeResults(MeasurementData.CurrentPosition, false);
    }
  }
}
