/*
 * Drives a power amplifier that the operator works by hand. Instead of sending commands, it shows
 * OK/Cancel message boxes asking the operator to switch the amplifier on or off or to change band.
 * Cancel throws an exception, which aborts the calling sequence. Its device parameters are fixed
 * read-only figures plus a selectable band. The gain and power series report three identical
 * bands.
 */
using System;
using System.Collections.Generic;
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.Poweramplifier.ManualPowerAmplifier
{
    public class ManualPowerAmplifier : PowerAmplifierDriver
    {
        public ManualPowerAmplifier()
        {
            Demo = true;

            manufacturer = Globals.CompanyName;
            models = new StringParameter(new[] { "Manual Power Amplifier" });
            version = 1.0f;

            // Apart from Band, every parameter is read-only with equal values, so the driver
            // reports constant 50 dB gain, 50 dBm output, 10 dBm maximum input and -170 dBm noise.
            _deviceParameters.Add(new FrequencyRange(null, null, "1Hz", "1000GHz") { IsReadonly = true });
            // Band starts at 1 and may be "1", "2", "3" or the entry marked as SpecialValue,
            // "Param".
            _deviceParameters.Add(new IntegerParameter("Band", 1, new[] { "1", "2", "3", "Param" }) { SpecialValue = "Param" });
            _deviceParameters.Add(new LogMagnitudeParameter("PowerGain", "50dB", "50dB", "50dB", null) { IsReadonly = true });
            _deviceParameters.Add(new PowerRange("PowerLevel", null, "50dBm", "50dBm") { IsReadonly = true });
            _deviceParameters.Add(new PowerRange("Max Input", "10dBm", "10dBm", "10dBm") { IsReadonly = true });
            _deviceParameters.Add(new PowerRange("Noise Power", "-170dBm", "-170dBm", "-170dBm") { IsReadonly = true });
        }

        public override List<FrequencyLogMagnitudeSeries> GetGainSeries()
        {
            // The three bands differ only in name. Each starts at Math.Pow(10.0, 3 + -9), which is
            // 10 to the power -6, converted to decimal. Each ends at 100000 with a flat 50 dB
            // gain.
            return new List<FrequencyLogMagnitudeSeries>
                   {
                       new FrequencyLogMagnitudeSeries("Band 1", Convert.ToDecimal(Math.Pow(10.0, 3 + -9)),    //1kHz
                                                       100000m,
                                                       new LogMagnitude("50dB")),
                       new FrequencyLogMagnitudeSeries("Band 2", Convert.ToDecimal(Math.Pow(10.0, 3 + -9)),    //1kHz
                                                       100000m,
                                                       new LogMagnitude("50dB")),
                       new FrequencyLogMagnitudeSeries("Band 3", Convert.ToDecimal(Math.Pow(10.0, 3 + -9)),    //1kHz
                                                       100000m,
                                                       new LogMagnitude("50dB")),
                   };
        }

        public override List<FrequencyLogMagnitudeSeries> GetPowerSeries()
        {
            GetDeviceBands();
            // These are the same three bands as the gain series, but with a 50 dBm level.
            return new List<FrequencyLogMagnitudeSeries>
                   {
                       new FrequencyLogMagnitudeSeries("Band 1", Convert.ToDecimal(Math.Pow(10.0, 3 + -9)),    //1kHz
                                                       100000m,
                                                       new LogMagnitude("50dBm")),
                       new FrequencyLogMagnitudeSeries("Band 2", Convert.ToDecimal(Math.Pow(10.0, 3 + -9)),    //1kHz
                                                       100000m,
                                                       new LogMagnitude("50dBm")),
                       new FrequencyLogMagnitudeSeries("Band 3", Convert.ToDecimal(Math.Pow(10.0, 3 + -9)),    //1kHz
                                                       100000m,
                                                       new LogMagnitude("50dBm"))
                   };
        }

        /// <summary>
        /// Left empty because there is no connection or instrument state to prepare.
        /// </summary>
        public override void Init()
        {
        }

        public override void SetFrequency(FrequencyMagnitude frequency)
        {
            // Band choice is left to the base class. This driver only reacts through its SetBand
            // override.
            PerformBandSelection(frequency);
        }

        protected override void SetBand(IDeviceParameter parameter)
        {
            // The operator sees the requested band as text through ValueAsString. OK is taken to
            // mean the band has been set, although nothing is checked.
            var result = ApplicationMessageHandler.ShowMessage("Please set band to " + parameter.ValueAsString, "Band",
                                                               System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Asterisk);
            if (result == System.Windows.MessageBoxResult.Cancel)
            {
                // Throwing here stops whatever frequency step asked for the band, so a cancelled
                // prompt never lets the measurement continue on the wrong band.
                throw new Exception("Measurement interrupted by user.");
            }
        }

        public override void Start(FrequencyRange frequencyRange, List<FrequencyBand> frequencyBands = null)
        {
            // The base Start runs before the prompt, so its work is already done even if the
            // operator then cancels.
            base.Start(frequencyRange, frequencyBands);
            var result = ApplicationMessageHandler.ShowMessage("Please set power amplifier ON.", "Power ON",
                                                               System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Asterisk);
            if (result == System.Windows.MessageBoxResult.Cancel)
            {
                throw new Exception("Measurement interrupted by user.");
            }
        }

        public override void Stop()
        {
            // Cancelling the power-off prompt also throws, so a caller that stops in a cleanup
            // path must expect an exception here.
            var result = ApplicationMessageHandler.ShowMessage("Please set power amplifier OFF.", "Power OFF",
                                                               System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Asterisk);
            if (result == System.Windows.MessageBoxResult.Cancel)
            {
                throw new Exception("Measurement interrupted by user.");
            }
        }
    }
}
