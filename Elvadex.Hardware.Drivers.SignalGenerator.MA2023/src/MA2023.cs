/*
 * Drives a signal generator by sending text commands through the base class's write and query
 * helpers. The constructor declares the manufacturer, model choices, interface and address
 * options, and device parameters for frequency range, power level and delay. PreInit1 reads the
 * selected model and narrows the frequency range for "2023". Init resets the instrument, and the
 * setters convert values to MHz or dBm before sending them.
 */
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.SignalGenerator.MA2023
{
    public class MA2023 : SignalGeneratorDriver
    {
        public MA2023()
        {
            manufacturer = "Marconi instruments";
            models = new StringParameter(new[] { "2023", "2024" });
            _interface = CreateInterfaceParameter(true, true, false);
            _address = new StringParameter("29", new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10", "192.168.10.10" });

            version = 1.1f;

            // The range is read-only, and its 2.4 GHz maximum stays in effect unless PreInit1
            // lowers it.
            _deviceParameters.Add(new FrequencyRange(
                min: "10kHz",
                max: "2.4GHz"
            )
            { IsReadonly = true });
            _deviceParameters.Add(new LogMagnitudeParameter("PowerLevel", "-30dBm", "-140dBm", "13dBm", "13dBm", "10dBm", "0dBm", "-10dBm", "-20dBm", "-30dBm", SpecialValuesEnum.Param.ToString()));
            _deviceParameters.Add(new TimeParameter("Delay", "0s", "0s", "100s", SpecialValuesEnum.Param.ToString()));

        }

        protected override void PreInit1()
        {

            var frequency = DeviceParameters.Get<FrequencyRange>(nameof(FrequencyRange));
            // Any other model, such as "2024", keeps the constructor's 10 kHz to 2.4 GHz range.
            if (Models.ValueAsString == "2023")
            {
                frequency.Min = new FrequencyMagnitude("10kHz");
                frequency.Max = new FrequencyMagnitude("1.2GHz");
            }
        }

        /// <summary>
        /// Устройство инициализируется при запуске. Должно перезагрузить настройки по умолчанию
        /// </summary>
        public override void Init()
        {
            WriteSafe("*RST;*CLS");
            // The query waits for the reply to *OPC?, so SRQ is enabled only after the reset and
            // clear have completed.
            QueryCommand("*OPC?");
            EnableSRQ();
        }

        /// <summary>
        /// Установить частоту
        /// </summary>
        /// <param name="magnitude">Частота</param>
        public override void SetFrequency(FrequencyMagnitude magnitude)
        {
            // A null value is ignored and no command is sent.
            if (magnitude == null) return;
            // For example, 1.5 GHz becomes 1500, so the instrument receives "CFRQ:VALUE 1500MHz".
            var frequencyValue = magnitude.GetValue(FrequencyUnit.MHz).ToDotValueString();
            WriteSafe($"CFRQ:VALUE {frequencyValue}MHz");
        }

        /// <summary>
        /// Установка уровня сигнала
        /// </summary>
        public override void SetPowerLevel(IDeviceParameter power)
        {
            if (power == null) return;
            // Any parameter that is not a LogMagnitudeParameter makes this cast throw an
            // InvalidCastException.
            var powerLevel = (LogMagnitudeParameter)power;
            WriteSafe($"RFLV:VALUE {powerLevel.Magnitude.GetValue(LogUnit.dBm).ToDotValueString()}dBm");
        }

        /// <summary>
        /// Включает сигнал
        /// </summary>
        public override void Start()
        {
            WriteSafe("RFLV:On");
        }

        /// <summary>
        /// Выключает сигнал
        /// </summary>
        public override void Stop()
        {
            WriteSafe("RFLV:OFF");
        }
    }
}
