/*
 * Simulated power amplifier driver that needs no hardware. The constructor fills the inherited
 * device parameter list with read-only ranges for three frequency bands, gain, output power,
 * maximum input and noise, plus a band selector that starts on "Auto". The gain and power series
 * read band limits back through GetDeviceBands and give each band one fixed level. Frequency
 * changes go to the base PerformBandSelection, and the SetBand override only prints the band
 * parameter it receives.
 */
using System.Collections.Generic;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.Poweramplifier.DemoPowerAmplifier {
    public class DemoPowerAmplifier : PowerAmplifierDriver {
        private FrequencyRange _frequencyRange;

        public DemoPowerAmplifier() {
            Demo = true;
            manufacturer = DeviceDriverPool.DemoDevicesManufacturer;

            models = new StringParameter(new[] { "Demo Power Amplifier" });

            version = 1f;

            _frequencyRange = new FrequencyRange(null, null, "1Hz", "1000GHz") { IsReadonly = true };
            _deviceParameters.Add(_frequencyRange);
            // The selector offers bands 1 to 3, "Param" and "Auto", and its initial value is set
            // by text rather than by index.
            _deviceParameters.Add(new IntegerParameter("Band", 1, new[] { "1", "2", "3", "Param", "Auto" }) {
                ValueAsString = "Auto"
            });
            // Bands 1 and 2 overlap, so a frequency such as 950MHz lies inside both ranges.
            _deviceParameters.Add(new FrequencyRange("Band 1", null, "1Hz", "1GHz") { IsReadonly = true });
            _deviceParameters.Add(new FrequencyRange("Band 2", null, "900MHz", "2GHz") { IsReadonly = true });
            _deviceParameters.Add(new FrequencyRange("Band 3", null, "2GHz", "1000GHz") { IsReadonly = true });
            _deviceParameters.Add(new LogMagnitudeParameter("PowerGain", null, "1dB", "3dB") { IsReadonly = true });
            _deviceParameters.Add(new PowerRange("PowerLevel", null, "50dBm", "52dBm") { IsReadonly = true });
            // Minimum, maximum and current value are all the same string, so these two entries are
            // fixed constants.
            _deviceParameters.Add(new PowerRange("Max Input", "30dBm", "30dBm", "30dBm") { IsReadonly = true });
            _deviceParameters.Add(new PowerRange("Noise Power", "-170dBm", "-170dBm", "-170dBm") { IsReadonly = true });
        }

        /// <summary>
        /// Reads the first three entries of GetDeviceBands and converts each start and stop to MHz,
        /// so a 900MHz to 2GHz band gives a series from 900 to 2000. The gains of 1, 2 and 3 dB
        /// match the bounds of the PowerGain parameter.
        /// </summary>
        public override List<FrequencyLogMagnitudeSeries> GetGainSeries() {
            var bands = GetDeviceBands();

            return new List<FrequencyLogMagnitudeSeries>() {
                new FrequencyLogMagnitudeSeries("Band 1",
                    bands[0].StartFrequency.GetValue(FrequencyUnit.MHz).Value,
                    bands[0].StopFrequency.GetValue(FrequencyUnit.MHz).Value,
                    new LogMagnitude("1dB")
                ),
                new FrequencyLogMagnitudeSeries("Band 2",
                    bands[1].StartFrequency.GetValue(FrequencyUnit.MHz).Value,
                    bands[1].StopFrequency.GetValue(FrequencyUnit.MHz).Value,
                    new LogMagnitude("2dB")
                ),
                new FrequencyLogMagnitudeSeries("Band 3",
                    bands[2].StartFrequency.GetValue(FrequencyUnit.MHz).Value,
                    bands[2].StopFrequency.GetValue(FrequencyUnit.MHz).Value,
                    new LogMagnitude("3dB")
                )
            };
        }

        /// <summary>
        /// Uses the same band limits as GetGainSeries, with levels of 50, 51 and 52 dBm that span
        /// the PowerLevel range.
        /// </summary>
        public override List<FrequencyLogMagnitudeSeries> GetPowerSeries() {
            var bands = GetDeviceBands();

            return new List<FrequencyLogMagnitudeSeries>() {
                new FrequencyLogMagnitudeSeries("Band 1",
                    bands[0].StartFrequency.GetValue(FrequencyUnit.MHz).Value,
                    bands[0].StopFrequency.GetValue(FrequencyUnit.MHz).Value,
                    new LogMagnitude("50dBm")
                ),
                new FrequencyLogMagnitudeSeries("Band 2",
                    bands[1].StartFrequency.GetValue(FrequencyUnit.MHz).Value,
                    bands[1].StopFrequency.GetValue(FrequencyUnit.MHz).Value,
                    new LogMagnitude("51dBm")
                ),
                new FrequencyLogMagnitudeSeries("Band 3",
                    bands[2].StartFrequency.GetValue(FrequencyUnit.MHz).Value,
                    bands[2].StopFrequency.GetValue(FrequencyUnit.MHz).Value,
                    new LogMagnitude("52dBm")
                )
            };
        }

        public override void Init() {

        }

        public override void SetFrequency(FrequencyMagnitude frequency) {
            PerformBandSelection(frequency);
        }

        /// <summary>
        /// Printing the parameter is the whole simulated band switch; nothing else is changed.
        /// </summary>
        protected override void SetBand(IDeviceParameter parameter) {
            Print("Band", parameter);
        }

        /// <summary>
        /// Adds no behaviour and only forwards to the base class.
        /// </summary>
        public override void Start(FrequencyRange frequencyRange, List<FrequencyBand> frequencyBands) {
            base.Start(frequencyRange, frequencyBands);
        }

        public override void Stop() {

        }
    }
}
