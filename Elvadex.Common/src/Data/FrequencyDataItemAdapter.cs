/*
 * Pairs a frequency with an amplitude magnitude of type T and exposes both through IMagnitudes as
 * Magnitude1 and Magnitude2, so a frequency series can add the pair without knowing T.
 */
namespace Elvadex.Common.Data
{
	using System;
	using System.Runtime.Serialization;
	using System.Xml.Serialization;

	[Serializable]
	[DataContract]
	public class FrequencyDataItemAdapter<T> : IMagnitudes where T : IMagnitude
	{
		public FrequencyDataItemAdapter(FrequencyMagnitude frequency, T amplitude)
		{
			this.Frequency = frequency;
			this.Amplitude = amplitude;
		}
		
		[DataMember]
		public FrequencyMagnitude Frequency { get; set; }
		
		[DataMember]
		public T Amplitude { get; set; }

		public IMagnitude Magnitude1 { get { return Frequency; } }

		public IMagnitude Magnitude2 { get { return Amplitude; } }
	}
}
