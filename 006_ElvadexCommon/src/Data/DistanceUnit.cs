namespace Elvadex.Common.Data
{
    /// <summary>
    /// Each value is the size of the unit in millimetres, so m = 1000 mm.
    /// </summary>
    public enum DistanceUnit
    {
        mm = 1,
        cm = 10,
        dm = 100,
        m = 1000,
        km = 1000000,
        
    }
}
