/*
 * Works out the weakest and strongest field a TEM cell can produce from the chain signal
 * generator, loss 1, amplifier, loss 2, cell, loss 3 and power meter, and checks that chain on
 * real hardware. Each power limit is referred back to the signal generator output, and
 * GetMaxPowerLimit takes their pointwise minimum. CalculateMaxFieldStrength then carries that
 * minimum forward to the cell input (P2, P3, P4) and turns it into V/m. CalculateMinFieldStrength
 * does the same for the largest of three lower bounds. Both read the shared instruments and
 * settings and store their results in the two calculation-data properties. The static helpers fill
 * those settings from the connected drivers or from a schema, so they run before any calculation.
 */
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Devices;
using Elvadex.MeasurementLogic.Parameters;
using PowerRange = Elvadex.Hardware.Drivers.Parameter.PowerRange;
using Elvadex.MeasurementLogic.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Elvadex.MeasurementLogic.Procedures
{
    /// <summary>
    /// Binds one instrument set to one settings object, both fixed at construction. Every limit and
    /// field value is recomputed from them on each call, and the two result properties are only
    /// replaced by the Calculate methods.
    /// </summary>
    public class TEMCellProcedures
    {
        readonly DevicesCombination instruments;
        readonly ITEMCellMeasurementSetings measurementSettings;

        public static bool DEBUG = true;
        public TEMCellProcedures(DevicesCombination instruments, ITEMCellMeasurementSetings measurementSetings)
        {
            this.measurementSettings = measurementSetings;
            this.instruments = instruments;
        }

        public DevicesCombination Instruments { get { return instruments; } }
        public ITEMCellMeasurementSetings MeasurementSettings { get { return measurementSettings; } }
        public TEMCellFieldstrengthLimitsCalculationData MinCellFieldstrengthCalculationData { get; protected set; }
        public TEMCellFieldstrengthLimitsCalculationData MaxCellFieldstrengthCalculationData { get; protected set; }

        /// <summary>
        /// Sets power meter, amplifier and signal generator power data in measurement settings.
        /// </summary>
        public static void InstrumentsToMeasurementSettings(DevicesCombination instruments, ITEMCellMeasurementSetings measurementSettings)
        {
            // The power meter data is rebuilt on every call, unlike the amplifier and generator
            // data below, which are kept while the device name still matches.
            PowerMeterDriver powerMeter = instruments.GetDriverInstance<PowerMeterDriver>();
            string dataName = "Powermeter power limits";
            if (powerMeter != null)
                measurementSettings.P6PowerData = Common.CreateLossFactorData(dataName, powerMeter.GetPowerSeries(), powerMeter, false);
            else
                measurementSettings.P6PowerData = Common.CreateLossFactorData(dataName, FrequencyLogMagnitudeSeries.CreateMinMaxSeries(-10000, 10000), null, false);

            PowerAmplifierDriver amplifier = instruments.GetDriverInstance<PowerAmplifierDriver>();
            if (amplifier != null)
            {
                // Stored amplifier data is replaced only when there is none or when it belongs to
                // a device with another name. Data already set up for the same amplifier survives
                // repeated calls.
                if (object.ReferenceEquals(measurementSettings.AmplifierPowerData, null) || measurementSettings.AmplifierPowerData.DeviceName != amplifier.DeviceName)
                {
                    measurementSettings.AmplifierPowerData = Common.CreateLossFactorData("Amplifier power", amplifier.GetPowerSeries(), amplifier, true);
                    measurementSettings.AmplifierGainData = Common.CreateLossFactorData("Amplifier gain", amplifier.GetGainSeries(), amplifier, true);
                }
            }
            else
            {
                // Without an amplifier the power data is a max-only series and the gain is a zero
                // series, so the gain terms in the later chains add nothing.
                measurementSettings.AmplifierPowerData = Common.CreateLossFactorData("Amplifier power", FrequencyLogMagnitudeSeries.CreateMaxSeries(10000), null, true);
                measurementSettings.AmplifierGainData = Common.CreateLossFactorData("Amplifier gain", FrequencyLogMagnitudeSeries.CreateZeroSeries(), null, true);
            }

            SignalGeneratorDriver sg = instruments.GetDriverInstance<SignalGeneratorDriver>();
            dataName = "Signal generator power limits";
            if (sg != null)
            {
                // Same rule as for the amplifier: a generator with an unchanged device name keeps
                // its stored power data.
                if (object.ReferenceEquals(measurementSettings.SGPowerData, null) || measurementSettings.SGPowerData.DeviceName != sg.DeviceName)
                {
                    measurementSettings.SGPowerData = Common.CreateLossFactorData(dataName, sg.GetPowerSeries(), sg, false);
                }
            }
            else
                measurementSettings.SGPowerData = Common.CreateLossFactorData(dataName, FrequencyLogMagnitudeSeries.CreateMaxSeries(10000), null, false);
        }
        /// <summary>
        /// Builds a new instrument set and copies the schema's data into the settings. Any
        /// exception is shown to the user and not rethrown, so callers cannot tell whether it
        /// succeeded.
        /// </summary>
        public static void ApplySchema(TEMCellSchemaSettings schemaSettings, DevicesCombination instruments, System.Predicate<DevicesCombination> instrumentsSetter, ITEMCellMeasurementSetings measurementSettings, DeviceDriverPool deviceDriverPool)
        {
            try
            {
                List<DeviceDriver> devDrivers = new List<DeviceDriver>();
                foreach (DeviceDriver iDriver in instruments.DeviceDrivers)
                {
                    // Drivers are matched by DeviceTypeName, so a schema entry replaces every
                    // current driver of that type, and all other drivers are carried over
                    // unchanged.
                    if (!schemaSettings.DeviceInfos.ContainsKey(iDriver.DeviceTypeName)) //driver not defined in schema, needs to be used as is
                        devDrivers.Add(iDriver);
                }

                //apply
                foreach (var kvp in schemaSettings.DeviceInfos)
                {
                    var iDevInfo = kvp.Value;
                    // One fresh driver is created from the pool for each schema entry. If creation
                    // throws, neither the instruments nor the settings have been changed yet.
                    DeviceDriver dd = deviceDriverPool.CreateDriverInstance(iDevInfo);

                    devDrivers.Add(dd);
                }
                // The caller decides where the new combination is stored, and the predicate's
                // boolean result is ignored. The settings below are assigned only after this call
                // returns.
                instrumentsSetter(new DevicesCombination(devDrivers.ToArray()));

                // These are plain assignments of the schema's objects, and the power meter data
                // and the frequency settings are left as they were.
                measurementSettings.SGPowerData = schemaSettings.SGPowerData;
                measurementSettings.AmplifierPowerData = schemaSettings.AmplifierPowerData;
                measurementSettings.AmplifierGainData = schemaSettings.AmplifierGainData;
                measurementSettings.Loss1FactorData = schemaSettings.Loss1FactorData;
                measurementSettings.Loss2FactorData = schemaSettings.Loss2FactorData;
                measurementSettings.Loss3FactorData = schemaSettings.Loss3FactorData;
                measurementSettings.CellConfig = schemaSettings.TemCellConfig;
            }
            catch (Exception ex)
            {
                ApplicationMessageHandler.ShowError(ex);
            }
        }

        public void SetFrequencyOnDevices(FrequencyMagnitude freq)
        {
            Common.SetFrequencyOnDevices(freq, this.Instruments);
        }

        /// <summary>
        /// Checks the range of every series first and only then calculates the max and min limits.
        /// CheckRange failures are outside the try and propagate unchanged.
        /// </summary>
        public void CalculateFieldStrengthLimits()
        {
            //check if data series are within frequency range - it is not necessary to have datasheet with the full range for these factors, only the used fragments are checked here
            SettingsCheck.CheckRange(MeasurementSettings.Loss1FactorData, MeasurementSettings.FrequencyRange);
            // The amplifier series are compiled by the driver before checking, so the checked data
            // is the same data the limit chains use.
            SettingsCheck.CheckRange(MeasurementSettings.Loss2FactorData, MeasurementSettings.FrequencyRange);
            SettingsCheck.CheckRange(MeasurementSettings.Loss3FactorData, MeasurementSettings.FrequencyRange);
            SettingsCheck.CheckRange(MeasurementSettings.P6PowerData, MeasurementSettings.FrequencyRange);
            SettingsCheck.CheckRange(GetPowerAmplifierPowerSeries(), MeasurementSettings.FrequencyRange);
            SettingsCheck.CheckRange(GetPowerAmplifierGainSeries(), MeasurementSettings.FrequencyRange);
            SettingsCheck.CheckRange(MeasurementSettings.SGPowerData, MeasurementSettings.FrequencyRange);

            // Max runs before min. If the min calculation fails,
            // MaxCellFieldstrengthCalculationData already holds the new result while the min
            // result keeps its previous value.
            try
            {
                CalculateMaxFieldStrength();
                CalculateMinFieldStrength();
            }
            catch (Exception ex)
            {
                // Calculation failures are rewrapped with a fixed prefix on the message, and the
                // original exception is kept as the inner exception.
                throw new ArgumentException("Fieldstrength limits calculation error: " + ex.Message, ex);
            }
        }

        #region Power limits
        /// <summary>
        /// Gets just the power amplifier gain factor data series.
        /// </summary>
        public FrequencyLogMagnitudeSeries GetPowerAmplifierGainSeries()
        {
            PowerAmplifierDriver amp = (PowerAmplifierDriver)this.Instruments.GetPowerAmplifierDriver(true);
            // The stored gain data is compiled over the frequency bands that the frequency table
            // gives for the amplifier's device type. This runs again on every call, and
            // GetMaxPowerLimit triggers it several times.
            return amp.CompileSeries(MeasurementSettings.AmplifierGainData.GetDefaultSeries(), MeasurementSettings.GetFrequencyTable(Instruments).GetFrequencyBands(amp.DeviceType));
        }
        /// <summary>
        /// Gets just the power amplifier power factor data series.
        /// </summary>
        public FrequencyLogMagnitudeSeries GetPowerAmplifierPowerSeries()
        {
            PowerAmplifierDriver amp = (PowerAmplifierDriver)this.Instruments.GetPowerAmplifierDriver(true);
            return amp.CompileSeries(MeasurementSettings.AmplifierPowerData.GetDefaultSeries(), MeasurementSettings.GetFrequencyTable(Instruments).GetFrequencyBands(amp.DeviceType));
        }

        public FrequencyLogMagnitudeSeries GetPowerMeterMaxPowerLimit()
        {
            // GetNotOverlappingSegments gives the frequency grid that every limit series is built
            // on, so that the pointwise minimum compares like points.
            var freqs = MeasurementSettings.GetFrequencyTable(Instruments).GetNotOverlappingSegments();
            // Takes the power meter maximum and walks it back to the generator: + loss 3 + loss 2
            // − gain + loss 1. For example, a 20 dBm meter maximum with loss 3 = 30, loss 2 = 1,
            // gain = 40 and loss 1 = 2 dB allows 20 + 30 + 1 − 40 + 2 = 13 dBm at the generator.
            FrequencyLogMagnitudeSeries pmMaxLimit = (FrequencyLogMagnitudeSeries)Utils.CreateFrSegmentsSeries((FrequencyLogMagnitudeSeries)MeasurementSettings.P6PowerData[0].GetSeries("Max"), freqs)
                        .GetIntersectionSum(MeasurementSettings.Loss3FactorData.GetIntersectingFactorData().GetDefaultSeries())
                        .GetIntersectionSum(MeasurementSettings.Loss2FactorData.GetIntersectingFactorData().GetDefaultSeries())
                        .GetIntersectionDifference(GetPowerAmplifierGainSeries())
                        .GetIntersectionSum(MeasurementSettings.Loss1FactorData.GetIntersectingFactorData().GetDefaultSeries());
            pmMaxLimit.AmplitudeUnit = LogUnit.dBm;
            pmMaxLimit.Name = "Power Meter";
            return (FrequencyLogMagnitudeSeries)pmMaxLimit;
        }

        /// <summary>
        /// Gets the maximum power allowed by the loss 3 input rating in frequency dependency.
        /// </summary>
        /// <returns>null if no loss 3 power limit is defined</returns>
        public FrequencyLogMagnitudeSeries GetLoss3MaxPowerLimit()
        {
            FrequencyLogMagnitudeSeries loss3ExpectedMax = null;
            // An empty or missing loss 3 rating makes this method return null, and that null is
            // passed on as one operand of the minimum in GetMaxPowerLimit.
            FrequencyLogMagnitudeSeries loss3InMax = this.MeasurementSettings.Loss3FactorData.GetMaxPowerLimit(double.MaxValue, true); //max loss3 input power rating
            if (loss3InMax == null || loss3InMax.Count <= 0)
                return loss3ExpectedMax;

            var freqs = MeasurementSettings.GetFrequencyTable(Instruments).GetNotOverlappingSegments();
            // The loss 3 input rating referred back to the generator: + loss 2 − gain + loss 1.
            // Loss 3 itself is not added because the rating applies at its own input.
            loss3ExpectedMax = (FrequencyLogMagnitudeSeries)Utils.CreateFrSegmentsSeries(loss3InMax, freqs)
                             .GetIntersectionSum(this.MeasurementSettings.Loss2FactorData.GetIntersectingFactorData().GetDefaultSeries())
                             .GetIntersectionDifference(GetPowerAmplifierGainSeries())
                             .GetIntersectionSum(this.MeasurementSettings.Loss1FactorData.GetIntersectingFactorData().GetDefaultSeries());
            loss3ExpectedMax.AmplitudeUnit = LogUnit.dBm;
            loss3ExpectedMax.Name = "Loss 3 out";

            return loss3ExpectedMax;
        }

        public FrequencyLogMagnitudeSeries GetLoss2MaxPowerLimit()
        {
            FrequencyLogMagnitudeSeries maxLimitFreqDependency = null;
            // Same null rule as for loss 3 when no loss 2 rating exists.
            FrequencyLogMagnitudeSeries maxLimitL2 = this.MeasurementSettings.Loss2FactorData.GetMaxPowerLimit(double.MaxValue, true); //max loss2 input power rating
            if (maxLimitL2 == null || maxLimitL2.Count <= 0)
                return maxLimitFreqDependency;

            var freqs = MeasurementSettings.GetFrequencyTable(Instruments).GetNotOverlappingSegments();
            // The loss 2 input rating referred back to the generator: − gain + loss 1. For
            // example, 50 dBm − 40 + 2 gives 12 dBm at the generator.
            maxLimitFreqDependency = (FrequencyLogMagnitudeSeries)Utils.CreateFrSegmentsSeries(maxLimitL2, freqs)
                .GetIntersectionDifference(GetPowerAmplifierGainSeries())
                .GetIntersectionSum(this.MeasurementSettings.Loss1FactorData.GetIntersectingFactorData().GetDefaultSeries());
            maxLimitFreqDependency.AmplitudeUnit = LogUnit.dBm;
            maxLimitFreqDependency.Name = "Loss 2 out";

            return maxLimitFreqDependency;
        }

        /// <summary>
        /// Gets the maximum power limit given by the amplifier output power.
        /// </summary>
        /// <returns>power limit series (data series has always unit LogUnit.dBm)</returns>
        public FrequencyLogMagnitudeSeries GetAmplifierOutputPowerLimit()
        {
            var freqs = MeasurementSettings.GetFrequencyTable(Instruments).GetNotOverlappingSegments();
            // The amplifier's rated output power referred back to the generator: − gain + loss 1.
            FrequencyLogMagnitudeSeries maxOutPowerLimit = (FrequencyLogMagnitudeSeries)Utils.CreateFrSegmentsSeries(GetPowerAmplifierPowerSeries(), freqs).GetIntersectionDifference(GetPowerAmplifierGainSeries()).GetIntersectionSum(this.MeasurementSettings.Loss1FactorData.GetIntersectingFactorData().GetDefaultSeries());
            maxOutPowerLimit.AmplitudeUnit = LogUnit.dBm;
            maxOutPowerLimit.Name = "Amplifier output";
            return (FrequencyLogMagnitudeSeries)maxOutPowerLimit;
        }

        /// <summary>
        /// Gets the amplifier input power limit (max).
        /// </summary>
        public FrequencyLogMagnitudeSeries GetAmplifierInputMaxPowerLimit()
        {
            var freqs = MeasurementSettings.GetFrequencyTable(Instruments).GetNotOverlappingSegments();
            PowerAmplifierDriver amplifierDriver = this.Instruments.GetPowerAmplifierDriver(true);

            // The amplifier must define this parameter; otherwise GetMaxPowerLimit, and with it
            // every calculation and the functionality check, throws here.
            if (!amplifierDriver.DeviceParameters.Parameters.ContainsKey("Max Input"))
                throw new ArgumentException("MAXINPUT parameter not defined in the power amplifier.");

            // The amplifier's maximum input plus loss 1 gives the generator level at which that
            // input is reached.
            FrequencyLogMagnitudeSeries ampInMax = (FrequencyLogMagnitudeSeries)Utils.CreateFrSegmentsSeries(((PowerRange)amplifierDriver.DeviceParameters.Parameters["Max Input"]).Max, freqs).GetIntersectionSum(this.MeasurementSettings.Loss1FactorData.GetIntersectingFactorData().GetDefaultSeries());
            ampInMax.AmplitudeUnit = LogUnit.dBm;
            ampInMax.Name = "Amplifier input";
            return (FrequencyLogMagnitudeSeries)ampInMax;
        }

        public FrequencyLogMagnitudeSeries GetLoss1MaxPowerLimit()
        {
            // Loss 1 sits directly after the generator, so its rating is used without any
            // correction. It is only spread over the frequency grid, and null is returned when no
            // rating exists.
            FrequencyLogMagnitudeSeries loss1MaxLimit = this.MeasurementSettings.Loss1FactorData.GetMaxPowerLimit(double.MaxValue, true);
            FrequencyLogMagnitudeSeries loss1MaxLimitFreqDependency = null;
            if (loss1MaxLimit != null && loss1MaxLimit.Count > 0)
            {
                var freqs = MeasurementSettings.GetFrequencyTable(Instruments).GetNotOverlappingSegments();
                loss1MaxLimitFreqDependency = Utils.CreateFrSegmentsSeries(loss1MaxLimit, freqs);
                loss1MaxLimitFreqDependency.AmplitudeUnit = LogUnit.dBm;
                loss1MaxLimitFreqDependency.Name = "Loss 1 out";
            }
            return loss1MaxLimitFreqDependency;
        }

        /// <summary>
        /// Gets the maximum signal generator power allowed in frequency dependency.
        /// </summary>
        /// <returns>null if no signal generator power limit is defined</returns>
        public FrequencyLogMagnitudeSeries GetSignalGeneratorMaxPowerLimit()
        {
            // Only the first entry of SGPowerData is read. The name is set on the result of Copy
            // rather than on the series held in the settings.
            FrequencyLogMagnitudeSeries sgMax = (FrequencyLogMagnitudeSeries)this.MeasurementSettings.SGPowerData[0].GetSeries("Max");
            if (sgMax != null)
            {
                sgMax = sgMax.Copy(false);
                sgMax.Name = "Signal Generator";
            }
            return sgMax;
        }

        public FrequencyLogMagnitudeSeries GetMaxPowerLimit()
        {
            // Pointwise minimum over seven branches, all expressed at the generator output,
            // starting from the power meter branch. CalculateMaxFieldStrength reads the Name of
            // the result as the branch that limits the power.
            return (FrequencyLogMagnitudeSeries)GetPowerMeterMaxPowerLimit()
                .GetIntersectionMin(GetLoss3MaxPowerLimit())
                .GetIntersectionMin(GetLoss2MaxPowerLimit())
                .GetIntersectionMin(GetAmplifierOutputPowerLimit())
                .GetIntersectionMin(GetAmplifierInputMaxPowerLimit())
                .GetIntersectionMin(GetLoss1MaxPowerLimit())
                .GetIntersectionMin(GetSignalGeneratorMaxPowerLimit());
        }
        #endregion

        #region FIELD STRENGTH CALCULATION
        public void CalculateMaxFieldStrength()
        {
            FrequencyLogMagnitudeSeries maxPower = this.GetMaxPowerLimit();

            //short names for writing math equation
            FrequencyLogMagnitudeSeries loss1 = this.MeasurementSettings.Loss1FactorData.GetIntersectingFactorData().GetDefaultSeries(true);
            // Loss 1 and loss 2 are read for use in the forward chain from the generator to the
            // cell.
            FrequencyLogMagnitudeSeries loss2 = this.MeasurementSettings.Loss2FactorData.GetIntersectingFactorData().GetDefaultSeries(true);

            // Forward chain: P2 follows loss 1, P3 follows the amplifier and P4 follows loss 2 at
            // the cell input. For example, 13 dBm − 2 gives 11, then + 40 gives 51, then − 1 gives
            // P4 = 50 dBm.
            FrequencyLogMagnitudeSeries p2 = (FrequencyLogMagnitudeSeries)maxPower.GetIntersectionDifference(loss1);
            FrequencyLogMagnitudeSeries p3 = (FrequencyLogMagnitudeSeries)p2.GetIntersectionSum(GetPowerAmplifierGainSeries());
            FrequencyLogMagnitudeSeries p4 = (FrequencyLogMagnitudeSeries)p3.GetIntersectionDifference(loss2);

            // The field series is in V/m and follows P4's frequency unit and points one-to-one.
            FrequencyFieldStrengthDataSeries e1FieldStrengthData = new FrequencyFieldStrengthDataSeries("Max fieldstrength", p4.FrequencyUnit, FieldStrengthUnit.Vperm);
            for (int i = 0; i < p4.Count; i++)
            {
                decimal freq = p4.GetX(i);
                // GetECalculated takes dBm, so each P4 point is converted from its own unit first;
                // passing dBW here would give a field 30 dB too low in power.
                double ecalcp = GetECalculated((double)p4.GetAmplitudeMagnitude(i).GetValue(LogUnit.dBm).Value);
                e1FieldStrengthData.Add(freq, Convert.ToDecimal(ecalcp));
            }

            // The names are set on the same series objects computed above, so p2, p3 and p4 are
            // renamed as well.
            TEMCellFieldstrengthLimitsCalculationData maxFieldStrData = new TEMCellFieldstrengthLimitsCalculationData();
            maxFieldStrData.P2 = p2;
            maxFieldStrData.P2.Name = "P2";
            maxFieldStrData.P3 = p3;
            maxFieldStrData.P3.Name = "P3";
            maxFieldStrData.P4 = p4;
            maxFieldStrData.P4.Name = "P4";
            maxFieldStrData.E1 = e1FieldStrengthData;
            maxFieldStrData.E1.Name = "E1 max";
            // The limiting branch name is read before the series are stored, from the minimum
            // series that GetMaxPowerLimit returned.
            maxFieldStrData.LimitingBranchName = maxPower.Name;
            MaxCellFieldstrengthCalculationData = maxFieldStrData;
        }

        public void CalculateMinFieldStrength()
        {
            // The minimum field is the highest of three floors, all compared on the same frequency
            // grid.
            var freqs = MeasurementSettings.GetFrequencyTable(Instruments).GetNotOverlappingSegments();
            FrequencyLogMagnitudeSeries loss1 = this.MeasurementSettings.Loss1FactorData.GetIntersectingFactorData().GetDefaultSeries(true);
            FrequencyLogMagnitudeSeries loss2 = this.MeasurementSettings.Loss2FactorData.GetIntersectingFactorData().GetDefaultSeries(true);
            FrequencyLogMagnitudeSeries loss3 = this.MeasurementSettings.Loss3FactorData.GetIntersectingFactorData().GetDefaultSeries(true);

            // The generator's minimum level carried forward to the cell input: − loss 1 + gain −
            // loss 2. Only the first SGPowerData entry's Min series is used.
            FrequencyLogMagnitudeSeries freqsAndMinGen = (FrequencyLogMagnitudeSeries)Utils.CreateFrSegmentsSeries((FrequencyLogMagnitudeSeries)this.MeasurementSettings.SGPowerData[0].GetSeries("Min"), freqs)
                .GetIntersectionDifference(loss1)
                .GetIntersectionSum(GetPowerAmplifierGainSeries())
                .GetIntersectionDifference(loss2);
            freqsAndMinGen.Name = "Signal Generator";

            // The amplifier must define Noise Power. Get returns null when it is missing, and that
            // case is turned into an exception.
            PowerRange noisePower = Instruments.GetPowerAmplifierDriver(true).DeviceParameters.Get<PowerRange>("Noise Power");
            if (noisePower == null)
                throw new ArgumentException("Noise Power parameter not defined in the power amplifier.");
            // The amplifier's noise power after loss 2 is a floor that no lower drive level can
            // get below.
            FrequencyLogMagnitudeSeries amplifierNoise = (FrequencyLogMagnitudeSeries)Utils.CreateFrSegmentsSeries(noisePower.Magnitude, freqs).GetIntersectionDifference(loss2);
            amplifierNoise.Name = "Amplifier Noise";

            // The power meter minimum plus loss 3 is the lowest cell output power the meter can
            // still read.
            FrequencyLogMagnitudeSeries freqsAndMinPowerMeter = (FrequencyLogMagnitudeSeries)Utils.CreateFrSegmentsSeries((FrequencyLogMagnitudeSeries)this.MeasurementSettings.P6PowerData[0].GetSeries("Min"), freqs).GetIntersectionSum(loss3);
            freqsAndMinPowerMeter.Name = "Power Meter";

            // Per frequency the largest floor wins. For example, the generator at −7, noise at −20
            // and the meter at −10 dBm give −7 dBm. CalculateMinFieldStrength reads the Name of
            // the result as the limiting branch.
            FrequencyLogMagnitudeSeries minPower = FrequencyLogMagnitudeSeries.GetIntersectionMax(new FrequencyLogMagnitudeSeries[] { freqsAndMinGen, amplifierNoise, freqsAndMinPowerMeter });

            FrequencyFieldStrengthDataSeries e1FieldStrengthData = new FrequencyFieldStrengthDataSeries("Min fieldstrength", minPower.FrequencyUnit, FieldStrengthUnit.Vperm);
            for (int i = 0; i < minPower.Count; i++)
            {
                decimal freq = minPower.GetX(i);
                // Each point is converted to dBm before calculating, as GetECalculated requires.
                double eCalc = GetECalculated((double)minPower.GetAmplitudeMagnitude(i).GetValue(LogUnit.dBm).Value);
                e1FieldStrengthData.Add(freq, Convert.ToDecimal(eCalc));
            }

            //find minimum cell field strength restriction, minimum is based on noise of amplifier plus testing device loss
            TEMCellFieldstrengthLimitsCalculationData minFieldStrData = new TEMCellFieldstrengthLimitsCalculationData();
            // The minimum branch exists only at cell-input level, so there are no P2 and P3 values
            // for it.
            minFieldStrData.P2 = null;
            minFieldStrData.P3 = null;
            minFieldStrData.LimitingBranchName = minPower.Name;
            minFieldStrData.P4 = minPower;
            minFieldStrData.P4.Name = "P4";
            minFieldStrData.E1 = e1FieldStrengthData;
            minFieldStrData.E1.Name = "E1 min";

            MinCellFieldstrengthCalculationData = minFieldStrData;
        }

        /// <summary>
        /// Turns a power meter reading into the field in the cell. Loss 3, interpolated at the
        /// given frequency, is added back to obtain the cell output power. For example, −10 dBm +
        /// 40 dB gives 30 dBm, which is 70.7 V/m with the cell in the summary below.
        /// </summary>
        public double ECalc(double P, FrequencyMagnitude frequency)
        {
            FrequencyLogMagnitudeSeries dummyMaxPowerData = this.MeasurementSettings.Loss3FactorData.GetIntersectingFactorData().GetDefaultSeries(true);
            // The frequency is converted into the loss series' unit before interpolation. A null
            // interpolation result makes .Value throw.
            decimal? loss3Value = dummyMaxPowerData.GetYInterpolated(frequency.GetValue(dummyMaxPowerData.FrequencyUnit).Value);

            return GetECalculated(P + (double)loss3Value.Value);
        }

        /// <summary>
        /// Field in the cell from the input power: E = sqrt(P * Z) / d, where d is half of the b
        /// dimension. Example: b of 30 dBm is 1 W; with Z = 50 Ohm and b = 0.2 m (d = 0.1 m), E =
        /// sqrt(50) / 0.1, about 70.7 V/m.
        /// </summary>
        private double GetECalculated(double b)
        {
            // Despite its name, E holds the power in watts here; only the returned value is a
            // field.
            double E = Elvadex.Common.Data.UnitConversions.dBToWatt(b);
            double Z = (double)this.MeasurementSettings.CellConfig.Impedance.Magnitude.GetValue(ImpedanceUnit.Ohm).Value;
            // Impedance and b in CellConfig must be set. A zero b makes d zero, and the double
            // division then gives infinity instead of throwing.
            double d = (double)this.MeasurementSettings.CellConfig.b.Magnitude.GetValue(DistanceUnit.m).Value / 2;
            return Math.Sqrt(E * Z) / d;
        }
        #endregion
        /// <summary>
        /// Inverse of ECalc: the power meter reading, in dBm, expected for a target field. P =
        /// (E·d)² / Z in watts, converted to dBm, minus loss 3 at that frequency. For example, 70.7
        /// V/m with d = 0.1 m and Z = 50 Ohm gives 1 W, which is 30 dBm, and with 40 dB of loss 3
        /// the result is −10 dBm.
        /// </summary>
        public double PTarget(double EtargetValue, FrequencyMagnitude frequency)
        {
            double Z2 = (double)this.MeasurementSettings.CellConfig.Impedance.Magnitude.GetValue(ImpedanceUnit.Ohm).Value;
            double d = (double)this.MeasurementSettings.CellConfig.b.Magnitude.GetValue(DistanceUnit.m).Value / 2;
            double EpowerMax = Math.Pow((EtargetValue * d), 2) / Z2;
            FrequencyLogMagnitudeSeries loss3 = this.MeasurementSettings.Loss3FactorData.GetIntersectingFactorData().GetDefaultSeries(true);
            // loss3Value first holds the frequency in the loss series' unit and is then
            // overwritten with the interpolated loss at that frequency.
            decimal? loss3Value = frequency.GetValue(loss3.FrequencyUnit);
            loss3Value = loss3.GetYInterpolated(loss3Value.Value);
            double loss3P = (double)loss3Value.Value;
            return Elvadex.Common.Data.UnitConversions.WattTodBm(EpowerMax) - loss3P;
        }

        #region FUCNTIONALITY CHECK
        /// <summary>
        /// Raises the source power in steps until the power meter and the field probe respond.
        /// </summary>
        /// <param name="fieldAxis">mandatory if antenna turntable is set and enabled</param>
        public TEMCellFunctionalityCheckResult RunFunctionalityCheck(FieldAxis? fieldAxis)
        {
            // Each step raises the source by 10 dB. The check passes when the meter reads more
            // than 10 above its baseline and, when probe values exist, the field is more than
            // twice its initial value.
            const int KADDPOWERUPPERINDBM = 10;
            const int KMULTIPLYPOWERUPPERINVOLTS = 2;

            // The source is either a signal generator or a spectrum analyzer's tracking generator,
            // and readings come from the power meter or else the spectrum analyzer. At least one
            // of each is required.
            ISingleFrequencySignalGeneratorDriver sg = Instruments.GetSingleFrequencySignalGeneratorDriver(false);
            SpectrumAnalyzerSFDriver sa = Instruments.GetSpectrumAnalyzerSFDriver(false);
            if ((sg == null) && (sa == null))
                throw new ArgumentException("Signal generator or spectrum analyzer with tracking generator must be set.");

            PowerAmplifierDriver amplifier = Instruments.GetPowerAmplifierDriver(false);
            PowerMeterDriver pMeter = Instruments.GetPowerMeterDriver(false);

            if ((pMeter == null) && (sa == null))
                throw new ArgumentException("Power meter or spectrum analyzer must be set.");
            FieldProbeDriver probe = Instruments.GetFieldProbeDriver(true);
            AntennaTurntableDriver tntbl = Instruments.GetAntennaTurntableDriver(false);

            // With an axis given, a missing or manual turntable needs the user to confirm the
            // position, where Cancel aborts. Otherwise the turntable moves to the probe's angle
            // for that axis before the probe is told which axis to measure.
            if (fieldAxis.HasValue)
            {
                if (tntbl == null || tntbl.Manual)
                {
                    if (MessageBox.Show("Please set axis position to " + fieldAxis.ToString(), "Probe Position", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.Cancel)
                    {
                        throw new Exception("Measurement interrupted by user.");
                    }
                }
                else
                    tntbl.MoveToPosition(probe.GetAxisAngle(fieldAxis.Value), true, false);


                probe.FieldAxisToMeasure = fieldAxis.Value;
            }

            int delay1Ms = (int)MeasurementSettings.Delay1.Magnitude.GetValue(TimeUnit.ms).Value;
            int delay2Ms_before = (int)MeasurementSettings.Delay2.Magnitude.GetValue(TimeUnit.ms).Value;
            // Only the first point of the max power limit is used: the test runs at its frequency,
            // and its power is the ceiling for every level set below.
            FrequencyLogMagnitudeSeries maxPower = GetMaxPowerLimit();
            FrequencyMagnitude minFreq = maxPower.GetFrequencyMagnitude(0);
            LogMagnitude minPower = maxPower.GetAmplitudeMagnitude(0);

            // The baseline reading is taken after the amplifier starts and after Delay1, but
            // before the source level is set and the generator is started.
            SetFrequencyOnDevices(minFreq);
            if (amplifier != null)
                amplifier.Start(this.MeasurementSettings.FrequencyRange.ToDeviceParameter(), MeasurementSettings.GetFrequencyTable(Instruments).GetFrequencyBands(amplifier.DeviceType));
            System.Threading.Thread.Sleep(delay1Ms);
            LogMagnitude pMeterMeasuredPowerBefore = pMeter == null ? sa.Start() : pMeter.Start();

            FieldStrengthMagnitude initialFieldStrength = null;
            // With a manual probe no initial field exists, so the loop below decides on the power
            // reading alone.
            if (!probe.Manual)
                initialFieldStrength = probe.ReadData().Total;
            //else leave it as null because probe is in manual mode

            //SG safety check, just to notify
            LogMagnitude sgPower = this.MeasurementSettings.InitialPower.Magnitude.GetCopy();
            // Levels above −20 dBm need the user's consent, with No as the default. Levels above
            // the first-point ceiling always abort.
            decimal safetyCheckPower = -20;
            if (sgPower.GetValue(LogUnit.dBm) > safetyCheckPower)
                if (MessageBox.Show("Initial signal generator level is > " + safetyCheckPower.ToString() + "dBm, use this value anyway?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No) == MessageBoxResult.No)
                    throw new Exception("Safety check failed.");
            if (sgPower.GetValue(LogUnit.dBm) > minPower.GetValue(LogUnit.dBm))
                throw new Exception("Safety check failed.");

            LogMagnitudeParameter p = new LogMagnitudeParameter("PowerLevel", sgPower, null, null);
            // A generator gets the level and is then started. Without one, the level goes to the
            // spectrum analyzer, whose Start call is also used for the readings.
            if (sg != null)
                sg.SetPowerLevel(p);

            if (sg != null)
                sg.Start();
            if (sg == null)
                sa.SetPowerLevel(p);

            // Despite its name, this is the commanded source level and the same object as sgPower.
            // InitialPower was read through GetCopy, and the loop then raises this object's Value
            // in place.
            LogMagnitude pMeterPower = sgPower;
            LogMagnitude pMeterMeasuredPowerAfter = null;
            FieldStrengthMagnitude probeMeasuredStrengthAfter = null;
            // Each pass waits Delay2, reads again and stops on success; otherwise it raises the
            // level by one step. The loop ends only by break or by exception.
            while (true)
            {
                System.Threading.Thread.Sleep(delay2Ms_before);

                pMeterMeasuredPowerAfter = pMeter == null ? sa.Start() : pMeter.Start();

                if (!probe.Manual)
                    probeMeasuredStrengthAfter = probe.ReadData().Total;

                if ((probeMeasuredStrengthAfter != null) && (initialFieldStrength != null))
                {
                    // Both readings are compared as raw values with the baseline readings taken
                    // earlier. Doubling the field corresponds to about 6 dB.
                    if ((pMeterMeasuredPowerAfter.Value > pMeterMeasuredPowerBefore.Value + KADDPOWERUPPERINDBM) && (probeMeasuredStrengthAfter.Value > KMULTIPLYPOWERUPPERINVOLTS * initialFieldStrength.Value))
                        break;
                }
                else if (pMeterMeasuredPowerAfter.Value > pMeterMeasuredPowerBefore.Value + KADDPOWERUPPERINDBM)
                    break;

                // The step is refused before it would pass the ceiling. For example, with a 5 dBm
                // ceiling the level goes from −10 to 0 dBm, and the next step to 10 dBm throws.
                if (pMeterPower.GetValue(LogUnit.dBm).Value + KADDPOWERUPPERINDBM > minPower.GetValue(LogUnit.dBm).Value)//safety check, do not exceed the maximum allowed power
                    throw new Exception("Safety check failed.");
                pMeterPower.Value = pMeterPower.Value + KADDPOWERUPPERINDBM;
                p = new LogMagnitudeParameter("PowerLevel", pMeterPower, null, null);
                if (sg != null)
                    sg.SetPowerLevel(p);
                if (sg == null)
                    sa.SetPowerLevel(p);
            }
            // Returns the last commanded level, the last reading, the last field (null for a
            // manual probe) and the max power series used for the ceiling.
            return new TEMCellFunctionalityCheckResult(pMeterPower, pMeterMeasuredPowerAfter, probeMeasuredStrengthAfter, maxPower);
        }
        #endregion
    }
}
