/*
 * Drives a signal generator model family by sending text commands through the base driver. The
 * constructor registers the model names, interface and address choices, and the device parameters.
 * PreInit1 narrows the frequency range to the selected model. Init resets the instrument and waits
 * for completion before enabling service requests. The setters send frequency in MHz and level in
 * dBm, and Start and Stop send RFLV:ON and RFLV:OFF.
 */
using Elvadex.Common;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.SignalGenerator.MA2025;

public class MA2025 : SignalGeneratorDriver
{
    public MA2025()
    {
        manufacturer = "IFR";
        models       = new StringParameter(new[] { "2023A", "2023B", "2025", "2024" });

        _interface = DeviceDriver.CreateInterfaceParameter(true, true, false);
        _address   = new StringParameter("29", new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10", "192.168.10.10" });

        version           = 1.1f;
        // Marked read-only so users cannot edit it; PreInit1 overwrites its limits per model.
        _deviceParameters.Add(new FrequencyRange(null, null, "9kHz", "2.51GHz") { IsReadonly = true });
        _deviceParameters.Add(new LogMagnitudeParameter("PowerLevel", "-30dBm", "-140dBm", "13dBm", "13dBm", "10dBm",
                                      "0dBm", "-10dBm", "-20dBm", "-30dBm", SpecialValuesEnum.Param.ToString()));
        _deviceParameters.Add(new TimeParameter("Delay", "0s", "0s", "100s", SpecialValuesEnum.Param.ToString()));
    }

    protected override void PreInit1()
    {
        var frequencyRange = DeviceParameters.Get<FrequencyRange>("FrequencyRange");

        // A model value matching no case leaves the constructor's 9kHz to 2.51GHz range in place.
        switch (Models.ValueAsString)
        {
        case "2023A":
            frequencyRange.Min = new FrequencyMagnitude("9kHz");
            frequencyRange.Max = new FrequencyMagnitude("1,2GHz");
            break;

        case "2023B":
            frequencyRange.Min = new FrequencyMagnitude("9kHz");
            frequencyRange.Max = new FrequencyMagnitude("2,05GHz");
            break;

        case "2024":
            frequencyRange.Min = new FrequencyMagnitude("9kHz");
            frequencyRange.Max = new FrequencyMagnitude("2,4GHz");
            break;

        case "2025":
            frequencyRange.Min = new FrequencyMagnitude("9kHz");
            frequencyRange.Max = new FrequencyMagnitude("2,51GHz");
            break;
        }
    }

    public override void Init()
    {
        WriteSafe("*RST;*CLS");
        // The *OPC? query returns only after the reset and clear finish, so service requests are
        // enabled on a settled instrument.
        QueryCommand("*OPC?");
        EnableSRQ();
    }

    public override void SetFrequency(FrequencyMagnitude magnitude)
    {
        // A null magnitude sends nothing; for example, 1.5 GHz is converted and sent as 1500 with
        // the MHz suffix.
        if (magnitude is not null)
            WriteSafe($"CFRQ:VALUE {magnitude.GetValue(FrequencyUnit.MHz).ToDotValueString()}MHz");
    }

    public override void SetPowerLevel(IDeviceParameter power)
    {
        if (power is not null)
        {
            // This cast throws InvalidCastException if the parameter is not a
            // LogMagnitudeParameter.
            var lp = (LogMagnitudeParameter) power;
            WriteSafe($"RFLV:VALUE {lp.Magnitude.GetValue(LogUnit.dBm).ToDotValueString()}dBm");
        }
    }

    public override void Start()
    {
        WriteSafe("RFLV:ON");
    }

    public override void Stop()
    {
        WriteSafe("RFLV:OFF");
    }
}
