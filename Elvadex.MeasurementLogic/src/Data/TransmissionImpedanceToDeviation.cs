/*
 * Subtracts 20·log10(Constants.Z0), computed in double and converted to decimal, from each
 * processed value.
 */
using System;
using Elvadex.MeasurementLogic.Algo;

namespace Elvadex.MeasurementLogic.Data
{
    public class TransmissionImpedanceToDeviation : IValueProcessor<decimal>
    {
        public decimal Process(decimal val)
        {
            return val - Convert.ToDecimal(20.0 * Math.Log10(Constants.Z0));
        }
    }
}
