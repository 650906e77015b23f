/*
 * Declares shared enums for the devices table columns, field axes, polarization, test sites,
 * calibration choice and parameter names. It also declares a lookup contract that returns device
 * parameters for a given device type.
 */
using System;
using System.Reflection.Emit;
using System.Collections.Generic;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Common.Data;
using System.Runtime.CompilerServices;

namespace Elvadex.Hardware
{
     public enum DevicesTableColumns
    {
        MANUFACTURER,
        DEVICEMODEL,
        DEVICESENSOR,
        DEVICETYPE,
        DEVICETYPENAME,
        DRIVERVERSION,
        DALTALIXVERSION,
        INTERFACES,
        CLASSTYPE,
        DRIVERDLL,
        DRIVERINSTANCE,
        USAGERANK,
    }
}

namespace Elvadex.Hardware.Data {
     public interface IDeviceParameterGetter
    {
            /// <summary>
            /// deviceTypeIndex defaults to 0, so callers can leave it out when they mean the first
            /// device of that type.
            /// </summary>
            global::System.Collections.Generic.List<IDeviceParameter> GetDeviceParametersNotSetToParam(string deviceTypeName, int deviceTypeIndex = 0);

        }

}


namespace Elvadex.Hardware.Drivers.Parameter {
  public enum FieldAxis{     X,      Y,      Z,  XYZ  }
  public enum Polarization  {    Horizontal,      Vertical,      NA,      Left,      Right  }
  public enum TestSiteEnum {    FAR,      OATS,      SAC,      Freespace,      FreespaceE1011,      FAR3LE0128,      FAR5LE0455,      OATSE1010,      SAC3LE0116,      AlteFFHalle,      Nahfeld,      MessstelleD  }
  /// <summary>
  /// Auto sits next to explicit Yes and No.
  /// </summary>
  public enum CalibrateParameterValues{    Auto,    Yes,    No   }
}

namespace Elvadex.Hardware.Drivers.Parameter.Base {

   public enum DevParamNames
   {
       Rbw,
       Vbw,
       Span
   }
}
