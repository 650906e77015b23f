/*
 * Keysight MXG/EXG driver variant that only swaps the manufacturer name and reports
 * SignalGeneratorDriver as its type.
 */
using System;

namespace Elvadex.Hardware.Drivers.SignalGenerator.Agilent_N5183A
{
    public class Agilent_MXG_EXG : Keysight_MXG_EXG
    {
        public Agilent_MXG_EXG()
        {
            manufacturer = "Agilent Technologies";
        }

        public override Type DeviceType => typeof(SignalGeneratorDriver);
    }
}
