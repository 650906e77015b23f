/*
 * Base for power meter drivers built on the single-frequency receiver, where Start is one reading
 * of sensor 1 through the abstract ReadSensor. CreateSensorAndPowerlevelParameters builds a
 * sensor-choice parameter and a read-only power-level parameter, and hooks sensor changes to
 * SensorParameterChanged. That handler asks SetRangesForSensorName for each sensor's frequency and
 * power limits, then DetermineFrequencyRange writes the range the chosen sensors share into the
 * common frequency-range parameter. GetPowerSeries and GetGainSeries turn the stored limits into
 * Min and Max series over that range, with fixed defaults where limits are absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daltalix.Hardware.Common;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Common.Data;

namespace Elvadex.Hardware.Drivers
{
    public abstract class PowerMeterDriver : SingleFrequencyReceiverDriver, IPowerDriver
    {
        public const string Displayname = "Power Meter";
        public const string None = "None";

        #region Abstract

        /// <summary>
        /// Sensors are numbered from 1, as Start shows by passing 1.
        /// </summary>
        public abstract LogMagnitude ReadSensor(int sensorNumber);

        #endregion Abstract

        #region Constructors

        protected PowerMeterDriver() : base() { }

        protected PowerMeterDriver(Daltalix.Hardware.Common.DeviceDriver driver) : base(driver) { }

        #endregion Constructors

        #region Properties

        public override string DeviceTypeName
        {
            get { return Displayname; }
        }

        #endregion Properties

        #region IReceiverDriver Members

        /// <summary>
        /// Only sensor 1 is read here; a second sensor affects the ranges but never this result.
        /// </summary>
        public override LogMagnitude Start()
        {
            return ReadSensor(1);
        }

        /// <summary>
        /// No-op by default; a subclass overrides it if its hardware needs stopping.
        /// </summary>
        public override void Stop()
        {
        }

        #endregion IReceiverDriver Members

        #region Protected Methods

        /// <summary>
        /// Returns the sensor parameter first and the power level second. With null sensorNames the
        /// sensor is fixed at "None" with no choices; otherwise the first name is the default, so
        /// an empty array throws at sensorNames[0].
        /// </summary>
        protected List<IDeviceParameter> CreateSensorAndPowerlevelParameters(string sensorParameterName, string powerlevelParameterName, string[] sensorNames)
        {
            StringParameter sensor = null;

            if (null == sensorNames)
            {
                sensor = new StringParameter(sensorParameterName, PowerMeterDriver.None, null, false);
            }
            else
            {
                sensor = new StringParameter(sensorParameterName, sensorNames[0], sensorNames, false);
            }
            // Every change of the sensor choice recomputes the frequency and power ranges.
            sensor.ParameterValueChanged += SensorParameterChanged;

            // The power level starts with no value or limits and is read-only to users; its limits
            // come from SetRangesForSensorName when a sensor is chosen.
            PowerRange powerLevel = new PowerRange(powerlevelParameterName, (string) null, null, null);
            powerLevel.IsReadonly = true;
            powerLevel.ParameterValueChanged += delegate (IDeviceParameter parameter) { };

           return new List<IDeviceParameter>() { sensor, powerLevel };
        }
        

        #endregion Protected Methods

            

        #region Event Handlers

        //sensor changed event handler
        protected virtual void SensorParameterChanged(IDeviceParameter p)
        {
            // The argument is ignored; both sensor parameters are reread, so a change to either
            // sensor re-evaluates both ranges.
            FrequencyRange fr = null;
            StringParameter sensor1parameter = null;
            StringParameter sensor2parameter = null;
            FrequencyRange senzor2 = null;
            PowerRange powerLevel1 = null;
            PowerRange powerLevel2 = null;

            sensor1parameter = _deviceParameters.Get<StringParameter>(SENSOR1);
            if (null != sensor1parameter)
            {
                powerLevel1 = _deviceParameters.Get<PowerRange>(POWERLEVEL1);
                // Each sensor starts from a 10 MHz to 50 GHz default that SetRangesForSensorName
                // may narrow; a sensor set to "None" has its range dropped to null so it places no
                // limit on the combined range.
                fr = new FrequencyRange(null, null, "10MHz", "50GHz");
                SetRangesForSensorName(sensor1parameter.ValueAsString, fr, powerLevel1);
                if (sensor1parameter.ValueAsString == None)
                    fr = null;
            }
            else
                fr = null;
            sensor2parameter = _deviceParameters.Get<StringParameter>(SENSOR2);
            if (null != sensor2parameter)
            {
                powerLevel2 = _deviceParameters.Get<PowerRange>(POWERLEVEL2);
                senzor2 = new FrequencyRange(null, null, "10MHz", "50GHz");
                SetRangesForSensorName(sensor2parameter.ValueAsString, senzor2, powerLevel2);
                if (sensor2parameter.ValueAsString == None)
                    senzor2 = null;
            }
            else
                senzor2 = null;

            DetermineFrequencyRange(fr, senzor2);
        }

        //composite analyzer needs to determine common frequency range between the two sensors
        protected void DetermineFrequencyRange(FrequencyRange frSenzor1, FrequencyRange frSenzor2)
        {
            // With both inputs null the shared range is left unchanged. With one input, its bounds
            // are copied through their string form, so the shared parameter gets new magnitude
            // objects rather than the sensor's.
            FrequencyRange fr = _deviceParameters.Get<FrequencyRange>(FREQUENCYRANGE);

            if (null == frSenzor1)
            {
                if (null == frSenzor2)
                    return;
                else
                {
                    fr.Min = new FrequencyMagnitude(frSenzor2.Min.ValueAsString);
                    fr.Max = new FrequencyMagnitude(frSenzor2.Max.ValueAsString);
                }
            }
            else
            {
                if (null == frSenzor2)
                {
                    fr.Min = new FrequencyMagnitude(frSenzor1.Min.ValueAsString);
                    fr.Max = new FrequencyMagnitude(frSenzor1.Max.ValueAsString);
                }
                else
                {
                    // With two sensors the result is their intersection: the larger minimum and
                    // the smaller maximum. For example, 10 MHz to 18 GHz and 50 MHz to 50 GHz give
                    // 50 MHz to 18 GHz.
                    fr.Min = new FrequencyMagnitude(Math.Max(frSenzor1.Min.ValueInDefaultUnit.Value, frSenzor2.Min.ValueInDefaultUnit.Value));
                    fr.Max = new FrequencyMagnitude(Math.Min(frSenzor1.Max.ValueInDefaultUnit.Value, frSenzor2.Max.ValueInDefaultUnit.Value));
                }
            }
        }

        //should be called by the driver on sensor change
        protected virtual void SetRangesForSensorName(string sensorName, FrequencyRange fr, PowerRange powerRange)
        { }

        #endregion Event Handlers

        #region Methods

        /// <summary>
        /// Uses the POWERLEVEL parameter if there is one, falls back to POWERLEVEL1, and throws if
        /// neither is present.
        /// </summary>
        public virtual List<FrequencyLogMagnitudeSeries> GetPowerSeries()
        {
            LogMagnitudeParameter powerLevelParameter = DeviceParameters.Get<LogMagnitudeParameter>(POWERLEVEL);
            if (null == powerLevelParameter)
            {
                powerLevelParameter = DeviceParameters.Get<LogMagnitudeParameter>(POWERLEVEL1);
                if (null == powerLevelParameter)
                    throw new System.Exception("PowerLevel parameter is missing");
            }

            // Without a frequency-range parameter, the series span 0 to 100000 in the default
            // frequency unit.
            decimal fMin = 0;
            decimal fMax = 100000;

            FrequencyRange freqRange = DeviceParameters.Get<FrequencyRange>(FREQUENCYRANGE);
            if (freqRange != null)
            {
                fMin = freqRange.Min.ValueInDefaultUnit.Value;
                fMax = freqRange.Max.ValueInDefaultUnit.Value; ;
            }

            LogMagnitude min = powerLevelParameter.Min;
            LogMagnitude max = powerLevelParameter.Max;

            // Absent limits default to 0 dBm for the maximum and -100 dBm for the minimum.
            if (max == null)
                max = new LogMagnitude(0, LogUnit.dBm);
            if (min == null)
                min = new LogMagnitude(-100, LogUnit.dBm);

            // Returns one series per limit, labelled Min and Max, each built from the same
            // frequency bounds and that limit.
            return new List<FrequencyLogMagnitudeSeries>() { 
                new FrequencyLogMagnitudeSeries("Min", fMin, fMax, min), 
                new FrequencyLogMagnitudeSeries("Max", fMin, fMax, max) };
        }

        /// <summary>
        /// Follows GetPowerSeries but reads POWERGAIN with no fallback. Missing limits default to 0
        /// dB for the maximum and -1000 dB for the minimum.
        /// </summary>
        public virtual List<FrequencyLogMagnitudeSeries> GetGainSeries()
        {
            LogMagnitudeParameter gainParameter = DeviceParameters.Get<LogMagnitudeParameter>(POWERGAIN);
            if (null == gainParameter)
                throw new System.Exception("PowerGain parameter is missing");


            decimal fMin = 0;
            decimal fMax = 100000;

            FrequencyRange freqRange = DeviceParameters.Get<FrequencyRange>(FREQUENCYRANGE);
            if (freqRange != null)
            {
                fMin = freqRange.Min.ValueInDefaultUnit.Value;
                fMax = freqRange.Max.ValueInDefaultUnit.Value; ;
            }

            LogMagnitude min = gainParameter.Min;
            LogMagnitude max = gainParameter.Max;

            if (max == null)
                max = new LogMagnitude(0, LogUnit.dB);
            if (min == null)
                min = new LogMagnitude(-1000, LogUnit.dB);

            return new List<FrequencyLogMagnitudeSeries>() { 
                new FrequencyLogMagnitudeSeries("Min", fMin, fMax, min), 
                new FrequencyLogMagnitudeSeries("Max", fMin, fMax, max) };
        }

        #endregion Methods
    }
}
