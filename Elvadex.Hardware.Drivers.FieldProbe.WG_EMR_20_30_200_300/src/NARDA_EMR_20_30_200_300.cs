/*
 * Reuses the EMR 20/30/200/300 driver as is; the base constructor runs first, so only the
 * manufacturer name set here replaces the inherited one.
 */
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Hardware.Drivers;
using System;
using Elvadex.Hardware.Comunication;

namespace Elvadex.Hardware.Drivers.FieldProbe.WG_EMR_20_30_200_300
{
  public class NARDA_EMR_20_30_200_300 : WG_EMR_20_30_200_300
  {
    public NARDA_EMR_20_30_200_300()
    {
      manufacturer = "Narda";
    }
    public override Type DeviceType => typeof (FieldProbeDriver);
  }
}
