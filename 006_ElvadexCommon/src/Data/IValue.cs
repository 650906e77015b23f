namespace Elvadex.Common.Data {
    public interface IValue {
        /// <summary>
        /// Implementations shown always return true; unparsable text throws an exception instead.
        /// </summary>
        bool FromString(string txt);
    }
}
