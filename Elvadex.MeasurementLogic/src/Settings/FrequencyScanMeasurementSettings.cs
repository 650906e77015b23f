/*
 * Holds the frequency scan's own parameters on top of the base measurement settings: a start/stop
 * frequency range, frequency segments, protective attenuator factors, limits, polarization and
 * distance, all stored as data-contract members. The range is reported to the base class as its
 * only critical parameter, under the key "FrequencyRange". SetLock passes the lock state on to
 * these parameters. GetFrequencyTable builds the segment table from segments updated for the given
 * instruments. It drops segments that lie wholly outside the range, clips the rest to the range
 * bounds and appends visible device parameters not set per segment.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.MeasurementLogic.Data;
using Elvadex.MeasurementLogic.Devices;
using Elvadex.MeasurementLogic.Parameters;
using FrequencyRange = Elvadex.MeasurementLogic.Parameters.FrequencyRange;

namespace Elvadex.MeasurementLogic.Settings
{
    /// <summary>
    /// These are additional settings used in
    /// frequency scan measurement.
    /// </summary>
    [Serializable]
    [DataContract]
    public class FrequencyScanMeasurementSettings : MeasurementSettings
    {
        [DataMember]
        private FrequencyRange _frequencyRange = null;

        [DataMember]
        private FrequencySegments _frequencySegments = null;

        [DataMember]
        public List<FactorData> ProtectiveAttenuatorFactor { get; set; }

        [DataMember]
        public List<FactorData> Limits { get; set; }

        [DataMember]
        public StringParameter Polarization { get; protected set; }


        [DataMember]
        public DistanceParameter Distance { get; set; }

        /// <summary>
        /// Defaults for a new settings object (a deserialized one keeps its stored values): the range
        /// 30 MHz - 1 GHz, no frequency segments and one empty protective attenuator factor.
        /// </summary>
        public FrequencyScanMeasurementSettings()
        {
            FrequencyRange = new FrequencyRange(new FrequencyMagnitude(30, FrequencyUnit.MHz), new FrequencyMagnitude(1000, FrequencyUnit.MHz));
            FrequencySegments = new FrequencySegments();
            ProtectiveAttenuatorFactor = new List<FactorData> { FactorData.Create(FactorDataType.ProtectiveAttenuator) };
        }

        public string PolarizationValue
        {
            get
            {
                // Null when no polarization is set; otherwise the text value of its magnitude.
                return Polarization?.Magnitude.Value;
            }
        }

        protected LimitsData CreateDefaultLimits()
        {
            // The cast expects the factory to return a LimitsData for the Limits type.
            return (LimitsData)FactorData.Create(FactorDataType.Limits);
        }

        protected override Dictionary<string, IDeviceParameterRange> CriticalMeasurementParameters
        {
            get
            {
                // A new dictionary is built on each read, so a derived class can add entries to
                // the result; the height scan settings add their distance range this way.
                return new Dictionary<string, IDeviceParameterRange>()
                {
                    { "FrequencyRange", _frequencyRange }
                };
            }
        }

        public FrequencyRange FrequencyRange {
            get => _frequencyRange;
            protected set => _frequencyRange = value;
        }

        public FrequencySegments FrequencySegments
        {
            get => _frequencySegments;
            set => _frequencySegments = value;
        }

        /// <summary>
        /// Locking always locks range and segments, but a plain unlock leaves them locked; they
        /// unlock only when force is true.
        /// </summary>
        public override void SetLock(bool enabled, bool force)
        {
            base.SetLock(enabled, force);

            if (enabled)
            {
                FrequencyRange.IsLocked = true;
                _frequencySegments.IsLocked = true;
            }
            else if (force)
            {
                FrequencyRange.IsLocked = false;
                _frequencySegments.IsLocked = false;
            }

            // In advanced mode distance and attenuator factors stay editable even when locking;
            // range and segments above are not affected by this.
            if (IsAdvancedMode)
            {
                enabled = false;
            }

            if (Distance != null)
            {
                Distance.IsLocked = enabled;
            }

            foreach (var attenuation in ProtectiveAttenuatorFactor)
            {
                attenuation.IsLocked = enabled;
            }
        }

        /// <summary>
        /// Passes this object's own segments to the base overload, which updates them for the
        /// instruments and optional setup.
        /// </summary>
        public virtual FrequencySegments GetUpdatedFrequencySegments(DevicesCombination instruments, DevicesSetup devicesSetup = null)
        {
            return base.GetUpdatedFrequencySegments(FrequencySegments, instruments, devicesSetup);
        }

        public FrequencySegments GetFrequencyTable(DevicesCombination instruments)
        {
            // Called without a devices setup, so the null default is used.
            FrequencySegments newFrequencySegments = GetUpdatedFrequencySegments(instruments);

            var notSetToParam = GetDeviceParametersNotSetToParam();

            // Bounds are compared in the default unit, so segments and range may be given in
            // different units.
            decimal? rangeStart = FrequencyRange.Start.Magnitude.ValueInDefaultUnit;
            decimal? rangeStop = FrequencyRange.Stop.Magnitude.ValueInDefaultUnit;

            var sectionsOutOfRange = new List<FrequencySegment>();
            foreach (var section in newFrequencySegments)
            {
                // A segment that only touches the range counts as outside: with range 30–1000 MHz,
                // a 1000–2000 MHz segment is dropped because its start is not below the stop.
                if (section.Start.Magnitude.ValueInDefaultUnit >= rangeStop ||
                    section.Stop.Magnitude.ValueInDefaultUnit <= rangeStart)
                {
                    sectionsOutOfRange.Add(section);
                    continue;
                }

                // Partly overlapping segments are clipped: 10–100 MHz becomes 30–100 MHz, and the
                // range's text, unit included, is copied into the segment.
                if (section.Start.Magnitude.ValueInDefaultUnit < rangeStart)
                {
                    section.Start.Magnitude.ValueAsString = FrequencyRange.Start.Magnitude.ValueAsString;
                }
                if (section.Stop.Magnitude.ValueInDefaultUnit > rangeStop)
                {
                    section.Stop.Magnitude.ValueAsString = FrequencyRange.Stop.Magnitude.ValueAsString;
                }

                if (section.Parameters == null)
                {
                    section.Parameters = new List<IDeviceParameter>();
                }
                // Each visible parameter not set per segment is appended to every kept segment;
                // hidden ones are skipped.
                foreach (var item in notSetToParam)
                {
                    if (!item.IsVisible)
                    {
                        continue;
                    }
                    section.Parameters.Add(item.GetCopy(false));
                }
            }

            // Removal waits until after the loop so the collection is not changed while it is
            // enumerated.
            foreach (var section in sectionsOutOfRange)
            {
                newFrequencySegments.Remove(section);
            }

            return newFrequencySegments;
        }
    }
}
