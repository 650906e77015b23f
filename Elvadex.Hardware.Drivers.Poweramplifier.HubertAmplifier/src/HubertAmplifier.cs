/*
 * Describes a power amplifier that this code sends no commands to. The constructor registers
 * fixed, read-only device parameters, and the gain and power curves are constant single-band
 * series built from the same figures. Frequency changes go through the base band selection, and
 * the band override only prints the chosen parameter. Start and Stop instead ask the operator in a
 * dialog to switch the unit on or off. A Cancel answer throws, which aborts whatever called them.
 */
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using System;
using System.Collections.Generic;
using IDeviceParameter = Elvadex.Hardware.Drivers.Parameter.Base.IDeviceParameter;
namespace Elvadex.Hardware.Drivers.Poweramplifier.HubertAmplifier
{
    public class HubertAmplifier : PowerAmplifierDriver
    {
        public HubertAmplifier() : base()
        {
            Demo = false;
            manufacturer = "Hubert";
            models = new StringParameter(new[] { "A1230-02" });
            version = 1f;

            _deviceParameters.Add(new FrequencyRange(min: "1Hz", max: "7MHz")
            {
                IsReadonly = true,
            });        
            _deviceParameters.Add(new IntegerParameter("Band", 1, new[] { "1", "Auto"}));
            _deviceParameters.Add(new LogMagnitudeParameter("PowerGain", "20dB", "19dB", "26dB")
            {
                IsReadonly = true,
            });
            // The level is fixed: min and max are both 50dBm.
            _deviceParameters.Add(new PowerRange("PowerLevel",
                                                              min: "50dBm",
                                                              max: "50dBm")
            {
                IsReadonly = true,
            });
            // This and the noise power below pass the same value three times, so each is a single
            // fixed figure, like the power level.
            _deviceParameters.Add(new PowerRange("Max Input",
                                                              "25dBm",
                                                              "25dBm",
                                                              "25dBm")
            {
                IsReadonly = true,
            });
            _deviceParameters.Add(new PowerRange("Noise Power",
                                                              "-30dBm",
                                                              "-30dBm",
                                                              "-30dBm")
            {
                IsReadonly = true,
            });
        }

        public override List<FrequencyLogMagnitudeSeries> GetGainSeries()
        {
            // One constant band at the 20dB gain that the PowerGain parameter lists first, with no
            // per-frequency variation.
            return new List<FrequencyLogMagnitudeSeries>
            {
                new FrequencyLogMagnitudeSeries("Band 1", Convert.ToDecimal(0.000001), 7, new LogMagnitude("20dB")),
            };
        }

        public override List<FrequencyLogMagnitudeSeries> GetPowerSeries()
        {
            GetDeviceBands();
            // The flat 50dBm curve mirrors the fixed PowerLevel parameter.
            return new List<FrequencyLogMagnitudeSeries>
            {
                new FrequencyLogMagnitudeSeries("Band 1", Convert.ToDecimal(0.000001), 7, new LogMagnitude("50dBm")),
            };
        }
        public override void Init()
        {

        }
        public override void SetFrequency(FrequencyMagnitude frequency)
        {
            PerformBandSelection(frequency);
        }

        protected override void SetBand(IDeviceParameter parameter)
        {
            // Selecting a band only prints the parameter through Print, whether the value is "1"
            // or "Auto"; no other action is taken here.
            Print("Band", parameter);

        }
            

        public override void Start(FrequencyRange frequencyRange, List<FrequencyBand> frequencyBands = null)
        {
            base.Start(frequencyRange, frequencyBands);

            // The base start runs first, and only then is the operator prompted. Cancelling the
            // power-on prompt throws to the caller, interrupting the measurement start.
            if (Common.ApplicationMessageHandler.ShowMessage("Please set power amplifier ON.", "Power ON", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Asterisk) == System.Windows.MessageBoxResult.Cancel)
                throw new Exception("Measurement interrupted by user.");
        }

        public override void Stop()
        {
            // Cancelling the power-off prompt also throws, so callers of Stop must expect an
            // exception even at shutdown.
            if (Common.ApplicationMessageHandler.ShowMessage("Please set power amplifier OFF.", "Power OFF", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Asterisk) == System.Windows.MessageBoxResult.Cancel)
                throw new Exception("Measurement interrupted by user.");
        }
    }

}
