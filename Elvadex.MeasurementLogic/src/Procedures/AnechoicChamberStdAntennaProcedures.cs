/*
 * Computes the power limits and field strength limits for an anechoic chamber setup that radiates
 * through a transmitting antenna, and runs the functionality checks that step the source level
 * until the readings respond. Two static helpers fill the measurement settings, either from the
 * connected drivers or from a schema. An instance binds one devices combination to one settings
 * object and reads both again on every call. Each branch getter refers its component's limit back
 * to the generator output by adding losses and subtracting amplifier gain, and GetMaxPowerLimit
 * takes the minimum of all branches. CalculateMaxFieldStrength walks that minimum forward to the
 * antenna and converts it to V/m, and CalculateMinFieldStrength takes the largest of three floors.
 */
using Elvadex.Common;
using Elvadex.Hardware.Drivers;
using Elvadex.Common.Data;
using Elvadex.MeasurementLogic.Algo;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Devices;
using Elvadex.MeasurementLogic.Parameters;
using PowerRange = Elvadex.Hardware.Drivers.Parameter.PowerRange;
using Elvadex.MeasurementLogic.Settings;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using System;
using System.Collections.Generic;

using System.Linq;
using System.Threading;
using System.Windows;
using Elvadex.Common.Algo;
using Elvadex.Hardware;

namespace Elvadex.MeasurementLogic.Procedures
{
    /// <summary>
    /// Every public limit getter returns a dB series referred to the signal generator output, so
    /// the branches can be compared point by point. The field calculations, PTarget and ECalc read
    /// the same loss, Thru and Fwd series again at their own frequencies.
    /// </summary>
    public class AnechoicChamberStdAntennaProcedures
    {
        
        /// <summary>
        /// Free-space wave impedance in ohms, about 120π. Both field calculations, PTarget and
        /// ECalc use it, while the frequency-dependent check uses its own factor of 50 for
        /// level-to-field conversion.
        /// </summary>
        public const double FreeSpaceImpedance = 376.730313667;

        public static bool DEBUG = true;

        /// <summary>
        /// Readonly for the lifetime of the instance. ApplySchema hands out a new combination
        /// instead of changing this one, so a procedures object built earlier keeps its old
        /// devices.
        /// </summary>
        readonly DevicesCombination instruments;

        /// <summary>
        /// Read on every getter call and never cached here, so changes to its factor data show up
        /// in the next limit or field calculation.
        /// </summary>
        readonly IAnechoicChamberStdAntennaMeasurementSettings measurementSettings;




        /// <summary>
        /// Applies the settings of the given devices combination to the measurement settings.
        /// </summary>
        /// <param name="instruments"></param>
        /// <param name="measurementSettings"></param>
        public static void InstrumentsToMeasurementSettings(DevicesCombination instruments, IAnechoicChamberStdAntennaMeasurementSettings measurementSettings)
        {
            
            // P6PowerData is rebuilt on every call, in both branches. The amplifier and generator
            // entries below instead keep data that already belongs to the same device name.
            PowerMeterDriver powerMeterDriver = instruments.GetDriverInstance<PowerMeterDriver>();
            string factorName = "Powermeter power limits";

            
            if (powerMeterDriver != null) {
                measurementSettings.P6PowerData = Common.CreateLossFactorData(factorName, powerMeterDriver.GetPowerSeries(), powerMeterDriver, false);
            }
            else
            {
                // Without a power meter, the series gets bounds of -10000 and 10000, which are
                // wide enough that this branch does not bind in the max or min calculations.
                measurementSettings.P6PowerData = Common.CreateLossFactorData(factorName, Elvadex.Common.Data.FrequencyLogMagnitudeSeries.CreateMinMaxSeries(-10000, 10000), null, false);
            }

            PowerAmplifierDriver amplifierDriver = instruments.GetDriverInstance<PowerAmplifierDriver>();

            if (amplifierDriver != null)
            {
                // Amplifier power and gain are rebuilt together, and only when no power data
                // exists or its DeviceName differs from the connected amplifier. Data already
                // loaded for the same amplifier, for example by ApplySchema, survives.
                if(measurementSettings.AmplifierPowerData == null || measurementSettings.AmplifierPowerData.DeviceName != amplifierDriver.DeviceName) {
                    measurementSettings.AmplifierPowerData = Common.CreateLossFactorData("Amplifier power", ((PowerDriver)amplifierDriver).GetPowerSeries(), amplifierDriver, true); 
                    measurementSettings.AmplifierGainData = Common.CreateLossFactorData("Amplifier gain", ((PowerDriver)amplifierDriver).GetGainSeries(), amplifierDriver, true);
                }
            }
            else
            {
                // With no amplifier, both entries are replaced on every call: a max series of
                // 10000 for power, and a zero gain series so that the gain terms in the limit and
                // field chains add nothing.
                measurementSettings.AmplifierPowerData = Common.CreateLossFactorData("Amplifier power", Elvadex.Common.Data.FrequencyLogMagnitudeSeries.CreateMaxSeries(10000), null, true);
                measurementSettings.AmplifierGainData = Common.CreateLossFactorData("Amplifier gain", Elvadex.Common.Data.FrequencyLogMagnitudeSeries.CreateZeroSeries(), null, true);
                
            }

            SignalGeneratorDriver signalGeneratorDriver = instruments.GetDriverInstance<SignalGeneratorDriver>();
            factorName = "Signal generator power limits";

            if (signalGeneratorDriver != null)
            {
                // Same rule as for the amplifier: generator limits are rebuilt only when missing
                // or tied to another device name.
                if (measurementSettings.SGPowerData == null || measurementSettings.SGPowerData.DeviceName != signalGeneratorDriver.DeviceName)
                {
                    measurementSettings.SGPowerData = Common.CreateLossFactorData(factorName, ((PowerDriver)signalGeneratorDriver).GetPowerSeries(), signalGeneratorDriver, false);
                }
            }
            else
            {
                // With no generator, a max series of 10000 is used, so the signal generator branch
                // of GetMaxPowerLimit does not bind.
                measurementSettings.SGPowerData = Common.CreateLossFactorData(factorName, Elvadex.Common.Data.FrequencyLogMagnitudeSeries.CreateMaxSeries(10000), null, false); 
            }
        }



        /// <summary>
        /// Applies the settings of the given schema to the measurement settings and sets the given devices combination.
        /// </summary>
        /// <param name="schemaSettings">The schema settings.</param>
        /// <param name="instruments">The instruments.</param>
        /// <param name="instrumentsSetter">The instruments setter.</param>
        /// <param name="measurementSettings">The measurement settings.</param>
        /// <param name="deviceDriverPool">The device driver pool.</param>
        public static void ApplySchema(AnechoicChamberSchemaSettings schemaSettings, DevicesCombination instruments, Predicate<DevicesCombination> instrumentsSetter, IAnechoicChamberStdAntennaMeasurementSettings measurementSettings, DeviceDriverPool deviceDriverPool)
        {
            // All drivers are created before anything is handed out. If CreateDriverInstance
            // throws, neither the instrument setter nor the settings are touched. Any exception is
            // shown through ApplicationMessageHandler and not rethrown to the caller.
            try
            {
                List<DeviceDriver> currentDrivers = new List<DeviceDriver>();
                foreach (var driver in instruments.DeviceDrivers)
                {
                    // Device types named in the schema are dropped here and replaced below by new
                    // instances, so a schema replaces devices per type. Example: old power meter
                    // and amplifier with a schema naming only an amplifier give the old power
                    // meter plus a new amplifier.
                    if (!schemaSettings.DeviceInfos.ContainsKey(driver.DeviceTypeName))
                    {
                        currentDrivers.Add(driver); //keep old driver if not present on the schema
                        
                    }
                }

                foreach (var deviceType in schemaSettings.DeviceInfos)
                {
                    DeviceDriverInfo deviceInfo = deviceType.Value;
                    DeviceDriver driver = deviceDriverPool.CreateDriverInstance(deviceInfo); //create a new instance with default parameter values

                    // One new driver per schema entry is appended after the kept drivers, in
                    // dictionary enumeration order.
                    currentDrivers.Add(driver);
                }

                // The predicate's bool result is not inspected, so the settings copy below runs
                // whatever the setter returns.
                instrumentsSetter(new DevicesCombination(currentDrivers.ToArray()));

                // Only these seven entries come from the schema. P6PowerData, DC factor data and
                // antenna factors keep their current values.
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





        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="instruments">The instruments.</param>
        /// <param name="measurementSetings">The measurement setings.</param>
        public AnechoicChamberStdAntennaProcedures(DevicesCombination instruments, IAnechoicChamberStdAntennaMeasurementSettings measurementSetings)
        {
            // Both references are stored as given, with no checks.
            this.instruments = instruments;
            this.measurementSettings = measurementSetings;
        }


        /// <summary>
        /// The devices combination.
        /// </summary>
        public DevicesCombination Instruments
        {
            get { return instruments; }
        }

        /// <summary>
        /// Measurement settings.
        /// </summary>
        public IAnechoicChamberStdAntennaMeasurementSettings MeasurementSettings
        {
            get { return measurementSettings; }
        }


        /// <summary>
        /// The minimal cell field strength calculation data.
        /// </summary>
        public AnechoicChamberFieldstrengthLimitsCalculationData MinCellFieldstrengthCalculationData { get; protected set; } = null;

        /// <summary>
        /// The maximal cell field strength calculation data.
        /// </summary>
        public AnechoicChamberFieldstrengthLimitsCalculationData MaxCellFieldstrengthCalculationData { get; protected set; } = null;

        /// <summary>
        /// Sets the given frequency on all devices.
        /// </summary>
        /// <param name="freq"></param>
        public void SetFrequencyOnDevices(FrequencyMagnitude freq)
        {
            // Uses this instance's combination, so only the devices bound at construction are
            // tuned.
            Common.SetFrequencyOnDevices(freq, Instruments);
        }

        /// <summary>
        /// Gets the power amplifier gain series.
        /// </summary>
        /// <returns>The power amplifier gain series.</returns>
        public Elvadex.Common.Data.FrequencyLogMagnitudeSeries GetPowerAmplifierGainSeries()
        {
            // CompileSeries merges the default AmplifierGainData series with the frequency bands
            // the table assigns to the amplifier's device type. Seven of the ten limit branches
            // subtract this series, and both field calculations add it back.
            var powerAmplifierDriver = (PowerAmplifierDriver)Instruments.GetPowerAmplifierDriver(true);
            return powerAmplifierDriver.CompileSeries(MeasurementSettings.AmplifierGainData.GetDefaultSeries(), MeasurementSettings.GetFrequencyTable(Instruments).GetFrequencyBands(powerAmplifierDriver.DeviceType));
        }

        /// <summary>
        /// Gets the power amplifier power series.
        /// </summary>
        /// <returns>The power amplifier power series.</returns>
        public Elvadex.Common.Data.FrequencyLogMagnitudeSeries GetPowerAmplifierPowerSeries()
        {
            // Built the same way as the gain series but from AmplifierPowerData. It feeds the
            // amplifier output branch and the range check in CalculateFieldStrengthLimits.
            var powerAmplifierDriver = (PowerAmplifierDriver)Instruments.GetPowerAmplifierDriver(true);
            return powerAmplifierDriver.CompileSeries(MeasurementSettings.AmplifierPowerData.GetDefaultSeries(), MeasurementSettings.GetFrequencyTable(Instruments).GetFrequencyBands(powerAmplifierDriver.DeviceType));
        }

        /// <summary>
        /// Gets the power meter max power limit series.
        /// </summary>
        /// <returns>The power meter max power limit series.</returns>
        public Elvadex.Common.Data.FrequencyLogMagnitudeSeries GetPowerMeterMaxPowerLimit()
        {
            // The table's non-overlapping segments define the frequency layout of all branches
            // except the signal generator's, which is used as stored.
            var notOverlappingSegments = MeasurementSettings.GetFrequencyTable(Instruments).GetNotOverlappingSegments();

            // Starts the power meter branch from the Max series of the first P6PowerData entry and
            // adds Loss4.
            var pMaxPowerMeasurement = Utils.CreateFrSegmentsSeries((Elvadex.Common.Data.FrequencyLogMagnitudeSeries)MeasurementSettings.P6PowerData[0].GetSeries("Max"), notOverlappingSegments).GetIntersectionSum(MeasurementSettings.Loss4FactorData.GetIntersectingFactorData().GetDefaultSeries());

            // The Fwd bundle of the DC factor data is added here, so a larger Fwd value raises the
            // generator level this branch allows.
            var pMaxPowerMeasurementFwd = (Elvadex.Common.Data.FrequencyLogMagnitudeSeries)MeasurementSettings.DCFactorData.GetBundleWithGivenSeries("Fwd").GetIntersectingFactorData().GetDefaultSeries();
           
            // Meter max + Loss4 + Fwd + Loss2 − gain + Loss1. Example: 20 + 10 + 30 + 1 − 40 + 1
            // gives 22 dBm at the generator output.
            var pMaxPowerResult = (Elvadex.Common.Data.FrequencyLogMagnitudeSeries)pMaxPowerMeasurement.GetIntersectionSum(pMaxPowerMeasurementFwd).GetIntersectionSum(MeasurementSettings.Loss2FactorData.GetIntersectingFactorData().GetDefaultSeries()).GetIntersectionDifference(GetPowerAmplifierGainSeries()).GetIntersectionSum(MeasurementSettings.Loss1FactorData.GetIntersectingFactorData().GetDefaultSeries());

            pMaxPowerResult.AmplitudeUnit = LogUnit.dB; //this is done to prevent error messages about Vm/m while drawing the chart
            pMaxPowerResult.Name = "Power Meter"; //for chart 

            return pMaxPowerResult;
        }

        /// <summary>
        /// Gets the loss 4 max power limit series.
        /// </summary>
        /// <returns>The loss 4 max power limit series.</returns>
        public Elvadex.Common.Data.FrequencyLogMagnitudeSeries GetLoss4MaxPowerLimit()
        {
            // The factor's own limit is requested with double.MaxValue and true, the same call
            // used for every loss and for the DC data. A null or empty result means this loss
            // defines no limit.
            Elvadex.Common.Data.FrequencyLogMagnitudeSeries loss4Series = MeasurementSettings.Loss4FactorData.GetMaxPowerLimit(double.MaxValue, true);

            if (loss4Series != null && loss4Series.Count > 0)
            {

                Elvadex.Common.Data.FrequencyLogMagnitudeSeries loss4LimitSeries = null;
                var notOverlappingSegments = MeasurementSettings.GetFrequencyTable(Instruments).GetNotOverlappingSegments();
                loss4LimitSeries = Utils.CreateFrSegmentsSeries(loss4Series, notOverlappingSegments);

                var pMaxPowerMeasurementFwd = (Elvadex.Common.Data.FrequencyLogMagnitudeSeries)MeasurementSettings.DCFactorData.GetBundleWithGivenSeries("Fwd").GetIntersectingFactorData().GetDefaultSeries();
               
                // Same path as the power meter branch from Loss4 onward: limit + Fwd + Loss2 −
                // gain + Loss1. Loss4 itself is not added to its own limit.
                var loss4LimitResult = (Elvadex.Common.Data.FrequencyLogMagnitudeSeries)loss4LimitSeries.GetIntersectionSum(pMaxPowerMeasurementFwd).GetIntersectionSum(MeasurementSettings.Loss2FactorData.GetIntersectingFactorData().GetDefaultSeries()).GetIntersectionDifference(GetPowerAmplifierGainSeries()).GetIntersectionSum(MeasurementSettings.Loss1FactorData.GetIntersectingFactorData().GetDefaultSeries());

                loss4LimitResult.AmplitudeUnit = LogUnit.dB; //this is done to prevent error messages about Vm/m while drawing the chart
                loss4LimitResult.Name = "Loss 4 out";

                return loss4LimitResult;
            }
            else
            {
                // Null marks a branch without a limit and is passed unchanged into
                // GetIntersectionMin by GetMaxPowerLimit.
                return null;
            }
        }

        /// <summary>
        /// Gets the antenna max power limit series.
        /// </summary>
        /// <returns>The antenna max power.</returns>
        public Elvadex.Common.Data.FrequencyLogMagnitudeSeries GetAntennaMaxPowerLimit()
        {
            // Only the first TXAntennaFactor entry provides the antenna's maximum power, and Loss3
            // is added to it.
            var notOverlappingSegments = MeasurementSettings.GetFrequencyTable(Instruments).GetNotOverlappingSegments();

            var antennaMaxPowerMeasurement = Utils.CreateFrSegmentsSeries((Elvadex.Common.Data.FrequencyLogMagnitudeSeries)MeasurementSettings.TXAntennaFactor[0].GetMaxPowerLimit(), notOverlappingSegments).GetIntersectionSum(MeasurementSettings.Loss3FactorData.GetIntersectingFactorData().GetDefaultSeries());
           
            // Branches toward the antenna use the Thru bundle, while the power meter side uses
            // Fwd. The same split recurs in both field calculations, PTarget and ECalc.
            var pMaxPowerMeasurementThru = (Elvadex.Common.Data.FrequencyLogMagnitudeSeries)MeasurementSettings.DCFactorData.GetBundleWithGivenSeries("Thru").GetIntersectingFactorData().GetDefaultSeries();
          
            // Antenna max + Loss3 + Thru + Loss2 − gain + Loss1. Example: 30 + 2 + 0.5 + 1 − 40 +
            // 1 gives −5.5 dBm at the generator output.
            var antennaMaxPowerResult = (Elvadex.Common.Data.FrequencyLogMagnitudeSeries)antennaMaxPowerMeasurement.GetIntersectionSum(pMaxPowerMeasurementThru).GetIntersectionSum(MeasurementSettings.Loss2FactorData.GetIntersectingFactorData().GetDefaultSeries()).GetIntersectionDifference(GetPowerAmplifierGainSeries()).GetIntersectionSum(MeasurementSettings.Loss1FactorData.GetIntersectingFactorData().GetDefaultSeries());

            antennaMaxPowerResult.AmplitudeUnit = LogUnit.dB; //this is done to prevent error messages about Vm/m while drawing the chart
            antennaMaxPowerResult.Name = "Antenna"; //for chart

            return antennaMaxPowerResult;
        }


        /// <summary>
        /// Gets the loss 3 max power limit series.
        /// </summary>
        /// <returns>The loss 3 max power limit series.</returns>
        public Elvadex.Common.Data.FrequencyLogMagnitudeSeries GetLoss3MaxPowerLimit()
        {
            // Same null and empty rule as the Loss4 branch. Loss3 with no limit gives a null
            // branch.
            Elvadex.Common.Data.FrequencyLogMagnitudeSeries loss3Series = MeasurementSettings.Loss3FactorData.GetMaxPowerLimit(double.MaxValue, true);

            if (loss3Series != null && loss3Series.Count > 0)
            {
                
                Elvadex.Common.Data.FrequencyLogMagnitudeSeries loss3LimitSeries = null;
                var notOverlappingSegments = MeasurementSettings.GetFrequencyTable(Instruments).GetNotOverlappingSegments();
                loss3LimitSeries = Utils.CreateFrSegmentsSeries(loss3Series, notOverlappingSegments);

                var pMaxPowerMeasurementThru = (Elvadex.Common.Data.FrequencyLogMagnitudeSeries)MeasurementSettings.DCFactorData.GetBundleWithGivenSeries("Thru").GetIntersectingFactorData().GetDefaultSeries();
        
                // Loss3 limit + Thru + Loss2 − gain + Loss1. Loss3 itself is not added to its own
                // limit.
                var loss3LimitResult = (Elvadex.Common.Data.FrequencyLogMagnitudeSeries)loss3LimitSeries.GetIntersectionSum(pMaxPowerMeasurementThru).GetIntersectionSum(MeasurementSettings.Loss2FactorData.GetIntersectingFactorData().GetDefaultSeries()).GetIntersectionDifference(GetPowerAmplifierGainSeries()).GetIntersectionSum(MeasurementSettings.Loss1FactorData.GetIntersectingFactorData().GetDefaultSeries());

                loss3LimitResult.AmplitudeUnit = LogUnit.dB; 
                loss3LimitResult.Name = "Loss 3 out";
                
                return loss3LimitResult;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the direct connection max power limit series.
        /// </summary>
        /// <returns>The direct connection max power limit series.</returns>
        public Elvadex.Common.Data.FrequencyLogMagnitudeSeries GetDCMaxPowerLimit()
        {
            // DC data has no null check, unlike the loss branches, so it always contributes a
            // branch.
            var notOverlappingSegments = MeasurementSettings.GetFrequencyTable(Instruments).GetNotOverlappingSegments();

            // DC max + Loss2 − gain + Loss1. Example: 40 + 1 − 40 + 1 gives 2 dBm at the generator
            // output.
            var pDCMaxPower = (Elvadex.Common.Data.FrequencyLogMagnitudeSeries)Utils.CreateFrSegmentsSeries(MeasurementSettings.DCFactorData.GetMaxPowerLimit(double.MaxValue, true), notOverlappingSegments).GetIntersectionSum(MeasurementSettings.Loss2FactorData.GetIntersectingFactorData().GetDefaultSeries()).GetIntersectionDifference(GetPowerAmplifierGainSeries()).GetIntersectionSum(MeasurementSettings.Loss1FactorData.GetIntersectingFactorData().GetDefaultSeries());

            pDCMaxPower.AmplitudeUnit = LogUnit.dB; 
            pDCMaxPower.Name = "DC out";

            return pDCMaxPower;
        }

        /// <summary>
        /// Gets the loss 2 max power limit series.
        /// </summary>
        /// <returns>The loss 2 max power limit series.</returns>
        public Elvadex.Common.Data.FrequencyLogMagnitudeSeries GetLoss2MaxPowerLimit()
        {
            // Loss2 with no limit gives a null branch.
            Elvadex.Common.Data.FrequencyLogMagnitudeSeries loss2Series = MeasurementSettings.Loss2FactorData.GetMaxPowerLimit(double.MaxValue, true);

            if (loss2Series != null && loss2Series.Count > 0)
            {
                var notOverlappingSegments = MeasurementSettings.GetFrequencyTable(Instruments).GetNotOverlappingSegments();
                // Loss2 limit − gain + Loss1. Example: 45 − 40 + 1 gives 6 dBm.
                var pLoss2Result = (Elvadex.Common.Data.FrequencyLogMagnitudeSeries)Utils.CreateFrSegmentsSeries(loss2Series, notOverlappingSegments).GetIntersectionDifference(GetPowerAmplifierGainSeries()).GetIntersectionSum(MeasurementSettings.Loss1FactorData.GetIntersectingFactorData().GetDefaultSeries());

                pLoss2Result.AmplitudeUnit = LogUnit.dB;
                pLoss2Result.Name = "Loss 2 out";
                return pLoss2Result;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the amplifier output power limit series.
        /// </summary>
        /// <returns>The amplifier output power limit series.</returns>
        public Elvadex.Common.Data.FrequencyLogMagnitudeSeries GetAmplifierOutputPowerLimit()
        {
            var notOverlappingSegments = MeasurementSettings.GetFrequencyTable(Instruments).GetNotOverlappingSegments();
            // Amplifier output power − gain + Loss1. Example: 50 − 40 + 1 gives 11 dBm at the
            // generator output.
            var amplifierOutputSeries = (Elvadex.Common.Data.FrequencyLogMagnitudeSeries)Utils.CreateFrSegmentsSeries(GetPowerAmplifierPowerSeries(), notOverlappingSegments).GetIntersectionDifference(GetPowerAmplifierGainSeries()).GetIntersectionSum(MeasurementSettings.Loss1FactorData.GetIntersectingFactorData().GetDefaultSeries());

            amplifierOutputSeries.AmplitudeUnit = LogUnit.dB; //this is done to prevent error messages about Vm/m while drawing the chart
            amplifierOutputSeries.Name = "Amplifier output";

            return amplifierOutputSeries;
        }

        /// <summary>
        /// Gets the amplifier input max power limit series.
        /// </summary>
        /// <returns>The amplifier input max power limit series.</returns>
        public Elvadex.Common.Data.FrequencyLogMagnitudeSeries GetAmplifierInputMaxPowerLimit()
        {
            var notOverlappingSegments = MeasurementSettings.GetFrequencyTable(Instruments).GetNotOverlappingSegments();
            // The amplifier's "Max Input" parameter must exist, otherwise an ArgumentException
            // ends the limit calculation.
            object devParams = Instruments.GetPowerAmplifierDriver(true);
            var deviceParameters = (DeviceParameters)((DeviceDriver)devParams).DeviceParameters;
            if(!deviceParameters.Parameters.ContainsKey("Max Input")) throw new ArgumentException("MAXINPUT parameter not defined in the power amplifier.");
            // PowerRange.Max of that parameter + Loss1. No gain is subtracted because the limit
            // sits before the amplifier. Example: 0 + 1 gives 1 dBm.
            var amplifierInputSeries = (Elvadex.Common.Data.FrequencyLogMagnitudeSeries)Utils.CreateFrSegmentsSeries(((PowerRange)deviceParameters.Parameters["Max Input"]).Max, notOverlappingSegments).GetIntersectionSum(MeasurementSettings.Loss1FactorData.GetIntersectingFactorData().GetDefaultSeries());

            amplifierInputSeries.AmplitudeUnit = LogUnit.dB; //this is done to prevent error messages about Vm/m while drawing the chart
            amplifierInputSeries.Name = "Amplifier input";

            return amplifierInputSeries;
        }

        /// <summary>
        /// Gets the loss 1 max power limit series.
        /// </summary>
        /// <returns>The loss 1 max power limit series.</returns>
        public Elvadex.Common.Data.FrequencyLogMagnitudeSeries GetLoss1MaxPowerLimit()
        {
            // Loss1's limit is used with no further terms, so it is compared directly as a
            // generator-side level.
            Elvadex.Common.Data.FrequencyLogMagnitudeSeries loss1Series = MeasurementSettings.Loss1FactorData.GetMaxPowerLimit(double.MaxValue, true);

            if (loss1Series != null && loss1Series.Count > 0)
            {
                Elvadex.Common.Data.FrequencyLogMagnitudeSeries loss1LimitSeries = null;
                var notOverlappingSegments = MeasurementSettings.GetFrequencyTable(Instruments).GetNotOverlappingSegments();
                loss1LimitSeries = Utils.CreateFrSegmentsSeries(loss1Series, notOverlappingSegments);
                loss1LimitSeries.AmplitudeUnit = LogUnit.dB; //this is done to prevent error messages about Vm/m while drawing the chart
                loss1LimitSeries.Name = "Loss 1 out";

                return loss1LimitSeries;
            }

            return null;
        }

        /// <summary>
        /// Gets the signal generator max power limit series.
        /// </summary>
        /// <returns>The signal generator max power limit series.</returns>
        public Elvadex.Common.Data.FrequencyLogMagnitudeSeries GetSignalGeneratorMaxPowerLimit()
        {
            // Max series of the first SGPowerData entry, with no segment layout and no loss terms
            // applied. If that series is missing, null is returned.
            var sgMaxPower = (Elvadex.Common.Data.FrequencyLogMagnitudeSeries)MeasurementSettings.SGPowerData[0].GetSeries("Max");

            if (sgMaxPower != null)
            {
                // The name is set on the result of Copy, not on the series held by the settings.
                sgMaxPower = ObjectExtensions.Copy(sgMaxPower, false);
                sgMaxPower.Name = "Signal Generator";
            }

            return sgMaxPower;
        }

        /// <summary>
        /// Returns the FrequencyLogMagnitude series representing the system limit
        /// </summary>
        /// <returns></returns>
        public Elvadex.Common.Data.FrequencyLogMagnitudeSeries GetMaxPowerLimit()
        {
            // Folds the ten branches with GetIntersectionMin, starting from the power meter
            // branch. Loss4, Loss3, Loss2 and Loss1 may contribute null. Example at one frequency:
            // branches of 22, −5.5, 2, 11 and 1 dBm leave −5.5 dBm from the antenna branch as the
            // system limit.
            return this.GetPowerMeterMaxPowerLimit()
                .GetIntersectionMin(this.GetLoss4MaxPowerLimit())
                .GetIntersectionMin(this.GetAntennaMaxPowerLimit())
                .GetIntersectionMin(this.GetLoss3MaxPowerLimit())
                .GetIntersectionMin(this.GetDCMaxPowerLimit())
                .GetIntersectionMin(this.GetLoss2MaxPowerLimit())
                .GetIntersectionMin(this.GetAmplifierOutputPowerLimit())
                .GetIntersectionMin(this.GetAmplifierInputMaxPowerLimit())
                .GetIntersectionMin(this.GetLoss1MaxPowerLimit())
                .GetIntersectionMin(this.GetSignalGeneratorMaxPowerLimit());
        }

        private Elvadex.Common.Data.FrequencyLogMagnitudeSeries GetTxAntennaGainSeries()
        {
            // Converts only the first antenna factor entry with AF_Gain.AFToGain. The result is
            // the G used by both field calculations, PTarget and ECalc.
            return (Elvadex.Common.Data.FrequencyLogMagnitudeSeries)AF_Gain.AFToGain(this.MeasurementSettings.TXAntennaFactor[0].GetDefaultSeries());
        }


        /// <summary>
        /// Performs calculation of the cell field strength limits
        /// </summary>
        public void CalculateFieldStrengthLimits()
        {

            // Range checks run before any calculation and sit outside the try below, so their
            // exceptions reach the caller unwrapped. The two amplifier series are compiled here
            // only for checking.
            SettingsCheck.CheckRange(this.MeasurementSettings.Loss1FactorData, this.MeasurementSettings.FrequencyRange);
            SettingsCheck.CheckRange(this.MeasurementSettings.Loss2FactorData, this.MeasurementSettings.FrequencyRange);
            SettingsCheck.CheckRange(this.MeasurementSettings.Loss3FactorData, this.MeasurementSettings.FrequencyRange);
            SettingsCheck.CheckRange(this.MeasurementSettings.Loss4FactorData, this.MeasurementSettings.FrequencyRange);
            SettingsCheck.CheckRange(this.MeasurementSettings.P6PowerData, this.MeasurementSettings.FrequencyRange);
            SettingsCheck.CheckRange(this.GetPowerAmplifierPowerSeries(), this.MeasurementSettings.FrequencyRange);
            SettingsCheck.CheckRange(this.GetPowerAmplifierGainSeries(), this.MeasurementSettings.FrequencyRange);
            SettingsCheck.CheckRange(this.MeasurementSettings.SGPowerData, this.MeasurementSettings.FrequencyRange);
            SettingsCheck.CheckRange(this.MeasurementSettings.TXAntennaFactor, this.MeasurementSettings.FrequencyRange);

            // Max runs before Min. If Max throws, Min is skipped and both properties keep their
            // previous values. If only Min throws, Max is already updated. Either way the error is
            // rewrapped as ArgumentException with the original as inner exception.
            try
            {
                this.CalculateMaxFieldStrength();
                this.CalculateMinFieldStrength();
            }
            catch (Exception ex)
            {
                throw new ArgumentException("Fieldstrength limits calculation error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Calculates the max cell field strength.
        /// </summary>
        public void CalculateMaxFieldStrength()
        {
            // The combined limit is walked forward from the generator, and its Name later becomes
            // LimitingBranchName.
            var pMaxPowerLimmit = this.GetMaxPowerLimit();

            var loss1Factor = (Elvadex.Common.Data.FrequencyLogMagnitudeSeries)MeasurementSettings.Loss1FactorData.GetIntersectingFactorData().GetDefaultSeries(true);
            var loss2Factor = (Elvadex.Common.Data.FrequencyLogMagnitudeSeries)MeasurementSettings.Loss2FactorData.GetIntersectingFactorData().GetDefaultSeries(true);
            var loss3Factor = (Elvadex.Common.Data.FrequencyLogMagnitudeSeries)MeasurementSettings.Loss3FactorData.GetIntersectingFactorData().GetDefaultSeries(true);

            // P2 after Loss1, P3 after gain, P4 after Loss2, P5 after Thru, P6 after Loss3.
            // Example: −5.5 − 1 = −6.5, + 40 = 33.5, − 1 = 32.5, − 0.5 = 32, − 2 = 30 dBm at the
            // antenna, matching the antenna branch's 30 dBm.
            var p2Power = (Elvadex.Common.Data.FrequencyLogMagnitudeSeries)pMaxPowerLimmit.GetIntersectionDifference(loss1Factor);
            var p3Power = (Elvadex.Common.Data.FrequencyLogMagnitudeSeries)p2Power.GetIntersectionSum(this.GetPowerAmplifierGainSeries());
            var p4Power = (Elvadex.Common.Data.FrequencyLogMagnitudeSeries)p3Power.GetIntersectionDifference(loss2Factor);
            var thruFactor = (Elvadex.Common.Data.FrequencyLogMagnitudeSeries)MeasurementSettings.DCFactorData.GetBundleWithGivenSeries("Thru").GetIntersectingFactorData().GetDefaultSeries();
            var p5Power = (Elvadex.Common.Data.FrequencyLogMagnitudeSeries)p4Power.GetIntersectionDifference(thruFactor);
            var p6Power = (Elvadex.Common.Data.FrequencyLogMagnitudeSeries)p5Power.GetIntersectionDifference(loss3Factor);

            var distance = Convert.ToDouble(MeasurementSettings.Distance.Magnitude.GetValue(DistanceUnit.m)); //distance between the antenna and the DUT
            // A zero distance makes the quotient below infinite, and Convert.ToDecimal then throws
            // OverflowException, which CalculateFieldStrengthLimits rewraps.
            var antennaGain = this.GetTxAntennaGainSeries();

            var fieldSeries = new FrequencyFieldStrengthDataSeries("Max fieldstrength", p6Power.FrequencyUnit, FieldStrengthUnit.Vperm);
            // One field value per P6 point. The field series takes P6's frequency unit.
            for (var index = 0; index < p6Power.Count; index++)
            {
                var frequency = new FrequencyMagnitude(p6Power.GetX(index), fieldSeries.FrequencyUnit);
                // The gain is interpolated at each point's frequency converted into the gain
                // series' own unit, so the two series need not share a unit.
                var gain = Convert.ToDouble(antennaGain.GetYInterpolated(Convert.ToDecimal(frequency.GetValue(antennaGain.FrequencyUnit))));
                // E = sqrt(P·G·Z0/(4πd²)) with P in watts and G linear. For example, P = 1 W, G = 1
                // and d = 1 m give sqrt(376.73/12.566) ≈ 5.48 V/m.
                var fieldstrength = Math.Sqrt(p6Power.GetAmplitudeMagnitude(index).toW() * gain * FreeSpaceImpedance / (4 * Math.PI * distance * distance));
                fieldSeries.Add(Convert.ToDecimal(frequency.Value), Convert.ToDecimal(fieldstrength));
            }

            // A new result object is built and published only after every point is computed, so
            // readers never see a half-filled result.
            var maxCellFieldstrength = new AnechoicChamberFieldstrengthLimitsCalculationData();

            // Each power stage is named for display. These are the same instances created above,
            // renamed in place.
            maxCellFieldstrength.P2 = p2Power;
            maxCellFieldstrength.P2.Name = "P2";
            maxCellFieldstrength.P3 = p3Power;
            maxCellFieldstrength.P3.Name = "P3";
            maxCellFieldstrength.P4 = p4Power;
            maxCellFieldstrength.P4.Name = "P4";
            maxCellFieldstrength.P5 = p5Power;
            maxCellFieldstrength.P5.Name = "P5";
            maxCellFieldstrength.P6 = p6Power;
            maxCellFieldstrength.P6.Name = "P6";

            maxCellFieldstrength.E1 = fieldSeries;
            maxCellFieldstrength.E1.Name = "E1 max";
            maxCellFieldstrength.LimitingBranchName = pMaxPowerLimmit.Name;

            this.MaxCellFieldstrengthCalculationData = maxCellFieldstrength;
        }

        /// <summary>
        /// Calculates the minimum cell field strength.
        /// </summary>
        public void CalculateMinFieldStrength()
        {

            // The minimum antenna input is the largest of three floors, each carried to the same
            // point as P6 in the max calculation.
            var notOverlappingSegments = this.MeasurementSettings.GetFrequencyTable(Instruments).GetNotOverlappingSegments();

            var loss1Factor = (Elvadex.Common.Data.FrequencyLogMagnitudeSeries)MeasurementSettings.Loss1FactorData.GetIntersectingFactorData().GetDefaultSeries(true);
            var loss2Factor = (Elvadex.Common.Data.FrequencyLogMagnitudeSeries)MeasurementSettings.Loss2FactorData.GetIntersectingFactorData().GetDefaultSeries(true);
            var loss3Factor = (Elvadex.Common.Data.FrequencyLogMagnitudeSeries)MeasurementSettings.Loss3FactorData.GetIntersectingFactorData().GetDefaultSeries(true);
            var loss4Factor = (Elvadex.Common.Data.FrequencyLogMagnitudeSeries)MeasurementSettings.Loss4FactorData.GetIntersectingFactorData().GetDefaultSeries(true);
            var fwdFactor = (Elvadex.Common.Data.FrequencyLogMagnitudeSeries)MeasurementSettings.DCFactorData.GetBundleWithGivenSeries("Fwd").GetIntersectingFactorData().GetDefaultSeries();
            var thruFactor = (Elvadex.Common.Data.FrequencyLogMagnitudeSeries)MeasurementSettings.DCFactorData.GetBundleWithGivenSeries("Thru").GetIntersectingFactorData().GetDefaultSeries();

            // Generator Min − Loss1 + gain − Loss2 − Thru − Loss3. Example: −100 − 1 + 40 − 1 −
            // 0.5 − 2 gives −64.5 dBm.
            var sgPower = (Elvadex.Common.Data.FrequencyLogMagnitudeSeries)Utils.CreateFrSegmentsSeries((Elvadex.Common.Data.FrequencyLogMagnitudeSeries)MeasurementSettings.SGPowerData[0].GetSeries("Min"), notOverlappingSegments).GetIntersectionDifference(loss1Factor).GetIntersectionSum(this.GetPowerAmplifierGainSeries()).GetIntersectionDifference(loss2Factor).GetIntersectionDifference(thruFactor).GetIntersectionDifference(loss3Factor);
            sgPower.Name = "Signal Generator";

            // Reads the amplifier's "Noise Power" parameter as a PowerRange. If it is null, an
            // ArgumentException is thrown before any floor is combined.
            var minAmplifierInput = ((DeviceParameters)((DeviceDriver)Instruments.GetPowerAmplifierDriver(true)).DeviceParameters).Get<PowerRange>("Noise Power");
            if (minAmplifierInput == null)
                throw new ArgumentException("Noise Power parameter not defined in the power amplifier.");

            // Noise power − Loss2 − Thru − Loss3 with no gain added, so it is treated as a level
            // at the amplifier output. Example: −70 − 1 − 0.5 − 2 gives −73.5 dBm.
            var noisePower = (Elvadex.Common.Data.FrequencyLogMagnitudeSeries)Utils.CreateFrSegmentsSeries(minAmplifierInput.Magnitude, notOverlappingSegments).GetIntersectionDifference(loss2Factor).GetIntersectionDifference(thruFactor).GetIntersectionDifference(loss3Factor);
            noisePower.Name = "Amplifier Noise";

            // Meter Min + Loss4 + Fwd − Thru − Loss3. Example: −60 + 10 + 30 − 0.5 − 2 gives −22.5
            // dBm.
            var p2Power = (Elvadex.Common.Data.FrequencyLogMagnitudeSeries)Utils.CreateFrSegmentsSeries((Elvadex.Common.Data.FrequencyLogMagnitudeSeries)MeasurementSettings.P6PowerData[0].GetSeries("Min"), notOverlappingSegments).GetIntersectionSum(loss4Factor).GetIntersectionSum(fwdFactor).GetIntersectionDifference(thruFactor).GetIntersectionDifference(loss3Factor);
            p2Power.Name = "Power Meter";

            // GetIntersectionMax over the three floors. With the examples above, the power meter's
            // −22.5 dBm sets the floor, and the resulting Name is stored as LimitingBranchName.
            var e1Min = (Elvadex.Common.Data.FrequencyLogMagnitudeSeries)Elvadex.Common.Data.FrequencyLogMagnitudeSeries.GetIntersectionMax(new Elvadex.Common.Data.FrequencyLogMagnitudeSeries[] { sgPower, noisePower, p2Power });

            var distance = Convert.ToDouble(this.MeasurementSettings.Distance.Magnitude.GetValue(DistanceUnit.m)); //distance between the antenna and the DUT
            var antennaGain = this.GetTxAntennaGainSeries();

            var fieldSeries = new FrequencyFieldStrengthDataSeries("Min fieldstrength", e1Min.FrequencyUnit, FieldStrengthUnit.Vperm);
            // Same field formula and per-point gain interpolation as the max calculation, applied
            // to the chosen floor.
            for (var index = 0; index < e1Min.Count; index++)
            {
                var frequency = new FrequencyMagnitude(e1Min.GetX(index), fieldSeries.FrequencyUnit);
                var gain = Convert.ToDouble(antennaGain.GetYInterpolated(Convert.ToDecimal(frequency.GetValue(antennaGain.FrequencyUnit))));
                var fieldstrength = Math.Sqrt(e1Min.GetAmplitudeMagnitude(index).toW() * gain * FreeSpaceImpedance / (4 * Math.PI * distance * distance));
                fieldSeries.Add(Convert.ToDecimal(frequency.Value), Convert.ToDecimal(fieldstrength));
            }

            // Only E1 and LimitingBranchName are filled, and P2 to P6 stay null. GetPowerSeries on
            // this result therefore returns five null entries.
            var minCellFieldstrength = new AnechoicChamberFieldstrengthLimitsCalculationData();
            minCellFieldstrength.P2 = null;
            minCellFieldstrength.P3 = null;
            minCellFieldstrength.LimitingBranchName = e1Min.Name;
            minCellFieldstrength.E1 = fieldSeries;
            minCellFieldstrength.E1.Name = "E1 min";

            MinCellFieldstrengthCalculationData = minCellFieldstrength;
        }

        
        #region Calculations for changing power based on measured field

        /// <summary>
        /// Calculates the power (dBm) needed for the given target field strength (V/m) at the given frequency.
        /// </summary>
        /// <param name="EtargetValue"></param>
        /// <param name="frequency"></param>
        /// <returns></returns>
        public double PTarget(double EtargetValue, FrequencyMagnitude frequency)
        {

            // The distance and antenna gain must match those used by ECalc for the two methods to
            // mirror each other.
            double distance = Convert.ToDouble(this.MeasurementSettings.Distance.Magnitude.GetValue(DistanceUnit.m));
            var antennaGainSeries = this.GetTxAntennaGainSeries(); //the gain of the transmitting antenna
            double antennaGainValue = Convert.ToDouble(antennaGainSeries.GetYInterpolated(Convert.ToDecimal(frequency.GetValue(antennaGainSeries.FrequencyUnit))));
            // Inverse of the field formula: P = E²·4πd²/(G·Z0), converted to dBm. For example, 5.48
            // V/m at 1 m with G = 1 gives about 1 W, or 30 dBm.
            double Etarget = UnitConversions.WattTodBm(EtargetValue * EtargetValue * (4 * Math.PI * distance * distance) / (antennaGainValue * FreeSpaceImpedance));

            // The result is not a generator level: it is the antenna input in dBm + Loss3 + Thru −
            // Fwd − Loss4. Example: 30 + 2 + 0.5 − 30 − 10 gives −7.5 dBm.
            var loss3FactorData = (Elvadex.Common.Data.FrequencyLogMagnitudeSeries)this.MeasurementSettings.Loss3FactorData.GetIntersectingFactorData().GetDefaultSeries(true);
            double loss3FactorValue = Convert.ToDouble(loss3FactorData.GetYInterpolated(Convert.ToDecimal(frequency.GetValue(loss3FactorData.FrequencyUnit))));
            var thruFactorData = (Elvadex.Common.Data.FrequencyLogMagnitudeSeries)MeasurementSettings.DCFactorData.GetBundleWithGivenSeries("Thru").GetIntersectingFactorData().GetDefaultSeries();
            double thruFactorValue = Convert.ToDouble(thruFactorData.GetYInterpolated(Convert.ToDecimal(frequency.GetValue(thruFactorData.FrequencyUnit))));
            var fwdFactorData = (Elvadex.Common.Data.FrequencyLogMagnitudeSeries)MeasurementSettings.DCFactorData.GetBundleWithGivenSeries("Fwd").GetIntersectingFactorData().GetDefaultSeries();
            double fwdFactorValue = Convert.ToDouble(fwdFactorData.GetYInterpolated(Convert.ToDecimal(frequency.GetValue(fwdFactorData.FrequencyUnit))));
            var loss4FactorData = (Elvadex.Common.Data.FrequencyLogMagnitudeSeries)this.MeasurementSettings.Loss4FactorData.GetIntersectingFactorData().GetDefaultSeries(true);
            double loss4FactorValue = Convert.ToDouble(loss4FactorData.GetYInterpolated(Convert.ToDecimal(frequency.GetValue(loss4FactorData.FrequencyUnit))));
            double measuredPower = Etarget + loss3FactorValue + thruFactorValue - fwdFactorValue - loss4FactorValue;
            return measuredPower;
        }

        /// <summary>
        /// Mirrors PTarget: P8 + Loss4 + Fwd − Thru − Loss3 restores the antenna input level, which
        /// dBToWatt converts before the field formula is applied. Example: P8 of −7.5 with the
        /// factors from PTarget gives 30 before conversion.
        /// </summary>
        public double ECalc(double P8,FrequencyMagnitude frequency)
        {
            double distance = Convert.ToDouble(this.MeasurementSettings.Distance.Magnitude.GetValue(DistanceUnit.m));
            var antennaGainSeries = this.GetTxAntennaGainSeries(); //the gain of the transmitting antenna
            double antennaGain = Convert.ToDouble(antennaGainSeries.GetYInterpolated(Convert.ToDecimal(frequency.GetValue(antennaGainSeries.FrequencyUnit))));

            var loss4FactorData = (Elvadex.Common.Data.FrequencyLogMagnitudeSeries)this.MeasurementSettings.Loss4FactorData.GetIntersectingFactorData().GetDefaultSeries(true);
            double loss4FactorValue = Convert.ToDouble(loss4FactorData.GetYInterpolated(Convert.ToDecimal(frequency.GetValue(loss4FactorData.FrequencyUnit))));
            var fwdFactorData = (Elvadex.Common.Data.FrequencyLogMagnitudeSeries)MeasurementSettings.DCFactorData.GetBundleWithGivenSeries("Fwd").GetIntersectingFactorData().GetDefaultSeries();
            double fwdFactorValue = Convert.ToDouble(fwdFactorData.GetYInterpolated(Convert.ToDecimal(frequency.GetValue(fwdFactorData.FrequencyUnit))));
            var thruFactorData = (Elvadex.Common.Data.FrequencyLogMagnitudeSeries)MeasurementSettings.DCFactorData.GetBundleWithGivenSeries("Thru").GetIntersectingFactorData().GetDefaultSeries();
            double thruFactorValue = Convert.ToDouble(thruFactorData.GetYInterpolated(Convert.ToDecimal(frequency.GetValue(thruFactorData.FrequencyUnit))));
            var loss3FactorData = (Elvadex.Common.Data.FrequencyLogMagnitudeSeries)this.MeasurementSettings.Loss3FactorData.GetIntersectingFactorData().GetDefaultSeries(true);
            double loss3FactorValue = Convert.ToDouble(loss3FactorData.GetYInterpolated(Convert.ToDecimal(frequency.GetValue(loss3FactorData.FrequencyUnit))));

            // Each factor's sign is the opposite of PTarget's, so PTarget's output fed back in
            // returns the same dB value before conversion.
            double vm1 = UnitConversions.dBToWatt(P8 + loss4FactorValue + fwdFactorValue - thruFactorValue - loss3FactorValue) * antennaGain * FreeSpaceImpedance / (4 * Math.PI * distance * distance);
            double Vm = Math.Sqrt(vm1);

            return Vm;
        }
        #endregion


        #region Functionality check procedure

       



        /// <summary>
        /// Runs the functionality check with the givenn axis
        /// </summary>
        /// <param name="fieldAxis"></param>
        /// <returns></returns>
        public AnechoicChamberStdAntennaFunctionalityCheckResult RunFunctionalityCheck(FieldAxis fieldAxis)
        {
            // A source is required: the single-frequency generator or the spectrum analyzer. A
            // receiver is also required: the power meter or the spectrum analyzer. A spectrum
            // analyzer alone fills both roles.
            var singleFrequencySignalGeneratorDriver = (ISingleFrequencySignalGeneratorDriver)this.Instruments.GetSingleFrequencySignalGeneratorDriver(false);
            var spectrumAnalyzerDriver = (SpectrumAnalyzerSFDriver)this.Instruments.GetSpectrumAnalyzerSFDriver(false);

            if (singleFrequencySignalGeneratorDriver == null && spectrumAnalyzerDriver == null)
                throw new ArgumentException("Signal generator or spectrum analyzer with tracking generator must be set.");

            var powerAmplifierDriver = (PowerAmplifierDriver)this.Instruments.GetPowerAmplifierDriver(false);
            var powerMeterDriver = (PowerMeterDriver)this.Instruments.GetPowerMeterDriver(false);

            if (powerMeterDriver == null && spectrumAnalyzerDriver == null)
                throw new ArgumentException("Power meter or spectrum analyzer must be set.");

            // The probe is requested with true while the others use false. A turntable that is
            // present and not manual rotates to the probe's angle for the axis. Otherwise the user
            // confirms the position, and Cancel aborts with an exception.
            var fieldProbeDriver = (FieldProbeDriver)this.Instruments.GetFieldProbeDriver(true);
            var turntableDriver = (AntennaTurntableDriver)this.Instruments.GetAntennaTurntableDriver(false);

            if (turntableDriver == null || turntableDriver.Manual)
            {
                if (MessageBox.Show("Please set axis position to " + fieldAxis.ToString(), "Probe Position", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.Cancel)
                    throw new Exception("Measurement interrupted by user.");
            }
            else
            {
                turntableDriver.MoveToPosition(fieldProbeDriver.GetAxisAngle(fieldAxis), true, false);
            }

            fieldProbeDriver.FieldAxisToMeasure = fieldAxis;

            var delay1 = (int)this.MeasurementSettings.Delay1.Magnitude.GetValue(TimeUnit.ms).Value;
            var delay2 = (int)this.MeasurementSettings.Delay2.Magnitude.GetValue(TimeUnit.ms).Value;

            // Only the first point of the system limit is used. Its frequency is set on all
            // devices, and its level caps the source for the whole check.
            var pMaxPowerLimmit = this.GetMaxPowerLimit();
            var maxFreq = (FrequencyMagnitude)pMaxPowerLimmit.GetFrequencyMagnitude(0);
            var maxMagnitude = (LogMagnitude)pMaxPowerLimmit.GetAmplitudeMagnitude(0);
            this.SetFrequencyOnDevices(maxFreq);

            if (powerAmplifierDriver != null)
            {
                powerAmplifierDriver.Start(this.MeasurementSettings.FrequencyRange.ToDeviceParameter(), this.MeasurementSettings.GetFrequencyTable(this.Instruments).GetFrequencyBands(powerAmplifierDriver.DeviceType));
            }

            // delay1 is waited once, after the amplifier starts and before the reference reading.
            // delay2 is waited before each reading in the loop.
            Thread.Sleep(delay1);

            // The power meter is preferred as receiver, and the spectrum analyzer is used only
            // without one.
            SingleFrequencyReceiverDriver receiverDriver = powerMeterDriver != null ? (SingleFrequencyReceiverDriver)powerMeterDriver : spectrumAnalyzerDriver;

            // Reference readings are taken before the source is set to the initial level. For a
            // manual probe the field reference stays null.
            var referenceLevel = (LogMagnitude)receiverDriver.Start();
            FieldStrengthMagnitude referenceField = null;
            if (!fieldProbeDriver.Manual)
            {
                referenceField = (FieldStrengthMagnitude)fieldProbeDriver.ReadData().Total;
            }

            var initialPower = (LogMagnitude)this.MeasurementSettings.InitialPower.Magnitude.GetCopy();
            // Initial levels above −20 dBm need a Yes, and No aborts. Separately, an initial level
            // above the limit at the first point always aborts.
            decimal maxInitialLevel = -20;

            if (initialPower.GetValue(LogUnit.dBm) > maxInitialLevel)
            {
                if (MessageBox.Show("Initial signal generator level is > " + maxInitialLevel.ToString() + "dBm, use this value anyway?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No) == MessageBoxResult.No)
                    throw new Exception("Safety check failed.");
            }

            if (initialPower.GetValue(LogUnit.dBm) > maxMagnitude.GetValue(LogUnit.dBm))
                throw new Exception("Safety check failed.");

            var powerLevelParameter = new LogMagnitudeParameter("PowerLevel", initialPower, null, null);

            // A generator gets the level and is then started. A spectrum analyzer only gets the
            // level.
            if (singleFrequencySignalGeneratorDriver != null)
            {
                singleFrequencySignalGeneratorDriver.SetPowerLevel(powerLevelParameter);
                singleFrequencySignalGeneratorDriver.Start();
            }
            else
            {
                spectrumAnalyzerDriver.SetPowerLevel(powerLevelParameter);
            }

            var powerLevel = initialPower;
            FieldStrengthMagnitude probeField = null;
            LogMagnitude receivedLevel;

            // Ends when the receiver exceeds its reference by more than 10 and, if both probe
            // readings exist, the probe field exceeds twice its reference. Otherwise the level
            // rises 10 dB. Example: start −30 with a limit of 5 steps to −20, −10 and 0, then the
            // next step to 10 exceeds 5 and throws.
            while (true)
            {
                Thread.Sleep(delay2);

                receivedLevel = (LogMagnitude)receiverDriver.Start();
                if (!fieldProbeDriver.Manual)
                {
                    probeField = (FieldStrengthMagnitude)fieldProbeDriver.ReadData().Total;
                }

                // The raw Value fields are compared without any unit conversion.
                if (receivedLevel.Value > referenceLevel.Value + 10)
                {
                    if (probeField == null || referenceField == null || probeField.Value > 2 * referenceField.Value)
                        break;
                }

                // Checked before stepping, so the level sent to the source never exceeds the first
                // point's limit.
                if (powerLevel.GetValue(LogUnit.dBm) + 10 > maxMagnitude.GetValue(LogUnit.dBm))
                    throw new Exception("Safety check failed.");

                powerLevel.Value = powerLevel.Value + 10;
                powerLevelParameter = new LogMagnitudeParameter("PowerLevel", powerLevel, null, null);

                if (singleFrequencySignalGeneratorDriver != null)
                {
                    singleFrequencySignalGeneratorDriver.SetPowerLevel(powerLevelParameter);
                }
                else
                {
                    spectrumAnalyzerDriver.SetPowerLevel(powerLevelParameter);
                }
            }

            // Returns the last level set, the last receiver reading, the probe field (null for a
            // manual probe) and the full system limit series.
            return new AnechoicChamberStdAntennaFunctionalityCheckResult(powerLevel, receivedLevel, probeField, pMaxPowerLimmit);
        }

        #endregion

        #region Functionality check procedure - frequency dependent
        /// <summary>
        /// Runs the functionality check with the given axis - frequency dependent
        /// </summary>
        /// <param name="fieldAxis"></param>
        /// <returns></returns>
        public AnechoicChamberStdAntennaFunctionalityCheckResultFrequencyDependent RunFunctionalityCheckFrequencyDependent(FieldAxis fieldAxis)
        {
            // In demo mode each frequency takes exactly one step, and the probe is read even when
            // the reading is out of tolerance.
            var isDemo = this.Instruments.IsDemo;

            var singleFrequencySignalGeneratorDriver = (ISingleFrequencySignalGeneratorDriver)this.Instruments.GetSingleFrequencySignalGeneratorDriver(false);
            var spectrumAnalyzerDriver = (SpectrumAnalyzerSFDriver)this.Instruments.GetSpectrumAnalyzerSFDriver(false);

            if (singleFrequencySignalGeneratorDriver == null && spectrumAnalyzerDriver == null)
                throw new ArgumentException("Signal generator or spectrum analyzer with tracking generator must be set.");

            var powerAmplifierDriver = (PowerAmplifierDriver)this.Instruments.GetPowerAmplifierDriver(false);
            var powerMeterDriver = (PowerMeterDriver)this.Instruments.GetPowerMeterDriver(false);

            if (powerMeterDriver == null && spectrumAnalyzerDriver == null)
                throw new ArgumentException("Power meter or spectrum analyzer must be set.");

            var fieldProbeDriver = (FieldProbeDriver)this.Instruments.GetFieldProbeDriver(true);
            var turntableDriver = (AntennaTurntableDriver)this.Instruments.GetAntennaTurntableDriver(false);

            if (turntableDriver == null || turntableDriver.Manual)
            {
                if (MessageBox.Show("Please set axis position to " + fieldAxis.ToString(), "Probe Position", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.Cancel)
                    throw new Exception("Measurement interrupted by user.");
            }
            else
            {
                turntableDriver.MoveToPosition(fieldProbeDriver.GetAxisAngle(fieldAxis), true, false);
            }

            fieldProbeDriver.FieldAxisToMeasure = fieldAxis;

            // Only delay2 is used, with no settling wait before the first reading at each
            // frequency. NonlinearityFactor divided by 100 scales each correction: 100 applies the
            // full dB gap, 50 half of it.
            var delay2 = (int)this.MeasurementSettings.Delay2.Magnitude.GetValue(TimeUnit.ms).Value;

            //Functionality check has a probe sensitivity component
            var multiplier = this.MeasurementSettings.NonlinearityFactor.Magnitude.Value / 100.0;

            // Loss3 and the system limit are turned into interpolators once, then queried at every
            // frequency.
            var loss3Interpolation = new FrequencyAmplitudeInterpolation((Elvadex.Common.Data.FrequencyLogMagnitudeSeries)MeasurementSettings.Loss3FactorData.GetIntersectingFactorData().GetDefaultSeries(true));
            var distance = Convert.ToDouble(this.MeasurementSettings.Distance.Magnitude.GetValue(DistanceUnit.m));

            FrequencyFieldStrengthDataSeries icnirpLimits = null;
            // ICNIRP limits in MHz and V/m are loaded only when the settings report ICNIRP.
            // Percentage targets below use them.
            if (this.MeasurementSettings.IsICNIRP())
            {
                icnirpLimits = (FrequencyFieldStrengthDataSeries)this.MeasurementSettings.ICNIRPStandards.Selected.GetConverted(FrequencyUnit.MHz, FieldStrengthUnit.Vperm);
            }

            var maxPowerResult = this.GetMaxPowerLimit();
            var maxPowerInterpolation = new FrequencyAmplitudeInterpolation(maxPowerResult);
            var p1Pre = new Elvadex.Common.Data.FrequencyLogMagnitudeSeries("P1pre", FrequencyUnit.MHz, LogUnit.dBm);
            var p6Pre = new Elvadex.Common.Data.FrequencyLogMagnitudeSeries("P6pre", FrequencyUnit.MHz, LogUnit.dBm);

            var initialPower = (LogMagnitude)this.MeasurementSettings.InitialPower.Magnitude.GetCopy();
            // One confirmation covers the whole run. Once a level above −20 dBm is accepted, no
            // later frequency asks again.
            double maxP1Level = -20d;

            if (powerAmplifierDriver != null)
            {
                powerAmplifierDriver.Start(this.MeasurementSettings.FrequencyRange.ToDeviceParameter(), this.MeasurementSettings.GetFrequencyTable(this.Instruments).GetFrequencyBands(powerAmplifierDriver.DeviceType));
            }

            SingleFrequencyReceiverDriver receiverDriver = powerMeterDriver != null ? (SingleFrequencyReceiverDriver)powerMeterDriver : spectrumAnalyzerDriver;

            bool p1LimitConfirmed = false;

            // Frequencies are walked in MHz, segment by segment, across the table's
            // non-overlapping segments.
            foreach (var segment in this.MeasurementSettings.GetFrequencyTable(this.Instruments).GetNotOverlappingSegments())
            {
                foreach (decimal freq in segment.GetFrequencies(FrequencyUnit.MHz))
                {
                    var frequency = new FrequencyMagnitude(freq, FrequencyUnit.MHz);
                    double? icnirpLimit = null;

                    this.SetFrequencyOnDevices(frequency);

                    double loss3Value = (double)loss3Interpolation.GetValueForFrequency(frequency).Value.Value;

                    //target field strength in V/m
                    double targetField;
                    // When the global target reads as SpecialValuesEnum.None, each segment must
                    // carry a field strength parameter with the same Id, or the check throws.
                    // Otherwise the global target applies to every frequency.
                    if (this.MeasurementSettings.TargetFieldStrength.ValueAsString == SpecialValuesEnum.None.ToString())
                    {
                        var parameterId = this.MeasurementSettings.TargetFieldStrength.Id;
                        var paramsDic = segment.GetParameterIdsDictionary();
                        if (!paramsDic.ContainsKey(parameterId))
                            throw new Exception("No fieldstrength parameter is defined for the segment.");

                        var field = (FieldStrengthParameter)paramsDic[parameterId];
                        // In percent, the target is a share of the ICNIRP limit interpolated at
                        // this frequency. Example: 28 V/m at 50 % gives 14 V/m.
                        if (field.Magnitude.Unit == FieldStrengthUnit.perc)
                        {
                            icnirpLimit = Convert.ToDouble(icnirpLimits.GetYInterpolated(freq, true, true));
                            targetField = icnirpLimit.Value * (double)field.Magnitude.Value.Value / 100d;
                        }
                        else
                        {
                            targetField = (double)field.Magnitude.GetValue(FieldStrengthUnit.Vperm).Value;
                        }
                    }
                    else
                    {
                        var target = this.MeasurementSettings.TargetFieldStrength.Magnitude;
                        if (target.Unit == FieldStrengthUnit.perc)
                        {
                            icnirpLimit = Convert.ToDouble(icnirpLimits.GetYInterpolated(freq, true, true));
                            targetField = icnirpLimit.Value * (double)target.Value.Value / 100d;
                        }
                        else
                        {
                            targetField = (double)target.GetValue(FieldStrengthUnit.Vperm).Value;
                        }
                    }

                    // The window is symmetric and taken from the target itself. Example: 14 V/m at
                    // 5 % accepts 13.3 to 14.7 V/m.
                    double tolerance = targetField * this.MeasurementSettings.Tolerance.Magnitude.Value / 100d;

                    // Each frequency restarts from the initial level and a fresh reading, so
                    // corrections do not carry over between frequencies.
                    double powerLevel = Convert.ToDouble(initialPower.GetValue(LogUnit.dBm));
                    double measuredLevel = Convert.ToDouble(((LogMagnitude)receiverDriver.Start()).Value);

                    while (true)
                    {
                        // The receiver level the target needs: WattTodBm((E·d)²/50) − Loss3.
                        // Example: 10 V/m at 3 m gives 900/50 = 18 W, about 42.6 dBm, and 40.6 dBm
                        // after Loss3 of 2.
                        double targetLevel = UnitConversions.WattTodBm(Math.Pow(targetField * distance, 2d) / 50d) - loss3Value;
                        // The two powerLevel terms cancel, leaving the dB gap times the
                        // multiplier. Example: target 40.6, reading −10 and multiplier 0.5 give
                        // 25.3, so −30 dBm becomes −4.7 dBm.
                        double correction = (powerLevel + (targetLevel - measuredLevel) - powerLevel) * multiplier;
                        double newLevel = powerLevel + correction;

                        // The level never exceeds the system limit at this frequency, so a target
                        // field that cannot be reached fails the check instead of raising the level
                        // without end.
                        if (newLevel > (double)maxPowerInterpolation.GetValueForFrequency(frequency).GetValue(LogUnit.dBm).Value)
                            throw new Exception("Safety check failed.");

                        // The −20 dBm prompt tests the proposed level before it is sent. Declining
                        // aborts the whole run.
                        if (newLevel > maxP1Level && !p1LimitConfirmed)
                        {
                            p1LimitConfirmed = true;
                            if (MessageBox.Show("P1 level is > " + maxP1Level.ToString() + "dBm, use this value anyway?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No) == MessageBoxResult.No)
                                throw new Exception("Safety check failed.");
                        }

                        // The proposed level is sent in dBm. The generator is restarted on each
                        // step, while the analyzer only gets the level.
                        var powerLevelParameter = new LogMagnitudeParameter("PowerLevel", new LogMagnitude(Convert.ToDecimal(newLevel), LogUnit.dBm), null, null);

                        if (singleFrequencySignalGeneratorDriver != null)
                        {
                            singleFrequencySignalGeneratorDriver.SetPowerLevel(powerLevelParameter);
                            singleFrequencySignalGeneratorDriver.Start();
                        }
                        else
                        {
                            spectrumAnalyzerDriver.SetPowerLevel(powerLevelParameter);
                        }

                        // delay2 is waited after every level change, before the reading.
                        Thread.Sleep(delay2);

                        var receivedLevel = (LogMagnitude)receiverDriver.Start();
                        // The inverse of targetLevel: Loss3 is added back, the result is converted
                        // to watts, multiplied by 50, and its root is divided by distance. A
                        // reading of 40.6 dBm with Loss3 2 at 3 m gives about 10 V/m.
                        double receivedField = Math.Sqrt(UnitConversions.dBToWatt((double)receivedLevel.Value.Value + loss3Value) * 50d) / distance;

                        // Both window bounds are inclusive.
                        bool receivedInTolerance = receivedField >= targetField - tolerance && receivedField <= targetField + tolerance;
                        if (receivedInTolerance || isDemo)
                        {
                            var probeOutput = fieldProbeDriver.ReadData();
                            var probeUnit = icnirpLimit.HasValue ? FieldStrengthUnit.perc : FieldStrengthUnit.Vperm;
                            double probeValue;
                            switch (fieldAxis)
                            {
                                case FieldAxis.X:
                                    probeValue = (double)probeOutput.X.GetValue(probeUnit).Value;
                                    break;
                                case FieldAxis.Y:
                                    probeValue = (double)probeOutput.Y.GetValue(probeUnit).Value;
                                    break;
                                case FieldAxis.Z:
                                    probeValue = (double)probeOutput.Z.GetValue(probeUnit).Value;
                                    break;
                                default:
                                    probeValue = (double)probeOutput.Total.GetValue(probeUnit).Value;
                                    break;
                            }
                        }

                        // The second reading comes from sensor 1 of the power meter and goes
                        // through the same level-to-field conversion as the receiver reading.
                        // Without a power meter the receiver field is used.
                        double sensorField = powerMeterDriver != null ? Math.Sqrt(UnitConversions.dBToWatt((double)powerMeterDriver.ReadSensor(1).Value.Value + loss3Value) * 50d) / distance : receivedField;

                        // The step's level and reading become the base for the next correction.
                        // Every step, not only the final one, is appended to P1pre and P6pre, so
                        // one frequency can appear several times.
                        powerLevel = newLevel;
                        measuredLevel = (double)receivedLevel.Value.Value;

                        p1Pre.Add(freq, Convert.ToDecimal(powerLevel));
                        p6Pre.Add(freq, Convert.ToDecimal(measuredLevel));

                        // Demo mode stops after the first step whatever the readings show.
                        if (isDemo)
                            break;

                        // Both the sensor-derived field and the receiver field must fall inside
                        // the window. Otherwise another correction runs at the same frequency.
                        if (sensorField >= targetField - tolerance && sensorField <= targetField + tolerance && receivedInTolerance)
                            break;
                    }
                }
            }

            // Returns the per-step levels, the per-step readings and the system limit used for the
            // safety checks.
            return new AnechoicChamberStdAntennaFunctionalityCheckResultFrequencyDependent(p1Pre, p6Pre, maxPowerResult);
        }




            
        #endregion

        /// <summary>
        /// Result of the cell field strength limits calculation.
        /// </summary>
        public class AnechoicChamberFieldstrengthLimitsCalculationData : ICellFieldStrengthLimitsCalculationData
        {
            /// <summary>
            /// The max result fills P2 to P6, E1 and LimitingBranchName. The min result fills only
            /// E1 and LimitingBranchName.
            /// </summary>
            public Elvadex.Common.Data.FrequencyLogMagnitudeSeries P2 { get; set; }

            public Elvadex.Common.Data.FrequencyLogMagnitudeSeries P3 { get; set; }

            public Elvadex.Common.Data.FrequencyLogMagnitudeSeries P4 { get; set; }

            public Elvadex.Common.Data.FrequencyLogMagnitudeSeries P5 { get; set; }

            public Elvadex.Common.Data.FrequencyLogMagnitudeSeries P6 { get; set; }

            public FrequencyFieldStrengthDataSeries E1 { get; set; }

            /// <summary>
            /// Both calculations copy this from the Name of the combined series they worked from.
            /// </summary>
            public string LimitingBranchName { get; set; }

            public List<Elvadex.Common.Data.FrequencyLogMagnitudeSeries> GetPowerSeries()
            {
                // Always five entries in P2 to P6 order, including any nulls.
                return new List<Elvadex.Common.Data.FrequencyLogMagnitudeSeries>() { P2, P3, P4, P5, P6 };
            }
        }

    }
}
