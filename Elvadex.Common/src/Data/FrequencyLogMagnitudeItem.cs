/*
 * Pairs a frequency with a logarithmic amplitude; the raw-number constructor builds both
 * magnitudes itself, passing the real and imaginary parts to the three-argument LogMagnitude
 * constructor.
 */
using System;
using System.Runtime.Serialization;

namespace Elvadex.Common.Data
{

	[Serializable]
	[DataContract()]
	public class FrequencyLogMagnitudeItem : FrequencyDataItemAdapter<LogMagnitude>
	{
		public FrequencyLogMagnitudeItem(FrequencyMagnitude frequency, LogMagnitude amplitude) : base(frequency, amplitude) {}

		public FrequencyLogMagnitudeItem(decimal frequency, FrequencyUnit frequencyUnit, decimal realValue, decimal imaginarValue, LogUnit amplitudeUnit) : base(new FrequencyMagnitude(frequency, frequencyUnit), new LogMagnitude(realValue, imaginarValue, amplitudeUnit))
		{}
	}
}
