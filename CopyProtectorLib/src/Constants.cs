/*
 * Exposes one shared read-only string naming a licenses directory.
 */
using System.Windows.Forms;
using System.Management;

namespace CopyProtectorLib
{
    public class Constants
    {
        public static readonly string TARGET_LICENCES_DIR = "licenses";
    }
}
