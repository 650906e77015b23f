/*
 * Holds the settings for a frequency-scan measurement, with defaults set in the constructor: a 30
 * MHz to 1 GHz range, a diameter, a 3 m distance, transmit antenna height settings, one default
 * entry in each factor list, ±4 dB limits and a fixed table of frequency segments. Check validates
 * the four factor lists against the current frequency range through SettingsCheck. SetLock passes
 * a lock request to the base class and then to the diameter, the height settings and every factor
 * item, but in advanced mode it unlocks these instead. The constructor sets the frequency range
 * before it builds the limits, because CreateLimits reads that range.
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

namespace Elvadex.MeasurementModules.NSA_FAR.Measurement_Logic.Settings
{
	/// <summary>
	/// Data-contract serialization writes only members marked DataMember, so a new property needs
	/// that attribute to be saved. DataContractSerializer does not run the constructor when it
	/// reads an object, so the defaults below apply only to newly created instances.
	/// </summary>
	[Serializable]
	[DataContract]
	public class MeasurementSettings : FrequencyScanMeasurementSettings
	{
		public const string TX_MeasurementDistance = "Measurement Distance";

		public MeasurementSettings()
		{
			// default range 30MHz - 1GHz
			FrequencyRange.Start.Magnitude.ValueAsString = "30MHz";
			FrequencyRange.Stop.Magnitude.ValueAsString = "1000MHz";

			Diameter = new DistanceParameter("Diameter", "1m", "1m", "10m");

			TransmitAntennaHeightSettings = new TransmitAntennaHeightSettings();

			// This must follow the range assignments above. CreateLimits copies the start and stop
			// frequencies at this moment, so the limits span 30 MHz to 1 GHz. Changing the range
			// later does not move them.
			Limits = CreateLimits();

			// Each factor list starts with one entry, so Check and the loops in SetLock have an
			// item to work on.
			ReceiveAntennaFactor = new List<FactorData> {new FactorData()};

			TransmitAntennaFactor = new List<FactorData> {new FactorData()};
			
			// The free-space variants are the starting values for the dual antenna and site
			// reference factors.
			DualAntennaFactor = new List<FactorData> {new DAF_FreeSpace()};

			SiteReferenceFactor = new List<FactorData> {new APR_FreeSpace()};

			// set some default values during construction
			this.Distance = new DistanceParameter("Distance", "3m");
			// These are twelve contiguous segments from 1 Hz to 40 GHz, and each stop equals the
			// next start (segment 10 ends at 1000 MHz and segment 11 starts at 1 GHz). The step
			// grows with the frequency. For example, segment 9 covers 100 to 200 MHz in 2 MHz
			// steps, which is 50 steps, and segment 10 covers 200 to 1000 MHz in 5 MHz steps,
			// which is 160 steps. The table covers more than the default measurement range.
			this.FrequencySegments = new FrequencySegments
			                         	{
			                         		new FrequencySegment(1,
			                         		                     new FrequencyMagnitude(1, FrequencyUnit.Hz),
			                         		                     new FrequencyMagnitude(10, FrequencyUnit.Hz),
			                         		                     new FrequencyMagnitude(1, FrequencyUnit.Hz)),
			                         		new FrequencySegment(2,
			                         		                     new FrequencyMagnitude(10, FrequencyUnit.Hz),
			                         		                     new FrequencyMagnitude(100, FrequencyUnit.Hz),
			                         		                     new FrequencyMagnitude(10, FrequencyUnit.Hz)),
			                         		new FrequencySegment(3,
			                         		                     new FrequencyMagnitude(100, FrequencyUnit.Hz),
			                         		                     new FrequencyMagnitude(1, FrequencyUnit.kHz),
			                         		                     new FrequencyMagnitude(100, FrequencyUnit.Hz)),
			                         		new FrequencySegment(4,
			                         		                     new FrequencyMagnitude(1, FrequencyUnit.kHz),
			                         		                     new FrequencyMagnitude(10, FrequencyUnit.kHz),
			                         		                     new FrequencyMagnitude(1, FrequencyUnit.kHz)),
			                         		new FrequencySegment(5,
			                         		                     new FrequencyMagnitude(10, FrequencyUnit.kHz),
			                         		                     new FrequencyMagnitude(100, FrequencyUnit.kHz),
			                         		                     new FrequencyMagnitude(10, FrequencyUnit.kHz)),
			                         		new FrequencySegment(6,
			                         		                     new FrequencyMagnitude(100, FrequencyUnit.kHz),
			                         		                     new FrequencyMagnitude(1, FrequencyUnit.MHz),
			                         		                     new FrequencyMagnitude(100, FrequencyUnit.kHz)),
			                         		new FrequencySegment(7,
			                         		                     new FrequencyMagnitude(1, FrequencyUnit.MHz),
			                         		                     new FrequencyMagnitude(35, FrequencyUnit.MHz),
			                         		                     new FrequencyMagnitude(1, FrequencyUnit.MHz)),
			                         		new FrequencySegment(8,
			                         		                     new FrequencyMagnitude(35, FrequencyUnit.MHz),
			                         		                     new FrequencyMagnitude(100, FrequencyUnit.MHz),
			                         		                     new FrequencyMagnitude(1, FrequencyUnit.MHz)),
			                         		new FrequencySegment(9,
			                         		                     new FrequencyMagnitude(100, FrequencyUnit.MHz),
			                         		                     new FrequencyMagnitude(200, FrequencyUnit.MHz),
			                         		                     new FrequencyMagnitude(2, FrequencyUnit.MHz)),
			                         		new FrequencySegment(10,
			                         		                     new FrequencyMagnitude(200, FrequencyUnit.MHz),
			                         		                     new FrequencyMagnitude(1000, FrequencyUnit.MHz),
			                         		                     new FrequencyMagnitude(5, FrequencyUnit.MHz)),
			                         		new FrequencySegment(11,
			                         		                     new FrequencyMagnitude(1, FrequencyUnit.GHz),
			                         		                     new FrequencyMagnitude(20, FrequencyUnit.GHz),
			                         		                     new FrequencyMagnitude(50, FrequencyUnit.MHz)),
			                         		new FrequencySegment(12,
			                         		                     new FrequencyMagnitude(20, FrequencyUnit.GHz),
			                         		                     new FrequencyMagnitude(40, FrequencyUnit.GHz),
			                         		                     new FrequencyMagnitude(100, FrequencyUnit.MHz))
			                         	};
		}
		
		/// <summary>
		/// This list, like the three below, is validated in Check and locked or unlocked item by
		/// item in SetLock.
		/// </summary>
		[DataMember]
		public List<FactorData> ReceiveAntennaFactor { get; set; }

		[DataMember]
		public List<FactorData> TransmitAntennaFactor { get; set; }

		[DataMember]
		public List<FactorData> DualAntennaFactor { get; set; }

		[DataMember]
		public List<FactorData> SiteReferenceFactor { get; set; }

		/// <summary>
		/// Builds two flat limit lines across the current frequency range, named Min at -4 dB and
		/// Max at +4 dB. They are wrapped in a one-element list so they fit the same FactorData
		/// list shape as the antenna factors.
		/// </summary>
		private List<FactorData> CreateLimits()
		{
			const decimal minLimit = -4.0M;
			const decimal maxLimit = 4.0M;
			var limits = new LimitsData();

		    decimal start = FrequencyRange.Start.Magnitude.ValueInDefaultUnit.Value;
		    decimal stop = FrequencyRange.Stop.Magnitude.ValueInDefaultUnit.Value;
            // Clearing first leaves exactly the two series added below, whatever the new
            // LimitsData starts with.
            limits.DataSeriesCollection.Clear();
            limits.DataSeriesCollection.Add(new FrequencyLogMagnitudeSeries("Min", start, stop, new LogMagnitude(minLimit, LogUnit.dB)));
            limits.DataSeriesCollection.Add(new FrequencyLogMagnitudeSeries("Max", start, stop, new LogMagnitude(maxLimit, LogUnit.dB)));

			return new List<FactorData> {limits};
		}

		[DataMember]
		public DistanceParameter Diameter { get; set; }

		[DataMember]
        public TransmitAntennaHeightSettings TransmitAntennaHeightSettings { get; set; }

		/// <summary>
		/// Validates only the four factor lists against FrequencyRange. Limits, Diameter and the
		/// antenna height settings are not checked here.
		/// </summary>
		public virtual void Check()
		{
			SettingsCheck.CheckRange(ReceiveAntennaFactor, FrequencyRange);
			SettingsCheck.CheckRange(TransmitAntennaFactor, FrequencyRange);
			SettingsCheck.CheckRange(DualAntennaFactor, FrequencyRange);
			SettingsCheck.CheckRange(SiteReferenceFactor, FrequencyRange);
		}

        /// <summary>
        /// The base class applies its own locking first. ProtectiveAttenuatorFactor is locked
        /// whenever locking is enabled. When locking is disabled it is unlocked only if force is
        /// set, and otherwise it keeps its current state.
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
            // Advanced mode overrides the request for the remaining items only. For example,
            // SetLock(true, false) in advanced mode locks the protective attenuator factor but
            // leaves Diameter, the height settings and every factor item unlocked.
            if (IsAdvancedMode)
                enabled = false;
            Diameter.IsLocked = enabled;

            TransmitAntennaHeightSettings.IsLocked = enabled;

            // Diameter, TransmitAntennaHeightSettings and all four factor lists must be non-null
            // at this point. A list that is null, for example after a deserialization that did not
            // set it, throws a NullReferenceException here.
            foreach (var item in TransmitAntennaFactor)
            {
                item.IsLocked = enabled;
            }
            foreach (var item in ReceiveAntennaFactor)
            {
                item.IsLocked = enabled;
            }
            foreach (var item in DualAntennaFactor)
            {
                item.IsLocked = enabled;
            }
            foreach (var item in SiteReferenceFactor)
            {
                item.IsLocked = enabled;
            }
        }
} }
