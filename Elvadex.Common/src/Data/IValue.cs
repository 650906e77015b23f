/*
 * Lets value objects load themselves from text, reporting success through the returned bool.
 */
namespace Elvadex.Common.Data {
    public interface IValue {
        bool FromString(string txt);
    }
}
