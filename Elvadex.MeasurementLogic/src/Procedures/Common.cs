/*
 * Helpers for measurement procedures that work only on their arguments and share no state.
 * Frequency and log-magnitude series are wrapped into cable-loss factor bundles, tagged with
 * manufacturer and model when a driver is supplied. A device combination is validated by picking
 * out a signal generator, a single-frequency receiver, a field probe and an optional amplifier and
 * turntable. A new combination of those drivers is returned only when they account for every
 * device supplied. Another helper tunes a combination's generator, optional amplifier, power meter
 * and field probe to one frequency.
 */
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Drivers;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Devices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;


namespace Elvadex.MeasurementLogic.Procedures
{
    public class Common
    {

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static FactorDataBundle CreateLossFactorData(string name, List<FrequencyLogMagnitudeSeries> col, DeviceDriver driver,
            bool seriesAsSeparatedFactors = false)
        {
            // With the flag set, each series becomes its own FactorData inside one bundle;
            // otherwise the whole list becomes a single FactorData. For example, three series give
            // a three-factor bundle in the first case and a one-factor bundle in the second.
            if (seriesAsSeparatedFactors)
            {
                FactorDataBundle bundle = new FactorDataBundle();
                bundle.Name = name;
                // The null-conditional read leaves DeviceName null when no driver is given, so the
                // bundle is still built.
                bundle.DeviceName = driver?.DeviceName;
                foreach (var d in col)
                {
                    // Every factor shares the bundle name rather than getting a distinct one.
                    FactorData factor = new FactorData(d)
                    {
                        Name = name,
                        FactorType = FactorDataType.CableLossFactor,
                        HowToImportTextKey = "How_import_limits_file"
                    };
                    // Manufacturer and model are recorded on each factor, and only when a driver
                    // is present.
                    if (driver!=null)
                    {
                        factor.DataInfo.Add("Manufacturer", driver.Manufacturer);
                        factor.DataInfo.Add("Model", driver.Models.ValueAsString);          //Add optional descriptions           
                    }
                    bundle.Add(factor);
                }
                return bundle;
            }
            else
            {
                FactorData factor = new FactorData(col)
                {
                    Name = name,
                    FactorType = FactorDataType.CableLossFactor,
                    HowToImportTextKey = "How_import_limits_file"
                };
                FactorDataBundle bundle = new FactorDataBundle() { factor };
                bundle.Name = name;
                if (driver != null)
                {
                    factor.DataInfo.Add("Manufacturer", driver.Manufacturer);
                    factor.DataInfo.Add("Model", driver.Models.ValueAsString);         //Add optional descriptions   
                    // In this branch DeviceName is assigned only inside the driver check, whereas
                    // the separated branch assigns it through the null-conditional.
                    bundle.DeviceName = driver.DeviceName;
                }
                return bundle;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DevicesCombination CheckDeviceCombination(DevicesCombination instruments)
        {
            // Defaults to not requiring the turntable.
            return CheckDeviceCombination(instruments, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DevicesCombination CheckDeviceCombination(DevicesCombination instruments, bool checkRotator)
        {
            List<DeviceDriver> driversToCheck = new List<DeviceDriver>();
            int driversCountCheck = driversToCheck.Count;
            bool signalGeneratorPresent = false;

            // Because of the else-if, a broadband generator is used only when no single-frequency
            // generator exists. Both lookups pass false, and the presence check below raises the
            // error when neither is found.
            if (instruments.GetSingleFrequencySignalGeneratorDriver(false) != null)
            {
                var singleFreqGen = (DeviceDriver)instruments.GetSingleFrequencySignalGeneratorDriver(false);
                driversToCheck.Add(singleFreqGen);
                signalGeneratorPresent = true;
            }
            else if (instruments.GetBroadbandSignalGeneratorDriver(false) != null)
            {                                   //option check Broadband signal generator     
                driversToCheck.Add((DeviceDriver)instruments.GetBroadbandSignalGeneratorDriver(false));
                signalGeneratorPresent = true;
            }

            if (!signalGeneratorPresent)
            {
                throw new ArgumentException("Signal generator is not present\n please correct the selected devices combination.");
            }

            var singleFreqReceiver = instruments.GetDriverInstance<SingleFrequencyReceiverDriver>();
            if (singleFreqReceiver == null)                                         //check if single freq receiver is available
            {
                throw new ArgumentException("Signal analyzer is not present\n please correct the selected devices combination.");
            }
            driversToCheck.Add(singleFreqReceiver);

            var fieldProbe = (FieldProbeDriver)instruments.GetFieldProbeDriver(true);
            driversToCheck.Add(fieldProbe);

            var powerAmplifier = instruments.GetDriverInstance<PowerAmplifierDriver>();
            if (powerAmplifier != null)
            {
                driversToCheck.Add(powerAmplifier);

            }

            // The turntable is required only when checkRotator is set; it is added whenever it is found.
            var rotator = (AntennaTurntableDriver)instruments.GetAntennaTurntableDriver(checkRotator);
            if (rotator != null)
            {
                driversToCheck.Add(rotator);      
            }

            if (driversToCheck.Count == driversCountCheck)
            {
                throw new ArgumentException("No suitable devices for measurement found.");
            }

            // The count comparison rejects combinations holding devices that none of the lookups
            // above collected. For example, a generator, receiver, probe and amplifier plus an
            // extra power meter give 4 collected drivers against 5 supplied, so it throws.
            if (driversToCheck.Count== instruments.DeviceDrivers.Length)      //check valid combination of instruments
            {
                // The version check runs on the collected drivers before a new combination is
                // built from them, so the caller receives a new object rather than the one passed
                // in.
                DevicesCombination.CheckDaltalixVersion(driversToCheck, DeviceDriver.DALTALIX_VERSION.C11);
                return new DevicesCombination(driversToCheck.ToArray());
            }
            else
            {
                throw new ArgumentException("Please correct the selected devices combination.");
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetFrequencyOnDevices(FrequencyMagnitude freq, DevicesCombination instruments)
        {
            ISingleFrequencySignalGeneratorDriver signalGenearator;
            PowerAmplifierDriver powerAmplifier;

            PowerMeterDriver powerMeter;
            FieldProbeDriver fieldProbe;

            // The generator, power meter and probe are fetched with true and the amplifier with
            // false, and only the amplifier is null-checked before its SetFrequency call.
            signalGenearator = (ISingleFrequencySignalGeneratorDriver)instruments.GetSingleFrequencySignalGeneratorDriver(true);
            powerAmplifier = (PowerAmplifierDriver)instruments.GetPowerAmplifierDriver(false);
            powerMeter = (PowerMeterDriver)instruments.GetPowerMeterDriver(true);
            fieldProbe = (FieldProbeDriver)instruments.GetFieldProbeDriver(true);

            // Each device is tuned first and then given its frequency-dependent special
            // parameters, in the order generator, amplifier, power meter, field probe.
            signalGenearator.SetFrequency(freq);
            DeviceDriver.SetFrequencyDependentSpecialParameters(freq, (DeviceDriver)signalGenearator);
            if (powerAmplifier != null)
            {
                powerAmplifier.SetFrequency(freq);
            }
            DeviceDriver.SetFrequencyDependentSpecialParameters(freq, powerAmplifier);
            powerMeter.SetFrequency(freq);
            DeviceDriver.SetFrequencyDependentSpecialParameters(freq, powerMeter);
            fieldProbe.SetFrequency(freq);
            DeviceDriver.SetFrequencyDependentSpecialParameters(freq, fieldProbe);
        }




        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Print(FrequencyLogMagnitudeSeries series)
        {
            _ = TEMCellProcedures.DEBUG;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Print(FrequencyFieldStrengthDataSeries series)
        {
            _ = TEMCellProcedures.DEBUG;
        }

    }
}
