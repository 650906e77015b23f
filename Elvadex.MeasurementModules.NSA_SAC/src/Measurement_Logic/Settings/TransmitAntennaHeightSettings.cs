using System;
using System.Runtime.Serialization;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Devices;

namespace Elvadex.MeasurementModules.NSA_SAC.Measurement_Logic.Settings
  {
  /// <summary>
  /// Implementation of the settings for the transmit antenna mast position.
  /// These settings relate to the measurement as described in "Horizontal 
  /// and Vertical Motion of the Measurement Antenna on NSA Test Site with
  /// Respect to Guideline C63.7‑2005".
  /// </summary>
  [Serializable]
  [DataContract]
  public class TransmitAntennaHeightSettings
    {
    /// <summary>
    /// Minimal horizontal distance that the transmit antenna has to the line normal
    /// to the direct line.
    /// </summary>
    [DataMember]
    private DistanceParameter _horizontalLower;

    /// <summary>
    /// Maximal horizontal distance that the transmit antenna has to the line normal
    /// to the direct line.
    /// </summary>
    [DataMember]
    private DistanceParameter _horizontalUpper;

    /// <summary>
    /// Minimal height of the transmit antenna above the site reference plane.
    /// </summary>
    [DataMember]
    private DistanceParameter _verticalLower;

    /// <summary>
    /// Maximal height of the transmit antenna above the site reference plane.
    /// </summary>
    [DataMember]
    private DistanceParameter _verticalUpper;

    /// <summary>
    /// Initializes a new instance of the settings for the transmit antenna mast position.
    /// </summary>
    public TransmitAntennaHeightSettings()
      {
      // Each distance is limited to the range 0 to Int64.MaxValue. Lower and upper values are not
      // checked against each other.
      HorizontalLower = new DistanceParameter("Horizontal Minimum", 0, Int64.MaxValue);
      HorizontalUpper = new DistanceParameter("Horizontal Maximum", 0, Int64.MaxValue);
      VerticalLower = new DistanceParameter("Vertical Minimum", 0, Int64.MaxValue);
      VerticalUpper = new DistanceParameter("Vertical Maximum", 0, Int64.MaxValue);
      }


    /// <summary>
    /// Minimal horizontal distance that the transmit antenna has to the line normal
    /// to the direct line.
    /// </summary>
    public DistanceParameter HorizontalLower
      {
      get { return _horizontalLower; }
      // Init runs on every assignment, so assigning null throws NullReferenceException.
      set { _horizontalLower = value; _horizontalLower.Init(); }
      }

    /// <summary>
    /// Maximal horizontal distance that the transmit antenna has to the line normal
    /// to the direct line.
    /// </summary>
    public DistanceParameter HorizontalUpper
      {
      get { return _horizontalUpper; }
      set { _horizontalUpper = value; _horizontalUpper.Init(); }
      }

    /// <summary>
    /// Minimal height of the transmit antenna above the site reference plane.
    /// </summary>
    public DistanceParameter VerticalLower
      {
      get { return _verticalLower; }
      set { _verticalLower = value; _verticalLower.Init(); }
      }

    /// <summary>
    /// Maximal height of the transmit antenna above the site reference plane.
    /// </summary>
    public DistanceParameter VerticalUpper
      {
      get { return _verticalUpper; }
      set { _verticalUpper = value; _verticalUpper.Init(); }
      }
    }
  }
