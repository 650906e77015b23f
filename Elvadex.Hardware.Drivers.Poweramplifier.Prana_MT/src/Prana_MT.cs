/*
 * A driver for a fixed power amplifier: the constructor registers a band selector and read-only
 * frequency, gain and power limits, and the series methods build one-band curves from the first
 * device band. Messages to the device end in a line feed. Start sends "MHF" after the base start
 * and waits two seconds, and Stop sends "AHF". Init, SetFrequency and SetBand do nothing, so Start
 * and Stop are the only methods here that write to the device.
 */
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using System.Collections.Generic;
using Elvadex.Hardware.Visa;
using System.Threading;

namespace Elvadex.Hardware.Drivers.Poweramplifier.Prana_MT
{
    public class Prana_MT : PowerAmplifierDriver
    {
        public Prana_MT()
            : base()
        {
            manufacturer = "Prana";
            models = new StringParameter(new string[] { "AP32 MT235" });
            version = 1.0f;

            _interface = CreateInterfaceParameter(false, false, false);

            _address = new StringParameter("16", ["1", "2", "3", "4", "5", "6", "7", "8", "9", "10"]);

            _deviceParameters.Add(new IntegerParameter("Band", 1, ["1", "Param", "Auto"]));

            // Both ranges cover the same span: 0.08 GHz equals 80 MHz, up to 1 GHz.
            _deviceParameters.Add(
                new FrequencyRange("Band 1", (string)null, "0.08GHz", "1GHz") { IsReadonly = true });

            _deviceParameters.Add(
                new FrequencyRange((string)null, (string)null, "80MHz", "1GHz") { IsReadonly = true });

            _deviceParameters.Add(new LogMagnitudeParameter("PowerGain", "56dB", "56dB", "56dB") { IsReadonly = true });
            _deviceParameters.Add(
                new PowerRange("PowerLevel", (string)null, "-60dBm", "56dBm") { IsReadonly = true });
            _deviceParameters.Add(new PowerRange("Max Input", "0dBm", "-90dBm", "0dBm") { IsReadonly = true });
            _deviceParameters.Add(
                new PowerRange("Noise Power", "-170dBm", "-170dBm", "-170dBm") { IsReadonly = true });
        }

        protected override void ConfigureConnection(DeviceConnection conn)
        {
            conn.TerminationCharacterEnabledAndAdded = true;
            // 0x0A is the ASCII line feed, added to each written message.
            conn.TerminationCharacter = 0x0A;
        }

        public override List<FrequencyLogMagnitudeSeries> GetGainSeries()
        {
            // Needs at least one band, since only bands[0] is read; its start and stop become MHz
            // values for a flat 56 dB curve matching the PowerGain parameter.
            var bands = GetDeviceBands();
            List<FrequencyLogMagnitudeSeries> listSeries =
            [
                new FrequencyLogMagnitudeSeries("Band 1",
                    bands[0].StartFrequency.GetValue(FrequencyUnit.MHz).Value,
                    bands[0].StopFrequency.GetValue(FrequencyUnit.MHz).Value, new LogMagnitude("56dB"))
            ];
            return listSeries;
        }

        public override List<FrequencyLogMagnitudeSeries> GetPowerSeries()
        {
            // Same single-band span as the gain series, but flat at 56 dBm, the PowerLevel upper
            // limit.
            var bands = GetDeviceBands();
            List<FrequencyLogMagnitudeSeries> listSeries =
            [
                new FrequencyLogMagnitudeSeries("Band 1",
                    bands[0].StartFrequency.GetValue(FrequencyUnit.MHz).Value,
                    bands[0].StopFrequency.GetValue(FrequencyUnit.MHz).Value, new LogMagnitude("56dBm"))
            ];
            return listSeries;
        }

        public override void Init()
        {
            // Nothing to do here
        }

        public override void SetFrequency(FrequencyMagnitude frequency)
        {
            // Nothing to do here
        }

        protected override void SetBand(IDeviceParameter parameter)
        {
            // So far this driver is a static device with only a single frequency band.
        }

        public override void Start(FrequencyRange frequencyRange, List<FrequencyBand> frequencyBands)
        {
            // The base start runs before "MHF" is sent, and the 2000 ms sleep blocks the caller
            // until it ends.
            base.Start(frequencyRange, frequencyBands);
            WriteSafe("MHF");
            Thread.Sleep(2000);
        }

        public override void Stop()
        {
            // "AHF" is sent with no wait after it, unlike Start.
            WriteSafe("AHF");
        }
    }
}
