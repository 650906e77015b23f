/*
 * Works out, per frequency, the highest and lowest power the transmit chain of an anechoic-chamber
 * field setup may use, turns them into field-strength limits, and runs a stepped power check
 * against a field probe. Each Get...MaxPowerLimit method takes one element's limit and refers it
 * back to generator level by adding the losses and coupler path ahead of that element and
 * subtracting the amplifier gain. GetMaxPowerLimit keeps the lowest of these limits.
 * CalculateMaxFieldStrength then walks that value forward to the antenna, while
 * CalculateMinFieldStrength takes the highest floor at the antenna. The static methods fill the
 * settings' power and gain data, which all instance methods then read through the constructor's
 * instruments and settings.
 */
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Algo;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Devices;
using Elvadex.MeasurementLogic.Parameters;
using PowerRange = Elvadex.Hardware.Drivers.Parameter.PowerRange;
using Elvadex.MeasurementLogic.Settings;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;

namespace Elvadex.MeasurementLogic.Procedures
{
    public class AnechoicChamberTransferStdProcedures
    {
        public static bool DEBUG = true;
        /// <summary>
        /// Instruments used by every instance method; read through the Instruments property.
        /// </summary>
        private readonly DevicesCombination Dcm;
        /// <summary>
        /// Settings holding the loss, coupler, antenna, power and gain data that every limit
        /// calculation reads.
        /// </summary>
        private readonly IAnechoicChamberTransferStdMeasurementSettings settings;

        public AnechoicChamberTransferStdProcedures(DevicesCombination instruments, IAnechoicChamberTransferStdMeasurementSettings measurementSetings)
        {
            Dcm = instruments;
            this.settings = measurementSetings;
        }

        public DevicesCombination Instruments => Dcm;

        public IAnechoicChamberTransferStdMeasurementSettings MeasurementSettings => settings;

        /// <summary>
        /// Results of CalculateMinFieldStrength and CalculateMaxFieldStrength. They stay null until
        /// that calculation has run once, and each run replaces them.
        /// </summary>
        public AnechoicChamberFieldstrengthLimitsCalculationData MinCellFieldstrengthCalculationData { get; protected set; }
        public AnechoicChamberFieldstrengthLimitsCalculationData MaxCellFieldstrengthCalculationData { get; protected set; }

        /// <summary>
        /// Fills the settings' power-limit and gain data from the drivers present in the
        /// instruments. P6PowerData is rebuilt on every call. The amplifier and signal-generator
        /// data are rebuilt only when they are missing or belong to a device with another
        /// DeviceName, so data already set for the same device is kept.
        /// </summary>
        public static void InstrumentsToMeasurementSettings(DevicesCombination instruments, IAnechoicChamberTransferStdMeasurementSettings measurementSettings)
        {
            PowerMeterDriver powerMeter = instruments.GetDriverInstance<PowerMeterDriver>();
            String powerlimitDataName = "Powermeter power limits";
            if (powerMeter != null)
            {
                measurementSettings.P6PowerData = Common.CreateLossFactorData(powerlimitDataName, powerMeter.GetPowerSeries(), powerMeter, false);
            }
            else
            {
                // With no power meter, the limit data is built from CreateMinMaxSeries(-10000,
                // 10000) with a null driver.
                measurementSettings.P6PowerData = Common.CreateLossFactorData(powerlimitDataName, FrequencyLogMagnitudeSeries.CreateMinMaxSeries(-10000, 10000), null, false);
            }

            PowerAmplifierDriver amplifier = instruments.GetDriverInstance<PowerAmplifierDriver>();
            if (amplifier != null)
            {
                // Power and gain are replaced together, but only the power data's DeviceName
                // decides whether both are rebuilt.
                if (measurementSettings.AmplifierPowerData == null || measurementSettings.AmplifierPowerData.DeviceName != amplifier.DeviceName)
                {
                    measurementSettings.AmplifierPowerData = Common.CreateLossFactorData("Amplifier power", amplifier.GetPowerSeries(), amplifier, true);
                    measurementSettings.AmplifierGainData = Common.CreateLossFactorData("Amplifier gain", amplifier.GetGainSeries(), amplifier, true);
                }
            }
            else
            {
                // With no amplifier, a zero gain series is used, so subtracting the gain later
                // leaves the other series unchanged.
                measurementSettings.AmplifierPowerData = Common.CreateLossFactorData("Amplifier power", FrequencyLogMagnitudeSeries.CreateMaxSeries(10000), null, true);
                measurementSettings.AmplifierGainData = Common.CreateLossFactorData("Amplifier gain", FrequencyLogMagnitudeSeries.CreateZeroSeries(), null, true);
            }

            SignalGeneratorDriver sgDriver = instruments.GetDriverInstance<SignalGeneratorDriver>();
            powerlimitDataName = "Signal generator power limits";
            if (sgDriver != null)
            {
                if (measurementSettings.SGPowerData == null || measurementSettings.SGPowerData.DeviceName != sgDriver.DeviceName)
                {
                    measurementSettings.SGPowerData = Common.CreateLossFactorData(powerlimitDataName, sgDriver.GetPowerSeries(), sgDriver, false);
                }
            }
            else
            {
                measurementSettings.SGPowerData = Common.CreateLossFactorData(powerlimitDataName, FrequencyLogMagnitudeSeries.CreateMaxSeries(10000), null, false);
            }
        }


        /// <summary>
        /// Rebuilds the instrument set from a schema and copies the schema's generator, amplifier
        /// and Loss1 to Loss4 data into the settings. Any exception is shown through
        /// ApplicationMessageHandler and not rethrown. P6PowerData, DCFactorData and
        /// TXAntennaFactor are not touched.
        /// </summary>
        public static void ApplySchema(AnechoicChamberSchemaSettings schemaSettings, DevicesCombination instruments, Predicate<DevicesCombination> instrumentsSetter, IAnechoicChamberTransferStdMeasurementSettings measurementSettings, DeviceDriverPool deviceDriverPool)
        {
            try
            {
                List<DeviceDriver> instrumentList = new List<DeviceDriver>();

                // Keeps each current driver whose DeviceTypeName is not a schema key. Schema
                // entries therefore replace the drivers of the types they name and leave the rest
                // in place.
                foreach (DeviceDriver dd in instruments.DeviceDrivers)
                {
                    if (!schemaSettings.DeviceInfos.ContainsKey(dd.DeviceTypeName))
                    {
                        instrumentList.Add(dd);
                    }
                }

                foreach (KeyValuePair<string, DeviceDriverInfo> schemaEntry in schemaSettings.DeviceInfos)
                {
                    DeviceDriverInfo deviceDriverInfo = schemaEntry.Value;
                    // A new driver instance is created for each schema entry. If one creation
                    // throws, the setter is never called and the settings are left unchanged.
                    DeviceDriver deviceDriver = deviceDriverPool.CreateDriverInstance(deviceDriverInfo);
                    instrumentList.Add(deviceDriver);
                }

                // The new combination is handed over through the caller's predicate, and its
                // return value is not checked. This object's own Instruments field is not changed.
                instrumentsSetter(new DevicesCombination(instrumentList.ToArray()));

                measurementSettings.SGPowerData = schemaSettings.SGPowerData;
                measurementSettings.AmplifierPowerData = schemaSettings.AmplifierPowerData;
                measurementSettings.AmplifierGainData = schemaSettings.AmplifierGainData;

                measurementSettings.Loss1FactorData = schemaSettings.Loss1FactorData;
                measurementSettings.Loss2FactorData = schemaSettings.Loss2FactorData;
                measurementSettings.Loss3FactorData = schemaSettings.Loss3FactorData;
                measurementSettings.Loss4FactorData = schemaSettings.Loss4FactorData;
            }
            catch (Exception ex)
            {
                ApplicationMessageHandler.ShowError(ex);
            }
        }

        public void SetFrequencyOnDevices(FrequencyMagnitude freq)
        {
            Common.SetFrequencyOnDevices(freq, Instruments);
        }

        /// <summary>
        /// Amplifier gain per frequency. CompileSeries merges the stored default gain series with
        /// the bands the frequency table assigns to this amplifier's device type. Every max limit
        /// and both field calculations call this, so an amplifier driver is needed for all of them.
        /// </summary>
        public FrequencyLogMagnitudeSeries GetPowerAmplifierGainSeries()
        {
            var amplifier = (PowerAmplifierDriver)Instruments.GetPowerAmplifierDriver(true);
            return amplifier.CompileSeries(MeasurementSettings.AmplifierGainData.GetDefaultSeries(), MeasurementSettings.GetFrequencyTable(Instruments).GetFrequencyBands(amplifier.DeviceType));
        }

        /// <summary>
        /// Same as the gain method, but for the amplifier's rated power series. It feeds the
        /// amplifier-output limit and the range check.
        /// </summary>
        public FrequencyLogMagnitudeSeries GetPowerAmplifierPowerSeries()
        {
            var amplifier = (PowerAmplifierDriver)Instruments.GetPowerAmplifierDriver(true);
            return amplifier.CompileSeries(MeasurementSettings.AmplifierPowerData.GetDefaultSeries(), MeasurementSettings.GetFrequencyTable(Instruments).GetFrequencyBands(amplifier.DeviceType));
        }

        /// <summary>
        /// Power-meter limit referred back to generator level. Meter max plus Loss4 plus the "Fwd"
        /// coupler path plus Loss2, minus amplifier gain, plus Loss1.
        /// </summary>
        public FrequencyLogMagnitudeSeries GetPowerMeterMaxPowerLimit()
        {
            List<FrequencySegment> fsList = MeasurementSettings.GetFrequencyTable(Instruments).GetNotOverlappingSegments();
            // CreateFrSegmentsSeries lays the limit over the table's non-overlapping segments so
            // the later sums line up with the measurement frequencies.
            var pl1 = Utils.CreateFrSegmentsSeries((FrequencyLogMagnitudeSeries)MeasurementSettings.P6PowerData[0].GetSeries("Max"), fsList).GetIntersectionSum((FrequencyLogMagnitudeSeries)MeasurementSettings.Loss4FactorData.GetIntersectingFactorData().GetDefaultSeries());
            FrequencyLogMagnitudeSeries attenuation = (FrequencyLogMagnitudeSeries)MeasurementSettings.DCFactorData.GetBundleWithGivenSeries("Fwd").GetIntersectingFactorData().GetDefaultSeries();
            var pl2 = pl1.GetIntersectionSum(attenuation).GetIntersectionSum((FrequencyLogMagnitudeSeries)MeasurementSettings.Loss2FactorData.GetIntersectingFactorData().GetDefaultSeries()).GetIntersectionDifference(GetPowerAmplifierGainSeries()).GetIntersectionSum((FrequencyLogMagnitudeSeries)MeasurementSettings.Loss1FactorData.GetIntersectingFactorData().GetDefaultSeries());
            pl2.AmplitudeUnit = LogUnit.dBm;
            pl2.Name = "Power Meter";
            return (FrequencyLogMagnitudeSeries)pl2;
        }

        /// <summary>
        /// Same referral as the power-meter method, starting from Loss4's own limit. Returns null
        /// when Loss4 reports no limit or an empty one.
        /// </summary>
        public FrequencyLogMagnitudeSeries GetLoss4MaxPowerLimit()
        {
            FrequencyLogMagnitudeSeries lim;
            FrequencyLogMagnitudeSeries series = null;

            lim = MeasurementSettings.Loss4FactorData.GetMaxPowerLimit(double.MaxValue, true);

            if (lim != null && lim.Count > 0)
            {
                List<FrequencySegment> fsList = MeasurementSettings.GetFrequencyTable(Instruments).GetNotOverlappingSegments();
                var pl1 = Utils.CreateFrSegmentsSeries(lim, fsList);
                FrequencyLogMagnitudeSeries attenuation = (FrequencyLogMagnitudeSeries)MeasurementSettings.DCFactorData.GetBundleWithGivenSeries("Fwd").GetIntersectingFactorData().GetDefaultSeries();
                var pl2 = pl1.GetIntersectionSum(attenuation).GetIntersectionSum((FrequencyLogMagnitudeSeries)MeasurementSettings.Loss2FactorData.GetIntersectingFactorData().GetDefaultSeries()).GetIntersectionDifference(GetPowerAmplifierGainSeries()).GetIntersectionSum((FrequencyLogMagnitudeSeries)MeasurementSettings.Loss1FactorData.GetIntersectingFactorData().GetDefaultSeries());
                pl2.AmplitudeUnit = LogUnit.dBm;
                pl2.Name = "Loss 4 out";
                series = (FrequencyLogMagnitudeSeries)pl2;
            }
            return series;
        }

        /// <summary>
        /// Antenna input limit referred back to generator level through Loss3, the "Thru" coupler
        /// path, Loss2, amplifier gain and Loss1. Example: antenna 40 dBm, Loss3 1 dB, Thru 0.5 dB,
        /// Loss2 2 dB, gain 50 dB, Loss1 1.5 dB gives 40 + 1 + 0.5 + 2 - 50 + 1.5 = -5 dBm at the
        /// generator.
        /// </summary>
        public FrequencyLogMagnitudeSeries GetAntennaMaxPowerLimit()
        {
            List<FrequencySegment> fsList = MeasurementSettings.GetFrequencyTable(Instruments).GetNotOverlappingSegments();
            // Only the first TX antenna factor entry supplies the limit.
            var pl1 = Utils.CreateFrSegmentsSeries((FrequencyLogMagnitudeSeries)MeasurementSettings.TXAntennaFactor[0].GetMaxPowerLimit(), fsList).GetIntersectionSum((FrequencyLogMagnitudeSeries)MeasurementSettings.Loss3FactorData.GetIntersectingFactorData().GetDefaultSeries());
            FrequencyLogMagnitudeSeries attenuation = (FrequencyLogMagnitudeSeries)MeasurementSettings.DCFactorData.GetBundleWithGivenSeries("Thru").GetIntersectingFactorData().GetDefaultSeries();
            var pl3 = pl1.GetIntersectionSum(attenuation).GetIntersectionSum((FrequencyLogMagnitudeSeries)MeasurementSettings.Loss2FactorData.GetIntersectingFactorData().GetDefaultSeries()).GetIntersectionDifference(GetPowerAmplifierGainSeries()).GetIntersectionSum((FrequencyLogMagnitudeSeries)MeasurementSettings.Loss1FactorData.GetIntersectingFactorData().GetDefaultSeries());
            pl3.AmplitudeUnit = LogUnit.dBm;
            pl3.Name = "Antenna";
            return (FrequencyLogMagnitudeSeries)pl3;
        }

        /// <summary>
        /// Loss3's own limit referred back along the same "Thru" path as the antenna. Returns null
        /// when Loss3 reports no limit.
        /// </summary>
        public FrequencyLogMagnitudeSeries GetLoss3MaxPowerLimit()
        {
            FrequencyLogMagnitudeSeries lim;
            FrequencyLogMagnitudeSeries series = null;

            lim = MeasurementSettings.Loss3FactorData.GetMaxPowerLimit(double.MaxValue, true);
            if (lim != null && lim.Count > 0)
            {
                List<FrequencySegment> fsList = MeasurementSettings.GetFrequencyTable(Instruments).GetNotOverlappingSegments();
                var pl1 = Utils.CreateFrSegmentsSeries(lim, fsList);
                FrequencyLogMagnitudeSeries attenuation = (FrequencyLogMagnitudeSeries)MeasurementSettings.DCFactorData.GetBundleWithGivenSeries("Thru").GetIntersectingFactorData().GetDefaultSeries();
                var pl3 = (FrequencyLogMagnitudeSeries)(pl1.GetIntersectionSum(attenuation).GetIntersectionSum((FrequencyLogMagnitudeSeries)MeasurementSettings.Loss2FactorData.GetIntersectingFactorData().GetDefaultSeries()).GetIntersectionDifference(GetPowerAmplifierGainSeries()).GetIntersectionSum((FrequencyLogMagnitudeSeries)MeasurementSettings.Loss1FactorData.GetIntersectingFactorData().GetDefaultSeries()));
                pl3.AmplitudeUnit = LogUnit.dBm;
                pl3.Name = "Loss 3 out";
                series = pl3;
            }
            return series;
        }

        /// <summary>
        /// Coupler limit. No coupler path is added because the limit is taken at the coupler
        /// itself; only Loss2, gain and Loss1 are applied.
        /// </summary>
        public FrequencyLogMagnitudeSeries GetDCMaxPowerLimit()
        {
            List<FrequencySegment> fsList = MeasurementSettings.GetFrequencyTable(Instruments).GetNotOverlappingSegments();
            var pl1 = Utils.CreateFrSegmentsSeries(MeasurementSettings.DCFactorData.GetMaxPowerLimit(double.MaxValue, true), fsList);
            var pl2 = pl1.GetIntersectionSum((FrequencyLogMagnitudeSeries)MeasurementSettings.Loss2FactorData.GetIntersectingFactorData().GetDefaultSeries());
            var pl3 = pl2.GetIntersectionDifference(GetPowerAmplifierGainSeries()).GetIntersectionSum((FrequencyLogMagnitudeSeries)MeasurementSettings.Loss1FactorData.GetIntersectingFactorData().GetDefaultSeries());
            pl3.AmplitudeUnit = LogUnit.dBm;
            pl3.Name = "DC out";
            return (FrequencyLogMagnitudeSeries)pl3;
        }

        /// <summary>
        /// Loss2's own limit. It sits after the amplifier, so only gain and Loss1 are applied.
        /// Returns null when there is no limit.
        /// </summary>
        public FrequencyLogMagnitudeSeries GetLoss2MaxPowerLimit()
        {
            FrequencyLogMagnitudeSeries lim;
            FrequencyLogMagnitudeSeries series = null;

            lim = MeasurementSettings.Loss2FactorData.GetMaxPowerLimit(double.MaxValue, true);
            if (lim != null && lim.Count > 0)
            {
                List<FrequencySegment> fsList = MeasurementSettings.GetFrequencyTable(Instruments).GetNotOverlappingSegments();
                series = (FrequencyLogMagnitudeSeries)Utils.CreateFrSegmentsSeries(lim, fsList).GetIntersectionDifference(GetPowerAmplifierGainSeries()).GetIntersectionSum((FrequencyLogMagnitudeSeries)MeasurementSettings.Loss1FactorData.GetIntersectingFactorData().GetDefaultSeries());
                series.AmplitudeUnit = LogUnit.dBm;
                series.Name = "Loss 2 out";
            }
            return series;
        }

        /// <summary>
        /// Amplifier rated output power referred back through gain and Loss1.
        /// </summary>
        public FrequencyLogMagnitudeSeries GetAmplifierOutputPowerLimit()
        {
            List<FrequencySegment> fsList = MeasurementSettings.GetFrequencyTable(Instruments).GetNotOverlappingSegments();
            var pl1 = Utils.CreateFrSegmentsSeries(GetPowerAmplifierPowerSeries(), fsList).GetIntersectionDifference(GetPowerAmplifierGainSeries()).GetIntersectionSum((FrequencyLogMagnitudeSeries)MeasurementSettings.Loss1FactorData.GetIntersectingFactorData().GetDefaultSeries());
            pl1.AmplitudeUnit = LogUnit.dBm;
            pl1.Name = "Amplifier output";
            return (FrequencyLogMagnitudeSeries)pl1;
        }

        /// <summary>
        /// Amplifier input limit. It sits before the gain, so only Loss1 is added. Throws
        /// ArgumentException when the amplifier parameters have no "Max Input" entry.
        /// </summary>
        public FrequencyLogMagnitudeSeries GetAmplifierInputMaxPowerLimit()
        {
            List<FrequencySegment> fsList = MeasurementSettings.GetFrequencyTable(Instruments).GetNotOverlappingSegments();
            var amplifier = Instruments.GetPowerAmplifierDriver(true);
            if (!((DeviceParameters)amplifier.DeviceParameters).Parameters.ContainsKey("Max Input"))
            {
                throw new System.ArgumentException("MAXINPUT parameter not defined in the power amplifier.");
            }
            var pl2 = Utils.CreateFrSegmentsSeries(((PowerRange)((DeviceParameters)amplifier.DeviceParameters).Parameters["Max Input"]).Max, fsList).GetIntersectionSum((FrequencyLogMagnitudeSeries)MeasurementSettings.Loss1FactorData.GetIntersectingFactorData().GetDefaultSeries());
            pl2.AmplitudeUnit = LogUnit.dBm;
            pl2.Name = "Amplifier input";
            return (FrequencyLogMagnitudeSeries)pl2;
        }

        /// <summary>
        /// Loss1's own limit needs no referral because Loss1 is the first element after the
        /// generator. Returns null when there is no limit.
        /// </summary>
        public FrequencyLogMagnitudeSeries GetLoss1MaxPowerLimit()
        {
            FrequencyLogMagnitudeSeries lim;
            FrequencyLogMagnitudeSeries series = null;

            lim = MeasurementSettings.Loss1FactorData.GetMaxPowerLimit(double.MaxValue, true);
            if (lim != null && lim.Count > 0)
            {
                List<FrequencySegment> fsList = MeasurementSettings.GetFrequencyTable(Instruments).GetNotOverlappingSegments();
                series = Utils.CreateFrSegmentsSeries(lim, fsList);
                series.AmplitudeUnit = LogUnit.dBm;
                series.Name = "Loss 1 out";
            }
            return series;
        }

        /// <summary>
        /// Generator's own max series, already at generator level. The stored series is not
        /// renamed; a Copy of it is renamed instead. Returns null when the settings have no "Max"
        /// series.
        /// </summary>
        public FrequencyLogMagnitudeSeries GetSignalGeneratorMaxPowerLimit()
        {
            FrequencyLogMagnitudeSeries pl1 = (FrequencyLogMagnitudeSeries)MeasurementSettings.SGPowerData[0].GetSeries("Max");
            if (pl1 != null)
            {
                pl1 = ObjectExtensions.Copy(pl1, false);
                pl1.Name = "Signal Generator";
            }
            return pl1;
        }

        /// <summary>
        /// Lowest allowed generator level per frequency across all ten branches. GetIntersectionMin
        /// is applied pairwise from left to right.
        /// </summary>
        public FrequencyLogMagnitudeSeries GetMaxPowerLimit()
        {
            return (FrequencyLogMagnitudeSeries)(GetPowerMeterMaxPowerLimit().GetIntersectionMin(GetLoss4MaxPowerLimit()).GetIntersectionMin(GetAntennaMaxPowerLimit()).GetIntersectionMin(GetLoss3MaxPowerLimit()).GetIntersectionMin(GetDCMaxPowerLimit())
                .GetIntersectionMin(GetLoss2MaxPowerLimit()).GetIntersectionMin(GetAmplifierOutputPowerLimit()).GetIntersectionMin(GetAmplifierInputMaxPowerLimit()).GetIntersectionMin(GetLoss1MaxPowerLimit()).GetIntersectionMin(GetSignalGeneratorMaxPowerLimit()));
        }

        /// <summary>
        /// Checks that every loss, power, gain and antenna data set covers the measurement
        /// frequency range, then runs the max and then the min calculation. A failure in either
        /// calculation is rethrown as ArgumentException with the original as inner exception. The
        /// range checks run outside the try, so their exceptions pass through unwrapped.
        /// </summary>
        public void CalculateFieldStrengthLimits(FrequencyFieldStrengthDataSeries normFSSeries)
        {
            SettingsCheck.CheckRange(MeasurementSettings.Loss1FactorData, MeasurementSettings.FrequencyRange);
            SettingsCheck.CheckRange(MeasurementSettings.Loss2FactorData, MeasurementSettings.FrequencyRange);
            SettingsCheck.CheckRange(MeasurementSettings.Loss3FactorData, MeasurementSettings.FrequencyRange);
            SettingsCheck.CheckRange(MeasurementSettings.Loss4FactorData, MeasurementSettings.FrequencyRange);
            SettingsCheck.CheckRange(MeasurementSettings.P6PowerData, MeasurementSettings.FrequencyRange);

            SettingsCheck.CheckRange(GetPowerAmplifierPowerSeries(), MeasurementSettings.FrequencyRange);
            SettingsCheck.CheckRange(GetPowerAmplifierGainSeries(), MeasurementSettings.FrequencyRange);

            SettingsCheck.CheckRange(MeasurementSettings.SGPowerData, MeasurementSettings.FrequencyRange);
            SettingsCheck.CheckRange(MeasurementSettings.TXAntennaFactor, MeasurementSettings.FrequencyRange);
            try
            {
                CalculateMaxFieldStrength(normFSSeries);
                CalculateMinFieldStrength(normFSSeries);
            }
            catch (Exception exc)
            {
                throw new System.ArgumentException("Fieldstrength limits calculation error: " + exc.Message, exc);
            }
        }

        /// <summary>
        /// Walks the max generator level forward to the antenna and turns it into field strength.
        /// P2 is after Loss1, P3 after the amplifier, P4 after Loss2, P5 after the "Thru" coupler
        /// path, and P6 at the antenna input. Example: -5 dBm minus 1.5 gives P2 = -6.5, plus 50
        /// gives P3 = 43.5, minus 2 gives P4 = 41.5, minus 0.5 gives P5 = 41, minus 1 gives P6 =
        /// 40.
        /// </summary>
        public void CalculateMaxFieldStrength(FrequencyFieldStrengthDataSeries normFSSeries)
        {
            FrequencyLogMagnitudeSeries maxPowerLimit = GetMaxPowerLimit();
            // GetDefaultSeries(true) is used for the losses here, while the limit methods call it
            // with no argument.
            FrequencyLogMagnitudeSeries loss1 = (FrequencyLogMagnitudeSeries)MeasurementSettings.Loss1FactorData.GetIntersectingFactorData().GetDefaultSeries(true);
            FrequencyLogMagnitudeSeries loss2 = (FrequencyLogMagnitudeSeries)MeasurementSettings.Loss2FactorData.GetIntersectingFactorData().GetDefaultSeries(true);
            FrequencyLogMagnitudeSeries loss3 = (FrequencyLogMagnitudeSeries)MeasurementSettings.Loss3FactorData.GetIntersectingFactorData().GetDefaultSeries(true);

            FrequencyLogMagnitudeSeries p2 = (FrequencyLogMagnitudeSeries)maxPowerLimit.GetIntersectionDifference(loss1);
            FrequencyLogMagnitudeSeries p3 = (FrequencyLogMagnitudeSeries)p2.GetIntersectionSum(GetPowerAmplifierGainSeries());
            FrequencyLogMagnitudeSeries p4 = (FrequencyLogMagnitudeSeries)p3.GetIntersectionDifference(loss2);
            FrequencyLogMagnitudeSeries attenuation = (FrequencyLogMagnitudeSeries)MeasurementSettings.DCFactorData.GetBundleWithGivenSeries("Thru").GetIntersectingFactorData().GetDefaultSeries();
            FrequencyLogMagnitudeSeries p5 = (FrequencyLogMagnitudeSeries)p4.GetIntersectionDifference(attenuation);
            FrequencyLogMagnitudeSeries p6 = (FrequencyLogMagnitudeSeries)p5.GetIntersectionDifference(loss3);

            var fsMaxSeries = new FrequencyFieldStrengthDataSeries("Max fieldstrength", p6.FrequencyUnit, FieldStrengthUnit.Vperm);

            // One field-strength point per P6 frequency. Norm field strength is interpolated at
            // that frequency in the norm series' own unit. The result is the square root of P6
            // converted by toW, times that norm value. Example: a point where toW gives 4 and the
            // norm is 5 V/m yields 2 * 5 = 10 V/m.
            for (int i = 0; i < p6.Count; i++)
            {
                FrequencyMagnitude freq = new FrequencyMagnitude(p6.GetX(i), fsMaxSeries.FrequencyUnit);
                double normFSInterpolated = Convert.ToDouble(normFSSeries.GetYInterpolated(Convert.ToDecimal(freq.GetValue(normFSSeries.FrequencyUnit))));
                double fieldStrength = Math.Sqrt(p6.GetAmplitudeMagnitude(i).toW()) * normFSInterpolated;
                fsMaxSeries.Add(Convert.ToDecimal(freq.Value), Convert.ToDecimal(fieldStrength));
            }

            var calculationData = new AnechoicChamberFieldstrengthLimitsCalculationData();
            calculationData.P2 = p2;
            calculationData.P2.Name = "P2";
            calculationData.P3 = p3;
            calculationData.P3.Name = "P3";
            calculationData.P4 = p4;
            calculationData.P4.Name = "P4";
            calculationData.P5 = p5;
            calculationData.P5.Name = "P5";
            calculationData.P6 = p6;
            calculationData.P6.Name = "P6";
            calculationData.E1 = fsMaxSeries;
            calculationData.E1.Name = "E1 max";
            // Takes the Name of the combined series from GetMaxPowerLimit as the limiting branch.
            calculationData.LimitingBranchName = maxPowerLimit.Name;
            MaxCellFieldstrengthCalculationData = calculationData;
        }

        /// <summary>
        /// Computes the lowest usable level at the antenna input as the highest of three floors,
        /// each carried forward to the antenna. The first is the generator minimum through Loss1,
        /// gain, Loss2, "Thru" and Loss3. The second is the amplifier noise power from the
        /// amplifier output through Loss2, "Thru" and Loss3. The third is the meter minimum moved
        /// back through Loss4 and "Fwd", then forward through "Thru" and Loss3. That floor is then
        /// turned into field strength the same way as the max.
        /// </summary>
        public void CalculateMinFieldStrength(FrequencyFieldStrengthDataSeries normFSSeries)
        {
            List<FrequencySegment> fsList = MeasurementSettings.GetFrequencyTable(Instruments).GetNotOverlappingSegments();

            FrequencyLogMagnitudeSeries loss1 = (FrequencyLogMagnitudeSeries)MeasurementSettings.Loss1FactorData.GetIntersectingFactorData().GetDefaultSeries(true);
            FrequencyLogMagnitudeSeries loss2 = (FrequencyLogMagnitudeSeries)MeasurementSettings.Loss2FactorData.GetIntersectingFactorData().GetDefaultSeries(true);
            FrequencyLogMagnitudeSeries loss3 = (FrequencyLogMagnitudeSeries)MeasurementSettings.Loss3FactorData.GetIntersectingFactorData().GetDefaultSeries(true);
            FrequencyLogMagnitudeSeries loss4 = (FrequencyLogMagnitudeSeries)MeasurementSettings.Loss4FactorData.GetIntersectingFactorData().GetDefaultSeries(true);
            FrequencyLogMagnitudeSeries forward = (FrequencyLogMagnitudeSeries)MeasurementSettings.DCFactorData.GetBundleWithGivenSeries("Fwd").GetIntersectingFactorData().GetDefaultSeries();
            FrequencyLogMagnitudeSeries attenuation = (FrequencyLogMagnitudeSeries)MeasurementSettings.DCFactorData.GetBundleWithGivenSeries("Thru").GetIntersectingFactorData().GetDefaultSeries();

            FrequencyLogMagnitudeSeries signalGenerator = (FrequencyLogMagnitudeSeries)Utils.CreateFrSegmentsSeries((FrequencyLogMagnitudeSeries)MeasurementSettings.SGPowerData[0].GetSeries("Min"), fsList).GetIntersectionDifference(loss1).GetIntersectionSum(GetPowerAmplifierGainSeries()).GetIntersectionDifference(loss2).GetIntersectionDifference(attenuation).GetIntersectionDifference(loss3);
            signalGenerator.Name = "Signal Generator";

            // Throws ArgumentException when the amplifier parameters have no "Noise Power" entry.
            PowerRange noisePowerRange = ((DeviceParameters)Instruments.GetPowerAmplifierDriver(true).DeviceParameters).Get<PowerRange>("Noise Power");

            if (noisePowerRange == null)
            {
                throw new System.ArgumentException("Noise Power parameter not defined in the power amplifier.");
            }

            FrequencyLogMagnitudeSeries amplifierNoise = (FrequencyLogMagnitudeSeries)Utils.CreateFrSegmentsSeries(noisePowerRange.Magnitude, fsList).GetIntersectionDifference(loss2).GetIntersectionDifference(attenuation).GetIntersectionDifference(loss3);
            amplifierNoise.Name = "Amplifier Noise";
            // Loss4 and "Fwd" are added, not subtracted. The meter reads through the forward
            // coupler path, so its floor is higher at the coupler than at the meter.
            FrequencyLogMagnitudeSeries powerMeter = (FrequencyLogMagnitudeSeries)Utils.CreateFrSegmentsSeries((FrequencyLogMagnitudeSeries)MeasurementSettings.P6PowerData[0].GetSeries("Min"), fsList).GetIntersectionSum(loss4).GetIntersectionSum(forward).GetIntersectionDifference(attenuation).GetIntersectionDifference(loss3);
            powerMeter.Name = "Power Meter";

            FrequencyLogMagnitudeSeries minPowerLimit = FrequencyLogMagnitudeSeries.GetIntersectionMax(new FrequencyLogMagnitudeSeries[] { signalGenerator, amplifierNoise, powerMeter });

            var fsMinSeries = new FrequencyFieldStrengthDataSeries("Min fieldstrength", minPowerLimit.FrequencyUnit, FieldStrengthUnit.Vperm);
            // Same conversion as the max loop, but applied to the floor series.
            for (int i = 0; i < minPowerLimit.Count; i++)
            {
                FrequencyMagnitude freq = new FrequencyMagnitude(minPowerLimit.GetX(i), fsMinSeries.FrequencyUnit);
                double normFSInterpolated = Convert.ToDouble(normFSSeries.GetYInterpolated(Convert.ToDecimal(freq.GetValue(normFSSeries.FrequencyUnit))));
                double fieldStrength = Math.Sqrt(minPowerLimit.GetAmplitudeMagnitude(i).toW()) * normFSInterpolated;
                fsMinSeries.Add(Convert.ToDecimal(freq.Value), Convert.ToDecimal(fieldStrength));
            }

            // Only E1 and the limiting branch are filled in. P2 and P3 are set to null and P4 to
            // P6 are left unset, so GetPowerSeries on this data returns five nulls.
            var calculationData = new AnechoicChamberFieldstrengthLimitsCalculationData();
            calculationData.P2 = null;
            calculationData.P3 = null;
            calculationData.LimitingBranchName = minPowerLimit.Name;
            calculationData.E1 = fsMinSeries;
            calculationData.E1.Name = "E1 min";
            MinCellFieldstrengthCalculationData = calculationData;
        }

        /// <summary>
        /// Converts the first TX antenna factor's default series to gain with AFToGain. The result
        /// is the gain input for CalculateNormFSEstimate.
        /// </summary>
        private FrequencyLogMagnitudeSeries CalculateNFFactor()
        {
            return (FrequencyLogMagnitudeSeries)AF_Gain.AFToGain((FrequencyLogMagnitudeSeries)MeasurementSettings.TXAntennaFactor[0].GetDefaultSeries());
        }

        /// <summary>
        /// Norm field-strength estimate per antenna-factor frequency for 1 W input. The distance is
        /// read from the settings in metres, and the output keeps the antenna series' x values.
        /// </summary>
        public FrequencyFieldStrengthDataSeries CalculateNormFSEstimate()
        {
            int power = 1;
            double distance = (double)((DeviceParameter<DistanceMagnitude>)MeasurementSettings.Distance).Magnitude.GetValue(DistanceUnit.m).Value;
            FrequencyLogMagnitudeSeries nfFactor = CalculateNFFactor();
            FrequencyFieldStrengthDataSeries result = new FrequencyFieldStrengthDataSeries("FSEstimate");
            for (int i = 0; i < nfFactor.Count; i++)
            {
                double gain = (double)nfFactor.GetY(i);
                // Far-field estimate from P = 1 W: E = sqrt(P * G * Z0 / (4 * pi * d * d)), with Z0
                // about 376.73 ohm taken as the free-space impedance. Example: G = 2 and d = 1 m
                // give sqrt(2 * 376.73 / 12.566), about 7.74 V/m.
                double normFSSqrt = power * gain * Constants.FreeSpaceImpedance / (4 * Math.PI * distance * distance);
                result.Add(nfFactor.GetX(i), (decimal)Math.Sqrt(normFSSqrt));
            }
            return result;
        }

        /// <summary>
        /// Stepped power check on one probe axis. It needs a signal generator or a spectrum
        /// analyzer to act as the source, a power meter or a spectrum analyzer to read, and a field
        /// probe. The power meter is preferred for reading and the signal generator for the source.
        /// Any device left out is replaced by the spectrum analyzer.
        /// </summary>
        public AnechoicChamberTransferStdFunctionalityCheckResult RunFunctionalityCheck(FieldAxis fieldAxis)
        {
            ISingleFrequencySignalGeneratorDriver signalGenerator = (ISingleFrequencySignalGeneratorDriver)Instruments.GetSingleFrequencySignalGeneratorDriver(false);
            SpectrumAnalyzerSFDriver sa = (SpectrumAnalyzerSFDriver)Instruments.GetSpectrumAnalyzerSFDriver(false);
            if (signalGenerator == null && sa == null)
            {
                throw new ArgumentException("Signal generator or spectrum analyzer with tracking generator must be set.");
            }

            PowerAmplifierDriver amp = (PowerAmplifierDriver)Instruments.GetPowerAmplifierDriver(false);
            PowerMeterDriver pMeter = (PowerMeterDriver)Instruments.GetPowerMeterDriver(false);
            if (pMeter == null && sa == null)
            {
                throw new ArgumentException("Power meter or spectrum analyzer must be set.");
            }

            FieldProbeDriver probe = (FieldProbeDriver)Instruments.GetFieldProbeDriver(true);
            AntennaTurntableDriver turntable = (AntennaTurntableDriver)Instruments.GetAntennaTurntableDriver(false);
            // A missing or manual turntable means the operator places the probe by hand. Cancel
            // aborts the check with an exception.
            if (turntable == null || turntable.Manual)
            {
                if (MessageBox.Show("Please set axis position to " + fieldAxis.ToString(), "Probe Position", MessageBoxButton.OKCancel, MessageBoxImage.Information) == MessageBoxResult.Cancel)
                {
                    throw new Exception("Measurement interrupted by user.");
                }
            }
            else
            {
                // An automatic turntable rotates to the angle the probe gives for the axis.
                turntable.MoveToPosition(probe.GetAxisAngle(fieldAxis), true, false);
            }
            probe.FieldAxisToMeasure = fieldAxis;

            // Delay1 waits after starting the amplifier and before the baseline reading. Delay2
            // waits before each reading in the loop. Both are truncated to whole milliseconds.
            int delay1ms = (int)((DeviceParameter<TimeMagnitude>)MeasurementSettings.Delay1).Magnitude.GetValue(TimeUnit.ms).Value;
            int delay2ms = (int)((DeviceParameter<TimeMagnitude>)MeasurementSettings.Delay2).Magnitude.GetValue(TimeUnit.ms).Value;

            // Only the first point of the max limit is used: the devices are set to its frequency
            // and its level caps the generator.
            FrequencyLogMagnitudeSeries maxLimit = GetMaxPowerLimit();
            FrequencyMagnitude freqMagnitude = (FrequencyMagnitude)maxLimit.GetFrequencyMagnitude(0);
            LogMagnitude maxLimitPoint = (LogMagnitude)maxLimit.GetAmplitudeMagnitude(0);

            SetFrequencyOnDevices(freqMagnitude);

            if (amp != null)
            {
                // The amplifier is started before the baseline reading so that its noise is part
                // of the baseline.
                amp.Start(MeasurementSettings.FrequencyRange.ToDeviceParameter(), MeasurementSettings.GetFrequencyTable(Instruments).GetFrequencyBands(amp.DeviceType));
            }

            Thread.Sleep(delay1ms);

            LogMagnitude initialReading;
            if (pMeter != null)
                initialReading = (LogMagnitude)pMeter.Start();
            else
                initialReading = (LogMagnitude)sa.Start();

            // Stays null for a manual probe, which switches the stop test below to power only.
            FieldStrengthMagnitude initialFieldStrength = null;
            if (!probe.Manual)
            {
                initialFieldStrength = (FieldStrengthMagnitude)probe.ReadData().Total;
            }

            // A copy of the initial power is taken, so stepping it up does not change the value in
            // the settings.
            LogMagnitude powerLevel = (LogMagnitude)((DeviceParameter<LogMagnitude>)MeasurementSettings.InitialPower).Magnitude.GetCopy();
            // Starting above -20 dBm needs the operator to confirm, with No as the default answer.
            // Starting above the max limit point always fails.
            decimal safetyLevel = -20;
            if (powerLevel.GetValue(LogUnit.dBm) > safetyLevel)
            {
                if (MessageBox.Show("Initial signal generator level is > " + safetyLevel.ToString() + "dBm, use this value anyway?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.No)
                    throw new Exception("Safety check failed.");
            }

            if (powerLevel.GetValue(LogUnit.dBm) > maxLimitPoint.GetValue(LogUnit.dBm))
            {
                throw new Exception("Safety check failed.");
            }

            LogMagnitudeParameter powerParameter = new LogMagnitudeParameter("PowerLevel", powerLevel, null, null);
            if (signalGenerator != null)
            {
                signalGenerator.SetPowerLevel(powerParameter);
                signalGenerator.Start();
            }
            else
            {
                sa.SetPowerLevel(powerParameter);
            }

            LogMagnitude measuredPower;
            FieldStrengthMagnitude fieldStrength = null;
            // Raises the source by 10 per pass until the reading is more than 10 above the
            // baseline. When both probe readings exist, the field must also be more than double
            // the baseline. Example: baseline -60 and reading -45 differ by 15, so the power test
            // passes. A first pass that already passes the test returns the initial level
            // unchanged.
            while (true)
            {
                Thread.Sleep(delay2ms);

                if (pMeter != null)
                    measuredPower = (LogMagnitude)pMeter.Start();
                else
                    measuredPower = (LogMagnitude)sa.Start();

                if (!probe.Manual)
                {
                    fieldStrength = (FieldStrengthMagnitude)probe.ReadData().Total;
                }

                bool powerIncreased = measuredPower.Value > initialReading.Value + 10;
                if (fieldStrength != null && initialFieldStrength != null)
                {
                    if (powerIncreased && fieldStrength.Value > 2 * initialFieldStrength.Value)
                        break;
                }
                else if (powerIncreased)
                {
                    break;
                }

                // Throws before a step would take the level above the max limit point. The last
                // level reached therefore never exceeds the limit.
                if (powerLevel.GetValue(LogUnit.dBm) + 10 > maxLimitPoint.GetValue(LogUnit.dBm))
                {
                    throw new Exception("Safety check failed.");
                }

                // The step is added to Value in powerLevel's own unit, while the safety test
                // compares in dBm.
                powerLevel.Value = powerLevel.Value + 10;
                powerParameter = new LogMagnitudeParameter("PowerLevel", powerLevel, null, null);
                if (signalGenerator != null)
                    signalGenerator.SetPowerLevel(powerParameter);
                else
                    sa.SetPowerLevel(powerParameter);
            }
            // Result holds the last source level, the last reading, the last field value (null for
            // a manual probe) and the whole max limit series.
            return new AnechoicChamberTransferStdFunctionalityCheckResult(powerLevel, measuredPower, fieldStrength, maxLimit);
        }

        /// <summary>
        /// Intermediate series of one field-strength limit calculation. P2 to P6 are the levels
        /// after each chain element and E1 is the resulting field strength. LimitingBranchName is
        /// the name of the combined limit series.
        /// </summary>
        public class AnechoicChamberFieldstrengthLimitsCalculationData : ICellFieldStrengthLimitsCalculationData
        {
            public FrequencyLogMagnitudeSeries P2 { get; set; }
            public FrequencyLogMagnitudeSeries P3 { get; set; }
            public FrequencyLogMagnitudeSeries P4 { get; set; }
            public FrequencyLogMagnitudeSeries P5 { get; set; }
            public FrequencyLogMagnitudeSeries P6 { get; set; }

            public FrequencyFieldStrengthDataSeries E1 { get; set; }

            public string LimitingBranchName { get; set; }

            /// <summary>
            /// Always returns five entries in P2 to P6 order, and any of them may be null.
            /// </summary>
            public List<FrequencyLogMagnitudeSeries> GetPowerSeries()
            {
                return new List<FrequencyLogMagnitudeSeries>() { P2, P3, P4, P5, P6 };
            }
        }

    }
}
