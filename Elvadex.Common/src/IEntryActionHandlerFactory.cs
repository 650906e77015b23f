/*
 * Factory whose CreateHandler method returns a new EntryActionHandler.
 */
namespace Elvadex.Common
{
    public interface IEntryActionHandlerFactory
    {
        EntryActionHandler CreateHandler();

    }
}
