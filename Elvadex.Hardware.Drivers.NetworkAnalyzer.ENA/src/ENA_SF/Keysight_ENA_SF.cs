/*
 * Reuses the parent driver unchanged except for the manufacturer name, and reports the base
 * network-analyzer driver type as its device type.
 */
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter.Base;
using System;

namespace Elvadex.Hardware.Drivers.NetworkAnalyzer.ENA_SF
{
    public class Keysight_ENA_SF : ENA.ENA_SF
    {
        public Keysight_ENA_SF()
        {
            manufacturer = "Keysight Technologies";
        }

        public override Type DeviceType
        {
            get
            {
                return typeof(NetworkAnalyzerSFDriver);
            }
        }
    }
}
