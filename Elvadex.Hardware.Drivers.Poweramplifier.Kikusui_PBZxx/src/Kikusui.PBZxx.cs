/*
 * Describes one Kikusui amplifier model to the driver framework. The constructor fills in fixed
 * read-only parameters: a band selector, frequency ranges, a 30 dB gain and a -60 to 60 dBm power
 * range. The gain and power series both read the first device band and report flat values across
 * it. Start and Stop turn the output on and off with text commands.
 */
using System.Collections.Generic;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;

namespace Elvadex.Hardware.Drivers.Poweramplifier.Kikusui_PBZxx
{
    public class KikusuiPBZxx:PowerAmplifierDriver
    {
        public KikusuiPBZxx()
        {
            manufacturer = "Kikusui";
            models = new StringParameter(new string[1] {"PBZ80-5"});
            version = 1.0f;
            _interface = CreateInterfaceParameter(true);
            _address = new StringParameter("29",new string[11]{ "1", "2", "3", "4", "5", "6", "7", "8", "9", "10", "192.168.10.10" });
            // Band defaults to 1, with the choices "1" and "Auto".
            _deviceParameters.Add(new IntegerParameter("Band", 1,new string[2]{"1","Auto"}));
            _deviceParameters.Add(new FrequencyRange("Band 1",null,"1Hz","10kHz") { IsReadonly = true });
            _deviceParameters.Add(new FrequencyRange(null,null,"1Hz","10kHz") { IsReadonly = true });
            _deviceParameters.Add(new LogMagnitudeParameter("PowerGain", "30dB","30dB","30dB") { IsReadonly = true });
            _deviceParameters.Add(new PowerRange("PowerLevel", null,"-60dBm","60dBm") { IsReadonly = true });
        }
        public override List<FrequencyLogMagnitudeSeries> GetGainSeries()
        {
            List<FrequencyBand> deviceBands = GetDeviceBands();
            // Only the first band is used, with its edges converted to MHz. An empty band list
            // makes the list indexer throw ArgumentOutOfRangeException.
            return new List<FrequencyLogMagnitudeSeries>() { new FrequencyLogMagnitudeSeries($"Band {1}", deviceBands[0].StartFrequency.GetValue(FrequencyUnit.MHz).Value, deviceBands[0].StopFrequency.GetValue(FrequencyUnit.MHz).Value, new LogMagnitude("30dB")) };
        }
        public override List<FrequencyLogMagnitudeSeries> GetPowerSeries()
        {
            List<FrequencyBand> deviceBands = GetDeviceBands();
            // Built the same way as the gain series, but with a flat 60 dBm level.
            return new List<FrequencyLogMagnitudeSeries>() { new FrequencyLogMagnitudeSeries($"Band {1}", deviceBands[0].StartFrequency.GetValue(FrequencyUnit.MHz).Value, deviceBands[0].StopFrequency.GetValue(FrequencyUnit.MHz).Value, new LogMagnitude("60dBm")) };
        }
        public override void Init()
        {
        }
        public override void SetFrequency(FrequencyMagnitude frequency)
        {
            // The frequency itself is never sent to the device. Only the inherited band selection
            // runs.
            PerformBandSelection(frequency);
        }
        protected override void SetBand(IDeviceParameter parameter)
        {
        }
        public override void Start(FrequencyRange frequencyRange, List<FrequencyBand> frequencyBands)
        {
            // The base setup runs before the output is switched on.
            base.Start(frequencyRange, frequencyBands);
            WriteSafe("OUTPUT ON");
        }
        public override void Stop()
        {
            // Stop does not call the base implementation. It only sends the output-off command.
            WriteSafe("OUTPUT OFF");
        }
    }
}
