namespace Elvadex.MeasurementLogic
{
    /// <summary>
    /// Signals a change without passing data; the generic form, Elvadex.Common.DataChangedHandler,
    /// carries the new value.
    /// </summary>
    public delegate void DataChangedHandler();
}
