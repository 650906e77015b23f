/*
 * Computes the power and field-strength limits of a GTEM cell test chain and runs an interactive
 * check that the chain responds to a signal. Each stage contributes a maximum power limit: the
 * power meter behind Loss4, the cell, the DC factor data, the Loss1 to Loss4 factor data, the
 * amplifier and the signal generator. The code shifts each limit in dB to the level at the signal
 * generator, and GetMaxPowerLimit takes their pointwise minimum. CalculateFieldStrengthLimits
 * first range-checks the settings. It then runs CalculateMaxFieldStrength, which walks that
 * minimum forward to the cell input, and CalculateMinFieldStrength, which takes the highest of
 * three floor levels at the cell input. Both convert dBm to V/m through ECalc0 and publish their
 * results in the Max and Min properties. Every calculation reads the instruments and settings
 * given to the constructor, which the static helpers fill from the connected devices or from a
 * schema beforehand.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Collections.Generic;
using System.Threading;
using Elvadex.MeasurementLogic.Devices;
using Elvadex.MeasurementLogic.Settings;
using Elvadex.MeasurementLogic.Parameters;
using PowerRange = Elvadex.Hardware.Drivers.Parameter.PowerRange;
using Elvadex.MeasurementLogic.Data;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter;

namespace Elvadex.MeasurementLogic.Procedures
{
	/// <summary>
	/// Holds no results until CalculateFieldStrengthLimits, CalculateMaxFieldStrength or
	/// CalculateMinFieldStrength has run; until then the two calculation-data properties stay null.
	/// </summary>
	public class GTEMCellProcedures
	{
		/// <summary>
		/// Result record of one field-strength limit calculation. The max calculation fills P2 to
		/// P6 with the power levels at successive points of the chain. The min calculation sets
		/// only E1 and LimitingBranchName, and leaves every P series null.
		/// </summary>
		public class GTEMCellFieldstrengthLimitsCalculationData : ICellFieldStrengthLimitsCalculationData
		{
			public FrequencyLogMagnitudeSeries P2 { get; set; }
			public FrequencyLogMagnitudeSeries P3 { get; set; }
			public FrequencyLogMagnitudeSeries P4 { get; set; }
			public FrequencyLogMagnitudeSeries P5 { get; set; }
			public FrequencyLogMagnitudeSeries P6 { get; set; }
			public FrequencyFieldStrengthDataSeries E1 { get; set; }
			public string LimitingBranchName { get; set; }

			/// <summary>
			/// Returns the five stage levels in chain order, P2 first. On the min result every
			/// entry is null, so callers must expect nulls in the list.
			/// </summary>
			public List<FrequencyLogMagnitudeSeries> GetPowerSeries()
			{
				return new List<FrequencyLogMagnitudeSeries>() { P2, P3, P4, P5, P6 };
			}
		}

		public static bool DEBUG = true;

		/// <summary>
		/// Set once by the constructor. Every limit method resolves drivers, frequency tables and
		/// factor data through it.
		/// </summary>
		private readonly DevicesCombination instruments;
		/// <summary>
		/// Holds all loss, gain, coupling and cell data that the calculations combine; the static
		/// helpers below write into this same kind of object.
		/// </summary>
		private readonly IGTEMCellMeasurementSettings measurementSettings;

		#region Get-Set

		public DevicesCombination Instruments { [MethodImpl(MethodImplOptions.NoInlining)] get { return instruments; } }
		public IGTEMCellMeasurementSettings MeasurementSettings { [MethodImpl(MethodImplOptions.NoInlining)] get { return measurementSettings; } }
		/// <summary>
		/// Replaced as a whole by CalculateMinFieldStrength. If CalculateFieldStrengthLimits fails
		/// during the min step, this keeps its previous value while the max data has already been
		/// replaced.
		/// </summary>
		public GTEMCellFieldstrengthLimitsCalculationData MinCellFieldstrengthCalculationData { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] protected set; } = null;
		public GTEMCellFieldstrengthLimitsCalculationData MaxCellFieldstrengthCalculationData { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] protected set; } = null;
		/// <summary>
		/// Forwards to the shared helper so that every device in the combination is tuned to the
		/// same frequency.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)] public void SetFrequencyOnDevices(FrequencyMagnitude freq) { Common.SetFrequencyOnDevices(freq, Instruments); }
		/// <summary>
		/// Builds the amplifier gain series by compiling the default series of AmplifierGainData
		/// over the frequency bands that the frequency table assigns to this amplifier's device
		/// type. The cast throws InvalidCastException if the returned driver is another type.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)] public FrequencyLogMagnitudeSeries GetPowerAmplifierGainSeries()
		{
			PowerAmplifierDriver amplifier = (PowerAmplifierDriver)Instruments.GetPowerAmplifierDriver(true);
			return amplifier.CompileSeries(MeasurementSettings.AmplifierGainData.GetDefaultSeries(), MeasurementSettings.GetFrequencyTable(Instruments).GetFrequencyBands(amplifier.DeviceType));
		}
		/// <summary>
		/// Same compilation as the gain series, but from AmplifierPowerData.
		/// GetAmplifierOutputPowerLimit and the range check in CalculateFieldStrengthLimits read
		/// this result.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)] public FrequencyLogMagnitudeSeries GetPowerAmplifierPowerSeries()
		{
			PowerAmplifierDriver amplifier = (PowerAmplifierDriver)Instruments.GetPowerAmplifierDriver(true);
			return amplifier.CompileSeries(MeasurementSettings.AmplifierPowerData.GetDefaultSeries(), MeasurementSettings.GetFrequencyTable(Instruments).GetFrequencyBands(amplifier.DeviceType));
		}
		#endregion

		/// <summary>
		/// Refreshes the device-derived limit data in the settings from whichever drivers the
		/// combination holds. P6PowerData is rebuilt on every call. Amplifier and generator data
		/// are rebuilt only when missing or when the device name differs, so data already kept for
		/// the same device survives. A stage without a device gets a very wide series instead.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)] public static void InstrumentsToMeasurementSettings(DevicesCombination instruments, IGTEMCellMeasurementSettings measurementSettings)
		{
			string dataName = null;

			PowerMeterDriver powermeter = instruments.GetDriverInstance<PowerMeterDriver>();
			dataName = "Powermeter power limits";
			if (powermeter != null)
				measurementSettings.P6PowerData = Common.CreateLossFactorData(dataName, powermeter.GetPowerSeries(), powermeter, false);	// set the limits from the Powermeter
			else
				measurementSettings.P6PowerData = Common.CreateLossFactorData(dataName, FrequencyLogMagnitudeSeries.CreateMinMaxSeries(-10000, 10000), null, false);	// set the unlimited series

			PowerAmplifierDriver amplifier = instruments.GetDriverInstance<PowerAmplifierDriver>();

			if (amplifier != null)
			{
				// Only the power data's device name is compared, so the gain data is refreshed
				// together with it and never on its own.
				if (measurementSettings.AmplifierPowerData == null || measurementSettings.AmplifierPowerData.DeviceName != amplifier.DeviceName)	// only if the device have changed
				{
					measurementSettings.AmplifierPowerData = Common.CreateLossFactorData("Amplifier power", amplifier.GetPowerSeries(), amplifier, true);	// set the limits from the Power in
					measurementSettings.AmplifierGainData = Common.CreateLossFactorData("Amplifier gain", amplifier.GetGainSeries(), amplifier, true);	// set the limits from the powerAmplifier gain
				}
			}
			else
			{
				measurementSettings.AmplifierPowerData = Common.CreateLossFactorData("Amplifier power", FrequencyLogMagnitudeSeries.CreateMaxSeries(10000), null, true);	// maximum power level	// dBm
				// A zero gain series makes every later add or subtract of the amplifier gain leave
				// the values unchanged.
				measurementSettings.AmplifierGainData = Common.CreateLossFactorData("Amplifier gain", FrequencyLogMagnitudeSeries.CreateZeroSeries(), null, true);	// dB series
			}

			SignalGeneratorDriver sg = instruments.GetDriverInstance<SignalGeneratorDriver>();
			dataName = "Signal generator power limits";

			if (sg != null)
			{
				if (measurementSettings.SGPowerData == null || measurementSettings.SGPowerData.DeviceName != sg.DeviceName)	// only if the device have changed
					measurementSettings.SGPowerData = Common.CreateLossFactorData(dataName, sg.GetPowerSeries(), sg, false);	// set the limits from the Signal generator
			}
			else
				measurementSettings.SGPowerData = Common.CreateLossFactorData(dataName, FrequencyLogMagnitudeSeries.CreateMaxSeries(10000), null, false);	// maximum power level
		}

		/// <summary>
		/// Rebuilds the instrument combination and the factor data from a saved schema. Drivers
		/// whose type name the schema lists are replaced by new instances from the pool, and all
		/// other current drivers are kept. The new combination goes to the caller through
		/// instrumentsSetter. DCFactorData and P6PowerData are not touched.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)] public static void ApplySchema(GTEMCellSchemaSettings schemaSettings, DevicesCombination instruments, Predicate<DevicesCombination> instrumentsSetter,
									IGTEMCellMeasurementSettings measurementSettings, DeviceDriverPool deviceDriverPool)
		{
			try
			{
				List<DeviceDriver> drivers = new List<DeviceDriver>();
				foreach (DeviceDriver driver in instruments.DeviceDrivers)
				{
					// Keeps only the drivers whose type the schema does not redefine, so no device
					// type ends up with both an old and a new driver.
					if (!schemaSettings.DeviceInfos.ContainsKey(driver.DeviceTypeName))
						drivers.Add(driver);
				}
				
				foreach (KeyValuePair<string, DeviceDriverInfo> keyValPair in schemaSettings.DeviceInfos)
				{
					DeviceDriverInfo driverInfo = keyValPair.Value;
					// A fresh driver is created for every schema entry, even when a driver of that
					// type was already in the combination.
					DeviceDriver driver = deviceDriverPool.CreateDriverInstance(driverInfo);
					drivers.Add(driver);
				}

				// The predicate's boolean result is ignored; the settings below are copied either
				// way.
				instrumentsSetter(new DevicesCombination(drivers.ToArray()));
				measurementSettings.SGPowerData = schemaSettings.SGPowerData;
				measurementSettings.AmplifierPowerData = schemaSettings.AmplifierPowerData;
				measurementSettings.AmplifierGainData = schemaSettings.AmplifierGainData;
				measurementSettings.Loss1FactorData = schemaSettings.Loss1FactorData;
				measurementSettings.Loss2FactorData = schemaSettings.Loss2FactorData;
				measurementSettings.Loss3FactorData = schemaSettings.Loss3FactorData;
				measurementSettings.Loss4FactorData = schemaSettings.Loss4FactorData;
				measurementSettings.CellConfig = schemaSettings.CellConfig;
			}
			catch(Exception e)
			{
				// The exception is shown and swallowed, so the caller cannot tell from this method
				// whether the schema applied. A failure after the setter call leaves the new
				// drivers installed with the old factor data.
				ApplicationMessageHandler.ShowError(e);
			}
		}

		/// <summary>
		/// Keeps references to both objects; every method reads them again on each call, so no
		/// result is cached except the two calculation-data properties.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)] public GTEMCellProcedures(DevicesCombination instruments, IGTEMCellMeasurementSettings measurementSettings)
		{
			this.instruments = instruments;
			this.measurementSettings = measurementSettings;
		}

		/// <summary>
		/// Power meter branch. The meter's maximum, limited to the non-overlapping frequency
		/// segments, has Loss4, the Fwd series and Loss2 added, the amplifier gain subtracted and
		/// Loss1 added. The result is the generator level at which the meter reaches its maximum.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)] public FrequencyLogMagnitudeSeries GetPowerMeterMaxPowerLimit()
		{
			List<FrequencySegment> powerMeterFrequencyFilterSegments = MeasurementSettings.GetFrequencyTable(Instruments).GetNotOverlappingSegments();
			FrequencyLogMagnitudeSeries max = (FrequencyLogMagnitudeSeries)Utils.CreateFrSegmentsSeries((FrequencyLogMagnitudeSeries)MeasurementSettings.P6PowerData[0].GetSeries("Max"), powerMeterFrequencyFilterSegments).GetIntersectionSum(MeasurementSettings.Loss4FactorData.GetIntersectingFactorData().GetDefaultSeries());
			FrequencyLogMagnitudeSeries fwdSeries1 = (FrequencyLogMagnitudeSeries)MeasurementSettings.DCFactorData.GetBundleWithGivenSeries("Fwd").GetIntersectingFactorData().GetDefaultSeries();
			// Example: meter max 20 dBm, Loss4 3 dB, Fwd 30 dB, Loss2 1 dB, gain 40 dB, Loss1 2 dB
			// gives 20 + 3 + 30 + 1 − 40 + 2 = 16 dBm at the generator.
			FrequencyLogMagnitudeSeries powerMeter = (FrequencyLogMagnitudeSeries)max.GetIntersectionSum(fwdSeries1).GetIntersectionSum(MeasurementSettings.Loss2FactorData.GetIntersectingFactorData().GetDefaultSeries()).GetIntersectionDifference(GetPowerAmplifierGainSeries()).GetIntersectionSum(MeasurementSettings.Loss1FactorData.GetIntersectingFactorData().GetDefaultSeries());
			powerMeter.AmplitudeUnit = LogUnit.dBm;
			// The Name set here and in the other branches is what CalculateMaxFieldStrength
			// reports as LimitingBranchName, so each branch keeps a distinct name.
			powerMeter.Name = "Power Meter";

			return powerMeter;
		}

		[MethodImpl(MethodImplOptions.NoInlining)] public FrequencyLogMagnitudeSeries GetLoss4MaxPowerLimit()
		{
			// Returns null when Loss4 defines no maximum or an empty one; GetMaxPowerLimit
			// receives that null as one of its operands.
			FrequencyLogMagnitudeSeries maxSeries = MeasurementSettings.Loss4FactorData.GetMaxPowerLimit(double.MaxValue, true);
			if (maxSeries != null && maxSeries.Count > 0)
			{
				List<FrequencySegment> gtemFilterSegments = MeasurementSettings.GetFrequencyTable(Instruments).GetNotOverlappingSegments();
				FrequencyLogMagnitudeSeries segmentsSeries = Utils.CreateFrSegmentsSeries(maxSeries, gtemFilterSegments);
				FrequencyLogMagnitudeSeries fwdSeries = (FrequencyLogMagnitudeSeries)MeasurementSettings.DCFactorData.GetBundleWithGivenSeries("Fwd").GetIntersectingFactorData().GetDefaultSeries();
				// Same shift as the power meter branch from Fwd onward; Loss4 itself is not added
				// because its own limit is the starting point.
				FrequencyLogMagnitudeSeries powerMeter2 = (FrequencyLogMagnitudeSeries)segmentsSeries.GetIntersectionSum(fwdSeries).GetIntersectionSum(MeasurementSettings.Loss2FactorData.GetIntersectingFactorData().GetDefaultSeries()).GetIntersectionDifference(GetPowerAmplifierGainSeries()).GetIntersectionSum(MeasurementSettings.Loss1FactorData.GetIntersectingFactorData().GetDefaultSeries());
				powerMeter2.AmplitudeUnit = LogUnit.dBm;
				powerMeter2.Name = "Loss 4 out";
				return powerMeter2;
			}
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)] public FrequencyLogMagnitudeSeries GetGTEMMaxPowerLimit()
		{
			List<FrequencySegment> gtemFilterSegments = MeasurementSettings.GetFrequencyTable(Instruments).GetNotOverlappingSegments();
			// Cell branch: the cell's maximum power, restricted to the segments, plus Loss3.
			FrequencyLogMagnitudeSeries max = (FrequencyLogMagnitudeSeries)Utils.CreateFrSegmentsSeries((FrequencyLogMagnitudeSeries)MeasurementSettings.CellConfig.MaximumPower.GetIntersectingFactorData().GetDefaultSeries(), gtemFilterSegments).GetIntersectionSum(MeasurementSettings.Loss3FactorData.GetIntersectingFactorData().GetDefaultSeries());
			// Despite its name, this variable holds the DC Thru series, not Fwd; the cell branch
			// goes through Thru.
			FrequencyLogMagnitudeSeries fwdSeries = (FrequencyLogMagnitudeSeries)MeasurementSettings.DCFactorData.GetBundleWithGivenSeries("Thru").GetIntersectingFactorData().GetDefaultSeries();
			FrequencyLogMagnitudeSeries powerMeter = (FrequencyLogMagnitudeSeries)max.GetIntersectionSum(fwdSeries).GetIntersectionSum(MeasurementSettings.Loss2FactorData.GetIntersectingFactorData().GetDefaultSeries()).GetIntersectionDifference(GetPowerAmplifierGainSeries()).GetIntersectionSum(MeasurementSettings.Loss1FactorData.GetIntersectingFactorData().GetDefaultSeries());
			powerMeter.AmplitudeUnit = LogUnit.dBm;
			powerMeter.Name = "GTEM out";
			return powerMeter;
		}

		[MethodImpl(MethodImplOptions.NoInlining)] public FrequencyLogMagnitudeSeries GetLoss3MaxPowerLimit()
		{
			// Loss3's own maximum. It is shifted like the cell branch minus the Loss3 term, and it
			// returns null when Loss3 defines no limit.
			FrequencyLogMagnitudeSeries maxSeries = MeasurementSettings.Loss3FactorData.GetMaxPowerLimit(double.MaxValue, true);
			if (maxSeries != null && maxSeries.Count > 0)
			{
				List<FrequencySegment> gtemFilterSegments = MeasurementSettings.GetFrequencyTable(Instruments).GetNotOverlappingSegments();
				FrequencyLogMagnitudeSeries segmentsSeries = Utils.CreateFrSegmentsSeries(maxSeries, gtemFilterSegments);
				FrequencyLogMagnitudeSeries fwdSeries = (FrequencyLogMagnitudeSeries)MeasurementSettings.DCFactorData.GetBundleWithGivenSeries("Thru").GetIntersectingFactorData().GetDefaultSeries();
				FrequencyLogMagnitudeSeries powerMeter2 = (FrequencyLogMagnitudeSeries)segmentsSeries.GetIntersectionSum(fwdSeries).GetIntersectionSum(MeasurementSettings.Loss2FactorData.GetIntersectingFactorData().GetDefaultSeries()).GetIntersectionDifference(GetPowerAmplifierGainSeries()).GetIntersectionSum(MeasurementSettings.Loss1FactorData.GetIntersectingFactorData().GetDefaultSeries());
				powerMeter2.AmplitudeUnit = LogUnit.dBm;
				powerMeter2.Name = "Loss 3 out";
				return powerMeter2;
			}
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)] public FrequencyLogMagnitudeSeries GetDCMaxPowerLimit()
		{
			List<FrequencySegment> gtemFilterSegments = MeasurementSettings.GetFrequencyTable(Instruments).GetNotOverlappingSegments();
			// The DC factor data's own maximum. It is shifted through Loss2, the amplifier gain
			// and Loss1 only, since it sits right after Loss2.
			FrequencyLogMagnitudeSeries max = Utils.CreateFrSegmentsSeries(MeasurementSettings.DCFactorData.GetMaxPowerLimit(double.MaxValue, true), gtemFilterSegments);
			FrequencyLogMagnitudeSeries powerMeter = (FrequencyLogMagnitudeSeries)max.GetIntersectionSum(MeasurementSettings.Loss2FactorData.GetIntersectingFactorData().GetDefaultSeries()).GetIntersectionDifference(GetPowerAmplifierGainSeries()).GetIntersectionSum(MeasurementSettings.Loss1FactorData.GetIntersectingFactorData().GetDefaultSeries());
			powerMeter.AmplitudeUnit = LogUnit.dBm;
			powerMeter.Name = "DC out";
			return powerMeter;
		}

		[MethodImpl(MethodImplOptions.NoInlining)] public FrequencyLogMagnitudeSeries GetLoss2MaxPowerLimit()
		{
			FrequencyLogMagnitudeSeries maxSeries = MeasurementSettings.Loss2FactorData.GetMaxPowerLimit(double.MaxValue, true);
			if (maxSeries != null && maxSeries.Count > 0)
			{
				List<FrequencySegment> gtemFilterSegments = MeasurementSettings.GetFrequencyTable(Instruments).GetNotOverlappingSegments();
				// Loss2's own maximum needs only the gain subtracted and Loss1 added to reach the
				// generator level. Returns null when undefined.
				FrequencyLogMagnitudeSeries powerMeter2 = (FrequencyLogMagnitudeSeries)Utils.CreateFrSegmentsSeries(maxSeries, gtemFilterSegments).GetIntersectionDifference(GetPowerAmplifierGainSeries()).GetIntersectionSum(MeasurementSettings.Loss1FactorData.GetIntersectingFactorData().GetDefaultSeries());
				powerMeter2.AmplitudeUnit = LogUnit.dBm;
				powerMeter2.Name = "Loss 2 out";
				return powerMeter2;
			}
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)] public FrequencyLogMagnitudeSeries GetAmplifierOutputPowerLimit()
		{
			List<FrequencySegment> gtemFilterSegments = MeasurementSettings.GetFrequencyTable(Instruments).GetNotOverlappingSegments();
			// The amplifier's rated output power: subtracting its gain gives its input level, and
			// adding Loss1 gives the generator level.
			FrequencyLogMagnitudeSeries powerMeter = (FrequencyLogMagnitudeSeries)Utils.CreateFrSegmentsSeries(GetPowerAmplifierPowerSeries(), gtemFilterSegments).GetIntersectionDifference(GetPowerAmplifierGainSeries()).GetIntersectionSum(MeasurementSettings.Loss1FactorData.GetIntersectingFactorData().GetDefaultSeries());
			powerMeter.AmplitudeUnit = LogUnit.dBm;
			powerMeter.Name = "Amplifier output";
			return powerMeter;
		}

		[MethodImpl(MethodImplOptions.NoInlining)] public FrequencyLogMagnitudeSeries GetAmplifierInputMaxPowerLimit()
		{
			List<FrequencySegment> gtemFilterSegments = MeasurementSettings.GetFrequencyTable(Instruments).GetNotOverlappingSegments();
			PowerAmplifierDriver driver = (PowerAmplifierDriver)Instruments.GetPowerAmplifierDriver(true);
			// Throws ArgumentException before any series is built if the amplifier lacks the "Max
			// Input" parameter.
			if (!driver.DeviceParameters.Parameters.ContainsKey("Max Input"))
				throw new ArgumentException("MAXINPUT parameter not defined in the power amplifier.");
			// The Max of the "Max Input" range is already at the amplifier input, so only Loss1 is
			// added.
			FrequencyLogMagnitudeSeries powerMeter = (FrequencyLogMagnitudeSeries)Utils.CreateFrSegmentsSeries(((PowerRange)driver.DeviceParameters.Parameters["Max Input"]).Max, gtemFilterSegments).GetIntersectionSum(MeasurementSettings.Loss1FactorData.GetIntersectingFactorData().GetDefaultSeries());
			powerMeter.AmplitudeUnit = LogUnit.dBm;
			powerMeter.Name = "Amplifier input";
			return powerMeter;
		}

		[MethodImpl(MethodImplOptions.NoInlining)] public FrequencyLogMagnitudeSeries GetLoss1MaxPowerLimit()
		{
			// Loss1 is the first stage after the generator, so its maximum needs no shift, only
			// restriction to the segments. Null when undefined.
			FrequencyLogMagnitudeSeries maxSeries = MeasurementSettings.Loss1FactorData.GetMaxPowerLimit(double.MaxValue, true);
			FrequencyLogMagnitudeSeries powerMeter = null;
			if (maxSeries != null && maxSeries.Count > 0)
			{
				List<FrequencySegment> notOverlapFilterSegments = MeasurementSettings.GetFrequencyTable(Instruments).GetNotOverlappingSegments();
				powerMeter = Utils.CreateFrSegmentsSeries(maxSeries, notOverlapFilterSegments);
				powerMeter.AmplitudeUnit = LogUnit.dBm;
				powerMeter.Name = "Loss 1 out";
			}
			return powerMeter;
		}

		[MethodImpl(MethodImplOptions.NoInlining)] public FrequencyLogMagnitudeSeries GetSignalGeneratorMaxPowerLimit()
		{
			// Taken as stored, without segment restriction or shift, because its values are
			// already at the level every other branch is shifted to.
			FrequencyLogMagnitudeSeries signalGenerator = (FrequencyLogMagnitudeSeries)MeasurementSettings.SGPowerData[0].GetSeries("Max");
			if (signalGenerator != null)
			{
				signalGenerator = signalGenerator.Copy(false);
				signalGenerator.Name = "Signal Generator";
			}
			return signalGenerator;
		}

		[MethodImpl(MethodImplOptions.NoInlining)] public FrequencyLogMagnitudeSeries GetMaxPowerLimit()
		{
			// Pointwise minimum of all ten branches, in generator-side dBm. The Loss4, Loss3,
			// Loss2 and Loss1 branches can be null when those stages have no maximum. The Name of
			// the resulting series is read by CalculateMaxFieldStrength as the limiting branch.
			return (FrequencyLogMagnitudeSeries)GetPowerMeterMaxPowerLimit().GetIntersectionMin(GetLoss4MaxPowerLimit()).GetIntersectionMin(GetGTEMMaxPowerLimit()).GetIntersectionMin(GetLoss3MaxPowerLimit()).GetIntersectionMin(GetDCMaxPowerLimit()).GetIntersectionMin(GetLoss2MaxPowerLimit()).GetIntersectionMin(GetAmplifierOutputPowerLimit()).GetIntersectionMin(GetAmplifierInputMaxPowerLimit()).GetIntersectionMin(GetLoss1MaxPowerLimit()).GetIntersectionMin(GetSignalGeneratorMaxPowerLimit());
		}

		/// <summary>
		/// Runs the range checks before any calculation, so missing frequency coverage fails early.
		/// Then it computes the max before the min; any failure in either is rethrown as an
		/// ArgumentException with the original kept as the inner exception.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)] public void CalculateFieldStrengthLimits()
		{
			SettingsCheck.CheckRange(MeasurementSettings.Loss1FactorData, MeasurementSettings.FrequencyRange);
			SettingsCheck.CheckRange(MeasurementSettings.Loss2FactorData, MeasurementSettings.FrequencyRange);
			SettingsCheck.CheckRange(MeasurementSettings.Loss3FactorData, MeasurementSettings.FrequencyRange);
			SettingsCheck.CheckRange(MeasurementSettings.Loss4FactorData, MeasurementSettings.FrequencyRange);
			SettingsCheck.CheckRange(MeasurementSettings.P6PowerData, MeasurementSettings.FrequencyRange);
			// The amplifier series are checked as compiled for the current frequency bands, not as
			// stored in the settings.
			SettingsCheck.CheckRange(GetPowerAmplifierPowerSeries(), MeasurementSettings.FrequencyRange);
			SettingsCheck.CheckRange(GetPowerAmplifierGainSeries(), MeasurementSettings.FrequencyRange);
			SettingsCheck.CheckRange(MeasurementSettings.SGPowerData, MeasurementSettings.FrequencyRange);
			
			try
			{
				CalculateMaxFieldStrength();
				CalculateMinFieldStrength();
			}
			catch(Exception ex)
			{
				throw new ArgumentException("Fieldstrength limits calculation error: " + ex.Message, ex);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)] public void CalculateMaxFieldStrength()
		{
			// Walks the generator-side maximum forward through the chain: P2 after Loss1, P3 after
			// the amplifier gain, P4 after Loss2, P5 after Thru, and P6 after Loss3 at the cell
			// input. E1 is the field that P6 produces.
			FrequencyLogMagnitudeSeries maxPowerLimitS = GetMaxPowerLimit();
			FrequencyLogMagnitudeSeries loss1maxS = (FrequencyLogMagnitudeSeries)MeasurementSettings.Loss1FactorData.GetIntersectingFactorData().GetDefaultSeries(true);
			FrequencyLogMagnitudeSeries loss2maxS = (FrequencyLogMagnitudeSeries)MeasurementSettings.Loss2FactorData.GetIntersectingFactorData().GetDefaultSeries(true);
			FrequencyLogMagnitudeSeries loss3maxS = (FrequencyLogMagnitudeSeries)MeasurementSettings.Loss3FactorData.GetIntersectingFactorData().GetDefaultSeries(true);

			// Example: limit 0 dBm, Loss1 1 dB, gain 40 dB, Loss2 1 dB, Thru 0.5 dB and Loss3 1.5
			// dB give P2 −1, P3 39, P4 38, P5 37.5 and P6 36 dBm.
			FrequencyLogMagnitudeSeries p2 = (FrequencyLogMagnitudeSeries)maxPowerLimitS.GetIntersectionDifference(loss1maxS);
			FrequencyLogMagnitudeSeries p3 = (FrequencyLogMagnitudeSeries)p2.GetIntersectionSum(GetPowerAmplifierGainSeries());
			FrequencyLogMagnitudeSeries p4 = (FrequencyLogMagnitudeSeries)p3.GetIntersectionDifference(loss2maxS);
			FrequencyLogMagnitudeSeries thruSeries = (FrequencyLogMagnitudeSeries)MeasurementSettings.DCFactorData.GetBundleWithGivenSeries("Thru").GetIntersectingFactorData().GetDefaultSeries();
			FrequencyLogMagnitudeSeries p5 = (FrequencyLogMagnitudeSeries)p4.GetIntersectionDifference(thruSeries);
			FrequencyLogMagnitudeSeries p6 = (FrequencyLogMagnitudeSeries)p5.GetIntersectionDifference(loss3maxS);

			FrequencyFieldStrengthDataSeries maxE1S = new FrequencyFieldStrengthDataSeries("Max fieldstrength", p6.FrequencyUnit, FieldStrengthUnit.Vperm);
			// One field value per frequency point of P6. ECalc0 throws if the normalized factors
			// don't cover a point, and that aborts the whole calculation.
			for (int k = 0; k < p6.Count; k++)
			{
				FrequencyMagnitude frequency = new FrequencyMagnitude(p6.GetX(k), maxE1S.FrequencyUnit);
				// ECalc0 takes dBm. Converting to dBW first would understate the power by 30 dB.
				double fieldStrength = ECalc0((double)((LogMagnitude)p6.GetAmplitudeMagnitude(k)).GetValue(LogUnit.dBm).Value, frequency);
				// frequency was built in p6's unit, so its value equals p6.GetX(k).
				maxE1S.Add(Convert.ToDecimal(frequency.Value), Convert.ToDecimal(fieldStrength));
			}

			GTEMCellFieldstrengthLimitsCalculationData fieldstrengthLimitsCalculationData = new GTEMCellFieldstrengthLimitsCalculationData
			{
				P2 = p2,
				P3 = p3,
				P4 = p4,
				P5 = p5,
				P6 = p6,
				E1 = maxE1S,
				LimitingBranchName = maxPowerLimitS.Name
			};
			// These names overwrite the Name on the series objects held in the result record.
			fieldstrengthLimitsCalculationData.P2.Name = "P2";
			fieldstrengthLimitsCalculationData.P3.Name = "P3";
			fieldstrengthLimitsCalculationData.P4.Name = "P4";
			fieldstrengthLimitsCalculationData.P5.Name = "P5";
			fieldstrengthLimitsCalculationData.P6.Name = "P6";
			fieldstrengthLimitsCalculationData.E1.Name = "E1 max";

			// Published only after every step succeeded, so a failed run leaves the previous max
			// data in place.
			MaxCellFieldstrengthCalculationData = fieldstrengthLimitsCalculationData;
		}

		[MethodImpl(MethodImplOptions.NoInlining)] public void CalculateMinFieldStrength()
		{
			// Computes the lowest usable power at the cell input as the highest of three floors:
			// the generator's minimum carried forward through the chain, the amplifier noise, and
			// the power meter's minimum.
			List<FrequencySegment> gtemFilterSegments = MeasurementSettings.GetFrequencyTable(Instruments).GetNotOverlappingSegments();
			FrequencyLogMagnitudeSeries loss1maxS = (FrequencyLogMagnitudeSeries)MeasurementSettings.Loss1FactorData.GetIntersectingFactorData().GetDefaultSeries(true);
			FrequencyLogMagnitudeSeries loss2maxS = (FrequencyLogMagnitudeSeries)MeasurementSettings.Loss2FactorData.GetIntersectingFactorData().GetDefaultSeries(true);
			FrequencyLogMagnitudeSeries loss3maxS = (FrequencyLogMagnitudeSeries)MeasurementSettings.Loss3FactorData.GetIntersectingFactorData().GetDefaultSeries(true);
			FrequencyLogMagnitudeSeries loss4maxS = (FrequencyLogMagnitudeSeries)MeasurementSettings.Loss4FactorData.GetIntersectingFactorData().GetDefaultSeries(true);
			FrequencyLogMagnitudeSeries fwdSeries = (FrequencyLogMagnitudeSeries)MeasurementSettings.DCFactorData.GetBundleWithGivenSeries("Fwd").GetIntersectingFactorData().GetDefaultSeries();
			FrequencyLogMagnitudeSeries thruSeries = (FrequencyLogMagnitudeSeries)MeasurementSettings.DCFactorData.GetBundleWithGivenSeries("Thru").GetIntersectingFactorData().GetDefaultSeries();

			// Generator minimum, shifted forward: minus Loss1, plus gain, minus Loss2, minus Thru,
			// minus Loss3. For example, −130 dBm with Loss1 1, gain 40, Loss2 1, Thru 0.5 and
			// Loss3 1.5 gives −94 dBm.
			FrequencyLogMagnitudeSeries signalGenerator = (FrequencyLogMagnitudeSeries)Utils.CreateFrSegmentsSeries((FrequencyLogMagnitudeSeries)MeasurementSettings.SGPowerData[0].GetSeries("Min"), gtemFilterSegments).GetIntersectionDifference(loss1maxS).GetIntersectionSum(GetPowerAmplifierGainSeries()).GetIntersectionDifference(loss2maxS).GetIntersectionDifference(thruSeries).GetIntersectionDifference(loss3maxS);
			signalGenerator.Name = "Signal Generator";

			PowerAmplifierDriver driver = (PowerAmplifierDriver)Instruments.GetPowerAmplifierDriver(true);
			// The noise level comes from the amplifier's "Noise Power" parameter; without it, the
			// calculation stops with ArgumentException.
			PowerRange noisePower = driver.DeviceParameters.Get<PowerRange>("Noise Power");
			if (noisePower == null)
				throw new ArgumentException("Noise Power parameter not defined in the power amplifier.");
			// Noise starts at the amplifier output, so only Loss2, Thru and Loss3 are subtracted;
			// for example, −60 dBm becomes −63 dBm with the losses above.
			FrequencyLogMagnitudeSeries amplifierNoise = (FrequencyLogMagnitudeSeries)Utils.CreateFrSegmentsSeries(noisePower.Magnitude, gtemFilterSegments).GetIntersectionDifference(loss2maxS).GetIntersectionDifference(thruSeries).GetIntersectionDifference(loss3maxS);
			amplifierNoise.Name = "Amplifier Noise";

			// Meter minimum, shifted back through Loss4 and Fwd to the DC input and then forward
			// through Thru and Loss3. For example, −70 dBm with Loss4 3 and Fwd 30 gives −39 dBm.
			FrequencyLogMagnitudeSeries powerMeter = (FrequencyLogMagnitudeSeries)Utils.CreateFrSegmentsSeries((FrequencyLogMagnitudeSeries)MeasurementSettings.P6PowerData[0].GetSeries("Min"), gtemFilterSegments).GetIntersectionSum(loss4maxS).GetIntersectionSum(fwdSeries).GetIntersectionDifference(thruSeries).GetIntersectionDifference(loss3maxS);
			powerMeter.Name = "Power Meter";

			// Pointwise maximum, because the weakest usable signal must clear every floor. With
			// the three example values −94, −63 and −39, the power meter sets the minimum at −39
			// dBm.
			FrequencyLogMagnitudeSeries minPowerLimitS = FrequencyLogMagnitudeSeries.GetIntersectionMax(new FrequencyLogMagnitudeSeries[] { signalGenerator, amplifierNoise, powerMeter });

			FrequencyFieldStrengthDataSeries minE1S2 = new FrequencyFieldStrengthDataSeries("Min fieldstrength", minPowerLimitS.FrequencyUnit, FieldStrengthUnit.Vperm);
			for (int i = 0; i < minPowerLimitS.Count; i++)
			{
				FrequencyMagnitude frequency = new FrequencyMagnitude(minPowerLimitS.GetX(i), minE1S2.FrequencyUnit);
				double fieldStrength = ECalc0((double)((LogMagnitude)minPowerLimitS.GetAmplitudeMagnitude(i)).GetValue(LogUnit.dBm).Value, frequency);
				// Uses the X values of minPowerLimitS directly; minE1S2 was created in the same
				// frequency unit.
				minE1S2.Add(minPowerLimitS.GetX(i), Convert.ToDecimal(fieldStrength));
			}

			// Only E1 and the limiting branch are set; the per-stage series stay null for the min
			// result.
			GTEMCellFieldstrengthLimitsCalculationData fieldstrengthLimitsCalculationData = new GTEMCellFieldstrengthLimitsCalculationData
			{
				P2 = null,
				P3 = null,
				LimitingBranchName = minPowerLimitS.Name,
				E1 = minE1S2
			};
			fieldstrengthLimitsCalculationData.E1.Name = "E1 min";

			MinCellFieldstrengthCalculationData = fieldstrengthLimitsCalculationData;
		}

		/// <summary>
		/// Returns the generator-side power in dBm needed for a target field, using the normalized
		/// Z factor. The factor is converted with 1e-6 × 10^(dB/20). For example, a 120 dB factor
		/// gives 1, so 10 V/m needs 100 W, which is 50 dBm; Loss 3 is then added. A frequency
		/// outside the factor series makes .Value throw.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)] public double PTarget(double EtargetValue, FrequencyMagnitude frequency)	// target frequency field E
		{
			FrequencyFieldStrengthDataSeries beta = (FrequencyFieldStrengthDataSeries)MeasurementSettings.CellConfig.NormalizedFieldstrength.GetNormZSeries();
			decimal? beta_opt = beta.GetYInterpolated((decimal)frequency.GetValue(beta.FrequencyUnit));

			double betaV = 0.000001 * Math.Pow(10, (Convert.ToDouble(beta_opt.Value)) / 20);
			double pow = Math.Pow((EtargetValue / betaV), 2);
			FrequencyLogMagnitudeSeries loss3 = (FrequencyLogMagnitudeSeries)MeasurementSettings.Loss3FactorData.GetIntersectingFactorData().GetDefaultSeries(true);

			decimal? aa = loss3.GetYInterpolated((decimal)frequency.GetValue(loss3.FrequencyUnit));
			double calculatedLoss = Convert.ToDouble(aa.Value);
			return UnitConversions.WattTodBm(pow) + calculatedLoss;
		}

		[MethodImpl(MethodImplOptions.NoInlining)] public double ECalc(double P, FrequencyMagnitude frequency)
		{
			// Converts a power meter reading P into the field it implies, using the first DC
			// factor entry directly rather than a bundle selected by series name.
			FactorData dcFactorData = MeasurementSettings.DCFactorData[0];
			FrequencyLogMagnitudeSeries S21Fwd = (FrequencyLogMagnitudeSeries)dcFactorData.GetSeries("Fwd");
			XYDataSeries ThruSeries = (XYDataSeries)dcFactorData.GetSeries("Thru");
			// The frequency is converted once, to the Fwd series unit, and that one value is used
			// for every interpolation below.
			decimal frequency2 = Convert.ToDecimal(frequency.GetValue(S21Fwd.FrequencyUnit));
			decimal? aa = S21Fwd.GetYInterpolated(frequency2);
			// GetYInterpolated results are read with .Value, so a frequency without an
			// interpolated value throws InvalidOperationException.
			double S21FwdV = Convert.ToDouble(aa.Value);
			aa = ThruSeries.GetYInterpolated(frequency2);
			double ThruV = Convert.ToDouble(aa.Value);

			FrequencyLogMagnitudeSeries lossSeries;

			lossSeries = (FrequencyLogMagnitudeSeries)MeasurementSettings.Loss3FactorData.GetIntersectingFactorData().GetDefaultSeries(true);
			aa = lossSeries.GetYInterpolated(frequency2);
			double Loss3V = Convert.ToDouble(aa.Value);

			lossSeries = (FrequencyLogMagnitudeSeries)MeasurementSettings.Loss4FactorData.GetIntersectingFactorData().GetDefaultSeries(true);
			aa = lossSeries.GetYInterpolated(frequency2);
			double Loss4V = Convert.ToDouble(aa.Value);

			// Same path as the power meter floor in CalculateMinFieldStrength: reading plus Loss4
			// plus Fwd gives the DC input, and minus Thru and Loss3 gives the cell input. Example:
			// 0 + 3 + 30 − 0.5 − 1.5 = 31 dBm.
			return ECalc0(P + Loss4V + S21FwdV - ThruV - Loss3V, frequency);
		}

		/// <summary>
		/// P is in dBm, as dBToWatt takes it. The field is sqrt(watts) × the normalized factor. For
		/// an E probe the factor is the magnitude of the X, Y and Z factors, so 30 dBm with factors
		/// 3, 4 and 0 gives 1 × 5 = 5 V/m. For an H probe only Z is used.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)] public double ECalc0(double P, FrequencyMagnitude frequency)		// field calculation
		{
			FrequencyFieldStrengthDataSeries normXSeries = (FrequencyFieldStrengthDataSeries)MeasurementSettings.CellConfig.NormalizedFieldstrength.GetNormXSeries();
			FrequencyFieldStrengthDataSeries normYSeries = (FrequencyFieldStrengthDataSeries)MeasurementSettings.CellConfig.NormalizedFieldstrength.GetNormYSeries();
			FrequencyFieldStrengthDataSeries normZSeries = (FrequencyFieldStrengthDataSeries)MeasurementSettings.CellConfig.NormalizedFieldstrength.GetNormZSeries();
			decimal? value = normXSeries.GetYInterpolated((decimal)frequency.GetValue(normXSeries.FrequencyUnit));

			// Only the X factor lookup is checked here; a missing Y or Z value surfaces as
			// InvalidOperationException from .Value instead.
			if (!value.HasValue)
			{
				throw new ArgumentException("Unable to get GTEM normalized fieldstrength factor for " + frequency?.ToString());
			}

			double normXV = Convert.ToDouble(value.Value);
			value = normYSeries.GetYInterpolated((decimal)frequency.GetValue(normYSeries.FrequencyUnit));
			double normYV = Convert.ToDouble(value.Value);
			value = normZSeries.GetYInterpolated((decimal)frequency.GetValue(normZSeries.FrequencyUnit));
			double normZV = Convert.ToDouble(value.Value);

			double powerPotV = UnitConversions.dBToWatt(P);
			// The probe type is read from the field probe driver on every call, so both limit
			// loops depend on a probe being configured.
			FieldProbeSpecification.FIELDPROBETYPE fieldProbeType = Instruments.GetFieldProbeDriver(true).Probe.FieldProbeType;
			switch (fieldProbeType)
			{
				case FieldProbeSpecification.FIELDPROBETYPE.E: // compute field from normX, normY and normZ
					return Math.Sqrt(powerPotV) * Math.Sqrt(normXV * normXV + normYV * normYV + normZV * normZV);
				case FieldProbeSpecification.FIELDPROBETYPE.H: // use normZ
					return Math.Sqrt(powerPotV) * normZV;
				default:
					// Any probe type other than E or H stops the calculation.
					throw new Exception("Unknown probe type " + fieldProbeType.ToString());
			}
		}

		/// <summary>
		/// Checks that the chain and probe respond to a signal at the lowest frequency of the max
		/// power limit. It places the probe, takes reference readings with the signal off, then
		/// raises the level in 10 dB steps until the readings rise enough. It stops with an
		/// exception if a step would pass the maximum.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)] public GTEMCellFunctionalityCheckResult RunFunctionalityCheck(FieldAxis fieldAxis)
		{
			ISingleFrequencySignalGeneratorDriver sGenerator = (ISingleFrequencySignalGeneratorDriver)Instruments.GetSingleFrequencySignalGeneratorDriver(false);
			SpectrumAnalyzerSFDriver spectrumAnalyzerSF = (SpectrumAnalyzerSFDriver)Instruments.GetSpectrumAnalyzerSFDriver(false);
			// At least one signal source is required; the spectrum analyzer's tracking generator
			// stands in for the generator when no generator is set.
			if (sGenerator == null && spectrumAnalyzerSF == null)
				throw new ArgumentException("Signal generator or spectrum analyzer with tracking generator must be set.");

			PowerAmplifierDriver amplifier = (PowerAmplifierDriver)Instruments.GetPowerAmplifierDriver(false);
			PowerMeterDriver powerMeter = (PowerMeterDriver)Instruments.GetPowerMeterDriver(false);
			// Readings come from the power meter when present, otherwise from the spectrum
			// analyzer.
			if (powerMeter == null && spectrumAnalyzerSF == null)
				throw new ArgumentException("Power meter or spectrum analyzer must be set.");

			FieldProbeDriver fieldProbe = (FieldProbeDriver)Instruments.GetFieldProbeDriver(true);

			// Place probe in position for the check
			AntennaTurntableDriver turntable = (AntennaTurntableDriver)Instruments.GetAntennaTurntableDriver(false);
			// Without a motorized turntable, the user positions the probe; Cancel aborts the check
			// with an exception before any signal is applied.
			if (turntable == null || turntable.Manual)	// manual position
			{
				if (MessageBox.Show("Please set axis position to " + fieldAxis.ToString(), "Probe Position", MessageBoxButton.OKCancel, MessageBoxImage.Information) == MessageBoxResult.Cancel)
					throw new Exception("Measurement interrupted by user.");
			}
			else
				turntable.MoveToPosition(fieldProbe.GetAxisAngle(fieldAxis), true, false);

			// Set after positioning and before the reference reading, so the reference and all
			// later readings use the same axis.
			fieldProbe.FieldAxisToMeasure = fieldAxis;

			// The casts to int drop any fraction of a millisecond.
			int delay1Ms = (int)MeasurementSettings.Delay1.Magnitude.GetValue(TimeUnit.ms).Value;
			int delay2Ms = (int)MeasurementSettings.Delay2.Magnitude.GetValue(TimeUnit.ms).Value;

			// The whole max limit is computed, but only its first point is used: its frequency for
			// tuning and its level as the ceiling.
			FrequencyLogMagnitudeSeries maxPowerLimit = GetMaxPowerLimit();
			FrequencyMagnitude freq1 = (FrequencyMagnitude)maxPowerLimit.GetFrequencyMagnitude(0);	// low frequency
			LogMagnitude maxPowerLevel = (LogMagnitude)maxPowerLimit.GetAmplitudeMagnitude(0);	// LogMagnitude at low frequency
			SetFrequencyOnDevices(freq1);

			// The amplifier is optional; when present, it is started for the configured range and
			// bands before the settle delay.
			if (amplifier != null)
				amplifier.Start(MeasurementSettings.FrequencyRange.ToDeviceParameter(), MeasurementSettings.GetFrequencyTable(Instruments).GetFrequencyBands(amplifier.DeviceType));

			Thread.Sleep(delay1Ms); // allow to settle

			// Reference readings before the signal is applied
			LogMagnitude referencePower;
			// The reference is read before the generator is started, so it captures the level with
			// no applied signal.
			if (powerMeter != null)
				referencePower = (LogMagnitude)powerMeter.Start();
			else
				referencePower = (LogMagnitude)spectrumAnalyzerSF.Start();

			FieldStrengthMagnitude referenceFieldStrength = null;
			// A manual probe gives no reading, and the loop below then judges by power alone.
			if (!fieldProbe.Manual)
				referenceFieldStrength = (FieldStrengthMagnitude)fieldProbe.ReadData().Total;

			// Initial level check
			LogMagnitude powerLevel = (LogMagnitude)MeasurementSettings.InitialPower.Magnitude.GetCopy();
			decimal warningLevel = -20;
			// Levels above −20 dBm need a Yes from the user, and No is the default button; a level
			// above the ceiling fails regardless of the answer.
			if (powerLevel.GetValue(LogUnit.dBm) > warningLevel &&
				MessageBox.Show("Initial signal generator level is > " + warningLevel.ToString() + "dBm, use this value anyway?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.No)
				throw new Exception("Safety check failed.");
			if (powerLevel.GetValue(LogUnit.dBm) > maxPowerLevel.GetValue(LogUnit.dBm))
				throw new Exception("Safety check failed.");

			LogMagnitudeParameter powerLevelParameter = new LogMagnitudeParameter("PowerLevel", powerLevel, null, null);
			// The generator is started only after its level is set; the spectrum analyzer path
			// only sets the level.
			if (sGenerator != null)
			{
				sGenerator.SetPowerLevel(powerLevelParameter);
				sGenerator.Start();
			}
			else
				spectrumAnalyzerSF.SetPowerLevel(powerLevelParameter);

			LogMagnitude measuredPower;
			FieldStrengthMagnitude measuredFieldStrength = null;
			while (true)
			{
				Thread.Sleep(delay2Ms); // allow to settle

				if (powerMeter != null)
					measuredPower = (LogMagnitude)powerMeter.Start();
				else
					measuredPower = (LogMagnitude)spectrumAnalyzerSF.Start();

				if (!fieldProbe.Manual)
					measuredFieldStrength = (FieldStrengthMagnitude)fieldProbe.ReadData().Total;

				// Check that the power reading and the probe respond to the signal
				if (measuredFieldStrength != null && referenceFieldStrength != null)
				{
					// Stops once the reading is more than 10 units above the reference and, when
					// both field readings exist, the field more than doubles. For example, a
					// reference of −60 needs a reading above −50.
					if (measuredPower.Value > referencePower.Value + 10 && measuredFieldStrength.Value > 2 * referenceFieldStrength.Value)
						break;
				}
				else if (measuredPower.Value > referencePower.Value + 10)
					break;

				// Raise the level by 10 dB unless the maximum would be exceeded
				if (powerLevel.GetValue(LogUnit.dBm) + 10 > maxPowerLevel.GetValue(LogUnit.dBm))
					throw new Exception("Safety check failed.");

				// The stepped level is wrapped in a new parameter each time before it is sent to
				// the active source.
				powerLevel.Value = powerLevel.Value + 10;
				powerLevelParameter = new LogMagnitudeParameter("PowerLevel", powerLevel, null, null);
				if (sGenerator != null)
					sGenerator.SetPowerLevel(powerLevelParameter);
				else
					spectrumAnalyzerSF.SetPowerLevel(powerLevelParameter);
			}

			// Returns the final level, the last readings and the full max limit; the field
			// strength is null when the probe is manual.
			return new GTEMCellFunctionalityCheckResult(powerLevel, measuredPower, measuredFieldStrength, maxPowerLimit);
		}
	}
}
