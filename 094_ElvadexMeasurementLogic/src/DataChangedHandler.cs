namespace Elvadex.MeasurementLogic
{
    /// <summary>
    /// Signals a change without passing data; the generic form below carries the new value.
    /// </summary>
    public delegate void DataChangedHandler();
    public delegate void DataChangedHandler<T>(T value);
}
