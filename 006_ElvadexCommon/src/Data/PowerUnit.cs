namespace Elvadex.Common.Data
{
    /// <summary>
    /// Values are multipliers relative to milliwatts, so W = 1000 mW. None is 0.
    /// </summary>
    public enum PowerUnit{
        None=0,
        mW=1,
        W=1000,
        kW=1000000,
        MW=1000000000,
    }
}
