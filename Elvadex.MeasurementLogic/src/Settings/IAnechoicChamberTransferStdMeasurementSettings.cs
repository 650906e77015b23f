/*
 * Settings contract for an anechoic chamber transfer standard measurement. It has the same members
 * as the standard antenna settings plus a reference field strength and a probe factor. These cover
 * delays, tolerance, nonlinearity, an ICNIRP choice, the frequency range, initial power, distance,
 * and factor-data bundles for the antenna, losses, powers and gain. GetFrequencyTable returns
 * frequency segments for a given instrument combination.
 */
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Devices;
using Elvadex.MeasurementLogic.Parameters;

namespace Elvadex.MeasurementLogic.Settings
{
    public interface IAnechoicChamberTransferStdMeasurementSettings
    {
        FieldStrengthParameter ReferenceFieldStrength { get; }
        FieldStrengthParameter TargetFieldStrength { get; }
        FactorDataBundle DCFactorData { get; set; }
        TimeParameter Delay1 { get; }
        TimeParameter Delay2 { get; }
        PercentParameter NonlinearityFactor { get; }
        ICNIRPParameter ICNIRPStandards { get; }
        PercentParameter Tolerance { get; }
        bool IsICNIRP();
        FrequencyRange FrequencyRange { get; }
        LogMagnitudeParameter InitialPower { get; }
        DistanceParameter Distance { get; set; }
        FactorDataBundle TXAntennaFactor { get; set; }
        /// <summary>
        /// ProbeFactor is the only FactorDataGenericBundle here; every other factor data property
        /// is a FactorDataBundle.
        /// </summary>
        FactorDataGenericBundle ProbeFactor { get; set; }
        FactorDataBundle Loss1FactorData { get; set; }
        FactorDataBundle Loss2FactorData { get; set; }
        FactorDataBundle Loss3FactorData { get; set; }
        FactorDataBundle Loss4FactorData { get; set; }
        FactorDataBundle P6PowerData { get; set; }
        FactorDataBundle AmplifierPowerData { get; set; }
        FactorDataBundle AmplifierGainData { get; set; }
        FactorDataBundle SGPowerData { get; set; }

        FrequencySegments GetFrequencyTable(DevicesCombination instruments);
    }
}
