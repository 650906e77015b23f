namespace Elvadex.Gui.Charting
{
	public partial class ChartBase : System.Windows.Forms.UserControl
	{

	}
}
