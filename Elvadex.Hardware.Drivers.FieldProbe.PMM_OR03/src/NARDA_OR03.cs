/*
 * Subclass of PMM_OR03 that only sets the manufacturer field and reports FieldProbeDriver as its
 * device type.
 */
using Elvadex.Hardware.Drivers;
using System;

namespace Elvadex.Hardware.Drivers.FieldProbe.PMM_OR03
{
    public class NARDA_OR03 : PMM_OR03
    {
        public NARDA_OR03()
        {
            this.manufacturer = "NARDA";
        }

        public override Type DeviceType
        {
            get
            {
                return typeof(FieldProbeDriver);
            }
        }
    }
}
