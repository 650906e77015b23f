/*
 * Generic delegates: one is notified of a value, the other accepts or rejects one.
 */
namespace Elvadex.Common
{
    public delegate void DataChangedHandler<T>(T value);
    public delegate bool DataValidator<T>(T value);
}
