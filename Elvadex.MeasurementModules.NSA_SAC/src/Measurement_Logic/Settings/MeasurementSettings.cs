using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Xml.Serialization;
using Elvadex.Hardware.Drivers;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Parameters;
using Elvadex.MeasurementLogic.Settings;
using System.Runtime.Serialization;

namespace Elvadex.MeasurementModules.NSA_SAC.Measurement_Logic.Settings
  {
  /// <summary>
  /// Describes all measurement parameters used in the Site attenuation measurement.
  /// </summary>
  [Serializable]
  [DataContract]
  public class MeasurementSettings : HeightScanMeasurementMeasurementSettings
    {

    /// <summary>
    /// List with all antenna factors used for the measurement.
    /// </summary>
    [DataMember]
    protected List<FactorData> _waveGuideFactor;

    /// <summary>
    /// List with all antenna factors used for the measurement.
    /// </summary>
    [DataMember]
    protected List<FactorData> _transmitAntennaFactor;

    /// <summary>
    /// List with all antenna factors used for the measurement.
    /// </summary>
    [DataMember]
    protected List<FactorData> _receiveAntennaFactor;

    /// <summary>
    /// Settings to handle the site referenec method antenna factor measurement.
    /// </summary>
    [DataMember]
    protected List<FactorData> _geometrySpecificAntennaFactor;

    /// <summary>
    /// Settings to handle the site refrence antenna factor
    /// </summary>
    [DataMember]
    protected List<FactorData> _siteReferenceFactor;

    /// <summary>
    /// List with all antenna factors used for the measurement.
    /// </summary>
    [DataMember]
    protected List<FactorData> _dualAntennFactor;

    /// <summary>
    /// Settngs to handle the transmit antenna mast positions during the measurment
    /// </summary>
    [DataMember]
    private TransmitAntennaHeightSettings _transmitAntennaHeightSettings;

    /// <summary>
    /// Initializes a new instance of the measurement setting implementation.
    /// </summary>
    /// <param name="logic">Measurement logic implementation to which this parameter implementation belongs to.</param>
    public MeasurementSettings(MeasurementLogic logic) : base(logic)
      {
      // The logic's Instruments must already be set, or this throws. The frequency range is bound
      // to its network analyzer.
      FrequencyRange.Device = logic.Instruments.DeviceNetworkAnalyzer;

      // All factor lists start empty rather than null, so code reading them needs no null check
      // until a setter assigns null.
      Limits = new List<FactorData>();

      _waveGuideFactor = new List<FactorData>();
      _receiveAntennaFactor = new List<FactorData>();
      _transmitAntennaFactor = new List<FactorData>();
      _geometrySpecificAntennaFactor = new List<FactorData>();
      _siteReferenceFactor = new List<FactorData>();
      _dualAntennFactor = new List<FactorData>();
      ProtectiveAttenuatorFactor = new List<FactorData>();

      // Goes through the setter, so a default height-settings object always exists after
      // construction.
      TransmitAntennaHeightSettings = new TransmitAntennaHeightSettings();

      }

    /// <summary>
    /// List with all antenna factors used for the measurement.
    /// </summary>
    public List<FactorData> WaveGuideFactor
      {
      get { return _waveGuideFactor; }
      set { _waveGuideFactor = value; }
      }

    /// <summary>
    /// List with all antenna factors used for the measurement.
    /// </summary>
    public List<FactorData> TransmitAntennaFactor
      {
      get { return _transmitAntennaFactor; }
      set { _transmitAntennaFactor = value; }
      }

    /// <summary>
    /// List with all antenna factors used for the measurement.
    /// </summary>
    public List<FactorData> ReceiveAntennaFactor
      {
      get { return _receiveAntennaFactor; }
      set { _receiveAntennaFactor = value; }
      }

    /// <summary>
    /// Settings to handle the site referenec method antenna factor measurement.
    /// </summary>
    public List<FactorData> GeometrySpecificAntennaFactor
      {
      get { return _geometrySpecificAntennaFactor; }
      set { _geometrySpecificAntennaFactor = value; }
      }

    /// <summary>
    /// Settings to handle the site refrence antenna factor
    /// </summary>
    public List<FactorData> SiteReferenceFactor
      {
      get { return _siteReferenceFactor; }
      set { _siteReferenceFactor = value; }
      }

    /// <summary>
    /// List with all antenna factors used for the measurement.
    /// </summary>
    public List<FactorData> DualAntennaFactor
      {
      get { return _dualAntennFactor; }
      set { _dualAntennFactor = value; }
      }

    /// <summary>
    /// Settngs to handle the transmit antenna mast positions during the measurment
    /// </summary>
    public TransmitAntennaHeightSettings TransmitAntennaHeightSettings
      {
      get { return _transmitAntennaHeightSettings; }
      set { _transmitAntennaHeightSettings = value; }
      }



    }
  }
