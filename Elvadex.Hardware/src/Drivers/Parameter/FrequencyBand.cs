using Elvadex.Common.Data;

namespace Elvadex.Hardware.Drivers.Parameter
{
    /// <summary>
    /// This class defines a frequency band by its start and stop frequency and its band number.
    /// </summary>
    public class FrequencyBand
    {
        /// <summary>
        /// Start, stop and band number are stored as given; nothing checks that start lies below
        /// stop.
        /// </summary>
        public FrequencyBand(FrequencyMagnitude startFrequency, FrequencyMagnitude stopFrequency, int band)
        {
            StartFrequency = startFrequency;
            StopFrequency = stopFrequency;
            Band = band;
        }

        public FrequencyMagnitude StartFrequency { get; set; }

        public FrequencyMagnitude StopFrequency { get; set; }

        public int Band { get; set; }
    }
}
