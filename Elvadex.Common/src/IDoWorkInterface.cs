/*
 * Single generic operation that turns a work item T into a result V.
 */
namespace Elvadex.Common
{
    public interface IDoWorkInterface<T, V>
    {
        V DoWork(T work);
    }
}
