/*
 * Contract for objects exposing a FactorData value that can be read and replaced.
 */
namespace Elvadex.MeasurementLogic.Data
{
    public interface FactorDataAccessor
    {
        FactorData FactorData { get; set; }
    }
}
