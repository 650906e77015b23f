/*
 * A simulated receiver that declares fixed device capabilities plus three live settings (mean,
 * deviation, randomize) and generates synthetic dBm readings for every frequency of each requested
 * segment. Start walks the segments in order, sleeping 10 ms per point, and appends all readings
 * to one flat list. A true _stop flag is checked before each segment and each point, so the sweep
 * ends early and returns what was collected. When smoothing is enabled, each segment's slice of
 * that list is smoothed right after the slice is filled.
 */
using System;
using System.Collections.Generic;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;
using Elvadex.Common.Data;
using System.Threading;

namespace Elvadex.Hardware.Drivers.Receiver.Demo
{
	public class DemoReceiver : ReceiverLFDriver
	{
		private readonly DoubleParameter _deviationParam;
		private readonly DoubleParameter _meanParam;
		private readonly StringParameter _randomData;
		private readonly Random _random;
		private bool _stop;

		public DemoReceiver()
		{
			Demo = true;

			manufacturer = DeviceDriverPool.DemoDevicesManufacturer;
			models = new StringParameter(new []{"Demo Receiver"});
			version = (float) 1.0;


			//the device capabilities (what the device can do)
			var frequencyBorder = new FrequencyRange((string) null, (string) null, "1Hz", "100GHz")
			                      	{IsReadonly = true};
			// The overall frequency range of 1 Hz to 100 GHz is marked read-only, so it reports a
			// capability rather than a setting.
			_deviceParameters.Add(frequencyBorder);
			_deviceParameters.Add(new CalibrateParameter());
			_deviceParameters.Add(new FrequencyParameter("Rbw",
			                                              "100kHz",
			                                              "1Hz",
			                                              "100GHz",
			                                              new[]
			                                              	{
			                                              		"100 kHz",
			                                              		"500 kHz",
			                                              		"1000 kHz",
			                                              		SpecialValuesEnum.None.ToString()
			                                              	}));
			_deviceParameters.Add(new FrequencyParameter("Vbw",
			                                              "100kHz",
			                                              "1Hz",
			                                              "100GHz",
			                                              new[]
			                                              	{
			                                              		"100 kHz",
			                                              		"500 kHz",
			                                              		"1000 kHz",
			                                              		SpecialValuesEnum.None.ToString()
			                                              	}));
			_deviceParameters.Add(new FrequencyParameter("Span",
			                                              "100kHz",
			                                              "1Hz",
			                                              "100GHz",
			                                              new[]
			                                              	{
			                                              		"100 kHz",
			                                              		"500 kHz",
			                                              		"1000 kHz",
			                                              		SpecialValuesEnum.None.ToString()
			                                              	}));
			// DwellTime has CanHaveCustomValue set to false, leaving its two listed values as the
			// choices.
			_deviceParameters.Add(new TimeParameter("DwellTime",
			                                         "10ms", (string) null, (string) null,
			                                         new[] { "10ms", "1000s" })
			{CanHaveCustomValue = false});
			_deviceParameters.Add(new LogMagnitudeParameter("ReferenceLevel",
			                                              "0dB", (string) null, (string) null,
			                                              new[]
			                                              	{
			                                              		"-10dB",
			                                              		"-20dB",
			                                              		"-30dB",
			                                              		"-40dB"
			                                              	}));

			// One Random instance is kept for the driver's lifetime and shared by every Start
			// call.
			_random = new Random();

			_deviationParam = new DoubleParameter("Deviation", 5.0);
			_meanParam = new DoubleParameter("Mean", 0.0);
			_randomData = new StringParameter("Randomize", "True", new[] {"True", "False"})
			                {CanHaveCustomValue = false};


			// These three parameters are the ones Start reads on every point, so a change takes
			// effect from the next generated reading.
			_specialParameters.Add(_meanParam);
			_specialParameters.Add(_deviationParam);
			_specialParameters.Add(_randomData);
		}

		/// <summary>
		/// Init does nothing, so Start needs no prior setup call.
		/// </summary>
		public override void Init(List<FrequencySegment> segments)
		{
		}

		public override FrequencyLogMagnitudeItem[] Start(List<FrequencySegment> _segments)
		{
			// A null or empty segment list yields an empty array instead of an exception.
			if (_segments == null || _segments.Count == 0)
				return new FrequencyLogMagnitudeItem[0];

			var unit = LogUnit.dBm;

			var result = new List<FrequencyLogMagnitudeItem>();

			var frequencyUnit = FrequencyUnit.MHz;

			var totalCount = 0;
			foreach (var segment in _segments)
			{
				segment.Print();
				if (_stop)
					break;

				var freqs = segment.GetFrequencies(frequencyUnit);
				// sign is reset for each segment, so in non-random mode every segment starts at
				// mean plus deviation.
				var sign = 1.0;

				foreach (var f in freqs)
				{
					if (_stop)
						break;

					Thread.Sleep(10);

					double measuredVal;
					// Random mode is chosen only when the setting is exactly the string "True";
					// any other value uses the alternating pattern.
					if (_randomData.Magnitude.Value == "True")
					{
						// The first draw picks the direction and the second the size. For example,
						// with mean 0, deviation 5 and draws 0.3 then 0.4, the sign flips to -5
						// and the reading is -2.0. Readings therefore fall strictly between
						// mean-deviation and mean+deviation.
						double deviation = _deviationParam.Magnitude.Value;
						var rand = _random.NextDouble();
						if (rand < 0.5)
						{
							deviation = -1.0 * deviation;
						}
						rand = _random.NextDouble();
						measuredVal = Math.Round(_meanParam.Magnitude.Value + deviation * rand, 3);
					}
					else
					{
						// Alternating mode gives, with mean 0 and deviation 5, the sequence 5, -5,
						// 5 and so on.
						measuredVal = Math.Round(_meanParam.Magnitude.Value + sign * _deviationParam.Magnitude.Value, 3);
						sign *= -1.0;
					}

					// The value is rounded to three decimals before it is converted to decimal.
					var measuredMagnitude = new LogMagnitude((decimal)measuredVal, unit);
					var measuredFreq = new FrequencyMagnitude((decimal) f, frequencyUnit);

					result.Add(new FrequencyLogMagnitudeItem(measuredFreq, measuredMagnitude));
					totalCount++;
				}

				if (IsSmoothingEnabled)
				{
					// The current segment occupies the tail of result. For example, 20 earlier
					// points plus 10 new ones give totalCount 30, so smoothing covers indices 20
					// to 30.
					int segmentBeginIndex = totalCount - freqs.Count;
					Tools.SmoothData(result, segmentBeginIndex, segmentBeginIndex + freqs.Count, segment, SmoothingParameter);
				}
			}
			return result.ToArray();
		}

	}
}
