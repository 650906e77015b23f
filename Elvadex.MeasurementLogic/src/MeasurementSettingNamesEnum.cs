/*
 * Names fourteen measurement setting groups, from frequency segments and instruments to ranges and
 * DC, valued 0 to 13.
 */
namespace Elvadex.MeasurementLogic
{
    public enum MeasurementSettingNamesEnum
    {
        FrequencySegments,
        PowerAmplifier,
        SignalGenerator,
        Loss,
        Antenna,
        Cell,
        Probe,
        PowerMeter,
        NetworkAnalyzer,
        SpectrumAnalyzer,
        FrequencyRange,
        RotationRange,
        FieldStrengthRange,
        DC
    }
}
