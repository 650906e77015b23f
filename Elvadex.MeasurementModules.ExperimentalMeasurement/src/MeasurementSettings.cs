/*
 * Holds the settings for the experimental measurement as a DataContract: devices under test,
 * receive antenna and cable loss factors, and three lists of limit curves in dBuV, dBuV/m and dB.
 * The constructor sets defaults for everything except the limit lists. Those lists are created
 * lazily on their first get, so new instances and deserialized data without limits both return a
 * one-entry default list. SetLock passes a lock state on to the protective attenuator, the factor
 * lists and the device list, with advanced mode keeping the latter three editable.
 */
using System;
using System.Collections.Generic;

using System.Runtime.Serialization;

using Elvadex.Common;
using Elvadex.Common.Data;

using Elvadex.Hardware;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;


using Elvadex.MeasurementLogic;
using Elvadex.MeasurementLogic.Data;

using Elvadex.MeasurementLogic.Parameters;
using Elvadex.MeasurementLogic.Settings;

using Elvadex.MeasurementModules;

namespace Elvadex.MeasurementModules.ExperimentalMeasurement
{
    [Serializable()]
    [DataContract]
    public class MeasurementSettings: HeightScanMeasurementMeasurementSettings
    {
        #region private data
        [DataMember]
        DeviceUnderTestList _devicesUnderTest;

        [DataMember]
        List<FactorData> _limitsLevel;

        [DataMember]
        List<FactorData> _limitsFieldStrength;

        [DataMember]
        List<FactorData> _limitsDeviation;
        #endregion

        #region construction

        /// <summary>
        /// defines the default settings for the given measurement task.
        /// </summary>
        public MeasurementSettings()
        {
            // Test distance can be chosen only from the three strings listed.
            Distance = new DistanceParameter("Test Distance", "-", null, null, new string[] { "-", "3m", "10m" });

            // The receive antenna factor starts as a single FactorData whose series collection has
            // been emptied, unlike cable loss, which uses the FactorDataType template.
            var factorData = new FactorData();
            factorData.DataSeriesCollection.Clear();

            ReceiveAntennaFactor = new List<FactorData> { factorData };

            CableLossFactor = new List<FactorData> { FactorData.Create(FactorDataType.CableLossFactor) };

            ((HeightScan)HeightScan).ScanType.Magnitude.Value = HeightScanType.None;

            // The default list holds four device types, each created with the label or value
            // shown.
            _devicesUnderTest = new DeviceUnderTestList(){
                new CoaxialDevice("Attenuation"),
                new CombGenerator(null),
                new Antenna("Factor"),
                new Other("Attenuation")
            };
        }
        #endregion
        #region properties
        /// <summary>
        /// Read-only: the list is replaced only by the constructor or by deserialization, and
        /// callers change its contents or IsLocked instead.
        /// </summary>
        public DeviceUnderTestList DevicesUnderTest
        {
            get { return _devicesUnderTest; }    
        }

        [DataMember]
        public List<FactorData> ReceiveAntennaFactor { get; set; }

        [DataMember]
        public List<FactorData> CableLossFactor { get; set; }

        /// <summary>
        /// additional limit factor in terms of voltage.
        /// </summary>
        public List<FactorData> LimitsLevel
        {
            get
            {
                // Null means nothing was assigned or deserialized, so a default dBuV limit is
                // created and kept for later calls.
                if (_limitsLevel == null)
                {
                    var factorData = CreateDefaultLimits(LogUnit.dBuV);
                    _limitsLevel = new List<FactorData>(){factorData}; 
                }

                return _limitsLevel;
            }
            set
            {
                _limitsLevel = value;
            }
        }

        /// <summary>
        /// additional limit factor in field strength.
        /// </summary>
        public List<FactorData> LimitsFieldStrength
        {
            get
            {
                // Same lazy pattern as LimitsLevel, with dBuV/m as the magnitude unit.
                if (_limitsFieldStrength == null)
                {
                    var factorData = CreateDefaultLimits(LogUnit.dBuVperm);
                    _limitsFieldStrength = new List<FactorData>() { factorData };
                }

                return _limitsFieldStrength;
            }
            set
            {
                _limitsFieldStrength = value;
            }
        }

        /// <summary>
        /// additional limit factor in measured level.
        /// </summary>
        public List<FactorData> LimitsDeviation
        {
            get
            {
                // Same lazy pattern, with dB as the magnitude unit.
                if (_limitsDeviation == null)
                {
                    var factorData = CreateDefaultLimits(LogUnit.dB);
                    _limitsDeviation = new List<FactorData>() { factorData };
                }

                return _limitsDeviation;
            }
            set
            {
                _limitsDeviation = value;
            }
        }
        #endregion

        #region helper methods
        protected LimitsData CreateDefaultLimits(LogUnit yUnit)
        {
            return CreateLimits(4, yUnit);
        }

        /// <summary>
        /// Clears the new LimitsData's collection and adds two empty series, Min then Max. Each
        /// plots MHz against the given magnitude unit, so every default limit has exactly these two
        /// series.
        /// </summary>
        protected LimitsData CreateLimits(decimal value=4, LogUnit unit = LogUnit.dB)
        {
            var limitsData = new LimitsData();

            limitsData.DataSeriesCollection.Clear();

            limitsData.DataSeriesCollection.Add(new FrequencyLogMagnitudeSeries("Min", 
                FrequencyUnit.MHz, unit));
            limitsData.DataSeriesCollection.Add(new FrequencyLogMagnitudeSeries("Max",
                FrequencyUnit.MHz, unit));
            return limitsData;
        }
        #endregion

        #region MeasurementModuleSettings Members
        public override void SetLock(bool enabled, bool force)
        {
            // The base lock is applied first, and the rules below then override it for this
            // class's own members.
            base.SetLock(enabled, force);

            // Enabling always locks the attenuator, but disabling unlocks it only when forced. So
            // SetLock(false, false) leaves it as it was.
            if (enabled)
            {
                SetLock(ProtectiveAttenuatorFactor, true);
            }
            else if (force)
            {
                SetLock(ProtectiveAttenuatorFactor, false);
            }

            // In advanced mode the rest is unlocked even when locking. For example, SetLock(true,
            // false) locks the attenuator but leaves cable loss, antenna factor and devices
            // editable.
            if (IsAdvancedMode)
            {
                enabled = false;
            }

            SetLock(CableLossFactor, enabled);

            SetLock(ReceiveAntennaFactor, enabled);

            this.DevicesUnderTest.IsLocked = enabled;
        }
        #endregion
    }
}
