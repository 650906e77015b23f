/*
 * Sets up an NSA_FAR frequency-scan measurement. It seeds the measurement data with one reference
 * position and thirty chamber positions, picks which of the selected instruments run the sweep,
 * and plugs into the scan lifecycle of its base class through overrides. The start override saves
 * a session backup and stamps the measurement info. The setup override validates the selected
 * settings, the store override labels the stored trace, the compute override passes the current
 * position to a DataHandler, and the finish override saves a backup again. Every step except
 * device selection reaches the session through MeasurementImpl, so that must be assigned before a
 * measurement starts.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.MeasurementLogic;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Devices;
using Elvadex.Hardware.Drivers;

namespace Elvadex.MeasurementModules.NSA_FAR.Measurement_Logic
{
	/// <summary>
	/// A class that implements the NSA_FAR measurement logic - scanning a frequency range sequence and measuring NSA level in respected points.
	/// </summary>
	[Serializable]
	[System.Runtime.Serialization.DataContract]
	public class MeasurementLogic : FrequencyScanLogic<Settings.MeasurementSettings>
	{
		/// <summary>
		/// A new logic starts with the direct and the thirty chamber positions; a deserialized one
		/// keeps its own.
		/// </summary>
		public MeasurementLogic() : base(new Settings.MeasurementSettings())
		{
			// Builds the default position list when the object is constructed. Calling
			// ResetMeasurement later throws away all measured data, because it swaps in a new
			// MeasurementData object.
			ResetMeasurement();
		}

		/// <summary>
		/// Resets the specified measurement.
		/// </summary>
		public override void ResetMeasurement()
		{
            // Replaces the object rather than clearing it, so any code still holding the old
            // MeasurementData keeps seeing the old positions.
            MeasurementData = new MeasurementData<XYDataSeries>();
            // Direct is the only position built with true as its second argument and the only one
            // without a custom trace color.
            MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Direct", true, NSAFARPositions.Direct.ToString()));

			// Positions are added in a fixed order: center, front, right, left and back. Within
			// each face the order is horizontal lower, middle and upper, then vertical lower,
			// middle and upper. The third argument is the enum member's name, so renaming an
			// NSAFARPositions member changes the stored identifier.
			MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Center Horizontal Lower", false, NSAFARPositions.HLC.ToString()) { TracesColor = Color.FromArgb(0, 128, 128) });
            MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Center Horizontal Middle", false, NSAFARPositions.HMC.ToString()) { TracesColor = Color.FromArgb(0, 128, 128) });
			MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Center Horizontal Upper", false, NSAFARPositions.HUC.ToString()) { TracesColor = Color.FromArgb(0, 128, 128) });
			MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Center Vertical Lower", false, NSAFARPositions.VLC.ToString()) { TracesColor = Color.FromArgb(0, 128, 128) });
			MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Center Vertical Middle", false, NSAFARPositions.VMC.ToString()) { TracesColor = Color.FromArgb(0, 128, 128) });
			MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Center Vertical Upper", false, NSAFARPositions.VUC.ToString()) { TracesColor = Color.FromArgb(0, 128, 128) });

			// Each face's six positions share one trace color. Changing a face's color means
			// editing all six of its lines.
			MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Front Horizontal Lower", false, NSAFARPositions.HLF.ToString()) { TracesColor = Color.FromArgb(255, 128, 64) });
			MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Front Horizontal Middle", false, NSAFARPositions.HMF.ToString()) { TracesColor = Color.FromArgb(255, 128, 64) });
			MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Front Horizontal Upper", false, NSAFARPositions.HUF.ToString()) { TracesColor = Color.FromArgb(255, 128, 64) });
			MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Front Vertical Lower", false, NSAFARPositions.VLF.ToString()) { TracesColor = Color.FromArgb(255, 128, 64) });
			MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Front Vertical Middle", false, NSAFARPositions.VMF.ToString()) { TracesColor = Color.FromArgb(255, 128, 64) });
			MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Front Vertical Upper", false, NSAFARPositions.VUF.ToString()) { TracesColor = Color.FromArgb(255, 128, 64) });

			MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Right Horizontal Lower", false, NSAFARPositions.HLR.ToString()) { TracesColor = Color.FromArgb(0, 0, 255) });
			MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Right Horizontal Middle", false, NSAFARPositions.HMR.ToString()) { TracesColor = Color.FromArgb(0, 0, 255) });
			MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Right Horizontal Upper", false, NSAFARPositions.HUR.ToString()) { TracesColor = Color.FromArgb(0, 0, 255) });
			MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Right Vertical Lower", false, NSAFARPositions.VLR.ToString()) { TracesColor = Color.FromArgb(0, 0, 255) });
			MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Right Vertical Middle", false, NSAFARPositions.VMR.ToString()) { TracesColor = Color.FromArgb(0, 0, 255) });
			MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Right Vertical Upper", false, NSAFARPositions.VUR.ToString()) { TracesColor = Color.FromArgb(0, 0, 255) });

			MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Left Horizontal Lower", false, NSAFARPositions.HLL.ToString()) { TracesColor = Color.FromArgb(255, 0, 255) });
			MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Left Horizontal Middle", false, NSAFARPositions.HML.ToString()) { TracesColor = Color.FromArgb(255, 0, 255) });
			MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Left Horizontal Upper", false, NSAFARPositions.HUL.ToString()) { TracesColor = Color.FromArgb(255, 0, 255) });
			MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Left Vertical Lower", false, NSAFARPositions.VLL.ToString()) { TracesColor = Color.FromArgb(255, 0, 255) });
			MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Left Vertical Middle", false, NSAFARPositions.VML.ToString()) { TracesColor = Color.FromArgb(255, 0, 255) });
			MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Left Vertical Upper", false, NSAFARPositions.VUL.ToString()) { TracesColor = Color.FromArgb(255, 0, 255) });

			MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Back Horizontal Lower", false, NSAFARPositions.HLB.ToString()) { TracesColor = Color.FromArgb(128, 255, 0) });
			MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Back Horizontal Middle", false, NSAFARPositions.HMB.ToString()) { TracesColor = Color.FromArgb(128, 255, 0) });
			MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Back Horizontal Upper", false, NSAFARPositions.HUB.ToString()) { TracesColor = Color.FromArgb(128, 255, 0) });
			MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Back Vertical Lower", false, NSAFARPositions.VLB.ToString()) { TracesColor = Color.FromArgb(128, 255, 0) });
			MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Back Vertical Middle", false, NSAFARPositions.VMB.ToString()) { TracesColor = Color.FromArgb(128, 255, 0) });
			MeasurementData.PositionsData.Add(new MeasurementPositionData<XYDataSeries>("Back Vertical Upper", false, NSAFARPositions.VUB.ToString()) { TracesColor = Color.FromArgb(128, 255, 0) });

		}

		/// <summary>
		/// Checks the device(s) combination to be used in the measurement and complete the driversToUse list with the selected devices., additional to the mandatory in the combination.
		/// </summary>
		/// <param name="driversToUse">The drivers to use.</param>
		/// <param name="instruments">The instruments.</param>
		/// <returns>The Devices' combination that should be used.</returns>
		public override DevicesCombination CheckDeviceCombination(List<DeviceDriver> driversToUse, DevicesCombination instruments)
		{
			// Swapping in a new list here only changes the local parameter. A caller that passed
			// null never sees the drivers added below.
			if (driversToUse == null)
				driversToUse = new List<DeviceDriver>();

			// Records the starting count because the list may already hold drivers. A later
			// comparison uses it to tell whether any branch below added something.
			int driversCount = driversToUse.Count;

			// The order of the branches sets the priority: network analyzer, then comb generator
			// with receiver, then receiver alone, then signal generator with spectrum analyzer,
			// then comb generator with spectrum analyzer, then spectrum analyzer alone. Only the
			// first branch that matches adds drivers. For example, a selection holding both a
			// network analyzer and a receiver adds only the analyzer.
			if (instruments.GetNetworkAnalyzerDriver(false) != null) // we should have a vector network analyzer 
				driversToUse.Add(instruments.GetNetworkAnalyzerDriver(false));
			else if (instruments.GetCombGeneratorDriver(false) != null && instruments.GetReceiverDriver(false) != null) // we should have a combination of comb generator and receiver
			{
				driversToUse.Add(instruments.GetCombGeneratorDriver(false));
				driversToUse.Add(instruments.GetReceiverDriver(false));
			}
			else if (instruments.GetReceiverDriver(false) != null) // we should have a receiver
			{
				driversToUse.Add(instruments.GetReceiverDriver(false));
			}
			else if (instruments.GetSingleFrequencySignalGeneratorDriver(false) != null && instruments.GetSpectrumAnalyzerSFDriver(false) != null) // we should have a combination of signal generator and spectrum analyzer
			{
				driversToUse.Add((DeviceDriver)instruments.GetSingleFrequencySignalGeneratorDriver(false));
				driversToUse.Add(instruments.GetSpectrumAnalyzerSFDriver(false));
			}
            else if (instruments.GetCombGeneratorDriver(false) != null && instruments.GetSpectrumAnalyzerSFDriver(false) != null) // we should have a combination of comb generator and spectrum analyzer
            {
                driversToUse.Add(instruments.GetCombGeneratorDriver(false));
                driversToUse.Add(instruments.GetSpectrumAnalyzerSFDriver(false));
            }
            else if (instruments.GetSpectrumAnalyzerSFDriver(false) != null) // we should have a spectrum analyzer that supports tracking generator
            {
				var driver = instruments.GetSpectrumAnalyzerSFDriver(false);

				// The tracking generator is checked only in this standalone branch. A spectrum
				// analyzer paired with a generator in an earlier branch is accepted without it.
				if (driver.IsTrackingGeneratorSupported == false)
					throw new ArgumentException("Spectrum analyzer must support tracking generator when used alone please correct the selected devices combination.");

                driversToUse.Add(driver);
            }
			
			// if the selected devices are not supported by the measurement - transmission
			if (driversToUse.Count == driversCount)
			{
				// Reached when no branch matched, so the list is still as long as it was on entry.
				throw new ArgumentException("No suitable devices for the frequency sweep measurement found.");
			}
				
			// if it is a custom device combination and it contains more devices
			if (driversToUse.Count != instruments.DeviceDrivers.Length)
			{
				// Compares counts only, not identities, and counts any drivers that were already
				// in the list on entry. Worked example: a network analyzer plus a receiver gives
				// one added driver against DeviceDrivers.Length 2, so this throws.
				throw new ArgumentException("Please correct the selected devices combination.");				
			}
				
			// The returned combination holds the whole list, including any drivers the caller
			// passed in, in the order they were added.
			return new DevicesCombination(driversToUse.ToArray());
		}

	    /// <summary>
	    /// Kept out of serialization, so a restored logic has no implementation until
	    /// MeasurementImpl is set again.
	    /// </summary>
	    [NonSerialized]
	    private NSA_FARImpl _measurementImpl;
        
	    public NSA_FARImpl MeasurementImpl { get => _measurementImpl; set => _measurementImpl = value; }

	    /// <summary>
		/// A method that is called when the measurement thread is finished.
		/// </summary>
		protected override void OnMeasurementFinished()
		{
			// A failed backup at finish is reported to the user and not rethrown. This includes a
			// null implementation.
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
		/// Stores the measured data.
		/// </summary>
		protected override void StoreMeasuredData()
		{
			base.StoreMeasuredData();
			// Runs after the base call so the label goes on the active trace of the current
			// position as it stands once the base has stored the data.
			_measurementData.CurrentPosition.ActiveTrace.DataSeries.YLabel = "Level";
		}
		/// <summary>
		/// StartMeasurement - begins the measurement sequence.
		/// </summary>
		public override void StartMeasurement()
		{
			// Unlike the finish handler, this call has no try/catch. If the backup or the info
			// update throws, base.StartMeasurement is never reached. The backup is taken before
			// the engineer and date are updated.
			_measurementImpl.ApplicationSession.SaveBackup();
			_measurementImpl.MeasurementInfo.UpdateEngineerAndDate();
			base.StartMeasurement();
		}
		

		/// <summary>
		/// StartMeasurement - begins the measurement sequence.
		/// </summary>
		protected override void StartMeasurement0()
		{
			// Validates the selected setup first. If the check throws, base.StartMeasurement0 is
			// skipped and the sweep does not start.
			_measurementImpl.MeasurementSetups.Selected.CheckMeasurementSettings();
			base.StartMeasurement0();
		}

		/// <summary>
		/// Computes the results.
		/// </summary>
		protected override void ComputeResults0()
		{
			// A new DataHandler is created on every call. Only the current position is passed, so
			// results for other positions are not recomputed here.
			DataHandler dataHandler = new DataHandler(_measurementImpl);
			dataHandler.ComputeResults(base.MeasurementData.CurrentPosition, false);
		}
	}
}
