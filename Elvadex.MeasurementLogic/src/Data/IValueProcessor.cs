namespace Elvadex.MeasurementLogic.Data
{
    /// <summary>
    /// Transforms a single value and returns the result with the same type.
    /// </summary>
    public interface IValueProcessor<T>
    {
        T Process(T val); // normally used for multiplying or offseting values.
    }
}
