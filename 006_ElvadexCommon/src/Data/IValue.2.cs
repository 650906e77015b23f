namespace Elvadex.Common.Data
{
    /// <summary>
    /// Parses text into the value and returns whether it succeeded.
    /// </summary>
    public interface IValue
    {
        bool FromString(string txt);
    }
}
