/*
 * Factory delegates that create a settings GUI, either as a WinForms Form or as a WPF Window.
 */
using System.Windows.Forms;
using System.Windows.Shell;

namespace Elvadex.MeasurementModules.Gui.Settings
{
    public delegate Form CreateGUI();

    public delegate System.Windows.Window CreateGUIWpf();
}
