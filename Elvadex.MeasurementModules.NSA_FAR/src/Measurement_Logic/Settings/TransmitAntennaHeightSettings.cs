/*
 * Holds three transmit antenna heights (bottom, middle, top), each a DistanceParameter defaulting
 * to 100, 150 and 200 cm, and locks or unlocks them together.
 */
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.MeasurementModules.NSA_FAR.Measurement_Logic.Settings;

[global::System.Serializable]
[global::System.Runtime.Serialization.DataContractAttribute]
public class TransmitAntennaHeightSettings
{
  /// <summary>
  /// The data contract is on the private fields, not the properties.
  /// </summary>
  [global::System.Runtime.Serialization.DataMemberAttribute]
  private DistanceParameter _bottom;
  [global::System.Runtime.Serialization.DataMemberAttribute]
  private DistanceParameter _middle;
  [global::System.Runtime.Serialization.DataMemberAttribute]
  private DistanceParameter _top;

  public TransmitAntennaHeightSettings()
  {
    this._bottom = new DistanceParameter("Bottom", "100cm", (string) null, (string) null, (string[]) null);
    this._middle = new DistanceParameter("Middle", "150cm", (string) null, (string) null, (string[]) null);
    this._top = new DistanceParameter("Top", "200cm", (string) null, (string) null, (string[]) null);
  }

  /// <summary>
  /// Returns the stored parameter object rather than a value.
  /// </summary>
  public DistanceParameter Bottom => this._bottom;

  public DistanceParameter Middle => this._middle;

  public DistanceParameter Top => this._top;

  public bool IsLocked
  {
    // Reports only Bottom's state, so it can differ from Middle or Top if those are locked
    // directly.
    get => this._bottom.IsLocked;
    set
    {
      this._bottom.IsLocked = value;
      this._middle.IsLocked = value;
      this._top.IsLocked = value;
    }
  }
}
