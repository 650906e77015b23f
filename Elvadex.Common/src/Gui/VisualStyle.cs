/*
 * Exposes a shared font size constant, 11, for GUI code.
 */
using Microsoft.Win32;

namespace Elvadex.Common.Gui
{
    public class VisualStyle
    {
        public const int FONT_SIZE = 11;       
    }
}
