/*
 * Holds one process-wide mutable flag, LockDevices, starting true.
 */
namespace Elvadex.Common
{
    public static class Settings
    {
        public static bool LockDevices = true;
    }
}
