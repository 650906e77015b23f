/*
 * Three item kinds: a level-up entry, a directory or a file.
 */
namespace Elvadex.Common.Gui
{
    public enum ItemType
    {
        LEVELUP, DIRECTORY, FILE
    }
}
