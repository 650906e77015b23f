/*
 * Computes a double uncertainty from a decimal frequency and value, expressed in Unit.
 */
namespace Elvadex.MeasurementLogic.Data
{
    public interface IUncertaintyCalculator
    {
        string Unit { get; } // unit calculated by calculator.
        double GetUncertainty(decimal frequency, decimal value);
    }
}
