namespace Elvadex.Common.Data
{
    /// <summary>
    /// Values are multipliers relative to milliwatts, so W = 1000 mW. None is 0. uW, smaller than
    /// the integer step, holds the power of ten instead (10^-3 mW).
    /// </summary>
    public enum PowerUnit{
        None=0,
        mW=1,
        W=1000,
        kW=1000000,
        MW=1000000000,
        [Text("µW")]
        [Text1("uW")]
        uW=-3,
    }
}
