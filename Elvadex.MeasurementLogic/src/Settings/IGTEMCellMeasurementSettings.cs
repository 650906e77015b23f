/*
 * Settings contract for a GTEM cell measurement. It holds DC factor data, a replaceable cell
 * configuration, two delays, the frequency range, initial power, and factor-data bundles for four
 * losses, P6, amplifier and SG power and amplifier gain, with no field-strength target or
 * distance. GetFrequencyTable returns frequency segments for a given instrument combination.
 */
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Devices;
using Elvadex.MeasurementLogic.Parameters;

namespace Elvadex.MeasurementLogic.Settings
{
    public interface IGTEMCellMeasurementSettings
    {
        FactorDataBundle DCFactorData { get; set; }
        GTEMCellConfig CellConfig { get; set; }
        TimeParameter Delay1 { get; }
        TimeParameter Delay2 { get; }
        FrequencyRange FrequencyRange { get; }
        LogMagnitudeParameter InitialPower { get; }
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
