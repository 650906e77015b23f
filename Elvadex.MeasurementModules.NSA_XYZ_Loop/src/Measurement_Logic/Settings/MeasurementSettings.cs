/*
 * Defines the serializable settings for a frequency scan from 9 kHz to 30 MHz, holding five lists
 * of correction factors, antenna height settings, a diameter parameter and a pair of limit lines.
 * The constructor fills every member with defaults, and it sets the frequency range before
 * building the limits, because CreateLimits takes its span from that range. Check compares each
 * factor list with the current frequency range, and SetLock locks or unlocks these same members
 * alongside the base settings, leaving them editable in advanced mode.
 */
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Parameters;
using Elvadex.MeasurementLogic.Settings;
using System;
using System.Collections.Generic;

namespace Elvadex.MeasurementModules.NSA_XYZ_Loop.Measurement_Logic.Settings
{
    /// <summary>
    /// With DataContract serialization the constructor is not run when an instance is read back, so
    /// a deserialized instance holds only the serialized member values and not the defaults set
    /// below.
    /// </summary>
    [Serializable, System.Runtime.Serialization.DataContract]
    public class MeasurementSettings : FrequencyScanMeasurementSettings
    {
        /// <summary>
        /// Backing fields for the DataMember properties below. The constructor fills each one, but
        /// the setters store whatever they are given, including null.
        /// </summary>
        private List<FactorData> receiveAntennaFactor;
        private List<FactorData> transmitAntennaFactor;
        private List<FactorData> siteReferenceFactor;
        private List<FactorData> nsaFactor;
        private List<FactorData> dualAntennaFactor;
        private AntennaHeightSettings antennaHeightSettings;
        private DistanceParameter diameter;

        public MeasurementSettings()
            : base()
        {
            // Distance gets only a name and a 3m value, with the other three arguments null.
            // Diameter below passes all five.
            Distance = new DistanceParameter(
                "Distance",
                "3m",
                null,
                null,
                null);

            // Each factor list starts with a single default entry. Check and SetLock both act on
            // the whole list, so entries added later are covered too.
            ReceiveAntennaFactor = new List<FactorData>
            {
                new FactorDataMagnetic()
            };

            TransmitAntennaFactor = new List<FactorData>
            {
                new FactorDataMagnetic()
            };

            SiteReferenceFactor = new List<FactorData>
            {
                new APR_Magnetic()
            };

            NSAFactor = new List<FactorData>
            {
                new Theoretical_NSIL()
            };

            DualAntennaFactor = new List<FactorData>
            {
                new Antenna_Factor_Sum()
            };

            AntennaHeightSettings = new AntennaHeightSettings();

            // These strings must be set before CreateLimits runs at the end of the constructor,
            // because the limit lines read their start and stop from FrequencyRange.
            FrequencyRange.StartValueParameter.ValueAsString = "9kHz";
            FrequencyRange.StopValueParameter.ValueAsString = "30MHz";

            // There are four contiguous segments with start, stop and step in MHz, covering 0.009
            // to 30 MHz with no gaps. For example, segment 1 spans (0.020 − 0.009) / 0.001 = 11
            // steps, and segment 4 spans (30 − 1) / 0.1 = 290 steps.
            FrequencySegments = new FrequencySegments
            {
                    new FrequencySegment(1,
                        new FrequencyMagnitude(Convert.ToDecimal(0.009), FrequencyUnit.MHz),
                        new FrequencyMagnitude(Convert.ToDecimal(0.020), FrequencyUnit.MHz),
                        new FrequencyMagnitude(Convert.ToDecimal(0.001), FrequencyUnit.MHz)),

                    new FrequencySegment(2,
                        new FrequencyMagnitude(Convert.ToDecimal(0.020), FrequencyUnit.MHz),
                        new FrequencyMagnitude(Convert.ToDecimal(0.150), FrequencyUnit.MHz),
                        new FrequencyMagnitude(Convert.ToDecimal(0.005), FrequencyUnit.MHz)),

                    new FrequencySegment(3,
                        new FrequencyMagnitude(Convert.ToDecimal(0.150), FrequencyUnit.MHz),
                        new FrequencyMagnitude(Convert.ToDecimal(1), FrequencyUnit.MHz),
                        new FrequencyMagnitude(Convert.ToDecimal(0.05), FrequencyUnit.MHz)),

                    new FrequencySegment(4,
                        new FrequencyMagnitude(Convert.ToDecimal(1), FrequencyUnit.MHz),
                        new FrequencyMagnitude(Convert.ToDecimal(30), FrequencyUnit.MHz),
                        new FrequencyMagnitude(Convert.ToDecimal(0.1), FrequencyUnit.MHz))
                    };

            // Diameter defaults to 1m, also passes the strings 0.5m and 10m, and offers a preset
            // list from 0.5m to 2m.
            Diameter = new DistanceParameter("Diameter",
                "1m",
                "0.5m",
                "10m",
                new[] { "0.5m", "0.6m", "0.7m", "0.8m", "0.9m", "1m", "2m" });

            // This comes last because it depends on the frequency range set above.
            Limits = CreateLimits();
        }

        [System.Runtime.Serialization.DataMember]
        public List<FactorData> ReceiveAntennaFactor
        {
            get { return receiveAntennaFactor; }
            set { receiveAntennaFactor = value; }
        }

        [System.Runtime.Serialization.DataMember]
        public List<FactorData> TransmitAntennaFactor
        {
            get { return transmitAntennaFactor; }
            set { transmitAntennaFactor = value; }
        }

        [System.Runtime.Serialization.DataMember]
        public List<FactorData> SiteReferenceFactor
        {
            get { return siteReferenceFactor; }
            set { siteReferenceFactor = value; }
        }

        [System.Runtime.Serialization.DataMember]
        public List<FactorData> NSAFactor
        {
            get { return nsaFactor; }
            set { nsaFactor = value; }
        }

        [System.Runtime.Serialization.DataMember]
        public List<FactorData> DualAntennaFactor
        {
            get { return dualAntennaFactor; }
            set { dualAntennaFactor = value; }
        }

        [System.Runtime.Serialization.DataMember]
        public AntennaHeightSettings AntennaHeightSettings
        {
            get { return antennaHeightSettings; }
            set { antennaHeightSettings = value; }
        }

        /// <summary>
        /// Builds one LimitsData holding two flat lines, Min at −4 dB and Max at +4 dB, each
        /// running from the range start to the range stop in the default unit. It returns them
        /// wrapped in a one-element list.
        /// </summary>
        private List<FactorData> CreateLimits()
        {
            int min = -4;
            int max = 4;
            LimitsData limitsData = new LimitsData();
            decimal fmin = FrequencyRange.Start.Magnitude.ValueInDefaultUnit.Value;
            decimal fmax = FrequencyRange.Stop.Magnitude.ValueInDefaultUnit.Value;

            // Clearing first means the result holds exactly the two series added here, whatever
            // the LimitsData constructor may have put in the collection.
            limitsData.DataSeriesCollection.Clear();
            limitsData.DataSeriesCollection.Add(new FrequencyLogMagnitudeSeries("Min", fmin, fmax,
                new LogMagnitude(min, LogUnit.dB)));
            limitsData.DataSeriesCollection.Add(new FrequencyLogMagnitudeSeries("Max", fmin, fmax,
                new LogMagnitude(max, LogUnit.dB)));

            return new List<FactorData>
            {
                limitsData
            };
        }

        [System.Runtime.Serialization.DataMember]
        public DistanceParameter Diameter
        {
            get { return diameter; }
            set { diameter = value; }
        }

        /// <summary>
        /// Each of the five factor lists is checked against the same FrequencyRange, one after
        /// another.
        /// </summary>
        public virtual void Check()
        {
            SettingsCheck.CheckRange(ReceiveAntennaFactor, FrequencyRange);
            SettingsCheck.CheckRange(TransmitAntennaFactor, FrequencyRange);
            SettingsCheck.CheckRange(DualAntennaFactor, FrequencyRange);
            SettingsCheck.CheckRange(SiteReferenceFactor, FrequencyRange);
            SettingsCheck.CheckRange(NSAFactor, FrequencyRange);
        }

        /// <summary>
        /// The base class receives the caller's original flags. ProtectiveAttenuatorFactor is
        /// locked whenever enabled is true, but it is unlocked only when force is also true. For
        /// example, SetLock(false, false) leaves it as it was.
        /// </summary>
        public override void SetLock(bool enabled, bool force)
        {
            base.SetLock(enabled, force);

            if (enabled)
            {
                SetLock(ProtectiveAttenuatorFactor, true);
            }
            else if (force)
            {
                SetLock(ProtectiveAttenuatorFactor, false);
            }

            // In advanced mode the members below are always unlocked. Reassigning the parameter
            // affects only the rest of this method, after the protective attenuator has already
            // been handled.
            if (IsAdvancedMode)
            {
                enabled = false;
            }

            Diameter.IsLocked = enabled;
            SetLock(TransmitAntennaFactor, enabled);
            SetLock(ReceiveAntennaFactor, enabled);
            SetLock(DualAntennaFactor, enabled);
            SetLock(SiteReferenceFactor, enabled);
            SetLock(NSAFactor, enabled);
        }
    }
}
