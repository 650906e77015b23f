/*
 * Holds the transmit and receive antenna heights as serializable distance parameters, both
 * starting at 130cm, and locks or unlocks them together.
 */
using System;
using System.Runtime.Serialization;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Logic.Settings
{
  [Serializable]
  [DataContract]
  public class AntennaHeightSettings
  {
    [DataMember]
    private DistanceParameter _rxHeight;

    [DataMember]
    private DistanceParameter _txHeight;
    
    public AntennaHeightSettings()
    {
      _txHeight = new DistanceParameter("TX Height", "130cm");
      _rxHeight = new DistanceParameter("RX Height", "130cm");
    }

    public DistanceParameter RxHeight
    {
      get { return _rxHeight; }
    }

    public DistanceParameter TxHeight
    {
      get { return _txHeight; }
    }

    /// <summary>
    /// The getter reads only the RX flag; it matches TX as long as locking goes through this
    /// setter.
    /// </summary>
    public bool IsLocked
    {
      get { return _rxHeight.IsLocked; }
      set
      {
        _rxHeight.IsLocked = value;
        _txHeight.IsLocked = value;
      }
    }
  }
}
