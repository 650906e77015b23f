/*
 * Settings contract for an anechoic chamber standard antenna measurement. It groups a target field
 * strength, two delays, tolerance and nonlinearity percentages, an ICNIRP choice, the frequency
 * range, initial power and distance. It also holds factor-data bundles for the transmit antenna,
 * four losses, P6, amplifier and SG power and amplifier gain. GetFrequencyTable returns frequency
 * segments for a given instrument combination.
 */
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Devices;
using Elvadex.MeasurementLogic.Parameters;

namespace Elvadex.MeasurementLogic.Settings
{
    public interface IAnechoicChamberStdAntennaMeasurementSettings
    {
        FieldStrengthParameter TargetFieldStrength { get; }
        /// <summary>
        /// The factor-data bundles and Distance have setters and can be replaced; the other
        /// parameter objects are get-only here.
        /// </summary>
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
