namespace Elvadex.Common.Data
{
    /// <summary>
    /// Each value is the size of the unit in millimetres, so m = 1000 mm. micrometer, smaller than
    /// the integer step, holds the power of ten instead (10^-3 mm).
    /// </summary>
    public enum DistanceUnit
    {
        mm = 1,
        cm = 10,
        dm = 100,
        m = 1000,
        km = 1000000,
        [Text("µm")]
        [Text1("um")]
        micrometer = -3,
    }
}
