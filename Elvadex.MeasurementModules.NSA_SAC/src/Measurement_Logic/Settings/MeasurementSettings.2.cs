/*
 * Holds the settings for a height-scan measurement: five lists of antenna and site factor data, a
 * diameter, transmit antenna height settings, limits and a default frequency plan. The constructor
 * fills every member with defaults. Check tests each factor list against FrequencyRange. SetLock
 * first runs the base locking, then handles the protective attenuator factor, then applies one
 * lock state to this class's own parameters. Advanced mode can clear that state.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Parameters;
using Elvadex.MeasurementLogic.Settings;

namespace Elvadex.MeasurementModules.NSA_SAC.Measurement_Logic.Settings
{
    /// <summary>
    /// Under DataContract serialization only the [DataMember] properties are written. The
    /// deserializer does not run the constructor, so any member missing from the stored data stays
    /// null instead of taking its default.
    /// </summary>
    [Serializable]
    [DataContract]
    public class MeasurementSettings : HeightScanMeasurementMeasurementSettings
    {
        private List<FactorData> receiveAntennaFactor;
        private List<FactorData> transmitAntennaFactor;
        private List<FactorData> geometrySpecificAntennaFactor;
        private List<FactorData> dualAntennaFactor;
        private DistanceParameter diameter;
        private List<FactorData> siteReferenceFactor;
        private TransmitAntennaHeightSettings transmitAntennaHeightSettings;

        [DataMember]
        public List<FactorData> ReceiveAntennaFactor
        {
            get => receiveAntennaFactor;
            set => receiveAntennaFactor = value;
        }

        [DataMember]
        public List<FactorData> TransmitAntennaFactor
        {
            get => transmitAntennaFactor;
            set => transmitAntennaFactor = value;
        }

        [DataMember]
        public List<FactorData> GeometrySpecificAntennaFactor
        {
            get => geometrySpecificAntennaFactor;
            set => geometrySpecificAntennaFactor = value;
        }

        [DataMember]
        public List<FactorData> DualAntennaFactor
        {
            get => dualAntennaFactor;
            set => dualAntennaFactor = value;
        }

        [DataMember]
        public List<FactorData> SiteReferenceFactor
        {
            get => siteReferenceFactor;
            set => siteReferenceFactor = value;
        }

        /// <summary>
        /// Builds one LimitsData holding a symmetric band from 30 to 1000. With the defaults, value
        /// 4 in dB gives a "Min" series at -4 dB and a "Max" series at +4 dB. It is returned as a
        /// one-element list so it can be assigned to Limits.
        /// </summary>
        protected List<FactorData> CreateLimits(decimal value = 4, LogUnit unit = LogUnit.dB)
        {
            var limits = new LimitsData();
            decimal minFrequency = 30;
            decimal maxFrequency = 1000;

            // Clearing first means the result holds exactly these two series, whatever LimitsData
            // may start with.
            limits.DataSeriesCollection.Clear();
            limits.DataSeriesCollection.Add(
                new FrequencyLogMagnitudeSeries("Min", minFrequency, maxFrequency, new LogMagnitude(-value, unit)));
            limits.DataSeriesCollection.Add(
                new FrequencyLogMagnitudeSeries("Max", minFrequency, maxFrequency, new LogMagnitude(value, unit)));

            return new List<FactorData> {limits};
        }

        [DataMember]
        public DistanceParameter Diameter
        {
            get => diameter;
            set => diameter = value;
        }

        [DataMember]
        public TransmitAntennaHeightSettings TransmitAntennaHeightSettings
        {
            get => transmitAntennaHeightSettings;
            set => transmitAntennaHeightSettings = value;
        }

        public MeasurementSettings()
        {
            Diameter = new DistanceParameter("Diameter", "1m", "1m", "10m");

            TransmitAntennaHeightSettings = new TransmitAntennaHeightSettings();

            // Limits gets the default ±4 dB band from CreateLimits.
            Limits = CreateLimits();

            // Each factor list starts with one entry, so Check and the locking loops in SetLock
            // have data even before the user supplies factors.
            ReceiveAntennaFactor = new List<FactorData> {new FactorData()};
            TransmitAntennaFactor = new List<FactorData> {new FactorData()};
            // GSCFData, DAF_OATS and APR_OATS are stored in FactorData lists, so SetLock treats
            // them like any other factor and sets IsLocked on them the same way.
            GeometrySpecificAntennaFactor = new List<FactorData> {new GSCFData()};
            DualAntennaFactor = new List<FactorData> {new DAF_OATS()};
            SiteReferenceFactor = new List<FactorData> {new APR_OATS()};

            Distance = new DistanceParameter("Distance", "3m");

            // Twelve contiguous segments cover 1 Hz to 40 GHz, each starting where the previous
            // one ends. Segment 10 stops at 1000 MHz and segment 11 starts at 1 GHz, the same
            // frequency. The step grows with the band: segment 10 steps 5 MHz over 800 MHz, which
            // is 160 steps.
            FrequencySegments = new FrequencySegments
            {
                new FrequencySegment(1, new FrequencyMagnitude(1, FrequencyUnit.Hz), new FrequencyMagnitude(10, FrequencyUnit.Hz), new FrequencyMagnitude(1, FrequencyUnit.Hz)),
                new FrequencySegment(2, new FrequencyMagnitude(10, FrequencyUnit.Hz), new FrequencyMagnitude(100, FrequencyUnit.Hz), new FrequencyMagnitude(10, FrequencyUnit.Hz)),
                new FrequencySegment(3, new FrequencyMagnitude(100, FrequencyUnit.Hz), new FrequencyMagnitude(1, FrequencyUnit.kHz), new FrequencyMagnitude(100, FrequencyUnit.Hz)),
                new FrequencySegment(4, new FrequencyMagnitude(1, FrequencyUnit.kHz), new FrequencyMagnitude(10, FrequencyUnit.kHz), new FrequencyMagnitude(1, FrequencyUnit.kHz)),
                new FrequencySegment(5, new FrequencyMagnitude(10, FrequencyUnit.kHz), new FrequencyMagnitude(100, FrequencyUnit.kHz), new FrequencyMagnitude(10, FrequencyUnit.kHz)),
                new FrequencySegment(6, new FrequencyMagnitude(100, FrequencyUnit.kHz), new FrequencyMagnitude(1, FrequencyUnit.MHz), new FrequencyMagnitude(100, FrequencyUnit.kHz)),
                new FrequencySegment(7, new FrequencyMagnitude(1, FrequencyUnit.MHz), new FrequencyMagnitude(35, FrequencyUnit.MHz), new FrequencyMagnitude(1, FrequencyUnit.MHz)),
                new FrequencySegment(8, new FrequencyMagnitude(35, FrequencyUnit.MHz), new FrequencyMagnitude(100, FrequencyUnit.MHz), new FrequencyMagnitude(1, FrequencyUnit.MHz)),
                new FrequencySegment(9, new FrequencyMagnitude(100, FrequencyUnit.MHz), new FrequencyMagnitude(200, FrequencyUnit.MHz), new FrequencyMagnitude(2, FrequencyUnit.MHz)),
                new FrequencySegment(10, new FrequencyMagnitude(200, FrequencyUnit.MHz), new FrequencyMagnitude(1000, FrequencyUnit.MHz), new FrequencyMagnitude(5, FrequencyUnit.MHz)),
                new FrequencySegment(11, new FrequencyMagnitude(1, FrequencyUnit.GHz), new FrequencyMagnitude(20, FrequencyUnit.GHz), new FrequencyMagnitude(50, FrequencyUnit.MHz)),
                new FrequencySegment(12, new FrequencyMagnitude(20, FrequencyUnit.GHz), new FrequencyMagnitude(40, FrequencyUnit.GHz), new FrequencyMagnitude(100, FrequencyUnit.MHz)),
            };
        }

        /// <summary>
        /// Every factor list is checked against the same FrequencyRange. The method is virtual, so
        /// a derived settings class can add its own checks.
        /// </summary>
        public virtual void Check()
        {
            SettingsCheck.CheckRange(ReceiveAntennaFactor, FrequencyRange);
            SettingsCheck.CheckRange(TransmitAntennaFactor, FrequencyRange);
            SettingsCheck.CheckRange(GeometrySpecificAntennaFactor, FrequencyRange);
            SettingsCheck.CheckRange(DualAntennaFactor, FrequencyRange);
            SettingsCheck.CheckRange(SiteReferenceFactor, FrequencyRange);
        }

        /// <summary>
        /// The base settings are locked before anything here runs.
        /// </summary>
        public override void SetLock(bool enabled, bool force)
        {
            base.SetLock(enabled, force);

            // Locking always locks the protective attenuator factor. Unlocking releases it only
            // when force is true. Otherwise it keeps its current state.
            if (enabled)
            {
                SetLock(base.ProtectiveAttenuatorFactor, true);
            }
            else if (force)
            {
                SetLock(base.ProtectiveAttenuatorFactor, false);
            }

            // This override comes after the attenuator step, so in advanced mode the attenuator
            // still follows the requested state. Only the parameters below are forced unlocked.
            // For example, enabled=true with IsAdvancedMode=true locks the attenuator and unlocks
            // everything else.
            if (IsAdvancedMode)
            {
                enabled = false;
            }

            Diameter.IsLocked = enabled;

            TransmitAntennaHeightSettings.IsLocked = enabled;

            // Each factor list is looped over directly, so a null list throws
            // NullReferenceException. A list left null by deserialization fails here.
            foreach (FactorData data in TransmitAntennaFactor)
            {
                data.IsLocked = enabled;
            }

            foreach (FactorData data2 in ReceiveAntennaFactor)
            {
                data2.IsLocked = enabled;
            }

            foreach (FactorData data3 in GeometrySpecificAntennaFactor)
            {
                data3.IsLocked = enabled;
            }

            foreach (FactorData data4 in DualAntennaFactor)
            {
                data4.IsLocked = enabled;
            }

            foreach (FactorData data5 in SiteReferenceFactor)
            {
                data5.IsLocked = enabled;
            }
        }
    }
}
