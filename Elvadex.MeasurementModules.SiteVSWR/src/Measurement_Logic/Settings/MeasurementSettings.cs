/*
 * Holds the site VSWR measurement settings: a default frequency range of 1 GHz to 18 GHz,
 * diameter, height and distance parameters, and a pair of flat limit lines built from that range.
 * The constructor must set the frequency range before it calls CreateLimits, because the limit
 * series take their span from it. SetLock extends the base locking to the two parameters declared
 * here.
 */
using System;
using System.Collections.Generic;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Parameters;
using Elvadex.MeasurementLogic.Settings;
using System.Runtime.Serialization;

namespace Elvadex.MeasurementModules.SiteVSWR.Measurement_Logic.Settings
{
    [Serializable]
    [DataContract]
    public class MeasurementSettings : DistanceScanMeasurementSettings
    {
        private DistanceParameter diameter;
        private DistanceParameter height;

        public MeasurementSettings()
        {
            FrequencyRange.StartValueParameter.ValueAsString = "1GHz";
            FrequencyRange.StopValueParameter.ValueAsString = "18GHz";

            Diameter = new DistanceParameter("Diameter", "2m", "10cm", "10m");
            Height = new DistanceParameter("Height", "2m", "1m", "10m");
            Distance = new DistanceParameter("Distance", "3m");

            // Runs after the frequency strings are set, because CreateLimits reads the range's
            // start and stop to size the limit series.
            Limits = CreateLimits();
        }

        [DataMember]
        public DistanceParameter Diameter { get => diameter; set => diameter = value; }

        [DataMember]
        public DistanceParameter Height { get => height; set => height = value; }

        private List<FactorData> CreateLimits()
        {
            var limitsData = new LimitsData();
            var startFrequency = FrequencyRange.Start.Magnitude.ValueInDefaultUnit.Value;
            var stopFrequency = FrequencyRange.Stop.Magnitude.ValueInDefaultUnit.Value;

            // Empties the collection so that the result holds only the two series added below.
            limitsData.DataSeriesCollection.Clear();

            // Two flat lines over the whole range: Min at 0 dB and Max at 6 dB.
            limitsData.DataSeriesCollection.Add(new FrequencyLogMagnitudeSeries("Min", startFrequency, stopFrequency, new LogMagnitude(0, LogUnit.dB)));
            limitsData.DataSeriesCollection.Add(new FrequencyLogMagnitudeSeries("Max", startFrequency, stopFrequency, new LogMagnitude(6, LogUnit.dB)));

            return new List<FactorData> { limitsData };
        }

        public virtual void Check()
        {
            
        }

        public override void SetLock(bool enabled, bool force)
        {
            base.SetLock(enabled, force);

            // In advanced mode the diameter and height stay unlocked whatever was requested. The
            // base call above still receives the original flag.
            if (IsAdvancedMode)
                enabled = false;

            Diameter.IsLocked = enabled;
            Height.IsLocked = enabled;
        }
    }
}
