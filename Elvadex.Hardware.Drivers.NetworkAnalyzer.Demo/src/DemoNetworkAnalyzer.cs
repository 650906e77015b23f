// A simulated network analyzer, the pool's demo fall-back (DeviceDriverPool.GetDemoNetworkAnalyzer):
// it returns generated S-parameter levels instead of measurements, so the measurement modules can
// sweep with no instrument attached.
using System;
using System.Collections.Generic;
using System.Threading;
using Elvadex.Common.Data;
using Elvadex.Hardware.Drivers.Parameter;
using Elvadex.Hardware.Drivers.Parameter.Base;

namespace Elvadex.Hardware.Drivers.NetworkAnalyzer.Demo
{
	public class DemoNetworkAnalyzer : NetworkAnalyzerDriver
	{
		private readonly DoubleParameter _deviationParam;
		private readonly DoubleParameter _meanParam;
		private readonly Random _random;

		public DemoNetworkAnalyzer()
		{
			Demo = true;

			manufacturer = DeviceDriverPool.DemoDevicesManufacturer;
			models = new StringParameter(new[] { "DemoNA" });
			version = 1.0f;

			//the device capabilities (what the device can do)
			_deviceParameters.Add(new FrequencyRange((string) null, (string) null, "1Hz", "100GHz") { IsReadonly = true });
			_deviceParameters.Add(new SParameter(SPARAMETER_S21, SPARAMETER_S11, SPARAMETER_S21, SPARAMETER_S12, SPARAMETER_S22));

			_random = new Random();

			// Mean and Deviation shape the generated data: each level lies between mean - deviation
			// and mean + deviation.
			_meanParam = new DoubleParameter("Mean", -3.0);
			_deviationParam = new DoubleParameter("Deviation", 0.5);
			_specialParameters.Add(_meanParam);
			_specialParameters.Add(_deviationParam);
		}

		public override void Init(List<FrequencySegment> segments)
		{
		}

		/// <summary>
		/// Returns one level per frequency of the segments, in segment order, labelled dBm as the
		/// network analyzer drivers label log-magnitude levels.
		/// </summary>
		public override FrequencyLogMagnitudeItem[] Start(List<FrequencySegment> segments)
		{
			if (segments == null || segments.Count == 0)
				return new FrequencyLogMagnitudeItem[0];

			LogUnit unit = LogUnit.dBm;
			var frequencyUnit = FrequencyUnit.MHz;
			var result = new List<FrequencyLogMagnitudeItem>();

			foreach (var segment in segments)
			{
				foreach (var f in segment.GetFrequencies(frequencyUnit))
				{
					// Paces the sweep like a real instrument: 10 ms per point.
					Thread.Sleep(10);

					double measuredVal = Math.Round(_meanParam.Magnitude.Value
						+ _deviationParam.Magnitude.Value * (2.0 * _random.NextDouble() - 1.0), 3);

					result.Add(new FrequencyLogMagnitudeItem(new FrequencyMagnitude((decimal) f, frequencyUnit),
						new LogMagnitude((decimal) measuredVal, unit)));
				}
			}
			return result.ToArray();
		}
	}
}
