/*
 * Callback delivering a frequency together with an amplitude typed only as object.
 */
using Elvadex.Common.Data;

namespace Elvadex.MeasurementLogic
{
    public delegate void AmplitudeAtFrequencyDataHandler(FrequencyMagnitude freq, object amplitudeObj);
}
