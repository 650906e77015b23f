/*
 * Edits an XYZ angles parameter by giving its X, Y and Z parts to three child controls.
 */
using Elvadex.MeasurementLogic.Parameters;
using System.Windows.Controls;

namespace Elvadex.MeasurementModules.Gui.Settings
{
	public partial class XYZAnglesControl : UserControl
	{
		private XYZAnglesParameter parameter;

		public XYZAnglesControl()
		{
			InitializeComponent();
		}

		public XYZAnglesParameter Parameter
		{
			get
			{
				return parameter;
			}
			set
			{
				parameter = value;
				// Each assignment rebinds all three child controls to the new parameter's parts.
				X.Parameter = parameter.X;
				Y.Parameter = parameter.Y;
				Z.Parameter = parameter.Z;
			}
		}
	}
}
