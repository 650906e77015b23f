namespace Elvadex.MeasurementLogic.Devices
{
    /// <summary>
    /// Marks a driver that stands in for an instrument without measuring (see DevicesCombination.IsDummy).
    /// </summary>
    public interface IDummyDriver
    {
    }
}
